/*
 * Payment result whose deposit is the namespace-level DepositModel with an int balance, not the
 * nested float one in PaymentBillingResponseModel. price is also an int, and transaction_date is
 * kept as a string.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PaymentDepositResponseModel
    {
        public int country_calling_code { get; set; }
        public string phone_number { get; set; }
        public string customer_id { get; set; }
        public string transaction_id { get; set; }
        public string transaction_date { get; set; }
        public int transaction_status_code { get; set; }
        public string transaction_status { get; set; }
        public string transaction_message { get; set; }
        public int price { get; set; }
        public DepositModel deposit { get; set; }
    }
}
