/*
 * Runs the security and admin operations of ISecurity through the host and checks each result
 * where it lands. Results are read from database rows written directly with Entity Framework
 * contexts, from BNI e-collection inquiries and from BRI balances. Push and SMS message lists are
 * downloaded over HTTP, and e-mails are read as .eml files in the pickup directory. Each test
 * first seeds its own users, devices, logins or transactions through the static helpers. Each
 * helper opens a fresh context and saves at once, so the host sees the rows before the call under
 * test. Phone numbers and codes are built from the class-wide run stamp and a shared counter.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.InquiryInvoice;
using Talberex.Int.Script.Disburse;
using Talberex.Int.Script.PaymentGateway.Indonesia;
using Talberex.Int.Script.Service;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Security and admin tools (jobs S1-S10, ISecurity) through the host. Virtual accounts are read back from the
    /// BNI e-collection stand-in, balances from the BRI stand-in, notifications from the push and SMS stand-ins,
    /// e-mails from the pickup directory.
    /// </summary>
    [Collection("host")]
    public class SecurityTests
    {
        /// <summary>
        /// Device type that checkFraudLogin is expected to treat as an emulator; seeded logins use
        /// this exact text.
        /// </summary>
        const string Emulator = "Android (Virtual Device)";
        /// <summary>
        /// Directory that Mails scans; if it doesn't exist, Mails reports no mail instead of
        /// failing.
        /// </summary>
        const string MailDirectory = "/tmp/talberex-mail";

        /// <summary>
        /// Client for the Service/Security endpoint; every test calls the service through it.
        /// </summary>
        readonly ISecurity security;

        /// <summary>
        /// DateTime.Now in milliseconds (Ticks / 10000), with only the last six digits kept and
        /// zero-padded, e.g. a value ending in 123456 gives "123456". It is set once when the class
        /// is first used, so all tests in a run share it.
        /// </summary>
        static readonly string run = (DateTime.Now.Ticks / 10000 % 1000000).ToString("000000");
        /// <summary>
        /// Shared by NewPhone, the company code and the SMS number. Interlocked.Increment keeps it
        /// consistent under concurrent calls, and callers use only its last two digits, so those
        /// digits repeat after 100 calls.
        /// </summary>
        static int counter;

        public SecurityTests(HostFixture host)
        {
            // Builds the client from the HostFixture that xUnit injects for the "host" collection;
            // classes in one collection share that fixture and don't run in parallel with one
            // another.
            security = host.Client<ISecurity>("Service/Security");
        }

        // ---- S1, S2: credentials and device ----

        [Fact]
        public void ValidateAcceptsThePhoneWithItsPassword()
        {
            string phone = NewPhone();
            NewUser(phone, "sandi-benar");
            // The password is stored with EncryptDB but sent with EncryptAPP, so validate only
            // passes if it matches the two encodings against each other.
            Assert.True(security.validate(phone, Secure.EncryptAPP("sandi-benar")));
        }

        [Fact]
        public void ValidateAndValidateAidRefuseAWrongPasswordOrAnUnknownPhone()
        {
            string phone = NewPhone(), unknown = NewPhone();
            string uid = NewUser(phone, "sandi-benar");
            // The unknown phone is later checked against an advertiser id that exists for another
            // user, so the refusal shows that validateAID ties the id to the phone's own user.
            AddDevice(uid, "aid-" + uid, DateTime.Now, 1, null);

            Assert.False(security.validate(phone, Secure.EncryptAPP("sandi-salah")));
            Assert.False(security.validate(unknown, Secure.EncryptAPP("sandi-benar")));
            Assert.False(security.validateAID(unknown, "aid-" + uid));
        }

        [Fact]
        public void ValidateAidComparesTheLatestDevicesAdvertiserId()
        {
            string phone = NewPhone();
            string uid = NewUser(phone, "pw");
            // The older device is inactive and was removed a day ago; its id must not be accepted
            // even though it once belonged to the user.
            AddDevice(uid, "aid-old-" + uid, DateTime.Now.AddDays(-30), 0, DateTime.Now.AddDays(-1));
            // Stored with two trailing spaces while the check sends it without them, so the
            // comparison is expected to ignore trailing whitespace in the stored value.
            AddDevice(uid, "aid-new-" + uid + "  ", DateTime.Now.AddDays(-1), 1, null);

            Assert.True(security.validateAID(phone, "aid-new-" + uid));
            Assert.False(security.validateAID(phone, "aid-old-" + uid));
        }

        // ---- S3: encoding helpers ----

        [Fact]
        public void EncodingHelpersMatchSecureAndInvertEachOther()
        {
            // Contains an en dash and a check mark, so the UTF-8 handling is tested beyond ASCII.
            const string text = "Saldo Rp 25.000 – ✓";
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), security.base64Encode(text));
            Assert.Equal(text, security.base64Decode(Convert.ToBase64String(Encoding.UTF8.GetBytes(text))));

            // App encryption is checked only by round trips in both directions. DB encryption is
            // also compared by exact ciphertext below, so EncryptDB must give the same output for
            // the same text.
            Assert.Equal(text, Secure.DecryptAPP(security.encryptapp(text)));
            Assert.Equal(text, security.decryptapp(Secure.EncryptAPP(text)));

            Assert.Equal(Secure.EncryptDB(text), security.encryptdb(text));
            Assert.Equal(text, security.decryptdb(Secure.EncryptDB(text)));

            // dbtoapp and apptodb convert between the two cipher formats directly; neither returns
            // plain text.
            Assert.Equal(text, Secure.DecryptAPP(security.dbtoapp(Secure.EncryptDB(text))));
            Assert.Equal(Secure.EncryptDB(text), security.apptodb(Secure.EncryptAPP(text)));
        }

        // ---- S4: BNI virtual accounts ----

        [Fact]
        public void CreateBniVaForAPartnerACompanyAndATest()
        {
            string mitraPhone = NewPhone(), mitraId = "MTR-" + Guid.NewGuid().ToString("N");
            // The expected VA is the format prefix, then "0", then the phone without its two-digit
            // calling code. For example, 6281412345601 gives prefix + "0" + "81412345601". The
            // billing is then looked up by the full phone.
            Assert.Equal(KeyModel.BNI_VA_FORMAT + "0" + mitraPhone.Substring(2), security.createBNIVAMitra(mitraId, "Mitra Sejahtera", mitraPhone));
            Assert.Equal("Mitra Sejahtera", Inquiry(mitraPhone).customer_name);

            // Company code: "CMP", the run stamp and the counter value, with no padding.
            string company = "CMP" + run + Interlocked.Increment(ref counter);
            // The service gets the code with a "-jkt" suffix but the inquiry uses the bare code,
            // so the billing id is expected without the suffix. The VA must be the prefix followed
            // by twelve digits.
            Assert.True(security.createBNIVACompany("PT Maju Bersama", company + "-jkt"));
            var billing = Inquiry(company);
            Assert.Equal("PT Maju Bersama", billing.customer_name);
            Assert.Matches("^" + KeyModel.BNI_VA_FORMAT + "[0-9]{12}$", billing.virtual_account);

            // the test VA's billing id is random; its VA number (the padded phone) is then taken
            string testPhone = NewPhone().Substring(1);
            // NewPhone without its first digit gives twelve characters, used below as both the
            // billing id and the VA number.
            Assert.True(security.createBNIVATest("Test Holder", testPhone));
            // A second billing on the same number must come back with status "102", not "000".
            Assert.Equal("102", VAIndonesia.createBNIVA("Other Holder", testPhone, testPhone).status);
        }

        [Fact]
        public void CreateBniVaClosePaymentBillsTheWholeAmountOnANewAccountEachTime()
        {
            // One very large amount and one ordinary amount, each billed on a fresh phone.
            var accounts = new[] { 20000001, 150000 }.Select(amount =>
            {
                eCollResponse reply = VAIndonesia.createBNIVAClosePayment("Close Payment", NewPhone(), amount);

                Assert.Equal("000", reply.status);
                // The reply data is decrypted with the e-collection client id and key; the created
                // trx_id is then looked up to confirm the billed amount.
                var created = JObject.Parse(Secure.BNIECollDecrypt(reply.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
                Assert.Equal(amount.ToString(), Inquiry((string)created["trx_id"]).trx_amount);
                return (string)created["virtual_account"];
            }).ToList();

            // Two close-payment billings must not share a virtual account.
            Assert.NotEqual(accounts[0], accounts[1]);
        }

        // ---- S5: BRI test transfer ----

        [Fact]
        public void TestTransferBriMovesTheAmountBetweenTheTwoTestAccounts()
        {
            // Fixed source and beneficiary accounts that testTransferBRI is expected to move money
            // between; both balances are read before and after the call.
            const string source = "888801000157508", beneficiary = "888801000003301";
            decimal sourceBefore = BriBalance(source), beneficiaryBefore = BriBalance(beneficiary);

            // 12345.5 is exact in float because .5 is a binary half, so the decimal comparisons
            // with 12345.5m below hold without rounding.
            security.testTransferBRI(12345.5f);

            Assert.Equal(sourceBefore - 12345.5m, BriBalance(source));
            Assert.Equal(beneficiaryBefore + 12345.5m, BriBalance(beneficiary));
        }

        // ---- S6: transaction burst ----

        [Fact]
        public void CheckTimeTransactionFindsMoreThanTwoInTwoMinutesAndMailsOnlyThen()
        {
            // One second back, as a margin for the write-time filter in Mails.
            DateTime start = DateTime.Now.AddSeconds(-1);
            string burst = NewUser(NewPhone(), "pw"), calm = NewUser(NewPhone(), "pw");
            // Transactions 10, 30 and 60 seconds ago all fall inside a two-minute window. The calm
            // user's third transaction is 300 seconds back, which leaves only two inside.
            foreach (int seconds in new[] { 10, 30, 60 }) NewTransaction(burst, DateTime.Now.AddSeconds(-seconds));
            foreach (int seconds in new[] { 10, 30, 300 }) NewTransaction(calm, DateTime.Now.AddSeconds(-seconds));

            Assert.True(security.checkTimeTransaction(burst));
            Assert.False(security.checkTimeTransaction(calm));

            // Exactly one mail for the burst user and none for the calm user, matched by address
            // since start.
            Assert.Single(Mails(burst, start));
            Assert.Empty(Mails(calm, start));
        }

        // ---- S7: emulator logins ----

        [Fact]
        public void CheckFraudLoginBansAUserWithAVerifiedEmulatorLogin()
        {
            DateTime start = DateTime.Now.AddSeconds(-1);
            string uid = NewUser(NewPhone(), "emu-pw");
            // Two verified logins from the emulator device type; the user's stored password is
            // EncryptDB of "emu-pw".
            AddLogin(uid, Emulator, 1);
            AddLogin(uid, Emulator, 1);

            security.checkFraudLogin();

            // After a ban, the stored password is expected to be the DB encryption of the fixed
            // fraud password.
            string fraudPassword = Secure.EncryptDB(KeyModel.FRAUD_PASSWORD);
            using (var db = Db())
            {
                var user = db.tblM_User.Single(u => u.UserID == uid);
                // The ban flag and the replaced password are checked together.
                Assert.Equal(new object[] { 1, fraudPassword }, new object[] { user.isBanned, user.Password });
            }
            // The fraud record is kept in a separate database, opened with the fraud connection
            // string.
            using (var dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD))
            {
                var fraud = dbf.tblT_Fraud.Single(f => f.UserID == uid);
                // The record keeps the old password (EncryptDB of "emu-pw") next to the new fraud
                // password, with status "Suspected" and isRecovered 0.
                Assert.Equal(new object[] { "Login Fraud Detected", "Suspected", Secure.EncryptDB("emu-pw"), fraudPassword, 0 },
                    new object[] { fraud.Subject, fraud.Status, fraud.Password, fraud.CurrentPassword, fraud.isRecovered });
            }
            Assert.Single(Mails(uid, start));
        }

        [Fact]
        public void CheckFraudLoginLeavesAUserWithoutAVerifiedEmulatorLoginAlone()
        {
            DateTime start = DateTime.Now.AddSeconds(-1);
            // One user has a verified login from an ordinary Android device, the other an
            // unverified (isVerify 0) emulator login. Neither condition alone may lead to a ban.
            string phoneUser = NewUser(NewPhone(), "pw-real"), tried = NewUser(NewPhone(), "pw-tried");
            AddLogin(phoneUser, "Android", 1);
            AddLogin(tried, Emulator, 0);

            security.checkFraudLogin();

            using (var db = Db())
            using (var dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD))
            {
                // For both users: not banned, password unchanged, no fraud record and no mail.
                foreach (var pair in new[] { Tuple.Create(phoneUser, "pw-real"), Tuple.Create(tried, "pw-tried") })
                {
                    var user = db.tblM_User.Single(u => u.UserID == pair.Item1);
                    Assert.Equal(new object[] { 0, Secure.EncryptDB(pair.Item2) }, new object[] { user.isBanned, user.Password });
                    Assert.False(dbf.tblT_Fraud.Any(f => f.UserID == pair.Item1));
                    Assert.Empty(Mails(pair.Item1, start));
                }
            }
        }

        // ---- S8, S9: notifications ----

        [Fact]
        public void TestPushNotifReachesEveryActiveDevice()
        {
            string uid = NewUser(NewPhone(), "pw");
            // Active device added two days ago; its DeviceID is the push token whose message list
            // is read below.
            string active = AddDevice(uid, "aid-1", DateTime.Now.AddDays(-2), 1, null);
            // Inactive device with a removal date; it must receive nothing, so its list stays
            // "[]".
            string removed = AddDevice(uid, "aid-2", DateTime.Now.AddDays(-9), 0, DateTime.Now.AddDays(-2));

            Assert.True(security.testPushNotif());

            // The push service lists messages per device token; the last one must be the test
            // notification.
            var received = JArray.Parse(Download(KeyModel.URL_PUSH_NOTIFICATION + "/devices/" + active));
            Assert.Equal(new[] { "Test", "Test Push" }, new[] { (string)received.Last["title"], (string)received.Last["body"] });
            Assert.Equal("[]", Download(KeyModel.URL_PUSH_NOTIFICATION + "/devices/" + removed));
        }

        [Fact]
        public void SendSmsWorldwideSendsToTheCallingCodeAndNumber()
        {
            // Nine digits: "9", the six-digit run stamp and two counter digits.
            string number = "9" + run + (Interlocked.Increment(ref counter) % 100).ToString("00");
            security.sendSMSWorldwide("65", number, "Talberex: pesan uji " + number);

            // Messages are listed under calling code plus number, hence the "65" prefix. Single
            // requires exactly one message for this fresh number.
            var messages = JArray.Parse(Download(KeyModel.URL_SMS_GATEWAY + "/messages/65" + number));
            Assert.Equal("Talberex: pesan uji " + number, (string)messages.Single()["message"]);
        }

        // ---- S10: top-up back-fill ----

        [Fact]
        public void InitialTopupDestinationCopiesTotalIntoTotalDestinationOfEveryTopup()
        {
            string uid = NewUser(NewPhone(), "pw");
            // One top-up has no TotalDestination, and one has a TotalDestination (300000) that
            // differs from its Total (20); both must end up equal to Total.
            string empty = NewTopup(uid, 150.5, null), differing = NewTopup(uid, 20, 300000);

            // The returned count is compared with every top-up row in the table, not only these
            // two, so the back-fill is expected to touch all rows.
            int count = security.initialTopupDestination();

            using (var db = Db())
            {
                Assert.Equal(db.tblT_Transaction_Topup.Count(), count);
                Assert.Equal(150.5, db.tblT_Transaction_Topup.Single(t => t.ID == empty).TotalDestination);
                Assert.Equal(20, db.tblT_Transaction_Topup.Single(t => t.ID == differing).TotalDestination);
                // No row in the whole table may keep a TotalDestination that differs from its
                // Total.
                Assert.False(db.tblT_Transaction_Topup.Any(t => t.TotalDestination != t.Total));
            }
        }

        // ---- helpers ----

        /// <summary>An Indonesian number with its calling code (13 digits), unique in this run.</summary>
        static string NewPhone()
        {
            // "62814", six run digits and two counter digits: 5 + 6 + 2 = 13 characters, e.g.
            // "6281412345607".
            return "62814" + run + (Interlocked.Increment(ref counter) % 100).ToString("00");
        }

        /// <summary>An active, verified wallet user with an e-mail address, the password stored as the app does, and a zero balance.</summary>
        static string NewUser(string phone, string password)
        {
            // "SEC-" plus a 32-hex-digit Guid. Its lower-case form plus "@test.example" is the
            // address that Mails searches for.
            string uid = "SEC-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                db.tblM_User.Add(new tblM_User
                {
                    UserID = uid, CountryID = 103, Name = "Security " + uid.Substring(4, 8), Phone = phone, Email = uid.ToLower() + "@test.example",
                    Password = Secure.EncryptDB(password), DateJoin = DateTime.Now, isActive = 1, DateActivated = DateTime.Now,
                    isVerified = 1, DateVerified = DateTime.Now, isBanned = 0,
                });
                // Balance row with an encrypted zero balance and hold, so operations that read the
                // balance find one.
                db.tblM_User_Balance.Add(new tblM_User_Balance { UserID = uid, Balance = Secure.EncryptDB("0"), BalanceHold = Secure.EncryptDB("0"), DateModified = DateTime.Now, DateExpired = DateTime.Now.AddYears(5) });
                db.SaveChanges();
            }
            return uid;
        }

        /// <summary>Registers a device; returns its DeviceID (the push token).</summary>
        static string AddDevice(string uid, string aid, DateTime added, int active, DateTime? removed)
        {
            // A fresh push token for each device, so its message list starts empty.
            string device = "push-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                db.tblM_User_Device.Add(new tblM_User_Device
                {
                    UserID = uid, DeviceID = device, DeviceType = "Android", DeviceName = "Test Phone", Manufacturer = "Test", Brand = "test", Model = "T1",
                    AdvertiserID = aid, isActive = active, DateAdded = added, DateRemoved = removed,
                });
                db.SaveChanges();
            }
            return device;
        }

        /// <summary>
        /// Records a login-history row with the given device type and isVerify flag; the advertiser
        /// id is random and the row expires after 15 minutes.
        /// </summary>
        static void AddLogin(string uid, string deviceType, int verified)
        {
            using (var db = Db())
            {
                db.tblH_User_Login.Add(new tblH_User_Login
                {
                    ID = Guid.NewGuid().ToString(), UserID = uid, Code = "123456", DeviceType = deviceType, DeviceName = "Test Phone", Manufacturer = "Test",
                    Brand = "test", Model = "T1", AdvertiserID = Guid.NewGuid().ToString(), isVerify = verified, DateCreated = DateTime.Now, DateExpired = DateTime.Now.AddMinutes(15),
                });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a successful 10000 "Pulsa" transaction at the given time. First throws if no
        /// "Pulsa" product exists, while the BALANCE payment method becomes null when absent.
        /// </summary>
        static void NewTransaction(string uid, DateTime date)
        {
            using (var db = Db())
            {
                db.tblT_Transaction.Add(new tblT_Transaction
                {
                    TransactionID = "TRX-" + Guid.NewGuid().ToString("N"), ProductID = db.tblM_Product.Where(p => p.Product == "Pulsa").Select(p => p.ProductID).First(),
                    UserID = uid, Amount = 10000, AdminFee = 0, UniqCode = 0, Total = 10000,
                    PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault(),
                    Status = "success", DateCreated = date, DateExpired = date.AddDays(1), isActive = 1,
                });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a completed, paid IDR top-up with Amount and Total both set to total and
        /// TotalDestination as given (null allowed), and returns its ID.
        /// </summary>
        static string NewTopup(string uid, double total, double? totalDestination)
        {
            string id = Guid.NewGuid().ToString();
            using (var db = Db())
            {
                db.tblT_Transaction_Topup.Add(new tblT_Transaction_Topup
                {
                    ID = id, TopupID = "TOP-" + id.Substring(0, 8), UserID = uid, CountryID = 103, Amount = total, AdminFee = 0, UniqCode = 0,
                    Total = total, TotalCurrency = "IDR", TotalDestination = totalDestination, TotalDestinationCurrency = "IDR",
                    Status = "completed", isActive = 1, isPaid = 1, DateCreated = DateTime.Now, DateModified = DateTime.Now,
                });
                db.SaveChanges();
            }
            return id;
        }

        /// <summary>The e-mails written to the pickup directory for the user since start.</summary>
        static string[] Mails(string uid, DateTime start)
        {
            string address = uid.ToLower() + "@test.example";
            // A missing directory means no mail has been written.
            if (!Directory.Exists(MailDirectory)) return new string[0];
            // Counts only .eml files written since start whose text contains the user's address;
            // each candidate file is read in full.
            return Directory.GetFiles(MailDirectory, "*.eml").Where(f => File.GetLastWriteTime(f) >= start && File.ReadAllText(f).Contains(address)).ToArray();
        }

        /// <summary>
        /// Looks up a billing by trx id. The status must be "000" before the data is decrypted and
        /// deserialized.
        /// </summary>
        static eCollInquiryResponse Inquiry(string trxId)
        {
            eCollResponse reply = VAIndonesia.inquiryBNIVA(trxId);
            Assert.Equal("000", reply.status);
            return JsonConvert.DeserializeObject<eCollInquiryResponse>(Secure.BNIECollDecrypt(reply.data, KeyModel.BNI_ECOLLECTION_CLIENT_ID, KeyModel.BNI_ECOLLECTION_KEY));
        }

        /// <summary>
        /// Reads an account through BRIAPI and requires response code "0100". The balance text is
        /// parsed with the invariant culture, so "." is read as the decimal point on any machine.
        /// </summary>
        static decimal BriBalance(string account)
        {
            var reply = BRIAPI.Account(account);
            Assert.Equal("0100", reply.responseCode);
            return decimal.Parse(reply.data.sourceAccountBalace, CultureInfo.InvariantCulture);
        }

    }
}
