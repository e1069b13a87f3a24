// Stands in for Iris, the disbursement service behind Talberex.Int.Script.Disburse.Iris (URL_IRIS):
// GET /api/v1/payouts/{reference_no} answers the details of a payout it knows (data/iris.json), to a
// caller with "Authorization: Basic base64(<creator or approver key>:)"; an unknown reference gets 404.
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
    /// Loads data/iris.json once into static tables shared by every instance; Handle runs
    /// Authorized first, so a bad credential gets 401 even on unknown paths, then looks up the
    /// unescaped reference.
    /// </summary>
    public class Iris : Api
    {
        static readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "iris.json")));
        static readonly HashSet<string> keys = new HashSet<string>(((JObject)data["keys"]).Properties().Select(p => (string)p.Value));
        static readonly Dictionary<string, JObject> payouts = data["payouts"].Cast<JObject>().ToDictionary(p => (string)p["reference_no"]);

        public override string Prefix { get { return "iris"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            if (!Authorized(request)) return Reply(401, "{\"error_message\":\"Unauthorized request\"}");
            const string prefix = "api/v1/payouts/";
            if (method == "GET" && path.StartsWith(prefix))
            {
                JObject payout;
                if (payouts.TryGetValue(Uri.UnescapeDataString(path.Substring(prefix.Length)), out payout))
                    return Reply(200, payout.ToString(Formatting.None));
                return Reply(404, "{\"error_message\":\"Payout not found\"}");
            }
            return Reply(404, "{\"error_message\":\"Not found\"}");
        }

        static bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic ")) return false;
            try
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                return pair.Length == 2 && keys.Contains(pair[0]) && pair[1] == "";
            }
            catch (FormatException) { return false; }
        }
    }
}
