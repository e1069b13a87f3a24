/*
 * Describes a remittance route from one country to another. For each side it holds the country ID
 * and name, the currency name and code, and flag image links in three sizes. It also has creation,
 * active and deletion fields.
 */
using System;

namespace Talberex.Int
{
    public class vw_Product_Remittance
    {
        public vw_Product_Remittance() { }

        public string ID { get; set; }
        /// <summary>
        /// The From* and To* groups mirror each other field for field, so a change to one side's
        /// shape needs the matching change on the other to keep them parallel.
        /// </summary>
        public Nullable<long> FromCountryID { get; set; }
        public string FromCountryName { get; set; }
        public string FromCountryCurrency { get; set; }
        public string FromCountryCurrencyCode { get; set; }
        public string FromCountryFlagSmallURL { get; set; }
        public string FromCountryFlagMediumURL { get; set; }
        public string FromCountryFlagLargeURL { get; set; }
        public Nullable<long> ToCountryID { get; set; }
        public string ToCountryName { get; set; }
        public string ToCountryCurrency { get; set; }
        public string ToCountryCurrencyCode { get; set; }
        public string ToCountryFlagSmallURL { get; set; }
        public string ToCountryFlagMediumURL { get; set; }
        public string ToCountryFlagLargeURL { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }

    }
}
