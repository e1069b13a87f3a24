/*
 * Holds one voucher transaction record as plain settable properties: the phone, voucher type,
 * provider, price tiers, status and partner reference.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Voucher
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string VoucherID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string Phone { get; set; }
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string ProviderID { get; set; }
        public string Provider { get; set; }
        public string ProviderImageURL { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The three price tiers and the two admin fees are separate nullable doubles, and nothing
        /// here chooses which one applies to a given sale.
        /// </summary>
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// isPaid and isActive are nullable ints with no link to Status, so they can disagree with
        /// it.
        /// </summary>
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
    }
}
