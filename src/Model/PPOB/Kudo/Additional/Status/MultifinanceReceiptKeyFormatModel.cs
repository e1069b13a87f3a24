/*
 * Receipt fields for StatusMultifinanceResponseModel, adding creditor_name and installment_number
 * to the header, footer, customer and amount fields. installment_number is a string, so it is
 * never range-checked or ordered numerically. transaction_date keeps default(DateTime) when
 * absent.
 */
using System;

namespace Talberex.Int.Model.PPOB.Kudo.Additional.Status
{
    public class MultifinanceReceiptKeyFormatModel
    {
        public string header { get; set; }
        public string footer { get; set; }
        public string customer_id { get; set; }
        public string customer_name { get; set; }
        public string bill_amount { get; set; }
        public string reference_number { get; set; }
        public string admin_fee { get; set; }
        public string total_amount { get; set; }
        public string amount_in_words { get; set; }
        public DateTime transaction_date { get; set; }
        public string due_date { get; set; }
        public string creditor_name { get; set; }
        public string installment_number { get; set; }
    }
}
