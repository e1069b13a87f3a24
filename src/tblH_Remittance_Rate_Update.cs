/*
 * Holds one record identified by a numeric ID, with no other fields.
 */
using System;

namespace Talberex.Int
{
    public class tblH_Remittance_Rate_Update
    {
        public long ID { get; set; }
    }
}
