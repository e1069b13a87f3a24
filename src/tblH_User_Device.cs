/*
 * Holds a single string ID and nothing else.
 */
using System;

namespace Talberex.Int
{
    public class tblH_User_Device
    {
        public string ID { get; set; }
    }
}
