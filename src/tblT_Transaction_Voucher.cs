using System;

namespace Talberex.Int
{
    /// <summary>
    /// Holds one product row linked by TransactionID where the customer is identified by Phone,
    /// with the same pricing, status, flag, partner, payload and hash fields as the PaketData row.
    /// Price, PriceB2B and PricePartnerToCustomer are separate nullable doubles, and no value is
    /// derived from another. isPaid, isActive and Status are set independently of one another.
    /// </summary>
    public class tblT_Transaction_Voucher
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string VoucherID { get; set; }
        public string UserID { get; set; }
        public string Phone { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// One of three independent price fields; null here means unset, not zero.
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
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
        /// <summary>
        /// Inquiry, payment and status payloads are separate strings, so each stage can be stored
        /// without touching the others.
        /// </summary>
        public string InquiryPayload { get; set; }
        public string PaymentPayload { get; set; }
        public string StatusPayload { get; set; }
        public string Hash { get; set; }
    }
}
