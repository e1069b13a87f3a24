using Talberex.Int.Model;
using Talberex.Sec;
using System;
using System.Linq;

namespace Talberex.Int.Script.FraudManagement
{
    /// <summary>
    /// Fraud hooks of sign-up and login (a virtual device was seen): each records a suspected case in
    /// tblT_Fraud and, when the user is already stored, locks the account and tells the user by e-mail
    /// as Security.fraudDetected does (isBanned 1, password replaced by the fraud password).
    /// </summary>
    public class Fraud
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        FraudManagementEntities dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD);

        public void fraudDetectedRegister(string userid)
        {
            fraudDetected(userid, "Register Fraud Detected");
        }

        public void fraudDetectedLogin(string userid)
        {
            fraudDetected(userid, "Login Fraud Detected");
        }

        public void fraudDetectedVerifyLogin(string userid)
        {
            fraudDetected(userid, "Verify Login Fraud Detected");
        }

        private void fraudDetected(string userid, string subject)
        {
            tblM_User user = db.tblM_User.Where(p => p.UserID == userid).FirstOrDefault();

            tblT_Fraud fraud = new tblT_Fraud();
            fraud.ID = Guid.NewGuid().ToString();
            fraud.UserID = userid;
            fraud.Password = user == null ? null : user.Password;
            fraud.CurrentPassword = Secure.EncryptDB(KeyModel.FRAUD_PASSWORD);
            fraud.Subject = subject;
            fraud.Status = "Suspected";
            fraud.DateSuspected = DateTime.Now;
            fraud.isRecovered = 0;
            dbf.tblT_Fraud.Add(fraud);
            dbf.SaveChanges();

            if (user != null)
            {
                user.isBanned = 1;
                user.Password = fraud.CurrentPassword;
                db.SaveChanges();
                Notifications.Email.sendEmailFraudLoggedIn(userid);
            }
        }
    }
}
