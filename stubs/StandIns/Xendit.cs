// Stands in for Xendit disbursements, called by Talberex.Int.Script.Disburse.Xendit (URL_XENDIT):
// POST /disbursements {external_id, amount, bank_code, account_holder_name, account_number, description}
// with "Authorization: Basic base64(<secret key>:)" of an account in data/xendit.json and an
// X-IDEMPOTENCY-KEY. A valid request is paid at once from the account's balance to the destination
// account (Banks, data/banks.json, by Xendit bank code) and answered "COMPLETED"; a destination that is
// unknown or closed gives "FAILED" (INVALID_DESTINATION) and nothing moves. Refused with 400 and
// {error_code, message}: missing fields (API_VALIDATION_ERROR), a used idempotency key
// (DUPLICATE_TRANSACTION_ERROR), an unknown bank (BANK_CODE_NOT_SUPPORTED_ERROR), more than the balance
// (DIRECT_DISBURSEMENT_BALANCE_INSUFFICIENT_ERROR). Disbursements and balances are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talberex.Stubs
{
    public class Xendit : Api
    {
        class Account
        {
            public string secret_key, user_id;
            public decimal balance;
        }

        static readonly List<Account> accounts = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "xendit.json")))["accounts"].ToObject<List<Account>>();
        static readonly Dictionary<string, JObject> disbursements = new Dictionary<string, JObject>();
        static readonly Dictionary<string, string> idempotency = new Dictionary<string, string>();

        public override string Prefix { get { return "xendit"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            Account account = Authenticate(request);
            if (account == null) return Error(401, "INVALID_API_KEY", "API key is not authorized for this API service");
            if (method != "POST" || path != "disbursements") return Error(404, "NOT_FOUND", "The requested resource was not found");
            JObject req;
            try { req = JObject.Parse(body); }
            catch (JsonException) { return Error(400, "INVALID_JSON_FORMAT", "The request body is not valid JSON"); }

            string externalId = (string)req["external_id"], bankCode = (string)req["bank_code"],
                holder = (string)req["account_holder_name"], number = (string)req["account_number"];
            decimal amount;
            try { amount = req["amount"] == null ? 0 : (decimal)req["amount"]; }
            catch (Exception) { amount = 0; }
            if (string.IsNullOrEmpty(externalId) || string.IsNullOrEmpty(bankCode) || string.IsNullOrEmpty(holder) || string.IsNullOrEmpty(number) || amount <= 0)
                return Error(400, "API_VALIDATION_ERROR", "external_id, amount, bank_code, account_holder_name and account_number are required; amount must be positive");

            lock (Bri.Sync)
            {
                string key = account.user_id + "/" + (request.Headers["X-IDEMPOTENCY-KEY"] ?? Guid.NewGuid().ToString());
                if (idempotency.ContainsKey(key)) return Error(400, "DUPLICATE_TRANSACTION_ERROR", "Idempotency key has been used before");
                Banks.Bank bank = Banks.Find(bankCode);
                if (bank == null || !string.Equals(bank.xendit, bankCode, StringComparison.OrdinalIgnoreCase))
                    return Error(400, "BANK_CODE_NOT_SUPPORTED_ERROR", "Bank code is not supported");
                if (amount > account.balance) return Error(400, "DIRECT_DISBURSEMENT_BALANCE_INSUFFICIENT_ERROR", "Balance in your account is insufficient");

                Bri.Account destination = Banks.Account(bank, number);
                bool open = Banks.Open(destination);
                // Xendit answers a new disbursement PENDING and reports the outcome later by
                // callback. This stub settles at once and answers COMPLETED or FAILED in the same
                // reply.
                if (open)
                {
                    account.balance -= amount;
                    destination.balance += amount;
                }
                string id = Guid.NewGuid().ToString("N").Substring(0, 24);
                var disbursement = new JObject
                {
                    ["id"] = id,
                    ["user_id"] = account.user_id,
                    ["external_id"] = externalId,
                    ["amount"] = amount,
                    ["bank_code"] = bank.xendit,
                    ["account_holder_name"] = holder,
                    ["disbursement_description"] = (string)req["description"],
                    ["status"] = open ? "COMPLETED" : "FAILED",
                };
                if (!open) disbursement["failure_code"] = "INVALID_DESTINATION";
                disbursements[id] = disbursement;
                idempotency[key] = id;
                return Reply(200, disbursement.ToString(Formatting.None));
            }
        }

        static Account Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic ")) return null;
            try
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                return pair.Length == 2 ? accounts.FirstOrDefault(a => a.secret_key == pair[0]) : null;
            }
            catch (FormatException) { return null; }
        }

        static Tuple<int, string> Error(int status, string code, string message)
        {
            return Reply(status, new JObject { ["error_code"] = code, ["message"] = message }.ToString(Formatting.None));
        }
    }
}
