/*
 * Holds a product's ID, its name and a nullable active flag.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product
    {
        public string ProductID { get; set; }
        public string Product { get; set; }
        public Nullable<int> isActive { get; set; }
    }
}
