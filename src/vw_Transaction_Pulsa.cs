/*
 * Holds one mobile credit transaction record as plain settable properties: type, operator, phone,
 * price tiers and status.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Pulsa
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string PulsaID { get; set; }
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string Operator { get; set; }
        public string PulsaName { get; set; }
        public string Description { get; set; }
        public string OperatorImageURL { get; set; }
        /// <summary>
        /// Phone and CustomerName are free strings. No format or length check is applied, so an
        /// empty string and null are both accepted.
        /// </summary>
        public string Phone { get; set; }
        public string CustomerName { get; set; }
        public string Code { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Total is stored independently of Price, AdminFee and UniqCode. A null in any of them
        /// does not clear Total, and a change to them does not recompute it.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string PartnerID { get; set; }
        public string PartnerTransactionID { get; set; }
    }
}
