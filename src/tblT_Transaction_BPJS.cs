using System;

namespace Talberex.Int
{
    /// <summary>
    /// Holds one product-specific transaction row, linked back to a header by the TransactionID
    /// string. It carries customer ID and name, three price variants, two admin fees, a unique code
    /// and a total, status text, paid and active flags, partner identifiers, three raw payload
    /// strings and a hash string. The Electricity, PaketData, Pulsa and Voucher rows share this
    /// pricing, status, partner and payload layout and differ only in their product and customer
    /// fields.
    /// </summary>
    public class tblT_Transaction_BPJS
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string BPJSID { get; set; }
        public string UserID { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Every money field is a nullable double set on its own; no relation among Price, fees,
        /// UniqCode and Total is computed here.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// Separate from isActive, so a row can be active and unpaid, or paid and inactive.
        /// </summary>
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
        /// <summary>
        /// Each exchange stage has its own payload string, so storing one stage's payload leaves
        /// the others unchanged.
        /// </summary>
        public string InquiryPayload { get; set; }
        public string PaymentPayload { get; set; }
        public string StatusPayload { get; set; }
        public string Hash { get; set; }
    }
}
