/*
 * Holds a recipient saved by a user: bank and account, name, alias, address, phone, email, an
 * active flag and a creation time. CountryID and BankID are nullable longs, the same type as the
 * keys of tblM_Country and tblM_Bank.
 */
using System;

namespace Talberex.Int
{
    public class tblM_User_Beneficiary
    {
        public string BeneficiaryID { get; set; }
        public string UserID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public Nullable<long> BankID { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
    }
}
