/*
 * Holds one transaction summary together with its payment method, type and provider details as
 * flat settable properties. Amount, AdminFee, UniqCode and Total are each stored rather than
 * computed, so an instance keeps whatever Total it was given even when the parts change.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Transaction
    {
        public string TransactionID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        public string UserID { get; set; }
        public string Name { get; set; }
        public string CountryName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// All four money fields are nullable doubles, so summing them in code gives null as soon
        /// as one is null. For example, Amount 50000 plus a null UniqCode is null.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<int> isActive { get; set; }
        public string PaymentMethodID { get; set; }
        public string PaymentMethodName { get; set; }
        /// <summary>
        /// MaxTimeGiven is a nullable int with no unit or bound enforced here, and it is not linked
        /// to DateExpired.
        /// </summary>
        public Nullable<int> MaxTimeGiven { get; set; }
        public string PaymentTypeID { get; set; }
        public string PaymentType { get; set; }
        public string PaymentProviderID { get; set; }
        public string PaymentProvider { get; set; }
        public string PaymentMethodImageURL { get; set; }
        public string PaymentMethodImageSmallURL { get; set; }
        public string PaymentMethodImageMediumURL { get; set; }
        public string PaymentMethodImageLargeURL { get; set; }
        public string PaymentMethodParam1 { get; set; }
        public string PaymentMethodParam2 { get; set; }
        public string PaymentMethodParam3 { get; set; }
        public string TransactionDetail { get; set; }
    }
}
