// Stands in for MM ("Mitra"), the remittance partner behind Talberex.Int.Script.Disburse.MM (MM_URL_Dev):
// every call carries Basic username:password of a partner in data/mm.json and is answered with the
// envelope {status, data, message}.
// POST /api/v1/bank/check {BankCode, AccountNo}: the holder's name of an active account at that bank
// (the accounts of Banks, data/banks.json, and BRI's own).
// POST /api/v1/payout and /api/v2/payout (create and approve) {PartnerReferenceID, Currency, Amount,
// AmountIDR, BeneficiaryBank, BeneficiaryAccount, Beneficiary, Sender, ...}: creates the payout, approves
// it at once and pays it: Amount (in the partner's currency) comes off the partner's balance and AmountIDR
// goes to the beneficiary's account. A payout with a used reference, another currency, an unknown or
// closed account or more than the balance is refused ("failed") and nothing moves. Payouts and balances
// are kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talberex.Stubs
{
    /// <summary>
    /// Keeps partners and payouts in static fields, so every instance shares them; Handle
    /// authenticates, requires POST and parses the body before routing under the Bri.Sync lock.
    /// CreateApprove checks the reference, amounts, currency, reused reference, sender, bank and
    /// account in that order, then rounds Amount to two places (10.005 becomes 10.00 under the
    /// default to-even rounding) before comparing it with the balance. Only after every check
    /// passes does it debit the partner, credit the account with AmountIDR and store the payout
    /// under a ReferenceID numbered from the payout count plus one.
    /// </summary>
    public class Mm : Api
    {
        class Partner
        {
            public string username, password, currency;
            public decimal balance;
        }

        class Payout
        {
            public string ReferenceID, PartnerReferenceID, Partner, Currency, BeneficiaryBank, BeneficiaryAccount, BeneficiaryName, Status;
            public decimal Amount, AmountIDR;
            public DateTime DateCreated, DateApproved, DateModified;
        }

        static readonly List<Partner> partners = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "mm.json")))["partners"].ToObject<List<Partner>>();
        static readonly Dictionary<string, Payout> payouts = new Dictionary<string, Payout>();

        public override string Prefix { get { return "mm"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            Partner partner = Authenticate(request);
            if (partner == null) return Reply(401, Envelope("error", null, "Unauthorized"));
            if (method != "POST") return Reply(405, Envelope("error", null, "Method not allowed"));
            JObject req;
            try { req = JObject.Parse(body); }
            catch (JsonException) { return Reply(400, Envelope("error", null, "Invalid JSON")); }

            lock (Bri.Sync)
            {
                if (path == "api/v1/bank/check") return Reply(200, Check(req));
                if (path == "api/v1/payout" || path == "api/v2/payout") return Reply(200, CreateApprove(partner, req));
            }
            return Reply(404, Envelope("error", null, "Not found"));
        }

        static Partner Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic ")) return null;
            string[] pair;
            try { pair = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2); }
            catch (FormatException) { return null; }
            return pair.Length == 2 ? partners.FirstOrDefault(p => p.username == pair[0] && p.password == pair[1]) : null;
        }

        static string Check(JObject req)
        {
            string code = (string)req["BankCode"], number = (string)req["AccountNo"];
            Banks.Bank bank = Banks.Find(code);
            if (bank == null) return Envelope("failed", null, "Bank not supported");
            Bri.Account account = Banks.Account(bank, number);
            if (!Banks.Open(account)) return Envelope("failed", null, "Account not found");
            return Envelope("success", new JObject { ["BankCode"] = code, ["AccountNo"] = account.account, ["AccountName"] = account.name }, "Account found");
        }

        static string CreateApprove(Partner partner, JObject req)
        {
            string reference = (string)req["PartnerReferenceID"];
            decimal amount, amountIdr;
            if (string.IsNullOrEmpty(reference)) return Envelope("failed", null, "PartnerReferenceID is required");
            if (!decimal.TryParse((string)req["Amount"], NumberStyles.Float, CultureInfo.InvariantCulture, out amount) || amount <= 0
                || !decimal.TryParse((string)req["AmountIDR"], NumberStyles.Float, CultureInfo.InvariantCulture, out amountIdr) || amountIdr <= 0)
                return Envelope("failed", null, "Amount and AmountIDR must be positive numbers");
            if ((string)req["Currency"] != partner.currency) return Envelope("failed", null, "Currency must be " + partner.currency);
            if (payouts.Values.Any(p => p.Partner == partner.username && p.PartnerReferenceID == reference))
                return Envelope("failed", null, "PartnerReferenceID " + reference + " was used before");
            if (req["Sender"] == null || req["Sender"].Type != JTokenType.Object || string.IsNullOrEmpty((string)req["Sender"]["Identity"]))
                return Envelope("failed", null, "Sender identity is required");

            Banks.Bank bank = Banks.Find((string)req["BeneficiaryBank"]);
            Bri.Account account = Banks.Account(bank, (string)req["BeneficiaryAccount"]);
            if (bank == null) return Envelope("failed", null, "Bank not supported");
            if (!Banks.Open(account)) return Envelope("failed", null, "Beneficiary account not found");
            amount = Math.Round(amount, 2);
            if (amount > partner.balance) return Envelope("failed", null, "Insufficient balance");

            DateTime now = DateTime.Now;
            var payout = new Payout
            {
                ReferenceID = "MMP" + now.ToString("yyyyMMdd") + (payouts.Count + 1).ToString("000000"),
                PartnerReferenceID = reference, Partner = partner.username, Currency = partner.currency,
                Amount = amount, AmountIDR = amountIdr, BeneficiaryBank = bank.@short, BeneficiaryAccount = account.account,
                BeneficiaryName = account.name, DateCreated = now, DateApproved = now, DateModified = now, Status = "completed",
            };
            partner.balance -= amount;
            account.balance += amountIdr;
            payouts[payout.ReferenceID] = payout;
            return Envelope("success", new JObject
            {
                ["ReferenceID"] = payout.ReferenceID,
                ["PartnerReferenceID"] = payout.PartnerReferenceID,
                ["Currency"] = payout.Currency,
                ["Amount"] = payout.Amount.ToString("0.00", CultureInfo.InvariantCulture),
                ["AmountIDR"] = payout.AmountIDR.ToString("0.00", CultureInfo.InvariantCulture),
                ["BeneficiaryName"] = payout.BeneficiaryName,
                ["Status"] = payout.Status,
                ["DateCreated"] = payout.DateCreated,
                ["DateApproved"] = payout.DateApproved,
                ["DateModified"] = payout.DateModified,
            }, "Payout approved");
        }

        static string Envelope(string status, JObject data, string message)
        {
            return new JObject { ["status"] = status, ["data"] = data, ["message"] = message }.ToString(Formatting.None);
        }
    }
}
