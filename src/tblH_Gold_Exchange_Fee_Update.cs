/*
 * Entity class keeping PayloadBefore and PayloadAfter strings for the row named by
 * GoldExchangeFeeID, plus a nullable DateUpdated and UpdatedBy.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_Gold_Exchange_Fee_Update
    {
        public long ID { get; set; }
        public string GoldExchangeFeeID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
