/*
 * Holds one promotional banner record as plain settable properties, with no ordering, expiry or
 * activity check of its own.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Promo_Banner
    {
        public string ID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string Header { get; set; }
        public string Text { get; set; }
        public string ButtonActionText { get; set; }
        public string BannerURL { get; set; }
        /// <summary>
        /// Position is a nullable int, so a missing value is null rather than zero, and a LINQ
        /// OrderBy on it puts null entries before every number.
        /// </summary>
        public Nullable<int> Position { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
