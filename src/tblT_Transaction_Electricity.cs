using System;

namespace Talberex.Int
{
    /// <summary>
    /// Holds one product row linked by TransactionID, with the same pricing, status, flag, partner,
    /// payload and hash fields as the BPJS row plus a TypeID string. The customer is identified by
    /// CustomerID and CustomerName. Values are stored exactly as assigned, and no field is derived
    /// from another.
    /// </summary>
    public class tblT_Transaction_Electricity
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string ElectricityID { get; set; }
        public string TypeID { get; set; }
        public string UserID { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        /// <summary>
        /// One of three independent price fields; none of them is derived from the others in this
        /// class.
        /// </summary>
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// Independent of isActive and of Status; the class does not keep the three consistent.
        /// </summary>
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
        /// <summary>
        /// The inquiry, payment and status payloads are separate strings, so writing one keeps the
        /// others as they were.
        /// </summary>
        public string InquiryPayload { get; set; }
        public string PaymentPayload { get; set; }
        public string StatusPayload { get; set; }
        public string Hash { get; set; }
    }
}
