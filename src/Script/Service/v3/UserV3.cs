/*
 * Serves a mobile app's account operations: registration, login and phone verification by one-time
 * codes, password, phone and PIN changes, device registration, balance, status and version
 * lookups, and creation of bank virtual accounts. Nearly every public method takes one string that
 * Secure.DecryptAPP turns into JSON, deserializes it into an entity or model, and reads or writes
 * through the shared Entity Framework context. It then returns the shared OutputModel with Status,
 * Message and, where data goes back, a payload wrapped again by Secure.EncryptAPP. Codes come in
 * two shapes: register and login store the code on a history row whose ID the client sends back to
 * verifyRegister or verifyLogin, while getOTP stores tblT_User_OTP rows that verifyForgotPassword
 * and verifyChangePhone match by ID, code and request name. Requests from a device reported as
 * "Android (Virtual Device)" are logged and passed to the Fraud helper instead of going on.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.FraudManagement;
using Talberex.Int.Script.PaymentGateway.Indonesia;
using Talberex.Int.Script.SMSGateway;
using Talberex.Sec;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;

namespace Talberex.Int.Script.Service.v3
{
    public class UserV3 : IUserV3
    {
        /// <summary>
        /// One context serves every method of an instance. Added or changed entities reach the
        /// database only when a method calls SaveChanges, and that call writes everything pending
        /// at that moment, not just the last row added.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        private FraudManagementEntities dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD);
        /// <summary>
        /// Shared result object returned by most public methods. Branches that set only Message and
        /// Status leave Data as an earlier assignment on this instance left it.
        /// </summary>
        private OutputModel op = new OutputModel();
        /// <summary>
        /// Receives the user ID whenever a register, login or verify request comes from a device
        /// reported as a virtual Android device.
        /// </summary>
        private Fraud fr = new Fraud();

        /// <summary>
        /// Returns true when the number is free. It builds the stored form with formatPhone, so cc
        /// "60" and ph "0123" give "60123", then looks for a vw_User row with that phone and the
        /// same CallingCode; any match gives false, which callers treat as already registered.
        /// </summary>
        private bool checkPhone(string cc, string ph)
        {
            string phone = formatPhone(cc, ph);
            vw_User ul = db.vw_User.Where(p => p.Phone == phone && p.CallingCode == cc).FirstOrDefault();

            if (ul == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when no vw_User row has this exact email, so true means the address is
        /// still free.
        /// </summary>
        private bool checkEmail(string email)
        {
            vw_User ul = db.vw_User.Where(p => p.Email == email).FirstOrDefault();

            if (ul == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the stored phone form by putting the calling code in front and dropping one
        /// leading '0' from the local number: cc "60" with ph "0123" gives "60123", and ph "123"
        /// gives the same. Only the first character is dropped, so "00123" gives "600123". An empty
        /// ph throws at ph[0], and a null cc adds nothing to the concatenation.
        /// </summary>
        private string formatPhone(string cc, string ph)
        {
            string phone = cc;
            int start = 0;
            if (ph[0] == '0')
            {
                start = 1;
            }

            for (int i = start; i < ph.Length; i++)
            {
                phone += ph[i];
            }

            return phone;
        }

        /// <summary>
        /// Draws four bytes from the cryptographic generator, reads them as an unsigned 32-bit
        /// number and takes the remainder by max, giving 0 to max - 1; a max of zero throws a
        /// division error. Callers pass 1000000 and pad with ToString("000000"), so 4821 becomes
        /// "004821" and every code has six digits.
        /// </summary>
        private static int secureRandom(int max)
        {
            byte[] buf = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buf);
            }
            return (int)(BitConverter.ToUInt32(buf, 0) % (uint)max);
        }


        public void otp(OTPModel r)
        {

        }

        public void vwuser(vw_User r)
        {

        }

        /// <summary>
        /// Passes straight to VAIndonesia.updateBNIVAName and ignores its result; changeBNIVAName
        /// makes the same call but also updates the stored account holder.
        /// </summary>
        public void updateVAName(string name, string phone)
        {
            VAIndonesia.updateBNIVAName(name, phone);

        }

        /// <summary>
        /// Loads the user by ID and asks VAIndonesia to create a virtual account from the user's
        /// phone and ID. The gateway's data field is decrypted with the e-collection client ID and
        /// key, deserialized and re-serialized into Data, without the app-level encryption used
        /// elsewhere. An unknown uid makes usr null, and the resulting exception ends in status
        /// "error".
        /// </summary>
        public OutputModel createVABNI(string uid)
        {
            try
            {
                var usr = db.tblM_User.Where(p => p.UserID == uid).FirstOrDefault();
                // The account name here is a fixed literal, unlike verifyRegister, which passes
                // the user's own name.
                Model.PaymentGateway.Indonesia.BNI.eCollResponse et = VAIndonesia.createBNIVAbyUserID("SAMPLE TRADING COMPANY", usr.Phone, usr.UserID);
                if (et != null)
                {
                    Model.PaymentGateway.Indonesia.BNI.CreateInvoice.eCollCreateResponse t = JsonConvert.DeserializeObject<Model.PaymentGateway.Indonesia.BNI.CreateInvoice.eCollCreateResponse>(Secure.BNIECollDecrypt(et.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                    op.Message = "Success create VA";
                    op.Data = JsonConvert.SerializeObject(t, Newtonsoft.Json.Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed create VA";
                    // On a null gateway reply the user row itself is serialized into Data.
                    op.Data = JsonConvert.SerializeObject(usr, Newtonsoft.Json.Formatting.None);
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Data = null;
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }


        /// <summary>
        /// Same decrypt-and-deserialize path as createVABNI, but keyed by a transaction ID and
        /// producing an inquiry response; nothing is read from or written to the database.
        /// </summary>
        public OutputModel inquiryVA(string trxid)
        {
            try
            {
                Model.PaymentGateway.Indonesia.BNI.eCollResponse et = VAIndonesia.inquiryBNIVA(trxid);
                if (et != null)
                {
                    Model.PaymentGateway.Indonesia.BNI.InquiryInvoice.eCollInquiryResponse t = JsonConvert.DeserializeObject<Model.PaymentGateway.Indonesia.BNI.InquiryInvoice.eCollInquiryResponse>(Secure.BNIECollDecrypt(et.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                    op.Message = "Success inquiry VA";
                    op.Data = JsonConvert.SerializeObject(t, Newtonsoft.Json.Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed inquiry VA";
                    op.Data = JsonConvert.SerializeObject(et, Newtonsoft.Json.Formatting.None);
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Data = null;
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }


        /// <summary>
        /// Both decoders expect the client's Hash field to be a separate DecryptAPP-wrapped JSON
        /// object carrying device details, such as DeviceType, brand, model and Param3 as device
        /// ID, which become the fields of the history row.
        /// </summary>
        private tblH_User_Login decodeUserLogin(string hash)
        {
            return JsonConvert.DeserializeObject<tblH_User_Login>(Secure.DecryptAPP(hash));
        }

        private tblH_User_Register decodeUserRegister(string hash)
        {
            return JsonConvert.DeserializeObject<tblH_User_Register>(Secure.DecryptAPP(hash));
        }

        /// <summary>
        /// Converts the entity to a JObject and drops its "Code" property before serializing. This
        /// lets register, resendRegisterOtp and login return the session (ID, expiry and device
        /// fields) without the code just sent by SMS. The client must send the ID and code back to
        /// the matching verify method.
        /// </summary>
        private static string serializeWithoutCode(object record)
        {
            JObject data = JObject.FromObject(record);
            data.Remove("Code");
            return data.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Lists only countries whose isActive is 1; an empty list still returns "success" with an
        /// encrypted "[]".
        /// </summary>
        public OutputModel countryAvailable()
        {
            try
            {
                List<vw_User_Country> cu = db.vw_User_Country.Where(p => p.isActive == 1).ToList();
                op.Message = "Sucess get country available";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(cu, Newtonsoft.Json.Formatting.None));
                op.Status = "success";
            }
            catch (Exception x)
            {
                op.Data = null;
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }


        /// <summary>
        /// Issues a six-digit code as a tblT_User_OTP row and returns the session encrypted. It
        /// uses its own local OutputModel, so the shared op field is untouched and callers decide
        /// what to copy. The request name is uppercased and must match exactly what the verify
        /// method filters on, such as "FORGOT PASSWORD" or "CHANGE PHONE".
        /// </summary>
        private OutputModel getOTP(long cid, string userid, string phone, string request)
        {
            OutputModel op = new OutputModel();

            try
            {
                // Counts this user's codes created on the current calendar day, comparing date
                // parts only and counting all request types together. Counts 0, 1 and 2 let
                // another code through, so the fourth request of a day is refused.
                var sentToday = db.tblT_User_OTP.Where(p => p.UserID == userid && DbFunctions.TruncateTime(p.DateCreated.Value) == DbFunctions.TruncateTime(DateTime.Today)).Count();
                
                if(sentToday < 3)
                {
                    string strnum = secureRandom(1000000).ToString("000000");

                    // An SMS goes out only for these two country IDs; for any other country
                    // nothing is sent here.
                    if (cid == 133)
                    {
                        //malaysia
                        SMSGateway.SMSGateway.senOTPMY(phone, strnum);
                    }
                    else if (cid == 103)
                    {
                        //vietnam
                        SMSGateway.SMSGateway.senOTPMY(phone, strnum);
                    }

                    tblT_User_OTP otpRow = new tblT_User_OTP();
                    otpRow.ID = Guid.NewGuid().ToString();
                    otpRow.UserID = userid;
                    otpRow.Code = strnum;
                    otpRow.DateCreated = DateTime.Now;
                    otpRow.Request = request.ToUpper();
                    // Codes from this path stay valid for 30 minutes, twice the 15 minutes given
                    // to register and login sessions.
                    otpRow.DateExpired = otpRow.DateCreated.Value.AddMinutes(30);
                    otpRow.isVerify = 0;

                    db.tblT_User_OTP.Add(otpRow);
                    // Saved before the session is built, so the row's ID exists in the database by
                    // the time the client sends it back as Session.
                    db.SaveChanges();

                    OTPModel otpSession = new OTPModel();
                    // For the two SMS countries the code is left out of the response. For every
                    // other country the plain code goes back inside the encrypted session, the
                    // only place that client receives it.
                    otpSession.OTP = (cid == 133 || cid == 103) ? null : strnum;
                    otpSession.Session = otpRow.ID;
                    otpSession.UserID = userid;
                    otpSession.DateCreated = otpRow.DateCreated.Value;
                    otpSession.DateExpired = otpRow.DateExpired.Value;
                    otpSession.Phone = phone;

                    op.Status = "success";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(otpSession, Newtonsoft.Json.Formatting.None));
                    op.Message = "Success create OTP";
                }
                else
                {
                    op.Status = "failed";
                    op.Data = null;
                    op.Message = "You already request OTP for 3 times today. Please try again tomorrow";
                }

            }
            catch (Exception x)
            {
                // Data is not set here, but this op is fresh, so it keeps whatever a new
                // OutputModel starts with.
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }


        /// <summary>
        /// Registration runs in this order: reject an empty input, decrypt, refuse a phone or email
        /// already on file, and build a register session from the device hash with a 15-minute
        /// expiry and a new code. It then creates an inactive, unverified tblM_User and either logs
        /// a fraud attempt or saves and sends the code by SMS. The response carries the session
        /// without its code, which verifyRegister later checks.
        /// </summary>
        public OutputModel register(string ss)
        {
            try
            {
                if (ss == null || ss == "") {  op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                // The input is app-encrypted JSON of a vw_User; its Hash field is decrypted a
                // second time by decodeUserRegister.
                ss = Secure.DecryptAPP(ss);

                vw_User ur = JsonConvert.DeserializeObject<vw_User>(ss);

                if (!checkPhone(ur.CallingCode, ur.Phone))
                {
                    op.Message = "Nomor ponsel tersebut sudah terdaftar";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                if (!checkEmail(ur.Email))
                {
                    op.Message = "Alamat email tersebut sudah terdaftar";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                tblH_User_Register hr = decodeUserRegister(ur.Hash);
                hr.ID = Guid.NewGuid().ToString();
                hr.isVerify = 0;
                hr.DateCreated = DateTime.Now;
                hr.DateExpired = hr.DateCreated.Value.AddMinutes(15);
                string strnum = secureRandom(1000000).ToString("000000");
                hr.Code = strnum;
                // Overwritten a few lines below with the new user's ID, so the client-sent UserID
                // never reaches the saved row.
                hr.UserID = ur.UserID;

                tblM_User u = new tblM_User();
                u.UserID = Guid.NewGuid().ToString();
                u.Name = ur.Name;

                // Country comes from the first tblM_Country with the same calling code; with no
                // match CountryID gets the type's default. Login, forgotPassword and changePhone
                // later read CountryID.Value.
                u.CountryID = db.tblM_Country.Where(p => p.CallingCode == ur.CallingCode).Select(p => p.CountryID).FirstOrDefault();

                // The client-side password form is converted to the stored form with APPtoDB;
                // changePassword and changePhone find the user by comparing against that same
                // stored form.
                u.Password = Secure.APPtoDB(ur.Password);
                u.Phone =  formatPhone(ur.CallingCode, ur.Phone);
                u.Email = ur.Email;
                u.isActive = 0;
                u.isVerified = 0;
                u.isBanned = 0;
                u.DateJoin = DateTime.Now;

                // Only queued here; it reaches the database with the next SaveChanges, which runs
                // in both branches below. A registration from a virtual device therefore still
                // stores the inactive user row along with the flagged register row.
                db.tblM_User.Add(u);
                hr.UserID = u.UserID;
                // For a virtual device the register row is saved with a marker text in place of
                // the generated code, and no SMS is sent.
                if (hr.DeviceType == "Android (Virtual Device)")
                {
                    fr.fraudDetectedRegister(hr.UserID);
                    hr.Code = "Fraud Register Detected";
                    db.tblH_User_Register.Add(hr);
                    db.SaveChanges();
                    op.Message = "Anda tidak diperbolehkan mendaftar menggunakan perangkat ini";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }
                db.tblH_User_Register.Add(hr);
                db.SaveChanges();

                // Sent only after the save succeeds, so a failing save never delivers a code for a
                // session that isn't stored.
                SMSGateway.SMSGateway.senOTPMY(u.Phone, strnum);
                op.Message = "Sukses menambahkan user baru. Silahkan verifikasi nomor ponsel Anda terlebih dahulu.";
                op.Data = Secure.EncryptAPP(serializeWithoutCode(hr));
                op.Status = "success";

                return op;
            }
            catch (Exception x)
            {
                op.Data = null;
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Repeats register's session creation for an existing user: a new register row with a
        /// fresh code and 15-minute expiry, tied to the user found by formatted phone rather than
        /// the client's UserID. No duplicate checks run, and an unknown phone leaves u null, so
        /// reading u.UserID ends in status "error". Each call adds another session, and
        /// verifyRegister accepts whichever session ID the client sends.
        /// </summary>
        public OutputModel resendRegisterOtp(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);


                vw_User ur = JsonConvert.DeserializeObject<vw_User>(ss);

                tblH_User_Register hr = decodeUserRegister(ur.Hash);
                hr.ID = Guid.NewGuid().ToString();
                hr.isVerify = 0;
                hr.DateCreated = DateTime.Now;
                hr.DateExpired = hr.DateCreated.Value.AddMinutes(15);
                string strnum = secureRandom(1000000).ToString("000000");
                hr.Code = strnum;
                hr.UserID = ur.UserID;

                string phone = formatPhone(ur.CallingCode, ur.Phone);
                // Matches on the stored formatted phone only, without the calling code.
                tblM_User u = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();

                hr.UserID = u.UserID;

                if (hr.DeviceType == "Android (Virtual Device)")
                {
                    fr.fraudDetectedRegister(hr.UserID);
                    hr.Code = "Fraud Register Detected";
                    db.tblH_User_Register.Add(hr);
                    db.SaveChanges();
                    op.Message = "Anda tidak diperbolehkan mendaftar menggunakan perangkat ini";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }
                db.tblH_User_Register.Add(hr);
                db.SaveChanges();

                SMSGateway.SMSGateway.senOTPMY(phone, strnum);
                op.Message = "Sukses mengirim OTP. Silahkan verifikasi nomor ponsel Anda terlebih dahulu.";
                op.Data = Secure.EncryptAPP(serializeWithoutCode(hr));
                op.Status = "success";
                return op;
            }
            catch (Exception x)
            {
                op.Data = null;
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }
        

        /// <summary>
        /// Finds the user by formatted phone and builds a login session from the device hash. A
        /// virtual device, a banned account and an unverified account each stop before any login
        /// code is sent. Only a verified, unbanned user on another device reaches the SMS, the
        /// saved session and status "success"; an unverified user instead gets a registration code
        /// from getOTP and status "verify".
        /// </summary>
        public OutputModel login(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);

                vw_User ul = JsonConvert.DeserializeObject<vw_User>(ss);
                string phone = formatPhone(ul.CallingCode, ul.Phone);

                vw_User user = db.vw_User.Where(p => p.Phone == phone).FirstOrDefault();

                if (user != null)
                {
                    tblH_User_Login hl = decodeUserLogin(ul.Hash);
                    hl.ID = Guid.NewGuid().ToString();
                    hl.isVerify = 0;
                    hl.DateCreated = DateTime.Now;
                    hl.DateExpired = hl.DateCreated.Value.AddMinutes(15);
                    string strnum = secureRandom(1000000).ToString("000000");

                    // When the formatted phone equals one configured constant, the random code is
                    // replaced by another configured constant, so the login code for that number
                    // is always the same.
                    if (phone == KeyModel.REVIEW_PHONE)
                    {
                        strnum = KeyModel.REVIEW_OTP;
                    }

                    hl.Code = strnum;
                    hl.UserID = user.UserID;
                    // The flagged login row is saved before the ban check, so attempts from a
                    // banned account on a virtual device are still logged; only unbanned accounts
                    // are reported to the Fraud helper.
                    if (hl.DeviceType == "Android (Virtual Device)")
                    {
                        hl.Code = "Fraud Login Detected";
                        db.tblH_User_Login.Add(hl);
                        db.SaveChanges();
                        if (user.isBanned == 1)
                        {
                            op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                            op.Data = null;
                            op.Status = "failed";
                            return op;
                        }
                        fr.fraudDetectedLogin(hl.UserID);
                        op.Message = "Anda tidak diperbolehkan login menggunakan perangkat ini";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    if (user.isBanned == 1)
                    {
                        op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    // On this path hl is never saved and no login code is sent. Data is getOTP's
                    // encrypted session, or null when getOTP refused, for example after three
                    // codes today; the status is "verify" either way.
                    if(user.isVerified == 0)
                    {
                        var otp = getOTP(user.CountryID.Value, user.UserID, user.Phone, "REGISTER");
                        op.Message = "Please verify your phone number first.";
                        op.Data = otp.Data;
                        op.Status = "verify";
                        return op;

                    }

                    // The SMS goes out before the session row is saved; if the save then throws,
                    // the user holds a code whose session never reached the database.
                    SMSGateway.SMSGateway.senOTPMY(phone, strnum);

                    db.tblH_User_Login.Add(hl);
                    db.SaveChanges();

                    op.Message = "Masukkan OTP untuk masuk ke akun Anda";
                    op.Data = Secure.EncryptAPP(serializeWithoutCode(hl));
                    op.Status = "success";

                    return op;
                }

                op.Message = "Nomor HP Anda tidak terdaftar";
                op.Data = null;
                op.Status = "failed";
                return op;
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
                return op;
            }
        }


        /// <summary>
        /// Checks a login code from the session ID, the code and a fresh device hash. Every attempt
        /// is first saved as its own tblH_User_Login row with Code "verify" and Param1 pointing at
        /// the session. Only then are ban, expiry, reuse, attempt count and code checked, in that
        /// order. On success the device is recorded, the session is marked verified, and the user
        /// view comes back with its password turned into the app form by DBtoAPP.
        /// </summary>
        public OutputModel verifyLogin(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);

                tblH_User_Login tul = JsonConvert.DeserializeObject<tblH_User_Login>(ss);
                tblH_User_Login session = db.tblH_User_Login.Where(p => p.ID == tul.ID).FirstOrDefault();
                // Only the session's existence is checked before the attempt row is written; a
                // wrong ID writes nothing.
                if (session == null) { op.Status = "failed"; op.Message = "Sesi OTP Anda tidak ditemukan"; op.Data = null; return op; }


                tblH_User_Login hs = decodeUserLogin(tul.Hash);
                hs.ID = Guid.NewGuid().ToString();
                hs.DateCreated = DateTime.Now;
                hs.UserID = session.UserID;
                hs.Code = "verify";
                hs.Param1 = session.ID;
                // Looked up by the session's UserID; us supplies the ban flag in both branches
                // below and is the object returned on success.
                vw_User us = db.vw_User.Where(p => p.UserID == session.UserID).FirstOrDefault();
                if (hs.DeviceType == "Android (Virtual Device)")
                {
                    hs.Param2 = "Fraud Verify Login Detected";
                    db.tblH_User_Login.Add(hs);
                    db.SaveChanges();
                    if (us.isBanned == 1)
                    {
                        op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }
                    fr.fraudDetectedVerifyLogin(hs.UserID);
                    op.Message = "Anda tidak diperbolehkan login menggunakan perangkat ini";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }
                // Saving the attempt before the checks is what makes the count below include the
                // current try.
                db.tblH_User_Login.Add(hs);
                db.SaveChanges();

                if (us.isBanned == 1)
                {
                    op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }
                
                // Expiry comes from login's 15-minute window, compared with the server clock.
                if (session.DateExpired < DateTime.Now) { op.Status = "failed"; op.Message = "Sesi OTP sudah kadaluarsa, silahkan request OTP lagi"; op.Data = null; return op; }
                if (session.isVerify == 1) { op.Message = "Already verified"; op.Data = null; op.Status = "failed"; return op; }
                // The count includes the attempt just saved, so attempts one to five reach the
                // code comparison and the sixth and later are refused. The count only grows, so
                // the client has to start a new login to get a new session.
                if (db.tblH_User_Login.Where(p => p.Param1 == session.ID && p.Code == "verify").Count() > 5) { op.Status = "failed"; op.Message = "Terlalu banyak percobaan OTP, silahkan request OTP lagi"; op.Data = null; return op; }
                // Plain string comparison of the stored code with the sent one. The attempt row is
                // already saved, so a wrong code still uses one of the five tries.
                if (session.Code != tul.Code) { op.Status = "failed"; op.Message = "Kode OTP yang Anda masukkan salah"; op.Data = null; return op; }


                // A new device row is added on each successful login; its device ID is Param3 of
                // the hash sent with this verify call.
                tblM_User_Device tmud = new tblM_User_Device();
                tmud.UserID = us.UserID;
                tmud.DeviceID = hs.Param3;
                tmud.DeviceType = hs.DeviceType;
                tmud.DeviceName = hs.DeviceName;
                tmud.Manufacturer = hs.Manufacturer;
                tmud.Brand = hs.Brand;
                tmud.Model = hs.Model;
                tmud.isActive = 1;
                tmud.DateAdded = DateTime.Now;
                tmud.AdvertiserID = hs.AdvertiserID;
                db.tblM_User_Device.Add(tmud);

                // Marking the session and adding the device share one SaveChanges, so both land or
                // neither does.
                session.isVerify = 1;
                db.SaveChanges();
                // Changed after the save, so the database keeps the stored form and only the
                // returned copy carries the app form.
                us.Password = Secure.DBtoAPP(us.Password);

                op.Message = "Sukses login";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(us, Newtonsoft.Json.Formatting.None));
                op.Status = "success";


                return op;
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
                return op;
            }
        }

        /// <summary>
        /// Checks a registration code much like verifyLogin, writing the attempt row first and then
        /// checking ban, expiry, reuse and code. On success it activates and verifies the user,
        /// opens a zero balance, tries to open a virtual account and records the device. It returns
        /// the user view from vw_User.
        /// </summary>
        public OutputModel verifyRegister(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);

                tblH_User_Register ur = JsonConvert.DeserializeObject<tblH_User_Register>(ss);
                tblH_User_Register session = db.tblH_User_Register.Where(p => p.ID == ur.ID).FirstOrDefault();

                if (session != null)
                {
                    tblH_User_Register hr = decodeUserRegister(ur.Hash);
                    hr.ID = Guid.NewGuid().ToString();
                    hr.DateCreated = DateTime.Now;
                    hr.UserID = session.UserID;
                    hr.Code = "verify";
                    hr.Param1 = session.ID;
                    tblM_User user = db.tblM_User.Where(p => p.UserID == session.UserID).FirstOrDefault();

                    // A virtual device is reported through fraudDetectedVerifyLogin, the same
                    // Fraud call used by verifyLogin.
                    if (hr.DeviceType == "Android (Virtual Device)")
                    {
                        hr.Param2 = "Fraud Verify Register Detected";
                        db.tblH_User_Register.Add(hr);
                        db.SaveChanges();
                        if (user.isBanned == 1)
                        {
                            op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                            op.Data = null;
                            op.Status = "failed";
                            return op;
                        }

                        fr.fraudDetectedVerifyLogin(hr.UserID);
                        op.Message = "Anda tidak diperbolehkan mendaftar menggunakan perangkat ini";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }
                    db.tblH_User_Register.Add(hr);
                    db.SaveChanges();

                    if (user.isBanned == 1)
                    {
                        op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    if (session.DateExpired < DateTime.Now) { op.Status = "failed"; op.Message = "Sesi OTP sudah kadaluarsa, silahkan request OTP lagi"; op.Data = null; return op; }
                    if (session.isVerify == 1) { op.Message = "Already verified"; op.Data = null; op.Status = "failed"; return op; }
                    if (session.Code != ur.Code) { op.Status = "failed"; op.Message = "Kode OTP yang Anda masukkan salah"; op.Data = null; return op; }

                    // From here everything is only queued. The single SaveChanges after the device
                    // row commits the session flag, user activation, balance, virtual account and
                    // device together.
                    session.isVerify = 1;

                    user.isActive = 1;
                    user.DateActivated = DateTime.Now;
                    user.isVerified = 1;
                    user.DateVerified = user.DateActivated.Value;

                    tblM_User_Balance balance = new tblM_User_Balance();
                    balance.UserID = user.UserID;

                    // Balances are stored through EncryptDB, so the starting value is the
                    // encrypted form of "0" rather than a number; the hold amount starts the same
                    // way.
                    balance.Balance = Secure.EncryptDB("0");
                    balance.BalanceHold = Secure.EncryptDB("0");

                    balance.DateModified = DateTime.Now;
                    // The balance row carries an expiry five years after creation.
                    balance.DateExpired = DateTime.Now.AddYears(5);
                    db.tblM_User_Balance.Add(balance);

                    // Gateway call made before the save. A null reply skips the account row and
                    // registration still succeeds. An exception skips the save, returns "error",
                    // and nothing queued in this branch is saved by this call.
                    Model.PaymentGateway.Indonesia.BNI.eCollResponse et = VAIndonesia.createBNIVA(user.Name, user.Phone, user.UserID);
                    if (et != null)
                    {

                        Model.PaymentGateway.Indonesia.BNI.CreateInvoice.eCollCreateResponse en = JsonConvert.DeserializeObject<Model.PaymentGateway.Indonesia.BNI.CreateInvoice.eCollCreateResponse>(Secure.BNIECollDecrypt(et.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
                        tblM_User_VA tuv = new tblM_User_VA();
                        tuv.UserID = user.UserID;
                        tuv.isActive = 1;
                        // The payment method is found by comparing uppercased names against an
                        // uppercase literal; no match leaves PaymentMethodID at its default.
                        tuv.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").Select(p => p.PaymentMethodID).FirstOrDefault();

                        tuv.VAID = Guid.NewGuid().ToString();
                        // The account number comes from the gateway reply, decrypted with the same
                        // client ID and key as the other gateway calls.
                        tuv.VANumber = en.virtual_account;
                        tuv.VAAccountHolder = user.Name;
                        tuv.DateCreated = DateTime.Now;
                        tuv.DateModified = tuv.DateCreated;
                        db.tblM_User_VA.Add(tuv);

                    }


                    tblM_User_Device tmud = new tblM_User_Device();
                    tmud.UserID = user.UserID;
                    tmud.DeviceID = hr.Param3;
                    tmud.DeviceType = hr.DeviceType;
                    tmud.DeviceName = hr.DeviceName;
                    tmud.Manufacturer = hr.Manufacturer;
                    tmud.Brand = hr.Brand;
                    tmud.Model = hr.Model;
                    tmud.isActive = 1;
                    tmud.DateAdded = DateTime.Now;
                    tmud.AdvertiserID = hr.AdvertiserID;
                    db.tblM_User_Device.Add(tmud);

                    db.SaveChanges();

                    // Read again after the save so the view reflects the now active and verified
                    // user; its password is replaced with the app form of the stored password.
                    vw_User vu = db.vw_User.Where(p => p.UserID == user.UserID).FirstOrDefault();

                    vu.Password = Secure.DBtoAPP(user.Password);

                    balance.Balance = Secure.DBtoAPP(balance.Balance);

                    op.Message = "Success verify";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(vu, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                    return op;


                }
                // An unknown session ID writes nothing and leaves Data as it was.
                op.Message = "Sesi OTP Anda tidak ditemukan";
                op.Status = "failed";

            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Renames the virtual account holder at the gateway to the user's current name. On a
        /// non-null reply it copies that name into the matching tblM_User_VA row. Any exception,
        /// including one from a missing VA row, is caught and discarded, so the caller cannot tell
        /// success from failure.
        /// </summary>
        public void changeBNIVAName(string phone)
        {
            try
            {
                tblM_User u = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();
                if (u != null)
                {
                    Model.PaymentGateway.Indonesia.BNI.eCollResponse et = VAIndonesia.updateBNIVAName(u.Name, u.Phone);
                    if (et != null)
                    {

                        Model.PaymentGateway.Indonesia.BNI.CreateInvoice.eCollCreateResponse en = JsonConvert.DeserializeObject<Model.PaymentGateway.Indonesia.BNI.CreateInvoice.eCollCreateResponse>(Secure.BNIECollDecrypt(et.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                        // The VA row is found by user ID and the payment method whose uppercased
                        // name matches, the same lookup verifyRegister uses when creating it.
                        string paymethod = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").Select(p => p.PaymentMethodID).FirstOrDefault();

                        tblM_User_VA tuv = db.tblM_User_VA.Where(p => p.UserID == u.UserID && p.PaymentMethodID == paymethod).FirstOrDefault();

                        tuv.VAAccountHolder = u.Name;
                        tuv.DateModified = DateTime.Now;

                        db.SaveChanges();

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void balanceModel(tblM_User_Balance b)
        {
        }

        /// <summary>
        /// The decrypted payload is the raw user ID string, not JSON. The returned balance has
        /// Balance converted by DBtoAPP while BalanceHold stays in its stored form; the change to
        /// the tracked entity is not saved by this method.
        /// </summary>
        public OutputModel getBalance(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string uid = Secure.DecryptAPP(ss);

                tblM_User_Balance balance = db.tblM_User_Balance.Where(p => p.UserID == uid).FirstOrDefault();
                if (balance != null)
                {
                    balance.Balance = Secure.DBtoAPP(balance.Balance);
                    op.Message = "Success get balance";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(balance, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Your user id is not found.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Formats the phone, finds the user by stored phone alone and hands off to getOTP with
        /// request "FORGOT PASSWORD". getOTP's result is returned unchanged, including its "failed"
        /// after three codes in a day. An unknown phone gives "failed".
        /// </summary>
        public OutputModel forgotPassword(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);
                ForgotPasswordModel ul = JsonConvert.DeserializeObject<ForgotPasswordModel>(ss);
                ul.Phone = formatPhone(ul.CallingCode, ul.Phone);
                tblM_User ur = db.tblM_User.Where(p => p.Phone == ul.Phone).FirstOrDefault();
                if (ur != null)
                {
                    return getOTP(ur.CountryID.Value, ur.UserID, ur.Phone, "FORGOT PASSWORD");
                }
                op.Message = "Nomor ponsel tersebut tidak terdaftar";
                op.Status = "failed";
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Accepts a new password only with an unverified code row matching user ID, session ID,
        /// code and request "FORGOT PASSWORD". A wrong value in any of the four gives the same
        /// wrong-code message, and an expired row stays unverified. On success the row is marked
        /// verified and the new password is stored through APPtoDB in one save.
        /// </summary>
        public OutputModel verifyForgotPassword(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);
                PasswordForgotModel ur = JsonConvert.DeserializeObject<PasswordForgotModel>(ss);
                tblT_User_OTP otp = db.tblT_User_OTP.Where(p => p.UserID == ur.UserID && p.ID == ur.Session && p.Code == ur.OTP && p.Request == "FORGOT PASSWORD" && p.isVerify != 1).FirstOrDefault();
                if (otp != null)
                {
                    if(otp.DateExpired < System.DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else
                    {
                        otp.isVerify = 1;
                        tblM_User u = db.tblM_User.Where(p => p.UserID == ur.UserID).FirstOrDefault();
                        u.Password = Secure.APPtoDB(ur.Password);
                        db.SaveChanges();
                        // Converted back after the save for the response, which returns the whole
                        // user row with the password in app form.
                        u.Password = Secure.DBtoAPP(u.Password);
                        op.Message = "Sukses setel ulang password Anda. Silahkan login terlebih dahulu.";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(u, Newtonsoft.Json.Formatting.None));
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = "Your OTP is wrong.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Reports the newest KYC row by DateRegistered as one status string, or "not verified"
        /// when the user has none. A row with both isApproved and isRejected at 1, or other values,
        /// matches no branch, so Data keeps what it held before while Status is still "success".
        /// </summary>
        public OutputModel getUserStatus(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string ssn = Secure.DecryptAPP(ss);

                tblM_User u = JsonConvert.DeserializeObject<tblM_User>(ssn);
                // Take(1).ToList() runs the query for at most one row, and FirstOrDefault gives
                // null for a user with no KYC rows.
                tblM_User_KYC kyc = db.tblM_User_KYC.Where(p => p.UserID == u.UserID).OrderByDescending(x => x.DateRegistered).Take(1).ToList().FirstOrDefault();
                if (kyc != null)
                {
                    if (kyc.isApproved == 0 && kyc.isRejected == 0) { op.Data = Secure.EncryptAPP("on review"); }
                    else if (kyc.isApproved == 0 && kyc.isRejected == 1) { op.Data = Secure.EncryptAPP("rejected"); }
                    else if (kyc.isApproved == 1 && kyc.isRejected == 0)
                    {
                        op.Data = Secure.EncryptAPP("verified");
                    }
                    op.Message = "Success get user status";
                    op.Status = "success";
                }else {
                    op.Message = "Success get user status";
                    op.Data = Secure.EncryptAPP("not verified");
                    op.Status = "success";

                }


            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }

        public void kyctable(tblM_User_KYC x)
        { }



        /// <summary>
        /// Same status rules as getUserStatus, but written into the KYC row's Status and returned
        /// as the whole serialized row; with no row, an otherwise empty tblM_User_KYC carries "not
        /// verified". The Status change on the tracked row is not saved here. Despite its name, uid
        /// is the encrypted JSON of a user, not a bare ID.
        /// </summary>
        public OutputModel getUserStatusWithDetail(string uid)
        {
            try
            {
                if (uid == null || uid == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string ss = Secure.DecryptAPP(uid);

                tblM_User u = JsonConvert.DeserializeObject<tblM_User>(ss);
                tblM_User_KYC kyc = db.tblM_User_KYC.Where(p => p.UserID == u.UserID).OrderByDescending(x => x.DateRegistered).Take(1).ToList().FirstOrDefault();
                if (kyc != null)
                {
                    if (kyc.isApproved == 0 && kyc.isRejected == 0) { kyc.Status = "on review"; }
                    else if (kyc.isApproved == 0 && kyc.isRejected == 1) { kyc.Status = "rejected"; }
                    else if (kyc.isApproved == 1 && kyc.isRejected == 0)
                    {
                        kyc.Status = "verified";
                    }
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(kyc, Newtonsoft.Json.Formatting.None));
                    op.Message = "Success get user status";
                    op.Status = "success";
                }
                else
                {
                    var tls = new tblM_User_KYC();
                    tls.Status = "not verified";

                    op.Message = "Success get user status";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(tls, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";

                }



            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Looks up the version row for the OS named in the request; if several rows share an OS,
        /// the first match wins.
        /// </summary>
        public OutputModel getVersion(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);

                tblM_Version ver = JsonConvert.DeserializeObject<tblM_Version>(ss);
                tblM_Version v = db.tblM_Version.Where(p => p.OS == ver.OS).FirstOrDefault();
                if (v != null)
                {
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(v, Newtonsoft.Json.Formatting.None));
                    op.Message = "Success get version of " + ver.OS;
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed get version of " + ver.OS;
                    op.Status = "failed";
                }

            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Registers a device only when this user has no row with the same device ID and the
        /// request carries a non-empty AdvertiserID. The deserialized object itself is added, so
        /// every field except isActive and DateAdded comes as the client sent it.
        /// </summary>
        public OutputModel checkDevice(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);
                tblM_User_Device dev = JsonConvert.DeserializeObject<tblM_User_Device>(ss);
                if (db.tblM_User_Device.Where(p => p.UserID == dev.UserID && p.DeviceID == dev.DeviceID).FirstOrDefault() == null)
                {
                    if (dev.AdvertiserID == null || dev.AdvertiserID == "")
                    {
                        op.Message = "AID Null";
                        op.Status = "failed";
                    }
                    else
                    {
                        dev.isActive = 1;
                        dev.DateAdded = DateTime.Now;
                        db.tblM_User_Device.Add(dev);
                        db.SaveChanges();
                        op.Message = "Success add device";
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = "Device already registered";
                    op.Status = "failed";
                }

            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// The decrypted payload is the raw user ID. The PIN gets its own EncryptAPP layer inside
        /// the already encrypted payload, the same nested form validatePIN and setPIN expect to
        /// receive.
        /// </summary>
        public OutputModel getUser(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string userid = Secure.DecryptAPP(ss);

                vw_User v = db.vw_User.Where(p => p.UserID == userid).FirstOrDefault();
                if (v != null)
                {
                    // Changed on the tracked view object only; nothing in this method saves it.
                    v.PIN = Secure.EncryptAPP(v.PIN); //encrypt user pin
                    op.Message = "SUkses dapatkan data user";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(v, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "User id tidak ditemukan";
                    op.Data = null;
                    op.Status = "failed";
                }

            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Finds the user by ID and the stored form of the current password. This matches only if
        /// APPtoDB gives the same output for the same input, and a wrong password and an unknown
        /// user give the same message.
        /// </summary>
        public OutputModel changePassword(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);
                PasswordChangeModel pas = JsonConvert.DeserializeObject<PasswordChangeModel>(ss);
                pas.Password = Secure.APPtoDB(pas.Password);
                tblM_User u = db.tblM_User.Where(p => p.UserID == pas.UserID && p.Password == pas.Password).FirstOrDefault();
                if (u != null)
                {
                    pas.NewPassword = Secure.APPtoDB(pas.NewPassword);
                    u.Password = pas.NewPassword;
                    db.SaveChanges();
                    op.Message = "Success change password";
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Your current password is wrong.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel changePhoto(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);

                tblM_User u = JsonConvert.DeserializeObject<tblM_User>(ss);

                tblM_User us = db.tblM_User.Where(p => p.UserID == u.UserID).FirstOrDefault();
                if (us != null)
                {
                    us.ImageURL = u.ImageURL;
                    us.ThumbnailURL = u.ThumbnailURL;
                    db.SaveChanges();
                    op.Message = "Sukses ganti photo";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(us, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "User id tidak ditemukan";
                    op.Data = null;
                    op.Status = "failed";
                }

            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Checks that the new number is free and the password is right. It then sends a "CHANGE
        /// PHONE" code through getOTP to the new number in stored form, with the SMS choice keyed
        /// by the account's country rather than the new calling code.
        /// </summary>
        public OutputModel changePhone(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);
                PhoneChangeModel phone = JsonConvert.DeserializeObject<PhoneChangeModel>(ss);

                if (!checkPhone(phone.NewCallingCode, phone.NewPhone))
                {
                    op.Message = "Your new phone number is registered.";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }
                phone.Password = Secure.APPtoDB(phone.Password);
                tblM_User u = db.tblM_User.Where(p => p.UserID == phone.UserID && p.Password == phone.Password).FirstOrDefault();
                if (u != null)
                {
                    OutputModel otp = getOTP(u.CountryID.Value, phone.UserID, formatPhone(phone.NewCallingCode, phone.NewPhone), "CHANGE PHONE");
                    op.Data = otp.Data;
                    // getOTP sets Data only when a code was issued, so null here means a refusal
                    // or error whose message and status are passed on.
                    if (op.Data != null)
                    {
                        op.Message = "Verify your new phone number first";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = otp.Message;
                        op.Status = otp.Status;
                    }
                }
                else
                {
                    op.Message = "Your password is wrong.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Completes a phone change only with an unverified, unexpired "CHANGE PHONE" code row
        /// matching user, session and code, and only if the new number is still free, since another
        /// account may have taken it after the code was issued. The code row and the new phone are
        /// saved together, and the response asks the user to log in again.
        /// </summary>
        public OutputModel verifyChangePhone(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                ss = Secure.DecryptAPP(ss);
                PhoneChangeModel ur = JsonConvert.DeserializeObject<PhoneChangeModel>(ss);
                tblT_User_OTP otp = db.tblT_User_OTP.Where(p => p.UserID == ur.UserID && p.ID == ur.Session && p.Code == ur.OTP && p.Request == "CHANGE PHONE" && p.isVerify != 1).FirstOrDefault();
                if (otp != null)
                {
                    if (otp.DateExpired < System.DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else if (!checkPhone(ur.NewCallingCode, ur.NewPhone))
                    {
                        op.Message = "Your new phone number is registered.";
                        op.Status = "failed";
                    }
                    else
                    {
                        otp.isVerify = 1;
                        tblM_User u = db.tblM_User.Where(p => p.UserID == ur.UserID).FirstOrDefault();
                        u.Phone = formatPhone(ur.NewCallingCode, ur.NewPhone);
                        db.SaveChanges();
                        op.Message = "Success change your phone number and you need to login first.";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(u, Newtonsoft.Json.Formatting.None));
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = "Your OTP is wrong.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Checks a PIN sent doubly wrapped: the outer payload is decrypted, and the PIN field
        /// inside is decrypted again before comparing with the stored PIN. Banned accounts are
        /// refused before any comparison. Each wrong PIN writes a tblH_User_PIN_Lock row; once the
        /// last 30 minutes hold 10 or more such rows for the user, counting the one just written,
        /// the account is banned and deactivated.
        /// </summary>
        public OutputModel validatePIN(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string d = Secure.DecryptAPP(ss);

                tblM_User u = JsonConvert.DeserializeObject<tblM_User>(d);

                tblM_User us = db.tblM_User.Where(p => p.UserID == u.UserID).FirstOrDefault();

                if (us != null)
                {
                    //check if account banned
                    if (us.isBanned == 1) { op.Message = "Your account is locked. Please contact admin to unlock"; op.Status = "failed"; return op; }

                    string pin = Secure.DecryptAPP(u.PIN); //decrypt pin user
                    if (us.PIN == pin)
                    {
                        op.Message = "Validated";
                        op.Status = "success";
                    }
                    else
                    {
                        // save to log
                        var tuplock = new tblH_User_PIN_Lock();
                        tuplock.ID = Guid.NewGuid().ToString();
                        // The log row keeps the expected PIN through EncryptDB and the entered
                        // value as decrypted from the request.
                        tuplock.PIN = Secure.EncryptDB(us.PIN);
                        tuplock.PINEntered = pin;
                        tuplock.UserID = u.UserID;
                        tuplock.DateCreated = DateTime.Now;
                        db.tblH_User_PIN_Lock.Add(tuplock);
                        db.SaveChanges();

                        op.Message = "Your PIN is wrong";
                        op.Status = "failed";
                        DateTime stime = DateTime.Now.AddMinutes(-30);
                        DateTime etime = DateTime.Now;
                        // The window is the 30 minutes ending now. Nine wrong PINs in the last 20
                        // minutes plus this one make 10 and lock the account, while wrong PINs
                        // older than 30 minutes no longer count.
                        if (db.tblH_User_PIN_Lock.Where(p => p.UserID == u.UserID && (p.DateCreated >= stime && p.DateCreated <= etime)).Count() >= 10)
                        { us.isBanned = 1; us.isActive = 0; tuplock.Param1 = "account locked"; db.SaveChanges(); op.Message = "Your account is locked. Please contact admin to unlock"; op.Status = "failed"; }
                    }
                }
                else
                {
                    op.Message = "No user with that id";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Stores the PIN as decrypted from its inner EncryptAPP layer, replacing any earlier PIN
        /// without asking for it.
        /// </summary>
        public OutputModel setPIN(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string d = Secure.DecryptAPP(ss);

                tblM_User u = JsonConvert.DeserializeObject<tblM_User>(d);

                tblM_User us = db.tblM_User.Where(p => p.UserID == u.UserID).FirstOrDefault();

                if (us != null)
                {
                    us.PIN = Secure.DecryptAPP(u.PIN); //decrypt pin user
                    db.SaveChanges();
                    op.Message = "Success set PIN";
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No user with that id";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Only tests whether a PIN is stored: an empty string counts as set, and only null counts
        /// as missing.
        /// </summary>
        public OutputModel checkPIN(string ss)
        {
            try
            {
                if (ss == null || ss == "") { op.Status = "failed"; op.Message = "General error"; op.Data = null; return op; }
                string d = Secure.DecryptAPP(ss);

                tblM_User u = JsonConvert.DeserializeObject<tblM_User>(d);

                tblM_User us = db.tblM_User.Where(p => p.UserID == u.UserID).FirstOrDefault();

                if (us != null)
                {
                    if (us.PIN != null)
                    {
                        op.Message = "PIN Availlable";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "PIN is not availlable";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "No user with that id";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
