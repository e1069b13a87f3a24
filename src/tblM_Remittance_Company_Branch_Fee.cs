/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Company_Branch_Fee
    {
        public string AdminFeeID { get; set; }
    }
}
