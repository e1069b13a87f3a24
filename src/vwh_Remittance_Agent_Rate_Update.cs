/*
 * Holds one history entry for a change to an agent's remittance rate, with its state before and
 * after as two payload strings and the update's date and updater fields.
 */
using System;

namespace Talberex.Int
{
    public class vwh_Remittance_Agent_Rate_Update
    { 
   	     public vwh_Remittance_Agent_Rate_Update() { }

         public long ID { get; set; }
         public string RateID { get; set; }
         public string PayloadBefore { get; set; }
         public string PayloadAfter { get; set; }
         public Nullable<System.DateTime> DateUpdated { get; set; }
         public Nullable<System.DateTime> UpdatedBy { get; set; }
         public string UpdatedByName { get; set; }
    }
}
