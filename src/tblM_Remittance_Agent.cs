/*
 * Holds an agent's ID, its country and a nullable active flag.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Agent
    {
        public string ID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public Nullable<int> isActive { get; set; }
    }
}
