/*
 * Pairs a BRI transfer to another bank, picked by bankCode and naming the beneficiary, with a flat
 * reply of response code, descriptions and JournalSeq.
 */
namespace Talberex.Int.Model.Disburse.BRI.TransferOther {
	/// <summary>
	/// Unlike BRITransferRequest it has no FeeType, remark or transactionDateTime.
	/// </summary>
	public class BRITransferOtherRequest {
		public string NoReferral { get; set; }
		public string bankCode { get; set; }
		public string sourceAccount { get; set; }
		public string beneficiaryAccount { get; set; }
		public string beneficiaryAccountName { get; set; }
		public string Amount { get; set; }
	}

	public class BRITransferOtherResponse {
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		public string errorDescription { get; set; }
		public string JournalSeq { get; set; }
	}
}
