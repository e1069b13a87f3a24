using System;

namespace Talberex.Int
{
	/// <summary>
	/// Stores one raw payload string with its partner name and receipt time.
	/// </summary>
	public class tblT_Callback
	{
		public string ID { get; set; }
		public string Partner { get; set; }
		public string Payload { get; set; }
		public Nullable<System.DateTime> DateReceived { get; set; }
	}
}
