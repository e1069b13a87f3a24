/*
 * Pairs a BNI payment request with its reply. The request fills its defaults when built: payment
 * method "0", currency "IDR", charging model "OUR" and a debit account copied from KeyModel; the
 * caller sets the credit account, amount, date, references, beneficiary details and signature. The
 * reply nests a Params object under doPaymentResponse that echoes the accounts, amount and
 * currency and adds bank and customer references.
 */
namespace Talberex.Int.Model.Disburse.BNI.Transfer {
	public class BNITransferRequest {
		/// <summary>
		/// Unlike BNIRequest, clientId has no default here and stays null until set.
		/// </summary>
		public string clientId { get; set; }
		public string paymentMethod = "0";
		/// <summary>
		/// Read once at construction, so a later change to KeyModel.BNI_API_ACCOUNT does not reach
		/// an object already built.
		/// </summary>
		public string debitAccountNo = KeyModel.BNI_API_ACCOUNT;
		public string creditAccountNo { get; set; }
		public string valueDate { get; set; }
		public string valueCurrency = "IDR";
		/// <summary>
		/// The amount goes out as a string, while the reply's valueAmount comes back as a long.
		/// </summary>
		public string valueAmount { get; set; }
		public string remark { get; set; }
		public string chargingModelId = "OUR";
		public string customerReferenceNumber { get; set; }
		public string beneficiaryEmailAddress { get; set; }
		public string beneficiaryName { get; set; }
		public string beneficiaryAddress1 { get; set; }
		public string beneficiaryAddress2 { get; set; }
		public string signature { get; set; }
		public string destinationBankCode { get; set; }
	}

	public class BNITransferResponse {
		public class Params {
			public string responseCode { get; set; }
			public string responseMessage { get; set; }
			public string responseTimestamp { get; set; }
			public string debitAccountNo { get; set; }
			public string creditAccountNo { get; set; }
			public long valueAmount { get; set; }
			public string valueCurrency { get; set; }
			public string bankReference { get; set; }
			public string customerReference { get; set; }
		}
		public class Res {
			public string clientId { get; set; }
			public Params parameters { get; set; }
		}
		public Res doPaymentResponse { get; set; }
	}
}
