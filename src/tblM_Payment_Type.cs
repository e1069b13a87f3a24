/*
 * Holds a payment type, a string listing the country IDs where it is available, and a nullable
 * active flag.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Payment_Type
    {
        public string PaymentTypeID { get; set; }
        public string Type { get; set; }
        public string CountryIDAvailable { get; set; }
        public Nullable<int> isActive { get; set; }
    }
}
