/*
 * Status model that carries both phone_number and customer_id, and both redeem_data and a
 * title/value payment_receipt. It can therefore hold either a redeem-style or a receipt-style
 * result. It has no named receipt_key_format.
 */
using System;
using Talberex.Int.Model.PPOB.Kudo.Additional;

namespace Talberex.Int.Model.PPOB.Kudo.Response
{
    public class StatusBulkResponseModel
    {
        public int country_calling_code { get; set; }
        public string phone_number { get; set; }
        public string product_code { get; set; }
        public string customer_id { get; set; }
        public string transaction_id { get; set; }
        public DateTime transaction_date { get; set; }
        public int transaction_status_code { get; set; }
        public string transaction_status { get; set; }
        public string transaction_message { get; set; }
        public string serial_number { get; set; }
        public string partner_transaction_id { get; set; }
        public RedeemDataModel redeem_data { get; set; }
        public ReceiptDataModel payment_receipt { get; set; }
    }
}
