/*
 * Holds a rate and its currency, linked to a route by RemittanceID.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Rate
    {
        public string RateID { get; set; }
        public string RemittanceID { get; set; }
        public Nullable<double> Rate { get; set; }
        public string RateCurrency { get; set; }
    }
}
