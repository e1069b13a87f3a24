/*
 * Holds one water bill transaction record as plain settable properties: the customer, price tiers,
 * fees, status and partner reference.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Water
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string WaterID { get; set; }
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
        /// <summary>
        /// Total is stored, not derived. If Price, AdminFee or UniqCode change, Total keeps its old
        /// value until a caller assigns a new one.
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
