using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds one header row keyed by a long HeaderID and scoped by a nullable payment method ID.
	/// </summary>
	public class tblM_VA_Instruction_Header
	{
		public long HeaderID { get; set; }
		public Nullable<long> PaymentMethodID { get; set; }
		public string Header { get; set; }
		public Nullable<int> isActive { get; set; }
		/// <summary>
		/// A nullable long here, where most of the other records hold the creator as a string.
		/// </summary>
		public Nullable<long> CreatedBy { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
	}
}
