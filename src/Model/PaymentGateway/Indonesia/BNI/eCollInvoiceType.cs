/*
 * Operation names used to preset the type field of the create, inquiry and update requests.
 */
namespace Talberex.Int.Model.PaymentGateway.Indonesia.BNI
{
    public class eCollInvoiceType
    {
        public const string CreateBilling = "createBilling";
        public const string InquiriBilling = "inquiryBilling";
        public const string UpdateBilling = "updateBilling";
    }
}
