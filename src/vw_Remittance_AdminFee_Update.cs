/*
 * Holds one admin fee change record, with PayloadBefore and PayloadAfter carrying the two states
 * as strings that are never parsed or compared here.
 */
namespace Talberex.Int
{
    using System;

    public partial class vw_Remittance_AdminFee_Update
    {
        public long ID { get; set; }
        public string AdminFeeID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public Nullable<System.DateTime> UpdatedBy { get; set; }
        public string UpdatedByName { get; set; }
    }
}
