/*
 * Holds a country's numeric ID, its name and its calling code.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Country
    {
        public long CountryID { get; set; }
        public string CountryName { get; set; }
        public string CallingCode { get; set; }
    }
}
