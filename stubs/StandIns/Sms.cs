// Stands in for the SMS gateway behind Talberex.Int.Script.SMSGateway.SMSGateway (URL_SMS_GATEWAY):
// POST sms/send {to, message} queues a message for a number; GET sms/messages/{number} reads back
// what was sent to that number, oldest first (so a code sent by SMS can be read).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talberex.Stubs
{
    public class Sms : Api
    {
        readonly List<JObject> outbox = new List<JObject>();

        public override string Prefix { get { return "sms"; } }

        public override Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body)
        {
            if (method == "POST" && path == "send")
            {
                JObject req = JObject.Parse(body);
                string to = (string)req["to"], message = (string)req["message"];
                if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(message) || !to.All(char.IsDigit))
                    return Reply(400, "{\"status\":\"rejected\",\"message\":\"to (digits only) and message are required\"}");
                JObject sent = new JObject { ["id"] = Guid.NewGuid().ToString(), ["to"] = to, ["message"] = message, ["date"] = DateTime.Now };
                lock (outbox) outbox.Add(sent);
                return Reply(200, new JObject { ["status"] = "sent", ["id"] = sent["id"] }.ToString(Formatting.None));
            }
            if (method == "GET" && path.StartsWith("messages/"))
            {
                string number = path.Substring("messages/".Length);
                lock (outbox) return Reply(200, new JArray(outbox.Where(m => (string)m["to"] == number)).ToString(Formatting.None));
            }
            return Reply(404, "{\"message\":\"unknown path\"}");
        }
    }
}
