/*
 * Represents a saved beneficiary of a user, with account details, an alias and an email; CountryID
 * and BankID are nullable longs, the same types vw_Bank uses for its country and bank IDs.
 */
using System;

namespace Talberex.Int
{
    public class tblT_User_Beneficiary
    {
        public tblT_User_Beneficiary() { }

        public string BeneficiaryID { get; set; }
        public string UserID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public Nullable<long> BankID { get; set; }
        public string Name { get; set; }
        public string Account { get; set; }
        public string Alias { get; set; }
        public string Email { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
    }
}
