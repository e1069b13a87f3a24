/*
 * Request and reply for changing an existing billing found by trx_id. The update request has no
 * billing_type or virtual_account, and its type field is preset to eCollInvoiceType.UpdateBilling
 * on each new instance.
 */
using System;

namespace Talberex.Int.Model.PaymentGateway.Indonesia.BNI.UpdateInvoice
{
    public class eCollUpdateRequest
    {
        public string client_id { get; set; }
        public string trx_id { get; set; }
        public string trx_amount { get; set; }
        public string customer_name { get; set; }
        public string customer_email { get; set; }
        public string customer_phone { get; set; }
        public DateTime? datetime_expired { get; set; }
        public string description { get; set; }
        public string type = eCollInvoiceType.UpdateBilling;
    }

    public class eCollUpdateResponse
    {
        public string trx_id { get; set; }
        public string virtual_account { get; set; }
    }
}
