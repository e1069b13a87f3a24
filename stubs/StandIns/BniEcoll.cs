// Stands in for BNI e-Collection (URL_BNI_ECOLLECTION), as called by Talberex.Int's BNIeColl:
// POST bni-ecoll with {client_id, prefix, data}, data = the request JSON encoded with the client's id
// and secret key (the scheme of Talberex.Sec.Secure.BNIECollEncrypt/Decrypt, written again below:
// Secure itself reads the app's settings when loaded). Keeps the billings (virtual accounts) per client
// and answers createBilling, updateBilling and inquiryBilling by trx_id as the bank does:
// {status "000", data = encoded reply} or {status, message} with the bank's error codes (101 billing
// not found, 102 VA number in use, 103 billing expired, 105 duplicate billing id, ...).
// Clients and keys: data/bni-ecoll-clients.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Talberex.Stubs
{
    /// <summary>
    /// Handle checks the outer client_id and prefix against the client file and decodes data with
    /// that client's key. Then, while holding a lock on the billing table, it sends the request
    /// type to Create, Update or Inquiry. Their replies go back encoded with the same key through
    /// Success, while failures go out as plain JSON through Error.
    /// </summary>
    public class BniEcoll : Api
    {
        class Billing
        {
            public string client_id, trx_id, trx_amount, billing_type, customer_name, customer_email, customer_phone,
                virtual_account, description;
            public DateTime datetime_created, datetime_expired, datetime_last_updated;
        }

        readonly JObject clients = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "bni-ecoll-clients.json")));
        /// <summary>
        /// Billings live only in this process's memory, keyed by client id plus "/" plus trx_id, so
        /// they are lost when it stops, whereas the bank keeps them.
        /// </summary>
        readonly Dictionary<string, Billing> billings = new Dictionary<string, Billing>();

        public override string Prefix { get { return "bni-ecoll"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            if (method != "POST" || path != "") return Reply(404, "{\"message\":\"unknown path\"}");
            JObject outer = JObject.Parse(body);
            string clientId = (string)outer["client_id"];
            JObject client = clientId == null ? null : clients[clientId] as JObject;
            // Only the client id and the prefix are compared here; the caller's IP address, which
            // this message names, is never checked by this stub.
            if (client == null || (string)client["prefix"] != (string)outer["prefix"])
                return Error("002", "IP address not allowed or wrong Client ID.");
            string key = (string)client["key"];

            string json = (string)outer["data"] == null ? null : Decode((string)outer["data"], clientId, key);
            if (json == null) return Error("001", "Incomplete/invalid Parameter(s).");
            JObject req = JObject.Parse(json);
            if ((string)req["client_id"] != clientId) return Error("002", "IP address not allowed or wrong Client ID.");

            lock (billings)
            {
                switch ((string)req["type"])
                {
                    case "createBilling": return Create(req, clientId, key);
                    case "updateBilling": return Update(req, clientId, key);
                    case "inquiryBilling": return Inquiry(req, clientId, key);
                    default: return Error("004", "Service not found.");
                }
            }
        }

        Tuple<int, string> Create(JObject req, string clientId, string key)
        {
            string trxId = (string)req["trx_id"], amount = (string)req["trx_amount"], type = (string)req["billing_type"],
                va = (string)req["virtual_account"], name = (string)req["customer_name"];
            decimal amountValue;
            if (string.IsNullOrEmpty(trxId) || string.IsNullOrEmpty(name) || !decimal.TryParse(amount, out amountValue) || (type != "o" && type != "c" && type != "i"))
                return Error("001", "Incomplete/invalid Parameter(s).");
            if (va == null || va.Length != 16 || !va.All(char.IsDigit)) return Error("006", "Invalid VA Number.");
            if (type == "c" && amountValue <= 0) return Error("011", "Billing type does not match billing amount.");
            DateTime expired = req["datetime_expired"] == null || req["datetime_expired"].Type == JTokenType.Null ? DateTime.Now.AddDays(1) : (DateTime)req["datetime_expired"];
            if (expired <= DateTime.Now) return Error("012", "Invalid expiry date/time.");
            if (billings.ContainsKey(clientId + "/" + trxId)) return Error("105", "Duplicate Billing ID.");
            if (billings.Values.Any(b => b.client_id == clientId && b.virtual_account == va && b.datetime_expired > DateTime.Now))
                return Error("102", "VA Number is in use.");

            Billing billing = new Billing
            {
                client_id = clientId, trx_id = trxId, trx_amount = amount, billing_type = type, customer_name = name,
                customer_email = (string)req["customer_email"], customer_phone = (string)req["customer_phone"], virtual_account = va,
                description = (string)req["description"], datetime_created = DateTime.Now, datetime_expired = expired, datetime_last_updated = DateTime.Now,
            };
            billings[clientId + "/" + trxId] = billing;
            return Success(new JObject { ["virtual_account"] = va, ["trx_id"] = trxId }, clientId, key);
        }

        Tuple<int, string> Update(JObject req, string clientId, string key)
        {
            Billing billing;
            if (!billings.TryGetValue(clientId + "/" + (string)req["trx_id"], out billing)) return Error("101", "Billing not found.");
            if (billing.datetime_expired <= DateTime.Now) return Error("103", "Billing has been expired.");
            decimal amountValue;
            string amount = (string)req["trx_amount"];
            if (string.IsNullOrEmpty((string)req["customer_name"]) || !decimal.TryParse(amount, out amountValue))
                return Error("001", "Incomplete/invalid Parameter(s).");
            if (billing.billing_type == "c" && amountValue <= 0) return Error("011", "Billing type does not match billing amount.");
            if (req["datetime_expired"] != null && req["datetime_expired"].Type != JTokenType.Null)
            {
                DateTime expired = (DateTime)req["datetime_expired"];
                if (expired <= DateTime.Now) return Error("012", "Invalid expiry date/time.");
                billing.datetime_expired = expired;
            }
            billing.trx_amount = amount;
            billing.customer_name = (string)req["customer_name"];
            if (req["customer_email"] != null && req["customer_email"].Type != JTokenType.Null) billing.customer_email = (string)req["customer_email"];
            if (req["customer_phone"] != null && req["customer_phone"].Type != JTokenType.Null) billing.customer_phone = (string)req["customer_phone"];
            if (req["description"] != null && req["description"].Type != JTokenType.Null) billing.description = (string)req["description"];
            billing.datetime_last_updated = DateTime.Now;
            return Success(new JObject { ["virtual_account"] = billing.virtual_account, ["trx_id"] = billing.trx_id }, clientId, key);
        }

        Tuple<int, string> Inquiry(JObject req, string clientId, string key)
        {
            Billing b;
            if (!billings.TryGetValue(clientId + "/" + (string)req["trx_id"], out b)) return Error("101", "Billing not found.");
            // payment_amount, payment_ntb and the payment times are fixed at "0" and null because
            // this stub takes no payments, whereas at the bank a billing that has been paid
            // reports its payment here.
            return Success(new JObject
            {
                ["client_id"] = b.client_id, ["trx_id"] = b.trx_id, ["trx_amount"] = b.trx_amount, ["virtual_account"] = b.virtual_account,
                ["customer_name"] = b.customer_name, ["customer_email"] = b.customer_email, ["customer_phone"] = b.customer_phone,
                ["datetime_created"] = b.datetime_created.ToString("yyyy-MM-dd HH:mm:ss"), ["datetime_created_iso8601"] = Iso(b.datetime_created),
                ["datetime_expired"] = b.datetime_expired.ToString("yyyy-MM-dd HH:mm:ss"), ["datetime_expired_iso8601"] = Iso(b.datetime_expired),
                ["datetime_last_updated"] = b.datetime_last_updated.ToString("yyyy-MM-dd HH:mm:ss"), ["datetime_last_updated_iso8601"] = Iso(b.datetime_last_updated),
                ["description"] = b.description, ["va_status"] = b.datetime_expired > DateTime.Now ? "1" : "2",
                ["payment_amount"] = "0", ["payment_ntb"] = null, ["billing_type"] = b.billing_type,
                ["datetime_payment"] = null, ["datetime_payment_iso8601"] = null,
            }, clientId, key);
        }

        static string Iso(DateTime t)
        {
            return t.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        // The bank's encoding: reversed unix time + "." + JSON (non-ASCII as \uXXXX), each byte shifted
        // by the client id and then by the key (mod 128), base64url without padding; a timestamp more
        // than 480 s off is refused.
        static string Encode(string json, string clientId, string key)
        {
            StringBuilder ascii = new StringBuilder();
            foreach (char c in json) ascii.Append(c > 127 ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            char[] time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString().ToCharArray();
            Array.Reverse(time);
            byte[] data = Shift(Shift(Encoding.ASCII.GetBytes(new string(time) + "." + ascii), clientId, 1), key, 1);
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static string Decode(string data, string clientId, string key)
        {
            string base64 = data.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight((base64.Length + 3) / 4 * 4, '=');
            string text;
            try
            {
                text = Encoding.ASCII.GetString(Shift(Shift(Convert.FromBase64String(base64), clientId, -1), key, -1));
            }
            catch (FormatException)
            {
                return null;
            }
            int dot = text.IndexOf('.');
            if (dot < 0) return null;
            char[] time = text.Substring(0, dot).ToCharArray();
            Array.Reverse(time);
            long seconds;
            if (!long.TryParse(new string(time), out seconds) || Math.Abs(seconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) > 480) return null;
            return text.Substring(dot + 1);
        }

        static byte[] Shift(byte[] data, string key, int direction)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = (byte)(((data[i] + direction * key[(i % key.Length + key.Length - 1) % key.Length]) % 128 + 128) % 128);
            return result;
        }

        static Tuple<int, string> Success(JObject data, string clientId, string key)
        {
            return Reply(200, new JObject { ["status"] = "000", ["data"] = Encode(data.ToString(Formatting.None), clientId, key) }.ToString(Formatting.None));
        }

        static Tuple<int, string> Error(string status, string message)
        {
            return Reply(200, new JObject { ["status"] = status, ["message"] = message }.ToString(Formatting.None));
        }
    }
}
