/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Balance
    {
        public string ID { get; set; }
    }
}
