/*
 * Bill payment input. It matches PaymentAirtimeRequestModel without phone_number, so the customer
 * is given only by customer_id.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PaymentBillpayRequestModel
    {
        public int country_calling_code { get; set; }
        public string customer_id { get; set; }
        public string product_code { get; set; }
        public string partner_transaction_id { get; set; }
    }
}
