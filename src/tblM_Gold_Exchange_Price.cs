/*
 * Holds buy and sell prices for a gold exchange, linked by GoldExchangeID, with the time they were
 * updated.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Gold_Exchange_Price
    {
        public string ID { get; set; }
        public string GoldExchangeID { get; set; }
        public Nullable<double> BuyPrice { get; set; }
        public Nullable<double> SellPrice { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
    }
}
