/*
 * Holds a setting ID and its string value.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Setting_Sort
    {
        public string ID { get; set; }
        public string Value { get; set; }
    }
}
