/*
 * Carries one withdrawal record as plain get/set properties. It holds the user and the user's bank
 * entry, the amount with fee and unique-code figures, status fields, a partner reference, two int
 * flags, timestamps and a hash string. No member derives or checks anything, so Total is whatever
 * the caller stores.
 */
using System;

namespace Talberex.Int
{
    public class tblT_Transaction_Withdraw
    {
        public tblT_Transaction_Withdraw() { }
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string WithdrawID { get; set; }
        public string UserID { get; set; }
        public string UserBankID { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public Nullable<double> Total { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string PartnerReferenceID { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string Hash { get; set; }
    }
}
