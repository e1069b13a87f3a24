/*
 * Holds one user account record as plain settable properties: contact details, country, state
 * flags with their dates, image URLs and credential fields.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_User
    {
        public string UserID { get; set; }
        public string Name { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string CallingCode { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public Nullable<System.DateTime> DateJoin { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateActivated { get; set; }
        /// <summary>
        /// isActive, isVerified and isBanned are independent nullable ints. Nothing keeps
        /// DateActivated or DateVerified set when the matching flag is set.
        /// </summary>
        public Nullable<int> isVerified { get; set; }
        public Nullable<System.DateTime> DateVerified { get; set; }
        public Nullable<int> isBanned { get; set; }
        public string RegisterVia { get; set; }
        public string ImageURL { get; set; }
        public string ThumbnailURL { get; set; }
        /// <summary>
        /// Password, PIN and Hash are plain settable strings, and no transformation is applied to
        /// them here.
        /// </summary>
        public string Password { get; set; }
        public string PIN { get; set; }
        public string Profession { get; set; }
        public string Hash { get; set; }
    }
}
