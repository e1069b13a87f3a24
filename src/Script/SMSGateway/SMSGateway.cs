using Newtonsoft.Json;
using Talberex.Int.Model;
using System;
using System.Net;
using System.Text;

namespace Talberex.Int.Script.SMSGateway
{
    /// <summary>
    /// Client of the SMS gateway: POST {URL_SMS_GATEWAY}/send with {to, message}, to = the full
    /// number with its calling code and no leading '+'. A failed send is reported as false and not
    /// thrown, so the caller's own work goes on.
    /// </summary>
    public static class SMSGateway
    {
        /// <summary>
        /// Sends a one-time code.
        /// </summary>
        public static bool senOTPMY(string phone, string otp)
        {
            return sendSMS(phone, "Talberex: your verification code is " + otp + ". Do not share this code with anyone.");
        }

        public static bool sendSMS(string to, string message)
        {
            try
            {
                WebClient web = new WebClient();
                web.Headers["Content-type"] = "application/json";
                web.Encoding = Encoding.UTF8;
                web.UploadString(KeyModel.URL_SMS_GATEWAY + "/send", JsonConvert.SerializeObject(new { to = to, message = message }));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
