/*
 * Describes one electricity product offer with a type, a partner, a code and a nominal value. It
 * carries three price levels, two admin fees, an active flag with a message, country names and
 * timestamps.
 */
using System;

namespace Talberex.Int
{
    public class vw_Product_Electricity
    {
        public vw_Product_Electricity() { }

        public string ElectricityID { get; set; }
        public string ProductID { get; set; }
        /// <summary>
        /// The type comes as an ID, a name and a separate type message; unlike vw_Product_BPJS,
        /// this offer shape has no image link.
        /// </summary>
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string TypeMessage { get; set; }
        public string PartnerID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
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
    }
}
