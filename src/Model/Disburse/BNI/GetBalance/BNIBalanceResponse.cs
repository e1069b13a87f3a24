/*
 * Holds a BNI balance reply: getBalanceResponse wraps the client id and a Params object with the
 * response code, message, timestamp, customer name, currency and balance.
 */
namespace Talberex.Int.Model.Disburse.BNI.GetBalance {
	public class BNIBalanceResponse {
		public class Params {
			public string responseCode { get; set; }
			public string responseMessage { get; set; }
			public string responseTimestamp { get; set; }
			public string customerName { get; set; }
			public string accountCurrency { get; set; }
			/// <summary>
			/// A long, so the balance holds whole numbers only, unlike the string fields beside it.
			/// </summary>
			public long accountBalance { get; set; }
		}

		public class Res {
			public string clientId { get; set; }
			public Params parameters { get; set; }
		}
		public Res getBalanceResponse { get; set; }
	}
}
