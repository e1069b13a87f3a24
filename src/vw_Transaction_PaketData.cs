/*
 * Holds one data package transaction record as plain settable properties: the phone, operator,
 * package name, price tiers and status.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_PaketData
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string PaketDataID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string Phone { get; set; }
        public string Code { get; set; }
        public string Operator { get; set; }
        public string PaketDataName { get; set; }
        public string Description { get; set; }
        public string OperatorImageURL { get; set; }
        /// <summary>
        /// Price, PriceB2B and PricePartnerToCustomer are three independent nullable doubles.
        /// Setting one leaves the others untouched, so each tier must be filled on its own.
        /// </summary>
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Total is stored, not computed from the price, fee and UniqCode fields, and it can be
        /// null even when those are set.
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
