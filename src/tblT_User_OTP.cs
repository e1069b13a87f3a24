/*
 * Holds one code issued to a user for a request, with creation and expiry times and a nullable
 * long verification flag; expiry is not checked in this class.
 */
using System;

namespace Talberex.Int
{
    public class tblT_User_OTP
    {
        public tblT_User_OTP() { }

        public string ID { get; set; }
        public string UserID { get; set; }
        public string Request { get; set; }
        public string Code { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<long> isVerify { get; set; }
    }
}
