/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Transaction_Type
    {
        public string ID { get; set; }
    }
}
