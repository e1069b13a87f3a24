/*
 * Pairs a Raya account validation request, giving source and destination accounts, an amount and
 * the institution, with a reply listing Data entries of seqNum, destination account and name.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.Disburse.Raya.AccountValidation {

	public class RayaValidationRequest {
		public string deviceInfo { get; set; }
		public string accountNoSource { get; set; }
		public string accountNoDestination { get; set; }
		/// <summary>
		/// An int, so the amount has no fractional part and cannot exceed 2,147,483,647.
		/// </summary>
		public int amount { get; set; }
		public string institutionName { get; set; }
	}

	public class RayaValidationResponse {
		public class data {
			public string seqNum { get; set; }
			public string accountNoDestination { get; set; }
			public string name { get; set; }
		}

		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		public string errorDescription { get; set; }
		/// <summary>
		/// Starts as an empty list.
		/// </summary>
		public List<data> Data = new List<data>();
	}
}
