using System;

namespace Talberex.Int
{
	/// <summary>
	/// Carries the same fields as tblT_Promo_Banner plus a TypeID string. Position, expiry and the
	/// active flag are stored as given, with no check between them.
	/// </summary>
	public class tblT_Promo_Product
	{
		public string ID { get; set; }
		/// <summary>
		/// A string, unlike the long keys used by the instruction records.
		/// </summary>
		public string TypeID { get; set; }
		public string ProductID { get; set; }
		public string Header { get; set; }
		public string Text { get; set; }
		public string ButtonActionText { get; set; }
		public string BannerURL { get; set; }
		public Nullable<int> Position { get; set; }
		public Nullable<int> isActive { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public string CreatedBy { get; set; }
		public Nullable<System.DateTime> DateExpired { get; set; }
		public string DeletedBy { get; set; }
		public Nullable<System.DateTime> DateDeleted { get; set; }
	}
}
