/*
 * Holds one account-to-account transfer record as flat settable properties. The sender and the
 * receiver each have an identifier, a name, a country ID and a phone, next to the money, status
 * and category fields.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction_Transfer_Account
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string TransferAccountID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public string TransferFrom { get; set; }
        public string TransferFromName { get; set; }
        /// <summary>
        /// TransferFromCountryID and TransferToCountryID are independent nullable longs, so the two
        /// sides may share a country, differ, or have none recorded.
        /// </summary>
        public Nullable<long> TransferFromCountryID { get; set; }
        public string TransferFromPhone { get; set; }
        public string TransferTo { get; set; }
        public string TransferToName { get; set; }
        public Nullable<long> TransferToCountryID { get; set; }
        public string TransferToPhone { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Total is a stored value. With Amount 1000 and AdminFee 50, Total holds whatever was
        /// assigned, not necessarily 1050.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string CategoryID { get; set; }
        public string Category { get; set; }
        public string CategoryImageURL { get; set; }
    }
}
