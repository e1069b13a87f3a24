/*
 * Status result in the shape shared by the bill status models here: ids, a typed transaction_date,
 * an int status code with status text and message, serial and partner ids, and a receipt. The
 * receipt comes twice, as named fields in BPJSReceiptKeyFormatModel and as ordered title/value
 * sections in ReceiptDataModel.
 */
using System;
using Talberex.Int.Model.PPOB.Kudo.Additional;
using Talberex.Int.Model.PPOB.Kudo.Additional.Status;

namespace Talberex.Int.Model.PPOB.Kudo.Response
{
    public class StatusBPJSResponseModel
    {
        public int country_calling_code { get; set; }
        public string product_code { get; set; }
        public string customer_id { get; set; }
        public string transaction_id { get; set; }
        public DateTime transaction_date { get; set; }
        public int transaction_status_code { get; set; }
        public string transaction_status { get; set; }
        public string transaction_message { get; set; }
        public string serial_number { get; set; }
        public string partner_transaction_id { get; set; }
        public BPJSReceiptKeyFormatModel receipt_key_format { get; set; }
        public ReceiptDataModel payment_receipt { get; set; }
    }
}
