/*
 * Holds a tracker visit with its IP and MAC addresses as strings and an optional creation time.
 */
using System;

namespace Talberex.Int
{
    public class tblH_Tracker_URL
    {
        public string ID { get; set; }
        public string TrackerID { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
