/*
 * Holds a fee amount and its currency, linked to a route by RemittanceID.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Fee
    {
        public string RateFeeID { get; set; }
        public string RemittanceID { get; set; }
        public Nullable<double> Fee { get; set; }
        public string FeeCurrency { get; set; }
    }
}
