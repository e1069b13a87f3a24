/*
 * Entity class keeping PayloadBefore and PayloadAfter strings for the row named by DisbursementID,
 * plus a nullable DateUpdated and UpdatedBy string.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_Disbursement_Update
    {
        public long ID { get; set; }
        public string DisbursementID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
