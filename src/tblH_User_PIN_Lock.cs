/*
 * Records one PIN entry for a user, storing both the stored PIN and the PIN entered, with a
 * creation time and one spare string.
 */
using System;

namespace Talberex.Int
{
    public class tblH_User_PIN_Lock
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public string PIN { get; set; }
        public string PINEntered { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string Param1 { get; set; }
    }
}
