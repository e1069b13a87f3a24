/*
 * Payment result for billing products. price is a float and country_calling_code is a string,
 * whereas the request models use an int for the calling code.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PaymentBillingResponseModel
    {
        public string country_calling_code { get; set; }
        public string phone_number { get; set; }
        public string customer_id { get; set; }
        public string product_code { get; set; }
        public string transaction_id { get; set; }
        public string transaction_date { get; set; }
        public string transaction_status { get; set; }
        public int transaction_status_code { get; set; }
        public string transaction_message { get; set; }
        public float price { get; set; }
        public DepositModel deposit { get; set; }

        /// <summary>
        /// Inside this class, this nested type hides the namespace-level DepositModel. That is why
        /// deposit here has a float balance rather than an int.
        /// </summary>
        public class DepositModel
        {
            public float balance { get; set; }

            public string currency_code { get; set; }
        }
    }
}
