/*
 * Holds one promotional product record as plain settable properties. It has the same shape as the
 * banner record plus TypeID and Type.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Promo_Product
    {
        public string ID { get; set; }
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string Header { get; set; }
        public string Text { get; set; }
        public string ButtonActionText { get; set; }
        public string BannerURL { get; set; }
        public Nullable<int> Position { get; set; }
        /// <summary>
        /// DateExpired and DateDeleted are nullable, so null means no date was stored. Nothing here
        /// compares them with the current time or with isActive.
        /// </summary>
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
