/*
 * Entity class keeping before and after payload strings for the row named by the string RateID,
 * with nullable DateUpdated and UpdatedBy.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_Remittance_Company_Branch_Rate_Update
    {
        public long ID { get; set; }
        public string RateID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
