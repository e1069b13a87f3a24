/*
 * Property bag holding only a string ID; it carries no logic.
 */
using System;

namespace Talberex.Int
{
    public class vw_User_KYC
    {
        public string ID { get; set; }
    }
}
