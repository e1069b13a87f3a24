/*
 * Pairs a Raya transfer request, carrying both accounts, an int amount, institution, device info,
 * sequence number and remark, with a flat reply of status, code and descriptions.
 */
namespace Talberex.Int.Model.Disburse.Raya.Transfer {

	public class RayaTransferRequest {
		public string accountNoSource { get; set; }
		public string accountNoDestination { get; set; }
		public int amount { get; set; }
		public string institutionName { get; set; }
		public string deviceInfo { get; set; }
		public string sequenceNumber { get; set; }
		public string remark { get; set; }
	}

	public class RayaTransferResponse {
		public string errorDescription { get; set; }
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		/// <summary>
		/// A string here, while the Raya balance and mutation replies use a bool status.
		/// </summary>
		public string status { get; set; }
	}
}
