/*
 * Wraps a remote disbursement API at KeyModel.URL_IRIS with blocking JSON GET requests. Each
 * public method builds its own HttpClient with a five-second timeout, a JSON Accept header and
 * Basic authorization from the creator key. It then forces TLS 1.2, waits for the reply and parses
 * the body with Json.NET. Exceptions inside each request are caught. Account validation then
 * returns null, while the bank list, balance and payout lookups return a freshly constructed,
 * unfilled model.
 */
namespace Talberex.Int.Script.Disburse
{
    using Newtonsoft.Json;
    using Talberex.Int.Model;
    using Talberex.Int.Model.Disburse.Iris;
    using Talberex.Int.Model.Disburse.MM;
    using Talberex.Sec;
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;

    public class Iris
    {
        static HttpClient client = new HttpClient();

        private static void GetBaseAddress(string role)
        {
            client.BaseAddress = new Uri(KeyModel.URL_IRIS);
            client.Timeout = new TimeSpan(0, 0, 5);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (role.Equals("cre"))
            {
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.KEY_IRIS_CREATOR + ":"));
            }
            else
            {
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.KEY_IRIS_APPROVAL + ":"));
            }
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Asks the service whether account acc exists at bank by appending both values to the
        /// query string. The result carries the name, number and bank field from the reply. Null
        /// comes back for a non-2xx status, for a 2xx status other than 200, or for any exception
        /// such as a timeout or unreadable JSON.
        /// </summary>
        public BankAccountModel validateBankAccount(string bank, string acc)
        {
            using HttpClient client = new HttpClient();
            IrisBankAccountModel result = new IrisBankAccountModel();
            BankAccountModel bankAccountModel = new BankAccountModel();
            try
            {
                client.Timeout = new TimeSpan(0, 0, 5);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The creator key is the user name and the password is empty, so the encoded value
                // is the key followed by a colon.
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.KEY_IRIS_CREATOR + ":"));
                // ServicePointManager settings are process-wide, so this also sets the protocol
                // for other connections in the process that rely on those defaults.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var req = KeyModel.URL_IRIS + "/api/v1/account_validation?bank=" + bank + "&account=" + acc;
                // Blocking on .Result holds the calling thread until the reply or the five-second
                // timeout. A timeout arrives as an exception, which the catch below turns into
                // null.
                HttpResponseMessage response = client.GetAsync(req).Result;
                if (response.IsSuccessStatusCode)
                {
                    var data = response.Content.ReadAsStringAsync().Result;
                    // IsSuccessStatusCode accepts 200 through 299. This narrows it to 200 only, so
                    // a 201 or 204 reply falls to the else branch and yields null.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result = JsonConvert.DeserializeObject<IrisBankAccountModel>(data);
                        bankAccountModel.AccountName = result.account_name;
                        bankAccountModel.AccountNo = result.account_no;
                        // BankCode is filled from the reply's bank_name field.
                        bankAccountModel.BankCode = result.bank_name;
                    }
                    else
                    {
                        bankAccountModel = null;
                    }
                    return bankAccountModel;
                }
                bankAccountModel = null;
                return null;
            }
            catch (Exception)
            {
                bankAccountModel = null;
                return null;
            }
        }

        /// <summary>
        /// Fetches the beneficiary bank list. On a non-success status or any exception the caller
        /// gets the default BeneficiaryBankModel built above, never null from this method's own
        /// paths.
        /// </summary>
        public BeneficiaryBankModel getListBank()
        {
            using HttpClient client = new HttpClient();
            BeneficiaryBankModel result = new BeneficiaryBankModel();
            try
            {
                client.Timeout = new TimeSpan(0, 0, 5);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.KEY_IRIS_CREATOR + ":"));
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var req = KeyModel.URL_IRIS + "/api/v1/beneficiary_banks";
                HttpResponseMessage response = client.GetAsync(req).Result;
                if (response.IsSuccessStatusCode)
                {
                    // The body is read with a second blocking wait, so the whole call can block
                    // for longer than one timeout period.
                    result = JsonConvert.DeserializeObject<BeneficiaryBankModel>(response.Content.ReadAsStringAsync().Result);
                }
                return result;
            }
            catch (Exception ex)
            {
                ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// Reads the account balance. Failure paths return the empty BalanceModel constructed above
        /// rather than null.
        /// </summary>
        public BalanceModel getBalance()
        {
            using HttpClient client = new HttpClient();
            BalanceModel result = new BalanceModel();
            try
            {
                client.Timeout = new TimeSpan(0, 0, 5);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.KEY_IRIS_CREATOR + ":"));
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var req = KeyModel.URL_IRIS + "/api/v1/balance";
                HttpResponseMessage response = client.GetAsync(req).Result;
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<BalanceModel>(response.Content.ReadAsStringAsync().Result);
                }
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// Looks up one payout by placing ref_id as the last path segment, for example ref_id "abc"
        /// requests /api/v1/payouts/abc. An empty GetPayoutResponseModel is returned on a
        /// non-success status or an exception.
        /// </summary>
        public GetPayoutResponseModel getPayoutDetail(string ref_id)
        {
            using HttpClient client = new HttpClient();
            GetPayoutResponseModel result = new GetPayoutResponseModel();
            try
            {
                client.Timeout = new TimeSpan(0, 0, 5);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + Secure.Base64Encode(KeyModel.KEY_IRIS_CREATOR + ":"));
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var req = KeyModel.URL_IRIS + "/api/v1/payouts/" + ref_id;
                HttpResponseMessage response = client.GetAsync(req).Result;
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<GetPayoutResponseModel>(response.Content.ReadAsStringAsync().Result);
                }
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }


    }
}
