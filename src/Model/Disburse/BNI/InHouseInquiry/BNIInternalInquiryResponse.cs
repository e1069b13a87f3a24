/*
 * Holds a BNI in-house inquiry reply: the getInHouseInquiryResponse wrapper carries a client id
 * and a Params object with the response code and message plus the account's name, currency,
 * number, status, type, type code, sub-category and home branch.
 */
namespace Talberex.Int.Model.Disburse.BNI.InHouseInquiry {
	public class BNIInternalInquiryResponse {
		public class Params {
			public string responseCode { get; set; }
			public string responseMessage { get; set; }
			public string responseTimestamp { get; set; }
			public string customerName { get; set; }
			public string accountCurrency { get; set; }
			public string accountNumber { get; set; }
			public string accountStatus { get; set; }
			public string accountType { get; set; }
			public string accountTypeCode { get; set; }
			public string subCategory { get; set; }
			public string homeBranch { get; set; }
		}

		public class Res {
			public string clientId { get; set; }
			public Params parameters { get; set; }
		}

		/// <summary>
		/// Neither this wrapper nor its parameters is created by default, so both stay null until
		/// something sets them.
		/// </summary>
		public Res getInHouseInquiryResponse { get; set; }
	}
}
