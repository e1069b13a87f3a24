/*
 * Airtime payment input. It carries both phone_number and customer_id, plus
 * partner_transaction_id.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PaymentAirtimeRequestModel
    {
        public int country_calling_code { get; set; }
        public string phone_number { get; set; }
        public string customer_id { get; set; }
        public string product_code { get; set; }
        public string partner_transaction_id { get; set; }
    }
}
