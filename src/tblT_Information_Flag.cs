using System;

namespace Talberex.Int
{
	/// <summary>
	/// Tracks per-user state for one information item: InformationID and UserID are plain strings,
	/// and the shown and read flags each have their own date, which this class does not keep in
	/// step.
	/// </summary>
	public class tblT_Information_Flag
	{
		public string ID { get; set; }
		public string InformationID { get; set; }
		public string UserID { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public Nullable<int> isShown { get; set; }
		public Nullable<System.DateTime> DateShown { get; set; }
		public Nullable<int> isRead { get; set; }
		public Nullable<System.DateTime> DateRead { get; set; }
	}
}
