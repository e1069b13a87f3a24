/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Disbursement_Type
    {
        public string DisbursementTypeID { get; set; }
    }
}
