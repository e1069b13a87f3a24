/*
 * Holds a bank with a numeric ID, two code strings and one spare string.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Bank
    {
        public long BankID { get; set; }
        public string Code { get; set; }
        public string BankCode { get; set; }
        public string Param1 { get; set; }
    }
}
