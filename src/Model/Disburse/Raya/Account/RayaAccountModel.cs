/*
 * Pairs Raya balance and mutation requests with their replies. Both requests name the account,
 * institution and device info, and the mutation request adds start and finish dates as strings.
 * The balance reply returns data as a bare string array, while the mutation reply holds Data rows
 * whose every value is a string.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.Disburse.Raya.Account {

	public class RayaBalanceRequest {
		public string accountNumber { get; set; }
		public string institutionName { get; set; }
		public string deviceInfo { get; set; }
	}

	public class RayaBalanceResponse {
		public bool status { get; set; }
		public string responseDescription { get; set; }
		public string responseCode { get; set; }
		/// <summary>
		/// A plain array that is not created by default, so it is null unless the reply fills it.
		/// </summary>
		public string[] data { get; set; }
	}

	public class RayaMutationRequest {
		public string accountNumber { get; set; }
		public string institutionName { get; set; }
		public string deviceInfo { get; set; }
		public string startDate { get; set; }
		public string finishDate { get; set; }
	}

	public class RayaMutationResponse {
		public class Data {
			public string tanggal { get; set; }
			public string jam { get; set; }
			public string tipeRekening { get; set; }
			public string dorc { get; set; }
			public string nominal { get; set; }
			public string saldo { get; set; }
			public string remark { get; set; }
			public string Reff { get; set; }
			public string ECFlag { get; set; }
		}

		public bool status { get; set; }
		public string responseDescription { get; set; }
		public string errorDescription { get; set; }
		/// <summary>
		/// Starts empty, so a reply without rows yields an empty list rather than null.
		/// </summary>
		public List<Data> data = new List<Data>();
	}
}
