using System;

namespace Talberex.Int
{
    /// <summary>
    /// Holds one product row linked by TransactionID whose customer is given by both a Phone and a
    /// CustomerName, and which also carries a TypeID string. Its pricing, status, paid and active
    /// flags, partner identifiers, payload strings and hash match the other product rows. No member
    /// has logic, so keeping Status, isPaid and isActive consistent is left to the code that fills
    /// it.
    /// </summary>
    public class tblT_Transaction_Pulsa
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string PulsaID { get; set; }
        public string TypeID { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// A string, so formatting is kept exactly as supplied.
        /// </summary>
        public string Phone { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        /// <summary>
        /// One of three separate price fields; none is derived from another here.
        /// </summary>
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
        /// Each stage's payload is its own string, so saving one stage does not overwrite the
        /// others.
        /// </summary>
        public string InquiryPayload { get; set; }
        public string PaymentPayload { get; set; }
        public string StatusPayload { get; set; }
        public string Hash { get; set; }
    }
}
