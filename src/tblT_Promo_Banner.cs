using System;

namespace Talberex.Int
{
	/// <summary>
	/// Describes one promotional banner for a product: header, text, button label, image URL, an
	/// ordering position, an active flag, an expiry date and creation and deletion audit fields.
	/// </summary>
	public class tblT_Promo_Banner
	{
		public string ID { get; set; }
		public string ProductID { get; set; }
		public string Header { get; set; }
		public string Text { get; set; }
		public string ButtonActionText { get; set; }
		public string BannerURL { get; set; }
		/// <summary>
		/// Nullable int, so a banner may have no position at all; any ordering by it is done
		/// outside this class.
		/// </summary>
		public Nullable<int> Position { get; set; }
		public Nullable<int> isActive { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public string CreatedBy { get; set; }
		public Nullable<System.DateTime> DateExpired { get; set; }
		public string DeletedBy { get; set; }
		public Nullable<System.DateTime> DateDeleted { get; set; }
	}
}
