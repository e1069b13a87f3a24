// Not an API: the bank accounts that payouts from MM, Xendit and BRI (to other banks) reach, shared by
// those stand-ins. Banks and their accounts are read from data/banks.json; a bank is named by its short
// code ("bca"), its clearing code ("014") or its Xendit code ("BCA"). BRI's own accounts are the BRI
// stand-in's (Bri.Accounts). Callers lock on Bri.Sync while they read or change balances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Talberex.Stubs
{
    public static class Banks
    {
        public class Bank
        {
            public string @short, code, xendit, name;
        }

        static readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "banks.json")));
        static readonly List<Bank> banks = data["banks"].ToObject<List<Bank>>();
        static readonly Dictionary<string, Dictionary<string, Bri.Account>> accounts = data["accounts"]
            .GroupBy(a => (string)a["bank"])
            .ToDictionary(g => g.Key, g => g.ToDictionary(a => (string)a["account"], a => a.ToObject<Bri.Account>()));

        /// <summary>The bank with that short, clearing or Xendit code (any case), or null.</summary>
        public static Bank Find(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            return banks.FirstOrDefault(b => string.Equals(b.@short, code, StringComparison.OrdinalIgnoreCase)
                || b.code == code || string.Equals(b.xendit, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The account with that number at that bank, or null.</summary>
        public static Bri.Account Account(Bank bank, string number)
        {
            if (bank == null || number == null) return null;
            Dictionary<string, Bri.Account> at = bank.@short == "bri" ? Bri.Accounts : accounts.ContainsKey(bank.@short) ? accounts[bank.@short] : null;
            Bri.Account account;
            return at != null && at.TryGetValue(number.Trim(), out account) ? account : null;
        }

        /// <summary>An account that can receive money: known and active.</summary>
        public static bool Open(Bri.Account account)
        {
            return account != null && account.status == "Active";
        }
    }
}
