/*
 * Describes a disbursement method with its type, provider and country given both as IDs and as
 * names. It also holds availability and active flags, a message, a general image link and three
 * sized image links, and five free string parameters.
 */
using System;

namespace Talberex.Int
{
    public class vw_Disbursement_Method
    {
        public vw_Disbursement_Method() { }

        public string DisbursementMethodID { get; set; }
        public string DisbursementTypeID { get; set; }
        public string DisbursementType { get; set; }
        public string DisbursementProviderID { get; set; }
        public string DisbursementProvider { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// MaxTimeGiven is a nullable int, and this class states no unit for it.
        /// </summary>
        public Nullable<int> MaxTimeGiven { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// isAvailable is a flag kept apart from isActive, and nothing in this class ties the two
        /// together.
        /// </summary>
        public Nullable<int> isAvailable { get; set; }
        public string Message { get; set; }
        public Nullable<int> isHaveCurrencyExchange { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string ImageURL { get; set; }
        public string ImageSmallURL { get; set; }
        public string ImageMediumURL { get; set; }
        public string ImageLargeURL { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
    }
}
