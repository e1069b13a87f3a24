/*
 * Holds one transaction header: product, user and payment method IDs, nullable double amounts,
 * three free-form payment method parameters, status text, creation and expiry dates and an active
 * flag.
 */
using Talberex.Int;
using System;

namespace Talberex.Int
{
    public class tblT_Transaction
    {
        public string TransactionID { get; set; }
        public string ProductID { get; set; }
        public string UserID { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Stored as assigned; nothing here derives Total from Amount, AdminFee and UniqCode, so
        /// whoever fills the object sets it.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string PaymentMethodID { get; set; }
        public string PaymentMethodParam1 { get; set; }
        public string PaymentMethodParam2 { get; set; }
        public string PaymentMethodParam3 { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<int> isActive { get; set; }
    }
}
