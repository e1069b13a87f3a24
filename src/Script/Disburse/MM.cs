/*
 * Calls a second disbursement API at KeyModel.MM_URL_Dev through WebClient, using Basic
 * authorization built from MM_USERNAME and MM_PASSWORD. Each reply is parsed as an MMOutputModel
 * envelope. Its status string decides the outcome, and its data field is turned to text and parsed
 * again into the specific model. Account validation and the v1 payout return null on failure, the
 * callback update returns a bool, and the v2 payout and balance calls return an OutputModel that
 * carries status "error" when an exception is caught. Both payout methods open a TalberexEntities
 * context and record the serialized request, the response or exception text, and timestamps in a
 * tblH_API_Log row.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.MM;
using Talberex.Int.Model.Service;
using System;
using System.Net;
using System.Text;

namespace Talberex.Int.Script.Disburse
{
    public static class MM
    {
        /// <summary>
        /// Joins user name and password with a colon, takes the ASCII bytes and base64-encodes
        /// them. Encoding.ASCII replaces any non-ASCII character with a question mark before
        /// encoding.
        /// </summary>
        private static string credentials()
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(KeyModel.MM_USERNAME + ":" + KeyModel.MM_PASSWORD));
        }
        /// <summary>
        /// POSTs ba as JSON to the bank check endpoint. Only an exact "success" status yields a
        /// parsed account. Any other status, or any exception, gives null. WebClient raises a
        /// non-2xx HTTP reply as a WebException, so that case also ends in null.
        /// </summary>
        public static BankAccountModel validateAccount(BankAccountModel ba)
        {
            MMOutputModel outputModel = new MMOutputModel();
            BankAccountModel bankAccountModel = new BankAccountModel();
            try
            {
                string url = "/api/v1/bank/check";

                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials());
                web.Encoding = Encoding.UTF8;

                // UploadString without a method argument sends a POST and returns the body as a
                // string, decoded with the UTF-8 encoding set above.
                outputModel = JsonConvert.DeserializeObject<MMOutputModel>(web.UploadString(KeyModel.MM_URL_Dev + url, JsonConvert.SerializeObject(ba)));

                if (outputModel.status.Equals("success"))
                {
                    // data is converted back to text and parsed again, so the model's property
                    // names must match the keys inside the envelope's data object.
                    bankAccountModel = JsonConvert.DeserializeObject<BankAccountModel>(outputModel.data.ToString());
                }
                else
                {
                    bankAccountModel = null;
                }

                return bankAccountModel;
            }
            catch (Exception)
            {
                bankAccountModel = null;
                return null;
            }
        }
        /// <summary>
        /// Registers the callback URL on the profile named by MM_USERNAME. The method returns true
        /// only when the reply status is exactly "success", and false for any other status or
        /// exception.
        /// </summary>
        public static bool updateProfileCallbackURL(string url)
        {
            MMOutputModel outputModel = new MMOutputModel();
            try
            {
                string endpoint = "/api/v1/profile/" + KeyModel.MM_USERNAME + "/update/callback";

                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials());
                web.Encoding = Encoding.UTF8;

                // The JSON body is built by plain string concatenation, so url is inserted between
                // the quotes exactly as given.
                var param = "{\"CallbackURL\":\"" + url + "\"}";
                outputModel = JsonConvert.DeserializeObject<MMOutputModel>(web.UploadString(KeyModel.MM_URL_Dev + endpoint, param));

                if (outputModel.status.Equals("success"))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Submits a payout to the v1 endpoint and logs the attempt. Either "success" or "queued"
        /// counts as accepted and yields a parsed PayoutResponseModel. Any other status returns
        /// null, but the reply is still logged.
        /// </summary>
        public static PayoutResponseModel createApprovePayout(PayoutRequestModel prq)
        {
            //Logging Record
            TalberexEntities CON = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
            tblH_API_Log tblH_API_Log = new tblH_API_Log();

            MMOutputModel outputModel = new MMOutputModel();
            PayoutResponseModel payoutResponseModel = new PayoutResponseModel();
            try
            {
                string url = "/api/v1/payout";

                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials());
                web.Encoding = Encoding.UTF8;

                //Logging Request
                tblH_API_Log.Type = "MMI - Create Payout";
                tblH_API_Log.Request = JsonConvert.SerializeObject(prq);
                // RequestDate is taken before the upload, so the gap to ResponseDate covers the
                // remote call.
                tblH_API_Log.RequestDate = DateTime.Now;

                outputModel = JsonConvert.DeserializeObject<MMOutputModel>(web.UploadString(KeyModel.MM_URL_Dev + url, JsonConvert.SerializeObject(prq)));
                if (outputModel.status.Equals("success") || outputModel.status.Equals("queued"))
                {
                    payoutResponseModel = JsonConvert.DeserializeObject<PayoutResponseModel>(outputModel.data.ToString());
                }
                else
                {
                    payoutResponseModel = null;
                }

                //Logging Response
                tblH_API_Log.Response = JsonConvert.SerializeObject(outputModel);
                tblH_API_Log.ResponseDate = DateTime.Now;
                // The log row is written only after the call returns or throws. Both paths save
                // it, so every payout attempt leaves one row unless the save itself fails.
                CON.tblH_API_Log.Add(tblH_API_Log);
                try
                {
                    CON.SaveChanges();
                }
                catch (Exception)
                {
                    // A log row that cannot be saved does not undo a payout that went through.
                }

                return payoutResponseModel;
            }
            catch (Exception ex)
            {
                //Logging Response
                tblH_API_Log.Response = ex.ToString();
                tblH_API_Log.ResponseDate = DateTime.Now;
                CON.tblH_API_Log.Add(tblH_API_Log);
                // This save is not wrapped like the one on the success path, so a database error
                // here propagates to the caller instead of producing null.
                CON.SaveChanges();

                payoutResponseModel = null;
                return null;
            }
        }

        /// <summary>
        /// Submits a payout to the v2 endpoint and always builds an OutputModel rather than null.
        /// Status and message pass through from the envelope. Data is set only for "success" or
        /// "queued".
        /// </summary>
        public static OutputModel createApprovePayoutExternal(PayoutRequestModel prq)
        {
            //Logging Record
            TalberexEntities CON = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
            tblH_API_Log tblH_API_Log = new tblH_API_Log();

            OutputModel privaria = new OutputModel();
            MMOutputModel outputModel = new MMOutputModel();
            PayoutResponseModel payoutResponseModel = new PayoutResponseModel();
            try
            {
                string url = "/api/v2/payout";

                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials());
                web.Encoding = Encoding.UTF8;

                //Logging Request
                tblH_API_Log.Type = "MMI - Create Payout Ex";
                tblH_API_Log.Request = JsonConvert.SerializeObject(prq);
                tblH_API_Log.RequestDate = DateTime.Now;

                outputModel = JsonConvert.DeserializeObject<MMOutputModel>(web.UploadString(KeyModel.MM_URL_Dev + url, JsonConvert.SerializeObject(prq)));

                // Message and status are copied before the status check, so a rejected payout
                // still reaches the caller with its reason and with Data left unset.
                privaria.Message = outputModel.message;
                privaria.Status = outputModel.status;

                if (outputModel.status.Equals("success") || outputModel.status.Equals("queued"))
                {
                    payoutResponseModel = JsonConvert.DeserializeObject<PayoutResponseModel>(outputModel.data.ToString());
                    privaria.Data = payoutResponseModel;
                }

                //Logging Response
                tblH_API_Log.Response = JsonConvert.SerializeObject(outputModel);
                tblH_API_Log.ResponseDate = DateTime.Now;
                CON.tblH_API_Log.Add(tblH_API_Log);
                try
                {
                    CON.SaveChanges();
                }
                catch (Exception)
                {
                    // A log row that cannot be saved does not undo a payout that went through.
                }
            }
            catch (Exception ex)
            {
                //Logging Response
                tblH_API_Log.Response = ex.ToString();
                tblH_API_Log.ResponseDate = DateTime.Now;
                CON.tblH_API_Log.Add(tblH_API_Log);
                CON.SaveChanges();

                // On an exception the caller receives the full exception text as Message alongside
                // status "error", matching what is written to the log.
                privaria.Message = ex.ToString();
                privaria.Status = "error";
            }
            return privaria;
        }
        /// <summary>
        /// Reads the balance through the envelope. Only "success" fills Data, and the envelope's
        /// status and message are passed through for any other value.
        /// </summary>
        public static OutputModel getBalance()
        {
            OutputModel privaria = new OutputModel();
            MMOutputModel outputModel = new MMOutputModel();
            MMBalanceModel balance = new MMBalanceModel();
            try
            {
                string url = "/api/v1/balance";

                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials());
                web.Encoding = Encoding.UTF8;

                // DownloadString issues a GET and returns the body decoded with the client's UTF-8
                // encoding.
                outputModel = JsonConvert.DeserializeObject<MMOutputModel>(web.DownloadString(KeyModel.MM_URL_Dev + url));

                privaria.Message = outputModel.message;
                privaria.Status = outputModel.status;

                if (outputModel.status.Equals("success"))
                {
                    balance = JsonConvert.DeserializeObject<MMBalanceModel>(outputModel.data.ToString());
                    privaria.Data = balance;
                }

                return privaria;
            }
            catch (Exception ex)
            {
                // Exceptions, including WebException for non-2xx replies, are reported in the
                // returned model rather than thrown.
                privaria.Message = ex.ToString();
                privaria.Status = "error";

                return privaria;
            }
        }
    }
}
