/*
 * Holds a gold exchange for a country, with its price and fee nested as objects.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Gold_Exchange
    {
        public string ID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public tblM_Gold_Exchange_Price Price { get; set; }
        public tblM_Gold_Exchange_Fee Fee { get; set; }
    }
}
