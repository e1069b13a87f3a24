using System;

namespace Talberex.Int
{
	/// <summary>
	/// Has the same fields as the postpaid row plus a PLNCode string. It has a single nullable
	/// Amount with AdminFee, UniqCode and Total beside it, status text, paid and active flags,
	/// partner identifiers and three payload strings, and no hash.
	/// </summary>
	public class tblT_Transaction_PLN_Prepaid
	{
		public string ID { get; set; }
		public string TransactionID { get; set; }
		public string PLNPrepaidID { get; set; }
		public string UserID { get; set; }
		public string CustomerID { get; set; }
		/// <summary>
		/// A plain string kept apart from CustomerID; nothing here fills it in or validates it.
		/// </summary>
		public string PLNCode { get; set; }
		public Nullable<double> Amount { get; set; }
		public Nullable<double> AdminFee { get; set; }
		public Nullable<double> UniqCode { get; set; }
		public Nullable<double> Total { get; set; }
		public string Status { get; set; }
		public string StatusMessage { get; set; }
		public Nullable<int> isActive { get; set; }
		/// <summary>
		/// Independent of isActive; both are nullable ints with no enforced values.
		/// </summary>
		public Nullable<int> isPaid { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public Nullable<System.DateTime> DateModified { get; set; }
		public string PartnerID { get; set; }
		public string PartnerTransactionID { get; set; }
		public string InquiryPayload { get; set; }
		public string PaymentPayload { get; set; }
		public string StatusPayload { get; set; }
	}
}
