using System;

namespace Talberex.Int
{
	/// <summary>
	/// Records one suspected case against a user ID with a subject, a description, a recovery flag
	/// with its date, a status string, and five untyped string parameters whose meaning is not
	/// fixed by this class. The suspected and recovered dates are set independently.
	/// </summary>
	public class tblT_Fraud
	{
		public string ID { get; set; }
		public string UserID { get; set; }
		public string Subject { get; set; }
		public string Description { get; set; }
		public string Password { get; set; }
		public string CurrentPassword { get; set; }
		public Nullable<System.DateTime> DateSuspected { get; set; }
		public Nullable<int> isRecovered { get; set; }
		public Nullable<System.DateTime> DateRecovered { get; set; }
		public string Param1 { get; set; }
		public string Param2 { get; set; }
		public string Param3 { get; set; }
		public string Param4 { get; set; }
		public string Param5 { get; set; }
		public string Status { get; set; }
	}
}
