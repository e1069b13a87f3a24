using System;

namespace Talberex.Int
{
	/// <summary>
	/// Links a user ID and a payment method ID to an account number, a holder name and a message,
	/// with created and modified dates and an active flag.
	/// </summary>
	public class tblM_User_VA
	{
		public string VAID { get; set; }
		public string UserID { get; set; }
		public string PaymentMethodID { get; set; }
		public string VANumber { get; set; }
		public string VAAccountHolder { get; set; }
		public string Message { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public Nullable<System.DateTime> DateModified { get; set; }
		public Nullable<int> isActive { get; set; }
	}
}
