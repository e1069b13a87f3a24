/*
 * Links a number prefix string to an operator through OperatorID, with an image, an active flag
 * and a creation time.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_PaketData_Operator_Prefix
    {
        public string ID { get; set; }
        public string OperatorID { get; set; }
        public string Prefix { get; set; }
        public string ImageURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
