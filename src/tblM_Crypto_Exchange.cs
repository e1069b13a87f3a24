/*
 * Describes a currency pair with a name, description and image. Its rate and fee are nested as
 * whole objects rather than IDs, so one instance carries the full quote.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Crypto_Exchange
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageURL { get; set; }
        public string FromCurrency { get; set; }
        public string ToCurrency { get; set; }
        public tblM_Crypto_Exchange_Rate Rate { get; set; }
        public tblM_Crypto_Exchange_Fee Fee { get; set; }
    }
}
