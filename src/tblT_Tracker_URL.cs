using System;

namespace Talberex.Int
{
    /// <summary>
    /// Describes one named link for a product with a token, a target URL, a counter, an active flag
    /// and creation and deletion audit fields.
    /// </summary>
    public class tblT_Tracker_URL
    {
        public string ID { get; set; }
        public string ProductID { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Nullable long, so a count that was never set (null) stays distinct from zero.
        /// </summary>
        public Nullable<long> Count { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public System.DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
