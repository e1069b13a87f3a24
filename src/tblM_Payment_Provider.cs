/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Payment_Provider
    {
        public string PaymentProviderID { get; set; }
    }
}
