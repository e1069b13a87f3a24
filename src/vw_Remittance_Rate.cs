/*
 * Holds one remittance rate record, with the same audit trio as the fee record for creation,
 * update and deletion.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Remittance_Rate
    {
        public string RateID { get; set; }
        public string RemittanceID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Rate and Margin each have their own currency string. The class does not apply the margin
        /// to the rate or check that the two currencies match.
        /// </summary>
        public Nullable<double> Rate { get; set; }
        public string RateCurrency { get; set; }
        public Nullable<double> Margin { get; set; }
        public string MarginCurrency { get; set; }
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
