/*
 * Holds a user account: country, name, phone, email, password and PIN strings, and image and
 * thumbnail URLs. It also stores nullable status flags with their dates for joining, activation,
 * verification and banning.
 */
using System;

namespace Talberex.Int
{
    public class tblM_User
    {
        public string UserID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string PIN { get; set; }
        public string ImageURL { get; set; }
        public string ThumbnailURL { get; set; }
        public Nullable<System.DateTime> DateJoin { get; set; }
        /// <summary>
        /// The status flags are nullable ints. isActive and isVerified each have a matching date,
        /// but isBanned has none.
        /// </summary>
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateActivated { get; set; }
        public Nullable<int> isVerified { get; set; }
        public Nullable<System.DateTime> DateVerified { get; set; }
        public Nullable<int> isBanned { get; set; }
    }
}
