/*
 * Holds one tracker entry for a product URL, with a tracker ID, a token, client location, IP and
 * MAC address, browser details, a creation date and three free parameters.
 */
using System;

namespace Talberex.Int
{
    public class vwh_Tracker_URL
    {
        public vwh_Tracker_URL() { }

        public string ID { get; set; }
        public string TrackerID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Longitude, latitude and altitude are plain strings, so this class enforces no number
        /// format or range on them.
        /// </summary>
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public string Altitude { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public string BrowserDetails { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }

    }
}
