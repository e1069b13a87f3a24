/*
 * Describes a payment method for a country: its type, name, active and currency-exchange flags, a
 * maximum time value and two spare strings.
 */
using System;
using System.Collections.Generic;

namespace Talberex.Int
{
    public class tblM_Payment_Method
    {
        public string PaymentMethodID { get; set; }
        public string PaymentTypeID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string Name { get; set; }
        public Nullable<int> MaxTimeGiven { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isHaveCurrencyExchange { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        /// <summary>
        /// Each header carries its own list of instruction texts, so the method holds a two-level
        /// tree of steps.
        /// </summary>
        public List<tblM_Payment_Method_Instruction_Header> HowToPay { get; set; }
    }
}
