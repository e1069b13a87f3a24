/*
 * Holds one top-up transaction record as flat properties: country and flag URLs, payment method,
 * bank account, currencies and status. It also holds a PaymentMethod object reference. Each money
 * field sits next to its own currency string, and none of them is converted here.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Topup
    {
        public string ID { get; set; }
        public string TopupID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string TransactionID { get; set; }
        public string Reference { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string LongCountryName { get; set; }
        public string FlagSmallURL { get; set; }
        public string FlagMediumURL { get; set; }
        public string FlagLargeURL { get; set; }
        public string RemittanceID { get; set; }
        public string PaymentMethodID { get; set; }
        public string PaymentTypeID { get; set; }
        public string PaymentType { get; set; }
        public string PaymentProviderID { get; set; }
        public string PaymentProvider { get; set; }
        public string PaymentMethodName { get; set; }
        public string PaymentMethodImageURL { get; set; }
        public Nullable<long> BankID { get; set; }
        public string AccountNumber { get; set; }
        public string AccountHolder { get; set; }
        /// <summary>
        /// AmoutCurrency is the currency string paired with Amount, just as RateCurrency,
        /// AdminFeeCurrency, UniqCodeCurrency and TotalCurrency pair with their own values.
        /// </summary>
        public string AmoutCurrency { get; set; }
        public Nullable<double> Amount { get; set; }
        public string RateCurrency { get; set; }
        /// <summary>
        /// Rate is stored beside Total and TotalDestination but is never applied here. For example,
        /// Total 100 with Rate 2 does not make TotalDestination 200 unless a caller sets it.
        /// </summary>
        public Nullable<double> Rate { get; set; }
        public string AdminFeeCurrency { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public string UniqCodeCurrency { get; set; }
        public Nullable<double> Total { get; set; }
        public string TotalCurrency { get; set; }
        public string Status { get; set; }
        public string TotalDestinationCurrency { get; set; }
        public Nullable<double> TotalDestination { get; set; }
        public string StatusMessage { get; set; }
        public string ReceiptURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        /// <summary>
        /// Param1 to Param5 are untyped strings, and their meaning is not fixed here.
        /// </summary>
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }

        /// <summary>
        /// PaymentMethod is an object reference held alongside the flat PaymentMethodID and related
        /// strings. It is neither filled nor checked against those strings, so it stays null until
        /// a caller assigns it.
        /// </summary>
        public tblM_Payment_Method PaymentMethod { get; set; }
    }
}
