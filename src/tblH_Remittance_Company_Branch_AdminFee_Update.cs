/*
 * Entity class sharing the admin-fee history shape: a string AdminFeeID, PayloadBefore,
 * PayloadAfter, a nullable DateUpdated and an UpdatedBy string.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_Remittance_Company_Branch_AdminFee_Update
    {
        public long ID { get; set; }
        public string AdminFeeID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
