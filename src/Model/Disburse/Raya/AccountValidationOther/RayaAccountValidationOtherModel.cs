/*
 * Follows the in-bank validation shape with a bankCode added to the request, while each reply
 * entry holds seqNum, account number, type and name instead of the destination account.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.Disburse.Raya.AccountValidationOther {

	public class RayaValidationOtherRequest {
		public string deviceInfo { get; set; }
		public string accountNoSource { get; set; }
		public string accountNoDestination { get; set; }
		/// <summary>
		/// As in the other Raya requests, an int caps the amount at 2,147,483,647 with no
		/// fractional part.
		/// </summary>
		public int amount { get; set; }
		public string bankCode { get; set; }
		public string institutionName { get; set; }
	}

	public class RayaValidationOtherResponse {
		public class data {
			public string seqNum { get; set; }
			public string accountNo { get; set; }
			public string type { get; set; }
			public string name { get; set; }
		}

		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		public string errorDescription { get; set; }
		/// <summary>
		/// Starts empty, so callers can loop over it even when no entries come back.
		/// </summary>
		public List<data> Data = new List<data>();
	}
}
