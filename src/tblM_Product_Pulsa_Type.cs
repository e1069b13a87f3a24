/*
 * Holds a type's string ID and its label.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_Pulsa_Type
    {
        public string ID { get; set; }
        public string Type { get; set; }
    }
}
