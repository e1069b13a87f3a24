using System;

namespace Talberex.Int.Model.Disburse.MM
{
    /// <summary>
    /// A bank account as MM checks it: the caller sends BankCode and AccountNo, and MM answers with
    /// the holder's AccountName as well.
    /// </summary>
    public class BankAccountModel
    {
        public string BankCode { get; set; }
        public string AccountNo { get; set; }
        public string AccountName { get; set; }
    }

    /// <summary>
    /// Payout request sent to MM. Amount is in Currency, AmountIDR is the rupiah amount; both are
    /// strings.
    /// </summary>
    public class PayoutRequestModel
    {
        public string PartnerReferenceID { get; set; }
        public int RemittanceID { get; set; }
        public string Currency { get; set; }
        public string AmountIDR { get; set; }
        public string Amount { get; set; }
        public string BeneficiaryName { get; set; }
        public string BeneficiaryBank { get; set; }
        public string BeneficiaryAccount { get; set; }
        public string BeneficiaryEmail { get; set; }
        public string Notes { get; set; }
        public BeneficiaryModel Beneficiary { get; set; }
        public SenderModel Sender { get; set; }
    }

    /// <summary>
    /// The person who receives a payout.
    /// </summary>
    public class BeneficiaryModel
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Identity { get; set; }
    }

    /// <summary>
    /// The person who sends a payout; Identity is the sender's KYC value.
    /// </summary>
    public class SenderModel
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Identity { get; set; }
    }

    /// <summary>
    /// A payout as MM reports it: its own reference, its status and when that status was set.
    /// </summary>
    public class PayoutResponseModel
    {
        public string ReferenceID { get; set; }
        public string Status { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
