/*
 * Collects the outcome of one request: a status string, plus slots for an inquiry, a payment, a
 * PLN prepaid or postpaid status, and a receipt typed as object. Any slot that is not filled stays
 * null, so readers check the slot they expect.
 */
using Talberex.Int.Model.PPOB.Kudo.Response;

namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PayloadStatusModel
    {
        public string Status { get; set; }

        public InquiryModel InquiryModel { get; set; }
        public PaymentBillingResponseModel PaymentModel { get; set; }
        public StatusPLNPrepaidResponseModel StatusPrepaidModel { get; set; }
        public StatusPLNPostpaidResponseModel StatusPostpaidModel { get; set; }
        public object StatusReceiptModel { get; set; }
    }
}
