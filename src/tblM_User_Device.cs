using System;

namespace Talberex.Int
{
	/// <summary>
	/// Describes one device tied to a user ID through hardware identifiers, an active flag and
	/// added and removed dates; the class has no logic.
	/// </summary>
	public class tblM_User_Device
	{
		/// <summary>
		/// Non-nullable long, so an instance that never sets it reads as 0.
		/// </summary>
		public long ID { get; set; }
		public string UserID { get; set; }
		public string DeviceID { get; set; }
		public string DeviceType { get; set; }
		public string DeviceName { get; set; }
		public string Manufacturer { get; set; }
		public string Brand { get; set; }
		public string Model { get; set; }
		public string IMEI { get; set; }
		public string MEID { get; set; }
		public string AdvertiserID { get; set; }
		public Nullable<int> isActive { get; set; }
		public Nullable<System.DateTime> DateAdded { get; set; }
		public Nullable<System.DateTime> DateRemoved { get; set; }
	}
}
