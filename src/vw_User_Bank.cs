/*
 * A plain property bag with no logic for a bank row tied to a UserID. CountryID and the three
 * integer flags are nullable, so absent values stay null, not zero.
 */
using System;

namespace Talberex.Int
{
    public class vw_User_Bank
    {
        public string UserBankID { get; set; }
        public string UserID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string BankCode { get; set; }
        public string Account { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isApproved { get; set; }
        public Nullable<int> isRejected { get; set; }
    }
}
