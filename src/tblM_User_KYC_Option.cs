using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds one option value under a KYC ID, with an active flag and creation and deletion audit
	/// fields.
	/// </summary>
	public class tblM_User_KYC_Option
	{
		/// <summary>
		/// Non-nullable, so it reads as 0 until assigned.
		/// </summary>
		public long KYCID { get; set; }
		public string Value { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
