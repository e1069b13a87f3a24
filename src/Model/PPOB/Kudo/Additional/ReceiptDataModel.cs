/*
 * Receipt lines grouped into body, footer and header sections. Each section is a list of
 * AdditionalCustomerDataModel title/value pairs, kept in the order they were received.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.PPOB.Kudo.Additional
{
    public class ReceiptDataModel
    {
        public List<AdditionalCustomerDataModel> receipt_data { get; set; }
        public List<AdditionalCustomerDataModel> receipt_footer { get; set; }
        public List<AdditionalCustomerDataModel> receipt_header { get; set; }
    }
}
