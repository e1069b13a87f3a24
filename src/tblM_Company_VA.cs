/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Company_VA
    {
        public string ID { get; set; }
    }
}
