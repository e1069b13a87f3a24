/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Disbursement_Provider
    {
        public string DisbursementProviderID { get; set; }
    }
}
