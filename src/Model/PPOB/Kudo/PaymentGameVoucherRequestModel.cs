/*
 * Despite the request name, it holds a transaction id, date, status, price and deposit balance
 * alongside phone_number and product_code. country_calling_code is a string, as in
 * PaymentBillingResponseModel.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PaymentGameVoucherRequestModel
    {
        public string country_calling_code { get; set; }
        public string phone_number { get; set; }
        public string product_code { get; set; }
        public int price { get; set; }
        public string transaction_id { get; set; }
        public string transaction_date { get; set; }
        public string transaction_status { get; set; }
        public DepositModel deposit { get; set; }
    }
}
