/*
 * Describes an information item addressed to a user, with a header, text and a banner link. It
 * also stores the user's name, phone and country, and whether and when the item was shown to and
 * read by that user.
 */
using System;

namespace Talberex.Int
{
    public class vw_Information
    {
        public vw_Information() { }

        public string ID { get; set; }
        public string InformationID { get; set; }
        public string UserID { get; set; }
        public string Name { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string Phone { get; set; }
        public string Header { get; set; }
        public string Text { get; set; }
        public string BannerURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        /// <summary>
        /// The shown and read states are separate nullable int flags, each with its own date, so
        /// one can be set without the other.
        /// </summary>
        public Nullable<int> isShown { get; set; }
        public Nullable<System.DateTime> DateShown { get; set; }
        public Nullable<int> isRead { get; set; }
        public Nullable<System.DateTime> DateRead { get; set; }
    }
}
