using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.BRI.AccountValidation;
using Talberex.Int.Model.Disburse.BRI.TransferOther;
using Talberex.Int.Model.Disburse.MM;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Disburse;
using Talberex.Int.Script.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Int.Script.Service.v2;
using Talberex.Int.Script.Service.v3;
using Talberex.Int.Script.Service.v3.Product;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Transfers and withdrawals (jobs W1-W19) through the host against the MM, BRI, Xendit and Iris
    /// stand-ins. Bank accounts they know: BRI 020601000000002 BUDI SANTOSO (active), 020601000000004
    /// (closed); BCA (clearing 014) 8800112233 DEWI LESTARI, 8800998877 (closed); Mandiri 1370012345678
    /// HENDRA GUNAWAN. Seeded banks: BankID 2 bri/002, 8 mandiri/008, 14 bca/014, 27 maybank (country 133).
    /// </summary>
    [Collection("host")]
    public class TransferTests
    {
        /// <summary>
        /// BankIDs used as the BankID column of beneficiary and bank account rows and compared
        /// against BankID values the services return.
        /// </summary>
        const long BRI = 2, MANDIRI = 8, BCA = 14, MAYBANK = 27;
        /// <summary>
        /// The one password every seeded user gets (stored with Secure.EncryptDB in NewUser); Hash
        /// sends it back so password checks pass, and a prefixed copy makes them fail.
        /// </summary>
        const string Password = "Transfer#2024";
        /// <summary>
        /// Shared by every test in the "host" collection; it gives the service clients for each
        /// contract path.
        /// </summary>
        readonly HostFixture host;

        public TransferTests(HostFixture host)
        {
            // xUnit passes the same collection fixture to each test, so the host is started once
            // for all of them.
            this.host = host;
        }

        /// <summary>
        /// Client for a v1 product contract, reached under "Service/Product/"; the name picks the
        /// endpoint, e.g. "Transfer" or "Withdraw".
        /// </summary>
        T V1<T>(string name) { return host.Client<T>("Service/Product/" + name); }
        /// <summary>
        /// Client for a v3 product contract under "Service/v3/Product/"; its requests go through
        /// Enc and its Data comes back in a form that Plain or Secure.DecryptAPP reads.
        /// </summary>
        T V3<T>(string name) { return host.Client<T>("Service/v3/Product/" + name); }

        [Fact]
        public void GetUserByPhoneFindsTheWalletRecipient()
        {
            // Seeded phones look like "628" plus ten digits, so Phone(recipient).Substring(2)
            // drops the leading "62" and the v1 call sends it back as a local number starting with
            // "0".
            string sender = NewUser(false), recipient = NewUser(false);
            var op = V1<ITransferAccount>("TransferAccount").getUserByPhone(new vw_User { CallingCode = "62", Phone = "0" + Phone(recipient).Substring(2), UserID = sender });

            Assert.Equal("success", op.Status);
            Assert.Equal(recipient, (string)JToken.Parse((string)op.Data)["UserID"]);
        }

        [Fact]
        public void GetUserByPhoneV3FindsTheWalletRecipient()
        {
            string sender = NewUser(false), recipient = NewUser(false);
            // Unlike the v1 test, the phone goes without the leading "0", so the lookup is
            // expected to find the user in both forms.
            var op = V3<ITransferAccountV3>("TransferAccountV3").getUserByPhone(Enc(new { CallingCode = "62", Phone = Phone(recipient).Substring(2), UserID = sender }));

            Assert.Equal("success", op.Status);
            Assert.Equal(recipient, (string)Plain(op.Data)["UserID"]);
        }

        [Fact]
        public void GetUserByPhoneRefusesTheCallersOwnPhoneAndAnUnknownPhone()
        {
            string uid = NewUser(false);

            // The caller asks for its own number, which must be refused rather than answered with
            // its own UserID.
            var self = V1<ITransferAccount>("TransferAccount").getUserByPhone(new vw_User { CallingCode = "62", Phone = "0" + Phone(uid).Substring(2), UserID = uid });
            // "0899" plus eight digits from Unique is never given to a seeded user, whose phones
            // start with "628", so the lookup has no match.
            var unknown = V3<ITransferAccountV3>("TransferAccountV3").getUserByPhone(Enc(new { CallingCode = "62", Phone = "0899" + Unique(8), UserID = uid }));

            Assert.Equal(new[] { "failed", "Anda tidak bisa melakukan transfer ke akun Anda sendiri" }, new[] { self.Status, self.Message });
            Assert.Equal(new[] { "failed", "Nomor HP tidak terdaftar" }, new[] { unknown.Status, unknown.Message });
        }

        [Fact]
        public void GetAdminFeeGivesTheFeeOfEachTransferProduct()
        {
            // Each product reports the admin fee row of its own product name; Fee reads the
            // expected row straight from tblM_Product_AdminFee.
            var transfer = V1<ITransfer>("Transfer").getAdminFee();
            var account = V1<ITransferAccount>("TransferAccount").getAdminFee();
            var withdraw = V1<IWithdraw>("Withdraw").getAdminFee();

            // JToken.EqualityComparer compares the JSON trees, so property order in the service's
            // JSON does not matter.
            Assert.Equal(Fee("TRANSFER"), JToken.Parse((string)transfer.Data), JToken.EqualityComparer);
            Assert.Equal(Fee("TRANSFER ACCOUNT"), JToken.Parse((string)account.Data), JToken.EqualityComparer);
            Assert.Equal(Fee("WITHDRAW"), JToken.Parse((string)withdraw.Data), JToken.EqualityComparer);
            Assert.Equal(new[] { "success", "success", "success" }, new[] { transfer.Status, account.Status, withdraw.Status });
        }

        [Fact]
        public void GetAdminFeeV3GivesTheFeeOfEachTransferProduct()
        {
            var transfer = V3<ITransferBankV3>("TransferBankV3").getAdminFee();
            var account = V3<ITransferAccountV3>("TransferAccountV3").getAdminFee();
            var withdraw = V3<IWithdrawV3>("WithdrawV3").getAdminFee();

            // Plain turns the v3 Data into the same JSON shape that the v1 calls return parsed.
            Assert.Equal(Fee("TRANSFER"), Plain(transfer.Data), JToken.EqualityComparer);
            Assert.Equal(Fee("TRANSFER ACCOUNT"), Plain(account.Data), JToken.EqualityComparer);
            Assert.Equal(Fee("WITHDRAW"), Plain(withdraw.Data), JToken.EqualityComparer);
        }

        [Fact]
        public void GetCategoryListsTheActiveCategoriesOldestFirst()
        {
            var transfer = V1<ITransfer>("Transfer").getCategory();
            var account = V1<ITransferAccount>("TransferAccount").getCategory();

            // The lists are compared in order, not sorted, so the services must give the active
            // categories oldest DateCreated first, as Categories() does.
            Assert.Equal(Categories(), Ids(JToken.Parse((string)transfer.Data)));
            Assert.Equal(Categories(), Ids(JToken.Parse((string)account.Data)));
            // Family is checked through Named so that the category text and image URL are also
            // checked, not only the IDs.
            Assert.Equal(Family, Named(JToken.Parse((string)transfer.Data)));
            Assert.Equal(Family, Named(JToken.Parse((string)account.Data)));
        }

        [Fact]
        public void GetCategoryV3ListsTheActiveCategoriesOldestFirst()
        {
            var transfer = V3<ITransferBankV3>("TransferBankV3").getCategory();
            var account = V3<ITransferAccountV3>("TransferAccountV3").getCategory();

            Assert.Equal(Categories(), Ids(Plain(transfer.Data)));
            Assert.Equal(Categories(), Ids(Plain(account.Data)));
            Assert.Equal(Family, Named(Plain(transfer.Data)));
            Assert.Equal(Family, Named(Plain(account.Data)));
        }

        [Fact]
        public void GetTransferCountryAvailableListsTheActiveDestinations()
        {
            List<long?> active;
            // CountryID is nullable in the view, hence List<long?>; it is sorted so it can be
            // compared with the sorted service answers.
            using (var db = Db()) active = db.vw_Product_Transfer.Where(p => p.isActive == 1).Select(p => p.CountryID).OrderBy(c => c).ToList();

            var v1 = V1<ITransfer>("Transfer").getTransferCountryAvailable();
            var v3 = V3<ITransferBankV3>("TransferBankV3").getTransferCountryAvailable();

            // Country 103 must be among the active destinations, so the two equality checks below
            // cannot pass on an empty list.
            Assert.Contains(103L, active.Select(c => c.Value));
            // Service order is not checked: both sides are sorted before comparing.
            Assert.Equal(active, JToken.Parse((string)v1.Data).Select(c => (long?)c["CountryID"]).OrderBy(c => c));
            Assert.Equal(active, Plain(v3.Data).Select(c => (long?)c["CountryID"]).OrderBy(c => c));
        }

        [Fact]
        public void GetBeneficiaryListGivesTheActiveBeneficiariesAllOrOfOneCountry()
        {
            string uid = NewUser(false);
            // The second beneficiary is in country 133 while the first takes the default 103, so
            // the per-country call below can tell them apart.
            string id = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI"), my = Beneficiary(uid, MAYBANK, "114011223344", "RINA KURNIAWATI", 133);
            // Active 0 makes this row inactive; it must appear in neither list even though its
            // country is 103.
            Beneficiary(uid, BCA, "8800998877", "YOGI SAPUTRA", 103, 0);
            var transfer = V1<ITransfer>("Transfer");

            var all = transfer.getBeneficiaryList(uid);
            // Sorting both sides makes this an order-free comparison of the active IDs.
            Assert.Equal(new[] { id, my }.OrderBy(x => x), JToken.Parse((string)all.Data).Select(b => (string)b["BeneficiaryID"]).OrderBy(x => x));
            var malaysia = transfer.getBeneficiaryListByCountryID(uid, 133);
            Assert.Equal(new[] { my }, JToken.Parse((string)malaysia.Data).Select(b => (string)b["BeneficiaryID"]));
            // A fresh user has no beneficiaries; the service answers "failed" with a message
            // instead of an empty list.
            var none = transfer.getBeneficiaryList(NewUser(false));
            Assert.Equal(new[] { "failed", "No beneficiaries found." }, new[] { none.Status, none.Message });
        }

        [Fact]
        public void GetBeneficiaryListV3GivesTheActiveBeneficiariesAllOrOfOneCountry()
        {
            string uid = NewUser(false);
            string id = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI"), my = Beneficiary(uid, MAYBANK, "114011223344", "RINA KURNIAWATI", 133);
            var transfer = V3<ITransferBankV3>("TransferBankV3");

            var all = transfer.getBeneficiaryList(Enc(new { UserID = uid }));
            // Country 103 holds only the BCA beneficiary, so the Maybank one in 133 must be left
            // out.
            var indonesia = transfer.getBeneficiaryListByCountryID(Enc(new { UserID = uid, CountryID = 103 }));

            Assert.Equal(new[] { id, my }.OrderBy(x => x), Plain(all.Data).Select(b => (string)b["BeneficiaryID"]).OrderBy(x => x));
            Assert.Equal(new[] { id }, Plain(indonesia.Data).Select(b => (string)b["BeneficiaryID"]));
        }

        [Fact]
        public void AddBeneficiaryOnceThenDeleteIt()
        {
            string uid = NewUser(false);
            var transfer = V1<ITransfer>("Transfer");
            // The same object is sent twice, so the second add is a duplicate of the first.
            var ben = new tblM_User_Beneficiary { UserID = uid, CountryID = 103, BankID = BCA, Account = "8800112233" };

            Assert.Equal("success", transfer.addBeneficiary(ben).Status);
            // A second add with the same user, country, bank and account is turned away with this
            // message, and Single below proves that no second row was written.
            Assert.Equal("Beneficiary is registered", transfer.addBeneficiary(ben).Message);
            var row = Beneficiaries(uid).Single();
            // isActive starts at 1; BankID is compared as the long constant BCA because the values
            // are boxed and must match in type.
            Assert.Equal(new object[] { 103L, BCA, "8800112233", 1 }, new object[] { row.CountryID, row.BankID, row.Account, row.isActive });

            // Only BeneficiaryID is filled in: the delete finds the row by that ID alone.
            Assert.Equal("success", transfer.deleteBeneficiary(new tblM_User_Beneficiary { BeneficiaryID = row.BeneficiaryID }).Status);
            // Deleting twice gives a message instead of success, so the delete looks at the
            // current isActive.
            Assert.Equal("Beneficiary is already deleted", transfer.deleteBeneficiary(new tblM_User_Beneficiary { BeneficiaryID = row.BeneficiaryID }).Message);
            // The delete is soft: the row stays and only isActive goes to 0, which is why Single
            // still finds it.
            Assert.Equal(0, Beneficiaries(uid).Single().isActive);
        }

        [Fact]
        public void AddBeneficiaryV3ThenDeleteIt()
        {
            string uid = NewUser(false);
            var transfer = V3<ITransferBankV3>("TransferBankV3");

            Assert.Equal("success", transfer.addBeneficiary(Enc(new { UserID = uid, CountryID = 103, BankID = MANDIRI, Account = "1370012345678" })).Status);
            var row = Beneficiaries(uid).Single();
            Assert.Equal(new object[] { MANDIRI, "1370012345678", 1 }, new object[] { row.BankID, row.Account, row.isActive });

            Assert.Equal("success", transfer.deleteBeneficiary(Enc(new { BeneficiaryID = row.BeneficiaryID })).Status);
            Assert.Equal(0, Beneficiaries(uid).Single().isActive);
        }

        [Fact]
        public void GetBankListByCountryIDGivesTheActiveBanksOfThatCountry()
        {
            // v1 takes the country as a plain argument, v3 inside an encrypted request; 103 and
            // 133 are checked against the active rows of vw_Bank.
            var v1 = V1<IWithdraw>("Withdraw").getBankListByCountryID(103);
            var v3 = V3<IWithdrawV3>("WithdrawV3").getBankListByCountryID(Enc(new { CountryID = 133 }));

            Assert.Equal(Banks(103), JToken.Parse((string)v1.Data).Select(b => (long)b["BankID"]).OrderBy(b => b));
            Assert.Equal(Banks(133), Plain(v3.Data).Select(b => (long)b["BankID"]).OrderBy(b => b));
            // BCA must be active in 103, so the comparison above cannot pass with an empty bank
            // list.
            Assert.Contains(BCA, Banks(103));
            // BankID 11 is not an active bank of country 103; the Xendit test below uses it for an
            // unsupported bank.
            Assert.DoesNotContain(11L, Banks(103));
        }

        [Fact]
        public void GetBankAccountListsGiveAllApprovedOrPendingAccounts()
        {
            string uid = NewUser(false);
            // The last argument is isApproved: 1 for the approved account, 0 for the pending one.
            string approved = BankAccount(uid, BCA, "1234567890", 103, 1), pending = BankAccount(uid, MANDIRI, "1370098765432", 103, 0);
            // An approved account in country 133, so it shows up only in the unfiltered list.
            string abroad = BankAccount(uid, MAYBANK, "114011223344", 133, 1);
            var withdraw = V1<IWithdraw>("Withdraw");

            var all = withdraw.getBankAccountList(uid);
            var ok = withdraw.getBankAccountListByCountryID(uid, 103);
            var waiting = withdraw.getBankAccountListPendingByCountryID(uid, 103);

            // The unfiltered list holds every active account whatever its approval or country; it
            // is compared sorted.
            Assert.Equal(new[] { approved, pending, abroad }.OrderBy(x => x), JToken.Parse((string)all.Data).Select(b => (string)b["UserBankID"]).OrderBy(x => x));
            // The per-country list gives only approved accounts of country 103, so the pending one
            // is left out.
            Assert.Equal(new[] { approved }, JToken.Parse((string)ok.Data).Select(b => (string)b["UserBankID"]));
            // The pending list gives the opposite set: accounts of 103 not yet approved.
            Assert.Equal(new[] { pending }, JToken.Parse((string)waiting.Data).Select(b => (string)b["UserBankID"]));
        }

        [Fact]
        public void GetBankAccountListsV3GiveAllApprovedOrPendingAccounts()
        {
            string uid = NewUser(false);
            string approved = BankAccount(uid, BCA, "1234567890", 103, 1), pending = BankAccount(uid, MANDIRI, "1370098765432", 103, 0);
            var withdraw = V3<IWithdrawV3>("WithdrawV3");

            var all = withdraw.getBankAccountList(Enc(new { UserID = uid }));
            var ok = withdraw.getBankAccountListByCountryID(Enc(new { UserID = uid, CountryID = 103 }));
            var waiting = withdraw.getBankAccountListPendingByCountryID(Enc(new { UserID = uid, CountryID = 103 }));

            Assert.Equal(new[] { approved, pending }.OrderBy(x => x), Plain(all.Data).Select(b => (string)b["UserBankID"]).OrderBy(x => x));
            Assert.Equal(new[] { approved }, Plain(ok.Data).Select(b => (string)b["UserBankID"]));
            Assert.Equal(new[] { pending }, Plain(waiting.Data).Select(b => (string)b["UserBankID"]));
        }

        [Fact]
        public void AddBankAccountAwaitsApprovalAndCanBeDeleted()
        {
            string uid = NewUser(false);
            var withdraw = V1<IWithdraw>("Withdraw");
            var bank = new tblM_User_Bank { UserID = uid, CountryID = 103, BankID = BCA, Account = "1234567890" };

            Assert.Equal("success", withdraw.addBankAccount(bank).Status);
            // A duplicate add is refused by message, as for beneficiaries.
            Assert.Equal("Bank account is registered", withdraw.addBankAccount(bank).Message);
            var row = BankAccounts(uid).Single();
            // A new account starts active but neither approved nor rejected, so it appears only in
            // the pending list until it is reviewed.
            Assert.Equal(new object[] { 1, 0, 0 }, new object[] { row.isActive, row.isApproved, row.isRejected });

            Assert.Equal("success", withdraw.deleteBankAccount(new tblM_User_Bank { UserBankID = row.UserBankID }).Status);
            // A second delete of the same UserBankID is refused by message, so the first delete
            // must have cleared isActive.
            Assert.Equal("Bank account is already deleted", withdraw.deleteBankAccount(new tblM_User_Bank { UserBankID = row.UserBankID }).Message);
        }

        [Fact]
        public void AddBankAccountV3AwaitsApprovalAndCanBeDeleted()
        {
            string uid = NewUser(false);
            var withdraw = V3<IWithdrawV3>("WithdrawV3");

            Assert.Equal("success", withdraw.addBankAccount(Enc(new { UserID = uid, CountryID = 103, BankID = MANDIRI, Account = "1370098765432" })).Status);
            var row = BankAccounts(uid).Single();
            Assert.Equal(new object[] { MANDIRI, 1, 0, 0 }, new object[] { row.BankID, row.isActive, row.isApproved, row.isRejected });

            Assert.Equal("success", withdraw.deleteBankAccount(Enc(new { UserBankID = row.UserBankID })).Status);
            // The v3 delete is soft as well: the row stays with isActive 0.
            Assert.Equal(0, BankAccounts(uid).Single().isActive);
        }

        [Fact]
        public void CheckEligibleSaysEligibleWithAnApprovedKYC()
        {
            // true seeds an approved KYC row, which is what makes the user eligible.
            string uid = NewUser(true);

            Assert.Equal("eligible", V1<ITransfer>("Transfer").checkTransferEligible(uid).Data);
            Assert.Equal("eligible", V1<IWithdraw>("Withdraw").checkWithdrawEligible(uid).Data);
            // The v3 answer's Data is the encrypted word itself, so it is decrypted with
            // DecryptAPP rather than read as JSON.
            Assert.Equal("eligible", Secure.DecryptAPP((string)V3<ITransferBankV3>("TransferBankV3").checkTransferEligible(Enc(new { UserID = uid })).Data));
            Assert.Equal("eligible", Secure.DecryptAPP((string)V3<IWithdrawV3>("WithdrawV3").checkWithdrawEligible(Enc(new { UserID = uid })).Data));
        }

        [Fact]
        public void CheckEligibleSaysNotEligibleWithoutOrWithARejectedKYC()
        {
            string none = NewUser(false), rejected = NewUser(false);
            using (var db = Db())
            {
                // A KYC row that is rejected and not approved; the user must count as not
                // eligible, the same as a user with no KYC row at all.
                db.tblM_User_KYC.Add(new tblM_User_KYC { ID = Guid.NewGuid().ToString(), UserID = rejected, KYCValue = "3174" + Unique(12), DateRegistered = DateTime.Now, isApproved = 0, isRejected = 1, isVoid = 0 });
                db.SaveChanges();
            }

            var v1 = V1<ITransfer>("Transfer").checkTransferEligible(none);
            var v3 = V3<IWithdrawV3>("WithdrawV3").checkWithdrawEligible(Enc(new { UserID = rejected }));

            // Not being eligible is still a "success" call; the answer is in Data, not in Status.
            Assert.Equal(new[] { "success", "not eligible" }, new[] { v1.Status, (string)v1.Data });
            Assert.Equal(new[] { "success", "not eligible" }, new[] { v3.Status, Secure.DecryptAPP((string)v3.Data) });
        }

        [Fact]
        public void CheckAccountAtMMGivesTheHolderName()
        {
            var v1 = V1<ITransfer>("Transfer").checkAccount(new BankAccountModel { BankCode = "bca", AccountNo = "8800112233" });
            // A BRI account checked through the withdraw contract; its answer is encrypted and
            // holds a BankAccountModel.
            var v3 = V3<IWithdrawV3>("WithdrawV3").checkAccount(Enc(new { BankCode = "bri", AccountNo = "020601000000002" }));

            Assert.Equal("DEWI LESTARI", JsonConvert.DeserializeObject<BankAccountModel>((string)v1.Data).AccountName);
            Assert.Equal("BUDI SANTOSO", JsonConvert.DeserializeObject<BankAccountModel>(Secure.DecryptAPP((string)v3.Data)).AccountName);
        }

        [Fact]
        public void CheckAccountV3AsksBRIForTheSameBankOrAnotherBank()
        {
            var transfer = V3<ITransferBankV3>("TransferBankV3");

            var bri = transfer.checkAccount(Enc(new { BankCode = "bri", AccountNo = "020601000000002" }));
            var bca = transfer.checkAccount(Enc(new { BankCode = "bca", AccountNo = "8800112233" }));

            Assert.Equal("BUDI SANTOSO", JsonConvert.DeserializeObject<BankAccountModel>(Secure.DecryptAPP((string)bri.Data)).AccountName);
            Assert.Equal("DEWI LESTARI", JsonConvert.DeserializeObject<BankAccountModel>(Secure.DecryptAPP((string)bca.Data)).AccountName);
        }

        [Fact]
        public void CheckAccountValidationBRIOtherGivesTheNameOfAnAccountAtAnotherBank()
        {
            string uid = NewUser(true);
            // The beneficiary row is saved with the name "Hendra", but the check must answer
            // "HENDRA GUNAWAN", so the name comes from the bank's answer and not from the row.
            string tid = NewTransfer(uid, Beneficiary(uid, MANDIRI, "1370012345678", "Hendra"), 100000, null);
            var transfer = V1<ITransfer>("Transfer");

            // This call returns the holder name as a bare string, not an output model.
            Assert.Equal("HENDRA GUNAWAN", transfer.checkAccountValidationBRIOther(tid));
            // The manual form takes the three-digit clearing code, here "014" for BCA, instead of
            // a transaction ID.
            Assert.Equal("DEWI LESTARI", transfer.checkAccountValidationBRIOtherManual("014", "8800112233"));
        }

        [Fact]
        public void BRIValidationRequestHoldsAFifteenDigitAccount()
        {
            // The account keeps its leading zero through deserialising and serialising, so it must
            // be held as a string, not a number.
            var req = JsonConvert.DeserializeObject<BRIValidationRequest>("{\"sourceaccount\":\"020601000000001\",\"destinationaccount\":\"020601000000002\"}");

            Assert.Equal("020601000000002", (string)JToken.FromObject(req)["destinationaccount"]);
        }

        [Fact]
        public void CheckAccountFindsNoUnknownAccount()
        {
            var mm = V1<IWithdraw>("Withdraw").checkAccount(new BankAccountModel { BankCode = "bca", AccountNo = "8800000000" });
            var bri = V3<ITransferBankV3>("TransferBankV3").checkAccount(Enc(new { BankCode = "bri", AccountNo = "020601999999999" }));
            // The BRI other-bank name check answers null, not a failed model, for an unknown
            // account.
            var other = V1<ITransfer>("Transfer").checkAccountValidationBRIOtherManual("014", "8800000000");

            Assert.Equal(new[] { "failed", "Account not found" }, new[] { mm.Status, mm.Message });
            Assert.Equal(new[] { "failed", "Account not found" }, new[] { bri.Status, bri.Message });
            Assert.Null(other);
        }

        [Fact]
        public void CreatePayoutPaysATransferOutThroughMM()
        {
            string uid = NewUser(true);
            string ben = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI");
            // The first transfer carries notes and the second has none, so both the notes and the
            // default text are checked.
            string first = NewTransfer(uid, ben, 150000, "Uang sekolah Juni"), second = NewTransfer(uid, ben, 69000, null);
            var transfer = V1<ITransfer>("Transfer");

            // A v1 createPayout returns MM's payout answer directly; the reference MM gives starts
            // with "MMP".
            var pay = transfer.createPayout(first);
            Assert.Equal("completed", pay.Status);
            Assert.StartsWith("MMP", pay.ReferenceID);
            Assert.NotNull(pay.DateModified);
            // The request MM received is read back from the log row of that type whose request
            // holds the TransferID.
            var request = JsonConvert.DeserializeObject<PayoutRequestModel>(Log("MMI - Create Payout", TransferID(first)).Request);
            // The expected Amount "43.4782608695652" is 150000 divided by 3450, written to fifteen
            // significant digits; AmountIDR keeps the IDR figure as sent.
            Assert.Equal(new[] { "MYR", "150000", "43.4782608695652", "Uang sekolah Juni", "bca", "Talberex Indonesia" },
                new[] { request.Currency, request.AmountIDR, request.Amount, request.Notes, request.BeneficiaryBank, request.Sender.Address });

            // The external variant wraps MM's answer in an output model, with the payout
            // serialised in Data.
            var external = transfer.createPayoutExternal(second);
            Assert.Equal("success", external.Status);
            Assert.Equal("completed", JsonConvert.DeserializeObject<PayoutResponseModel>((string)external.Data).Status);
            // With null notes the request carries "Transfer Talberex"; this payout is logged under
            // its own type, "MMI - Create Payout Ex".
            Assert.Equal("Transfer Talberex", JsonConvert.DeserializeObject<PayoutRequestModel>(Log("MMI - Create Payout Ex", TransferID(second)).Request).Notes);
        }

        [Fact]
        public void CreatePayoutPaysAWithdrawalOutThroughMM()
        {
            string uid = NewUser(true);
            // The bank account is approved (last argument 1); the withdrawal row starts as
            // "created", as NewWithdrawal leaves it.
            string tid = NewWithdrawal(uid, BankAccount(uid, BCA, "1234567890", 103, 1), 345000);

            var pay = V1<IWithdraw>("Withdraw").createPayout(tid);

            Assert.Equal("completed", pay.Status);
            // The log is searched by WithdrawID, which is "WDR-" followed by what comes after
            // "TRX-" in the TransactionID.
            var request = JsonConvert.DeserializeObject<PayoutRequestModel>(Log("MMI - Create Payout", "WDR-" + tid.Substring(4)).Request);
            // The expected "100" is 345000 divided by 3450, the same ratio as the transfer payout
            // above; withdrawals send a different sender address from transfers.
            Assert.Equal(new[] { "100", "1234567890", "Sample Office Address" }, new[] { request.Amount, request.BeneficiaryAccount, request.Sender.Address });
            Assert.StartsWith("Withdraw for ", request.Notes);
        }

        [Fact]
        public void CreatePayoutExternalV3PaysATransferOutThroughMM()
        {
            string uid = NewUser(true);
            string tid = NewTransfer(uid, Beneficiary(uid, MANDIRI, "1370012345678", "HENDRA GUNAWAN"), 200000, null);

            // The v3 call names the transaction by TransactionID inside an encrypted request.
            var op = V3<ITransferBankV3>("TransferBankV3").createPayoutExternal(Enc(new { TransactionID = tid }));

            Assert.Equal("success", op.Status);
            // Data is encrypted JSON of MM's payout answer.
            var pay = JsonConvert.DeserializeObject<PayoutResponseModel>(Secure.DecryptAPP((string)op.Data));
            Assert.Equal("completed", pay.Status);
            Assert.StartsWith("MMP", pay.ReferenceID);
        }

        [Fact]
        public void PayoutTestSendsTheGivenRequestToMM()
        {
            // The request is sent as given; the PartnerReferenceID is made unique so MM does not
            // refuse it as one already used.
            var pay = V1<ITransfer>("Transfer").payoutTest(new PayoutRequestModel
            {
                PartnerReferenceID = "TEST-" + Guid.NewGuid().ToString("N"), RemittanceID = 1, Currency = "MYR", AmountIDR = "34500", Amount = "10",
                BeneficiaryName = "HENDRA GUNAWAN", BeneficiaryBank = "mandiri", BeneficiaryAccount = "1370012345678", Notes = "Payout test",
                Beneficiary = new BeneficiaryModel { Name = "HENDRA GUNAWAN", Identity = "1370012345678" },
                Sender = new SenderModel { Name = "Talberex", Identity = "3174055501900002" },
            });

            Assert.Equal("completed", pay.Status);
        }

        [Fact]
        public void MMRefusesAPayoutToAClosedAccountAndASecondPayoutOfOneTransfer()
        {
            string uid = NewUser(true);
            // "8800998877" is the closed BCA account, so MM refuses this payout.
            string closed = NewTransfer(uid, Beneficiary(uid, BCA, "8800998877", "YOGI SAPUTRA"), 50000, null);
            string paid = NewTransfer(uid, Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI"), 50000, null);
            var transfer = V1<ITransfer>("Transfer");

            // A refused payout makes createPayout answer null rather than a failed model.
            Assert.Null(transfer.createPayout(closed));
            var external = transfer.createPayoutExternal(closed);
            // The external variant, by contrast, reports the refusal as "failed" with MM's
            // message.
            Assert.Equal(new[] { "failed", "Beneficiary account not found" }, new[] { external.Status, external.Message });

            Assert.NotNull(transfer.createPayout(paid));
            // A second payout of the same transfer is refused; the second log row for that
            // TransferID (index 1) holds MM's "was used before" answer.
            Assert.Null(transfer.createPayout(paid));
            Assert.Contains("was used before", Log("MMI - Create Payout", TransferID(paid), 1).Response);
        }

        [Fact]
        public void PayoutsStandWhenTheirLogRowCannotBeSaved()
        {
            string uid = NewUser(true);
            // One transfer per payout path: MM, MM external, BRI and BRI other bank.
            string mm = NewTransfer(uid, Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI"), 50000, null);
            string external = NewTransfer(uid, Beneficiary(uid, MANDIRI, "1370012345678", "HENDRA GUNAWAN"), 60000, null);
            string bri = NewTransfer(uid, Beneficiary(uid, BRI, "020601000000002", "BUDI SANTOSO"), 70000, null);
            string other = NewTransfer(uid, Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI"), 80000, null);
            var transfer = V1<ITransfer>("Transfer");

            // while the payouts run, the log table refuses their rows
            using (var db = Db()) db.Database.ExecuteSqlCommand("ALTER TABLE tblH_API_Log ADD CONSTRAINT payout_log_refused CHECK (Type NOT IN " +
                "('MMI - Create Payout', 'MMI - Create Payout Ex', 'BRIAPI - Create Payout', 'BRIAPI - Create Payout Other')) NOT VALID");
            // The constraint is PostgreSQL NOT VALID, so existing log rows are not checked; only
            // new rows of the four payout types are refused.
            try
            {
                // The null-conditional keeps a null answer as a failed assertion rather than a
                // NullReferenceException.
                Assert.Equal("completed", transfer.createPayout(mm)?.Status);
                Assert.Equal("success", transfer.createPayoutExternal(external).Status);
                // Each path must still report the payout made even though its log insert fails.
                Assert.Equal("success", transfer.createPayoutExternalBRI(bri).Status);
                Assert.Equal("success", transfer.createPayoutExternalBRIOther(other).Status);
            }
            finally
            {
                // Dropped in finally, so a failed assertion does not leave later tests unable to
                // log their payouts.
                using (var db = Db()) db.Database.ExecuteSqlCommand("ALTER TABLE tblH_API_Log DROP CONSTRAINT payout_log_refused");
            }
        }

        [Fact]
        public void CreatePayoutExternalBRIMovesTheAmountToABRIAccount()
        {
            string uid = NewUser(true);
            string tid = NewTransfer(uid, Beneficiary(uid, BRI, "020601000000002", "BUDI SANTOSO"), 125000, null);
            // Balances are read before the payout so the exact move can be checked afterwards;
            // KeyModel.BRI_API_ACCOUNT is the account BRI payouts are paid from.
            decimal company = BriBalance(KeyModel.BRI_API_ACCOUNT), budi = BriBalance("020601000000002");

            var op = V1<ITransfer>("Transfer").createPayoutExternalBRI(tid);

            Assert.Equal("success", op.Status);
            var data = JToken.Parse((string)op.Data);
            // BRI answers the amount with two decimals, and the TransferID is passed as the
            // transfer's remark.
            Assert.Equal(new[] { "020601000000002", "125000.00", TransferID(tid) }, new[] { (string)data["noRekTujuan"], (string)data["amount"], (string)data["remark"] });
            // The full amount leaves the source account and arrives at the beneficiary, with no
            // fee charged on either side.
            Assert.Equal(company - 125000, BriBalance(KeyModel.BRI_API_ACCOUNT));
            Assert.Equal(budi + 125000, BriBalance("020601000000002"));
        }

        [Fact]
        public void CreatePayoutExternalBRIOtherPaysAnAccountAtAnotherBank()
        {
            string uid = NewUser(true);
            // The row's name is "Dewi"; the log check below expects the bank's full name in the
            // request.
            string tid = NewTransfer(uid, Beneficiary(uid, BCA, "8800112233", "Dewi"), 80000, null);
            decimal company = BriBalance(KeyModel.BRI_API_ACCOUNT);

            var op = V1<ITransfer>("Transfer").createPayoutExternalBRIOther(tid);

            // BRI's response code and text are joined into Message as "code - text".
            Assert.Equal(new[] { "success", "0700 - Transfer Success" }, new[] { op.Status, op.Message });
            Assert.Equal(company - 80000, BriBalance(KeyModel.BRI_API_ACCOUNT));
            // The log is searched for the TransferID without its hyphen, the form the request is
            // expected to carry; the name in it is the one the bank returned, not the row's.
            Assert.Contains("\"beneficiaryAccountName\":\"DEWI LESTARI\"", Log("BRIAPI - Create Payout Other", TransferID(tid).Replace("-", "")).Request);
        }

        [Fact]
        public void TransferOtherBankPaysAnAccountAtAnotherBank()
        {
            decimal company = BriBalance(KeyModel.BRI_API_ACCOUNT);

            // A direct call that skips the host; the reference is "TOB" plus sixteen hex
            // characters so each run sends a new one.
            var res = BRIAPI.TransferOtherBank(new BRITransferOtherRequest { NoReferral = "TOB" + Guid.NewGuid().ToString("N").Substring(0, 16), bankCode = "014",
                sourceAccount = KeyModel.BRI_API_ACCOUNT, beneficiaryAccount = "8800112233", beneficiaryAccountName = "DEWI LESTARI", Amount = "45000.00" });

            // "0700" is the success code the other-bank transfer tests above expect in Message
            // too.
            Assert.Equal("0700", res?.responseCode);
            Assert.Equal(company - 45000, BriBalance(KeyModel.BRI_API_ACCOUNT));
        }

        [Fact]
        public void CreatePayoutExternalBRIV3MovesTheAmountToABRIAccount()
        {
            string uid = NewUser(true);
            string tid = NewTransfer(uid, Beneficiary(uid, BRI, "020601000000003", "SITI RAHAYU"), 40000, null);
            decimal siti = BriBalance("020601000000003");

            var op = V3<ITransferBankV3>("TransferBankV3").createPayoutExternalBRI(Enc(new { TransactionID = tid }));

            Assert.Equal("success", op.Status);
            Assert.Equal("020601000000003", (string)Plain(op.Data)["noRekTujuan"]);
            // Only the beneficiary's balance is checked here, as the v3 answer's destination
            // account already names it.
            Assert.Equal(siti + 40000, BriBalance("020601000000003"));
        }

        [Fact]
        public void BRIRefusesAPayoutToAClosedAccountOrAnUnknownAccountAtAnotherBank()
        {
            string uid = NewUser(true);
            // "020601000000004" is the closed BRI account.
            string closed = NewTransfer(uid, Beneficiary(uid, BRI, "020601000000004", "AGUS PRATAMA"), 30000, null);
            string unknown = NewTransfer(uid, Beneficiary(uid, BCA, "8800000001", "NOBODY"), 30000, null);
            decimal company = BriBalance(KeyModel.BRI_API_ACCOUNT);
            var transfer = V1<ITransfer>("Transfer");

            var same = transfer.createPayoutExternalBRI(closed);
            var other = transfer.createPayoutExternalBRIOther(unknown);

            Assert.Equal(new[] { "failed", "Beneficiary account not found" }, new[] { same.Status, same.Message });
            // For another bank the message carries BRI's code, "0602", ahead of the text, unlike
            // the same-bank refusal above.
            Assert.Equal(new[] { "failed", "0602 - Beneficiary account not found" }, new[] { other.Status, other.Message });
            // Neither refused payout may take money from the source account.
            Assert.Equal(company, BriBalance(KeyModel.BRI_API_ACCOUNT));
        }

        [Fact]
        public void CreatePayoutXenditPaysTheBeneficiary()
        {
            string uid = NewUser(true);
            // The name is saved with a trailing space; the Xendit answer below must carry it
            // without the space.
            string tid = NewTransfer(uid, Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI "), 95000, "Bayar kos");

            var op = V1<ITransfer>("Transfer").createPayoutXendit(tid);

            Assert.Equal("success", op.Status);
            var data = JToken.Parse((string)op.Data);
            // Xendit's answer is passed through in Data: its status, the TransferID as
            // external_id, the upper-case bank code and the notes as description.
            Assert.Equal(new[] { "COMPLETED", TransferID(tid), "BCA", "DEWI LESTARI", "Bayar kos" },
                new[] { (string)data["status"], (string)data["external_id"], (string)data["bank_code"], (string)data["account_holder_name"], (string)data["disbursement_description"] });
        }

        [Fact]
        public void CreatePayoutXenditGivesBackTheWholeAmountPaid()
        {
            string uid = NewUser(true);
            // An amount above 17,000,000 must come back whole in Xendit's answer.
            string tid = NewTransfer(uid, Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI"), 17000001, null);

            var op = V1<ITransfer>("Transfer").createPayoutXendit(tid);

            Assert.Equal(17000001m, (decimal)JToken.Parse((string)op.Data)["amount"]);
        }

        [Fact]
        public void XenditFailsAPayoutToAClosedAccountOrAnUnsupportedBank()
        {
            string uid = NewUser(true);
            string closed = NewTransfer(uid, Beneficiary(uid, BCA, "8800998877", "YOGI SAPUTRA"), 95000, "Bayar kos");
            // BankID 11 is a bank Xendit does not support; the answer must still be parsed as
            // Xendit's failure, not an exception.
            string unsupported = NewTransfer(uid, Beneficiary(uid, 11, "0031234567", "ANDRI"), 95000, null);
            var transfer = V1<ITransfer>("Transfer");

            var refused = transfer.createPayoutXendit(closed);
            var bank = transfer.createPayoutXendit(unsupported);

            Assert.Equal("failed", refused.Status);
            // A closed account fails with Xendit's failure code in Data, without a message check.
            Assert.Equal("INVALID_DESTINATION", (string)JToken.Parse((string)refused.Data)["failure_code"]);
            // An unsupported bank fails with a fixed message and Xendit's failure code in Data.
            Assert.Equal(new[] { "failed", "Bank code is not supported" }, new[] { bank.Status, bank.Message });
            Assert.Equal("BANK_CODE_NOT_SUPPORTED_ERROR", (string)JToken.Parse((string)bank.Data)["failure_code"]);
        }

        [Fact]
        public void CheckIrisStatusGivesThePayoutIrisKnows()
        {
            var v1 = V1<ITransfer>("Transfer").checkIrisStatus("IRIS-REF-0001");
            var withdraw = V1<IWithdraw>("Withdraw").checkIrisStatus("IRIS-REF-0002");
            var v3 = V3<ITransferBankV3>("TransferBankV3").checkIrisStatus("IRIS-REF-0003");
            // WithdrawV3's check is not in its contract: called in-process
            var withdraw3 = new WithdrawV3().checkIrisStatus("IRIS-REF-0002");

            Assert.Equal(new[] { "success", "completed", "DEWI LESTARI" }, new[] { v1.Status, (string)JToken.Parse((string)v1.Data)["status"], (string)JToken.Parse((string)v1.Data)["beneficiary_name"] });
            // The withdraw contracts answer Iris's payout model itself rather than an output
            // model, so its fields are read directly.
            Assert.Equal(new[] { "queued", "HENDRA GUNAWAN" }, new[] { withdraw.status, withdraw.beneficiary_name });
            Assert.Equal(new[] { "queued", "HENDRA GUNAWAN" }, new[] { withdraw3.status, withdraw3.beneficiary_name });
            Assert.Equal("failed", (string)Plain(v3.Data)["status"]);
        }

        [Fact]
        public void IrisCallsLeaveNoConnectionOpen()
        {
            var iris = new Iris();
            int before = StandInConnections();

            // Three calls in a row: if each left its connection open, the count would rise by
            // three.
            for (int i = 0; i < 3; i++) iris.getPayoutDetail("IRIS-REF-0001");

            // The count may drop, as other connections close, but must not rise.
            Assert.True(StandInConnections() <= before);
        }

        // W1: withdraw to the user's own bank account, paid out through MM (v1, v2, v3)
        [Fact]
        public void CreateTransactionWithdrawDebitsAndPaysOutThroughMM()
        {
            // The second argument is the wallet balance; the user has an approved KYC so the
            // withdrawal is allowed.
            string uid = NewUser(true, 1000000);
            string bank = BankAccount(uid, BCA, "1234567890", 103, 1);

            // One v1 call both records the withdrawal and runs its payout through MM.
            var op = host.Client<ITransaction>("Service/Transaction").createTransactionWithdraw(new tblT_Transaction_Withdraw { UserID = uid, UserBankID = bank, Amount = 200000, Notes = "Tarik tunai" });

            Assert.Equal("success", op.Status);
            var row = Withdrawals(uid).Single();
            Assert.Equal((string)JToken.Parse((string)op.Data)["WithdrawID"], row.WithdrawID);
            // A 200000 withdrawal gets a 5000 fee, so Total is 205000, and both the withdrawal row
            // and its transaction end "completed".
            Assert.Equal(new object[] { "completed", 5000.0, 205000.0, "completed" }, new object[] { row.Status, row.AdminFee, row.Total, Status(row.TransactionID) });
            Assert.StartsWith("MMP", row.PartnerReferenceID);
            // 1000000 - 205000 = 795000: the wallet is debited by the total.
            Assert.Equal(795000, Balance(uid));
        }

        [Fact]
        public void CreateTransactionWithdrawV2ChecksThePasswordAndPaysOutThroughMM()
        {
            string uid = NewUser(true, 500000);
            string bank = BankAccount(uid, MANDIRI, "1370098765432", 103, 1);

            // v2 takes an encrypted request; Hash carries the encrypted password and a
            // geolocation.
            var op = host.Client<ITransactionV2>("Service/v2/TransactionV2").createTransactionWithdraw(Enc(new { UserID = uid, UserBankID = bank, Amount = 100000, Hash = Hash(Password) }));

            Assert.Equal("success", op.Status);
            var row = Withdrawals(uid).Single();
            Assert.Equal(new object[] { "completed", "completed" }, new object[] { row.Status, Status(row.TransactionID) });
            // 500000 - 100000 - 5000 fee = 395000.
            Assert.Equal(395000, Balance(uid));
            // The IP address in the geolocation row comes from the Hash that was sent.
            using (var db = Db()) Assert.Equal("10.0.0.9", db.tblT_Transaction_Geolocation.Single(g => g.TransactionID == row.TransactionID).IPAddress);
        }

        [Fact]
        public void CreateTransactionWithdrawV3AndItsPINVariantPayOutThroughMM()
        {
            string uid = NewUser(true, 500000);
            string bank = BankAccount(uid, BCA, "1234567890", 103, 1);
            var v3 = host.Client<ITransactionV3>("Service/v3/TransactionV3");

            var plain = v3.createTransactionWithdraw(Enc(new { UserID = uid, UserBankID = bank, Amount = 100000, Hash = Hash(Password) }));
            // The PIN variant takes the same request shape and runs the same payout.
            var pin = v3.createTransactionWithdrawPIN(Enc(new { UserID = uid, UserBankID = bank, Amount = 50000, Hash = Hash(Password) }));

            Assert.Equal(new[] { "success", "success" }, new[] { plain.Status, pin.Status });
            Assert.Equal("completed", (string)Plain(plain.Data)["Status"]);
            Assert.Equal(new[] { "completed", "completed" }, Withdrawals(uid).Select(w => w.Status));
            // 500000 - (100000 + 5000) - (50000 + 5000) = 340000.
            Assert.Equal(340000, Balance(uid));
        }

        [Fact]
        public void AnAmountBelowTheMinimumIsRefusedBeforeAnyDebit()
        {
            string uid = NewUser(true, 500000);
            string bank = BankAccount(uid, BCA, "1234567890", 103, 1), ben = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI");

            // 9999 is one rupiah under the 10000 minimum.
            var withdraw = host.Client<ITransaction>("Service/Transaction").createTransactionWithdraw(new tblT_Transaction_Withdraw { UserID = uid, UserBankID = bank, Amount = 9999 });
            // The v3 transfer is checked against the same 10000 minimum.
            var transfer = host.Client<ITransactionV3>("Service/v3/TransactionV3").createTransactionTransfer(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 5000, Hash = Hash(Password) }));

            Assert.Equal(new[] { "failed", "Minimal jumlah transfer adalah Rp. 10.000" }, new[] { withdraw.Status, withdraw.Message });
            Assert.Equal(new[] { "failed", "Minimal jumlah transfer adalah Rp. 10.000" }, new[] { transfer.Status, transfer.Message });
            // Neither refusal touches the balance, and no withdrawal row is written.
            Assert.Equal(500000, Balance(uid));
            Assert.Empty(Withdrawals(uid));
        }

        [Fact]
        public void AWithdrawalWhosePayoutMMRefusesStaysCreatedAndIsNotRefunded()
        {
            string uid = NewUser(true, 300000);
            // The account is the closed BCA one, so MM refuses the payout.
            string bank = BankAccount(uid, BCA, "8800998877", 103, 1);

            var op = host.Client<ITransaction>("Service/Transaction").createTransactionWithdraw(new tblT_Transaction_Withdraw { UserID = uid, UserBankID = bank, Amount = 100000 });

            // The call still reports success, as the withdrawal was recorded before the payout was
            // tried.
            Assert.Equal("success", op.Status);
            var row = Withdrawals(uid).Single();
            Assert.Equal(new object[] { "created", null }, new object[] { row.Status, row.PartnerReferenceID });
            // 300000 - 100000 - 5000 = 195000: the debit stays even though MM refused the payout.
            Assert.Equal(195000, Balance(uid));
        }

        // W2: transfer to a saved beneficiary (v1 through MM, v1 "New" through BRI for BRI accounts, v2/v3 left "on process")
        [Fact]
        public void CreateTransactionTransferPaysTheBeneficiaryThroughMM()
        {
            string uid = NewUser(true, 1000000);
            string ben = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI");

            // v1 transfers are paid out at once through MM.
            var op = host.Client<ITransaction>("Service/Transaction").createTransactionTransfer(new tblT_Transaction_Transfer { UserID = uid, BeneficiaryID = ben, Amount = 250000, Notes = "Bayar kontrakan" });

            Assert.Equal("success", op.Status);
            var row = Transfers(uid).Single();
            // A transfer carries a 6500 fee.
            Assert.Equal(new object[] { "completed", 6500.0, "completed" }, new object[] { row.Status, row.AdminFee, Status(row.TransactionID) });
            Assert.StartsWith("MMP", row.PartnerReferenceID);
            // 1000000 - 250000 - 6500 = 743500.
            Assert.Equal(743500, Balance(uid));
        }

        [Fact]
        public void CreateTransactionTransferNewPaysABRIBeneficiaryThroughBRI()
        {
            string uid = NewUser(true, 1000000);
            string ben = Beneficiary(uid, BRI, "020601000000003", "SITI RAHAYU");
            decimal siti = BriBalance("020601000000003");

            // The "New" call sends a BRI beneficiary through BRI instead of MM.
            var op = host.Client<ITransaction>("Service/Transaction").createTransactionTransferNew(new tblT_Transaction_Transfer { UserID = uid, BeneficiaryID = ben, Amount = 60000 });

            Assert.Equal("success", op.Status);
            var row = Transfers(uid).Single();
            Assert.Equal(new object[] { "completed", "completed" }, new object[] { row.Status, Status(row.TransactionID) });
            // A BRI payout leaves a seven-digit reference, not MM's "MMP" one.
            Assert.Matches("^[0-9]{7}$", row.PartnerReferenceID);
            Assert.Equal(siti + 60000, BriBalance("020601000000003"));
            // 1000000 - 60000 - 6500 = 933500.
            Assert.Equal(933500, Balance(uid));
        }

        [Fact]
        public void ATransferWhosePayoutBRIRefusesFailsAndIsRefunded()
        {
            string uid = NewUser(true, 400000);
            string ben = Beneficiary(uid, BRI, "020601000000004", "AGUS PRATAMA");

            // The beneficiary is the closed BRI account, so BRI refuses the payout.
            var op = host.Client<ITransaction>("Service/Transaction").createTransactionTransferNew(new tblT_Transaction_Transfer { UserID = uid, BeneficiaryID = ben, Amount = 100000 });

            Assert.Equal("success", op.Status);
            var row = Transfers(uid).Single();
            // The refusal is kept in StatusMessage as "code - text", and the transaction is marked
            // failed too.
            Assert.Equal(new object[] { "failed", "0205 - Beneficiary account not found", "failed" }, new object[] { row.Status, row.StatusMessage, Status(row.TransactionID) });
            // The full debit, fee included, is given back: the balance returns to 400000.
            Assert.Equal(400000, Balance(uid));
        }

        [Fact]
        public void CreateTransactionTransferV2DebitsAndLeavesTheTransferOnProcess()
        {
            string uid = NewUser(true, 500000);
            string ben = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI");

            var op = host.Client<ITransactionV2>("Service/v2/TransactionV2").createTransactionTransfer(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 100000, Hash = Hash(Password) }));

            Assert.Equal("success", op.Status);
            var row = Transfers(uid).Single();
            // v2 debits and records the transfer, but leaves it "on process" with no payout
            // reference.
            Assert.Equal(new object[] { "on process", null, "on process" }, new object[] { row.Status, row.PartnerReferenceID, Status(row.TransactionID) });
            // 500000 - 100000 - 6500 = 393500.
            Assert.Equal(393500, Balance(uid));
        }

        [Fact]
        public void CreateTransactionTransferV3AndItsPINVariantLeaveTheTransferOnProcess()
        {
            string uid = NewUser(true, 500000);
            string ben = Beneficiary(uid, BRI, "020601000000002", "BUDI SANTOSO");
            var v3 = host.Client<ITransactionV3>("Service/v3/TransactionV3");

            var plain = v3.createTransactionTransfer(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 100000, Hash = Hash(Password) }));
            var pin = v3.createTransactionTransferPIN(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 20000, Hash = Hash(Password) }));

            Assert.Equal(new[] { "success", "success" }, new[] { plain.Status, pin.Status });
            Assert.Equal("on process", (string)Plain(plain.Data)["Status"]);
            Assert.Equal(new[] { "on process", "on process" }, Transfers(uid).Select(t => t.Status));
            // 500000 - (100000 + 6500) - (20000 + 6500) = 367000.
            Assert.Equal(367000, Balance(uid));
        }

        [Fact]
        public void CreateTransactionTransferV3CapsTransfersToOtherBanks()
        {
            // A balance large enough that only the bank's limit can refuse.
            string uid = NewUser(true, 90000000);
            string bca = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI");

            // 25000001 is one rupiah over the 25,000,000 cap on transfers to BCA.
            var op = host.Client<ITransactionV3>("Service/v3/TransactionV3").createTransactionTransfer(Enc(new { UserID = uid, BeneficiaryID = bca, Amount = 25000001, Hash = Hash(Password) }));

            Assert.Equal(new[] { "failed", "Maksimal jumlah transfer ke Bank Central Asia adalah Rp. 25.000.000" }, new[] { op.Status, op.Message });
            // The refusal happens before any debit.
            Assert.Equal(90000000, Balance(uid));
        }

        [Fact]
        public void CreateTransactionTransferPINV3RefusesAWrongPassword()
        {
            string uid = NewUser(true, 500000);
            string ben = Beneficiary(uid, BRI, "020601000000002", "BUDI SANTOSO");

            // The geolocation is valid but the password inside it is not the user's.
            var op = host.Client<ITransactionV3>("Service/v3/TransactionV3").createTransactionTransferPIN(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 20000, Hash = Hash("wrong-" + Password) }));

            Assert.Equal(new[] { "failed", "Password yang Anda masukkan Salah" }, new[] { op.Status, op.Message });
            // A wrong password leaves the balance as it was and writes no transfer row.
            Assert.Equal(500000, Balance(uid));
            Assert.Empty(Transfers(uid));
        }

        // the transaction row can't be saved (an older row holds the ID it gets): the transfer fails and gives the debit back
        [Fact]
        public void ATransferWhoseTransactionIsNotSavedGivesTheDebitBackInV2AndV3()
        {
            // The same check is run against both v2 and v3 transfer creation.
            var creates = new Func<string, OutputModel>[] { host.Client<ITransactionV2>("Service/v2/TransactionV2").createTransactionTransfer, host.Client<ITransactionV3>("Service/v3/TransactionV3").createTransactionTransfer };
            foreach (var create in creates)
            {
                string uid = NewUser(true, 500000);
                string ben = Beneficiary(uid, BRI, "020601000000002", "BUDI SANTOSO");
                // A transaction of another user, dated a day back, which takes the ID the host is
                // about to give.
                var older = new tblT_Transaction { UserID = NewUser(false), Status = "completed", isActive = 1, DateCreated = DateTime.Now.AddDays(-1) };
                using (var db = Db())
                {
                    // SELECT NEXT VALUE itself uses up one sequence value, so the host's next
                    // value is that one plus one; the ID is built in the "QEL/TRA/yyyyMMdd/" form
                    // with seven digits.
                    older.TransactionID = "QEL/TRA/" + DateTime.Today.ToString("yyyyMMdd") + "/" + (db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransactionID").Single() + 1).ToString("0000000");
                    db.tblT_Transaction.Add(older);
                    db.SaveChanges();
                }

                // The create must fail while saving its transaction row, after the debit.
                var op = create(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 100000, Hash = Hash(Password) }));
                // the balance rebuilds of other tests read every transaction
                using (var db = Db()) db.Database.ExecuteSqlCommand("DELETE FROM tblT_Transaction WHERE TransactionID = @p0", older.TransactionID);

                // Both versions answer with the same failure message.
                Assert.Equal(new[] { "failed", "Failed created your transfer request to that account." }, new[] { op.Status, op.Message });
                // The debit was given back: the balance is unchanged at 500000.
                Assert.Equal(500000, Balance(uid));
            }
        }

        // a request without its amount is an error that gives the fault's message, not the stack trace
        [Fact]
        public void TransfersAndWithdrawalsV3WithoutAnAmountAnswerTheErrorsMessage()
        {
            string uid = NewUser(true, 500000);
            var v3 = host.Client<ITransactionV3>("Service/v3/TransactionV3");

            // Each request leaves out Amount, so each create fails reading a nullable value that
            // has none.
            var ops = new[]
            {
                v3.createTransactionTransfer(Enc(new { UserID = uid, Hash = Hash(Password) })),
                v3.createTransactionTransferPIN(Enc(new { UserID = uid, Hash = Hash(Password) })),
                v3.createTransactionTransferAccount(Enc(new { UserID = uid, TransferFrom = uid, Hash = Hash(Password) })),
                v3.createTransactionWithdraw(Enc(new { UserID = uid, Hash = Hash(Password) })),
                v3.createTransactionWithdrawPIN(Enc(new { UserID = uid, Hash = Hash(Password) })),
            };

            // Each answer's Status is "error" and its Message is the exception message that .NET
            // gives for an empty nullable.
            Assert.All(ops, op => Assert.Equal(new[] { "error", "Nullable object must have a value." }, new[] { op.Status, op.Message }));
            // None of the five failed calls changes the balance.
            Assert.Equal(500000, Balance(uid));
        }

        // W3: force a transfer to failed and refund it
        [Fact]
        public void ForceTransferFailedRefundsATransferOnce()
        {
            string uid = NewUser(true, 500000);
            string ben = Beneficiary(uid, BCA, "8800112233", "DEWI LESTARI");
            // A v2 transfer is left "on process", so it can be forced to failed.
            host.Client<ITransactionV2>("Service/v2/TransactionV2").createTransactionTransfer(Enc(new { UserID = uid, BeneficiaryID = ben, Amount = 100000, Hash = Hash(Password) }));
            string trfid = Transfers(uid).Single().TransferID;
            var transaction = host.Client<ITransaction>("Service/Transaction");

            // The lower-case TransferID still finds the transfer, so the lookup does not depend on
            // case.
            var op = transaction.forceTransferFailed(trfid.ToLower());
            // The second call, with the ID as stored, finds the transfer already failed.
            var again = transaction.forceTransferFailed(trfid);

            Assert.Equal("success", op.Status);
            var row = Transfers(uid).Single();
            // The transfer and its transaction are both failed, with "force failed" as the
            // message.
            Assert.Equal(new object[] { "failed", "force failed", "failed" }, new object[] { row.Status, row.StatusMessage, Status(row.TransactionID) });
            // The refund gives back amount and fee: 500000 again.
            Assert.Equal(500000, Balance(uid));
            // The refund happens only once; the second call is refused with the ID in the message.
            Assert.Equal(new[] { "failed", "transfer id " + trfid + " is already failed" }, new[] { again.Status, again.Message });
        }

        // W4: transfer to another wallet user
        [Fact]
        public void CreateTransactionTransferAccountMovesTheAmountToTheRecipient()
        {
            // A wallet-to-wallet transfer needs no KYC here: neither user has one.
            string uid = NewUser(false, 300000), to = NewUser(false, 20000);

            var op = host.Client<ITransaction>("Service/Transaction").createTransactionTransferAccount(new tblT_Transaction_Transfer_Account { UserID = uid, TransferFrom = uid, TransferTo = to, Amount = 50000, Notes = "patungan" });

            Assert.Equal("success", op.Status);
            // The answer holds status, the 1000 fee and the recipient; values are read as objects
            // so the double fee compares with 1000.0.
            Assert.Equal(new object[] { "completed", 1000.0, to }, new[] { "Status", "AdminFee", "TransferTo" }.Select(k => JToken.Parse((string)op.Data)[k].ToObject<object>()));
            // Sender: 300000 - 50000 - 1000 = 249000; recipient: 20000 + 50000 = 70000, so the fee
            // is not passed on.
            Assert.Equal(249000, Balance(uid));
            Assert.Equal(70000, Balance(to));
        }

        [Fact]
        public void CreateTransactionTransferAccountV3MovesTheAmountToTheRecipient()
        {
            string uid = NewUser(false, 300000), to = NewUser(false, 0);

            // The fee sent in the request equals the product's fee here.
            var op = host.Client<ITransactionV3>("Service/v3/TransactionV3").createTransactionTransferAccount(Enc(new { UserID = uid, TransferFrom = uid, TransferTo = to, Amount = 80000, AdminFee = 1000, Notes = "arisan", Hash = Hash(Password) }));

            Assert.Equal("success", op.Status);
            Assert.Equal("completed", (string)Plain(op.Data)["Status"]);
            // 300000 - 80000 - 1000 = 219000; the recipient gets exactly 80000.
            Assert.Equal(219000, Balance(uid));
            Assert.Equal(80000, Balance(to));
        }

        [Fact]
        public void CreateTransactionTransferAccountV3ChargesTheProductsFeeNotTheSentOne()
        {
            string uid = NewUser(false, 300000), to = NewUser(false, 0);

            // AdminFee 0 is sent, but the answer and the debit must use the product's 1000 fee.
            var op = host.Client<ITransactionV3>("Service/v3/TransactionV3").createTransactionTransferAccount(Enc(new { UserID = uid, TransferFrom = uid, TransferTo = to, Amount = 80000, AdminFee = 0, Notes = "arisan", Hash = Hash(Password) }));

            Assert.Equal(new object[] { "success", 1000.0 }, new object[] { op.Status, (double)Plain(op.Data)["AdminFee"] });
            // Still 219000, the same as when the fee of 1000 is sent.
            Assert.Equal(219000, Balance(uid));
        }

        /// <summary>Hash as the app sends it: the encrypted geolocation with the encrypted password in PW.</summary>
        static string Hash(string password)
        {
            // Coordinates and IP are fixed; the transfer tests read the IPAddress back from the
            // geolocation row.
            return Enc(new { Longitude = "106.8272", Latitude = "-6.1751", Altitude = "8", IPAddress = "10.0.0.9", PW = Secure.EncryptAPP(password) });
        }

        /// <summary>
        /// The status of the tblT_Transaction row behind a transfer or withdrawal; Single throws if
        /// the row is missing.
        /// </summary>
        static string Status(string tid)
        {
            using (var db = Db()) return db.tblT_Transaction.Where(t => t.TransactionID == tid).Select(t => t.Status).Single();
        }

        /// <summary>
        /// Sorted by DateCreated so a test that makes two withdrawals gets them in the order they
        /// were made.
        /// </summary>
        static List<tblT_Transaction_Withdraw> Withdrawals(string uid)
        {
            using (var db = Db()) return db.tblT_Transaction_Withdraw.Where(w => w.UserID == uid).OrderBy(w => w.DateCreated).ToList();
        }

        /// <summary>
        /// Sorted by DateCreated, as for withdrawals, for the tests that make two transfers.
        /// </summary>
        static List<tblT_Transaction_Transfer> Transfers(string uid)
        {
            using (var db = Db()) return db.tblT_Transaction_Transfer.Where(t => t.UserID == uid).OrderBy(t => t.DateCreated).ToList();
        }

        /// <summary>
        /// The last digits of DateTime.Now.Ticks, zero-padded to that many digits; for 8, the
        /// remainder by 100000000 is written with eight digits.
        /// </summary>
        static string Unique(int digits)
        {
            // Math.Pow gives a double that is cast back to long for the remainder.
            return (DateTime.Now.Ticks % (long)Math.Pow(10, digits)).ToString(new string('0', digits));
        }

        /// <summary>
        /// The ID of each item in a category list, in the list's own order.
        /// </summary>
        static List<string> Ids(JToken list) { return list.Select(c => (string)c["ID"]).ToList(); }

        /// <summary>The seeded family category (data-transfers.sql) and how a category list names it.</summary>
        static readonly string[] Family = { "Keluarga", "https://cdn.talberex.example/category/family.png" };
        /// <summary>
        /// Single throws unless the list has exactly one TCA-FAMILY item.
        /// </summary>
        static string[] Named(JToken list) { var c = list.Single(x => (string)x["ID"] == "TCA-FAMILY"); return new[] { (string)c["Category"], (string)c["ImageURL"] }; }

        /// <summary>An active, verified Indonesian user with that wallet balance; with an approved KYC when kyc is set.</summary>
        static string NewUser(bool kyc, double balance = 0)
        {
            // The "TRF-" prefix and a Guid keep each test's user apart; Substring(4, 8) takes
            // eight Guid characters for the name.
            string uid = "TRF-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                // Country 103, active, verified and not banned, with the shared Password encrypted
                // as the database expects it.
                db.tblM_User.Add(new tblM_User
                {
                    UserID = uid, CountryID = 103, Name = "Transfer " + uid.Substring(4, 8), Phone = "628" + Unique(10), Email = uid + "@example.com",
                    Password = Secure.EncryptDB(Password), DateJoin = DateTime.Now, isActive = 1, DateActivated = DateTime.Now, isVerified = 1, DateVerified = DateTime.Now, isBanned = 0,
                });
                // The balance is stored encrypted as an invariant-culture string, so a decimal
                // point never becomes a comma.
                db.tblM_User_Balance.Add(new tblM_User_Balance
                {
                    UserID = uid, Balance = Secure.EncryptDB(balance.ToString(CultureInfo.InvariantCulture)), BalanceHold = Secure.EncryptDB("0"),
                    DateModified = DateTime.Now, DateExpired = DateTime.Now.AddYears(5),
                });
                // Only with kyc set does the user get an approved KYC row; without it the user
                // counts as not eligible.
                if (kyc)
                    db.tblM_User_KYC.Add(new tblM_User_KYC { ID = Guid.NewGuid().ToString(), UserID = uid, KYCValue = "3174" + Unique(12), DateRegistered = DateTime.Now, isApproved = 1, DateApproved = DateTime.Now, isRejected = 0, isVoid = 0 });
                // User, balance and KYC rows are saved in one SaveChanges call.
                db.SaveChanges();
            }
            return uid;
        }

        static string Phone(string uid)
        {
            // Single throws if the user is not found.
            using (var db = Db()) return db.tblM_User.Where(u => u.UserID == uid).Select(u => u.Phone).Single();
        }

        /// <summary>A saved beneficiary with its holder's details, as the app's beneficiary rows have them.</summary>
        static string Beneficiary(string uid, long bank, string account, string name, long country = 103, int active = 1)
        {
            // Beneficiary IDs are "BEN-" plus a Guid, so no two tests share one.
            string id = "BEN-" + Guid.NewGuid().ToString("N");
            // Written with raw SQL; the values map by position to @p0 to @p10, so reordering the
            // columns means reordering the values.
            using (var db = Db())
                db.Database.ExecuteSqlCommand("INSERT INTO tblM_User_Beneficiary (BeneficiaryID, UserID, CountryID, BankID, Account, Name, Address, Phone, Email, isActive, CreatedDate) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                    id, uid, country, bank, account, name, "Jl. Merdeka 1, Jakarta", "62811" + Unique(8), "ben@example.com", active, DateTime.Now);
            // The new BeneficiaryID, which the tests pass to the transfer rows and services.
            return id;
        }

        static List<tblM_User_Beneficiary> Beneficiaries(string uid)
        {
            // Every row of the user, active or not, so soft deletes can be checked.
            using (var db = Db()) return db.tblM_User_Beneficiary.Where(b => b.UserID == uid).ToList();
        }

        static string BankAccount(string uid, long bank, string account, long country, int approved)
        {
            // Bank account IDs are "UBK-" plus a Guid.
            string id = "UBK-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                // Active and not rejected; approved is 1 or 0 as the test asks.
                db.tblM_User_Bank.Add(new tblM_User_Bank { UserBankID = id, UserID = uid, CountryID = country, BankID = bank, Account = account, isActive = 1, isApproved = approved, isRejected = 0, CreatedDate = DateTime.Now });
                db.SaveChanges();
            }
            return id;
        }

        static List<tblM_User_Bank> BankAccounts(string uid)
        {
            // Every row of the user, including soft-deleted ones.
            using (var db = Db()) return db.tblM_User_Bank.Where(b => b.UserID == uid).ToList();
        }

        /// <summary>A transfer row as the transfer purchase leaves it before its payout; answers its TransactionID.</summary>
        static string NewTransfer(string uid, string beneficiary, double amount, string notes)
        {
            // One Guid gives the row ID, the TransactionID and the first sixteen characters of the
            // TransferID.
            string key = Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                // Status "on process", unpaid, with no fee and Total equal to the amount, so
                // payout tests start from a known state.
                db.tblT_Transaction_Transfer.Add(new tblT_Transaction_Transfer
                {
                    ID = key, TransactionID = "TRX-" + key, TransferID = "TRF-" + key.Substring(0, 16), UserID = uid, BeneficiaryID = beneficiary,
                    Amount = amount, AdminFee = 0, UniqCode = 0, Total = amount, Notes = notes, Status = "on process", isActive = 1, isPaid = 0,
                    DateCreated = DateTime.Now, DateModified = DateTime.Now,
                });
                db.SaveChanges();
            }
            // The TransactionID is returned, not the TransferID; TransferID() looks the latter up.
            return "TRX-" + key;
        }

        static string TransferID(string tid)
        {
            // Single throws if no transfer has that TransactionID.
            using (var db = Db()) return db.tblT_Transaction_Transfer.Where(t => t.TransactionID == tid).Select(t => t.TransferID).Single();
        }

        /// <summary>A withdrawal row before its payout; its WithdrawID is "WDR-" and the TransactionID after "TRX-".</summary>
        static string NewWithdrawal(string uid, string userBank, double amount)
        {
            // The same Guid goes into ID, TransactionID and WithdrawID.
            string key = Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                // Status "created", unpaid and without a fee, ready for a payout.
                db.tblT_Transaction_Withdraw.Add(new tblT_Transaction_Withdraw
                {
                    ID = key, TransactionID = "TRX-" + key, WithdrawID = "WDR-" + key, UserID = uid, UserBankID = userBank,
                    Amount = amount, AdminFee = 0, UniqCode = 0, Total = amount, Status = "created", isActive = 1, isPaid = 0,
                    DateCreated = DateTime.Now, DateModified = DateTime.Now,
                });
                db.SaveChanges();
            }
            // As with NewTransfer, the TransactionID is returned.
            return "TRX-" + key;
        }

        /// <summary>The index-th API log row of that type whose request names the reference.</summary>
        static tblH_API_Log Log(string type, string reference, int index = 0)
        {
            // Rows are ordered by ID so index 0 is the first call logged; the list indexer throws
            // if there are fewer rows.
            using (var db = Db())
                return db.tblH_API_Log.Where(l => l.Type == type && l.Request.Contains(reference)).OrderBy(l => l.ID).ToList()[index];
        }

        /// <summary>The admin fee row of the active product with that name, as JSON.</summary>
        static JToken Fee(string product)
        {
            using (var db = Db())
            {
                // Compared in upper case, so the given name must be upper case; First throws if no
                // active product has that name.
                string id = db.tblM_Product.Where(p => p.Product.ToUpper() == product && p.isActive == 1).Select(p => p.ProductID).First();
                // The first admin fee row of the product, turned into JSON for comparison with the
                // service's.
                return JToken.FromObject(db.tblM_Product_AdminFee.Where(f => f.ProductID == id).First());
            }
        }

        static List<string> Categories()
        {
            // Active categories oldest first; the category tests expect the services in this same
            // order.
            using (var db = Db()) return db.tblM_Product_Transfer_Category.Where(c => c.isActive == 1).OrderBy(c => c.DateCreated).Select(c => c.ID).ToList();
        }

        static List<long> Banks(long country)
        {
            // Active banks of that country, sorted by BankID to match the sorted service answers.
            using (var db = Db()) return db.vw_Bank.Where(b => b.CountryID == country && b.isActive == 1).Select(b => b.BankID).OrderBy(b => b).ToList();
        }

        /// <summary>Open connections from this machine to the stand-ins.</summary>
        static int StandInConnections()
        {
            // Only established connections whose remote port is 18081 count; connections closing
            // or to other ports are left out.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Count(c => c.RemoteEndPoint.Port == 18081 && c.State == TcpState.Established);
        }

        static decimal BriBalance(string account)
        {
            return decimal.Parse(BRIAPI.Account(account).data.sourceAccountBalace, CultureInfo.InvariantCulture);
        }
    }
}
