/*
 * Inquiry input. country_calling_code is an int here, not a string, so it holds only the numeric
 * value.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class InquiryRequestModel
    {
        public int country_calling_code { get; set; }
        public string customer_id { get; set; }
        public string product_code { get; set; }
    }
}
