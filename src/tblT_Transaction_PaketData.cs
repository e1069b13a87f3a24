using System;

namespace Talberex.Int
{
	/// <summary>
	/// Holds one product row linked by TransactionID where the customer is identified by a Phone
	/// string rather than a customer ID. The pricing, status, flag, partner, payload and hash
	/// fields match the BPJS and Voucher rows. Nothing here validates the phone format or derives
	/// any amount from another.
	/// </summary>
	public class tblT_Transaction_PaketData
	{
		public string ID { get; set; }
		public string TransactionID { get; set; }
		public string PaketDataID { get; set; }
		public string UserID { get; set; }
		/// <summary>
		/// A plain string, so leading zeros and country prefixes are kept as given.
		/// </summary>
		public string Phone { get; set; }
		public string Code { get; set; }
		public Nullable<double> Price { get; set; }
		public Nullable<double> PriceB2B { get; set; }
		public Nullable<double> PricePartnerToCustomer { get; set; }
		public Nullable<double> AdminFee { get; set; }
		public Nullable<double> AdminFeePartner { get; set; }
		public Nullable<double> UniqCode { get; set; }
		/// <summary>
		/// Stored as assigned, not computed from the price and fee fields.
		/// </summary>
		public Nullable<double> Total { get; set; }
		public string Status { get; set; }
		public string StatusMessage { get; set; }
		public Nullable<int> isActive { get; set; }
		public Nullable<int> isPaid { get; set; }
		public Nullable<System.DateTime> DateCreated { get; set; }
		public Nullable<System.DateTime> DateModified { get; set; }
		public string PartnerID { get; set; }
		public string PartnerTransactionID { get; set; }
		public string InquiryPayload { get; set; }
		public string PaymentPayload { get; set; }
		public string StatusPayload { get; set; }
		public string Hash { get; set; }
	}
}
