/*
 * Holds one voucher product record as a flat set of settable properties with no logic, validation
 * or defaults of its own. Identifier and label pairs such as ProductID and Product, TypeID and
 * Type, and ProviderID and Provider sit side by side, and nothing here keeps each pair consistent.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Product_Voucher
    {
        public string VoucherID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string ProviderID { get; set; }
        public string Provider { get; set; }
        public string ProviderImageURL { get; set; }
        public string PartnerID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Nominal and the price and fee fields are nullable doubles, so each may be null. Readers
        /// must check HasValue before doing arithmetic, because a lifted sum such as Price 10000
        /// plus a null AdminFee gives null, not 10000.
        /// </summary>
        public Nullable<double> Nominal { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        /// <summary>
        /// isActive is a nullable int rather than a bool, so null and any integer can be stored,
        /// and no range is enforced.
        /// </summary>
        public Nullable<int> isActive { get; set; }
        public string Message { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string LongCountryName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
    }
}
