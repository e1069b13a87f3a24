/*
 * One billed month with its amount; both are kept as strings and never parsed.
 */
namespace Talberex.Int.Model.PPOB.Kudo.Additional
{
    public class PDAMBillsModel
    {
        public string month_year { get; set; }
        
        public string bill_amount { get; set; }
    }
}
