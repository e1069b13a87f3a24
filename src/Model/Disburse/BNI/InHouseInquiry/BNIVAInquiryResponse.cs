/*
 * Holds a BNI inquiry reply with the same getInHouseInquiryResponse wrapper as the in-house
 * inquiry, but its Params stops at account type and has no type code, sub-category or home branch.
 */
namespace Talberex.Int.Model.Disburse.BNI.InHouseInquiry {
	public class BNIVAInquiryResponse {
		public class Params {
			public string responseCode { get; set; }
			public string responseMessage { get; set; }
			public string responseTimestamp { get; set; }
			public string customerName { get; set; }
			public string accountCurrency { get; set; }
			public string accountNumber { get; set; }
			public string accountStatus { get; set; }
			public string accountType { get; set; }
		}

		public class Res {
			public string clientId { get; set; }
			public Params parameters { get; set; }
		}

		/// <summary>
		/// Stays null, as do its parameters, until set.
		/// </summary>
		public Res getInHouseInquiryResponse { get; set; }
	}
}
