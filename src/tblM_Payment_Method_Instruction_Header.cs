/*
 * Groups instruction texts under a numeric HeaderID for one payment method. Each text points back
 * to its header through its own HeaderID.
 */
using System;
using System.Collections.Generic;

namespace Talberex.Int
{
    public class tblM_Payment_Method_Instruction_Header
    {
        public long HeaderID { get; set; }
        public string PaymentMethodID { get; set; }
        public List<tblM_Payment_Method_Instruction_Text> Instruction { get; set; }
    }
}
