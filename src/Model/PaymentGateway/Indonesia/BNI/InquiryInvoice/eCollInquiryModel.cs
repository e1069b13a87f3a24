/*
 * Request and reply for looking up one billing by client_id and trx_id. The reply repeats the
 * billing data and adds va_status, payment_amount and payment_ntb. It also has four nullable
 * DateTime values with iso8601-suffixed names, which stay null when absent.
 */
using System;

namespace Talberex.Int.Model.PaymentGateway.Indonesia.BNI.InquiryInvoice
{
    public class eCollInquiryRequest
    {
        public string client_id { get; set; }
        public string trx_id { get; set; }
        /// <summary>
        /// Public field preset to eCollInvoiceType.InquiriBilling, so callers fill in only
        /// client_id and trx_id.
        /// </summary>
        public string type = eCollInvoiceType.InquiriBilling;
    }

    public class eCollInquiryResponse
    {
        public string client_id { get; set; }
        public string trx_id { get; set; }
        public string trx_amount { get; set; }
        public string virtual_account { get; set; }
        public string customer_name { get; set; }
        public string customer_email { get; set; }
        public string customer_phone { get; set; }
        public DateTime? datetime_created_iso8601 { get; set; }
        public DateTime? datetime_expired_iso8601 { get; set; }
        public DateTime? datetime_last_updated_iso8601 { get; set; }
        public string description { get; set; }
        public string va_status { get; set; }
        public string payment_amount { get; set; }
        public string payment_ntb { get; set; }
        public string billing_type { get; set; }
        public DateTime? datetime_payment_iso8601 { get; set; }
    }
}
