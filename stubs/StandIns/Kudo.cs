// Stands in for KUDO, the bill-payment (PPOB) aggregator behind Talberex.Int.Script.PPOB.Kudo:
// product catalogue, bill inquiry, airtime and bill payments, and transaction status. Answers the
// envelope {code, message, data} the client reads (9000 success, 9301 "processing", others failed).
// State: data/kudo/catalogue.json (product types > categories > groups > products),
// data/kudo/customers.json (customers with their outstanding bills, PLN meters),
// data/kudo/account.json (the partner's credentials, deposit and the rules that decide how an
// order ends: success, processing, failed, or cancelled: paid, then failed by a status with no
// data; or that the biller refuses it at once); orders and the deposit are kept in memory.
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
    /// <summary>
    /// Serves catalogue, inquiry, payment and status calls from files loaded in the constructor,
    /// and touches the mutable state (deposit, orders, customers' bills, sequence) only inside the
    /// gate lock in Handle. Inquiry and Pay both find a product through Groups, a customer through
    /// FindCustomer and the price through Due; for a bill type with nominal 2500, price 5000, b2b
    /// 4000 and two bills of 100000, Due gives amount 200000, admin 5000 and partner price 203000.
    /// Pay takes the first matching rule from Outcome (success if none), debits the deposit,
    /// refunds failed or cancelled orders and otherwise clears billed customers' bills.
    /// </summary>
    public class Kudo : Api
    {
        public override string Prefix { get { return "kudo"; } }

        class Bill { public string month_year; public string bill_amount; }

        class Customer
        {
            public int group_id;
            public string product_code;
            public string customer_id;
            public string name;
            public Dictionary<string, string> info = new Dictionary<string, string>();
            public List<Bill> bills = new List<Bill>();
            public int penalty;
        }

        class Rule { public string customer_id_ends_with; public string product_code; public string outcome; }

        class Account
        {
            public string client_id;
            public string api_key;
            public long deposit;
            public string currency_code;
            public List<Rule> outcomes = new List<Rule>();
        }

        class Order
        {
            public string transaction_id;
            public string partner_transaction_id;
            public string kind;
            public string group_type;
            public string phone_number;
            public string customer_id;
            public string customer_name;
            public string product_code;
            public string product_name;
            public int amount;
            public int admin_fee;
            public int price;
            public List<Bill> bills;
            public string outcome;
            public DateTime date;
        }

        // Group types whose products are paid against a customer's outstanding bills, and the
        // prepaid electricity type whose products need a known meter.
        static readonly string[] BillTypes = { "PLN Postpaid", "BPJS", "PDAM" };
        const string TokenType = "PLN Prepaid";

        readonly object gate = new object();
        readonly JArray catalogue;
        readonly List<Customer> customers;
        readonly Account account;
        readonly List<Order> orders = new List<Order>();
        int sequence;

        public Kudo()
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "kudo");
            catalogue = JArray.Parse(File.ReadAllText(Path.Combine(dir, "catalogue.json")));
            customers = JsonConvert.DeserializeObject<List<Customer>>(File.ReadAllText(Path.Combine(dir, "customers.json")));
            account = JsonConvert.DeserializeObject<Account>(File.ReadAllText(Path.Combine(dir, "account.json")));
        }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            if (!Authorized(request.Headers["Authorization"]))
                return Reply(401, Envelope(9401, "Unauthorized", null));
            lock (gate)
            {
                if (method == "GET" && path == "v1/product/catalog")
                    return Reply(200, Envelope(9000, "Success", catalogue));
                if (method == "GET" && path.StartsWith("v1/product/catalog/group"))
                    return Reply(200, Group(Last(path, "v1/product/catalog/group")));
                if (method == "POST" && path == "v1/inquiry")
                    return Reply(200, Inquiry(JObject.Parse(body)));
                if (method == "POST" && path == "v1/payment/airtime")
                    return Reply(200, Pay(JObject.Parse(body), true));
                if (method == "POST" && path == "v1/payment/billpay")
                    return Reply(200, Pay(JObject.Parse(body), false));
                if (method == "GET" && path.StartsWith("v1/transaction/status"))
                    return Reply(200, Status(Last(path, "v1/transaction/status")));
            }
            return Reply(404, Envelope(9404, "Not found", null));
        }

        /// <summary>The id after the route (empty when the caller sent none).</summary>
        static string Last(string path, string route)
        {
            return Uri.UnescapeDataString(path.Substring(route.Length).TrimStart('/'));
        }

        bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ")) return false;
            try
            {
                return Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))) == account.client_id + ":" + account.api_key;
            }
            catch (FormatException) { return false; }
        }

        static string Envelope(int code, string message, object data)
        {
            return JsonConvert.SerializeObject(new { code, message, data });
        }

        IEnumerable<JObject> Groups()
        {
            return catalogue.SelectMany(t => t["product_categories"]).SelectMany(c => c["product_groups"]).Cast<JObject>();
        }

        string Group(string id)
        {
            var g = Groups().FirstOrDefault(x => (string)x["product_group_id"] == id);
            return g == null ? Envelope(9101, "Product group not found", null) : Envelope(9000, "Success", g);
        }

        /// <summary>The product of that code and its group, or null.</summary>
        Tuple<JObject, JObject> Product(string code)
        {
            foreach (var g in Groups())
                foreach (JObject p in g["product_list"])
                    if ((string)p["product_code"] == code) return Tuple.Create(g, p);
            return null;
        }

        Customer FindCustomer(JObject group, string code, string cid)
        {
            return customers.FirstOrDefault(c => c.group_id == (int)group["product_group_id"] && c.customer_id == cid
                && (c.product_code == null || c.product_code == code));
        }

        /// <summary>
        /// Amount due on a product for a customer: the outstanding bills plus penalty for bill
        /// types (admin fee per billed month), the product's nominal otherwise.
        /// </summary>
        void Due(JObject group, JObject product, Customer c, out int amount, out int admin, out int partner)
        {
            int nominal = (int)product["product_nominal"], price = (int)product["product_price"], b2b = (int)product["product_b2b_price"];
            if (BillTypes.Contains((string)group["product_group_type"]))
            {
                int months = c.bills.Count;
                amount = c.bills.Sum(b => int.Parse(b.bill_amount)) + c.penalty;
                admin = (price - nominal) * months;
                partner = amount + (b2b - nominal) * months;
            }
            else
            {
                amount = nominal;
                admin = price - nominal;
                partner = b2b;
            }
        }

        List<object> CustomerData(Customer c)
        {
            var data = new List<object> { new { title = "Nama", value = c.name } };
            data.AddRange(c.info.Select(i => (object)new { title = i.Key, value = i.Value }));
            if (c.bills.Count > 0)
                data.Add(new { title = "Periode", value = string.Join(", ", c.bills.Select(b => b.month_year)) });
            return data;
        }

        string Inquiry(JObject req)
        {
            string code = (string)req["product_code"], cid = (string)req["customer_id"];
            var found = Product(code);
            if (found == null) return Envelope(9101, "Product not found", null);
            var c = FindCustomer(found.Item1, code, cid);
            if (c == null)
                return Envelope(9000, "Success", new { customer_number = cid, product_code = code, status = "14", message = "Nomor pelanggan tidak ditemukan" });
            if (BillTypes.Contains((string)found.Item1["product_group_type"]) && c.bills.Count == 0)
                return Envelope(9103, "No outstanding bill", null);
            int amount, admin, partner;
            Due(found.Item1, found.Item2, c, out amount, out admin, out partner);
            return Envelope(9000, "Success", new
            {
                customer_number = cid,
                additional_customer_data = CustomerData(c),
                transaction_amount = amount,
                admin_fee = admin,
                total_price = amount + admin,
                partner_price = partner,
                product_code = code,
                transaction_reference_number = "INQ" + DateTime.Now.ToString("yyyyMMddHHmmss") + (++sequence).ToString("000000"),
                status = "00",
                message = "Inquiry success"
            });
        }

        string Outcome(string number, string code)
        {
            var rule = account.outcomes.FirstOrDefault(r =>
                (r.product_code == null || r.product_code == code) &&
                (r.customer_id_ends_with == null || (number != null && number.EndsWith(r.customer_id_ends_with))));
            return rule == null ? "success" : rule.outcome;
        }

        string Pay(JObject req, bool airtime)
        {
            string code = (string)req["product_code"], partnerId = (string)req["partner_transaction_id"];
            string number = airtime ? (string)req["phone_number"] : (string)req["customer_id"];
            if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(partnerId))
                return Envelope(9001, "Invalid request", null);
            var found = Product(code);
            if (found == null) return Envelope(9101, "Product not found", null);
            JObject group = found.Item1, product = found.Item2;
            string type = (string)group["product_group_type"];
            if ((string)product["product_status"] != "Active") return Envelope(9104, "Product is not active", null);
            bool billed = BillTypes.Contains(type) || type == TokenType;
            if (airtime == billed) return Envelope(9001, "Product cannot be paid this way", null);
            if (orders.Any(o => o.partner_transaction_id == partnerId)) return Envelope(9002, "Duplicate partner transaction id", null);

            var order = new Order { partner_transaction_id = partnerId, kind = airtime ? "airtime" : "billpay", group_type = type, product_code = code, product_name = (string)product["product_name"] };
            if (airtime)
            {
                var prefixes = group["product_prefix"] as JArray;
                string local = number.StartsWith("62") ? "0" + number.Substring(2) : number.StartsWith("0") ? number : "0" + number;
                if (prefixes != null && prefixes.Count > 0 && !prefixes.Any(p => local.StartsWith((string)p)))
                    return Envelope(9105, "Phone number does not match the operator", null);
                order.phone_number = number;
                order.amount = (int)product["product_nominal"];
                order.price = (int)product["product_b2b_price"];
            }
            else
            {
                var c = FindCustomer(group, code, number);
                if (c == null) return Envelope(9102, "Customer not found", null);
                if (BillTypes.Contains(type) && c.bills.Count == 0) return Envelope(9103, "No outstanding bill", null);
                int amount, admin, partner;
                Due(group, product, c, out amount, out admin, out partner);
                order.customer_id = number;
                order.customer_name = c.name;
                order.amount = amount;
                order.admin_fee = admin;
                order.price = partner;
                order.bills = c.bills.ToList();
            }
            if (Outcome(number, code) == "refused") return Envelope(9106, "Payment refused by the biller", null);
            if (account.deposit < order.price) return Envelope(9201, "Insufficient deposit", null);

            order.transaction_id = "KD" + DateTime.Now.ToString("yyyyMMdd") + (++sequence).ToString("000000");
            order.date = DateTime.Now;
            order.outcome = Outcome(number, code);
            orders.Add(order);
            account.deposit -= order.price;
            if (order.outcome == "failed" || order.outcome == "cancelled")
                account.deposit += order.price; // the provider could not fulfil it: the charge is returned
            else if (order.bills != null && BillTypes.Contains(type))
                FindCustomer(group, code, number).bills.Clear();

            bool done = order.outcome == "success" || order.outcome == "cancelled";
            return Envelope(done ? 9000 : 9301, done ? "Payment success" : "processing", new
            {
                country_calling_code = ((int?)req["country_calling_code"] ?? 62).ToString(),
                phone_number = order.phone_number,
                customer_id = order.customer_id,
                product_code = code,
                transaction_id = order.transaction_id,
                transaction_date = order.date.ToString("yyyy-MM-dd HH:mm:ss"),
                transaction_status = done ? "success" : "processing",
                transaction_status_code = done ? 9000 : 9301,
                transaction_message = done ? "Payment success" : "Payment is being processed",
                price = order.price,
                deposit = new { balance = account.deposit, currency_code = account.currency_code }
            });
        }

        string Status(string id)
        {
            var o = orders.FirstOrDefault(x => x.transaction_id == id || x.partner_transaction_id == id);
            if (o == null)
                return Envelope(9404, "Transaction not found", new JObject
                {
                    ["transaction_id"] = id,
                    ["transaction_status_code"] = 9404,
                    ["transaction_status"] = "failed",
                    ["transaction_message"] = "Transaction not found"
                });
            if (o.outcome == "cancelled")
                return Envelope(9502, "Transaction cancelled", null);
            int code = o.outcome == "success" ? 9000 : o.outcome == "failed" ? 9501 : 9301;
            string message = code == 9000 ? "Transaction success" : code == 9501 ? "Transaction failed" : "processing";
            string serial = code == 9000 ? "SN" + o.transaction_id.Substring(2) : null;
            var data = new JObject
            {
                ["country_calling_code"] = 62,
                ["phone_number"] = o.phone_number,
                ["product_code"] = o.product_code,
                ["customer_id"] = o.customer_id,
                ["transaction_id"] = o.transaction_id,
                ["transaction_date"] = o.date.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["transaction_status_code"] = code,
                ["transaction_status"] = code == 9000 ? "success" : code == 9501 ? "failed" : "processing",
                ["transaction_message"] = message,
                ["serial_number"] = serial,
                ["partner_transaction_id"] = o.partner_transaction_id
            };
            if (code == 9000 && o.kind == "billpay")
            {
                data["receipt_key_format"] = JObject.FromObject(ReceiptKeys(o, serial));
                data["payment_receipt"] = JObject.FromObject(Receipt(o, serial));
            }
            if (code == 9000 && o.group_type == "Voucher")
                data["redeem_data"] = new JObject
                {
                    ["code"] = serial,
                    ["expiry_date"] = o.date.AddYears(1).ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["payment_receipt"] = null,
                    ["redeem_instruction"] = "Masukkan kode voucher pada aplikasi " + o.product_name
                };
            return Envelope(code, message, data);
        }

        object ReceiptKeys(Order o, string serial)
        {
            var keys = new Dictionary<string, object>
            {
                ["header"] = "STRUK PEMBAYARAN " + o.group_type.ToUpper(),
                ["customer_id"] = o.customer_id,
                ["customer_name"] = o.customer_name,
                ["reference_number"] = serial,
                ["admin_fee"] = o.admin_fee.ToString(),
                ["total_amount"] = (o.amount + o.admin_fee).ToString()
            };
            if (o.group_type == "BPJS")
            {
                keys["bill_period"] = string.Join(", ", o.bills.Select(b => b.month_year));
                keys["bill_amount"] = o.amount.ToString();
                keys["transaction_date"] = o.date.ToString("yyyy-MM-ddTHH:mm:ss");
                keys["va_number"] = o.customer_id;
            }
            else if (o.group_type == "PDAM")
                keys["bills"] = o.bills;
            else if (o.group_type == TokenType)
                keys["electricity_token"] = string.Join("-", Enumerable.Range(0, 5).Select(i => serial.Substring(2).PadLeft(20, '0').Substring(i * 4, 4)));
            return keys;
        }

        object Receipt(Order o, string serial)
        {
            return new
            {
                receipt_header = new[] { new { title = "Produk", value = o.product_name } },
                receipt_data = new[]
                {
                    new { title = "No. Pelanggan", value = o.customer_id },
                    new { title = "Nama", value = o.customer_name },
                    new { title = "Tagihan", value = o.amount.ToString() },
                    new { title = "Biaya Admin", value = o.admin_fee.ToString() },
                    new { title = "Total Bayar", value = (o.amount + o.admin_fee).ToString() }
                },
                receipt_footer = new[] { new { title = "Ref", value = serial } }
            };
        }
    }
}
