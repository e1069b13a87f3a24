// Stands in for the push notification service behind Talberex.Int.Script.Notifications.PushNotification
// (URL_PUSH_NOTIFICATION; the legacy HTTP form of Firebase Cloud Messaging): POST push/send with
// "Authorization: key=<server key>" (data/push.json) and {registration_ids, notification {title, body}}
// delivers the notification to each device token and answers {multicast_id, success, failure, results};
// GET push/devices/{token} reads back what a device has received, oldest first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talberex.Stubs
{
    public class Push : Api
    {
        const int MaxDevicesPerRequest = 1000;
        static readonly HashSet<string> keys = new HashSet<string>(JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "push.json")))["keys"].Select(k => (string)k));
        readonly Dictionary<string, List<JObject>> inbox = new Dictionary<string, List<JObject>>();
        long multicast;

        public override string Prefix { get { return "push"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            if (method == "POST" && path == "send")
            {
                string auth = request.Headers["Authorization"] ?? "";
                if (!auth.StartsWith("key=") || !keys.Contains(auth.Substring(4)))
                    return Reply(401, "{\"error\":\"Unauthorized\"}");
                JObject req;
                try { req = JObject.Parse(body); }
                catch (JsonException) { return Reply(400, "{\"error\":\"JSON_PARSING_ERROR\"}"); }
                JArray ids = req["registration_ids"] as JArray;
                JObject notification = req["notification"] as JObject;
                if (ids == null || ids.Count == 0 || ids.Count > MaxDevicesPerRequest || notification == null)
                    return Reply(400, "{\"error\":\"registration_ids (1 to 1000) and notification are required\"}");
                var results = new JArray();
                int success = 0;
                lock (inbox)
                {
                    foreach (JToken id in ids)
                    {
                        string token = (string)id;
                        if (string.IsNullOrWhiteSpace(token))
                        {
                            results.Add(new JObject { ["error"] = "InvalidRegistration" });
                            continue;
                        }
                        string messageId = "0:" + DateTime.Now.Ticks + "%" + Guid.NewGuid().ToString("N").Substring(0, 16);
                        List<JObject> list;
                        if (!inbox.TryGetValue(token, out list)) inbox[token] = list = new List<JObject>();
                        // Each message is kept in memory under its token so GET devices can read
                        // it back; the real service delivers to devices and offers no such read.
                        list.Add(new JObject { ["message_id"] = messageId, ["title"] = notification["title"], ["body"] = notification["body"], ["date"] = DateTime.Now });
                        results.Add(new JObject { ["message_id"] = messageId });
                        success++;
                    }
                    multicast++;
                }
                // Requests must name targets in registration_ids and carry a notification; the
                // legacy FCM endpoint also accepts a single target in "to" and data-only messages,
                // which this stub refuses with 400.
                return Reply(200, new JObject { ["multicast_id"] = multicast, ["success"] = success, ["failure"] = ids.Count - success, ["canonical_ids"] = 0, ["results"] = results }.ToString(Formatting.None));
            }
            if (method == "GET" && path.StartsWith("devices/"))
            {
                string token = Uri.UnescapeDataString(path.Substring("devices/".Length));
                lock (inbox)
                {
                    List<JObject> list;
                    return Reply(200, new JArray(inbox.TryGetValue(token, out list) ? list : new List<JObject>()).ToString(Formatting.None));
                }
            }
            return Reply(404, "{\"error\":\"unknown path\"}");
        }
    }
}
