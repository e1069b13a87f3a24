using System;

namespace Talberex.Int
{
    /// <summary>
    /// Records one verification entry for a user: a value and three media URLs filed under a KYCID,
    /// and three separate review outcomes (approved, rejected, void). Each outcome has its own int
    /// flag, actor and date, and rejected and void also carry a reason. Nothing here keeps those
    /// flags exclusive or in step with the Status string, so any combination can be stored.
    /// </summary>
    public class tblM_User_KYC
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public Nullable<long> KYCID { get; set; }
        public string KYCValue { get; set; }
        public string KYCURL { get; set; }
        public string SelfieURL { get; set; }
        public string VideoURL { get; set; }
        public Nullable<System.DateTime> DateRegistered { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public Nullable<int> isApproved { get; set; }
        public string ApprovedBy { get; set; }
        public Nullable<System.DateTime> DateApproved { get; set; }
        public Nullable<int> isRejected { get; set; }
        public string RejectedBy { get; set; }
        public Nullable<System.DateTime> DateRejected { get; set; }
        public string RejectReason { get; set; }
        public Nullable<int> isVoid { get; set; }
        public string VoidBy { get; set; }
        public Nullable<System.DateTime> DateVoid { get; set; }
        public string VoidReason { get; set; }
        public string Status { get; set; }
    }
}
