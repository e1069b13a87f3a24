/*
 * Receipt fields for StatusMobilePostpaidResponseModel. There is no transaction date. Every value
 * is a string, including the bill and total amounts and phone_number.
 */
namespace Talberex.Int.Model.PPOB.Kudo.Additional.Status
{
    public class MobileReceiptKeyFormatModel
    {
        public string header { get; set; }
        public string footer { get; set; }
        public string customer_name { get; set; }
        public string bill_amount { get; set; }
        public string reference_number { get; set; }
        public string total_amount { get; set; }
        public string receipt_number { get; set; }
        public string provider_name { get; set; }
        public string phone_number { get; set; }
        public string amount_in_words { get; set; }
    }
}
