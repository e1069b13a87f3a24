/*
 * Holds one tracked link record, a token with its URL and a nullable Count, stored as plain
 * properties that never increment themselves.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Tracker_URL
    {
        public string ID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string URL { get; set; }
        public Nullable<long> Count { get; set; }
        /// <summary>
        /// DateCreated is not nullable, so an instance that never had it set reads
        /// DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
