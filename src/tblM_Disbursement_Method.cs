/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Disbursement_Method
    {
        public string DisbursementMethodID { get; set; }
    }
}
