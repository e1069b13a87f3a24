/*
 * Holds one BPJS transaction record as plain settable properties: the customer, the price tiers,
 * the fees, the status and the partner reference of the purchase.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_BPJS
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string BPJSID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        public string BPJSName { get; set; }
        public string BPJSDescription { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Total is a stored value and is not derived from Price, AdminFee or UniqCode. A caller
        /// that edits one of those fields must also update Total.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// isPaid and isActive are separate nullable ints, so a record can hold any combination of
        /// them, null included.
        /// </summary>
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
    }
}
