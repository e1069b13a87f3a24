/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Product_Topup
    {
        public string ID { get; set; }
    }
}
