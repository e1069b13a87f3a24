/*
 * Calls the marketing, information, tracker and KYC services through the shared in-process host
 * and checks their answers against fixed seeded rows. v1 contracts return plain JSON in
 * OutputModel.Data. v3 contracts take and return payloads encrypted with Secure.EncryptAPP, so
 * Rows decrypts only when asked to. Several tests write rows (shown and read flags, tracker hits,
 * KYC submissions), so their expected results assume the seeded state rather than a database
 * already changed by an earlier run.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service;
using Talberex.Int.Script.Service.v3;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Marketing, information, tracker and KYC (jobs M1-M8), on the rows of data-marketing.sql.
    /// </summary>
    [Collection("host")]
    public class MarketingTests
    {
        readonly HostFixture host;

        public MarketingTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Requires a success status, then parses Data as a JSON array, decrypting it first for v3
        /// services; a payload that is not an array makes JArray.Parse throw.
        /// </summary>
        static JArray Rows(OutputModel op, bool encrypted)
        {
            Assert.Equal("success", op.Status);
            return JArray.Parse(encrypted ? Secure.DecryptAPP((string)op.Data) : (string)op.Data);
        }

        [Fact]
        public void PromoBannersTop4ActiveAndAll()
        {
            var v1 = host.Client<IMarketing>("Service/Marketing");
            // The expected 4, 5 and 6 rows mean the seed holds five active banners among six, and
            // the top-4 call stops at four.
            Assert.Equal(4, Rows(v1.getTop4ActivePromoBanner(), false).Count);
            Assert.Equal(5, Rows(v1.getAllActivePromoBanner(), false).Count);
            Assert.Equal(6, Rows(v1.getAllPromoBanner(), false).Count);
            var v3 = host.Client<IMarketingV3>("Service/v3/MarketingV3");
            Assert.Equal(4, Rows(v3.getTop4ActivePromoBanner(), true).Count);
            Assert.Equal(5, Rows(v3.getAllActivePromoBanner(), true).Count);
            Assert.Equal(6, Rows(v3.getAllPromoBanner(), true).Count);
        }

        [Fact]
        public void PromoProductsTop4ActiveAndAll()
        {
            var v1 = host.Client<IMarketing>("Service/Marketing");
            Assert.Equal(4, Rows(v1.getTop4ActivePromoProduct(), false).Count);
            Assert.Equal(5, Rows(v1.getAllActivePromoProduct(), false).Count);
            Assert.Equal("Pulsa", (string)Rows(v1.getAllPromoProduct(), false).First()["Type"]);
            var v3 = host.Client<IMarketingV3>("Service/v3/MarketingV3");
            Assert.Equal(4, Rows(v3.getTop4ActivePromoProduct(), true).Count);
            Assert.Equal(5, Rows(v3.getAllActivePromoProduct(), true).Count);
            Assert.Equal(6, Rows(v3.getAllPromoProduct(), true).Count);
        }

        [Fact]
        public void AnnouncementIsShownOnceThenReadOnce()
        {
            var info = host.Client<IInformationV3>("Service/v3/InformationV3");
            // Inputs are JSON encrypted with the app key; the flag payload names both the
            // announcement and the user.
            var user = Secure.EncryptAPP("{\"UserID\":\"USR-MKT-1\"}");
            var flag = Secure.EncryptAPP("{\"InformationID\":\"INF-1\",\"UserID\":\"USR-MKT-1\"}");

            var latest = info.getLatestInformation(user);
            Assert.Equal("success", latest.Status);
            Assert.Equal("INF-1", (string)JObject.Parse(Secure.DecryptAPP((string)latest.Data))["ID"]);
            Assert.Equal("Maintenance", (string)Rows(info.getAllInformation(user), true).Single()["Header"]);

            // The second identical flag must fail, so flagging counts only once per user and
            // announcement, and afterwards getLatestInformation no longer offers INF-1.
            Assert.Equal("success", info.flagShownInformation(flag).Status);
            Assert.Equal("failed", info.flagShownInformation(flag).Status);
            Assert.Equal("Latest information already show to this user", info.getLatestInformation(user).Message);
            Assert.Equal("success", info.flagReadInformation(flag).Status);
            Assert.Equal("failed", info.flagReadInformation(flag).Status);
        }

        [Fact]
        public void AnnouncementsOfAUserWithoutFlagsAndEmptyInput()
        {
            var info = host.Client<IInformationV3>("Service/v3/InformationV3");
            var stranger = Secure.EncryptAPP("{\"UserID\":\"USR-NONE\"}");
            Assert.Equal("No active information for this user", info.getLatestInformation(stranger).Message);
            Assert.Equal("No information", info.getAllInformation(stranger).Message);
            // An empty string is not a decryptable payload; the service must answer its generic
            // error instead of throwing.
            var empty = info.flagReadInformation("");
            Assert.Equal("failed", empty.Status);
            Assert.Equal("General error", empty.Message);
        }

        [Fact]
        public void TrackedLinkClickReturnsItsUrlAndIsCounted()
        {
            var tracker = host.Client<ITracker>("Service/Tracker");
            // The token resolves to its stored URL. The click is logged with the caller's address,
            // which is loopback here because the host runs in the test process.
            var click = tracker.addTrackerURL("promo-token");
            Assert.Equal("success", click.Status);
            Assert.Equal("https://www.example.com/promo", click.Data);
            using (var db = Db())
            {
                // At least one rather than exactly one, so the check still holds after earlier
                // clicks on the same seeded row.
                Assert.True(db.tblT_Tracker_URL.Single(p => p.ID == "TRK-1").Count >= 1);
                Assert.Contains(db.tblH_Tracker_URL, h => h.TrackerID == "TRK-1" && h.IPAddress == "127.0.0.1");
            }
            Assert.Equal("Token null", tracker.addTrackerURL("").Message);
            Assert.Equal("Token is not found", tracker.addTrackerURL("no-such-token").Message);
        }

        [Fact]
        public void KycOptionsAreTheActiveOnes()
        {
            // Values are sorted before comparing, so the service may return the options in any
            // order.
            Assert.Equal(new[] { "KTP", "Passport" }, Rows(host.Client<IKYC>("Service/KYC").getKYCOption(), false).Select(r => (string)r["Value"]).OrderBy(v => v));
            Assert.Equal(2, Rows(host.Client<IKYCV3>("Service/v3/KYCV3").getKYCOption(), true).Count);
        }

        [Fact]
        public void KycSubmissionIsStoredForAKnownUserOnly()
        {
            // One object is sent three times with edits: v1 takes the entity itself, while v3
            // takes it serialized and encrypted.
            var kyc = new tblM_User_KYC { UserID = "USR-MKT-1", KYCID = 1, KYCValue = "3171000000000001", KYCURL = "https://img.example.com/ktp.png", SelfieURL = "https://img.example.com/selfie.png" };
            Assert.Equal("success", host.Client<IKYC>("Service/KYC").addKYC(kyc).Status);

            var v3 = host.Client<IKYCV3>("Service/v3/KYCV3");
            kyc.KYCValue = "A1234567";
            Assert.Equal("success", v3.addKYC(Secure.EncryptAPP(JsonConvert.SerializeObject(kyc))).Status);
            kyc.UserID = "USR-NONE";
            Assert.Equal("User is not found", v3.addKYC(Secure.EncryptAPP(JsonConvert.SerializeObject(kyc))).Message);
            Assert.Equal("failed", v3.addKYC("").Status);
            // The expected two are the accepted v1 and v3 submissions; the refused unknown user
            // and the empty payload must add nothing.
            using (var db = Db())
                Assert.Equal(2, db.tblM_User_KYC.Count(p => p.UserID == "USR-MKT-1" && p.isApproved == 0));
        }
    }
}
