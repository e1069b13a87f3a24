using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds one version string per OS with trial and active int flags and creation and deletion
	/// audit fields.
	/// </summary>
	public class tblM_Version
	{
		public string ID { get; set; }
		public string Version { get; set; }
		public string OS { get; set; }
		public Nullable<int> isTrial { get; set; }
		public Nullable<int> isActive { get; set; }
		/// <summary>
		/// Not nullable, so an unset value reads as DateTime.MinValue, not null.
		/// </summary>
		public System.DateTime DateCreated { get; set; }
		public string CreatedBy { get; set; }
		public string DeletedBy { get; set; }
		public Nullable<System.DateTime> DateDeleted { get; set; }
	}
}
