namespace Talberex.Int.Model.Disburse.BRI.AccountValidation {
	/// <summary>
	/// Account numbers are held as strings, as in the other BRI requests, so every digit and
	/// leading zero is kept.
	/// </summary>
	public class BRIValidationRequest {
		public string sourceaccount { get; set; }
		public string destinationaccount { get; set; }
	}

	/// <summary>
	/// Carries both the source and the beneficiary account in one object.
	/// </summary>
	public class BRIValidationResponse {
		public class data {
			public string sourceAccount { get; set; }
			public string sourceAccountName { get; set; }
			public string sourceAccountStatus { get; set; }
			/// <summary>
			/// The spelling has to stay as it is to match the JSON key.
			/// </summary>
			public string sourceAccountBalace { get; set; }
			public string registrationStatus { get; set; }
			public string beneficiaryAccount { get; set; }
			public string beneficiaryAccountName { get; set; }
			public string beneficiaryAccountStatus { get; set; }
		}
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Already initialised, so Data is non-null when the reply leaves it out.
		/// </summary>
		public data Data = new data();
	}
}
