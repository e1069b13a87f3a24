/*
 * Pairs a BRI transfer request with its reply. The request carries a referral number, both
 * accounts, the amount as a string, a remark and a date-time, with FeeType preset to "OUR"; the
 * reply gives status, code, description, JournalSeq and a Data block.
 */
namespace Talberex.Int.Model.Disburse.BRI.Transfer {
	public class BRITransferRequest {
		public string NoReferral { get; set; }
		public string sourceAccount { get; set; }
		public string beneficiaryAccount { get; set; }
		public string Amount { get; set; }
		public string FeeType = "OUR";
		public string remark { get; set; }
		public string transactionDateTime { get; set; }
	}

	public class BRITransferResponse {

		public class Data {
			public string noreferral { get; set; }
			public string noRekAsal { get; set; }
			public string noRekTujuan { get; set; }
			public string amount { get; set; }
			public string remark { get; set; }
			public string namaTrx { get; set; }
		}
		public bool status { get; set; }
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		public string JournalSeq { get; set; }
		/// <summary>
		/// Created with the response, so data is not null even when nothing fills it.
		/// </summary>
		public Data data = new Data();
	}
}
