/*
 * Holds a registration record that ties a user to a code and a hash. It also stores the device
 * type, name, maker, brand, model, advertiser ID, a verification flag, and creation and expiry
 * times.
 */
using System;

namespace Talberex.Int
{
    public class tblH_User_Register
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public string Code { get; set; }
        public string Hash { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string Manufacturer { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string AdvertiserID { get; set; }
        /// <summary>
        /// isVerify is a nullable int rather than a bool, so callers compare it with numbers.
        /// Param1 to Param3 are untyped spare strings.
        /// </summary>
        public Nullable<int> isVerify { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
