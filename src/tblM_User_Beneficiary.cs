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
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
    }
}
