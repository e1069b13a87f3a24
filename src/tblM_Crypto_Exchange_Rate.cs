/*
 * Holds an exchange rate, its currency and the time it was last updated, linked to an exchange by
 * CryptoExchangeID.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Crypto_Exchange_Rate
    {
        public string ID { get; set; }
        public string CryptoExchangeID { get; set; }
        public Nullable<double> Rate { get; set; }
        public string RateCurrency { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
    }
}
