/*
 * Describes a route from one country and currency to another, with a flag for currency exchange,
 * and nests the route's rate and fee objects.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance
    {
        public string ID { get; set; }
        public Nullable<long> FromCountryID { get; set; }
        public string FromCountryIDCurrency { get; set; }
        public Nullable<long> ToCountryID { get; set; }
        public string ToCountryIDCurrency { get; set; }
        public Nullable<int> isHaveCurrencyExchange { get; set; }
        public tblM_Remittance_Rate Rate { get; set; }
        public tblM_Remittance_Fee Fee { get; set; }
    }
}
