/*
 * Describes one product row for an operator, linked by OperatorID. It holds a nominal value, a
 * code, and three prices: general, B2B and partner-to-customer. It also stores admin fees for the
 * customer and the partner, an active flag and a creation time.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_PaketData
    {
        public string PaketDataID { get; set; }
        public string ProductID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string OperatorID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Nullable<double> Nominal { get; set; }
        public string Code { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
