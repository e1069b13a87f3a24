/*
 * Entity class keeping PayloadBefore and PayloadAfter strings for the row named by
 * GoldExchangePriceID, plus a nullable DateUpdated and UpdatedBy.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_Gold_Exchange_Price_Update
    {
        public long ID { get; set; }
        public string GoldExchangePriceID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
