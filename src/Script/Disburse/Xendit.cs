using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.Xendit;
using Talberex.Sec;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Talberex.Int.Script.Disburse
{
    /// <summary>
    /// Xendit disbursements: POST {URL_XENDIT}/disbursements, Basic auth with the secret key as the
    /// user name and an empty password, the external id as the idempotency key.
    /// </summary>
    public static class Xendit
    {
        /// <summary>
        /// Creates a disbursement and returns it as Xendit reports it. A refused request comes back
        /// with status "FAILED", Xendit's error code in failure_code and its message in
        /// disbursement_description. A network failure throws to the caller.
        /// </summary>
        public static DoDisbursementResponseModel doDisbursement(DoDisbursementRequestModel req)
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.XENDIT_SECRET_KEY + ":"));
            client.DefaultRequestHeaders.Add("X-IDEMPOTENCY-KEY", req.external_id);

            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            HttpResponseMessage response = client.PostAsync(KeyModel.URL_XENDIT + "/disbursements", content).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<DoDisbursementResponseModel>(body);
            }

            XenditErrorModel error = JsonConvert.DeserializeObject<XenditErrorModel>(body);
            return new DoDisbursementResponseModel()
            {
                status = "FAILED",
                external_id = req.external_id,
                amount = req.amount,
                bank_code = req.bank_code,
                account_holder_name = req.account_holder_name,
                failure_code = error.error_code,
                disbursement_description = error.message
            };
        }

        /// <summary>
        /// Body of a refused Xendit request.
        /// </summary>
        private class XenditErrorModel
        {
            public string error_code { get; set; }
            public string message { get; set; }
        }
    }
}
