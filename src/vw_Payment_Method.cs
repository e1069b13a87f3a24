/*
 * Describes a payment method with its type and provider given both as IDs and as names. It also
 * holds availability and active flags, a message, a maximum time value, and a general image link
 * plus three sized ones.
 */
using System;

namespace Talberex.Int
{
    public class vw_Payment_Method
    {
        public vw_Payment_Method() { }

        public string PaymentMethodID { get; set; }
        public string PaymentTypeID { get; set; }
        public string PaymentType { get; set; }
        public string PaymentProviderID { get; set; }
        public string PaymentProvider { get; set; }
        public string Name { get; set; }
        public Nullable<int> MaxTimeGiven { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isAvailable { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// CreatedBy is a nullable long in this class, while other shapes here such as
        /// vw_Disbursement_Method hold CreatedBy as a string.
        /// </summary>
        public Nullable<long> CreatedBy { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string ImageURL { get; set; }
        public string ImageSmallURL { get; set; }
        public string ImageMediumURL { get; set; }
        public string ImageLargeURL { get; set; }
    }
}
