/*
 * Entity class with the same columns as the remittance admin-fee history: AdminFeeID, before and
 * after payloads, nullable DateUpdated and UpdatedBy.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_Remittance_Agent_AdminFee_Update
    {
        public long ID { get; set; }
        public string AdminFeeID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
