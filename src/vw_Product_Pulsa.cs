/*
 * Describes one Pulsa product offer that has both a type and an operator. It also holds a partner,
 * a code, a nominal value, three price levels, two admin fees, an active flag with a message,
 * country names, timestamps and the operator's image link.
 */
using System;

namespace Talberex.Int
{
    public class vw_Product_Pulsa
    {
        public vw_Product_Pulsa() { }

        public string PulsaID { get; set; }
        public string ProductID { get; set; }
        public string Product { get; set; }
        /// <summary>
        /// Among the product offer shapes here, only this one carries both TypeID/Type and
        /// OperatorID/Operator; vw_Product_Electricity has only a type and vw_Product_PaketData
        /// only an operator.
        /// </summary>
        public string TypeID { get; set; }
        public string Type { get; set; }
        public string OperatorID { get; set; }
        public string PartnerID { get; set; }
        public string Operator { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public Nullable<double> Nominal { get; set; }
        public Nullable<double> Price { get; set; }
        public Nullable<double> PriceB2B { get; set; }
        public Nullable<double> PricePartnerToCustomer { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> AdminFeePartner { get; set; }
        public Nullable<int> isActive { get; set; }
        public string Message { get; set; }
        public Nullable<long> CountryID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string OperatorImageURL { get; set; }
        public string CountryName { get; set; }
        public string LongCountryName { get; set; }
    }
}
