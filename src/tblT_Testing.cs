using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds a named payload string with a long ID and a creation time.
	/// </summary>
	public class tblT_Testing
	{
		public long ID { get; set; }
		public string Name { get; set; }
		public string Payload { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
	}
}
