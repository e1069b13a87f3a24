using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds a postpaid row linked by TransactionID, with a single Amount in place of the price
	/// variants and no Hash. It keeps the same status, paid and active flags, partner identifiers
	/// and three payload strings as the other product rows.
	/// </summary>
	public class tblT_Transaction_PLN_Postpaid
	{
		public string ID { get; set; }
		public string TransactionID { get; set; }
		public string PLNPostpaidID { get; set; }
		public string UserID { get; set; }
		public string CustomerID { get; set; }
		/// <summary>
		/// Nullable double; Total is stored separately and is not computed from it here.
		/// </summary>
		public Nullable<double> Amount { get; set; }
		public Nullable<double> AdminFee { get; set; }
		public Nullable<double> UniqCode { get; set; }
		public Nullable<double> Total { get; set; }
		public string Status { get; set; }
		public string StatusMessage { get; set; }
		public Nullable<int> isActive { get; set; }
		/// <summary>
		/// Held apart from Status, so a paid flag and a status string can disagree.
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
