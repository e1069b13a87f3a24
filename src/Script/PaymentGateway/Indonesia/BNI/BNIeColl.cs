/*
 * Sends invoice create, inquiry and update calls to the BNI eCollection endpoint and turns the
 * replies into response models. Every method follows one path: the request model is serialized to
 * JSON and encrypted by Secure.BNIECollEncrypt with the client id and key from KeyModel. The
 * ciphertext goes into the data field of an eCollRequest, which is serialized again and posted to
 * KeyModel.URL_BNI_ECOLLECTION. The reply body is read as an eCollResponse envelope. createInvoice
 * and updateInvoiceBackup decrypt its data with the same id and key into a typed result, while the
 * other methods return the envelope as received. No state is kept between calls, and each call
 * builds its own HttpClient.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.InquiryInvoice;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.UpdateInvoice;
using Talberex.Sec;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Talberex.Int.Script.PaymentGateway.Indonesia.BNI
{
    /// <summary>
    /// Has no fields, so an instance can be created per call, as the callers in VAIndonesia do.
    /// </summary>
    public class BNIeColl
    {

        /// <summary>
        /// Creates an invoice and returns the decrypted eCollCreateResponse. It returns null on any
        /// non-200 reply, on any envelope status other than "000" and on any exception, so callers
        /// cannot tell these failures apart.
        /// </summary>
        public eCollCreateResponse createInvoice(eCollCreateRequest ecr)
        {
            eCollRequest request = new eCollRequest();
            eCollResponse response = new eCollResponse();
            eCollCreateResponse createResponse = new eCollCreateResponse();

            try
            {
                HttpClient client = new HttpClient();
                client.Timeout.Add(new TimeSpan(0, 0, 5));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // This setting is process-wide rather than scoped to this client, and every method
                // here assigns it again on each call.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The inner JSON is encrypted first, and only the ciphertext travels, inside the
                // data field of the outer envelope that the next line serializes.
                request.data = Secure.BNIECollEncrypt(JsonConvert.SerializeObject(ecr),
                    KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY);
                var json = JsonConvert.SerializeObject(request);
                var data = new StringContent(json);

                data.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // Reading .Result blocks the calling thread until the post completes or fails; a
                // failure surfaces as an exception caught below.
                HttpResponseMessage httpResponse = client.PostAsync(KeyModel.URL_BNI_ECOLLECTION, data).Result;

                if (httpResponse.IsSuccessStatusCode)
                {
                    String body = httpResponse.Content.ReadAsStringAsync().Result;
                    // IsSuccessStatusCode accepts any 2xx, but only 200 is parsed: a 201 or 204
                    // reply reaches the else branch and yields null.
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        response = JsonConvert.DeserializeObject<eCollResponse>(body);

                        // Only an envelope status of exactly "000" has its data decrypted and
                        // deserialized; any other status value is discarded and null is returned.
                        if (response.status == "000")
                            createResponse = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(response.data,
                                KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
                        else
                            createResponse = null;
                    }
                    else
                    {
                        createResponse = null;
                    }
                    return createResponse;
                }
                else
                {
                    createResponse = null;
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from the network, a timeout, decryption or JSON parsing,
                // is swallowed here and reported only as null.
                createResponse = null;
                return null;
            }
        }

        /// <summary>
        /// Follows the same request path as createInvoice but returns the outer eCollResponse
        /// without decrypting it, so callers receive the status and the still-encrypted data.
        /// Non-2xx and non-200 replies give null, while an exception gives an envelope with status
        /// "error".
        /// </summary>
        public eCollResponse createInvoiceTest(eCollCreateRequest ecr)
        {
            eCollRequest request = new eCollRequest();
            eCollResponse response = new eCollResponse();

            try {
                HttpClient client = new HttpClient();
                client.Timeout.Add(new TimeSpan(0, 0, 5));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                request.data = Secure.BNIECollEncrypt(JsonConvert.SerializeObject(ecr),
                    KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY);
                var json = JsonConvert.SerializeObject(request);
                var data = new StringContent(json);

                data.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage httpResponse = client.PostAsync(KeyModel.URL_BNI_ECOLLECTION, data).Result;

                if (httpResponse.IsSuccessStatusCode)
                {
                    String body = httpResponse.Content.ReadAsStringAsync().Result;
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return response = JsonConvert.DeserializeObject<eCollResponse>(body);
                    }
                    else
                    {
                        response = null;
                        return null;
                    }
                }
                else
                {
                    response = null;
                    return null;
                }
            }
            catch (Exception exc)
            {
                // On an exception, the envelope created at the top is returned with the exception
                // text in message and status set to "error". Unlike the non-200 paths, this path
                // never returns null.
                response.message = exc.ToString();
                response.status = "error";
                return response;
            }
        }

        /// <summary>
        /// Sends a billing inquiry and returns the envelope as parsed, without decrypting data;
        /// every failure, including exceptions, returns null.
        /// </summary>
        public eCollResponse inquiryInvoice(eCollInquiryRequest eir)
        {
            eCollRequest request = new eCollRequest();
            eCollResponse response = new eCollResponse();

            try
            {
                HttpClient client = new HttpClient();
                client.Timeout.Add(new TimeSpan(0, 0, 5));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                request.data = Secure.BNIECollEncrypt(JsonConvert.SerializeObject(eir),
                    KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY);
                var json = JsonConvert.SerializeObject(request);
                var data = new StringContent(json);

                data.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage httpResponse = client.PostAsync(KeyModel.URL_BNI_ECOLLECTION, data).Result;

                if (httpResponse.IsSuccessStatusCode)
                {
                    String body = httpResponse.Content.ReadAsStringAsync().Result;
                    // A 2xx status other than 200 leaves response null, and the shared return
                    // below passes that on.
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        response = JsonConvert.DeserializeObject<eCollResponse>(body);
                    }
                    else
                    {
                        response = null;
                    }
                    return response;
                }
                else
                {
                    response = null;
                    return null;
                }
            }
            catch (Exception e)
            {
                response = null;
                return null;
            }
        }

        /// <summary>
        /// Updates an invoice with the same outcomes as createInvoiceTest: null for a non-2xx or
        /// non-200 reply, an envelope with status "error" for an exception, and otherwise the
        /// undecrypted envelope.
        /// </summary>
        public eCollResponse updateInvoice(eCollUpdateRequest ecr)
        {
            eCollRequest request = new eCollRequest();
            eCollResponse response = new eCollResponse();

            try {
                HttpClient client = new HttpClient();
                client.Timeout.Add(new TimeSpan(0, 0, 5));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                request.data = Secure.BNIECollEncrypt(JsonConvert.SerializeObject(ecr),
                    KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY);
                var json = JsonConvert.SerializeObject(request);
                var data = new StringContent(json);

                data.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage httpResponse = client.PostAsync(KeyModel.URL_BNI_ECOLLECTION, data).Result;

                if (httpResponse.IsSuccessStatusCode)
                {
                    String body = httpResponse.Content.ReadAsStringAsync().Result;
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return response = JsonConvert.DeserializeObject<eCollResponse>(body);
                    }
                    else
                    {
                        response = null;
                        return null;
                    }
                }
                else
                {
                    response = null;
                    return null;
                }
            }
            catch (Exception exc)
            {
                response.message = exc.ToString();
                response.status = "error";
                return response;
            }
        }

        /// <summary>
        /// Like createInvoice, this update variant decrypts the reply into an eCollUpdateResponse
        /// when the envelope status is "000", and returns null for every other outcome.
        /// </summary>
        public eCollUpdateResponse updateInvoiceBackup(eCollUpdateRequest eur)
        {
            eCollRequest request = new eCollRequest();
            eCollResponse response = new eCollResponse();
            eCollUpdateResponse updateResponse = new eCollUpdateResponse();

            try
            {
                HttpClient client = new HttpClient();
                client.Timeout.Add(new TimeSpan(0, 0, 5));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                request.data = Secure.BNIECollEncrypt(JsonConvert.SerializeObject(eur),
                    KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY);
                var json = JsonConvert.SerializeObject(request);
                // The three-argument constructor sets Content-Type to application/json with
                // charset=utf-8, whereas the other methods replace the header with one that
                // carries no charset.
                var data = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage httpResponse = client.PostAsync(KeyModel.URL_BNI_ECOLLECTION, data).Result;

                if (httpResponse.IsSuccessStatusCode)
                {
                    String body = httpResponse.Content.ReadAsStringAsync().Result;
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        response = JsonConvert.DeserializeObject<eCollResponse>(body);
                        if (response.status == "000")
                            updateResponse = JsonConvert.DeserializeObject<eCollUpdateResponse>(Secure.BNIECollDecrypt(response.data,
                                KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
                        else
                            updateResponse = null;
                    }
                    else
                    {
                        updateResponse = null;
                    }
                    return updateResponse;
                }
                else
                {
                    updateResponse = null;
                    return null;
                }
            }
            catch (Exception e)
            {
                // Exceptions are swallowed to null, as in createInvoice.
                updateResponse = null;
                return null;
            }
        }
    }
}
