/*
 * One product in the catalog. Nominal value, B2B price and selling price are each an int paired
 * with its own currency string, so a product's three amounts need not share a currency.
 * product_currency_symbol is a separate value again.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class ProductListModel
    {
        public string country_origin { get; set; }
        public string product_code { get; set; }
        public string product_name { get; set; }
        public string product_description { get; set; }
        public int product_nominal { get; set; }
        public string product_nominal_currency { get; set; }
        public int product_b2b_price { get; set; }
        public string product_b2b_price_currency { get; set; }
        public int product_price { get; set; }
        public string product_price_currency { get; set; }
        public string product_currency_symbol { get; set; }
        public string product_status { get; set; }
    }
}
