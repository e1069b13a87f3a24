/*
 * Extends the Raya transfer shape to another bank, adding the destination account name, bankCode
 * and reffNo to the request; the reply keeps the same four string fields.
 */
namespace Talberex.Int.Model.Disburse.Raya.TransferOther {

	public class RayaTransferOtherRequest {
		public string accountNoSource { get; set; }
		public string accountNoDestination { get; set; }
		public string accountNameDestination { get; set; }
		/// <summary>
		/// An int, unlike the string amounts in the BRI requests.
		/// </summary>
		public int amount { get; set; }
		public string institutionName { get; set; }
		public string deviceInfo { get; set; }
		public string sequenceNumber { get; set; }
		public string remark { get; set; }
		public string bankCode { get; set; }
		public string reffNo { get; set; }
	}

	public class RayaTransferOtherResponse {
		public string errorDescription { get; set; }
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		public string status { get; set; }
	}
}
