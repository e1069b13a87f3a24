/*
 * Handles the account lifecycle for a mobile client. It covers registration and login with
 * one-time SMS codes, password reset and phone change, plus lookups for balance, user data, KYC
 * status, app version and device registration. Each public method takes a string decrypted by
 * Secure.DecryptAPP into JSON or a bare user ID, and returns an OutputModel whose Status is
 * "success", "failed", "error" or "verify". Register and login write sessions to
 * tblH_User_Register or tblH_User_Login, and the client returns their IDs to verifyRegister or
 * verifyLogin. Password reset and phone change use getOTP rows in tblT_User_OTP instead. A decoded
 * DeviceType of "Android (Virtual Device)" sends each flow into Fraud reporting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.FraudManagement;
using Talberex.Int.Script.PaymentGateway.Indonesia;
using Talberex.Int.Script.SMSGateway;
using Talberex.Sec;
using System;
using System.Linq;
using System.Data.Entity;
using System.Security.Cryptography;

namespace Talberex.Int.Script.Service.v2
{
    public class UserV2 : IUserV2
    {
        /// <summary>
        /// One Entity Framework context per UserV2 instance, used by every method. SaveChanges
        /// writes every pending tracked change, so entities added or edited earlier in a call are
        /// committed together by the next SaveChanges. This includes the early-return
        /// virtual-device paths.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        FraudManagementEntities dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD);
        /// <summary>
        /// A single result object that public methods fill and return. The exception is
        /// forgotPassword's found-user path, which returns getOTP's own object. Fields a call does
        /// not assign keep whatever an earlier call on this instance set.
        /// </summary>
        OutputModel op = new OutputModel();

        /// <summary>
        /// Fraud reporter used on virtual-device paths. Each call passes only a user ID.
        /// </summary>
        Fraud fr = new Fraud();

        /// <summary>
        /// Returns true when the number is free, meaning no vw_User row has both this calling code
        /// and the normalized phone. Example: cc "62" and ph "0812345" look up Phone "62812345"
        /// with CallingCode "62". An empty ph throws inside formatPhone.
        /// </summary>
        private bool checkPhone(string cc, string ph)
        {
            string phone = formatPhone(cc, ph);

            var val = db.vw_User.Where(p => p.Phone == phone && p.CallingCode == cc).FirstOrDefault();

            if (val == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when no vw_User row has this email. Matching is the database's equality;
        /// the code does no trimming or case folding.
        /// </summary>
        private bool checkEmail(string email)
        {
            var val = db.vw_User.Where(p => p.Email == email).FirstOrDefault();

            if (val == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the stored phone form: the calling code followed by the local number, with one
        /// leading '0' dropped. Example: cc "62" with "08123" or "8123" both give "628123".
        /// "008123" gives "6208123", because only the first zero is removed. ph must be non-empty,
        /// since ph[0] throws on "".
        /// </summary>
        private string formatPhone(string cc, string ph)
        {
            string phOut = cc;
            int incr = 0;
            char first = ph[0];

            if (first == '0')
            {
                incr = 1;
            }

            for (int i = incr; i < ph.Length; i++)
            {
                phOut += ph[i];
            }
            return phOut;
        }

        /// <summary>
        /// Returns a uniform cryptographic random integer in [0, max) by rejection sampling. Four
        /// random bytes form a uint, and raw values at or above limit are drawn again. max must be
        /// positive, because zero causes a division by zero.
        /// </summary>
        private static int nextSecure(int max)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buf = new byte[4];
                // The limit is the largest multiple of max that fits in a uint. Example: for max
                // 1000000, uint.MaxValue % max is 967295, so limit is 4294000000. Each result from
                // 0 to 999999 then comes from exactly 4294 raw values.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
                uint v;
                do
                {
                    rng.GetBytes(buf);
                    v = BitConverter.ToUInt32(buf, 0);
                } while (v >= limit);
                // v is below a whole multiple of max, so the modulo favours no residue.
                return (int)(v % (uint)max);
            }
        }

        /// <summary>
        /// Serializes a session for the client with its Code property removed, so the stored OTP is
        /// not sent back. Removing a property that is absent has no effect.
        /// </summary>
        private static string serializeWithoutCode(object record)
        {
            JObject data = JObject.FromObject(record);
            data.Remove("Code");
            return data.ToString(Formatting.None);
        }

        public void otp(OTPModel r) { }
        public void vwuser(vw_User r) { }

        /// <summary>
        /// The payload's Hash is itself an encrypted JSON login-log row carrying device details
        /// such as DeviceType. If the JSON is the literal null, the result is null, and the
        /// caller's next property access throws into its catch block.
        /// </summary>
        private tblH_User_Login decodeUserLogin(string hash)
        {
            string textOut = Secure.DecryptAPP(hash);
            return JsonConvert.DeserializeObject(textOut, typeof(tblH_User_Login)) as tblH_User_Login;
        }

        /// <summary>
        /// Same decoding as decodeUserLogin, for the registration-log row used by register,
        /// resendRegisterOtp and verifyRegister.
        /// </summary>
        private tblH_User_Register decodeUserRegister(string hash)
        {
            string textOut = Secure.DecryptAPP(hash);
            return JsonConvert.DeserializeObject(textOut, typeof(tblH_User_Register)) as tblH_User_Register;
        }

        /// <summary>
        /// Creates a tblT_User_OTP row and texts its code, returning a new OutputModel rather than
        /// op. On success, Data is OTPModel JSON whose Session is the row ID. verifyForgotPassword
        /// and verifyChangePhone match that Session together with user, code and request type.
        /// </summary>
        private OutputModel getOTP(long cid, string userid, string phone, string request)
        {
            OutputModel o = new OutputModel();

            try
            {
                // Counts this user's OTP rows dated today for every request type. Both sides of
                // the comparison use the server-local date.
                var sentToday = db.tblT_User_OTP.Where(p => p.UserID == userid && DbFunctions.TruncateTime(p.DateCreated) == DbFunctions.TruncateTime(DateTime.Today)).Count();
                
                // Allows at most three codes per user per day. Example: after three sends today,
                // sentToday is 3 and further requests are refused until the date changes.
                if (sentToday < 3)
                {
                    // Produces a six-digit code with leading zeros kept; for example, 4821 becomes
                    // "004821".
                    string otp = nextSecure(1000000).ToString("000000");

                    // An SMS is sent only for country IDs 133 and 103, both through senOTPMY. For
                    // any other cid the row is still saved and success is returned, but no message
                    // goes out.
                    if(cid == 133)
                    {
                        SMSGateway.SMSGateway.senOTPMY(phone, otp);
                    }
                    else if (cid == 103)
                    {
                        SMSGateway.SMSGateway.senOTPMY(phone, otp);
                    }

                    tblT_User_OTP otpRow = new tblT_User_OTP();
                    otpRow.ID = Guid.NewGuid().ToString();
                    otpRow.UserID = userid;
                    otpRow.Code = otp;
                    otpRow.DateCreated = DateTime.Now;
                    // Stored upper-cased; the verify methods compare against "FORGOT PASSWORD" and
                    // "CHANGE PHONE" exactly.
                    otpRow.Request = request.ToUpper();
                    // These codes stay valid for 30 minutes, while register and login sessions
                    // expire after 15.
                    otpRow.DateExpired = otpRow.DateCreated.Value.AddMinutes(30);
                    otpRow.isVerify = 0;

                    db.tblT_User_OTP.Add(otpRow);

                   

                    db.SaveChanges();

                    OTPModel otpSession = new OTPModel();
                    otpSession.Session = otpRow.ID;
                    otpSession.UserID = userid;
                    otpSession.DateCreated = otpRow.DateCreated.Value;
                    otpSession.DateExpired = otpRow.DateExpired.Value;
                    otpSession.Phone = phone;

                    o.Status = "success";
                    o.Data = JsonConvert.SerializeObject(otpSession);
                    o.Message = "Success create OTP";
                }
                else
                {
                    o.Status = "failed";
                    o.Data = null;
                    o.Message = "You already request OTP for 3 times today. Please try again tomorrow";
                }

            }
            catch (Exception e)
            {
                // On any exception Status is "error" and Data stays null on this fresh object.
                // changePhone relies on that null Data to detect failure.
                o.Message = e.Message;
                o.Status = "error";
            }

            return o;
        }

        /// <summary>
        /// Registration step one. It rejects a phone or email already in use, then creates an
        /// inactive, unverified tblM_User and a 15-minute tblH_User_Register session with a new
        /// OTP, and texts the code. The client later sends the session ID and the typed code to
        /// verifyRegister.
        /// </summary>
        public OutputModel register(string ss)
        {
            try
            {
                // Missing or empty input gets a generic failure before any decryption is
                // attempted.
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                // The payload is vw_User-shaped JSON with CallingCode, Phone, Email, Name,
                // Password and Hash. A deserialization failure or null result ends in the catch
                // block with Status "error".
                vw_User val = JsonConvert.DeserializeObject(ss, typeof(vw_User)) as vw_User;

                // The checks run phone first, so a payload whose phone and email are both taken
                // reports only the phone.
                if (!checkPhone(val.CallingCode, val.Phone))
                {
                    op.Message = "Nomor ponsel tersebut sudah terdaftar";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                if (!checkEmail(val.Email))
                {
                    op.Message = "Alamat email tersebut sudah terdaftar";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                // Session built from the decoded Hash. Its ID, flag, timestamps and code are then
                // set server-side, replacing any values the client put in them.
                var userReg = decodeUserRegister(val.Hash);
                userReg.ID = Guid.NewGuid().ToString();
                userReg.isVerify = 0;
                userReg.DateCreated = DateTime.Now;
                userReg.DateExpired = userReg.DateCreated.Value.AddMinutes(15);

                string otp = nextSecure(1000000).ToString("000000");
                userReg.Code = otp;

                // Replaced below by the newly generated user's ID.
                userReg.UserID = val.UserID;
                tblM_User u = new tblM_User();
                u.UserID = Guid.NewGuid().ToString();
                u.Name = val.Name;
                // Takes the first tblM_Country row with the same calling code. When there is none,
                // FirstOrDefault yields the default of the column's type.
                u.CountryID = db.tblM_Country.Where(p => p.CallingCode == val.CallingCode).Select(p => p.CountryID).FirstOrDefault();
                // Stored in the form Secure.APPtoDB returns. changePassword and changePhone
                // compare against the same transform.
                u.Password = Secure.APPtoDB(val.Password);
                // The normalized form that login, forgotPassword and resendRegisterOtp search for.
                u.Phone = formatPhone(val.CallingCode, val.Phone);
                u.Email = val.Email;
                u.isActive = 0;
                u.isVerified = 0;
                u.isBanned = 0;
                u.DateJoin = DateTime.Now;
                // Only tracked at this point. Whichever SaveChanges below runs creates the user
                // row, on the fraud path as well as the normal one.
                db.tblM_User.Add(u);

                userReg.UserID = u.UserID;

                //klo virtual device
                if (userReg.DeviceType == "Android (Virtual Device)")
                {                    
                    // A virtual-device registration is reported to Fraud. The session is saved
                    // with marker text in Code instead of an OTP, the new user row is committed
                    // with it, and no SMS is sent.
                    fr.fraudDetectedRegister(userReg.UserID);
                    userReg.Code = "Fraud Register Detected";

                    db.tblH_User_Register.Add(userReg);
                    db.SaveChanges();
                    op.Message = "Anda tidak diperbolehkan mendaftar menggunakan perangkat ini";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                db.tblH_User_Register.Add(userReg);

                db.SaveChanges();

                // Sent after both rows are committed. If sending throws, the user and session stay
                // saved and the call reports "error".
                SMSGateway.SMSGateway.senOTPMY(u.Phone, otp);
                op.Message = "Sukses menambahkan user baru. Silahkan verifikasi nomor ponsel Anda terlebih dahulu.";
                // Data is the session without Code; verifyRegister expects its ID back.
                op.Data = serializeWithoutCode(userReg);
                op.Status = "success";

                return op;
                
            }
            catch (Exception e)
            {
                op.Data = null;
                op.Message = e.Message;
                op.Status = "error";

                return op;
            }
        }

        /// <summary>
        /// Issues a fresh registration session and OTP for an existing user found by phone, leaving
        /// earlier sessions in place. verifyRegister looks up one session by ID, so the client must
        /// use the ID returned here for this code.
        /// </summary>
        public OutputModel resendRegisterOtp(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                
                vw_User val = JsonConvert.DeserializeObject(ss, typeof(vw_User)) as vw_User;

                // Session fields are set server-side exactly as in register.
                var userReg = decodeUserRegister(val.Hash);
                userReg.ID = Guid.NewGuid().ToString();
                userReg.isVerify = 0;
                userReg.DateCreated = DateTime.Now;
                userReg.DateExpired = userReg.DateCreated.Value.AddMinutes(15);

                string otp = nextSecure(1000000).ToString("000000");
                userReg.Code = otp;

                userReg.UserID = val.UserID;

                // The user is matched by normalized phone only, without the calling-code filter
                // checkPhone applies. If no user has that phone, user is null and the next line
                // throws, giving "error".
                string phone = formatPhone(val.CallingCode, val.Phone);
                var user = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();

                userReg.UserID = user.UserID;

                //klo virtual device
                if (userReg.DeviceType == "Android (Virtual Device)")
                {
                    // Same virtual-device handling as register: reported, marker stored, no SMS.
                    fr.fraudDetectedRegister(userReg.UserID);
                    userReg.Code = "Fraud Register Detected";

                    db.tblH_User_Register.Add(userReg);
                    db.SaveChanges();
                    op.Message = "Anda tidak diperbolehkan mendaftar menggunakan perangkat ini";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                db.tblH_User_Register.Add(userReg);

                db.SaveChanges();

                // Sent after the new session is committed.
                SMSGateway.SMSGateway.senOTPMY(phone, otp);
                op.Message = "Sukses mengirim OTP. Silahkan verifikasi nomor ponsel Anda terlebih dahulu.";
                op.Data = serializeWithoutCode(userReg);
                op.Status = "success";

                return op;

            }
            catch (Exception e)
            {
                op.Data = null;
                op.Message = e.Message;
                op.Status = "error";

                return op;
            }
        }

        /// <summary>
        /// Login step one. It finds the user by normalized phone, records a 15-minute
        /// tblH_User_Login session with a new OTP, and texts it; verifyLogin finishes with the
        /// session ID and code. Banned accounts fail. Unverified accounts get a registration code
        /// instead, with Status "verify".
        /// </summary>
        public OutputModel login(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                vw_User val = JsonConvert.DeserializeObject(ss, typeof(vw_User)) as vw_User;
                string phone = formatPhone(val.CallingCode, val.Phone);
                // The lookup uses only the normalized phone.
                var u = db.vw_User.Where(p => p.Phone == phone).FirstOrDefault();

                if (u != null)
                {
                    var login = decodeUserLogin(val.Hash);

                    // ID, flag, timestamps and code are set server-side over the decoded values.
                    login.ID = Guid.NewGuid().ToString();
                    login.isVerify = 0;
                    login.DateCreated = DateTime.Now;
                    login.DateExpired = login.DateCreated.Value.AddMinutes(15);

                    string otp = nextSecure(1000000).ToString("000000");
                    login.Code = otp;

                    login.UserID = u.UserID;

                    //klo virtual device
                    if (login.DeviceType == "Android (Virtual Device)")
                    {
                        // On a virtual device the attempt is saved with a marker code before the
                        // ban check, so both banned and unbanned accounts leave a row. Only
                        // unbanned ones reach fraudDetectedLogin.
                        login.Code = "Fraud Login Detected";
                        db.tblH_User_Login.Add(login);
                        db.SaveChanges();

                        if(u.isBanned == 1)
                        {
                            op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                            op.Data = null;
                            op.Status = "failed";
                            return op;
                        }

                        fr.fraudDetectedLogin(login.UserID);
                        op.Message = "Anda tidak diperbolehkan login menggunakan perangkat ini";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }


                    // The ban check comes before the verification check, so a banned, unverified
                    // user gets the ban message.
                    if (u.isBanned == 1)
                    {
                        op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    // No login session is saved on this path. getOTP writes a "REGISTER" row using
                    // the user's CountryID and returns its Data, which is null if the daily limit
                    // was hit. CountryID.Value throws when CountryID is null, ending in the catch.
                    if (u.isVerified == 0)
                    {
                        //re-sen otp using phone                    
                        op.Message = "Please verify your phone number first.";
                        op.Data = getOTP(u.CountryID.Value, u.UserID, u.Phone, "REGISTER").Data;
                        op.Status = "verify";

                        return op;
                    }

                    // Unlike register, the SMS goes out before the session row is saved.
                    SMSGateway.SMSGateway.senOTPMY(phone, otp);
                    db.tblH_User_Login.Add(login);

                    db.SaveChanges();
                    op.Message = "Masukkan OTP untuk masuk ke akun Anda";
                    // Data carries the session ID verifyLogin looks up.
                    op.Data = serializeWithoutCode(login);
                    op.Status = "success";

                    return op;
                }

                op.Message = "Nomor HP Anda tidak terdaftar";
                op.Data = null;
                op.Status = "failed";
                return op;
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
                return op;
            }
        }

        /// <summary>
        /// Login step two. It finds the session by ID and logs every attempt as its own
        /// tblH_User_Login row, then checks in order: ban, expiry, already used, attempt count,
        /// code. On a match it marks the session verified and returns the user record.
        /// </summary>
        public OutputModel verifyLogin(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                // Payload holds the session ID, the typed code in Code, and device details in
                // Hash.
                tblH_User_Login val = JsonConvert.DeserializeObject(ss, typeof(tblH_User_Login)) as tblH_User_Login;

                var login = db.tblH_User_Login.Where(p => p.ID == val.ID).FirstOrDefault();

                if (login == null)
                {
                    op.Status = "failed";
                    op.Message = "Sesi OTP Anda tidak ditemukan";
                    op.Data = null;
                    return op;
                }

                // The attempt row gets its own ID. Its Code "verify" and its Param1 set to the
                // session ID are what the attempt count below queries.
                var userLogin = decodeUserLogin(val.Hash);
                userLogin.ID = Guid.NewGuid().ToString();
                userLogin.DateCreated = DateTime.Now;

                userLogin.UserID = login.UserID;

                userLogin.Code = "verify";
                userLogin.Param1 = login.ID;

                // If no vw_User row matches, user is null and the ban checks throw into the catch.
                var user = db.vw_User.Where(p => p.UserID == login.UserID).FirstOrDefault();

                // A virtual-device attempt is saved with a Param2 marker, so it also counts toward
                // the limit. Banned users get the ban message; others are reported through
                // fraudDetectedVerifyLogin.
                if (userLogin.DeviceType == "Android (Virtual Device)")
                {
                    userLogin.Param2 = "Fraud Verify Login Detected";
                    db.tblH_User_Login.Add(userLogin);
                    db.SaveChanges();

                    if(user.isBanned == 1)
                    {
                        op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    fr.fraudDetectedVerifyLogin(userLogin.UserID);
                    op.Message = "Anda tidak diperbolehkan login menggunakan perangkat ini";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                // Saved before any check, so expired, repeated and wrong-code tries are all logged
                // and counted.
                db.tblH_User_Login.Add(userLogin);
                db.SaveChanges();

                if(user.isBanned == 1)
                {
                    op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                // Server-local time, 15 minutes after login created the session.
                if (login.DateExpired < DateTime.Now)
                {
                    op.Status = "failed";
                    op.Message = "Sesi OTP sudah kadaluarsa, silahkan request OTP lagi";
                    op.Data = null;
                    return op;
                }

                // A session can be used to log in once.
                if (login.isVerify == 1)
                {
                    op.Message = "Already verified";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                // The count includes the attempt just saved. Example: tries one to five give
                // counts 1 to 5 and are compared; the sixth gives 6 and is refused, so at most
                // five codes are checked per session.
                if (db.tblH_User_Login.Where(p => p.Param1 == login.ID && p.Code == "verify").Count() > 5)
                {
                    op.Status = "failed";
                    op.Message = "Terlalu banyak percobaan OTP, silahkan request OTP lagi";
                    op.Data = null;
                    return op;
                }

                // Exact string comparison with the six-digit code stored by login.
                if (login.Code != val.Code)
                {
                    op.Status = "failed";
                    op.Message = "Kode OTP yang Anda masukkan salah";
                    op.Data = null;

                    return op;
                }

                // Only the session's flag changes; the attempt rows remain.
                login.isVerify = 1;
                                
                db.SaveChanges();
                
                // Converted with DBtoAPP for the response after the save.
                user.Password = Secure.DBtoAPP(user.Password);

                op.Message = "Sukses login";
                op.Data = JsonConvert.SerializeObject(user);
                op.Status = "success";
                return op;
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
                return op;
            }
        }

        /// <summary>
        /// Registration step two. It finds the session by ID and logs the attempt, then checks ban,
        /// account already verified, expiry, session reuse and code. On success it activates the
        /// user, adds a zero balance and a virtual account, and commits them in one SaveChanges. No
        /// attempt count is checked here.
        /// </summary>
        public OutputModel verifyRegister(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblH_User_Register val = JsonConvert.DeserializeObject(ss, typeof(tblH_User_Register)) as tblH_User_Register;

                var check = db.tblH_User_Register.Where(p => p.ID == val.ID).FirstOrDefault();
               
                if (check != null)
                {
                    // Attempt row shaped as in verifyLogin: new ID, Code "verify", Param1 set to
                    // the session ID.
                    var userReg = decodeUserRegister(val.Hash);
                    userReg.ID = Guid.NewGuid().ToString();
                    userReg.DateCreated = DateTime.Now;

                    userReg.UserID = check.UserID;

                    userReg.Code = "verify";
                    userReg.Param1 = check.ID;

                    //check banned dan verified
                    var u = db.tblM_User.Where(p => p.UserID == check.UserID).FirstOrDefault();


                    // A virtual-device attempt is saved with a marker. Banned users get the ban
                    // message; others are reported through fraudDetectedVerifyLogin, the same call
                    // verifyLogin uses.
                    if (userReg.DeviceType == "Android (Virtual Device)")
                    {
                        userReg.Param2 = "Fraud Verify Register Detected";
                        db.tblH_User_Register.Add(userReg);

                        db.SaveChanges();

                        if(u.isBanned == 1)
                        {
                            op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                            op.Data = null;
                            op.Status = "failed";
                            return op;
                        }

                        fr.fraudDetectedVerifyLogin(userReg.UserID); 
                        op.Message = "Anda tidak diperbolehkan mendaftar menggunakan perangkat ini";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    // Saved before the checks. If no tblM_User matches, u is null and the ban
                    // check throws into the catch.
                    db.tblH_User_Register.Add(userReg);

                    db.SaveChanges();
                    
                    if(u.isBanned == 1)
                    {
                        op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    // Checked before the session checks. Once any session has verified the
                    // account, every other session gets this message.
                    if (u.isVerified == 1)
                    {
                        op.Message = "Akun Anda sudah terverifikasi, silahkan masuk melalui halaman login";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    // Expires 15 minutes after register or resendRegisterOtp created the session.
                    if (check.DateExpired < DateTime.Now)
                    {
                        op.Status = "failed";
                        op.Message = "Sesi OTP sudah kadaluarsa, silahkan request OTP lagi";
                        op.Data = null;
                        return op;
                    }

                    if (check.isVerify == 1)
                    {
                        op.Message = "Already verified";
                        op.Data = null;
                        op.Status = "failed";
                        return op;
                    }

                    if (check.Code != val.Code)
                    {
                        op.Status = "failed";
                        op.Message = "Kode OTP yang Anda masukkan salah";
                        op.Data = null;

                        return op;
                    }

                    // These changes, plus the balance and virtual-account rows, are committed only
                    // by the SaveChanges below. If the account request or its decoding throws
                    // first, the account stays unverified.
                    check.isVerify = 1;

                    u.isActive = 1;
                    u.DateActivated = DateTime.Now;
                    u.isVerified = 1;
                    u.DateVerified = u.DateActivated.Value;

                    //insert balance wallet
                    tblM_User_Balance b = new tblM_User_Balance();
                    b.UserID = u.UserID;
                    // Balance and hold are both stored through Secure.EncryptDB starting from "0";
                    // getBalance converts Balance back with DBtoAPP.
                    b.Balance = Secure.EncryptDB(("0"));
                    b.BalanceHold = Secure.EncryptDB(("0"));
                    b.DateModified = DateTime.Now;
                    // The balance row expires five years after creation.
                    b.DateExpired = DateTime.Now.AddYears(5);

                    db.tblM_User_Balance.Add(b);

                    //insert bni va
                    eCollResponse resultVA = VAIndonesia.createBNIVA(u.Name, u.Phone, u.UserID);

                    if (resultVA != null)
                    {
                        // The response data is decoded with the client ID and key from KeyModel,
                        // then read as JSON for virtual_account. A null result throws at the
                        // VANumber assignment, so nothing from this step is committed.
                        eCollCreateResponse resultBNI = JsonConvert.DeserializeObject(Secure.BNIECollDecrypt(resultVA.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY), typeof(eCollCreateResponse)) as eCollCreateResponse;

                        tblM_User_VA uva = new tblM_User_VA();

                        uva.UserID = u.UserID;
                        uva.isActive = 1;
                        // Payment method is found by upper-cased name. If none matches, the column
                        // type's default is stored.
                        uva.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").Select(p => p.PaymentMethodID).FirstOrDefault();

                        uva.VAID = Guid.NewGuid().ToString();
                        uva.VANumber = resultBNI.virtual_account;
                        uva.VAAccountHolder = u.Name;
                        uva.DateCreated = DateTime.Now;
                        uva.DateModified = uva.DateCreated;

                        db.tblM_User_VA.Add(uva);
                    }

                    // The single commit for verification, activation, balance and virtual account.
                    db.SaveChanges();


                    // Re-read from vw_User after the commit, so it reflects activation. Password
                    // is converted from the stored value for the response.
                    var userOut = db.vw_User.Where(p => p.UserID == u.UserID).FirstOrDefault();
                    userOut.Password = Secure.DBtoAPP(u.Password);
                    b.Balance = Secure.DBtoAPP(b.Balance);

                    op.Message = "Success verify";
                    op.Data = JsonConvert.SerializeObject(userOut);
                    op.Status = "success";

                }
                else
                {
                    // Data is not assigned on this path.
                    op.Message = "Sesi OTP Anda tidak ditemukan";
                    op.Status = "failed";
                }
                return op;
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
                return op;
            }
        }

        /// <summary>
        /// Re-syncs the virtual account holder name with the user's current name. phone must be in
        /// the stored normalized form. A non-null update response leads to VAAccountHolder being
        /// set on the user's row for the same payment method verifyRegister uses. Every exception
        /// is caught and discarded, and the method returns nothing.
        /// </summary>
        public void changeBNIVAName(string phone)
        {
            try
            {
                var u = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();

                if (u != null)
                {
                    eCollResponse resultV = VAIndonesia.updateBNIVAName(u.Name, u.Phone);

                    if (resultV != null)
                    {
                        var result = JsonConvert.DeserializeObject(Secure.BNIECollDecrypt(resultV.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY), typeof(eCollCreateResponse)) as eCollCreateResponse;

                        var paymethod = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").Select(p => p.PaymentMethodID).FirstOrDefault();

                        // With no matching row, uva is null and the next line throws into the
                        // empty catch, so nothing is saved.
                        var uva = db.tblM_User_VA.Where(p => p.UserID == u.UserID && p.PaymentMethodID == paymethod).FirstOrDefault();

                        uva.VAAccountHolder = u.Name;
                        uva.DateModified = DateTime.Now;

                        db.SaveChanges();
                    }
                }
            }
            catch(Exception e) { }
        }
        
        public void balanceModel(tblM_User_Balance b) { }
        /// <summary>
        /// The decrypted payload is the user ID itself, not JSON. Balance is converted with DBtoAPP
        /// before serializing, while BalanceHold goes out in its stored form.
        /// </summary>
        public OutputModel getBalance(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);                
                string uid = ss;

                tblM_User_Balance bal = db.tblM_User_Balance.Where(p => p.UserID == uid).FirstOrDefault();

                if (bal != null)
                {
                    // Conversion applies only to Balance on the tracked entity; nothing here saves
                    // it.
                    bal.Balance = Secure.DBtoAPP(bal.Balance);

                    op.Message = "Success get balance";
                    op.Data = JsonConvert.SerializeObject(bal);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Your user id is not found.";
                    op.Status = "failed";
                }

            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Sends a password-reset code to a registered number. The phone is normalized and looked
        /// up, then getOTP issues a "FORGOT PASSWORD" code. Its Session is what
        /// verifyForgotPassword expects.
        /// </summary>
        public OutputModel forgotPassword(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                ForgotPasswordModel fpVal = JsonConvert.DeserializeObject(ss, typeof(ForgotPasswordModel)) as ForgotPasswordModel;

                fpVal.Phone = formatPhone(fpVal.CallingCode, fpVal.Phone);

                var user = db.tblM_User.Where(p => p.Phone == fpVal.Phone).FirstOrDefault();
                if (user != null)
                {
                    // Returns getOTP's own object, with its daily-limit or error outcome. The
                    // user's CountryID decides whether an SMS is sent, and a null CountryID throws
                    // here, ending in the catch.
                    return getOTP(user.CountryID.Value, user.UserID, user.Phone, "FORGOT PASSWORD");
                }
                else
                {
                    op.Message = "Nomor ponsel tersebut tidak terdaftar";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Password reset step two. It needs the session, user ID and code from the reset request,
        /// plus the new password.
        /// </summary>
        public OutputModel verifyForgotPassword(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                PasswordForgotModel fpfModel = JsonConvert.DeserializeObject(ss, typeof(PasswordForgotModel)) as PasswordForgotModel;

                // One query matches user, session, code, request type and unused flag. A wrong
                // code, wrong session, other request type or already-used code all fall to the
                // same "wrong" message.
                var otp = db.tblT_User_OTP.Where(p => p.UserID == fpfModel.UserID && p.ID == fpfModel.Session && p.Code == fpfModel.OTP && p.Request == "FORGOT PASSWORD" && p.isVerify != 1).FirstOrDefault();

                if (otp != null)
                {
                    // Expires 30 minutes after getOTP created the row.
                    if (otp.DateExpired < DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else
                    {
                        otp.isVerify = 1;

                        var user = db.tblM_User.Where(p => p.UserID == fpfModel.UserID).FirstOrDefault();

                        user.Password = Secure.APPtoDB(fpfModel.Password);

                        db.SaveChanges();

                        // Converted only after the save, so the database keeps the APPtoDB form
                        // while the response carries the DBtoAPP form.
                        user.Password = Secure.DBtoAPP(user.Password);

                        op.Message = "Sukses setel ulang password Anda. Silahkan login terlebih dahulu.";
                        op.Data = JsonConvert.SerializeObject(user);
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = "Your OTP is wrong.";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Reports KYC status from the newest tblM_User_KYC row by DateRegistered: both flags 0
        /// gives "on review", rejected gives "rejected", approved gives "verified", and no row
        /// gives "not verified". Both flags set to 1 match no branch, so Data is not assigned while
        /// Status is still "success".
        /// </summary>
        public OutputModel getUserStatus(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                string uid = ss;

                // Take(1) limits the query to the newest row, and FirstOrDefault gives null when
                // the user has none.
                var kyc = db.tblM_User_KYC.Where(p => p.UserID == uid).OrderByDescending(x => x.DateRegistered).Take(1).ToList().FirstOrDefault();

                if (kyc != null)
                {
                    if (kyc.isApproved == 0 && kyc.isRejected == 0)
                    {
                        op.Data = "on review";
                    }
                    else if (kyc.isApproved == 0 && kyc.isRejected == 1)
                    {
                        op.Data = "rejected";
                    }
                    else if (kyc.isApproved == 1 && kyc.isRejected == 0)
                    {
                        op.Data = "verified";
                    }
                    op.Message = "Success get user status";
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Success get user status";
                    op.Data = "not verified";
                    op.Status = "success";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Returns the first tblM_Version row whose OS equals the payload's OS, as JSON in Data.
        /// The OS text is echoed in Message either way.
        /// </summary>
        public OutputModel getVersion(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblM_Version val = JsonConvert.DeserializeObject(ss, typeof(tblM_Version)) as tblM_Version;

                var ver = db.tblM_Version.Where(p => p.OS == val.OS).FirstOrDefault();

                if(ver != null)
                {
                    op.Data = JsonConvert.SerializeObject(ver);
                    op.Message = "Success get version of " + val.OS;
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed get version of " + val.OS;
                    op.Status = "failed";
                }
            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Registers each (UserID, DeviceID) pair once. A new pair adds the deserialized payload
        /// itself as the entity, with isActive 1 and DateAdded now. An existing pair returns
        /// "failed" with no change.
        /// </summary>
        public OutputModel checkDevice(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblM_User_Device val = JsonConvert.DeserializeObject(ss, typeof(tblM_User_Device)) as tblM_User_Device;

                // Every other column of a new device row comes straight from the payload.
                var device = db.tblM_User_Device.Where(p => p.UserID == val.UserID && p.DeviceID == val.DeviceID).FirstOrDefault();

                if (device == null)
                {
                    val.isActive = 1;
                    val.DateAdded = DateTime.Now;
                    db.tblM_User_Device.Add(val);

                    db.SaveChanges();

                    op.Message = "Success add device";
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Device already registered";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// The decrypted payload is the user ID. The matching vw_User row is returned as stored.
        /// </summary>
        public OutputModel getUser(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                string userid = ss;

                var user = db.vw_User.Where(p => p.UserID == userid).FirstOrDefault();

                if(user != null)
                {
                    op.Message = "SUkses dapatkan data user";
                    op.Data = JsonConvert.SerializeObject(user);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "User id tidak ditemukan";
                    op.Data = null;
                    op.Status = "failed";
                }
            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Changes the password after checking the current one against the stored value.
        /// </summary>
        public OutputModel changePassword(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                PasswordChangeModel pas = JsonConvert.DeserializeObject(ss, typeof(PasswordChangeModel)) as PasswordChangeModel;

                // The current password is transformed and matched inside the query, so the lookup
                // succeeds only if APPtoDB gives the stored value for the same input. An unknown
                // user and a wrong password get the same message.
                pas.Password = Secure.APPtoDB(pas.Password);

                var user = db.tblM_User.Where(p => p.UserID == pas.UserID && p.Password == pas.Password).FirstOrDefault();

                if(user != null)
                {
                    // Stored with the same transform register uses.
                    pas.NewPassword = Secure.APPtoDB(pas.NewPassword);
                    user.Password = pas.NewPassword;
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
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Replaces both image URLs with the payload's values and returns the updated user row.
        /// </summary>
        public OutputModel changePhoto(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblM_User val = JsonConvert.DeserializeObject(ss, typeof(tblM_User)) as tblM_User;

                var user = db.tblM_User.Where(p => p.UserID == val.UserID).FirstOrDefault();

                if(user != null)
                {
                    // Assigned as sent, so a field missing from the payload becomes null.
                    user.ImageURL = val.ImageURL;
                    user.ThumbnailURL = val.ThumbnailURL;
                    db.SaveChanges();

                    op.Message = "Sukses ganti photo";
                    op.Data = JsonConvert.SerializeObject(user);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "User id tidak ditemukan";
                    op.Data = null;
                    op.Status = "failed";
                }
            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Phone change step one. It sends a "CHANGE PHONE" code to the new number after checking
        /// the current password.
        /// </summary>
        public OutputModel changePhone(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                PhoneChangeModel phVal = JsonConvert.DeserializeObject(ss, typeof(PhoneChangeModel)) as PhoneChangeModel;

                // Checked before the password check, so a taken number is reported even when the
                // password is wrong.
                if (!checkPhone(phVal.NewCallingCode, phVal.NewPhone))
                {
                    op.Message = "Your new phone number is registered.";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                phVal.Password = Secure.APPtoDB(phVal.Password);
                
                var user = db.tblM_User.Where(p => p.UserID == phVal.UserID && p.Password == phVal.Password).FirstOrDefault();

                if(user != null)
                {                    
                    // The SMS goes to the new normalized number. Whether it is sent depends on the
                    // user's current CountryID, not the new calling code.
                    var otpD = getOTP(user.CountryID.Value, phVal.UserID, formatPhone(phVal.NewCallingCode, phVal.NewPhone), "CHANGE PHONE");
                    op.Data = otpD.Data;
                    // getOTP sets Data only on success, so null Data means the daily limit or an
                    // error. Its Message and Status are then passed through.
                    if (op.Data != null)
                    {
                        op.Message = "Verify your new phone number first";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = otpD.Message;
                        op.Status = otpD.Status;
                    }

                }
                else
                {
                    op.Message = "Your password is wrong.";
                    op.Status = "failed";
                }

            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Phone change step two. It finds an unused "CHANGE PHONE" row matching user, session and
        /// code, and rejects it if expired. It then checks the new number again, since another
        /// account may have registered it after step one. On success it marks the code used and
        /// writes the number in one save.
        /// </summary>
        public OutputModel verifyChangePhone(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                PhoneChangeModel phVal = JsonConvert.DeserializeObject(ss, typeof(PhoneChangeModel)) as PhoneChangeModel;
                
                // Wrong code, wrong session and already-used code all give the same "wrong"
                // message.
                var otp = db.tblT_User_OTP.Where(p => p.UserID == phVal.UserID && p.ID == phVal.Session && p.Code == phVal.OTP && p.Request == "CHANGE PHONE" && p.isVerify != 1).FirstOrDefault();

                if (otp != null)
                {
                    if (otp.DateExpired < DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else if (!checkPhone(phVal.NewCallingCode, phVal.NewPhone))
                    {
                        op.Message = "Your new phone number is registered.";
                        op.Status = "failed";
                    }
                    else
                    {
                        // Marked used only on this success path, so an expired or taken-number
                        // attempt leaves the code usable until it expires.
                        otp.isVerify = 1;
                        var user = db.tblM_User.Where(p => p.UserID == phVal.UserID).FirstOrDefault();

                        // The number written comes from this request's payload, normalized like
                        // register's stored form.
                        user.Phone = formatPhone(phVal.NewCallingCode, phVal.NewPhone);

                        db.SaveChanges();

                        op.Message = "Success change your phone number and you need to login first.";
                        op.Data = JsonConvert.SerializeObject(user);
                        op.Status = "success";

                    }
                }
                else
                {
                    op.Message = "Your OTP is wrong.";
                    op.Status = "failed";
                }
            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }
    }
}
