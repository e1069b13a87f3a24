/*
 * Three one-letter billing type codes, held as string constants.
 */
namespace Talberex.Int.Model.PaymentGateway.Indonesia.BNI
{
    public class eCollBillingType
    {
        public const string OpenPayment = "o";
        public const string FixedPayment = "c";
        public const string InstallmentDebit = "i";
    }
}
