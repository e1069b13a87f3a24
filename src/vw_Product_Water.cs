/*
 * Holds one water product record as plain settable properties with no behaviour. Compared with the
 * voucher product it adds ImageURL and has no type or provider fields.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Product_Water
    {
        public string WaterID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string PartnerID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Nominal, Price, PriceB2B, PricePartnerToCustomer and both admin fees are independent
        /// nullable doubles. None is computed from another, so changing Price leaves
        /// PricePartnerToCustomer as it was.
        /// </summary>
        public Nullable<double> Nominal { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<int> isActive { get; set; }
        public string Message { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string LongCountryName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string ImageURL { get; set; }
    }
}
