/*
 * Named receipt fields for StatusBPJSResponseModel.receipt_key_format. Amounts, fees and the bill
 * period are kept as text, not numbers. transaction_date is a non-nullable DateTime, so if it is
 * never set it holds default(DateTime), which is 0001-01-01, rather than null.
 */
using System;

namespace Talberex.Int.Model.PPOB.Kudo.Additional.Status
{
    public class BPJSReceiptKeyFormatModel
    {
        public string header { get; set; }
        public string footer_1 { get; set; }
        public string footer_2 { get; set; }
        public string footer_3 { get; set; }
        public string customer_name { get; set; }
        public string bill_period { get; set; }
        public string bill_amount { get; set; }
        public string reference_number { get; set; }
        public string receipt_confirmation { get; set; }
        public string admin_fee { get; set; }
        public string total_amount { get; set; }
        public DateTime transaction_date { get; set; }
        public string va_number { get; set; }
    }
}
