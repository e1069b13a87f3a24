/*
 * Holds one remittance fee record. Its creation, update and deletion audit fields each come as an
 * ID, a display name and a nullable date.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Remittance_Fee
    {
        public string RateFeeID { get; set; }
        public string RemittanceID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Fee and FeeCurrency are separate properties, so nothing here ties the amount to its
        /// currency or converts it. A null Fee with a set FeeCurrency is storable.
        /// </summary>
        public Nullable<double> Fee { get; set; }
        public string FeeCurrency { get; set; }
        public string Message { get; set; }
        public Nullable<int> isActive { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string DeletedBy { get; set; }
        public string DeletedByName { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedByName { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
    }
}
