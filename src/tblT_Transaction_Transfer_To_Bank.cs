using System;

namespace Talberex.Int
{
    /// <summary>
    /// Records a transfer to a saved bank entry referenced by the UserBankID string, keyed by
    /// TransferID and linked by TransactionID. It carries nullable double amounts, status text,
    /// paid and active flags and dates, with no hash or notes.
    /// </summary>
    public class tblT_Transaction_Transfer_To_Bank
    {
        public string ID { get; set; }
        public string TransferID { get; set; }
        public string UserID { get; set; }
        public string TransactionID { get; set; }
        public string UserBankID { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Stored as assigned, not computed from Amount, AdminFee and UniqCode here.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
    }
}
