/*
 * Named receipt fields for StatusCableTVPostpaidResponseModel. Only transaction_date is typed.
 * due_date and every amount, including amount_in_words, stay strings, so no date parsing or
 * arithmetic happens on them here.
 */
using System;

namespace Talberex.Int.Model.PPOB.Kudo.Additional.Status
{
    public class CableTVPostpaidReceiptKeyFormatModel
    {
        public string header { get; set; }
        public string footer { get; set; }
        public string customer_id { get; set; }
        public string customer_name { get; set; }
        public string reference_number { get; set; }
        public string total_amount { get; set; }
        public string receipt_number { get; set; }
        public string amount_in_words { get; set; }
        public DateTime transaction_date { get; set; }
        public string product_name { get; set; }
        public string due_date { get; set; }
    }
}
