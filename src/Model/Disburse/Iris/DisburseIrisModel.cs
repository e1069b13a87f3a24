/*
 * Plain holders for Iris disbursement data: a balance, the bank list, the detail of one payout, a
 * bank account's name and number, and the payouts reply. BeneficiaryBankModel and PayoutsModel
 * wrap lists of BankModel and PayoutResponseModel, and each list stays null until something sets
 * it.
 */
using System;
using System.Collections.Generic;

namespace Talberex.Int.Model.Disburse.Iris
{
    public class BalanceModel
    {
        /// <summary>
        /// The balance is kept as a string, as is the payout amount below.
        /// </summary>
        public string balance { get; set; }
    }

    public class BankModel
    {
        public string code { get; set; }
        public string name { get; set; }
    }

    public class BeneficiaryBankModel
    {
        public List<BankModel> beneficiary_banks { get; set; }
    }

    public class GetPayoutResponseModel
    {
        public string amount { get; set; }
        public string beneficiary_name { get; set; }
        public string beneficiary_account { get; set; }
        public string bank { get; set; }
        public string reference_no { get; set; }
        public string notes { get; set; }
        public string beneficiary_email { get; set; }
        public string status { get; set; }
        public string created_by { get; set; }
        /// <summary>
        /// Only created_at and updated_at are typed as dates; every other payout field is a string.
        /// </summary>
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class IrisBankAccountModel
    {
        public string account_name { get; set; }
        public string account_no { get; set; }
        public string bank_name { get; set; }
    }

    public class PayoutResponseModel
    {
        public string status { get; set; }
        public string reference_no { get; set; }
    }

    public class PayoutsModel
    {
        /// <summary>
        /// Each entry pairs a status with a reference_no.
        /// </summary>
        public List<PayoutResponseModel> payouts { get; set; }
    }
}
