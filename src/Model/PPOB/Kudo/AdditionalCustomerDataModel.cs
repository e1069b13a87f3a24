/*
 * A single title/value text pair, used by inquiry results and by receipt sections.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class AdditionalCustomerDataModel
    {
        public string title { get; set; }
        public string value { get; set; }
    }
}
