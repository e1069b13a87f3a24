/*
 * Receipt fields for StatusPDAMResponseModel. Tariff, usage, meter readings and penalty are
 * strings. The per-month charges come as a list of PDAMBillsModel entries, each with its own month
 * and amount. The list is null, not empty, if nothing sets it, so code that loops over bills must
 * check for null first.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.PPOB.Kudo.Additional.Status
{
    public class PDAMReceiptKeyFormatModel
    {
        public string header { get; set; }
        public string footer_1 { get; set; }
        public string customer_id { get; set; }
        public string customer_name { get; set; }
        public string admin_fee { get; set; }
        public string total_amount { get; set; }
        public string amount_in_words { get; set; }
        public string tariff_rate { get; set; }
        public string usage { get; set; }
        public string start_meter { get; set; }
        public string end_meter { get; set; }
        public string address { get; set; }
        public string penalty { get; set; }
        public List<PDAMBillsModel> bills { get; set; }
    }
}
