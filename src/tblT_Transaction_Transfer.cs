using System;

namespace Talberex.Int
{
    /// <summary>
    /// Holds one transfer row linked by TransactionID, naming a beneficiary ID, a category ID and
    /// free-text notes. It carries Amount, AdminFee, UniqCode and Total as nullable doubles, status
    /// text, paid and active flags, a partner reference ID, dates and a hash. No member has logic.
    /// </summary>
    public class tblT_Transaction_Transfer
    {
        public string ID { get; set; }
        public string TransactionID { get; set; }
        public string TransferID { get; set; }
        public string UserID { get; set; }
        public string BeneficiaryID { get; set; }
        public Nullable<double> Amount { get; set; }
        public Nullable<double> AdminFee { get; set; }
        public Nullable<double> UniqCode { get; set; }
        /// <summary>
        /// Stored as assigned, not derived from the other amounts here.
        /// </summary>
        public Nullable<double> Total { get; set; }
        public string CategoryID { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string PartnerReferenceID { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// Independent of isActive and Status; the class keeps none of them consistent.
        /// </summary>
        public Nullable<int> isPaid { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public string Hash { get; set; }
    }
}
