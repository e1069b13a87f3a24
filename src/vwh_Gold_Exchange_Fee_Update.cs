/*
 * Holds one history entry for a change to a gold exchange fee, with its state before and after as
 * two payload strings and who made the change and when.
 */
using System;

namespace Talberex.Int
{
    public class vwh_Gold_Exchange_Fee_Update
    { 
         public vwh_Gold_Exchange_Fee_Update() { }

         public long ID { get; set; }
         public string GoldExchangeFeeID { get; set; }
         public string PayloadBefore { get; set; }
         public string PayloadAfter { get; set; }
         public Nullable<System.DateTime> DateUpdated { get; set; }
         public string UpdatedBy { get; set; }
         public string UpdatedByName { get; set; }
    }
}
