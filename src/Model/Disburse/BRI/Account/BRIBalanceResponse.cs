/*
 * Holds a BRI balance reply with a status flag, response code and description, and a Data object
 * with the source account, its name, status, balance and registration status.
 */
namespace Talberex.Int.Model.Disburse.BRI.Account {
	public class BRIBalanceResponse {
		public class Data {
			public string sourceAccount { get; set; }
			public string sourceAccountName { get; set; }
			public string sourceAccountStatus { get; set; }
			public string sourceAccountBalace { get; set; }
			public string registrationStatus { get; set; }
		}
		public bool status { get; set; }
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		/// <summary>
		/// Created with the response, so data is not null even when nothing fills it; the balance
		/// inside is a string.
		/// </summary>
		public Data data = new Data();
	}
}
