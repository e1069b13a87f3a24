using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using System;
using System.Net;
using System.Text;

namespace Talberex.Int.Script.PPOB
{
    /// <summary>
    /// Client of the KUDO bill-payment (PPOB) API. Every call answers the provider's envelope
    /// KudoResponseModel {code, message, data}; code 9000 is success, 9301 is "processing", anything
    /// else a failure whose meaning is in message. HTTP or network failures throw to the caller.
    /// </summary>
    public static class Kudo
    {
        private static WebClient client()
        {
            WebClient web = new WebClient();
            web.Headers["Content-type"] = "application/json";
            web.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(KeyModel.KUDO_CLIENT_ID + ":" + KeyModel.KUDO_API_KEY)));
            web.Encoding = Encoding.UTF8;
            return web;
        }

        private static KudoResponseModel get(string path)
        {
            return JsonConvert.DeserializeObject<KudoResponseModel>(client().DownloadString(KeyModel.KUDO_URL + path));
        }

        private static KudoResponseModel post(string path, object body)
        {
            return JsonConvert.DeserializeObject<KudoResponseModel>(client().UploadString(KeyModel.KUDO_URL + path, JsonConvert.SerializeObject(body)));
        }

        /// <summary>
        /// The whole catalogue: data is a list of product types, each with its categories, groups
        /// and products (GeneralResponseModel).
        /// </summary>
        public static KudoResponseModel productCatalog()
        {
            return get("/v1/product/catalog");
        }

        /// <summary>
        /// One product group: data is a ProductGroupsModel with its prefixes and product list.
        /// </summary>
        public static KudoResponseModel productCatalogByGroupID(string id)
        {
            return get("/v1/product/catalog/group/" + Uri.EscapeDataString(id ?? ""));
        }

        /// <summary>
        /// Bill inquiry: data is an InquiryModel with the amount due.
        /// </summary>
        public static KudoResponseModel inquiry(InquiryRequestModel req)
        {
            return post("/v1/inquiry", req);
        }

        /// <summary>
        /// Airtime, data package or voucher purchase for a phone number: data is a
        /// PaymentBillingResponseModel whose transaction_id is KUDO's id of the order.
        /// </summary>
        public static KudoResponseModel paymentAirtime(PaymentAirtimeRequestModel req)
        {
            return post("/v1/payment/airtime", req);
        }

        /// <summary>
        /// Bill payment for a customer id: data is a PaymentBillingResponseModel.
        /// </summary>
        public static KudoResponseModel paymentBillpay(PaymentBillpayRequestModel req)
        {
            return post("/v1/payment/billpay", req);
        }

        /// <summary>
        /// Status of one order, by KUDO's transaction id or by the partner transaction id sent with
        /// the payment: data is the status of that order (Status*ResponseModel).
        /// </summary>
        public static KudoResponseModel checkStatusByTransactionID(string id)
        {
            return get("/v1/transaction/status/" + Uri.EscapeDataString(id ?? ""));
        }
    }
}
