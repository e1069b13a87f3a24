/*
 * Holds one transfer transaction record as flat settable properties: the beneficiary with country
 * flags, bank and contact details, the money fields, the status, an attached file reference and a
 * category.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Transfer
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string TransferID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string BeneficiaryID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string CountryFlagSmallURL { get; set; }
        public string CountryFlagMediumURL { get; set; }
        public string CountryFlagLargeURL { get; set; }
        public string Name { get; set; }
        public Nullable<long> BankID { get; set; }
        public string BankName { get; set; }
        public string BankCode { get; set; }
        public string Account { get; set; }
        public string Alias { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Amount, AdminFee, UniqCode and Total are independent nullable doubles, and Total is not
        /// computed from the other three.
        /// </summary>
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public Nullable<double> Total { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// PartnerReferenceID is a free string with no uniqueness or format rule enforced here.
        /// </summary>
        public string PartnerReferenceID { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        /// <summary>
        /// FileID and FileIDURL are separate strings, so one can be set while the other stays null.
        /// </summary>
        public string FileID { get; set; }
        public string FileIDURL { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string CategoryID { get; set; }
        public string Category { get; set; }
        public string CategoryImageURL { get; set; }
    }
}
