/*
 * Runs the account service behind IUser through one Entity Framework context: registration with
 * duplicate checks, login, OTP issue and check for registration, password reset and phone change,
 * balance, KYC status, app version, device, profile, and virtual account setup through
 * VAIndonesia. Phone numbers pass through formatPhone before they are stored or looked up, so
 * stored and queried forms match. The OTP flow has two calls: getOTP writes a tblT_User_OTP row
 * and returns its ID as Session, and a later verify call must send back the same UserID, Session,
 * Code and request type. Most public methods write Status, Message and Data (usually JSON) into
 * the shared op field and return it.
 */
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PaymentGateway.Indonesia;
using Talberex.Int.Script.SMSGateway;
using Newtonsoft.Json;
using Talberex.Sec;
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Web;

namespace Talberex.Int.Script.Service
{
    public class User : IUser
    {
        /// <summary>
        /// One context per User instance, used by every query and SaveChanges in the class.
        /// Entities loaded by one method stay tracked, so a SaveChanges in any later method on the
        /// same instance also writes pending changes left on them.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object. Each method that uses it overwrites only some of its properties
        /// before returning it. A property a branch does not set keeps the value left by an earlier
        /// call on the same instance.
        /// </summary>
        OutputModel op = new OutputModel();

        /// <summary>
        /// Returns true when the number is free and false when a vw_User row already has it. The
        /// caller's number is normalised first so it matches the stored form, and the row's
        /// CallingCode must also equal cc.
        /// </summary>
        private bool checkPhone(string cc, string ph)
        {
            string phone = formatPhone(cc, ph);

            // The phone is compared in its formatted form, for example cc "62" and ph "0812"
            // compare as "62812".
            var cek = db.vw_User.Where(p => p.Phone == phone && p.CallingCode == cc).FirstOrDefault();
            if (cek == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when no vw_User row has this exact email. The comparison runs in the
        /// database query. Null or empty input is not checked here.
        /// </summary>
        private bool checkEmail(string email)
        {
            var cek = db.vw_User.Where(p => p.Email == email).FirstOrDefault();
            if (cek == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the stored phone form by putting the calling code in front and dropping one
        /// leading '0'. For example, cc "62" and ph "081234" give "6281234", while "0081234" gives
        /// "62081234" because only one zero is removed. An empty ph throws IndexOutOfRangeException
        /// at v[0], and a null ph throws before that. A number that already starts with its calling
        /// code gets the code twice.
        /// </summary>
        private string formatPhone(string cc, string ph)
        {
            string returnResult = cc;
            char[] v = ph.ToCharArray();

            int first = 0;

            // Only the first character is tested, so the loop starts at index 1 for a single
            // leading zero.
            if (v[0] == '0')
            {
                first = 1;
            }

            for (int i = first; i < ph.Length; i++)
            {
                returnResult = returnResult + v[i];
            }
            return returnResult;
        }

        /// <summary>
        /// Returns a value from 0 to max - 1. It reads four bytes from the cryptographic generator,
        /// turns them into an unsigned integer and reduces that modulo max. A max of 0 throws
        /// DivideByZeroException, and a negative max is cast to a large unsigned divisor.
        /// </summary>
        private static int secureRandom(int max)
        {
            byte[] buffer = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            // For example, a generated uint of 4000004217 with max 1000000 gives 4217.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
        }

        /// <summary>
        /// Creates a virtual account for an existing user and stores its number in tblM_User_VA. If
        /// uid matches no user, data is null, data.Name throws, and the catch returns Status
        /// "error". When VAIndonesia returns null, the method records nothing, and Status still
        /// reads "success", so only Message tells the two outcomes apart.
        /// </summary>
        public OutputModel createBNIVAByUserID(string uid)
        {
            try
            {
                var data = db.tblM_User.Where(p => p.UserID == uid).FirstOrDefault();
                var requestVA = VAIndonesia.createBNIVA(data.Name, data.Phone, data.UserID);

                if (requestVA != null)
                {
                    // The payment method is found by an upper-cased name match. If there is no
                    // such row, FirstOrDefault yields the default of the ID type, and that default
                    // is saved on the VA row.
                    var paymeth = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT")
                        .Select(p => p.PaymentMethodID)
                        .FirstOrDefault();

                    // The gateway's data field is decrypted with the configured client ID and key,
                    // then deserialised. Only virtual_account from the response is stored.
                    var response = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(requestVA.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                    tblM_User_VA VA = new tblM_User_VA();
                    VA.UserID = data.UserID;
                    VA.isActive = 1;
                    VA.PaymentMethodID = paymeth;
                    // VAID is a fresh GUID string, and DateModified starts equal to DateCreated.
                    VA.VAID = Guid.NewGuid().ToString();
                    VA.VANumber = response.virtual_account;
                    VA.VAAccountHolder = data.Name;
                    VA.DateCreated = DateTime.Now;
                    VA.DateModified = VA.DateCreated;
                    db.tblM_User_VA.Add(VA);
                    db.SaveChanges();

                    op.Message = "Sucess create BNI VA for " + data.Name;
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed create BNI VA for " + data.Name;
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
            }
            catch (Exception e)
            {
                // Any exception, from the lookup, the gateway call, decryption or SaveChanges,
                // ends here with Data cleared. Changes already saved before the exception stay
                // saved.
                op.Data = null;
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Calls the gateway's recreate operation for the user but adds no new VA row. It updates
        /// the user's existing row instead. If the user has no tblM_User_VA row, pull is null after
        /// the gateway call was already made, and the method returns Status "error".
        /// </summary>
        public OutputModel recreateBNIVAByUserID(string uid)
        {
            try
            {
                var data = db.tblM_User.Where(p => p.UserID == uid).FirstOrDefault();
                var requestVA = VAIndonesia.recreateBNIVA(data.Name, data.Phone, data.UserID);

                if (requestVA != null)
                {

                    var response = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(requestVA.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                    // Takes the first VA row for the user whatever its payment method.
                    var pull = db.tblM_User_VA.Where(p => p.UserID == uid).FirstOrDefault();
                    pull.DateModified = DateTime.Now;
                    // The response's trx_id is stored in Message. virtual_account is not read on
                    // this path.
                    pull.Message = response.trx_id;
                    db.SaveChanges();

                    op.Message = "Sucess recreate BNI VA for " + data.Name;
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed recreate BNI VA for " + data.Name;
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
            }
            catch (Exception e)
            {
                op.Data = null;
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public void viewUserCountryModel(vw_User_Country r)
        {
        }

        /// <summary>
        /// Returns only countries whose isActive is 1, serialised as a JSON array. An empty result
        /// gives "[]" with Status "success".
        /// </summary>
        public OutputModel countryAvailable()
        {
            try
            {
                var result = db.vw_User_Country.Where(p => p.isActive == 1).ToList();
                op.Message = "Sucess get country available";
                op.Data = JsonConvert.SerializeObject(result);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Data = null;
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Registers an unverified user and immediately issues a REGISTER OTP. The phone check runs
        /// before the email check, so when both are taken only the phone message is returned. The
        /// new user starts inactive, unverified and not banned, and only verify changes that.
        /// </summary>
        public OutputModel register(vw_User use)
        {
            try
            {
                if (!checkPhone(use.CallingCode, use.Phone))
                {
                    op.Message = "Your phone number is registered.";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }
                else if (!checkEmail(use.Email))
                {
                    op.Message = "Your email address is registered.";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                tblM_User user = new tblM_User();
                user.UserID = Guid.NewGuid().ToString();
                user.Name = use.Name;
                // CountryID comes from the first tblM_Country row with this calling code. With no
                // match it is the default of the selected type, and the .Value read at 214 depends
                // on that.
                user.CountryID = db.tblM_Country.Where(p => p.CallingCode == use.CallingCode).Select(p => p.CountryID).FirstOrDefault();
                // The password is kept in the form Secure.APPtoDB produces. login and
                // changePassword compare against this form.
                user.Password = Secure.APPtoDB(use.Password);
                user.Phone = formatPhone(use.CallingCode, use.Phone);
                user.Email = use.Email;
                user.isActive = 0;
                user.isVerified = 0;
                user.isBanned = 0;
                user.DateJoin = DateTime.Now;
                db.tblM_User.Add(user);
                db.SaveChanges();

                op.Message = "Sucess add new user. Plaase verify your phone number first.";
                // The user is saved before the OTP is requested. If getOTP fails, the row stays.
                // Data carries only the OTP session JSON, which the client needs for verify.
                op.Data = getOTP(user.CountryID.Value, user.UserID, user.Phone, "REGISTER").Data;
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Data = null;
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Issues a one-time code unless the user already has three OTP rows dated today. The count
        /// covers all request types together. For example, two earlier rows today allow a third,
        /// and a fourth request gets Status "failed". It uses its own local OutputModel, so callers
        /// receive a separate object from the op field.
        /// </summary>
        public OutputModel getOTP(long cid, string userid, string phone, string request)
        {
            OutputModel op = new OutputModel();

            try
            {
                // DbFunctions.TruncateTime makes the database compare only the date part of
                // DateCreated with today.
                if (db.tblT_User_OTP.Where(p => p.UserID == userid && DbFunctions.TruncateTime(p.DateCreated) == DbFunctions.TruncateTime(DateTime.Today)).Count() < 3)
                {
                    // Six digits are kept with zero padding, so 4217 becomes "004217".
                    string OTP = secureRandom(1000000).ToString("000000");
                    bool smsSent = false;

                    // Only country IDs 133 and 103 send an SMS, and both use the same senOTPMY
                    // call. Any other cid leaves smsSent false.
                    if (cid == 133)
                    {
                        SMSGateway.SMSGateway.senOTPMY(phone, OTP);
                        smsSent = true;
                    }
                    else if (cid == 103)
                    {
                        SMSGateway.SMSGateway.senOTPMY(phone, OTP);
                        smsSent = true;
                    }

                    var otpRow = new tblT_User_OTP();
                    otpRow.ID = Guid.NewGuid().ToString();
                    otpRow.UserID = userid;
                    otpRow.Code = OTP;
                    otpRow.DateCreated = DateTime.Now;
                    // The request type is stored upper-case, because the verify methods match it
                    // against the literals "REGISTER", "FORGOT PASSWORD" and "CHANGE PHONE".
                    otpRow.Request = request.ToUpper();
                    // The code is valid for 30 minutes from creation. The verify methods reject it
                    // only once DateExpired is strictly earlier than now.
                    otpRow.DateExpired = otpRow.DateCreated.Value.AddMinutes(30);
                    otpRow.isVerify = 0;
                    db.tblT_User_OTP.Add(otpRow);
                    db.SaveChanges();

                    OTPModel otpSession = new OTPModel();
                    // If an SMS was sent, the code is left out of the response. If no SMS was
                    // sent, the code itself is returned in the session object.
                    otpSession.OTP = smsSent ? null : OTP;
                    // Session is the OTP row's ID. The verify methods require it together with the
                    // code.
                    otpSession.Session = otpRow.ID;
                    otpSession.UserID = userid;
                    otpSession.DateCreated = otpRow.DateCreated.Value;
                    otpSession.DateExpired = otpRow.DateExpired.Value;
                    otpSession.Phone = phone;

                    op.Status = "success";
                    op.Data = JsonConvert.SerializeObject(otpSession);
                    op.Message = "Success create OTP";
                }
                else
                {
                    op.Status = "failed";
                    op.Data = null;
                    op.Message = "You already request OTP for 3 times today. Please try again tomorrow";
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
        /// Looks a user up by formatted phone only, without the CallingCode condition that
        /// checkPhone uses. It then checks the password, then verification, then the ban flag, in
        /// that order. The ban flag is checked only for verified users, because the unverified
        /// branch comes first.
        /// </summary>
        public OutputModel login(vw_User use)
        {
            try
            {
                use.Password = Secure.APPtoDB(use.Password);
                // use.Password was already replaced with its stored form, so the equality at 298
                // depends on APPtoDB giving the same output for the same input each time.
                string phone = formatPhone(use.CallingCode, use.Phone);

                var cek = db.vw_User.Where(p => p.Phone == phone).FirstOrDefault();

                if (cek != null)
                {
                    if (cek.Password == use.Password)
                    {
                        // An unverified user gets a new REGISTER OTP and Status "verify". That
                        // request counts toward the three-per-day limit. Once the limit is
                        // reached, Data is null on this branch.
                        if (cek.isVerified == 0)
                        {
                            op.Message = "Please verify your phone number first.";
                            op.Data = getOTP(cek.CountryID.Value, cek.UserID, cek.Phone, "REGISTER").Data;
                            op.Status = "verify";
                        }
                        else if (cek.isBanned == 1)
                        {
                            op.Message = "Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support";
                            op.Data = null;
                            op.Status = "failed";
                        }
                        else
                        {
                            // The password is converted back with DBtoAPP on the loaded row before
                            // the row is serialised into Data.
                            cek.Password = Secure.DBtoAPP(cek.Password);

                            op.Message = "Login success";
                            op.Data = JsonConvert.SerializeObject(cek);
                            op.Status = "success";
                        }
                    }
                    else
                    {
                        op.Message = "Password Anda salah";
                        op.Data = null;
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "Nomor HP Anda tidak terdaftar";
                    op.Data = null;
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
        /// Completes registration. It matches the OTP on user, session, code and the "REGISTER"
        /// type, then activates the user, creates the balance row and tries to create a virtual
        /// account.
        /// </summary>
        public OutputModel verify(OTPModel use)
        {
            try
            {
                // Unlike the other verify methods, this query does not exclude used codes. A
                // repeated valid code therefore reaches the "Already verified" branch instead of
                // "Your OTP is wrong."
                var vf = db.tblT_User_OTP.Where(p => p.UserID == use.UserID && p.ID == use.Session && p.Code == use.OTP && p.Request == "REGISTER").FirstOrDefault();

                if (vf != null)
                {
                    // Expiry is checked before the used flag, so an expired code that was already
                    // used reports expiry.
                    if (vf.DateExpired < DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else
                    {
                        // Data is not cleared on the expired and wrong-code branches, so it keeps
                        // whatever op held before.
                        if (vf.isVerify == 1)
                        {
                            op.Message = "Already verified";
                            op.Data = null;
                            op.Status = "failed";
                        }
                        else
                        {
                            vf.isVerify = 1;
                            var pull = db.tblM_User.Where(p => p.UserID == use.UserID).FirstOrDefault();
                            pull.isActive = 1;
                            pull.DateActivated = DateTime.Now;
                            pull.isVerified = 1;
                            pull.DateVerified = pull.DateActivated.Value;

                            // The balance starts at "0" for both Balance and BalanceHold, each
                            // stored through Secure.EncryptDB, and expires five years from now.
                            tblM_User_Balance balance = new tblM_User_Balance();
                            balance.UserID = pull.UserID;
                            balance.Balance = Secure.EncryptDB("0");
                            balance.BalanceHold = Secure.EncryptDB("0");
                            balance.DateModified = DateTime.Now;
                            balance.DateExpired = DateTime.Now.AddYears(5);
                            db.tblM_User_Balance.Add(balance);

                            // A null gateway result skips the VA row but still lets verification
                            // finish. An exception from the gateway or from decryption skips
                            // SaveChanges, so nothing in this branch is stored.
                            var requestVA = VAIndonesia.createBNIVA(pull.Name, pull.Phone, pull.UserID);
                            if (requestVA != null)
                            {
                                var response = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(requestVA.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                                var paymeth = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT")
                                    .Select(p => p.PaymentMethodID)
                                    .FirstOrDefault();

                                tblM_User_VA VA = new tblM_User_VA();
                                VA.UserID = pull.UserID;
                                VA.isActive = 1;
                                VA.PaymentMethodID = paymeth;
                                VA.VAID = Guid.NewGuid().ToString();
                                VA.VANumber = response.virtual_account;
                                VA.VAAccountHolder = pull.Name;
                                VA.DateCreated = DateTime.Now;
                                VA.DateModified = VA.DateCreated;
                                db.tblM_User_VA.Add(VA);
                            }

                            // A single SaveChanges writes the OTP flag, the user update, the
                            // balance row and any VA row together.
                            db.SaveChanges();

                            // The result is re-read from vw_User after saving, and its password is
                            // converted from the stored form before serialising.
                            var verifiedUser = db.vw_User.Where(p => p.UserID == use.UserID).FirstOrDefault();
                            verifiedUser.Password = Secure.DBtoAPP(pull.Password);
                            balance.Balance = Secure.DBtoAPP(balance.Balance);

                            op.Message = "Success verify";
                            op.Data = JsonConvert.SerializeObject(verifiedUser);
                            op.Status = "success";
                        }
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
        /// Pushes the user's current name to the virtual account, then updates VAAccountHolder on
        /// the matching VA row. The phone must already be in stored form, because it is compared as
        /// given. Any exception is caught and discarded, and the method returns nothing, so callers
        /// get no outcome.
        /// </summary>
        public void changeBNIVAName(string phone)
        {
            try
            {
                var data = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();
                if (data != null)
                {
                    var requestVA = VAIndonesia.updateBNIVAName(data.Name, data.Phone);

                    if (requestVA != null)
                    {
                        var response = JsonConvert.DeserializeObject<eCollCreateResponse>(Secure.BNIECollDecrypt(requestVA.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));

                        var paymeth = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT")
                                        .Select(p => p.PaymentMethodID)
                                        .FirstOrDefault();

                        // Only the VA row tied to the looked-up payment method is updated. If
                        // there is no such row, VA is null and the exception is discarded by the
                        // catch.
                        var VA = db.tblM_User_VA.Where(p => p.UserID == data.UserID && p.PaymentMethodID == paymeth).FirstOrDefault();
                        VA.VAAccountHolder = data.Name;
                        VA.DateModified = DateTime.Now;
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
        /// Returns the user's first balance row with Balance converted by DBtoAPP. BalanceHold is
        /// serialised in its stored form.
        /// </summary>
        public OutputModel getBalance(string uid)
        {
            try
            {
                var pull = db.tblM_User_Balance.Where(p => p.UserID == uid).FirstOrDefault();

                if (pull != null)
                {
                    // The conversion changes the tracked entity in place. This method does not
                    // save it.
                    pull.Balance = Secure.DBtoAPP(pull.Balance);
                    op.Message = "Success get balance";
                    op.Data = JsonConvert.SerializeObject(pull);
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
        /// Starts a password reset. It looks the formatted phone up without a calling-code
        /// condition and issues a "FORGOT PASSWORD" OTP.
        /// </summary>
        public OutputModel forgotPassword(string cc, string phone)
        {
            try
            {
                phone = formatPhone(cc, phone);

                var pull = db.tblM_User.Where(p => p.Phone == phone).FirstOrDefault();
                if (pull != null)
                {
                    // getOTP's own result is returned directly, including its "failed" result when
                    // the daily limit is reached, and op is left untouched.
                    return getOTP(pull.CountryID.Value, pull.UserID, pull.Phone, "FORGOT PASSWORD");
                }

                op.Message = "Your phone number is not found.";
                op.Status = "failed";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Finishes a password reset when the user, session, code and "FORGOT PASSWORD" type match
        /// an unused OTP.
        /// </summary>
        public OutputModel verifyForgotPassword(PasswordForgotModel use)
        {
            try
            {
                // Used codes are filtered out in the query, so reusing one returns "Your OTP is
                // wrong."
                var vf = db.tblT_User_OTP.Where(p => p.UserID == use.UserID && p.ID == use.Session && p.Code == use.OTP && p.Request == "FORGOT PASSWORD" && p.isVerify != 1).FirstOrDefault();

                if (vf != null)
                {
                    if (vf.DateExpired < DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else
                    {
                        // The used flag and the new stored password are written by the same
                        // SaveChanges.
                        vf.isVerify = 1;
                        var pull = db.tblM_User.Where(p => p.UserID == use.UserID).FirstOrDefault();
                        pull.Password = Secure.APPtoDB(use.Password);
                        db.SaveChanges();

                        // The conversion at this line runs after saving, so only the response
                        // carries the converted password.
                        pull.Password = Secure.DBtoAPP(pull.Password);

                        op.Message = "Sukses setel ulang password Anda. Silahkan login terlebih dahulu.";
                        op.Data = JsonConvert.SerializeObject(pull);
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
        /// Reports the KYC state from the user's most recent tblM_User_KYC row by DateRegistered.
        /// Flags 0/0 give "on review", 0/1 give "rejected" and 1/0 give "verified". For any other
        /// combination Data is not set here. With no row at all, the result is "not verified" with
        /// Status "success".
        /// </summary>
        public OutputModel getUserStatus(string uid)
        {
            try
            {
                var status = db.tblM_User_KYC.Where(p => p.UserID == uid).OrderByDescending(x => x.DateRegistered).Take(1).ToList().FirstOrDefault();

                if (status != null)
                {
                    if (status.isApproved == 0 && status.isRejected == 0)
                    {
                        op.Data = "on review";
                    }
                    else if (status.isApproved == 0 && status.isRejected == 1)
                    {
                        op.Data = "rejected";
                    }
                    else if (status.isApproved == 1 && status.isRejected == 0)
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
        /// Returns the first tblM_Version row for the requested OS. No match gives Status "failed".
        /// </summary>
        public OutputModel getVersion(tblM_Version ver)
        {
            try
            {
                var pull = db.tblM_Version.Where(p => p.OS == ver.OS).FirstOrDefault();
                if (pull != null)
                {
                    op.Data = JsonConvert.SerializeObject(pull);
                    op.Message = "Success get version of " + ver.OS;
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Failed get version of " + ver.OS;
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
        /// Registers a device only when the pair of UserID and DeviceID is new and AdvertiserID is
        /// present. The passed entity itself is added, after isActive and DateAdded are set on it.
        /// </summary>
        public OutputModel checkDevice(tblM_User_Device dev)
        {
            try
            {
                var dv = db.tblM_User_Device.Where(p => p.UserID == dev.UserID && p.DeviceID == dev.DeviceID).FirstOrDefault();

                if (dv == null)
                {
                    if (dev.AdvertiserID != null)
                    {
                        dev.isActive = 1;
                        dev.DateAdded = DateTime.Now;
                        db.tblM_User_Device.Add(dev);
                        db.SaveChanges();

                        op.Message = "Success add device";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "AID Null";
                        op.Status = "failed";
                    }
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
        /// Returns the vw_User row for the ID as JSON. No DBtoAPP conversion is applied to its
        /// password, unlike in login and verify.
        /// </summary>
        public OutputModel getUser(string userid)
        {
            try
            {
                var result = db.vw_User.Where(p => p.UserID == userid).FirstOrDefault();

                if (result != null)
                {
                    op.Message = "SUkses dapatkan data user";
                    op.Data = JsonConvert.SerializeObject(result);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "User id tidak ditemukan";
                    op.Data = null;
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
        /// Changes the password after checking the current one. Both passwords on pas are
        /// overwritten with their stored forms.
        /// </summary>
        public OutputModel changePassword(PasswordChangeModel pas)
        {
            try
            {
                pas.Password = Secure.APPtoDB(pas.Password);
                // The current password is checked by matching UserID together with the encoded
                // value, so a wrong password and an unknown user get the same "failed" message.
                var cek = db.tblM_User.Where(p => p.UserID == pas.UserID && p.Password == pas.Password).FirstOrDefault();

                if (cek != null)
                {
                    pas.NewPassword = Secure.APPtoDB(pas.NewPassword);
                    cek.Password = pas.NewPassword;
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
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Copies ImageURL and ThumbnailURL onto the stored user and returns the updated row.
        /// </summary>
        public OutputModel changePhoto(tblM_User use)
        {
            try
            {
                var pull = db.tblM_User.Where(p => p.UserID == use.UserID).FirstOrDefault();
                if (pull != null)
                {
                    pull.ImageURL = use.ImageURL;
                    pull.ThumbnailURL = use.ThumbnailURL;
                    db.SaveChanges();

                    op.Message = "Sukses ganti photo";
                    op.Data = JsonConvert.SerializeObject(pull);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "User id tidak ditemukan";
                    op.Data = null;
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
        /// Starts a phone change. It checks that the new number is free, then checks the password,
        /// then sends a "CHANGE PHONE" OTP to the formatted new number.
        /// </summary>
        public OutputModel changePhone(PhoneChangeModel pho)
        {
            try
            {
                if (!checkPhone(pho.NewCallingCode, pho.NewPhone))
                {
                    op.Message = "Your new phone number is registered.";
                    op.Data = null;
                    op.Status = "failed";
                    return op;
                }

                pho.Password = Secure.APPtoDB(pho.Password);
                var user = db.tblM_User.Where(x => x.UserID == pho.UserID && x.Password == pho.Password).FirstOrDefault();

                if (user != null)
                {
                    // The OTP row records only the user, code and request type. verifyChangePhone
                    // reads the new number again from its own request.
                    var otpResult = getOTP(user.CountryID.Value, pho.UserID, formatPhone(pho.NewCallingCode, pho.NewPhone), "CHANGE PHONE");
                    op.Data = otpResult.Data;
                    // A null Data means getOTP did not issue a code, for example at the daily
                    // limit, and its Message and Status are passed through.
                    if (op.Data != null)
                    {
                        op.Message = "Verify your new phone number first";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = otpResult.Message;
                        op.Status = otpResult.Status;
                    }
                }
                else
                {
                    op.Message = "Your password is wrong.";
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
        /// Finishes a phone change when an unused "CHANGE PHONE" OTP matches. The method checks
        /// expiry, then checks again that the new number is still free, then saves it.
        /// </summary>
        public OutputModel verifyChangePhone(PhoneChangeModel pho)
        {
            try
            {
                var vf = db.tblT_User_OTP.Where(p => p.UserID == pho.UserID && p.ID == pho.Session && p.Code == pho.OTP && p.Request == "CHANGE PHONE" && p.isVerify != 1).FirstOrDefault();

                if (vf != null)
                {
                    // An expired code, or a number taken since the OTP was sent, leaves the OTP
                    // unused, so a later request can still match it.
                    if (vf.DateExpired < DateTime.Now)
                    {
                        op.Message = "Your OTP is expired. Please request new OTP";
                        op.Status = "failed";
                    }
                    else if (!checkPhone(pho.NewCallingCode, pho.NewPhone))
                    {
                        op.Message = "Your new phone number is registered.";
                        op.Status = "failed";
                    }
                    else
                    {
                        vf.isVerify = 1;
                        var pull = db.tblM_User.Where(p => p.UserID == pho.UserID).FirstOrDefault();
                        // The number is stored in formatPhone form, and the same SaveChanges marks
                        // the OTP as used.
                        pull.Phone = formatPhone(pho.NewCallingCode, pho.NewPhone);
                        db.SaveChanges();

                        op.Message = "Success change your phone number and you need to login first.";
                        op.Data = JsonConvert.SerializeObject(pull);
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
    }
}
