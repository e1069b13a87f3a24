/*
 * Data shapes for bank payouts: a bank list entry, a payout request, and the payout result
 * returned by both create and lookup.
 */
namespace Talberex.Int.Model.Disburse.Xendit
{
   /// <summary>
   /// One bank entry. The two flags say whether that bank code allows a payout and whether it
   /// allows an account-name check.
   /// </summary>
   public class BankListModel
    {
        public string name { get; set; }
        public string code { get; set; }
        public bool can_disburse { get; set; }
        public bool can_name_validate { get; set; }
    }

    /// <summary>
    /// These are plain public properties, so each string starts null and amount starts at 0 until
    /// it is set. Nothing here checks that bank_code matches a BankListModel.code.
    /// </summary>
    public class DoDisbursementRequestModel
    {
        public string external_id { get; set; }
        public double amount { get; set; }
        public string bank_code { get; set; }
        public string account_holder_name { get; set; }
        public string account_number { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// Payout result; amount is read back as a double, the same as in the request.
    /// </summary>
    public class DoDisbursementResponseModel
    {
        public string status { get; set; }
        public string user_id { get; set; }
        public string external_id { get; set; }
        public double amount { get; set; }
        public string bank_code { get; set; }
        public string account_holder_name { get; set; }
        public string disbursement_description { get; set; }
        public string failure_code { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Has the same nine properties as DoDisbursementResponseModel. A change to one type is not
    /// carried over to the other.
    /// </summary>
    public class GetDisbursementResponseModel
    {
        public string status { get; set; }
        public string user_id { get; set; }
        public string external_id { get; set; }
        public double amount { get; set; }
        public string bank_code { get; set; }
        public string account_holder_name { get; set; }
        public string disbursement_description { get; set; }
        public string failure_code { get; set; }
        public string id { get; set; }
    }
}
