/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Promo_Product_Type
    {
        public string ID { get; set; }
    }
}
