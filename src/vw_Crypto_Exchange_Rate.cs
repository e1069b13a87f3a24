/*
 * Describes one rate entry of a crypto exchange: a rate and a margin, each with its own currency
 * string, plus a message and an active flag. It also has created, updated and deleted audit
 * fields.
 */
using System;

namespace Talberex.Int
{
    public class vw_Crypto_Exchange_Rate
    {
        public vw_Crypto_Exchange_Rate() { }

        public string ID { get; set; }
        public string CryptoExchangeID { get; set; }
        public string Name { get; set; }
        public Nullable<double> Rate { get; set; }
        public string RateCurrency { get; set; }
        /// <summary>
        /// Margin has its own currency field apart from RateCurrency, so code that combines the two
        /// values has to compare both currency strings.
        /// </summary>
        public Nullable<double> Margin { get; set; }
        public string MarginCurrency { get; set; }
        public string Message { get; set; }
        public Nullable<int> isActive { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string DeletedBy { get; set; }
        public string DeletedByName { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
        public string UpdatedBy { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedByName { get; set; }
    }
}
