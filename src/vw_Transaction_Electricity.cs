/*
 * Holds one electricity transaction record as plain settable properties, with customer, pricing
 * and status fields. It also keeps the inquiry, payment and status exchanges as three raw strings.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Electricity
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string ElectricityID { get; set; }
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// isActive and isPaid are independent nullable ints, and nothing here keeps them in step
        /// with Status.
        /// </summary>
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
        /// <summary>
        /// InquiryPayload, PaymentPayload and StatusPayload are stored exactly as assigned. No
        /// parsing or validation happens here, and none of them is used to fill the typed fields
        /// above.
        /// </summary>
        public string InquiryPayload { get; set; }
        public string PaymentPayload { get; set; }
        public string StatusPayload { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
