using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds one information item with a header, text, a banner URL, an active flag and creation
	/// and deletion audit fields.
	/// </summary>
	public class tblT_Information
	{
		public string ID { get; set; }
		public string Header { get; set; }
		public string Text { get; set; }
		public string BannerURL { get; set; }
		public Nullable<int> isActive { get; set; }
		public string CreatedBy { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public string DeletedBy { get; set; }
		public Nullable<System.DateTime> DateDeleted { get; set; }
	}
}
