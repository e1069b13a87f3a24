/*
 * Status model keyed by phone_number. payment_receipt here is typed as object rather than
 * ReceiptDataModel. redeem_data carries the code, its nullable expiry, and the redeem instruction.
 */
using System;

namespace Talberex.Int.Model.PPOB.Kudo.Response
{
    public class StatusGameVoucherResponseModel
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
        public string partner_transaction_id { get; set; }
        public object payment_receipt { get; set; }

        public RedeemDataModel redeem_data { get; set; }
    }
}
