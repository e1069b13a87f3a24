/*
 * Holds a product's admin fee and a promotional admin fee, with a nullable isPromo flag.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_AdminFee
    {
        public string ProductID { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> PromoAdminFee { get; set; }
        public Nullable<int> isPromo { get; set; }
    }
}
