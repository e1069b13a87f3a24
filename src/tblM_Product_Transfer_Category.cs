/*
 * Holds a category's name and image, with a nullable active flag and a creation time.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_Transfer_Category
    {
        public string ID { get; set; }
        public string Category { get; set; }
        public string ImageURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
