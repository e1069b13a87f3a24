/*
 * Request and reply for creating a billing. The reply returns only trx_id and virtual_account.
 * trx_amount is a string and datetime_expired is nullable, so the expiry can be left unset.
 */
using System;

namespace Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice
{
    public class eCollCreateRequest
    {
        public string client_id { get; set; }
        public string trx_id { get; set; }
        public string trx_amount { get; set; }
        public string billing_type { get; set; }
        public string customer_name { get; set; }
        public string customer_email { get; set; }
        public string customer_phone { get; set; }
        public string virtual_account { get; set; }
        public DateTime? datetime_expired { get; set; }
        public string description { get; set; }
        /// <summary>
        /// A public field rather than a property, set on each new instance to the create operation
        /// name, so callers never have to fill it.
        /// </summary>
        public string type = eCollInvoiceType.CreateBilling;
    }

    public class eCollCreateResponse
    {
        public string trx_id { get; set; }
        public string virtual_account { get; set; }
    }
}
