using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Notifications
{
    /// <summary>
    /// Client of the push notification service (the legacy HTTP form of Firebase Cloud Messaging):
    /// POST {URL_PUSH_NOTIFICATION}/send with the header "Authorization: key={PUSH_NOTIFICATION_KEY}"
    /// and {registration_ids, notification {title, body}}, at most 1000 devices a request. A device
    /// is addressed by its tblM_User_Device.DeviceID. A failed send is reported as false and not
    /// thrown, so the caller's own work goes on.
    /// </summary>
    public class PushNotification
    {
        const int MaxDevicesPerRequest = 1000;

        /// <summary>
        /// Sends the notification to every registered device (active, not removed) of every active
        /// user. True when the service accepted every request.
        /// </summary>
        public bool NotifyAllUser(string title, string body)
        {
            try
            {
                List<string> devices;
                using (TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING))
                {
                    devices = (from d in db.tblM_User_Device
                               join u in db.tblM_User on d.UserID equals u.UserID
                               where d.isActive == 1 && d.DateRemoved == null && d.DeviceID != null && d.DeviceID != "" && u.isActive == 1
                               select d.DeviceID).Distinct().ToList();
                }
                bool sent = true;
                for (int i = 0; i < devices.Count; i += MaxDevicesPerRequest)
                {
                    sent &= send(devices.Skip(i).Take(MaxDevicesPerRequest).ToList(), title, body);
                }
                return sent;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool send(List<string> devices, string title, string body)
        {
            try
            {
                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Headers["Authorization"] = "key=" + KeyModel.PUSH_NOTIFICATION_KEY;
                web.Encoding = Encoding.UTF8;
                string reply = web.UploadString(KeyModel.URL_PUSH_NOTIFICATION + "/send",
                    JsonConvert.SerializeObject(new { registration_ids = devices, notification = new { title = title, body = body } }));
                return (int?)JObject.Parse(reply)["failure"] == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
