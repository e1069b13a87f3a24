using System;

namespace Talberex.Int
{
	/// <summary>
	/// Keyed by TransactionID, this stores coordinates and an IP address, all as strings, so no
	/// numeric range or format is checked.
	/// </summary>
	public class tblT_Transaction_Geolocation
	{
		public string TransactionID { get; set; }
		public string Longitude { get; set; }
		public string Latitude { get; set; }
		public string Altitude { get; set; }
		public string IPAddress { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public string PW { get; set; }
	}
}
