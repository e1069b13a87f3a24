/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Agent_Rate
    {
        public string RateID { get; set; }
    }
}
