/*
 * Implements ISecurity as a mixed set of operations. These are credential and device checks
 * against tblM_User, passthroughs to the Secure encoding and encryption helpers, virtual account
 * creation and renewal through VAIndonesia, disbursement calls through BRIAPI and MM, push, email
 * and SMS sends, and fraud handling. It holds two entity contexts as fields, db for the main
 * database and dbf for the fraud database, and fraudDetected writes to both in turn. Several
 * methods decrypt eCollResponse data with Secure.BNIECollDecrypt and deserialize the JSON into
 * eCollCreateResponse to read the virtual account number.
 */
namespace Talberex.Int.Script.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Talberex.Int.Script.SMSGateway;
    using Talberex.Int.Model.Service;
    using System.Web;
    using Talberex.Int.Model;
    using Talberex.Sec;
    using Talberex.Int.Script.PaymentGateway.Indonesia;
    using Newtonsoft.Json;
    using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
    using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice;
    using Talberex.Int.Script.Disburse;
    using Talberex.Int.Model.Disburse.BRI.Transfer;
    using Talberex.Int.Script.Notifications;
    using Talberex.Int.Model.Disburse.MM;
    using System.Data.SqlClient;


    public class Security : ISecurity
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// A separate context on the fraud connection string. Only fraud records go through it,
        /// while user changes go through db.
        /// </summary>
        FraudManagementEntities dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD);

        public Boolean testPushNotif()
        {
            PushNotification pn = new PushNotification();
            pn.NotifyAllUser("Test", "Test Push");
            return true;
        }

        public void getIrisDetail(String id)
        {
            Iris iris = new Iris();
            iris.getPayoutDetail(id);
        }

        public Boolean validate(String phone, String password)
        {
            try
            {
                // The incoming password is converted with Secure.APPtoDB first so it can be
                // compared with the stored value. Phone and converted password must both match
                // exactly, and any exception makes the method return false.
                password = Secure.APPtoDB(password);
                if (db.tblM_User.Where(p => p.Phone == phone && p.Password == password).FirstOrDefault() != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Boolean validateAID(String phone, String aid)
        {
            try
            {
                tblM_User user = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();
                // Only the user's most recently added device is taken. Its stored advertiser ID is
                // trimmed before the comparison, but the incoming aid is not.
                List<tblM_User_Device> deviceList = db.tblM_User_Device.Where(p => p.UserID == user.UserID).OrderByDescending(p => p.DateAdded).Take(1).ToList();
                // A user with no devices gives an empty list. Indexing that list below throws, and
                // the catch then returns false.
                if (deviceList != null)
                {
                    if (deviceList[0].AdvertiserID.Trim() == aid)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The eight one-line methods from here on pass the string straight to the matching Secure
        /// helper and return its result unchanged.
        /// </summary>
        public String base64Encode(String str)
        {
            return Secure.Base64Encode(str);
        }

        public String base64Decode(String str)
        {
            return Secure.Base64Decode(str);
        }

        public String encryptapp(String str)
        {
            return Secure.EncryptAPP(str);
        }

        public String decryptapp(String str)
        {
            return Secure.DecryptAPP(str);
        }

        public String encryptdb(String str)
        {
            return Secure.EncryptDB(str);
        }

        public String decryptdb(String str)
        {
            return Secure.DecryptDB(str);
        }

        public String dbtoapp(String str)
        {
            return Secure.DBtoAPP(str);
        }

        public String apptodb(String str)
        {
            return Secure.APPtoDB(str);
        }

        public Boolean createBNIVATest(String name, String phone)
        {
            VAIndonesia.createBNIVATest(name, phone);
            return true;
        }

        public void createBNIVAByUserID(String uid)
        {
            // If no user has this ID, user is null and the call below throws, because nothing in
            // this method catches it.
            tblM_User user = db.tblM_User.Where(p => p.UserID == uid).FirstOrDefault();
            eCollResponse response = VAIndonesia.createBNIVA(user.Name, user.Phone, user.UserID);
            // A null response writes nothing. Otherwise the decrypted payload supplies the VA
            // number, and a new active tblM_User_VA row is saved with its created and modified
            // times equal.
            if (response != null)
            {
                eCollCreateResponse resp = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(response.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
                tblM_User_VA userVA = new tblM_User_VA();
                userVA.UserID = user.UserID;
                userVA.isActive = Flag.ACTIVE;
                // The payment method is matched by its upper-cased name. If no row matches,
                // FirstOrDefault gives the default value of the ID's type.
                userVA.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").Select(p => p.PaymentMethodID).FirstOrDefault();
                userVA.VAID = Guid.NewGuid().ToString();
                userVA.VANumber = resp.virtual_account;
                userVA.VAAccountHolder = user.Name;
                userVA.DateCreated = DateTime.Now;
                userVA.DateModified = userVA.DateCreated;
                db.tblM_User_VA.Add(userVA);
                db.SaveChanges();
            }
        }

        public String createBNIVAMitra(String uid, String name, String phone)
        {
            // Stores nothing in the database and returns only the virtual account number from the
            // decrypted response.
            eCollResponse response = VAIndonesia.createBNIVA(name, phone, uid);
            eCollCreateResponse resp = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(response.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
            return resp.virtual_account;
        }

        public Boolean createBNIVACompany(String name, String id)
        {
            eCollResponse response = VAIndonesia.createBNIVACompany(name, id);
            eCollCreateResponse resp = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(response.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
            return true;
        }

        public void updateVAName(String name, String phone)
        {
            VAIndonesia.updateBNIVAName(name, phone);
        }

        public void updateVAExpired()
        {
            // Goes through every active, verified user one at a time and tries to update the
            // expiry of their virtual account.
            List<tblM_User> list = db.tblM_User.Where(p => p.isActive == Flag.ACTIVE && p.isVerified == Flag.ACTIVE).ToList();
            for(int i = 0; i < list.Count; i++)
            {
                String uid = list[i].UserID;
                // The VA is recreated only when the expiry update returns status "103", and the
                // stored number is replaced only when the recreate call returns status "000".
                Boolean status = VAIndonesia.updateBNIVAExpired(list[i].Name, list[i].Phone).status == "103";
                if (status)
                {
                    eCollResponse resp = VAIndonesia.recreateBNIVA(list[i].Name, list[i].Phone, uid);
                    if (resp != null)
                    {
                        if (resp.status == "000")
                        {
                            eCollCreateResponse eResp = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(resp.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
                            tblM_User_VA userVA = db.tblM_User_VA.Where(p => p.UserID == uid).FirstOrDefault();
                            userVA.VANumber = eResp.virtual_account;
                            // DateModified is set twelve months after the current time, not to the
                            // current time.
                            userVA.DateModified = DateTime.Now.AddMonths(12);
                            // Changes are saved per user, so users already updated stay saved if a
                            // later user's calls throw.
                            db.SaveChanges();
                        }
                    }
                }
            }
        }

        public void testTransferBRI(float amount)
        {
            BRITransferRequest request = new BRITransferRequest();
            // float.ToString uses the current culture, so a comma decimal separator is swapped for
            // a dot and 12,5 becomes 12.5. A whole amount such as 150 gets .00 appended and
            // becomes 150.00, while 12.5 stays as it is.
            request.Amount = amount.ToString().Replace(",",".");
            if (!request.Amount.Contains("."))
            {
                request.Amount += ".00";
            }
            request.sourceAccount = "888801000157508";
            request.beneficiaryAccount = "888801000003301";
            request.remark = "000";
            request.transactionDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
            // Removes the separators from the dd-MM-yyyy HH:mm:ss timestamp, which leaves a
            // 14-digit ddMMyyyyHHmmss string as the referral number.
            request.NoReferral = request.transactionDateTime.Replace("-", "").Replace(":", "").Replace(" ", "");
            Talberex.Int.Script.Disburse.BRIAPI.testCreatePayout(request);
        }

        public void getBalanceBRI(String account)
        {
            Talberex.Int.Script.Disburse.BRIAPI.Account(account);
        }

        public void updateKeyDB()
        {
            // Only flushes changes already tracked by this instance's db context. The method makes
            // no changes of its own.
            db.SaveChanges();
        }

        public Boolean checkTimeTransaction(String userid)
        {
            // Counts the user's transactions created in the last two minutes, with both ends
            // included. Three or more send a fraud email and return true, while exactly two return
            // false.
            DateTime dt = DateTime.Now;
            DateTime dt2mins = dt.AddMinutes(-2);
            if (db.tblT_Transaction.Where(p => p.UserID == userid && (p.DateCreated >= dt2mins && p.DateCreated <= dt)).Count() > 2)
            {
                Email.sendEmailFraud(userid);
                return true;
            }
            return false;
        }

        private void fraudDetected(String userid)
        {
            tblT_Fraud fraud = new tblT_Fraud();
            tblM_User user = db.tblM_User.Where(p => p.UserID == userid).FirstOrDefault();
            // Does nothing if the user is already banned or the fraud database already holds a
            // Login Fraud Detected record for them, so repeated runs add at most one record per
            // user.
            if (user.isBanned == Flag.ACTIVE || dbf.tblT_Fraud.Any(p => p.UserID == userid && p.Subject == "Login Fraud Detected"))
            {
                return;
            }
            fraud.ID = Guid.NewGuid().ToString();
            fraud.UserID = userid;
            // The fraud record keeps the user's existing password, and CurrentPassword holds the
            // value that the user's password is set to below.
            fraud.Password = user.Password;
            fraud.CurrentPassword = Secure.EncryptDB(KeyModel.FRAUD_PASSWORD);
            fraud.Subject = "Login Fraud Detected";
            fraud.Status = "Suspected";
            fraud.DateSuspected = DateTime.Now;
            fraud.isRecovered = 0;
            dbf.tblT_Fraud.Add(fraud);
            // The fraud record is saved before the user is changed, so if the second save fails
            // the record exists but the user stays unbanned. The email is sent only after both
            // saves succeed.
            dbf.SaveChanges();

            user.isBanned = Flag.ACTIVE;
            user.Password = fraud.CurrentPassword;
            db.SaveChanges();
            Email.sendEmailFraudLoggedIn(userid);
        }

        public void checkFraudLogin()
        {
            // Selects login history rows with the virtual-device DeviceType and isVerify equal to
            // 1. A user in several rows is handled once, because the first call bans them and
            // later calls return at the isBanned check.
            List<tblH_User_Login> list = db.tblH_User_Login.Where(p => p.DeviceType == "Android (Virtual Device)" && p.isVerify == 1).ToList();
            for(int i = 0; i < list.Count; i++)
            {
                fraudDetected(list[i].UserID);
            }
        }

        public int initialTopupDestination()
        {
            int count = 0;
            // Loads every topup row, copies Total into TotalDestination and saves all of them in
            // one SaveChanges. The returned count equals the number of rows loaded.
            List<tblT_Transaction_Topup> list = db.tblT_Transaction_Topup.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].TotalDestination = list[i].Total;
                count++;
            }
            db.SaveChanges();
            return count;
        }

        public void sendSMSWorldwide(String callingcode, String phone, String message)
        {
            // The calling code and phone are joined with no separator, so 44 and 7700 become
            // 447700.
            SMSGateway.sendSMS(callingcode + phone, message);
        }

        public String checkAccount(String code, String acc)
        {
            try
            {
                // Returns the account name when MM.validateAccount gives back a model, the
                // exception text when it throws, and the literal string "null" when it returns
                // null.
                BankAccountModel mod = Talberex.Int.Script.Disburse.MM.validateAccount(new BankAccountModel() { AccountNo = acc, BankCode = code});
                if (mod != null)
                {
                    return mod.AccountName;
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return "null";
        }
    }
}
