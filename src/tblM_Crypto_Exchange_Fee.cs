/*
 * Holds a fee amount and its currency, linked to an exchange by CryptoExchangeID.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Crypto_Exchange_Fee
    {
        public string ID { get; set; }
        public string CryptoExchangeID { get; set; }
        public Nullable<double> Fee { get; set; }
        public string FeeCurrency { get; set; }
    }
}
