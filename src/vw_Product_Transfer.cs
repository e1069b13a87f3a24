/*
 * Describes a transfer option for one country with the same fields as vw_Product_Topup: country,
 * currency name and code, flag links in three sizes, an active flag, and creation and deletion
 * fields.
 */
using System;

namespace Talberex.Int
{
    public class vw_Product_Transfer
    {
        public vw_Product_Transfer() { }

        public string ID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string Currency { get; set; }
        public string CurrencyCode { get; set; }
        public string FlagSmallURL { get; set; }
        public string FlagMediumURL { get; set; }
        public string FlagLargeURL { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }

    }
}
