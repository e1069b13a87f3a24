/*
 * Entity class holding an int id, a name, start and end IP addresses as strings, and required
 * create and modify dates.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class database_firewall_rules
    {
        public int id { get; set; }
        public string name { get; set; }
        public string start_ip_address { get; set; }
        public string end_ip_address { get; set; }
        public System.DateTime create_date { get; set; }
        public System.DateTime modify_date { get; set; }
    }
}
