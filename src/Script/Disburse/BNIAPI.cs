/*
 * Fetches an account balance from a bank HTTP API in two steps. GetToken posts client credentials
 * with Basic authentication to get an OAuth token. Account then sends a signed JSON balance
 * request, carrying that token as a Bearer header. Each call builds its own HttpClient with a
 * five-second timeout and blocks on the results, and a fresh token is requested for every balance
 * lookup.
 */
using System;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using Talberex.Sec;
using System.Net.Http;
using Talberex.Int.Model.Disburse.BNI;
using Talberex.Int.Model.Disburse.BNI.GetBalance;
using Talberex.Int.Model.Disburse;
using System.Net.Http.Headers;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Disburse
{
    public class BNIAPI
    {
        private static HttpClient client = new HttpClient();

        private static string credentials()
        {
            // Basic scheme value: base64 of "client id:client secret" in ASCII, so any non-ASCII
            // character in either part becomes '?'.
            return Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(KeyModel.BNI_API_CLIENT_ID + ":" + KeyModel.BNI_API_CLIENT_SECRET));
        }

        /// <summary>
        /// Blocks on the POST and deserializes the body whatever its status code, so only a timeout
        /// or transport error is thrown to the caller.
        /// </summary>
        public static BNITokenResponse GetToken() {
            using HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(KeyModel.URL_BNI_API);
            client.Timeout = new TimeSpan(0, 0, 5);

            HttpContent bodytoken = new StringContent("grant_type=client_credentials", Encoding.UTF8, "application/x-www-form-urlencoded");

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
            client.DefaultRequestHeaders.Add("Authorization", "Basic " + credentials());

            // ServicePointManager is process-wide, so this setting applies to other connections in
            // the process too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            return JsonConvert.DeserializeObject<BNITokenResponse>(client.PostAsync("/api/oauth/token", bodytoken).Result.Content.ReadAsStringAsync().Result);
        }

        public static BNIBalanceResponse Account(string acc)
        {
            BNITokenResponse oauth = new BNITokenResponse();
            // refid holds only the account number and is what gets signed; request carries the
            // same number plus the signature and is what gets sent.
            BNIRequest refid = new BNIRequest() { accountNo = acc };
            BNISignatureRequest request = new BNISignatureRequest() { accountNo = acc };

            try
            {
                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(KeyModel.URL_BNI_API);
                client.Timeout = new TimeSpan(0, 0, 5);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // GetToken runs inside the try, so a failed token request also ends in the null
                // return below.
                oauth = GetToken();

                string uri = "/H2H/v2/getbalance";
                // The signed text is the configured JWT header, a dot, then the base64 of refid
                // serialized to JSON.
                string signature = Secure.BNISignature(KeyModel.BNI_API_CLIENT_SECRET, KeyModel.BNI_API_JWT_HEADER + "." + Secure.Base64Encode(JsonConvert.SerializeObject(refid)));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + oauth.access_token);

                request.signature = signature;

                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                return JsonConvert.DeserializeObject<BNIBalanceResponse>(client.PostAsync(uri, content).Result.Content.ReadAsStringAsync().Result);

            }
            catch (Exception e)
            {
                // Any exception ends here, including timeouts, token errors and bad JSON, so
                // callers get null and no error detail.
                return null;
            }
        }
    }
}
