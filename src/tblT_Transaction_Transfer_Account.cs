using System;

namespace Talberex.Int
{
    /// <summary>
    /// Holds one transfer row between two parties given as TransferFrom and TransferTo strings,
    /// linked by TransactionID and TransferAccountID. It has the same amounts, category, notes,
    /// status, flags, dates and hash as tblT_Transaction_Transfer, but no beneficiary or partner
    /// reference.
    /// </summary>
    public class tblT_Transaction_Transfer_Account
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string TransferAccountID { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// Plain strings with no check that source and destination differ.
        /// </summary>
        public string TransferFrom { get; set; }
        public string TransferTo { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Stored as assigned; no sum of the other amounts is computed here.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string CategoryID { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string Hash { get; set; }
    }
}
