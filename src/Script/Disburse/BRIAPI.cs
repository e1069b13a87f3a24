/*
 * Calls a bank's HTTP API to make payouts, read account details and check beneficiary accounts,
 * blocking on .Result for every request. Each public method except GetToken first gets a fresh
 * client-credentials token from GetToken. It then signs the path, verb, bearer token, timestamp
 * and body with Secure.BRISignature and sends the result in the Authorization, BRI-Signature and
 * BRI-Timestamp headers of a new HttpClient. The payout methods write the request and response
 * text to tblH_API_Log through a TalberexEntities context. Failures come back either as null or as
 * a response object holding a local responseCode of 0090, 0091 or 0099, depending on the method.
 */
using System;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model.Disburse.BRI;
using Talberex.Int.Model.Disburse.BRI.TransferOther;
using Talberex.Int.Model.Disburse.BRI.Transfer;
using Talberex.Int.Model.Disburse.BRI.Account;
using Talberex.Int.Model.Disburse.BRI.AccountValidation;
using Talberex.Sec;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Disburse
{
    /// <summary>
    /// Stateless static helpers. Each call builds and disposes its own HttpClient on
    /// KeyModel.URL_BRI_API and adds its headers to that client, so one call's Authorization,
    /// BRI-Signature and BRI-Timestamp values never reach another call.
    /// </summary>
    public class BRIAPI
    {
        private static HttpClient client = new HttpClient();
        /// <summary>
        /// Posts client_id and client_secret as a form body to the token endpoint, with grant_type
        /// in the query string. It deserializes whatever body comes back without checking the
        /// status code. There is no try block, so a timeout or network error surfaces as an
        /// exception. Within this class every caller invokes it inside its own try, which turns the
        /// exception into null or code 0099. No token is cached: each API call requests a new one.
        /// </summary>
        public static BRITokenResponse GetToken()
        {
            using HttpClient client1 = new HttpClient();

            client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
            // Caps the token request at five seconds. When that time passes, the .Result below
            // throws an AggregateException.
            client1.Timeout = TimeSpan.FromSeconds(5);

            client1.DefaultRequestHeaders.Accept.Clear();
            client1.DefaultRequestHeaders.Accept
            .Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

            // ServicePointManager is static, so this TLS 1.2 setting applies to the whole process
            // rather than to this client. Every method here sets it again before it sends.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The id and secret are concatenated without URL encoding, so they reach the server
            // exactly as stored in KeyModel.
            StringContent content = new StringContent("client_id="+KeyModel.BRI_API_CLIENT_ID+"&client_secret="+KeyModel.BRI_API_CLIENT_SECRET, Encoding.UTF8, "application/x-www-form-urlencoded");

            // Both .Result calls block the calling thread until the response and its body have
            // arrived. A JSON body with no access_token field gives a token whose access_token is
            // null, and that null then goes into the caller's Bearer header and signature.
            return JsonConvert.DeserializeObject<BRITokenResponse>(client1.PostAsync("/oauth/client_credential/accesstoken?grant_type=client_credentials", content).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Returns the parsed response only when the HTTP status is 200 and the body's responseCode
        /// is exactly "0700", the other-bank transfer's success. Every other outcome returns null,
        /// including exceptions, so callers cannot tell the causes apart.
        /// </summary>
        public static BRITransferOtherResponse TransferOtherBank(BRITransferOtherRequest req)
        {
            // One context per call. The log row is added only on the HTTP 200 path, so non-200
            // answers and exceptions leave no row in tblH_API_Log.
            TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
            
            tblH_API_Log log = new tblH_API_Log();

            BRITokenResponse token = new BRITokenResponse();
            BRITransferOtherResponse transferResponse = new BRITransferOtherResponse();
            try
            {
                using HttpClient client1 = new HttpClient();

                client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                client1.Timeout.Add(TimeSpan.FromSeconds(5));

                // Add an Accept header for JSON format.
                client1.DefaultRequestHeaders.Accept.Clear();
                client1.DefaultRequestHeaders.Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The same instant feeds both the signed timestamp and log.RequestDate, so the
                // logged request time is the signing time, in UTC.
                DateTime dt1 = DateTime.UtcNow;

                // Produces UTC time with milliseconds. T and Z are literal characters in this
                // custom format, and the Z is accurate only because dt1 comes from UtcNow.
                string timestamp = dt1.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                token = GetToken();

                string path = "/v2/transfer/external";

                // The signed text follows a fixed layout. For a token abc it reads
                // path=/v2/transfer/external&verb=POST&token=Bearer
                // abc&timestamp=<timestamp>&body=<JSON of req>. The timestamp is the same string
                // sent in BRI-Timestamp. The body part is a separate serialization of req, and it
                // has to yield the same JSON as the content sent below.
                string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=POST&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=" + JsonConvert.SerializeObject(req));

                client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
                // A further serialization of the same req, kept as the text stored in the log row.
                string jsonstr = JsonConvert.SerializeObject(req);
                // Blocks until the response arrives. Any transport failure or timeout ends in the
                // catch at the bottom, which returns null.
                HttpResponseMessage response = client1.PostAsync(path, content).Result;

                log.Type = "BRIAPI";
                log.Request = jsonstr;
                log.RequestDate = dt1;

                // IsSuccessStatusCode is true for 200 to 299, but only 200 continues. A 201 or 204
                // reaches the inner else and returns null.
                if (response.IsSuccessStatusCode)
                {
                    // The body is read only for 2xx answers; an error body is never read here.
                    string responseread = response.Content.ReadAsStringAsync().Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        log.Response = responseread; 
                        // ResponseDate takes local time, while RequestDate was set from UtcNow.
                        log.ResponseDate = DateTime.Now;
                     
                        db.tblH_API_Log.Add(log);
                        try
                        {
                            db.SaveChanges();
                        }
                        catch (Exception)
                        {
                            // A log row that cannot be saved does not undo a transfer that went through.
                        }

                        //successful
                        transferResponse = JsonConvert.DeserializeObject<BRITransferOtherResponse>(responseread);

                        // If the parsed body has no responseCode, Equals is called on null and
                        // throws. The outer catch then returns null, the same result as a rejected
                        // code.
                        if (transferResponse.responseCode.Equals("0700"))
                        {
                            return transferResponse;
                        }
                        else
                        {
                            // A 200 carrying any code other than 0700 has already been logged
                            // above, but the caller still gets null.
                            transferResponse = null;
                            return null;
                        }
                    }
                    else
                    {
                        transferResponse = null;
                        return null;
                    }
                }
                else
                {
                    transferResponse = null;
                    return null;
                }
            }
            catch (Exception e)
            {
                // The exception is dropped and no log row is written for it.
                transferResponse = null;
                return null;
            }
        }

        /// <summary>
        /// Sends the same signed internal transfer to /v3/transfer/internal as createPayout, but
        /// writes nothing to the database. A parsed 200 body is returned as is. Failures come back
        /// on the pre-made object with a local code: 0090 for a 2xx other than 200, 0091 for a
        /// non-success status, 0099 for any exception.
        /// </summary>
        public static BRITransferResponse testCreatePayout(BRITransferRequest req)
        {
            BRITokenResponse token = new BRITokenResponse();

            // Created up front so the failure branches can fill in responseCode and
            // responseDescription. On a 200 it is replaced by the parsed body.
            BRITransferResponse transferResponse = new BRITransferResponse();
            try
            {
                using HttpClient client1 = new HttpClient();

                client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                client1.Timeout.Add(TimeSpan.FromSeconds(5));

                // Add an Accept header for JSON format.
                client1.DefaultRequestHeaders.Accept.Clear();
                client1.DefaultRequestHeaders.Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                token = GetToken();

                string path = "/v3/transfer/internal";

                // Uses the same signing layout as TransferOtherBank with this path. The timestamp
                // must be the one sent in BRI-Timestamp.
                string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=POST&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=" + JsonConvert.SerializeObject(req));

                client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");

                HttpResponseMessage response = client1.PostAsync(path, content).Result;

                if (response.IsSuccessStatusCode)
                {
                    string result = response.Content.ReadAsStringAsync().Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //successful
                        transferResponse = JsonConvert.DeserializeObject<BRITransferResponse>(result);
                    }
                    else
                    {
                        // 0090 marks a 2xx status other than 200. The description is the enum name
                        // of the status, for example Created for 201.
                        transferResponse.responseCode = "0090";
                        transferResponse.responseDescription = response.StatusCode.ToString();
                    }
                }
                else
                {
                    // 0091 marks a non-success status, for example BadRequest for 400. The
                    // response body is not read.
                    transferResponse.responseCode = "0091";
                    transferResponse.responseDescription = response.StatusCode.ToString();
                }
            }
            catch (Exception e)
            {
                // 0099 covers every exception from the try, including a failed token request.
                // e.ToString() supplies the type, message and stack trace.
                transferResponse.responseCode = "0099";
                transferResponse.responseDescription = e.ToString();
            }


            return transferResponse;
        }

        /// <summary>
        /// Makes an internal transfer to /v3/transfer/internal and writes a tblH_API_Log row of
        /// type BRIAPI - Create Payout on each outcome, where TransferOtherBank logs only a 200. It
        /// returns the same codes as testCreatePayout.
        /// </summary>
        public static BRITransferResponse createPayout(BRITransferRequest req)
        {
            // The context is created outside the try, so an error building it reaches the caller
            // directly.
            TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

            tblH_API_Log log = new tblH_API_Log();

            BRITokenResponse token = new BRITokenResponse();

            BRITransferResponse transferResponse = new BRITransferResponse();
            try
            {
                using HttpClient client1 = new HttpClient();

                client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                client1.Timeout.Add(TimeSpan.FromSeconds(5));

                // Add an Accept header for JSON format.
                client1.DefaultRequestHeaders.Accept.Clear();
                client1.DefaultRequestHeaders.Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                DateTime dt1 = DateTime.UtcNow;
 
                string timestamp = dt1.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                token = GetToken();

                string path = "/v3/transfer/internal";

                string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=POST&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=" + JsonConvert.SerializeObject(req));

                client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");

                string jsonstr = JsonConvert.SerializeObject(req);

                // The log fields are filled before sending, so a failed request still has its
                // Request and RequestDate recorded. If GetToken or signing throws before this
                // point, the catch saves a row holding only the exception text and response time.
                log.Type = "BRIAPI - Create Payout";
                log.Request = jsonstr;
                log.RequestDate = dt1;

                HttpResponseMessage response = client1.PostAsync(path, content).Result;

                if (response.IsSuccessStatusCode)
                {
                    string result = response.Content.ReadAsStringAsync().Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        log.Response = result;
                        log.ResponseDate = DateTime.Now;

                        db.tblH_API_Log.Add(log);
                        try
                        {
                            db.SaveChanges();
                        }
                        catch (Exception)
                        {
                            // A log row that cannot be saved does not undo a transfer that went through.
                        }

                        //successful
                        transferResponse = JsonConvert.DeserializeObject<BRITransferResponse>(result);
                    }
                    else
                    {
                        transferResponse.responseCode = "0090";
                        transferResponse.responseDescription = response.StatusCode.ToString();

                        // The stored response is just the status name, not the body, because the
                        // body read above is not kept on this path.
                        log.Response = transferResponse.responseDescription;
                        log.ResponseDate = DateTime.Now;

                        db.tblH_API_Log.Add(log);
                        // This save has no guard. If it throws, the outer catch overwrites the
                        // code with 0099, calls Add on the same log again and saves again.
                        db.SaveChanges();
                    }
                }
                else
                {
                    transferResponse.responseCode = "0091";
                    transferResponse.responseDescription = response.StatusCode.ToString();

                    // Neither the body nor the headers of the failed response are stored; only the
                    // status name is.
                    log.Response = transferResponse.responseDescription;
                    log.ResponseDate = DateTime.Now;

                    db.tblH_API_Log.Add(log);
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                transferResponse.responseCode = "0099";
                transferResponse.responseDescription = e.ToString();

                log.Response = transferResponse.responseDescription;
                log.ResponseDate = DateTime.Now;

                db.tblH_API_Log.Add(log);
                // This save has no guard, so a database failure here goes to the caller instead of
                // producing a response object.
                db.SaveChanges();
            }


            return transferResponse;
        }

        /// <summary>
        /// Works like createPayout, but for /v2/transfer/external with a BRITransferOtherRequest,
        /// logging under BRIAPI - Create Payout Other. TransferOtherBank calls the same path, but
        /// this method does not check the returned responseCode. It reports failures as objects
        /// coded 0090, 0091 or 0099 rather than as null.
        /// </summary>
        public static BRITransferOtherResponse createPayoutOther(BRITransferOtherRequest req)
        {
            TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

            tblH_API_Log log = new tblH_API_Log();

            BRITokenResponse token = new BRITokenResponse();

            BRITransferOtherResponse transferResponse = new BRITransferOtherResponse();
            try
            {
                using HttpClient client1 = new HttpClient();

                client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                client1.Timeout.Add(TimeSpan.FromSeconds(5));

                // Add an Accept header for JSON format.
                client1.DefaultRequestHeaders.Accept.Clear();
                client1.DefaultRequestHeaders.Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                DateTime dt1 = DateTime.UtcNow;

                string timestamp = dt1.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                token = GetToken();

                string path = "/v2/transfer/external";

                // Signs the external transfer path with the POST layout, using the same timestamp
                // that goes into BRI-Timestamp.
                string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=POST&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=" + JsonConvert.SerializeObject(req));

                client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");

                string jsonstr = JsonConvert.SerializeObject(req);

                log.Type = "BRIAPI - Create Payout Other";
                log.Request = jsonstr;
                log.RequestDate = dt1;

                HttpResponseMessage response = client1.PostAsync(path, content).Result;

                if (response.IsSuccessStatusCode)
                {
                    string result = response.Content.ReadAsStringAsync().Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        log.Response = result;
                        log.ResponseDate = DateTime.Now;

                        db.tblH_API_Log.Add(log);
                        try
                        {
                            // A failed save on the 200 path is ignored, and the parsed body is
                            // still returned.
                            db.SaveChanges();
                        }
                        catch (Exception)
                        {
                            // A log row that cannot be saved does not undo a transfer that went through.
                        }

                        //successful
                        transferResponse = JsonConvert.DeserializeObject<BRITransferOtherResponse>(result);
                    }
                    else
                    {
                        transferResponse.responseCode = "0090";
                        transferResponse.responseDescription = response.StatusCode.ToString();

                        log.Response = transferResponse.responseDescription;
                        log.ResponseDate = DateTime.Now;

                        db.tblH_API_Log.Add(log);
                        // As in createPayout, an exception from this save is caught by the outer
                        // catch, which adds the log again and saves once more without a guard.
                        db.SaveChanges();
                    }
                }
                else
                {
                    transferResponse.responseCode = "0091";
                    transferResponse.responseDescription = response.StatusCode.ToString();

                    log.Response = transferResponse.responseDescription;
                    log.ResponseDate = DateTime.Now;

                    db.tblH_API_Log.Add(log);
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                transferResponse.responseCode = "0099";
                transferResponse.responseDescription = e.ToString();

                log.Response = transferResponse.responseDescription;
                log.ResponseDate = DateTime.Now;

                db.tblH_API_Log.Add(log);
                db.SaveChanges();
            }


            return transferResponse;
        }

        /// <summary>
        /// Reads account details for acc with a signed GET to /v2/inquiry/{acc}. The signature
        /// covers that full path and an empty body. No status check is made, so any response body,
        /// including an error body, is deserialized into BRIBalanceResponse. Only an exception,
        /// such as a timeout, non-JSON text or a failed token fetch, returns null.
        /// </summary>
        public static BRIBalanceResponse Account(string acc)
        {
            BRITokenResponse token = new BRITokenResponse();
            BRIBalanceResponse bal = new BRIBalanceResponse();
            try
            {
                    using HttpClient client1 = new HttpClient();

                    client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                    client1.Timeout = TimeSpan.FromSeconds(5);

                    // Add an Accept header for JSON format.
                    client1.DefaultRequestHeaders.Accept.Clear();
                    client1.DefaultRequestHeaders.Accept
                    .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                    token = GetToken();

                    // acc is appended as given, so the request path and the signed path both carry
                    // exactly its text.
                    string path = "/v2/inquiry/" + acc;

                    // A GET has no body, so the signed text ends with an empty body= part.
                    string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=GET&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=");

                    client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                    client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                    client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                    // Requests exactly the path string that was signed.
                    HttpResponseMessage response = client1.GetAsync(path).Result;

                    string responseRead = response.Content.ReadAsStringAsync().Result;

                    bal = JsonConvert.DeserializeObject<BRIBalanceResponse>(responseRead);
            }
            catch
            {
                return null;
            }

            return bal;
        }

        /// <summary>
        /// Checks a beneficiary for an internal transfer with a GET that passes sourceAccount and
        /// beneficiaryAccount as query parameters. It returns the parsed body only on HTTP 200, and
        /// null for any other status or any exception.
        /// </summary>
        public static BRIValidationResponse AccountValidation(string source, string dest)
        {
            BRITokenResponse token = new BRITokenResponse();
            BRIValidationResponse validation = new BRIValidationResponse();
            try
            {
                using HttpClient client1 = new HttpClient();

                client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                client1.Timeout = TimeSpan.FromSeconds(5);

                // Add an Accept header for JSON format.
                client1.DefaultRequestHeaders.Accept.Clear();
                client1.DefaultRequestHeaders.Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                token = GetToken();

                string path = "/v3/transfer/internal/accounts";

                // The parameter values are concatenated without escaping.
                string param = "?sourceAccount=" + source + "&beneficiaryAccount=" + dest;

                // The signed text holds path alone, not the query string in param, while the
                // request URL below carries both.
                string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=GET&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=");

                client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                HttpResponseMessage response = client1.GetAsync(path + param).Result;

                if (response.IsSuccessStatusCode)
                {
                    string responseRead = response.Content.ReadAsStringAsync().Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //successful
                        validation = JsonConvert.DeserializeObject<BRIValidationResponse>(responseRead);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            return validation;
        }

        /// <summary>
        /// Works like AccountValidation for another bank, keyed by bankcode and beneficiaryaccount
        /// on /v2/transfer/external/accounts. Its query names are all lowercase, unlike the
        /// internal call's. It returns the parsed body on HTTP 200 and null otherwise.
        /// </summary>
        public static BRIValidationResponse AccountValidationOther(string bankcode, string dest)
        {
            BRITokenResponse token = new BRITokenResponse();
            BRIValidationResponse validation = new BRIValidationResponse();

            try
            {
                using HttpClient client1 = new HttpClient();

                client1.BaseAddress = new Uri(KeyModel.URL_BRI_API);
                client1.Timeout = TimeSpan.FromSeconds(5);

                // Add an Accept header for JSON format.
                client1.DefaultRequestHeaders.Accept.Clear();
                client1.DefaultRequestHeaders.Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json"));

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                token = GetToken();

                string path = "/v2/transfer/external/accounts";

                string param = "?bankcode=" + bankcode + "&beneficiaryaccount=" + dest;

                // As in AccountValidation, the signed text omits param and has an empty body part
                // for this GET.
                string mysig = Secure.BRISignature(KeyModel.BRI_API_CLIENT_SECRET, "path=" + path + "&verb=GET&token=Bearer " + token.access_token + "&timestamp=" + timestamp + "&body=");

                client1.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
                client1.DefaultRequestHeaders.Add("BRI-Signature", mysig);
                client1.DefaultRequestHeaders.Add("BRI-Timestamp", timestamp);

                // Any status other than 200, including other 2xx codes, returns null below, as
                // does a timeout or a failed token fetch.
                HttpResponseMessage response = client1.GetAsync(path + param).Result;

                if (response.IsSuccessStatusCode)
                {
                    string responseRead = response.Content.ReadAsStringAsync().Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //successful
                        validation = JsonConvert.DeserializeObject<BRIValidationResponse>(responseRead);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            return validation;
        }

    }
}
