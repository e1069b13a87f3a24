/*
 * Holds one instruction entry and the HeaderID of the header that owns it.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Payment_Method_Instruction_Text
    {
        public long ID { get; set; }
        public long HeaderID { get; set; }
    }
}
