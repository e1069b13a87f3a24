/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Agent_AdminFee
    {
        public string AdminFeeID { get; set; }
    }
}
