/*
 * Holds one balance ledger entry. BalancePrevious, the movement fields, and the resulting Balance
 * and BalanceHold are all stored values.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_User_Balance
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public string Name { get; set; }
        public string TransactionID { get; set; }
        public string Type { get; set; }
        public Nullable<double> BalancePrevious { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Balance is not computed from BalancePrevious and Amount. With BalancePrevious 1000 and
        /// Amount 200, the class holds whatever Balance was assigned, not 1200 by itself.
        /// </summary>
        public Nullable<double> Balance { get; set; }
        public Nullable<double> BalanceHold { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
    }
}
