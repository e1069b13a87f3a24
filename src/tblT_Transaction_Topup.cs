using System;

namespace Talberex.Int
{
    /// <summary>
    /// Records one top-up with its own TopupID, a link to a transaction and a remittance, a
    /// reference, a country, and payment type, method and bank identifiers. Every amount (Amount,
    /// Rate, AdminFee, UniqCode, Total, TotalDestination) is a nullable double paired with its own
    /// currency string, so mixed currencies can be stored side by side. Status text, receipt URL,
    /// paid and active flags, three dates, five generic parameters and a hash follow. The class
    /// performs no conversion: TotalDestination is stored as assigned and is not computed from
    /// Total and Rate here.
    /// </summary>
    public class tblT_Transaction_Topup
    {
        public string ID { get; set; }
        public string TopupID { get; set; }
        public string UserID { get; set; }
        public string TransactionID { get; set; }
        public string RemittanceID { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// Nullable long, unlike the string IDs around it, so a missing country is null rather than
        /// an empty string.
        /// </summary>
        public Nullable<long> CountryID { get; set; }
        public string PaymentTypeID { get; set; }
        public string PaymentMethodID { get; set; }
        /// <summary>
        /// Nullable long, while PaymentMethodID and PaymentTypeID are strings.
        /// </summary>
        public Nullable<long> BankID { get; set; }
        public string AccountNumber { get; set; }
        public string AccountHolder { get; set; }
        /// <summary>
        /// The currency string for Amount; the pairing between each value and its currency is by
        /// position only, not enforced.
        /// </summary>
        public string AmoutCurrency { get; set; }
        public Nullable<double> Amount { get; set; }
        public string RateCurrency { get; set; }
        public Nullable<double> Rate { get; set; }
        public string AdminFeeCurrency { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public string UniqCodeCurrency { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public string TotalCurrency { get; set; }
        public Nullable<double> Total { get; set; }
        public string TotalDestinationCurrency { get; set; }
        /// <summary>
        /// Held separately from Total; any conversion through Rate happens outside this class.
        /// </summary>
        public Nullable<double> TotalDestination { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string ReceiptURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        /// <summary>
        /// Five untyped strings whose meaning is not fixed by this class.
        /// </summary>
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// A reference to a payment method object that stays null until assigned; nothing here
        /// keeps it matching the PaymentMethodID string.
        /// </summary>
        public tblM_Payment_Method PaymentMethod { get; set; }
    }
}
