/*
 * One receipt type used by both StatusPLNPrepaidResponseModel and StatusPLNPostpaidResponseModel.
 * It therefore mixes fields such as meter_id, the tax lines, installment, token_amount, total_kwh
 * and electricity_token. Any field that a given response does not send stays null. Every value is
 * a string.
 */
namespace Talberex.Int.Model.PPOB.Kudo.Additional.Status
{
    public class PLNReceiptKeyFormatModel
    {
        public string header { get; set; }
        public string footer { get; set; }
        public string customer_id { get; set; }
        public string customer_name { get; set; }
        public string rate_capacity { get; set; }
        public string reference_number { get; set; }
        public string admin_fee { get; set; }
        public string total_amount { get; set; }
        public string meter_id { get; set; }
        public string stamp { get; set; }
        public string value_added_tax { get; set; }
        public string street_lighting_tax { get; set; }
        public string installment { get; set; }
        public string token_amount { get; set; }
        public string total_kwh { get; set; }
        public string electricity_token { get; set; }
    }
}
