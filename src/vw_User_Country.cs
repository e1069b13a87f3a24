/*
 * Plain property bag pairing an ID with a country's name and calling code; both numbers are
 * nullable.
 */
using System;

namespace Talberex.Int
{
    public class vw_User_Country
    {
        public string ID { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string CallingCode { get; set; }
    }
}
