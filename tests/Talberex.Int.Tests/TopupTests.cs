/*
 * Tests the top-up requests of three transaction service versions, plus the v3 top-up lookups and
 * quotes, through the host. Each test asserts on the decoded reply and on the rows the service
 * writes. v1 takes an entity; v2 and v3 take an Enc-encoded anonymous object whose Hash field is
 * itself an encoded geolocation. v1 and v2 replies are read with Json, v3 replies with Plain. Each
 * request test seeds a fresh user through User, checks the reply, then confirms through Requested
 * that an unpaid "created" top-up and transaction were saved with the fee-inclusive total.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Int.Script.Service.v2;
using Talberex.Int.Script.Service.v2.Product;
using Talberex.Int.Script.Service.v3;
using Talberex.Int.Script.Service.v3.Product;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Top-up (jobs O1-O10) through the host on the rows of src/Database/data-topup.sql: requests in
    /// ITransaction, ITransactionV2 and ITransactionV3 (one test per v3 payment type), and the
    /// lookups and quotes of ITopup, ITopupV2 and ITopupV3. Each request is made by a new user of its
    /// own with a BNI virtual account.
    /// </summary>
    [Collection("host")]
    public class TopupTests
    {
        /// <summary>
        /// Service clients, built once per test instance from the shared fixture.
        /// </summary>
        readonly ITransaction v1;
        readonly ITransactionV2 v2;
        readonly ITransactionV3 v3;
        readonly ITopupV3 top3;
        /// <summary>
        /// Kept so that the ITopup and ITopupV2 clients can be built where they are needed.
        /// </summary>
        readonly HostFixture host;

        public TopupTests(HostFixture host)
        {
            this.host = host;
            v1 = host.Client<ITransaction>("Service/Transaction");
            v2 = host.Client<ITransactionV2>("Service/v2/TransactionV2");
            v3 = host.Client<ITransactionV3>("Service/v3/TransactionV3");
            top3 = host.Client<ITopupV3>("Service/v3/Product/TopupV3");
        }

        // O1 (v1): into the user's BNI VA, fees 0, balance untouched
        [Fact]
        public void CreatesATopupRequestIntoTheBniVaV1()
        {
            string uid = User(out string va);
            // v1 takes the entity directly, with only the user and amount set.
            var op = v1.createTransactionTopup(new tblT_Transaction_Topup { UserID = uid, Amount = 250000 });
            Assert.Equal(new[] { "success", "Success created your topup request." }, new[] { op.Status, op.Message });
            var t = Json(op.Data);
            Assert.StartsWith("TUP-", (string)t["TopupID"]);
            // JSON integers are read as long, so CountryID is compared as 133L, the user's country
            // from User. Total equals Amount because the v1 fee is 0.
            Assert.Equal(new object[] { "PME-BNI-VA", va, "created", 250000.0, 250000.0, 133L }, new object[] { (string)t["PaymentMethodID"], (string)t["AccountNumber"], (string)t["Status"], (double)t["Amount"], (double)t["Total"], (long)t["CountryID"] });
            Assert.Equal("BNI VIRTUAL ACCOUNT", (string)t["PaymentMethod"]["Name"]);
            Requested(uid, (string)t["TransactionID"], 250000, "PME-BNI-VA");
            // 75000 is the balance that User seeds, so creating the request must not credit the
            // wallet.
            Assert.Equal(75000.0, Balance(uid));
        }

        // O1 (v2): the same from an encrypted request, with the geolocation row from Hash
        [Fact]
        public void CreatesATopupRequestV2()
        {
            string uid = User(out string va);
            // Both the request body and its Hash are encoded with Enc; Hash carries the
            // coordinates that Located checks later.
            var op = v2.createTransactionTopup(Enc(new { UserID = uid, Amount = 300000, Hash = Hash() }));
            Assert.Equal("success", op.Status);
            var t = Json(op.Data);
            // AdminFee 0 keeps Total at the requested 300000.
            Assert.Equal(new object[] { va, 300000.0, 0.0 }, new object[] { (string)t["AccountNumber"], (double)t["Total"], (double)t["AdminFee"] });
            Requested(uid, (string)t["TransactionID"], 300000, "PME-BNI-VA");
            Located((string)t["TransactionID"]);
        }

        // O1 (v3, virtual account): the IDR remittance's fee, the VA, expiry after MaxTimeGiven hours
        [Fact]
        public void CreatesATopupRequestByVirtualAccountV3()
        {
            string uid = User(out string va);
            // 1500 is the flat fee of REM-ID-ID, so Total = 100000 + 1500 = 101500.
            // TotalDestination stays at the 100000 amount in IDR because that remittance has no
            // exchange.
            var t = Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 100000, PaymentTypeID = "PTY-VA", PaymentMethodID = "PME-BNI-VA", RemittanceID = "REM-ID-ID", Hash = Hash() })));
            Assert.Equal(new object[] { "Virtual Account", va, 1500.0, 101500.0, 100000.0, "IDR" }, new object[] { (string)t["PaymentType"], (string)t["AccountNumber"], (double)t["AdminFee"], (double)t["Total"], (double)t["TotalDestination"], (string)t["TotalDestinationCurrency"] });
            // Expiry 1440 hours after creation, with ±0.1 h (6 minutes) of slack.
            Assert.InRange(Hours(t), 1439.9, 1440.1);
            // The saved transaction carries the fee-inclusive 101500.
            Requested(uid, (string)t["TransactionID"], 101500, "PME-BNI-VA");
            Located((string)t["TransactionID"]);
        }

        // O1 (v3): the top-up and transaction numbers are new even after an earlier request's rows were deleted
        [Fact]
        public void TopupAndTransactionIdsAreNotReusedAfterADeletedRequestV3()
        {
            string uid = User(out string va);
            // The same request is made three times for one user, and Created checks each one for
            // success.
            Func<JToken> request = () => Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 100000, PaymentTypeID = "PTY-VA", PaymentMethodID = "PME-BNI-VA", RemittanceID = "REM-ID-ID", Hash = Hash() })));
            var first = request();
            var second = request();
            string tid = (string)first["TransactionID"];
            using (var db = Db())
            {
                // Removes the first request's top-up and transaction rows before the third request
                // is made.
                db.tblT_Transaction_Topup.Remove(db.tblT_Transaction_Topup.Single(x => x.TransactionID == tid));
                db.tblT_Transaction.Remove(db.tblT_Transaction.Single(x => x.TransactionID == tid));
                db.SaveChanges();
            }
            var third = request();
            // If numbers followed the row count, the third request would repeat the second's
            // numbers after the deletion; both ids must differ.
            Assert.NotEqual((string)second["TopupID"], (string)third["TopupID"]);
            Assert.NotEqual((string)second["TransactionID"], (string)third["TransactionID"]);
        }

        // O1 (v3, bank transfer): the company account of the method, expiry at 09:00/16:00, the
        // fixed Param4 and the "Q" reference, the method's how-to-pay instructions
        [Fact]
        public void CreatesATopupRequestByBankTransferV3()
        {
            string uid = User(out string va);
            var t = Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 200000, PaymentTypeID = "PTY-BANK", PaymentMethodID = "PME-BCA-TRANSFER", RemittanceID = "REM-ID-ID", Hash = Hash() })));
            // Account and holder are the method's company account, not the user's VA. Total 201500
            // is 200000 plus the 1500 fee.
            Assert.Equal(new object[] { "8730123456", "PT Talberex Indonesia", 201500.0, "9010014320" }, new object[] { (string)t["AccountNumber"], (string)t["AccountHolder"], (double)t["Total"], (string)t["Param4"] });
            // "Q" followed by exactly seven digits.
            Assert.Matches("^Q[0-9]{7}$", (string)t["Param5"]);
            DateTime created = (DateTime)t["DateCreated"];
            // Due time depends on the creation hour: before 09:00 it is today 09:00, before 16:00
            // it is today 16:00, otherwise tomorrow 09:00. For example, 08:59 gives 09:00, 15:30
            // gives 16:00 and 16:05 gives 09:00 the next day. The date comes from DateTime.Today.
            DateTime due = created.Hour < 9 ? DateTime.Today.AddHours(9) : created.Hour < 16 ? DateTime.Today.AddHours(16) : DateTime.Today.AddDays(1).AddHours(9);
            Assert.Equal(due, (DateTime)t["DateExpired"]);
            var howTo = t["PaymentMethod"]["HowToPay"];
            // Header ids are sorted, so the result doesn't depend on the order the instructions
            // come back in.
            Assert.Equal(new[] { 901L, 902L }, howTo.Select(h => (long)h["HeaderID"]).OrderBy(h => h));
            Assert.Equal(2, howTo.Single(h => (long)h["HeaderID"] == 901)["Instruction"].Count());
            string tid = (string)t["TransactionID"];
            // The transaction row must carry the same deadline as the top-up.
            using (var db = Db()) Assert.Equal(due, db.tblT_Transaction.Single(x => x.TransactionID == tid).DateExpired);
        }

        // O1 (v3, remittance company): MYR amount at the MYR -> IDR rate, paid to the user's VA
        [Fact]
        public void CreatesATopupRequestThroughARemittanceCompanyV3()
        {
            string uid = User(out string va);
            var t = Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 500, PaymentTypeID = "PTY-REMIT", PaymentMethodID = "PME-REMIT-CO", RemittanceID = "REM-MY-ID", Hash = Hash() })));
            // Amount 500 MYR plus a 5 MYR fee gives Total 505. TotalDestination uses the amount
            // without the fee: 500 × 3450 = 1725000 IDR, paid to the user's VA.
            Assert.Equal(new object[] { "MYR", 5.0, 505.0, 3450.0, 1725000.0, va }, new object[] { (string)t["AmoutCurrency"], (double)t["AdminFee"], (double)t["Total"], (double)t["Rate"], (double)t["TotalDestination"], (string)t["AccountNumber"] });
            // Expiry window of 48 hours.
            Assert.InRange(Hours(t), 47.9, 48.1);
            Requested(uid, (string)t["TransactionID"], 505, "PME-REMIT-CO");
        }

        // O1 (v3, Talberex mitra): the method is the type's own, whatever the app sent
        [Fact]
        public void CreatesATopupRequestThroughAMitraV3()
        {
            string uid = User(out string va);
            // No PaymentMethodID is sent, so the service must fill in PME-MITRA. Total 305 is 300
            // plus the 5 fee of REM-MY-ID.
            var t = Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 300, PaymentTypeID = "PTY-MITRA", RemittanceID = "REM-MY-ID", Hash = Hash() })));
            Assert.Equal(new object[] { "PME-MITRA", "Talberex Mitra", va, 305.0 }, new object[] { (string)t["PaymentMethodID"], (string)t["PaymentType"], (string)t["AccountNumber"], (double)t["Total"] });
            // Expiry window of 24 hours.
            Assert.InRange(Hours(t), 23.9, 24.1);
            Requested(uid, (string)t["TransactionID"], 305, "PME-MITRA");
        }

        // O1 (v3, gold exchange): the gold fee, the weight and the gold prices in Param1-4, the
        // gold custody account
        [Fact]
        public void CreatesATopupRequestInGoldV3()
        {
            string uid = User(out string va);
            // Neither remittance nor method is sent; both are expected to come from the gold type.
            var t = Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 1000, PaymentTypeID = "PTY-GOLD", Hash = Hash() })));
            // Fee 10 gives Total 1000 + 10 = 1010. TotalDestination is 1000 × 3450 = 3450000, paid
            // into the gold custody account.
            Assert.Equal(new object[] { "REM-MY-ID", "PME-GOLD", "GLD-0012345", 10.0, 1010.0, 3450000.0 }, new object[] { (string)t["RemittanceID"], (string)t["PaymentMethodID"], (string)t["AccountNumber"], (double)t["AdminFee"], (double)t["Total"], (double)t["TotalDestination"] });
            // Weight 3450000 / 1000000 = 3.45 gram at the sell price in Param3, with the buy price
            // in Param4. The expected strings use the current culture's number format.
            Assert.Equal(new[] { "gram", 3.45.ToString(), 1000000.0.ToString(), 1050000.0.ToString() }, new[] { (string)t["Param1"], (string)t["Param2"], (string)t["Param3"], (string)t["Param4"] });
            Requested(uid, (string)t["TransactionID"], 1010, "PME-GOLD");
        }

        // O1 (v3, cash deposit machine): the amount after the exchange's fee, at its rate
        [Fact]
        public void CreatesATopupRequestByCashDepositMachineV3()
        {
            string uid = User(out string va);
            // Amount 490 is the 500 paid minus the 10 fee. TotalDestination is 490 × 3400 =
            // 1666000, so this exchange uses a rate other than the remittance rate of 3450.
            var t = Created(v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 500, PaymentTypeID = "PTY-CDM", Hash = Hash() })));
            Assert.Equal(new object[] { "CEX-CDM", "PME-CDM", "514012345678", 490.0, 10.0, 500.0, 1666000.0 }, new object[] { (string)t["RemittanceID"], (string)t["PaymentMethodID"], (string)t["AccountNumber"], (double)t["Amount"], (double)t["AdminFee"], (double)t["Total"], (double)t["TotalDestination"] });
            // Expiry window of 6 hours.
            Assert.InRange(Hours(t), 5.9, 6.1);
        }

        // O2: Malaysia and Indonesia are offered, Singapore is not (v3 encrypted)
        [Fact]
        public void ListsTheCountriesATopupCanComeFrom()
        {
            // All three versions must list the same two countries.
            var v1c = Json(host.Client<ITopup>("Service/Product/Topup").getTransferCountryAvailable().Data);
            var v2c = Json(host.Client<ITopupV2>("Service/v2/Product/TopupV2").getTransferCountryAvailable().Data);
            var v3c = Plain(top3.getTransferCountryAvailable().Data);
            foreach (var list in new[] { v1c, v2c, v3c })
                Assert.Equal(new[] { "Indonesia", "Malaysia" }, list.Select(c => (string)c["CountryName"]).OrderBy(n => n));
            // Country 133, the users' country in these tests, must carry currency MYR.
            Assert.Equal("MYR", (string)v3c.Single(c => (long)c["CountryID"] == 133)["CurrencyCode"]);
        }

        // O3: an amount within the user's limit (v2 and v3)
        [Fact]
        public void ChecksAnAmountWithinTheLimit()
        {
            string uid = User(out string va);
            // Checks through v2 and v3 at or under the normal limit of 2000000; 2000000 itself
            // passes.
            var ok2 = host.Client<ITopupV2>("Service/v2/Product/TopupV2").checkAmountTopup(Enc(new { UserID = uid, Amount = 1500000 }));
            var ok3 = top3.checkAmountTopup(Enc(new { UserID = uid, Amount = 2000000 }));
            // Rp formats with the id-ID "n" pattern: dot grouping, comma decimals and two places,
            // e.g. 1500000 becomes "1.500.000,00".
            Assert.Equal(new[] { "success", "Bisa lanjut topup denan nominal Rp. " + Rp(1500000) }, new[] { ok2.Status, ok2.Message });
            Assert.Equal(new[] { "success", "Bisa lanjut topup denan nominal Rp. " + Rp(2000000) }, new[] { ok3.Status, ok3.Message });
        }

        // O3 + O1: over the limit (Normal 2,000,000; Premium with an approved KYC 10,000,000) the
        // check and the requests fail and nothing is written
        [Fact]
        public void RefusesAnAmountOverTheLimit()
        {
            string normal = User(out string va1);
            // A normal user plus an approved KYC row, which raises the limit.
            string premium = User(out string va2, kyc: true);
            // 2000001 is one over the normal limit.
            var check = top3.checkAmountTopup(Enc(new { UserID = normal, Amount = 2000001 }));
            Assert.Equal(new[] { "failed", "Maksimal jumlah topup adalah Rp. " + Rp(2000000) }, new[] { check.Status, check.Message });
            Assert.Equal("success", top3.checkAmountTopup(Enc(new { UserID = premium, Amount = 5000000 })).Status);

            // The v2 create refuses 2500000 with the same message as the check.
            var r2 = v2.createTransactionTopup(Enc(new { UserID = normal, Amount = 2500000, Hash = Hash() }));
            Assert.Equal(new[] { "failed", "Maksimal jumlah topup adalah Rp. " + Rp(2000000) }, new[] { r2.Status, r2.Message });
            // 10000001 is one over the premium limit. The v3 message uses the prefix "IDR" instead
            // of "Rp.".
            var r3 = v3.createTransactionTopup(Enc(new { UserID = premium, Amount = 10000001, PaymentTypeID = "PTY-VA", PaymentMethodID = "PME-BNI-VA", RemittanceID = "REM-ID-ID", Hash = Hash() }));
            Assert.Equal(new[] { "failed", "Maksimal jumlah topup adalah IDR " + Rp(10000000) }, new[] { r3.Status, r3.Message });
            // Neither user may have any transaction row, so refused requests write nothing.
            using (var db = Db())
                Assert.False(db.tblT_Transaction.Any(x => x.UserID == normal || x.UserID == premium));
        }

        // O4: active payment types of a country (Bank Transfer only on weekdays), active methods of a type
        [Fact]
        public void ListsPaymentTypesAndMethods()
        {
            // Types offered for country 133, sorted before comparison.
            var my = Plain(top3.getPaymentTypeByCountry(Enc(new { CountryID = 133 })).Data).Select(p => (string)p["Type"]).OrderBy(p => p);
            Assert.Equal(new[] { "Cash Deposit Machine", "Gold Exchange", "Remittance Company", "Talberex Mitra" }, my);
            var id = Plain(top3.getPaymentTypeByCountry(Enc(new { CountryID = 103 })).Data).Select(p => (string)p["Type"]).OrderBy(p => p);
            // Bank Transfer is expected only from Monday to Friday, judged by the test machine's
            // clock.
            bool weekend = DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday;
            Assert.Equal(weekend ? new[] { "Virtual Account" } : new[] { "Bank Transfer", "Virtual Account" }, id);
            // 13 is part of 133 but not one of the listed ids
            Assert.Equal("No data found.", top3.getPaymentTypeByCountry(Enc(new { CountryID = 13 })).Message);
            // For country 103, PTY-BANK has only the BCA transfer method; for 133 the call fails.
            var methods = Plain(top3.getPaymentMethodByType(Enc(new { PaymentTypeID = "PTY-BANK", CountryID = 103 })).Data);
            Assert.Equal(new[] { "PME-BCA-TRANSFER" }, methods.Select(m => (string)m["PaymentMethodID"]));
            Assert.Equal("failed", top3.getPaymentMethodByType(Enc(new { PaymentTypeID = "PTY-BANK", CountryID = 133 })).Status);
        }

        // O5: active remittance companies of a method, a company's branches, one branch
        [Fact]
        public void ListsRemittanceCompaniesAndBranches()
        {
            // Companies for the remittance-company method in country 133, compared as sorted ids.
            var cos = Plain(top3.getRemittanceCompByMethod(Enc(new { PaymentMethodID = "PME-REMIT-CO", CountryID = 133 })).Data);
            Assert.Equal(new[] { "RCO-MERCHANTRADE", "RCO-TUNETALK" }, cos.Select(c => (string)c["ID"]).OrderBy(c => c));
            // Branches of one company, sorted. A single branch read by id must then report the
            // other company.
            var branches = Plain(top3.getRemittanceCompBranchList(Enc(new { CompanyID = "RCO-MERCHANTRADE" })).Data);
            Assert.Equal(new[] { "RCB-MERCHANTRADE-JB", "RCB-MERCHANTRADE-KL" }, branches.Select(b => (string)b["ID"]).OrderBy(b => b));
            Assert.Equal("RCO-TUNETALK", (string)Plain(top3.getRemittanceCompBranch(Enc(new { ID = "RCB-TUNETALK-PG" })).Data)["CompanyID"]);
        }

        // O6: active agents of a country, one agent
        [Fact]
        public void ListsAgents()
        {
            // Agents of country 133, sorted. A single agent read by id reports country 103, and an
            // unknown id fails with "No data found.".
            var agents = Plain(top3.getAgentListByCountry(Enc(new { CountryID = 133 })).Data);
            Assert.Equal(new[] { "RAG-MY-KL", "RAG-MY-PENANG" }, agents.Select(a => (string)a["ID"]).OrderBy(a => a));
            Assert.Equal(103L, (long)Plain(top3.getAgentDetail(Enc(new { ID = "RAG-ID-JAKARTA" })).Data)["CountryID"]);
            var none = top3.getAgentDetail(Enc(new { ID = "RAG-NONE" }));
            Assert.Equal(new[] { "failed", "No data found." }, new[] { none.Status, none.Message });
        }

        // O7: rate and fee from a country; the remittance of a payment type, with or without exchange
        [Fact]
        public void GivesTheRemittanceRateFeeAndRecord()
        {
            // Rate 3450 IDR and fee 5 MYR for country 133, the figures behind the remittance
            // amounts above.
            var rate = Plain(top3.getRemitRateByCountry(Enc(new { CountryID = 133 })).Data);
            Assert.Equal(new object[] { 3450.0, "IDR" }, new object[] { (double)rate["Rate"], (string)rate["RateCurrency"] });
            var fee = Plain(top3.getRemitFeeByCountry(Enc(new { CountryID = 133 })).Data);
            Assert.Equal(new object[] { 5.0, "MYR" }, new object[] { (double)fee["Fee"], (string)fee["FeeCurrency"] });
            // getRemittance nests the Rate and Fee objects. isHaveCurrencyExchange is 1 for the
            // MYR route and 0 for REM-ID-ID, whose fee is 1500.
            var fx = Plain(top3.getRemittance(Enc(new { CountryID = 133, PaymentTypeID = "PTY-REMIT" })).Data);
            Assert.Equal(new object[] { "REM-MY-ID", 1, 3450.0, 5.0 }, new object[] { (string)fx["ID"], (int)fx["isHaveCurrencyExchange"], (double)fx["Rate"]["Rate"], (double)fx["Fee"]["Fee"] });
            var local = Plain(top3.getRemittance(Enc(new { CountryID = 103, PaymentTypeID = "PTY-BANK" })).Data);
            Assert.Equal(new object[] { "REM-ID-ID", 0, 1500.0 }, new object[] { (string)local["ID"], (int)local["isHaveCurrencyExchange"], (double)local["Fee"]["Fee"] });
        }

        // O8: remittance quote
        [Fact]
        public void QuotesARemittanceTopup()
        {
            // 200 MYR: fee 5, Total 205, TotalDestination 200 × 3450 = 690000 IDR.
            var q = Plain(top3.calculateAmount(Enc(new { RemittanceID = "REM-MY-ID", Amount = 200 })).Data);
            Assert.Equal(new object[] { "MYR", 200.0, 5.0, 205.0, "IDR", 690000.0, "REM-MY-ID" }, new object[] { (string)q["AmoutCurrency"], (double)q["Amount"], (double)q["AdminFee"], (double)q["Total"], (string)q["TotalDestinationCurrency"], (double)q["TotalDestination"], (string)q["RemittanceID"] });
        }

        // O8: gold quote: weight at the sell price
        [Fact]
        public void QuotesAGoldTopup()
        {
            // 2000 with fee 10 gives Total 2010 and TotalDestination 2000 × 3450 = 6900000; weight
            // is 6900000 / 1000000 = 6.9 gram.
            var q = Plain(top3.calculateAmountGoldExchange(Enc(new { Amount = 2000 })).Data);
            Assert.Equal(new object[] { 10.0, 2010.0, 6900000.0, "gram", 6.9, 1000000.0, 1050000.0 }, new object[] { (double)q["AdminFee"], (double)q["Total"], (double)q["TotalDestination"], (string)q["WeighUnit"], (double)q["Weigh"], (double)q["SellPrice"], (double)q["BuyPrice"] });
        }

        // O8: cash-deposit quote: only amounts ending in 0
        [Fact]
        public void QuotesACashDepositTopup()
        {
            // 1000 becomes 990 after the 10 fee, and 990 × 3400 = 3366000; Total stays at the 1000
            // paid.
            var q = Plain(top3.calculateAmountCryptoExchange(Enc(new { Amount = 1000 })).Data);
            Assert.Equal(new object[] { 1000.0, 990.0, 3366000.0, "Talberex CDM" }, new object[] { (double)q["Total"], (double)q["AmountConversion"], (double)q["TotalDestination"], (string)q["Name"] });
            // 1005 ends in 5, so it is refused.
            var odd = top3.calculateAmountCryptoExchange(Enc(new { Amount = 1005 }));
            Assert.Equal(new[] { "failed", "Hanya angka 0 diperbolehkan di ujung nominal" }, new[] { odd.Status, odd.Message });
        }

        // O8 + O7 + O1: an unknown remittance gives an error; a country without one is named
        [Fact]
        public void RefusesAnUnknownRemittance()
        {
            // An unknown remittance id makes the quote return "error".
            Assert.Equal("error", top3.calculateAmount(Enc(new { RemittanceID = "REM-NONE", Amount = 100 })).Status);
            // Country 199 has no remittance; the message names it Singapore.
            var sg = top3.getRemitFeeByCountry(Enc(new { CountryID = 199 }));
            Assert.Equal(new[] { "failed", "There is no remittance service available from Singapore" }, new[] { sg.Status, sg.Message });
            string uid = User(out string va);
            // A request with the unknown remittance returns "error" with the null-reference
            // exception's text as its message, and leaves no top-up row.
            var r = v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 100, PaymentTypeID = "PTY-REMIT", PaymentMethodID = "PME-REMIT-CO", RemittanceID = "REM-NONE", Hash = Hash() }));
            Assert.Equal("error", r.Status);
            Assert.StartsWith("Object reference not set to an instance of an object", r.Message);
            using (var db = Db()) Assert.False(db.tblT_Transaction_Topup.Any(x => x.UserID == uid));
        }

        // O9: the receipt moves the top-up and its transaction to "payment confirmation"; only a
        // cash-deposit top-up keeps the reference; another user's top-up is not found
        [Fact]
        public void AttachesAReceipt()
        {
            string uid = User(out string va);
            // Two seeded "created" top-ups, one by cash deposit machine and one by BCA transfer;
            // Topup returns their TopupIDs.
            string cdm = Topup(uid, "PME-CDM"), bank = Topup(uid, "PME-BCA-TRANSFER");
            // A freshly made other user sends the bank top-up's id and is told it isn't found,
            // because the top-up belongs to uid.
            var other = top3.uploadReceipt(Enc(new { UserID = User(out string va2), TopupID = bank, ReceiptURL = "https://cdn.talberex.example/receipt/other.jpg" }));
            Assert.Equal(new[] { "failed", "Transfer ID is not found" }, new[] { other.Status, other.Message });
            foreach (var id in new[] { cdm, bank })
            {
                // Both uploads send a Reference, but only the cash-deposit top-up is expected to
                // keep it.
                var op = top3.uploadReceipt(Enc(new { UserID = uid, TopupID = id, ReceiptURL = "https://cdn.talberex.example/receipt/" + id + ".jpg", Reference = "REF-" + id }));
                Assert.Equal(new[] { "success", "Success upload receipt" }, new[] { op.Status, op.Message });
            }
            using (var db = Db())
            {
                foreach (var id in new[] { cdm, bank })
                {
                    var t = db.tblT_Transaction_Topup.Single(x => x.TopupID == id);
                    // Both top-ups move to "payment confirmation" with the receipt URL stored.
                    // Reference is "REF-" + id for the CDM top-up and null for the bank one.
                    Assert.Equal(new[] { "payment confirmation", "https://cdn.talberex.example/receipt/" + id + ".jpg", id == cdm ? "REF-" + id : null }, new[] { t.Status, t.ReceiptURL, t.Reference });
                    // The linked transaction's status must change along with the top-up.
                    Assert.Equal("payment confirmation", db.tblT_Transaction.Single(x => x.TransactionID == t.TransactionID).Status);
                }
            }
        }

        // O9: no receipt URL, or a top-up that does not exist
        [Fact]
        public void RefusesAReceiptForAnUnknownTopup()
        {
            // No UserID is sent, and the random id matches no top-up.
            var unknown = top3.uploadReceipt(Enc(new { TopupID = "TUP-NONE-" + Guid.NewGuid().ToString("N"), ReceiptURL = "https://cdn.talberex.example/receipt/x.jpg" }));
            Assert.Equal(new[] { "failed", "Transfer ID is not found" }, new[] { unknown.Status, unknown.Message });
            // "TUP-NONE" doesn't exist either, yet the empty-URL message comes back, so the URL is
            // checked before the lookup.
            var empty = top3.uploadReceipt(Enc(new { TopupID = "TUP-NONE", ReceiptURL = "" }));
            Assert.Equal(new[] { "failed", "Failed upload receipt. Receipt URL is empty" }, new[] { empty.Status, empty.Message });
        }

        // O10: the user's active virtual accounts
        [Fact]
        public void ListsTheUsersVirtualAccounts()
        {
            string uid = User(out string va);
            using (var db = Db())
            {
                // An inactive second VA (the active number with "9" appended) must be left out of
                // the list.
                db.tblM_User_VA.Add(new tblM_User_VA { VAID = Guid.NewGuid().ToString(), UserID = uid, PaymentMethodID = "PME-BNI-VA", VANumber = va + "9", VAAccountHolder = "Old", DateCreated = DateTime.Now, isActive = 0 });
                db.SaveChanges();
            }
            var list = Plain(top3.getVAListByUser(Enc(new { UserID = uid })).Data);
            Assert.Equal(new[] { va }, list.Select(v => (string)v["VANumber"]));
            // A user id with no VAs gives "failed".
            Assert.Equal("failed", top3.getVAListByUser(Enc(new { UserID = "USR-TOP-NONE" })).Status);
        }

        // ---- helpers ----

        static string Rp(double amount) { return string.Format(new CultureInfo("id-ID"), "{0:n}", amount); }

        /// <summary>Hash as the app sends it: the encrypted geolocation.</summary>
        static string Hash()
        {
            // Coordinates, altitude and IP, plus the user's password "Topup#2024" in app
            // encryption. Located checks only longitude, latitude and IP.
            return Enc(new { Longitude = "101.6869", Latitude = "3.1390", Altitude = "60", IPAddress = "10.0.0.9", PW = Secure.EncryptAPP("Topup#2024") });
        }

        /// <summary>A verified user (approved KYC when asked) with balance 75000 and an active BNI VA.</summary>
        static string User(out string va, bool kyc = false)
        {
            // "USR-TOP-" and a 32-hex-digit Guid; characters 8 to 13 give a six-character tag for
            // the name and the VA holder.
            string uid = "USR-TOP-" + Guid.NewGuid().ToString("N");
            // 16 digits: "9881" followed by the last twelve digits of the current tick count,
            // zero-padded.
            va = "9881" + (DateTime.Now.Ticks % 1000000000000).ToString("000000000000");
            using (var db = Db())
            {
                db.tblM_User.Add(new tblM_User
                {
                    UserID = uid, CountryID = 133, Name = "Penabung " + uid.Substring(8, 6), Phone = "60" + (DateTime.Now.Ticks % 1000000000).ToString("000000000"),
                    Email = uid.ToLower() + "@test.example", Password = Secure.EncryptDB("Topup#2024"), DateJoin = DateTime.Now,
                    isActive = 1, DateActivated = DateTime.Now, isVerified = 1, DateVerified = DateTime.Now, isBanned = 0,
                });
                // Balance 75000 and hold 0, encrypted; the v1 test expects 75000 to be unchanged
                // after its request.
                db.tblM_User_Balance.Add(new tblM_User_Balance { UserID = uid, Balance = Secure.EncryptDB("75000"), BalanceHold = Secure.EncryptDB("0"), DateModified = DateTime.Now, DateExpired = DateTime.Now.AddYears(5) });
                // The user's active BNI VA; requests paid by VA, mitra, remittance company or that
                // route are expected to report this number.
                db.tblM_User_VA.Add(new tblM_User_VA { VAID = Guid.NewGuid().ToString(), UserID = uid, PaymentMethodID = "PME-BNI-VA", VANumber = va, VAAccountHolder = "TALBEREX " + uid.Substring(8, 6), DateCreated = DateTime.Now, isActive = 1 });
                // An approved KYC row, neither rejected nor void, added only when kyc is true.
                if (kyc)
                    db.tblM_User_KYC.Add(new tblM_User_KYC { ID = Guid.NewGuid().ToString(), UserID = uid, DateRegistered = DateTime.Now, isApproved = 1, DateApproved = DateTime.Now, isRejected = 0, isVoid = 0 });
                db.SaveChanges();
            }
            return uid;
        }

        /// <summary>A created top-up of the user paid by that method (and its transaction), made earlier.</summary>
        static string Topup(string uid, string method)
        {
            // A random transaction id and row id; the TopupID is "TUP-" plus the row id.
            string tid = "TRX-" + Guid.NewGuid().ToString("N"), id = Guid.NewGuid().ToString();
            using (var db = Db())
            {
                // A 500 "created" transaction and its unpaid top-up row, written directly so that
                // uploadReceipt has a top-up to move.
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = tid, ProductID = "PRD-TOPUP", UserID = uid, Amount = 500, Total = 500, PaymentMethodID = method, Status = "created", DateCreated = DateTime.Now, DateExpired = DateTime.Now.AddDays(1), isActive = 1 });
                db.tblT_Transaction_Topup.Add(new tblT_Transaction_Topup { ID = id, TransactionID = tid, TopupID = "TUP-" + id, UserID = uid, PaymentMethodID = method, Amount = 500, Total = 500, Status = "created", isPaid = 0, isActive = 1, DateCreated = DateTime.Now });
                db.SaveChanges();
            }
            return "TUP-" + id;
        }

        /// <summary>The v3 reply decrypted: the top-up view, after the request succeeded.</summary>
        static JToken Created(OutputModel op)
        {
            // Fails the test at once unless both the status and the message are the success
            // values.
            Assert.Equal(new[] { "success", "Success created your topup request." }, new[] { op.Status, op.Message });
            return Plain(op.Data);
        }

        /// <summary>Hours from the request to its expiry.</summary>
        static double Hours(JToken t) { return ((DateTime)t["DateExpired"] - (DateTime)t["DateCreated"]).TotalHours; }

        /// <summary>
        /// The request is saved unpaid: the top-up row and the "created" Topup transaction with that
        /// total and payment method.
        /// </summary>
        static void Requested(string uid, string tid, double total, string method)
        {
            using (var db = Db())
            {
                // Transaction row: the user, the top-up product, the fee-inclusive total,
                // "created" status and the method.
                var tra = db.tblT_Transaction.Single(x => x.TransactionID == tid);
                Assert.Equal(new object[] { uid, "PRD-TOPUP", total, "created", method }, new object[] { tra.UserID, tra.ProductID, tra.Total, tra.Status, tra.PaymentMethodID });
                var top = db.tblT_Transaction_Topup.Single(x => x.TransactionID == tid);
                // Top-up row: unpaid, "created" and the same total.
                Assert.Equal(new object[] { 0, "created", total }, new object[] { top.isPaid, top.Status, top.Total });
            }
        }

        /// <summary>The geolocation row of the request, from Hash.</summary>
        static void Located(string tid)
        {
            using (var db = Db())
            {
                // Exactly one geolocation row for the transaction; altitude isn't checked.
                var geo = db.tblT_Transaction_Geolocation.Single(g => g.TransactionID == tid);
                Assert.Equal(new[] { "101.6869", "3.1390", "10.0.0.9" }, new[] { geo.Longitude, geo.Latitude, geo.IPAddress });
            }
        }
    }
}
