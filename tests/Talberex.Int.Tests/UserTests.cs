/*
 * Integration tests that drive the user service through three client proxies, one per API version,
 * against a running host shared by the "host" test collection. Each test makes its own users from
 * NewLocalPhone numbers and fresh emails. It then calls register, login, password, phone, profile,
 * KYC, device, PIN or virtual-account operations and checks the reply's Status and Message. Many
 * tests also read rows straight from the database through Db() to confirm side effects. Where a
 * reply holds no code, LastSms reads it from the SMS gateway's message list, so a code must be
 * read after the call that sends it and before the next call that texts the same number.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.InquiryInvoice;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service;
using Talberex.Int.Script.Service.v2;
using Talberex.Int.Script.Service.v3;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Users (jobs U1-U17 and B1's getBalance) through the host, in v1 (IUser), v2 (IUserV2) and v3 (IUserV3).
    /// SMS codes are read back from the SMS stand-in, virtual accounts from the BNI e-collection stand-in.
    /// </summary>
    [Collection("host")]
    public class UserTests
    {
        /// <summary>
        /// Client proxies built by the constructor for each test instance. v1 takes plain models,
        /// while most v2 and v3 calls here pass Enc payloads or ids wrapped by Secure.EncryptAPP,
        /// and most v3 replies need Secure.DecryptAPP on their Data.
        /// </summary>
        readonly IUser v1;
        readonly IUserV2 v2;
        readonly IUserV3 v3;

        /// <summary>
        /// Six-digit stem shared by every NewLocalPhone call in this run. Ticks/10000 is the clock
        /// in milliseconds and % 1000000 keeps its last six digits, so the stem repeats every 1,000
        /// seconds; a count ending in ...7123456 gives "123456".
        /// </summary>
        static readonly string run = (DateTime.Now.Ticks / 10000 % 1000000).ToString("000000");
        /// <summary>
        /// Raised with Interlocked by NewLocalPhone, so parallel callers still get distinct values.
        /// Only its value modulo 1000 is used, so suffixes repeat after 1000 numbers within one
        /// run.
        /// </summary>
        static int counter;

        /// <summary>
        /// What RegisterV1 returns: the plaintext password for later logins, the local number as
        /// sent, and Phone in the stored form, which is the calling code followed by the local
        /// number without its leading zero.
        /// </summary>
        class TestUser
        {
            public string UserID, CallingCode, LocalPhone, Phone, Password;
        }

        /// <summary>
        /// The fixture comes from the "host" collection; each client is bound to its own route, one
        /// per API version.
        /// </summary>
        public UserTests(HostFixture host)
        {
            v1 = host.Client<IUser>("Service/User");
            v2 = host.Client<IUserV2>("Service/v2/UserV2");
            v3 = host.Client<IUserV3>("Service/v3/UserV3");
        }

        // ---- U1 register and verify ----

        [Fact]
        public void RegisterV1SendsTheCodeBySmsAndVerifyActivatesWithZeroBalanceAndBniVa()
        {
            // Calling code 62 sends the code by SMS instead of in the reply, so OTP must be null
            // and the code is read with LastSms.
            string local = NewLocalPhone();
            var reg = v1.register(new vw_User { Name = "Budi", CallingCode = "62", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("rahasia1") });
            Ok(reg);
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)reg.Data);
            Assert.Null(otp.OTP);
            // The stored form drops the leading zero: "62" with local "08123456007" gives
            // "628123456007".
            Assert.Equal("62" + local.Substring(1), otp.Phone);

            // OtherCode always differs from the sent code, so this refusal can only come from the
            // mismatch, and the next line shows that the same session still verifies with the
            // right code.
            var wrong = v1.verify(new OTPModel { UserID = otp.UserID, Session = otp.Session, OTP = OtherCode(LastSms(otp.Phone)) });
            Assert.Equal("Your OTP is wrong.", wrong.Message);

            var ver = v1.verify(new OTPModel { UserID = otp.UserID, Session = otp.Session, OTP = LastSms(otp.Phone) });
            Ok(ver);
            var user = JsonConvert.DeserializeObject<vw_User>((string)ver.Data);
            Assert.Equal(1, user.isVerified);
            Assert.Equal("rahasia1", Secure.DecryptAPP(user.Password));

            // Verification must also have opened a balance row whose Balance decrypts with
            // DecryptAPP to "0", and a virtual account that AssertBniVa checks both in the
            // database and at the bank.
            var bal = v1.getBalance(otp.UserID);
            Assert.Equal("0", Secure.DecryptAPP(JsonConvert.DeserializeObject<tblM_User_Balance>((string)bal.Data).Balance));
            AssertBniVa(otp.UserID, otp.Phone, "Budi");
        }

        /// <summary>
        /// With calling code 65 the six-digit code comes back in the reply. The gateway's message
        /// list for that number must be an empty JSON array, and the returned code verifies
        /// directly.
        /// </summary>
        [Fact]
        public void RegisterV1OutsideIndonesiaAndMalaysiaReturnsTheCodeInTheReply()
        {
            string local = NewLocalPhone();
            var reg = v1.register(new vw_User { Name = "Wei", CallingCode = "65", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("pw") });
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)reg.Data);
            Assert.Matches("^[0-9]{6}$", otp.OTP);
            Assert.Equal("[]", Download(KeyModel.URL_SMS_GATEWAY + "/messages/" + otp.Phone));
            Ok(v1.verify(new OTPModel { UserID = otp.UserID, Session = otp.Session, OTP = otp.OTP }));
        }

        /// <summary>
        /// v2 register leaves Code out of its reply. resendRegisterOtp must return the same pending
        /// registration, with the same UserID, and send a new SMS; only that latest code is used to
        /// verify.
        /// </summary>
        [Fact]
        public void RegisterV2HidesTheCodeResendsItAndVerifies()
        {
            string local = NewLocalPhone(), phone = "62" + local.Substring(1), device = Device("Android");
            var reg = v2.register(Enc(new vw_User { Name = "Sari", CallingCode = "62", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("pw2"), Hash = device }));
            Ok(reg);
            Assert.Null(JObject.Parse((string)reg.Data)["Code"]);
            string first = LastSms(phone);

            var resend = v2.resendRegisterOtp(Enc(new vw_User { CallingCode = "62", Phone = local, Hash = device }));
            var row = JsonConvert.DeserializeObject<tblH_User_Register>((string)resend.Data);
            Assert.Equal(JsonConvert.DeserializeObject<tblH_User_Register>((string)reg.Data).UserID, row.UserID);
            string second = LastSms(phone), uid = row.UserID;

            // The row from the resend reply is sent back as the verify request. Hash carries the
            // device, Code the latest SMS, and UserID is cleared after being saved in uid, which
            // the balance and account checks still need.
            row.Hash = device;
            row.Code = second;
            row.UserID = null;
            var ver = v2.verifyRegister(Enc(row));
            Ok(ver);
            Assert.Equal(phone, JsonConvert.DeserializeObject<vw_User>((string)ver.Data).Phone);

            var bal = v2.getBalance(Secure.EncryptAPP(uid));
            Assert.Equal("0", Secure.DecryptAPP(JsonConvert.DeserializeObject<tblM_User_Balance>((string)bal.Data).Balance));
            AssertBniVa(uid, phone, "Sari");
        }

        /// <summary>
        /// v3 register and verify replies are decrypted with DecryptAPP. A wrong code is refused
        /// first, then the right code verifies. The device described by the Device payload must end
        /// up as exactly one device row for the user.
        /// </summary>
        [Fact]
        public void RegisterV3HidesTheCodeAndVerifyAddsTheDevice()
        {
            string local = NewLocalPhone(), phone = "62" + local.Substring(1), device = Device("Android");
            var reg = v3.register(Enc(new vw_User { Name = "Tono", CallingCode = "62", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("pw3"), Hash = device }));
            var row = JsonConvert.DeserializeObject<tblH_User_Register>(Secure.DecryptAPP((string)reg.Data));
            Assert.Null(row.Code);

            row.Hash = device;
            string code = LastSms(phone), uid = row.UserID;
            row.Code = OtherCode(code);
            Assert.Equal("Kode OTP yang Anda masukkan salah", v3.verifyRegister(Enc(row)).Message);
            row.Code = code;
            row.UserID = null;
            var ver = v3.verifyRegister(Enc(row));
            Ok(ver);
            Assert.Equal(1, JsonConvert.DeserializeObject<vw_User>(Secure.DecryptAPP((string)ver.Data)).isVerified);

            var bal = v3.getBalance(Secure.EncryptAPP(uid));
            Assert.Equal("0", Secure.DecryptAPP(JsonConvert.DeserializeObject<tblM_User_Balance>(Secure.DecryptAPP((string)bal.Data)).Balance));
            using (var db = Db())
            {
                // Decrypting the Device payload recovers its Param3, the random GUID that the
                // device row is expected to hold as DeviceID.
                string deviceId = JsonConvert.DeserializeObject<tblH_User_Register>(Secure.DecryptAPP(device)).Param3;
                Assert.Single(db.tblM_User_Device.Where(p => p.UserID == uid && p.DeviceID == deviceId).ToList());
            }
            AssertBniVa(uid, phone, "Tono");
        }

        /// <summary>
        /// Opens one pending v1 code and one pending v3 registration, then sets both expiry times a
        /// minute in the past directly in the database. The following verify calls therefore meet
        /// expired sessions without waiting.
        /// </summary>
        [Fact]
        public void ExpiredCodesAreRefusedInV1AndV3()
        {
            var reg = v1.register(new vw_User { Name = "Exp", CallingCode = "62", Phone = NewLocalPhone(), Email = NewEmail(), Password = Secure.EncryptAPP("pw") });
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)reg.Data);
            string local = NewLocalPhone(), device = Device("Android");
            var row = JsonConvert.DeserializeObject<tblH_User_Register>(Secure.DecryptAPP((string)v3.register(Enc(new vw_User { Name = "Exp3", CallingCode = "62", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("pw"), Hash = device })).Data));
            using (var db = Db())
            {
                // otp.Session is the ID of the tblT_User_OTP row and row.ID that of the
                // tblH_User_Register row; Single fails the test if either row is missing or
                // duplicated.
                db.tblT_User_OTP.Single(p => p.ID == otp.Session).DateExpired = DateTime.Now.AddMinutes(-1);
                db.tblH_User_Register.Single(p => p.ID == row.ID).DateExpired = DateTime.Now.AddMinutes(-1);
                db.SaveChanges();
            }
            Assert.Equal("Your OTP is expired. Please request new OTP", v1.verify(new OTPModel { UserID = otp.UserID, Session = otp.Session, OTP = LastSms(otp.Phone) }).Message);
            row.Hash = device;
            Assert.Equal("Sesi OTP sudah kadaluarsa, silahkan request OTP lagi", v3.verifyRegister(Enc(row)).Message);
        }

        /// <summary>
        /// A verified v1 user's number and email are reused one at a time, each paired with a fresh
        /// counterpart, so each refusal isolates a single duplicate. The duplicates are checked
        /// through v1 as well as v2 or v3.
        /// </summary>
        [Fact]
        public void RegisterRefusesARegisteredPhoneOrEmail()
        {
            var user = RegisterV1();
            string email;
            // The email is read back from the database because RegisterV1 does not keep the
            // generated address.
            using (var db = Db()) email = db.tblM_User.Single(p => p.UserID == user.UserID).Email;

            Assert.Equal("Your phone number is registered.", v1.register(new vw_User { Name = "X", CallingCode = "62", Phone = user.LocalPhone, Email = NewEmail(), Password = Secure.EncryptAPP("pw") }).Message);
            Assert.Equal("Your email address is registered.", v1.register(new vw_User { Name = "X", CallingCode = "62", Phone = NewLocalPhone(), Email = email, Password = Secure.EncryptAPP("pw") }).Message);
            Assert.Equal("Nomor ponsel tersebut sudah terdaftar", v2.register(Enc(new vw_User { Name = "X", CallingCode = "62", Phone = user.LocalPhone, Email = NewEmail(), Password = Secure.EncryptAPP("pw"), Hash = Device("Android") })).Message);
            Assert.Equal("Alamat email tersebut sudah terdaftar", v3.register(Enc(new vw_User { Name = "X", CallingCode = "62", Phone = NewLocalPhone(), Email = email, Password = Secure.EncryptAPP("pw"), Hash = Device("Android") })).Message);
        }

        /// <summary>
        /// A v3 register whose device type is the virtual-device value is refused, yet a user row
        /// is still written. The test finds that row by its stored phone and expects a fraud record
        /// in the separate fraud database and a register row whose Code holds the fraud marker.
        /// </summary>
        [Fact]
        public void RegisterFromAVirtualDeviceIsRefusedAndRecordedAsFraud()
        {
            string local = NewLocalPhone();
            var reg = v3.register(Enc(new vw_User { Name = "Emu", CallingCode = "62", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("pw"), Hash = Device("Android (Virtual Device)") }));
            Assert.Equal("Anda tidak diperbolehkan mendaftar menggunakan perangkat ini", reg.Message);
            using (var db = Db())
            using (var dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD))
            {
                string phone = "62" + local.Substring(1);
                string uid = db.tblM_User.Single(p => p.Phone == phone).UserID;
                Assert.Equal("Register Fraud Detected", dbf.tblT_Fraud.Single(p => p.UserID == uid).Subject);
                Assert.Equal("Fraud Register Detected", db.tblH_User_Register.Single(p => p.UserID == uid).Code);
            }
        }

        /// <summary>
        /// RegisterV1 has already sent one code to this number. The v1 and v2 forgotPassword calls
        /// bring it to three, and the fourth request, made through v3, is refused, so the daily
        /// count spans all three versions.
        /// </summary>
        [Fact]
        public void OnlyThreeCodesADayPerUser()
        {
            var user = RegisterV1();
            Ok(v1.forgotPassword("62", user.LocalPhone));
            Ok(v2.forgotPassword(Enc(new ForgotPasswordModel { CallingCode = "62", Phone = user.LocalPhone })));
            var fourth = v3.forgotPassword(Enc(new ForgotPasswordModel { CallingCode = "62", Phone = user.LocalPhone }));
            Assert.Equal("You already request OTP for 3 times today. Please try again tomorrow", fourth.Message);
        }

        // ---- U2 countries ----

        [Fact]
        public void CountryAvailableListsTheActiveCountries()
        {
            // v1 returns plain JSON and v3 encrypted JSON. Both lists must hold the same country
            // IDs, compared after sorting so that order does not matter.
            var list1 = JsonConvert.DeserializeObject<vw_User_Country[]>((string)v1.countryAvailable().Data);
            var list3 = JsonConvert.DeserializeObject<vw_User_Country[]>(Secure.DecryptAPP((string)v3.countryAvailable().Data));
            Assert.NotEmpty(list1);
            Assert.All(list1, c => Assert.Equal(1, c.isActive));
            Assert.Contains(list1, c => c.CountryName == "Indonesia" && c.CallingCode == "62");
            Assert.Equal(list1.Select(c => c.ID).OrderBy(x => x), list3.Select(c => c.ID).OrderBy(x => x));
        }

        // ---- U3 login ----

        [Fact]
        public void LoginV1ChecksPasswordVerificationAndBan()
        {
            // Covers in order: a wrong password, an unknown number, a good login, an unverified
            // account, and finally a banned account with credentials that just worked.
            var user = RegisterV1();
            Assert.Equal("Password Anda salah", v1.login(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Password = Secure.EncryptAPP("wrong") }).Message);
            Assert.Equal("Nomor HP Anda tidak terdaftar", v1.login(new vw_User { CallingCode = "62", Phone = NewLocalPhone(), Password = Secure.EncryptAPP("wrong") }).Message);
            var ok = v1.login(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Password = Secure.EncryptAPP(user.Password) });
            Ok(ok);
            Assert.Equal(user.UserID, JsonConvert.DeserializeObject<vw_User>((string)ok.Data).UserID);

            string unverified = NewLocalPhone();
            v1.register(new vw_User { Name = "Un", CallingCode = "62", Phone = unverified, Email = NewEmail(), Password = Secure.EncryptAPP("pw") });
            var verify = v1.login(new vw_User { CallingCode = "62", Phone = unverified, Password = Secure.EncryptAPP("pw") });
            // An unverified account's login answers with Status "verify" and an OTPModel in Data,
            // so the flow continues straight into verify with the session it carries.
            Assert.Equal("verify", verify.Status);
            var pending = Otp(verify);
            Ok(v1.verify(new OTPModel { UserID = pending.UserID, Session = pending.Session, OTP = LastSms(pending.Phone) }));

            // Ban sets isBanned directly in the database.
            Ban(user.UserID);
            Assert.Equal("Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support", v1.login(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Password = Secure.EncryptAPP(user.Password) }).Message);
        }

        /// <summary>
        /// The v2 login request carries no password. The reply is a tblH_User_Login row with Code
        /// null, and the code arrives by SMS; the client sends the same row back with Hash and Code
        /// filled in.
        /// </summary>
        [Fact]
        public void LoginV2SendsTheCodeBySmsAndVerifyLoginChecksIt()
        {
            var user = RegisterV1();
            string device = Device("Android");
            var login = v2.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = device }));
            Ok(login);
            var row = JsonConvert.DeserializeObject<tblH_User_Login>((string)login.Data);
            Assert.Null(row.Code);

            row.Hash = device;
            row.Code = OtherCode(LastSms(user.Phone));
            Assert.Equal("Kode OTP yang Anda masukkan salah", v2.verifyLogin(Enc(row)).Message);
            row.Code = LastSms(user.Phone);
            var ok = v2.verifyLogin(Enc(row));
            Ok(ok);
            Assert.Equal(user.UserID, JsonConvert.DeserializeObject<vw_User>((string)ok.Data).UserID);
            // Sending an accepted row again is refused, so each login session verifies only once.
            Assert.Equal("Already verified", v2.verifyLogin(Enc(row)).Message);

            Ban(user.UserID);
            Assert.Equal("Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support", v2.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = device })).Message);
        }

        /// <summary>
        /// Same flow in v3 with decrypted replies. A successful verifyLogin must also leave exactly
        /// one device row whose DeviceID is the Param3 from the Device payload.
        /// </summary>
        [Fact]
        public void LoginV3SendsTheCodeBySmsAndVerifyLoginAddsTheDevice()
        {
            var user = RegisterV1();
            string device = Device("Android");
            var login = v3.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = device }));
            var row = JsonConvert.DeserializeObject<tblH_User_Login>(Secure.DecryptAPP((string)login.Data));
            Assert.Null(row.Code);

            row.Hash = device;
            row.Code = LastSms(user.Phone);
            var ok = v3.verifyLogin(Enc(row));
            Ok(ok);
            Assert.Equal(user.UserID, JsonConvert.DeserializeObject<vw_User>(Secure.DecryptAPP((string)ok.Data)).UserID);
            using (var db = Db())
            {
                string deviceId = JsonConvert.DeserializeObject<tblH_User_Login>(Secure.DecryptAPP(device)).Param3;
                Assert.Single(db.tblM_User_Device.Where(p => p.UserID == user.UserID && p.DeviceID == deviceId).ToList());
            }
        }

        /// <summary>
        /// Both logins are opened first, and each code is read right after its login because the
        /// second login texts the same number again.
        /// </summary>
        [Fact]
        public void VerifyLoginRefusesASessionAfterFiveAttemptsInV2AndV3()
        {
            var user = RegisterV1();
            string device = Device("Android");
            var row2 = JsonConvert.DeserializeObject<tblH_User_Login>((string)v2.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = device })).Data);
            string code2 = LastSms(user.Phone);
            var row3 = JsonConvert.DeserializeObject<tblH_User_Login>(Secure.DecryptAPP((string)v3.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = device })).Data));
            string code3 = LastSms(user.Phone);
            using (var db = Db())
            {
                // Ten rows are inserted: five with Code "verify" and Param1 set to each session
                // ID. These stand as earlier attempts, so even the correct codes sent next are
                // refused.
                for (int i = 0; i < 5; i++)
                {
                    db.tblH_User_Login.Add(new tblH_User_Login { ID = Guid.NewGuid().ToString(), UserID = user.UserID, Code = "verify", Param1 = row2.ID, DateCreated = DateTime.Now });
                    db.tblH_User_Login.Add(new tblH_User_Login { ID = Guid.NewGuid().ToString(), UserID = user.UserID, Code = "verify", Param1 = row3.ID, DateCreated = DateTime.Now });
                }
                db.SaveChanges();
            }
            // The chained assignment puts the same device payload on both rows.
            row2.Hash = row3.Hash = device;
            row2.Code = code2;
            row3.Code = code3;
            Assert.Equal("Terlalu banyak percobaan OTP, silahkan request OTP lagi", v2.verifyLogin(Enc(row2)).Message);
            Assert.Equal("Terlalu banyak percobaan OTP, silahkan request OTP lagi", v3.verifyLogin(Enc(row3)).Message);
        }

        /// <summary>
        /// A v3 login from a virtual device is refused and bans the account. It also replaces the
        /// stored password with the DB-encrypted KeyModel.FRAUD_PASSWORD and logs a fraud record. A
        /// later v2 login from an ordinary device is then refused as banned.
        /// </summary>
        [Fact]
        public void LoginFromAVirtualDeviceBansTheUser()
        {
            var user = RegisterV1();
            string emulator = Device("Android (Virtual Device)");
            Assert.Equal("Anda tidak diperbolehkan login menggunakan perangkat ini", v3.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = emulator })).Message);
            using (var db = Db())
            using (var dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD))
            {
                var stored = db.tblM_User.Single(p => p.UserID == user.UserID);
                Assert.Equal(1, stored.isBanned);
                Assert.Equal(Secure.EncryptDB(KeyModel.FRAUD_PASSWORD), stored.Password);
                Assert.Equal("Login Fraud Detected", dbf.tblT_Fraud.Single(p => p.UserID == user.UserID).Subject);
            }
            Assert.Equal("Akun Anda di nonaktifkan sementara. Silahkan hubungi Talberex Support", v2.login(Enc(new vw_User { CallingCode = "62", Phone = user.LocalPhone, Hash = Device("Android") })).Message);
        }

        /// <summary>
        /// Calling code 60 with local "0999888777" gives the stored Phone "60999888777", which must
        /// equal KeyModel.REVIEW_PHONE. A v3 login for that number must then leave exactly
        /// KeyModel.REVIEW_OTP as its latest SMS.
        /// </summary>
        [Fact]
        public void LoginV3GivesTheReviewPhoneTheCodeOfTheSettings()
        {
            var user = RegisterV1("60", "0999888777");
            Ok(v3.login(Enc(new vw_User { CallingCode = "60", Phone = "999888777", Hash = Device("iOS") })));
            Assert.Equal(KeyModel.REVIEW_PHONE, user.Phone);
            Assert.Equal(KeyModel.REVIEW_OTP, LastSms(user.Phone));
        }

        // ---- U4 forgotten password ----

        [Fact]
        public void ForgotPasswordResetsThePasswordInEachVersion()
        {
            // Each version gets its own user. In each, the code is used once, and sending the
            // identical request again is refused as a wrong code.
            var a = RegisterV1();
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)v1.forgotPassword("62", a.LocalPhone).Data);
            Assert.Equal("Your OTP is wrong.", v1.verifyForgotPassword(new PasswordForgotModel { UserID = otp.UserID, Session = otp.Session, OTP = OtherCode(LastSms(a.Phone)), Password = Secure.EncryptAPP("new1") }).Message);
            var reset = new PasswordForgotModel { UserID = otp.UserID, Session = otp.Session, OTP = LastSms(a.Phone), Password = Secure.EncryptAPP("new1") };
            Ok(v1.verifyForgotPassword(reset));
            Assert.Equal("Your OTP is wrong.", v1.verifyForgotPassword(reset).Message);
            // v1 is checked by logging in with the new password; v2 and v3 by comparing the stored
            // DB-encrypted password.
            Ok(v1.login(new vw_User { CallingCode = "62", Phone = a.LocalPhone, Password = Secure.EncryptAPP("new1") }));

            var b = RegisterV1();
            otp = JsonConvert.DeserializeObject<OTPModel>((string)v2.forgotPassword(Enc(new ForgotPasswordModel { CallingCode = "62", Phone = b.LocalPhone })).Data);
            string reset2 = Enc(new PasswordForgotModel { UserID = otp.UserID, Session = otp.Session, OTP = LastSms(b.Phone), Password = Secure.EncryptAPP("new2") });
            Ok(v2.verifyForgotPassword(reset2));
            Assert.Equal("Your OTP is wrong.", v2.verifyForgotPassword(reset2).Message);
            AssertPassword(b.UserID, "new2");

            var c = RegisterV1();
            otp = JsonConvert.DeserializeObject<OTPModel>(Secure.DecryptAPP((string)v3.forgotPassword(Enc(new ForgotPasswordModel { CallingCode = "62", Phone = c.LocalPhone })).Data));
            // As with v3 register, the v3 forgotPassword reply carries no code, so the SMS is the
            // only source.
            Assert.Null(otp.OTP);
            string reset3 = Enc(new PasswordForgotModel { UserID = otp.UserID, Session = otp.Session, OTP = LastSms(c.Phone), Password = Secure.EncryptAPP("new3") });
            Ok(v3.verifyForgotPassword(reset3));
            Assert.Equal("Your OTP is wrong.", v3.verifyForgotPassword(reset3).Message);
            AssertPassword(c.UserID, "new3");
            Assert.Equal("Nomor ponsel tersebut tidak terdaftar", v3.forgotPassword(Enc(new ForgotPasswordModel { CallingCode = "62", Phone = NewLocalPhone() })).Message);
        }

        // ---- U5 change password ----

        [Fact]
        public void ChangePasswordNeedsTheCurrentPassword()
        {
            // The passwords p1, p2 and p3 chain through v1, v2 and v3 in turn. Each call needs the
            // previous call's new password, so one failed step makes every later one fail too.
            var user = RegisterV1();
            Assert.Equal("Your current password is wrong.", v1.changePassword(new PasswordChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP("wrong"), NewPassword = Secure.EncryptAPP("x") }).Message);
            Ok(v1.changePassword(new PasswordChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP(user.Password), NewPassword = Secure.EncryptAPP("p1") }));
            Ok(v2.changePassword(Enc(new PasswordChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP("p1"), NewPassword = Secure.EncryptAPP("p2") })));
            Ok(v3.changePassword(Enc(new PasswordChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP("p2"), NewPassword = Secure.EncryptAPP("p3") })));
            AssertPassword(user.UserID, "p3");
        }

        // ---- U6 change phone ----

        [Fact]
        public void ChangePhoneByCodeInEachVersion()
        {
            // other supplies a number that is already registered. A clashing NewPhone is refused
            // both when the change is requested and when it is verified, and a refused verify
            // leaves the session usable for the correct request that follows.
            var user = RegisterV1();
            var other = RegisterV1();
            Assert.Equal("Your new phone number is registered.", v1.changePhone(new PhoneChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP(user.Password), NewCallingCode = "62", NewPhone = other.LocalPhone }).Message);
            Assert.Equal("Your password is wrong.", v1.changePhone(new PhoneChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP("wrong"), NewCallingCode = "62", NewPhone = NewLocalPhone() }).Message);

            string p1 = NewLocalPhone();
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)v1.changePhone(new PhoneChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP(user.Password), NewCallingCode = "62", NewPhone = p1 }).Data);
            Assert.Equal("Your new phone number is registered.", v1.verifyChangePhone(new PhoneChangeModel { UserID = user.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = other.LocalPhone }).Message);
            var change = new PhoneChangeModel { UserID = user.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = p1 };
            Ok(v1.verifyChangePhone(change));
            Assert.Equal("Your OTP is wrong.", v1.verifyChangePhone(change).Message);
            // AssertPhone expects the stored form: "62" plus p1 without its leading zero.
            AssertPhone(user.UserID, "62" + p1.Substring(1));

            string p2 = NewLocalPhone();
            otp = JsonConvert.DeserializeObject<OTPModel>((string)v2.changePhone(Enc(new PhoneChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP(user.Password), NewCallingCode = "62", NewPhone = p2 })).Data);
            Assert.Equal("Your OTP is wrong.", v2.verifyChangePhone(Enc(new PhoneChangeModel { UserID = user.UserID, Session = otp.Session, OTP = OtherCode(LastSms(otp.Phone)), NewCallingCode = "62", NewPhone = p2 })).Message);
            Assert.Equal("Your new phone number is registered.", v2.verifyChangePhone(Enc(new PhoneChangeModel { UserID = user.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = other.LocalPhone })).Message);
            string change2 = Enc(new PhoneChangeModel { UserID = user.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = p2 });
            Ok(v2.verifyChangePhone(change2));
            Assert.Equal("Your OTP is wrong.", v2.verifyChangePhone(change2).Message);
            AssertPhone(user.UserID, "62" + p2.Substring(1));

            // A fresh user is taken for v3 because user has already been sent three codes: its
            // registration and two phone changes.
            var third = RegisterV1();
            string p3 = NewLocalPhone();
            otp = JsonConvert.DeserializeObject<OTPModel>(Secure.DecryptAPP((string)v3.changePhone(Enc(new PhoneChangeModel { UserID = third.UserID, Password = Secure.EncryptAPP(third.Password), NewCallingCode = "62", NewPhone = p3 })).Data));
            Assert.Null(otp.OTP);
            Assert.Equal("Your new phone number is registered.", v3.verifyChangePhone(Enc(new PhoneChangeModel { UserID = third.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = other.LocalPhone })).Message);
            string change3 = Enc(new PhoneChangeModel { UserID = third.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = p3 });
            Ok(v3.verifyChangePhone(change3));
            Assert.Equal("Your OTP is wrong.", v3.verifyChangePhone(change3).Message);
            AssertPhone(third.UserID, "62" + p3.Substring(1));
        }

        // ---- U7 profile, U8 photo ----

        [Fact]
        public void GetUserReturnsTheProfileInEachVersion()
        {
            // All three versions must return the same stored Phone for the user. An unknown random
            // GUID gets the not-found message.
            var user = RegisterV1();
            Assert.Equal(user.Phone, JsonConvert.DeserializeObject<vw_User>((string)v1.getUser(user.UserID).Data).Phone);
            Assert.Equal(user.Phone, JsonConvert.DeserializeObject<vw_User>((string)v2.getUser(Secure.EncryptAPP(user.UserID)).Data).Phone);
            Assert.Equal(user.Phone, JsonConvert.DeserializeObject<vw_User>(Secure.DecryptAPP((string)v3.getUser(Secure.EncryptAPP(user.UserID)).Data)).Phone);
            Assert.Equal("User id tidak ditemukan", v1.getUser(Guid.NewGuid().ToString()).Message);
        }

        /// <summary>
        /// Three updates are made, one per version. Only the last pair of URLs must remain stored,
        /// and the v2 reply carries the updated row.
        /// </summary>
        [Fact]
        public void ChangePhotoSetsBothUrlsInEachVersion()
        {
            var user = RegisterV1();
            Ok(v1.changePhoto(new tblM_User { UserID = user.UserID, ImageURL = "http://img/1.png", ThumbnailURL = "http://img/1t.png" }));
            Assert.Equal("http://img/2.png", JsonConvert.DeserializeObject<tblM_User>((string)v2.changePhoto(Enc(new tblM_User { UserID = user.UserID, ImageURL = "http://img/2.png", ThumbnailURL = "http://img/2t.png" })).Data).ImageURL);
            Ok(v3.changePhoto(Enc(new tblM_User { UserID = user.UserID, ImageURL = "http://img/3.png", ThumbnailURL = "http://img/3t.png" })));
            using (var db = Db())
            {
                var stored = db.tblM_User.Single(p => p.UserID == user.UserID);
                Assert.Equal("http://img/3.png", stored.ImageURL);
                Assert.Equal("http://img/3t.png", stored.ThumbnailURL);
            }
        }

        // ---- U9 KYC status ----

        [Fact]
        public void UserStatusFollowsTheLatestKycInEachVersion()
        {
            // Status follows the user's KYC row: no row gives "not verified", a row neither
            // approved nor rejected gives "on review", approved gives "verified" and rejected
            // gives "rejected". Each step is asked through a different version.
            var user = RegisterV1();
            Assert.Equal("not verified", v1.getUserStatus(user.UserID).Data);
            string kycId = Guid.NewGuid().ToString();
            using (var db = Db())
            {
                // The KYC row is inserted directly, pending on both flags, so the next status call
                // sees a review in progress.
                db.tblM_User_KYC.Add(new tblM_User_KYC { ID = kycId, UserID = user.UserID, KYCID = 1, KYCValue = "3171000000000001", DateRegistered = DateTime.Now, isApproved = 0, isRejected = 0 });
                db.SaveChanges();
            }
            Assert.Equal("on review", v2.getUserStatus(Secure.EncryptAPP(user.UserID)).Data);
            SetKyc(kycId, 1, 0);
            Assert.Equal("verified", Secure.DecryptAPP((string)v3.getUserStatus(Enc(new tblM_User { UserID = user.UserID })).Data));
            // getUserStatusWithDetail must return the same status together with the KYC row
            // itself, identified by kycId.
            var detail = JsonConvert.DeserializeObject<tblM_User_KYC>(Secure.DecryptAPP((string)v3.getUserStatusWithDetail(Enc(new tblM_User { UserID = user.UserID })).Data));
            Assert.Equal("verified", detail.Status);
            Assert.Equal(kycId, detail.ID);
            SetKyc(kycId, 0, 1);
            Assert.Equal("rejected", v1.getUserStatus(user.UserID).Data);
        }

        // ---- U10 version, U11 device ----

        [Fact]
        public void GetVersionByOsInEachVersion()
        {
            // Each version returns the version row for the requested OS. An OS with no row gets a
            // failure message naming it.
            Assert.Equal("android", JsonConvert.DeserializeObject<tblM_Version>((string)v1.getVersion(new tblM_Version { OS = "android" }).Data).OS);
            Assert.Equal("ios", JsonConvert.DeserializeObject<tblM_Version>((string)v2.getVersion(Enc(new tblM_Version { OS = "ios" })).Data).OS);
            Assert.Equal("android", JsonConvert.DeserializeObject<tblM_Version>(Secure.DecryptAPP((string)v3.getVersion(Enc(new tblM_Version { OS = "android" })).Data)).OS);
            Assert.Equal("Failed get version of symbian", v1.getVersion(new tblM_Version { OS = "symbian" }).Message);
        }

        /// <summary>
        /// A missing AdvertiserID, null in v1 and empty in v3, is refused as "AID Null". A DeviceID
        /// already stored for the user is refused, and the three accepted devices give three rows.
        /// </summary>
        [Fact]
        public void CheckDeviceRegistersEachDeviceOnce()
        {
            var user = RegisterV1();
            string d1 = Guid.NewGuid().ToString(), d2 = Guid.NewGuid().ToString(), d3 = Guid.NewGuid().ToString();
            Assert.Equal("AID Null", v1.checkDevice(new tblM_User_Device { UserID = user.UserID, DeviceID = d1 }).Message);
            Ok(v1.checkDevice(new tblM_User_Device { UserID = user.UserID, DeviceID = d1, AdvertiserID = "aid-1" }));
            Assert.Equal("Device already registered", v2.checkDevice(Enc(new tblM_User_Device { UserID = user.UserID, DeviceID = d1, AdvertiserID = "aid-1" })).Message);
            Ok(v2.checkDevice(Enc(new tblM_User_Device { UserID = user.UserID, DeviceID = d2, AdvertiserID = "aid-2" })));
            Assert.Equal("AID Null", v3.checkDevice(Enc(new tblM_User_Device { UserID = user.UserID, DeviceID = d3, AdvertiserID = "" })).Message);
            Ok(v3.checkDevice(Enc(new tblM_User_Device { UserID = user.UserID, DeviceID = d3, AdvertiserID = "aid-3" })));
            using (var db = Db()) Assert.Equal(3, db.tblM_User_Device.Count(p => p.UserID == user.UserID));
        }

        // ---- U12, U13 PIN ----

        [Fact]
        public void PinIsSetCheckedAndValidated()
        {
            // The same payload is used for checkPIN, setPIN and validatePIN. A different PIN is
            // then refused, after which exactly one tblH_User_PIN_Lock row exists for the user,
            // holding the set PIN DB-encrypted.
            var user = RegisterV1();
            string pin = Enc(new tblM_User { UserID = user.UserID, PIN = Secure.EncryptAPP("123456") });
            Assert.Equal("PIN is not availlable", v3.checkPIN(pin).Message);
            Ok(v3.setPIN(pin));
            Assert.Equal("PIN Availlable", v3.checkPIN(pin).Message);
            Assert.Equal("Validated", v3.validatePIN(pin).Message);
            Assert.Equal("Your PIN is wrong", v3.validatePIN(Enc(new tblM_User { UserID = user.UserID, PIN = Secure.EncryptAPP("654321") })).Message);
            using (var db = Db()) Assert.Equal(Secure.EncryptDB("123456"), db.tblH_User_PIN_Lock.Single(p => p.UserID == user.UserID).PIN);
        }

        /// <summary>
        /// Nine wrong attempts are planted inside the last thirty minutes. The next wrong PIN is
        /// refused as locked, even the correct PIN is refused after it, and the user row ends with
        /// isBanned 1.
        /// </summary>
        [Fact]
        public void TenWrongPinsInThirtyMinutesLockTheAccount()
        {
            var user = RegisterV1();
            v3.setPIN(Enc(new tblM_User { UserID = user.UserID, PIN = Secure.EncryptAPP("111111") }));
            using (var db = Db())
            {
                // i runs from 0 to 8, so the planted attempts are dated from now back to eight
                // minutes ago.
                for (int i = 0; i < 9; i++)
                    db.tblH_User_PIN_Lock.Add(new tblH_User_PIN_Lock { ID = Guid.NewGuid().ToString(), UserID = user.UserID, PIN = "111111", PINEntered = "000000", DateCreated = DateTime.Now.AddMinutes(-i) });
                db.SaveChanges();
            }
            Assert.Equal("Your account is locked. Please contact admin to unlock", v3.validatePIN(Enc(new tblM_User { UserID = user.UserID, PIN = Secure.EncryptAPP("222222") })).Message);
            Assert.Equal("Your account is locked. Please contact admin to unlock", v3.validatePIN(Enc(new tblM_User { UserID = user.UserID, PIN = Secure.EncryptAPP("111111") })).Message);
            using (var db = Db()) Assert.Equal(1, db.tblM_User.Single(p => p.UserID == user.UserID).isBanned);
        }

        // ---- U14-U17 BNI virtual account ----

        [Fact]
        public void CreateBniVaForAUserInV1AndV3()
        {
            // The users are registered but never verified, so their accounts are created by
            // explicit calls. v1 is checked with AssertBniVa. v3 is checked through its reply:
            // trx_id is the UserID's first dash-separated part, and the account number is
            // BNI_VA_FORMAT followed by the padded phone.
            string local = NewLocalPhone(), phone = "62" + local.Substring(1);
            var reg = JsonConvert.DeserializeObject<OTPModel>((string)v1.register(new vw_User { Name = "Ani", CallingCode = "62", Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP("pw") }).Data);
            var created = v1.createBNIVAByUserID(reg.UserID);
            Assert.Equal("Sucess create BNI VA for Ani", created.Message);
            AssertBniVa(reg.UserID, phone, "Ani");

            string local3 = NewLocalPhone();
            var reg3 = JsonConvert.DeserializeObject<OTPModel>((string)v1.register(new vw_User { Name = "Ina", CallingCode = "62", Phone = local3, Email = NewEmail(), Password = Secure.EncryptAPP("pw") }).Data);
            var va = JsonConvert.DeserializeObject<eCollCreateResponse>((string)v3.createVABNI(reg3.UserID).Data);
            Assert.Equal(reg3.UserID.Split('-')[0], va.trx_id);
            Assert.Equal(KeyModel.BNI_VA_FORMAT + Padded("62" + local3.Substring(1)), va.virtual_account);
            // An inquiry under that trx_id must report the fixed customer name rather than the
            // registered name.
            Assert.Equal("SAMPLE TRADING COMPANY", Inquiry(va.trx_id).customer_name);
        }

        /// <summary>
        /// After the phone change is verified, recreating the account must open a billing keyed by
        /// the UserID's first segment with the new number. That segment must also be stored in the
        /// account row's Message.
        /// </summary>
        [Fact]
        public void RecreateBniVaOpensABillingUnderTheUserIdAndMarksTheVa()
        {
            var user = RegisterV1();
            string moved = NewLocalPhone();
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)v1.changePhone(new PhoneChangeModel { UserID = user.UserID, Password = Secure.EncryptAPP(user.Password), NewCallingCode = "62", NewPhone = moved }).Data);
            v1.verifyChangePhone(new PhoneChangeModel { UserID = user.UserID, Session = otp.Session, OTP = LastSms(otp.Phone), NewCallingCode = "62", NewPhone = moved });

            Assert.Equal("Sucess recreate BNI VA for Test User", v1.recreateBNIVAByUserID(user.UserID).Message);
            string trx = user.UserID.Split('-')[0];
            Assert.Equal(KeyModel.BNI_VA_FORMAT + Padded("62" + moved.Substring(1)), Inquiry(trx).virtual_account);
            using (var db = Db()) Assert.Equal(trx, db.tblM_User_VA.Single(p => p.UserID == user.UserID).Message);
        }

        /// <summary>
        /// The name is changed only in the database. changeBNIVAName, called with the stored phone,
        /// must carry it to the bank inquiry and to the account row's VAAccountHolder. v3
        /// updateVAName then sets a given name at the bank.
        /// </summary>
        [Fact]
        public void ChangeVaHolderNameAtTheBankInV1AndV3()
        {
            var user = RegisterV1();
            using (var db = Db())
            {
                db.tblM_User.Single(p => p.UserID == user.UserID).Name = "Test User Renamed";
                db.SaveChanges();
            }
            v1.changeBNIVAName(user.Phone);
            Assert.Equal("Test User Renamed", Inquiry(user.Phone).customer_name);
            using (var db = Db()) Assert.Equal("Test User Renamed", db.tblM_User_VA.Single(p => p.UserID == user.UserID).VAAccountHolder);

            v3.updateVAName("Holder Three", user.Phone);
            Assert.Equal("Holder Three", Inquiry(user.Phone).customer_name);
        }

        /// <summary>
        /// A verified user's billing is found with the stored phone as trx id, carrying the padded
        /// number, the registered name and va_status "1". An unknown trx id must not get "success".
        /// </summary>
        [Fact]
        public void InquiryVaReturnsTheBillingOfAKnownTrxId()
        {
            var user = RegisterV1();
            var billing = Inquiry(user.Phone);
            Assert.Equal(KeyModel.BNI_VA_FORMAT + Padded(user.Phone), billing.virtual_account);
            Assert.Equal("Test User", billing.customer_name);
            Assert.Equal("1", billing.va_status);
            Assert.NotEqual("success", v3.inquiryVA("no-such-trx").Status);
        }

        // ---- helpers ----

        TestUser RegisterV1(string cc = "62", string local = null)
        {
            // Registers and verifies in v1. otp.OTP ?? LastSms takes the code from the reply when
            // one is present, as for calling code 65, and from the latest SMS otherwise, as for
            // 62.
            local = local ?? NewLocalPhone();
            // The password is "pw-" plus eight hex digits of a new GUID, so each test user has its
            // own plaintext password.
            var user = new TestUser { CallingCode = cc, LocalPhone = local, Phone = cc + local.Substring(1), Password = "pw-" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            var otp = JsonConvert.DeserializeObject<OTPModel>((string)Ok(v1.register(new vw_User { Name = "Test User", CallingCode = cc, Phone = local, Email = NewEmail(), Password = Secure.EncryptAPP(user.Password) })).Data);
            user.UserID = otp.UserID;
            var ver = v1.verify(new OTPModel { UserID = otp.UserID, Session = otp.Session, OTP = otp.OTP ?? LastSms(user.Phone) });
            Ok(ver);
            return user;
        }

        /// <summary>
        /// Fails the test with the status and message in the assertion text, and returns the reply
        /// so a caller can go straight on to its Data.
        /// </summary>
        static OutputModel Ok(OutputModel reply)
        {
            Assert.True(reply.Status == "success", reply.Status + ": " + reply.Message);
            return reply;
        }

        /// <summary>
        /// Used only for v1 replies, whose Data is plain JSON.
        /// </summary>
        static OTPModel Otp(OutputModel reply)
        {
            return JsonConvert.DeserializeObject<OTPModel>((string)reply.Data);
        }

        /// <summary>
        /// v3 inquiryVA returns plain JSON in Data, unlike most v3 replies. A non-success reply
        /// fails the test before any parsing.
        /// </summary>
        eCollInquiryResponse Inquiry(string trxId)
        {
            var reply = v3.inquiryVA(trxId);
            Ok(reply);
            return JsonConvert.DeserializeObject<eCollInquiryResponse>((string)reply.Data);
        }

        /// <summary>
        /// Checks the account in both places. The database must hold exactly one account row for
        /// the user with the expected number and holder, and a payment method named "BNI VIRTUAL
        /// ACCOUNT". An inquiry with the phone as trx id must report the same number.
        /// </summary>
        void AssertBniVa(string uid, string phone, string name)
        {
            string number = KeyModel.BNI_VA_FORMAT + Padded(phone);
            using (var db = Db())
            {
                var va = db.tblM_User_VA.Single(p => p.UserID == uid);
                Assert.Equal(number, va.VANumber);
                Assert.Equal(name, va.VAAccountHolder);
                Assert.Equal("BNI VIRTUAL ACCOUNT", db.tblM_Payment_Method.Single(p => p.PaymentMethodID == va.PaymentMethodID).Name);
            }
            Assert.Equal(number, Inquiry(phone).virtual_account);
        }

        /// <summary>
        /// A 13-character number keeps a leading "0" and drops its first two characters; shorter
        /// ones are left-padded with zeros to 12. "628123456007" already has 12 characters and
        /// stays as it is, while the 11-character "60999888777" becomes "060999888777".
        /// </summary>
        static string Padded(string phone)
        {
            return phone.Length == 13 ? "0" + phone.Substring(2) : phone.PadLeft(12, '0');
        }

        static void AssertPassword(string uid, string password)
        {
            // Compares against EncryptDB of the plaintext, which relies on EncryptDB giving the
            // same output for the same input.
            using (var db = Db()) Assert.Equal(Secure.EncryptDB(password), db.tblM_User.Single(p => p.UserID == uid).Password);
        }

        static void AssertPhone(string uid, string phone)
        {
            // Expects the stored form, calling code followed by the local number without its
            // leading zero.
            using (var db = Db()) Assert.Equal(phone, db.tblM_User.Single(p => p.UserID == uid).Phone);
        }

        static void Ban(string uid)
        {
            // Sets the flag directly in the database, so the next login meets a banned account
            // without any service call.
            using (var db = Db())
            {
                db.tblM_User.Single(p => p.UserID == uid).isBanned = 1;
                db.SaveChanges();
            }
        }

        static void SetKyc(string id, int approved, int rejected)
        {
            // (1, 0) reads as "verified" and (0, 1) as "rejected" in the KYC status test.
            using (var db = Db())
            {
                var kyc = db.tblM_User_KYC.Single(p => p.ID == id);
                kyc.isApproved = approved;
                kyc.isRejected = rejected;
                db.SaveChanges();
            }
        }

        static string Device(string type)
        {
            // Each call makes a new AdvertiserID and Param3, so two calls never describe the same
            // device. Tests decrypt the result to recover Param3 as the expected DeviceID, and
            // only DeviceType changes between callers.
            return Enc(new tblH_User_Register { DeviceType = type, DeviceName = "Test Phone", Manufacturer = "Test", Brand = "test", Model = "T1", AdvertiserID = Guid.NewGuid().ToString(), Param3 = Guid.NewGuid().ToString() });
        }

        /// <summary>A local Indonesian-style number (leading 0, 11 digits), unique in this run.</summary>
        static string NewLocalPhone()
        {
            // "08" plus the six-digit run stem plus a three-digit counter suffix gives 11 digits;
            // stem "123456" and counter 7 give "08123456007".
            return "08" + run + (Interlocked.Increment(ref counter) % 1000).ToString("000");
        }

        static string NewEmail()
        {
            // A 32-hex-digit GUID keeps each generated address distinct, so the email check at
            // register never trips unless a test reuses one on purpose.
            return Guid.NewGuid().ToString("N") + "@test.example";
        }

        /// <summary>The code in the latest SMS the SMS gateway stand-in holds for the number.</summary>
        static string LastSms(string number)
        {
            // Assumes the gateway already holds at least one message for the number, and takes the
            // newest one as the last array element.
            var messages = JArray.Parse(Download(KeyModel.URL_SMS_GATEWAY + "/messages/" + number));
            // Returns the first run of six digits in that message, so a longer run of digits
            // earlier in the text would be cut to its first six.
            return Regex.Match((string)messages.Last["message"], "[0-9]{6}").Value;
        }

        static string OtherCode(string code)
        {
            // Always returns a six-digit value different from code, so a refusal can only come
            // from the mismatch.
            return code == "000000" ? "000001" : "000000";
        }

    }
}
