/*
 * Holds one history entry for a change to a company branch's remittance admin fee, with its state
 * before and after as two payload strings and the update's date and updater fields.
 */
using System;

namespace Talberex.Int
{
    public class vwh_Remittance_Company_Branch_AdminFee_Update
    { 
   	     public vwh_Remittance_Company_Branch_AdminFee_Update() { }

         public long ID { get; set; }
         public string AdminFeeID { get; set; }
         public string PayloadBefore { get; set; }
         public string PayloadAfter { get; set; }
         public Nullable<System.DateTime> DateUpdated { get; set; }
         public Nullable<System.DateTime> UpdatedBy { get; set; }
         public string UpdatedByName { get; set; }
    }
}
