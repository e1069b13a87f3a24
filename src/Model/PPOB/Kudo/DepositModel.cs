/*
 * A balance with its currency code. balance is an int, so it cannot hold fractions.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class DepositModel
    {
        public string currency_code { get; set; }
        public int balance { get; set; }
    }
}
