/*
 * Holds one water-type transaction record as plain get/set properties with no logic of its own. It
 * links the transaction, user, customer and partner by ID, and carries several nullable price and
 * fee amounts, status text, two int flags, timestamps and three raw payload strings. Nothing here
 * computes or checks the amounts, so any agreement between them and Total rests on the code that
 * fills the object.
 */
using System;

namespace Talberex.Int
{
    public class tblT_Transaction_Water
    {
        public tblT_Transaction_Water() { }
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string WaterID { get; set; }
        public string UserID { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Each amount is a nullable double, so a missing value stays null instead of becoming 0,
        /// and readers must test HasValue before doing arithmetic.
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
        public string InquiryPayload { get; set; }
        public string PaymentPayload { get; set; }
        public string StatusPayload { get; set; }
        public string Hash { get; set; }
    }
}
