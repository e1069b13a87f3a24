/*
 * Holds one withdrawal transaction record as flat settable properties: the user's bank account
 * with country flags, the money fields, the status and a partner reference.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Withdraw
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string WithdrawID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// UserBankID is a string and BankID is a nullable long. Both are kept with no link between
        /// them, so either can be set without the other.
        /// </summary>
        public string UserBankID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string CountryFlagSmallURL { get; set; }
        public string CountryFlagMediumURL { get; set; }
        public string CountryFlagLargeURL { get; set; }
        public Nullable<long> BankID { get; set; }
        public string BankName { get; set; }
        public string BankCode { get; set; }
        public string Name { get; set; }
        public string Account { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Total is not computed from Amount, AdminFee and UniqCode, and each of the four can be
        /// null on its own.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string PartnerReferenceID { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
    }
}
