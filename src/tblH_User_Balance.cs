/*
 * Records one balance movement: the previous balance, the amount, admin fee and unique code
 * involved, and the resulting balance and held balance.
 */
using System;

namespace Talberex.Int
{
    public class tblH_User_Balance
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public string TransactionID { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Every amount is a nullable double, so an absent value reads as null rather than zero.
        /// </summary>
        public Nullable<double> BalancePrevious { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        public Nullable<double> Balance { get; set; }
        public Nullable<double> BalanceHold { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
    }
}
