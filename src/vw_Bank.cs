/*
 * Describes a bank row with the country and creator names stored beside their IDs. BankID is a
 * non-nullable long, so it reads 0 when unset, unlike the nullable CountryID and flags.
 */
using System;

namespace Talberex.Int
{
    public class vw_Bank
    {
        public vw_Bank() { }

        public long BankID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string BankCode { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Nullable<int> isRealtime { get; set; }
        public Nullable<int> isActive { get; set; }
    }
}
