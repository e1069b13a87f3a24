/*
 * Holds a user's balance and held balance as strings rather than numbers, with expiry and
 * modification times.
 */
using System;

namespace Talberex.Int
{
    public class tblM_User_Balance
    {
        public string UserID { get; set; }
        public string Balance { get; set; }
        public string BalanceHold { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
    }
}
