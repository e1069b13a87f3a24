/*
 * Describes one price entry of a gold exchange with both a sell price and a buy price, each paired
 * with its own currency string. It also holds a message, an active flag, and created, updated and
 * deleted audit fields.
 */
using System;

namespace Talberex.Int
{
    public class vw_Gold_Exchange_Price
    {
        public vw_Gold_Exchange_Price() { }

        public string ID { get; set; }
        public string GoldExchangeID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SellPrice and BuyPrice are independent nullables, so either can be null while the other
        /// is set.
        /// </summary>
        public Nullable<double> SellPrice { get; set; }
        public string SellPriceCurrency { get; set; }
        public Nullable<double> BuyPrice { get; set; }
        public string BuyPriceCurrency { get; set; }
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
