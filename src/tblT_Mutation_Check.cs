using System;

namespace Talberex.Int
{
	/// <summary>
	/// Records one suspected issue on a transaction together with its disbursement provider and a
	/// description. Separate investigated and solved flags each carry a date, and five generic
	/// string parameters follow. The class enforces no order between being investigated and being
	/// solved.
	/// </summary>
	public class tblT_Mutation_Check
	{
		public string ID { get; set; }
		public string TransactionID { get; set; }
		public string DisbursementProvider { get; set; }
		public string Description { get; set; }
		public Nullable<System.DateTime> DateSuspected { get; set; }
		public Nullable<int> isInvestigated { get; set; }
		public Nullable<System.DateTime> DateInvestigated { get; set; }
		public Nullable<int> isSolved { get; set; }
		public Nullable<System.DateTime> DateSolved { get; set; }
		public string Param1 { get; set; }
		public string Param2 { get; set; }
		public string Param3 { get; set; }
		public string Param4 { get; set; }
		public string Param5 { get; set; }
	}
}
