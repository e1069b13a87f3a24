/*
 * Describes one fee entry of a crypto exchange: an amount with its currency, a message and an
 * active flag. It also has created, updated and deleted audit fields, each a user ID, a user name
 * and a date.
 */
using System;

namespace Talberex.Int
{
    public class vw_Crypto_Exchange_Fee
    {
        public vw_Crypto_Exchange_Fee() { }

        public string ID { get; set; }
        public string CryptoExchangeID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Fee and FeeCurrency are separate fields, so the number alone does not say which currency
        /// it is in.
        /// </summary>
        public Nullable<double> Fee { get; set; }
        public string FeeCurrency { get; set; }
        public string Message { get; set; }
        public Nullable<int> isActive { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string DeletedBy { get; set; }
        public string DeletedByName { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedByName { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
    }
}
