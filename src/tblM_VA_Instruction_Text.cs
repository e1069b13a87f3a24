using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds one text line under a header; HeaderID is a non-nullable long of the same type as the
	/// header's key, and isNote is a nullable int flag.
	/// </summary>
	public class tblM_VA_Instruction_Text
	{
		public long ID { get; set; }
		public long HeaderID { get; set; }
		public string Text { get; set; }
		public Nullable<int> isNote { get; set; }
		public Nullable<int> isActive { get; set; }
		public Nullable<long> CreatedBy { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
	}
}
