/*
 * Holds a balance in one currency with its update time, and a generic reply of status, message and
 * untyped data.
 */
using System;

namespace Talberex.Int.Model.Disburse.MM
{
    public class MMBalanceModel
    {
        public string Currency { get; set; }
        public string Balance { get; set; }
        public DateTime DateUpdated { get; set; }
    }

    public class MMOutputModel
    {
        public string status { get; set; }
        /// <summary>
        /// Typed as object, so callers must cast or convert it before use.
        /// </summary>
        public object data { get; set; }
        public string message { get; set; }
    }
}
