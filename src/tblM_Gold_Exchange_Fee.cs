/*
 * Holds a fee amount and its currency, linked to a gold exchange by GoldExchangeID.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Gold_Exchange_Fee
    {
        public string ID { get; set; }
        public string GoldExchangeID { get; set; }
        public Nullable<double> Fee { get; set; }
        public string FeeCurrency { get; set; }
    }
}
