/*
 * Status of a transaction keyed by phone_number, with a status code, status text, message and
 * serial_number. Unlike the bill status models here, it has no receipt and no
 * partner_transaction_id.
 */
using System;

namespace Talberex.Int.Model.PPOB.Kudo.Response
{
    public class StatusAirtimeResponseModel
    {
        public int country_calling_code { get; set; }
        public string phone_number { get; set; }
        public string product_code { get; set; }
        public string transaction_id { get; set; }
        public DateTime transaction_date { get; set; }
        public int transaction_status_code { get; set; }
        public string transaction_status { get; set; }
        public string transaction_message { get; set; }
        public string serial_number { get; set; }
    }
}
