// Stands in for the BRI corporate API (URL_BRI_API) called by Talberex.Int.Script.Disburse.BRIAPI:
// POST /oauth/client_credential/accesstoken?grant_type=client_credentials with the form body
// client_id=...&client_secret=... issues a bearer token (valid 30 minutes) to a known client; every
// other call must carry "Authorization: Bearer <token>", BRI-Timestamp (UTC yyyy-MM-ddTHH:mm:ss.fffZ)
// and BRI-Signature = base64(HMAC-SHA256(client secret,
// "path=<path>&verb=<VERB>&token=Bearer <token>&timestamp=<timestamp>&body=<body>")), the path without
// its query string (the scheme of Talberex.Sec.Secure.BRISignature, written again below: Secure itself
// reads the app's settings when loaded). Accounts with their balances are read from data/bri.json (clients and secrets
// too) and kept in memory. Answered: GET /v2/inquiry/{account} (account and balance).
// Also answered: account inquiry before a transfer, GET /v3/transfer/internal/accounts?sourceAccount=&beneficiaryAccount=
// (a BRI account: "0100" with both holders) and GET /v2/transfer/external/accounts?bankcode=&beneficiaryaccount= (an
// account at another bank, by clearing code, from Banks (data/banks.json): "0600" with its Name); and the transfers
// that move money from a registered BRI account, POST /v3/transfer/internal (to a BRI account, "0200") and POST
// /v2/transfer/external (to another bank, "0700"), each NoReferral once; a refused transfer moves nothing.
// BRIAPI sets URL_BRI_API as HttpClient.BaseAddress and sends paths that start with "/", which
// replace the base address's path, so its calls arrive at the root (/oauth/..., /v2/..., /v3/...):
// BriOAuth, BriV2 and BriV3 below take those first segments and hand them to Bri; /bri/... works too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talberex.Stubs
{
    /// <summary>
    /// Every call ends in Answer, which holds one lock on sync: the token path goes to IssueToken,
    /// and any other path must first pass CheckCall's bearer token, timestamp format and HMAC
    /// signature checks before it is routed by method and path to the inquiry and transfer
    /// handlers. Those handlers read and change the shared Accounts and, for other banks, the
    /// accounts held by Banks. Tokens, used NoReferral values and the journal counter stay in
    /// memory for the life of the process.
    /// </summary>
    public class Bri : Api
    {
        public class Account
        {
            public string account, name, status;
            public bool registered;
            public decimal balance;
        }

        class Token
        {
            public string client_id;
            public DateTime expires;
        }

        static readonly object sync = new object();
        static readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "bri.json")));
        static readonly Dictionary<string, string> secrets = ((JObject)data["clients"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
        /// <summary>The bank's accounts by number; callers lock on Sync while they read or change them.</summary>
        public static readonly Dictionary<string, Account> Accounts = data["accounts"].ToObject<List<Account>>().ToDictionary(a => a.account);
        static readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();

        public static object Sync { get { return sync; } }

        public override string Prefix { get { return "bri"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            return Answer(method, "/" + path, request, body);
        }

        /// <summary>Answers one call; path is the API path from its first "/" (e.g. "/v2/inquiry/0206...").</summary>
        public static Tuple<int, string> Answer(string method, string path, HttpListenerRequest request, string body)
        {
            path = Uri.UnescapeDataString(path);
            lock (sync)
            {
                if (path == "/oauth/client_credential/accesstoken")
                    return method == "POST" ? IssueToken(request, body) : Reply(405, "{\"message\":\"method not allowed\"}");

                string clientId;
                Tuple<int, string> refused = CheckCall(method, path, request, body, out clientId);
                if (refused != null) return refused;

                string[] parts = path.Trim('/').Split('/');
                if (method == "GET" && parts.Length == 3 && parts[0] == "v2" && parts[1] == "inquiry") return Inquiry(parts[2]);
                if (method == "GET" && path == "/v3/transfer/internal/accounts") return InternalAccounts(request.QueryString["sourceAccount"], request.QueryString["beneficiaryAccount"]);
                if (method == "GET" && path == "/v2/transfer/external/accounts") return ExternalAccounts(request.QueryString["bankcode"], request.QueryString["beneficiaryaccount"]);
                if (method == "POST" && path == "/v3/transfer/internal") return InternalTransfer(JObject.Parse(body));
                if (method == "POST" && path == "/v2/transfer/external") return ExternalTransfer(JObject.Parse(body));
                // Only the paths listed above are answered, so any other service of the bank's API
                // gets this 404 from the stub.
                return Reply(404, "{\"responseCode\":\"0404\",\"responseDescription\":\"Unknown path\"}");
            }
        }

        static Tuple<int, string> IssueToken(HttpListenerRequest request, string body)
        {
            if (request.QueryString["grant_type"] != "client_credentials")
                return Reply(400, "{\"ErrorCode\":\"invalid_request\",\"Error\":\"Unsupported grant type : " + request.QueryString["grant_type"] + "\"}");
            Dictionary<string, string> form = body.Split('&').Where(s => s.Contains('='))
                .Select(s => s.Split(new[] { '=' }, 2)).GroupBy(kv => Uri.UnescapeDataString(kv[0].Replace('+', ' ')))
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First()[1].Replace('+', ' ')));
            string id, secret, known;
            form.TryGetValue("client_id", out id);
            form.TryGetValue("client_secret", out secret);
            if (id == null || !secrets.TryGetValue(id, out known) || known != secret)
                return Reply(401, "{\"ErrorCode\":\"invalid_client\",\"Error\":\"ClientId is Invalid\"}");

            string token = Guid.NewGuid().ToString("N");
            DateTime now = DateTime.UtcNow;
            tokens[token] = new Token { client_id = id, expires = now.AddMinutes(30) };
            return Reply(200, new JObject
            {
                ["client_id"] = id,
                ["token_type"] = "BearerToken",
                ["access_token"] = token,
                ["issued_at"] = new DateTimeOffset(now).ToUnixTimeMilliseconds().ToString(),
                ["expires_in"] = "1799",
                ["status"] = "approved",
            }.ToString(Formatting.None));
        }

        /// <summary>Checks the bearer token, the timestamp and the signature of a call; null when all hold.</summary>
        static Tuple<int, string> CheckCall(string method, string path, HttpListenerRequest request, string body, out string clientId)
        {
            clientId = null;
            string authorization = request.Headers["Authorization"] ?? "";
            Token token;
            if (!authorization.StartsWith("Bearer ") || !tokens.TryGetValue(authorization.Substring(7), out token) || token.expires < DateTime.UtcNow)
                return Reply(401, "{\"status\":{\"code\":\"0001\",\"desc\":\"Invalid Access Token\"}}");
            clientId = token.client_id;

            string timestamp = request.Headers["BRI-Timestamp"];
            DateTime when;
            if (timestamp == null || !DateTime.TryParseExact(timestamp, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out when))
                return Reply(400, "{\"status\":{\"code\":\"0104\",\"desc\":\"Invalid Timestamp Format\"}}");

            string expected = Signature(secrets[clientId],
                "path=" + path + "&verb=" + method + "&token=" + authorization + "&timestamp=" + timestamp + "&body=" + body);
            if (request.Headers["BRI-Signature"] != expected)
                return Reply(401, "{\"status\":{\"code\":\"0107\",\"desc\":\"Invalid Signature\"}}");
            return null;
        }

        static string Signature(string secret, string message)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
        }

        static Tuple<int, string> Inquiry(string number)
        {
            Account account;
            if (!Accounts.TryGetValue(number, out account))
                return Reply(200, new JObject { ["status"] = false, ["responseCode"] = "0101", ["responseDescription"] = "Account Not Found" }.ToString(Formatting.None));
            return Reply(200, new JObject
            {
                ["status"] = true,
                ["responseCode"] = "0100",
                ["responseDescription"] = "Inquiry Success",
                ["data"] = new JObject
                {
                    ["sourceAccount"] = account.account,
                    ["sourceAccountName"] = account.name,
                    ["sourceAccountStatus"] = account.status,
                    ["sourceAccountBalace"] = account.balance.ToString("0.00", CultureInfo.InvariantCulture),
                    ["registrationStatus"] = account.registered ? "Registered" : "Not Registered",
                },
            }.ToString(Formatting.None));
        }

        /// <summary>
        /// Used NoReferral values and the journal sequence are kept only in memory and start empty
        /// and at zero again when the process restarts, so a NoReferral refused before a restart is
        /// accepted after it, unlike at the bank.
        /// </summary>
        static readonly HashSet<string> referrals = new HashSet<string>();
        static int journal;

        static Tuple<int, string> InternalAccounts(string source, string beneficiary)
        {
            Account from, to;
            if (source == null || !Accounts.TryGetValue(source, out from)) return Answer("0101", "Source account not found");
            if (!from.registered) return Answer("0102", "Source account not registered");
            if (beneficiary == null || !Accounts.TryGetValue(beneficiary, out to)) return Answer("0103", "Beneficiary account not found");
            if (to.status != "Active") return Answer("0104", "Beneficiary account not active");
            JObject body = JObject.Parse(Answer("0100", "Inquiry Success").Item2);
            body["Data"] = new JObject
            {
                ["sourceAccount"] = from.account,
                ["sourceAccountName"] = from.name,
                ["sourceAccountStatus"] = from.status,
                ["sourceAccountBalace"] = from.balance.ToString("0.00", CultureInfo.InvariantCulture),
                ["registrationStatus"] = "Registered",
                ["beneficiaryAccount"] = to.account,
                ["beneficiaryAccountName"] = to.name,
                ["beneficiaryAccountStatus"] = to.status,
            };
            return Reply(200, body.ToString(Formatting.None));
        }

        static Tuple<int, string> ExternalAccounts(string bankcode, string beneficiary)
        {
            Banks.Bank bank = Banks.Find(bankcode);
            if (bank == null || bank.code != bankcode || bank.@short == "bri") return Answer("0601", "Invalid bank code");
            Account to = Banks.Account(bank, beneficiary);
            if (to == null) return Answer("0602", "Beneficiary account not found");
            if (to.status != "Active") return Answer("0603", "Beneficiary account not active");
            JObject body = JObject.Parse(Answer("0600", "Inquiry Success").Item2);
            body["Name"] = to.name;
            body["Data"] = new JObject { ["beneficiaryAccount"] = to.account, ["beneficiaryAccountName"] = to.name, ["beneficiaryAccountStatus"] = to.status };
            return Reply(200, body.ToString(Formatting.None));
        }

        static Tuple<int, string> InternalTransfer(JObject req)
        {
            string referral = (string)req["NoReferral"];
            decimal amount;
            Account from, to;
            if (string.IsNullOrEmpty(referral) || !ParseAmount(req, out amount)) return Answer("0209", "Invalid request");
            if (referrals.Contains(referral)) return Answer("0203", "Duplicate NoReferral");
            if (!Accounts.TryGetValue((string)req["sourceAccount"] ?? "", out from) || !from.registered || from.status != "Active") return Answer("0204", "Source account not found");
            if (!Accounts.TryGetValue((string)req["beneficiaryAccount"] ?? "", out to) || to.status != "Active") return Answer("0205", "Beneficiary account not found");
            if (amount > from.balance) return Answer("0202", "Insufficient balance");

            from.balance -= amount;
            to.balance += amount;
            referrals.Add(referral);
            JObject body = JObject.Parse(Answer("0200", "Transfer Success").Item2);
            body["status"] = true;
            body["JournalSeq"] = (++journal).ToString("0000000");
            body["data"] = new JObject
            {
                ["noreferral"] = referral,
                ["noRekAsal"] = from.account,
                ["noRekTujuan"] = to.account,
                ["amount"] = amount.ToString("0.00", CultureInfo.InvariantCulture),
                ["remark"] = (string)req["remark"],
                ["namaTrx"] = to.name,
            };
            return Reply(200, body.ToString(Formatting.None));
        }

        static Tuple<int, string> ExternalTransfer(JObject req)
        {
            string referral = (string)req["NoReferral"], bankcode = (string)req["bankCode"];
            decimal amount;
            Account from;
            if (string.IsNullOrEmpty(referral) || !ParseAmount(req, out amount)) return Answer("0709", "Invalid request");
            if (referrals.Contains(referral)) return Answer("0708", "Duplicate NoReferral");
            Banks.Bank bank = Banks.Find(bankcode);
            if (bank == null || bank.code != bankcode || bank.@short == "bri") return Answer("0701", "Invalid bank code");
            Account to = Banks.Account(bank, (string)req["beneficiaryAccount"]);
            if (to == null || to.status != "Active") return Answer("0702", "Beneficiary account not found");
            if (!string.Equals(((string)req["beneficiaryAccountName"] ?? "").Trim(), to.name, StringComparison.OrdinalIgnoreCase)) return Answer("0703", "Beneficiary name does not match");
            if (!Accounts.TryGetValue((string)req["sourceAccount"] ?? "", out from) || !from.registered || from.status != "Active") return Answer("0704", "Source account not found");
            if (amount > from.balance) return Answer("0705", "Insufficient balance");

            from.balance -= amount;
            to.balance += amount;
            referrals.Add(referral);
            JObject body = JObject.Parse(Answer("0700", "Transfer Success").Item2);
            body["JournalSeq"] = (++journal).ToString("0000000");
            return Reply(200, body.ToString(Formatting.None));
        }

        static bool ParseAmount(JObject req, out decimal amount)
        {
            return decimal.TryParse((string)req["Amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) && amount > 0;
        }

        /// <summary>A reply with only the response code and its description.</summary>
        static Tuple<int, string> Answer(string code, string description)
        {
            return Reply(200, new JObject { ["responseCode"] = code, ["responseDescription"] = description, ["errorDescription"] = code.EndsWith("00") ? "" : description }.ToString(Formatting.None));
        }
    }

    /// <summary>BRIAPI's calls to /oauth/... (see the top of this file).</summary>
    public class BriOAuth : Api
    {
        public override string Prefix { get { return "oauth"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            return Bri.Answer(method, "/oauth/" + path, request, body);
        }
    }

    /// <summary>BRIAPI's calls to /v2/... (see the top of this file).</summary>
    public class BriV2 : Api
    {
        public override string Prefix { get { return "v2"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            return Bri.Answer(method, "/v2/" + path, request, body);
        }
    }

    /// <summary>BRIAPI's calls to /v3/... (see the top of this file).</summary>
    public class BriV3 : Api
    {
        public override string Prefix { get { return "v3"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            return Bri.Answer(method, "/v3/" + path, request, body);
        }
    }
}
