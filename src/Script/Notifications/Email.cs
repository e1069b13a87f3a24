using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Notifications
{
    /// <summary>
    /// E-mail to a wallet user, sent with System.Net.Mail.SmtpClient as configured in the
    /// system.net/mailSettings section of the program's config (server, sender, or a pickup
    /// directory where each message lands as an .eml file). Each method answers whether the
    /// message was handed over; a user without an e-mail address gets none.
    /// </summary>
    public static class Email
    {
        /// <summary>
        /// Tells the user that the account was locked after a burst of transactions.
        /// </summary>
        public static bool sendEmailFraud(string userid)
        {
            return send(userid, "Akun Talberex Anda dibekukan",
                "Kami mendeteksi lebih dari 3 transaksi dalam 2 menit dari akun Anda. " +
                "Demi keamanan, akun Anda dibekukan sementara dan transaksi yang sedang berjalan ditahan. " +
                "Silahkan menghubungi Admin Talberex untuk memulihkan akun Anda.");
        }

        /// <summary>
        /// Tells the user that the account was locked after a login from an emulator.
        /// </summary>
        public static bool sendEmailFraudLoggedIn(string userid)
        {
            return send(userid, "Akun Talberex Anda dibekukan",
                "Kami mendeteksi login ke akun Anda dari perangkat virtual (emulator). " +
                "Demi keamanan, akun Anda dibekukan sementara. " +
                "Silahkan menghubungi Admin Talberex untuk memulihkan akun Anda.");
        }

        private static bool send(string userid, string subject, string text)
        {
            try
            {
                tblM_User user;
                using (TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING))
                {
                    user = db.tblM_User.Where(p => p.UserID == userid).FirstOrDefault();
                }
                if (user == null || string.IsNullOrEmpty(user.Email))
                {
                    return false;
                }

                using (SmtpClient smtp = new SmtpClient())
                using (MailMessage message = new MailMessage())
                {
                    message.To.Add(new MailAddress(user.Email, user.Name));
                    message.Subject = subject;
                    message.Body = "Halo " + user.Name + ",\r\n\r\n" + text + "\r\n\r\nUserID: " + user.UserID + "\r\nWaktu: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n\r\nTalberex";
                    // Mono's SmtpClient takes only the network settings and the sender from the
                    // config, so a pickup directory configured there is applied here.
                    SmtpSection config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        smtp.PickupDirectoryLocation = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
                        Directory.CreateDirectory(smtp.PickupDirectoryLocation);
                    }
                    smtp.Send(message);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
