/*
 * Inquiry result for one customer number. It holds extra customer details as title/value pairs,
 * whole-number int amounts, a reference number, and status and message text.
 * PayloadStatusModel.InquiryModel holds an instance of it.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.PPOB.Kudo
{
    public class InquiryModel
    {
        public string customer_number { get; set; }
        public List<AdditionalCustomerDataModel> additional_customer_data { get; set; }
        public int transaction_amount { get; set; }
        public int admin_fee { get; set; }
        public int total_price { get; set; }
        public int partner_price { get; set; }
        public string product_code { get; set; }
        public string transaction_reference_number { get; set; }
        public string status { get; set; }
        public string message { get; set; }
    }
}
