/*
 * Holds a type label for a product, linked by ProductID.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_Electricity_Type
    {
        public string ID { get; set; }
        public string ProductID { get; set; }
        public string Type { get; set; }
    }
}
