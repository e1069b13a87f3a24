/*
 * Holds a user's bank account with its country, bank ID and account number, plus a creation time.
 * Active, approved and rejected are three separate nullable flags rather than a single status.
 */
using System;

namespace Talberex.Int
{
    public class tblM_User_Bank
    {
        public string UserBankID { get; set; }
        public string UserID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public Nullable<long> BankID { get; set; }
        public string Account { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isApproved { get; set; }
        public Nullable<int> isRejected { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
    }
}
