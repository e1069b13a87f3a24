/*
 * Drives the purchase and transaction-list operations of three service versions end to end through
 * the host's clients, then checks both the answers and the database rows behind them. Each test
 * makes a fresh user with Buyer and, where a list, limit or burst check needs history, back-dated
 * transactions with Row. Purchases go through v1 with plain models, or through v2 and v3 with
 * requests passed through Enc that carry a Hash holding the password. Paid, Located and direct Db
 * queries confirm the debit, the saved transaction, the balance-history row and the geolocation
 * row. Due reads a bill's amount from the provider before it is paid, so the expected debit can be
 * computed. The product catalogue is imported once, from the constructor, before any test buys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PPOB;
using Talberex.Int.Script.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Int.Script.Service.v2;
using Talberex.Int.Script.Service.v3;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Purchases and transaction lists (jobs T1-T9) through the host against the Kudo stand-in,
    /// in ITransaction (v1), ITransactionV2 and ITransactionV3. Each test buys as a new user of
    /// its own. The stand-in keeps its customers' bills for the run: these tests pay PLN postpaid
    /// 531000000005/6/8/10/12, BPJS 8888800000000004/5/6 and PDAM 3001000005/6/8 and 2001000001;
    /// the biller refuses PLN 531000000011 and 141000000011.
    /// </summary>
    [Collection("host")]
    public class PurchaseTests
    {
        /// <summary>
        /// Every Buyer is stored with this password (through EncryptDB), and every Hash built for a
        /// correct login sends it. The burst test also expects the fraud row to keep it.
        /// </summary>
        const string Password = "Purchase#2024";
        /// <summary>
        /// Static so that it outlives the per-test instances xUnit creates. Tests in one collection
        /// run one at a time, so there is no concurrent access to it.
        /// </summary>
        static bool imported;
        readonly HostFixture host;
        readonly ITransaction v1;
        readonly ITransactionV2 v2;
        readonly ITransactionV3 v3;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. Only the
        /// first call to Imported does any work.
        /// </summary>
        public PurchaseTests(HostFixture host)
        {
            this.host = host;
            // One client per service version, each bound to its route on the shared host. All
            // tests in the class reuse them.
            v1 = host.Client<ITransaction>("Service/Transaction");
            v2 = host.Client<ITransactionV2>("Service/v2/TransactionV2");
            v3 = host.Client<ITransactionV3>("Service/v3/TransactionV3");
            // Must run before any purchase, so that the product codes the tests buy already exist
            // in the local product tables.
            Imported();
        }

        // T1
        [Fact]
        public void SortOptionsAreListedInV1AndV3()
        {
            // v1 returns the options as plain JSON read with Json, and v3 returns them in the form
            // read with Plain. Only the Value field of each option is compared.
            var plain = Json(v1.getSort(null).Data).Select(s => (string)s["Value"]).ToList();
            var enc = Plain(v3.getSort(null).Data).Select(s => (string)s["Value"]).ToList();
            foreach (var list in new[] { plain, enc })
                Assert.Equal(new[] { "higheramount", "loweramount", "newest", "oldest" }, list.OrderBy(v => v));
        }

        // T2: plain lists (history at most 50) and the paged "v2" operations of v1
        [Fact]
        public void ListsActiveAndFinishedTransactionsWithTheirDetailV1()
        {
            // A zero balance is enough here, since this test only lists rows that Row writes
            // directly.
            string uid = Buyer(0);
            string active = Row(uid, "Pulsa", 11500, "processed", DateTime.Now.AddHours(-3));
            string done = Row(uid, "Pulsa", 26500, "completed", DateTime.Now.AddHours(-2));
            // The three rows are one hour apart: active at -3h, done at -2h and failed at -1h. The
            // lists below rely on this order by date.
            string failed = Row(uid, "Pulsa", 6500, "failed", DateTime.Now.AddHours(-1));

            // Only the row in the processed state counts as active. The completed and failed rows
            // both go to history.
            var act = Json(v1.getActiveTransaction(uid).Data);
            Assert.Equal(new[] { active }, act.Select(t => (string)t["TransactionID"]));
            // TransactionDetail is itself a JSON string, so it is parsed a second time to reach
            // its TransactionID.
            Assert.Equal(active, (string)JToken.Parse((string)act[0]["TransactionDetail"])["TransactionID"]);
            // The plain history lists the newest first: failed (-1h) comes before done (-2h).
            Assert.Equal(new[] { failed, done }, Json(v1.getHistoryTransaction(uid).Data).Select(t => (string)t["TransactionID"]));

            // Asking for limit 1 with SRT-HIGHER sorting. Both rows still come back, the larger
            // total first: done at 26500, then failed at 6500.
            var paged = v1.getHistoryTransactionv2(uid, Page(1, 1, "SRT-HIGHER"));
            Assert.Equal(new[] { done, failed }, Json(paged.Data).Select(t => (string)t["TransactionID"]));
            // Paging reads Limit, Page and TotalPage in that order. The reply is expected to
            // report 10, 1 and 1 even though the request asked for limit 1.
            Assert.Equal(new[] { 10, 1, 1 }, Paging(JToken.Parse(paged.Pagination)));
            // A null sort is accepted. The paged active list still holds only the processed row.
            Assert.Equal(new[] { active }, Json(v1.getActiveTransactionv2(uid, Page(1, 10, null)).Data).Select(t => (string)t["TransactionID"]));
        }

        // T2 (v3: encrypted page request, encrypted list and pagination)
        [Fact]
        public void ListsActiveAndFinishedTransactionsV3()
        {
            // Here "created" counts as active and "rejected" as finished, which mirrors the v1
            // test above with different states.
            string uid = Buyer(0);
            string active = Row(uid, "Paket Data", 15000, "created", DateTime.Now.AddHours(-3));
            string done = Row(uid, "Pulsa", 26500, "completed", DateTime.Now.AddHours(-2));
            string rejected = Row(uid, "Pulsa", 6500, "rejected", DateTime.Now.AddHours(-1));

            // v3 takes the user and the paging inside a single request passed through Enc, not as
            // separate arguments.
            var act = v3.getActiveTransaction(Enc(new { UserID = uid, Pagination = new { Page = 1, Limit = 10 } }));
            var rows = Plain(act.Data);
            Assert.Equal(new[] { active }, rows.Select(t => (string)t["TransactionID"]));
            Assert.Equal("Paket Data", (string)rows[0]["Product"]);
            // SRT-OLDEST puts done (-2h) before rejected (-1h), the reverse of the default
            // newest-first order.
            var history = v3.getHistoryTransaction(Enc(new { UserID = uid, Sort = "SRT-OLDEST", Pagination = new { Page = 1, Limit = 5 } }));
            Assert.Equal(new[] { done, rejected }, Plain(history.Data).Select(t => (string)t["TransactionID"]));
            // v3's pagination is itself a value read with Plain, unlike v1's, which is parsed as a
            // plain JSON string.
            Assert.Equal(new[] { 10, 1, 1 }, Paging(Plain(history.Pagination)));
        }

        // T2 (v3): a top-up is listed with its payment instructions, and a top-up request that failed
        // after its transaction was written (by virtual account, and the buyer has none) stops no list
        [Fact]
        public void ListsATopupWithItsPaymentInstructionsV3()
        {
            // Both top-ups send a correct password in Hash. They differ only in payment type and
            // method.
            string uid = Buyer(0);
            var bank = v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 200000, PaymentTypeID = "PTY-BANK", PaymentMethodID = "PME-BCA-TRANSFER", RemittanceID = "REM-ID-ID", Hash = Hash(Password) }));
            var va = v3.createTransactionTopup(Enc(new { UserID = uid, Amount = 100000, PaymentTypeID = "PTY-VA", PaymentMethodID = "PME-BNI-VA", RemittanceID = "REM-ID-ID", Hash = Hash(Password) }));
            // The virtual-account top-up fails because this buyer has no virtual account. Its
            // transaction row has already been written at that point.
            Assert.Equal(new[] { "success", "error" }, new[] { bank.Status, va.Status });

            var act = v3.getActiveTransaction(Enc(new { UserID = uid, Pagination = new { Page = 1, Limit = 10 } }));
            Assert.Equal("success", act.Status);
            // Single fails the test if the bank top-up is missing from the list, or is listed
            // twice.
            var topup = Plain(act.Data).Single(t => (string)t["TransactionID"] == (string)Plain(bank.Data)["TransactionID"]);
            // The header IDs are sorted before comparing, so the order in which the instructions
            // are returned does not matter.
            Assert.Equal(new[] { 901L, 902L }, JToken.Parse((string)topup["TransactionDetail"])["PaymentMethod"]["HowToPay"].Select(h => (long)h["HeaderID"]).OrderBy(h => h));
        }

        // T2: a page after the last one is an empty success, an unknown user a failure
        [Fact]
        public void PagingPastTheEndGivesAnEmptyPage()
        {
            // A zero balance is enough, because the rows below are written directly.
            string uid = Buyer(0);
            // Writes three completed rows at -1h, -2h and -3h. They fit on one page of 10.
            for (int i = 0; i < 3; i++) Row(uid, "Pulsa", 11500, "completed", DateTime.Now.AddHours(-i - 1));

            // Page 2 lies past the single page of three rows, yet the status is still success.
            var plain = v1.getHistoryTransactionv2(uid, Page(2, 10, null));
            Assert.Equal("success", plain.Status);
            Assert.Empty(Json(plain.Data));
            // The reply echoes the requested page (2) and still reports one total page.
            Assert.Equal(new[] { 10, 2, 1 }, Paging(JToken.Parse(plain.Pagination)));
            // In v3 even page 4 comes back empty, with the page number echoed.
            var enc = v3.getHistoryTransaction(Enc(new { UserID = uid, Pagination = new { Page = 4, Limit = 10 } }));
            Assert.Empty(Plain(enc.Data));
            Assert.Equal(new[] { 10, 4, 1 }, Paging(Plain(enc.Pagination)));
            // This user has no active rows at all, and that case is a failure rather than an empty
            // success.
            var none = v1.getActiveTransactionv2(uid, Page(1, 10, null));
            Assert.Equal(new[] { "failed", "No active transaction available." }, new[] { none.Status, none.Message });
        }

        // T3 + T9
        [Fact]
        public void BuysPulsaV1()
        {
            // 100000 covers the 11500 price of TSEL10 checked by Paid below.
            string uid = Buyer(100000);
            var op = v1.createTransactionPulsa(new tblT_Transaction_Pulsa { UserID = uid, Phone = Phone('1'), Code = "TSEL10" });
            Assert.Equal(new[] { "success", "Success pulsa transaction." }, new[] { op.Status, op.Message });
            var view = Json(op.Data);
            Assert.Equal(new[] { "Telkomsel", "TSEL10" }, new[] { (string)view["Operator"], (string)view["Code"] });
            // Worked example: a balance of 100000 minus 11500 leaves 88500. Paid also expects a
            // history row of type Pulsa going from 100000 to 88500.
            Paid(uid, (string)view["TransactionID"], 100000, 11500, "success");

            // The v1 detail is looked up by PulsaID alone. The v3 variant further down also needs
            // the owning UserID.
            var detail = Json(v1.getTransactionPulsaDetail((string)view["PulsaID"]).Data);
            Assert.Equal("success", (string)detail["Status"]);
            // The payment model stored for the purchase keeps the provider's transaction id, which
            // is asserted to begin with KD.
            Assert.StartsWith("KD", (string)detail["PaymentModel"]["transaction_id"]);
            Assert.Equal(9000, (int)detail["StatusReceiptModel"]["transaction_status_code"]);
        }

        // T3: v2 adds the password from Hash, the burst check and the geolocation row
        [Fact]
        public void BuysPulsaV2()
        {
            // 50000 minus the 26500 price of TSEL25 leaves 23500.
            string uid = Buyer(50000);
            // The v2 request goes through Enc, and Hash supplies both the password and the
            // geolocation checked by Located.
            var op = v2.createTransactionPulsa(Enc(new { UserID = uid, Phone = Phone('2'), Code = "TSEL25", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            string tid = (string)Json(op.Data)["TransactionID"];
            Paid(uid, tid, 50000, 26500, "success");
            // Located expects the longitude, latitude and IP address that Hash sent. Altitude is
            // not checked.
            Located(tid);
        }

        // T3 + T9 (v3: encrypted reply, monthly limit)
        [Fact]
        public void BuysPulsaV3()
        {
            // The same product and price as in v1 (11500), but the request and the reply pass
            // through Enc and Plain.
            string uid = Buyer(100000);
            var op = v3.createTransactionPulsa(Enc(new { UserID = uid, Phone = Phone('3'), Code = "TSEL10", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            var view = Plain(op.Data);
            Paid(uid, (string)view["TransactionID"], 100000, 11500, "success");
            Located((string)view["TransactionID"]);

            // The owner's request returns the receipt, and its phone number must equal the one the
            // purchase view reports.
            var detail = Plain(v3.getTransactionPulsaDetail(Enc(new { ID = (string)view["PulsaID"], UserID = uid })).Data);
            Assert.Equal((string)view["Phone"], (string)detail["StatusReceiptModel"]["phone_number"]);
            // The same ID asked for by Stranger gets the same answer as a missing detail, not the
            // receipt.
            NotShown(v3.getTransactionPulsaDetail(Enc(new { ID = (string)view["PulsaID"], UserID = Stranger })));
        }

        // T3 (v3): a code that is not sold is an error that gives the fault's message, not the stack trace
        [Fact]
        public void AnUnknownPulsaCodeIsAnErrorV3()
        {
            // The phone and password are valid. Only the code TSEL-NONE is not in the imported
            // catalogue.
            string uid = Buyer(100000);
            var op = v3.createTransactionPulsa(Enc(new { UserID = uid, Phone = Phone('3'), Code = "TSEL-NONE", Hash = Hash(Password) }));
            Assert.Equal("error", op.Status);
            // Only the start of the message is compared, which is the standard .NET null-reference
            // exception text.
            Assert.StartsWith("Object reference not set to an instance of an object", op.Message);
            // The balance is unchanged, so nothing was debited before the failure.
            Assert.Equal(100000, Balance(uid));
        }

        // T4 + T9
        [Fact]
        public void BuysADataPackageV1()
        {
            // 40000 minus the 15000 price of TSELD1 leaves 25000.
            string uid = Buyer(40000);
            var op = v1.createTransactionPaketData(new tblT_Transaction_PaketData { UserID = uid, Phone = Phone('1'), Code = "TSELD1" });
            Assert.Equal("success", op.Status);
            var view = Json(op.Data);
            Paid(uid, (string)view["TransactionID"], 40000, 15000, "success");
            // The v1 receipt keeps the product code that was bought.
            Assert.Equal("TSELD1", (string)Json(v1.getTransactionPaketDataDetail((string)view["PaketDataID"]).Data)["StatusReceiptModel"]["product_code"]);
        }

        // T4
        [Fact]
        public void BuysADataPackageV2()
        {
            // The same product and price as in v1, sent through the encrypted v2 request.
            string uid = Buyer(40000);
            var op = v2.createTransactionPaketData(Enc(new { UserID = uid, Phone = Phone('2'), Code = "TSELD1", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            string tid = (string)Json(op.Data)["TransactionID"];
            Paid(uid, tid, 40000, 15000, "success");
            Located(tid);
        }

        // T4 + T9 (the PIN variant checks the password from Hash like the plain one)
        [Fact]
        public void BuysADataPackageV3()
        {
            // Uses the PIN variant of the v3 operation. A correct Hash is still required.
            string uid = Buyer(40000);
            // The PIN operation is called with the same fields as the plain one.
            var op = v3.createTransactionPaketDataPIN(Enc(new { UserID = uid, Phone = Phone('3'), Code = "TSELD1", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            var view = Plain(op.Data);
            Paid(uid, (string)view["TransactionID"], 40000, 15000, "success");
            var detail = Plain(v3.getTransactionPaketDataDetail(Enc(new { ID = (string)view["PaketDataID"], UserID = uid })).Data);
            Assert.Equal("success", (string)detail["Status"]);
            // As with pulsa, a stranger asking for the data-package detail gets the failed answer.
            NotShown(v3.getTransactionPaketDataDetail(Enc(new { ID = (string)view["PaketDataID"], UserID = Stranger })));
        }

        // T5 + T9: the receipt keeps the voucher code (redeem data)
        [Fact]
        public void BuysAVoucherV1()
        {
            // The voucher price is not fixed in the test. It is read from the voucher table by
            // ProductPrice.
            string uid = Buyer(30000);
            var op = v1.createTransactionVoucher(new tblT_Transaction_Voucher { UserID = uid, Phone = Phone('1'), Code = "GPLAY20" });
            Assert.Equal(new[] { "success", "Success voucher transaction." }, new[] { op.Status, op.Message });
            var view = Json(op.Data);
            // ProductPrice adds the voucher's price and its admin fee, and that sum is the
            // expected debit.
            Paid(uid, (string)view["TransactionID"], 30000, ProductPrice("GPLAY20"), "success");
            var detail = Json(v1.getTransactionVoucherDetail((string)view["VoucherID"]).Data);
            // The redeem data in the receipt carries a code asserted to begin with SN.
            Assert.StartsWith("SN", (string)detail["StatusReceiptModel"]["redeem_data"]["code"]);
        }

        // T5
        [Fact]
        public void BuysAVoucherV2()
        {
            // 60000 must cover GPLAY50's price plus fee from the voucher table.
            string uid = Buyer(60000);
            var op = v2.createTransactionVoucher(Enc(new { UserID = uid, Phone = Phone('2'), Code = "GPLAY50", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            string tid = (string)Json(op.Data)["TransactionID"];
            Paid(uid, tid, 60000, ProductPrice("GPLAY50"), "success");
            Located(tid);
        }

        // T5 + T9
        [Fact]
        public void BuysAVoucherV3()
        {
            string uid = Buyer(60000);
            // The PIN voucher operation with STEAM45. The detail below checks the redeem
            // instruction text.
            var op = v3.createTransactionVoucherPIN(Enc(new { UserID = uid, Phone = Phone('3'), Code = "STEAM45", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            var view = Plain(op.Data);
            Paid(uid, (string)view["TransactionID"], 60000, ProductPrice("STEAM45"), "success");
            var detail = Plain(v3.getTransactionVoucherDetail(Enc(new { ID = (string)view["VoucherID"], UserID = uid })).Data);
            Assert.Contains("Steam", (string)detail["StatusReceiptModel"]["redeem_data"]["redeem_instruction"]);
            NotShown(v3.getTransactionVoucherDetail(Enc(new { ID = (string)view["VoucherID"], UserID = Stranger })));
        }

        // T6 + T9: the debit is the inquiry's total plus admin fee, the receipt the BPJS one
        [Fact]
        public void PaysABpjsBillV1()
        {
            string uid = Buyer(300000);
            // The inquiry is made before paying, so its amounts are the ones the purchase pays.
            var due = Due("8888800000000004", "BPJSKS");
            var op = v1.createTransactionBPJS(new tblT_Transaction_BPJS { UserID = uid, CustomerID = "8888800000000004", Code = "BPJSKS" });
            Assert.Equal("success", op.Status);
            var view = Json(op.Data);
            // The expected debit is the inquiry's total_price plus its admin_fee. For example, a
            // total of 150000 with a fee of 2500 would leave 147500.
            Paid(uid, (string)view["TransactionID"], 300000, due.total_price + due.admin_fee, "success");
            var detail = Json(v1.getTransactionBPJSDetail((string)view["BPJSID"]).Data);
            Assert.Equal("8888800000000004", (string)detail["StatusReceiptModel"]["receipt_key_format"]["va_number"]);
        }

        // T6
        [Fact]
        public void PaysABpjsBillV2()
        {
            string uid = Buyer(400000);
            // A different customer from the v1 test, so each test pays a bill of its own.
            var due = Due("8888800000000005", "BPJSKS");
            var op = v2.createTransactionBPJS(Enc(new { UserID = uid, CustomerID = "8888800000000005", Code = "BPJSKS", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            string tid = (string)Json(op.Data)["TransactionID"];
            Paid(uid, tid, 400000, due.total_price + due.admin_fee, "success");
            Located(tid);
        }

        // T6 + T9
        [Fact]
        public void PaysABpjsBillV3()
        {
            // 200000 must cover the bill total plus fee for this third customer.
            string uid = Buyer(200000);
            var due = Due("8888800000000006", "BPJSKS");
            var op = v3.createTransactionBPJS(Enc(new { UserID = uid, CustomerID = "8888800000000006", Code = "BPJSKS", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            var view = Plain(op.Data);
            Paid(uid, (string)view["TransactionID"], 200000, due.total_price + due.admin_fee, "success");
            var detail = Plain(v3.getTransactionBPJSDetail(Enc(new { ID = (string)view["BPJSID"], UserID = uid })).Data);
            // Only the presence of a bill period in the receipt is checked.
            Assert.NotNull((string)detail["StatusReceiptModel"]["receipt_key_format"]["bill_period"]);
            NotShown(v3.getTransactionBPJSDetail(Enc(new { ID = (string)view["BPJSID"], UserID = Stranger })));
        }

        // T7 + T9: a prepaid token at the product's price
        [Fact]
        public void BuysAnElectricityTokenV1()
        {
            // Prepaid needs no inquiry. The debit is PLN20's catalogue price, 22500.
            string uid = Buyer(100000);
            var op = v1.createTransactionElectricity(new tblT_Transaction_Electricity { UserID = uid, TypeID = "ELT-PREPAID", CustomerID = "141000000005", Code = "PLN20" });
            Assert.Equal("success", op.Status);
            var row = Json(op.Data);
            // 100000 minus 22500 leaves 77500.
            Paid(uid, (string)row["TransactionID"], 100000, 22500, "success");
            var detail = Json(v1.getTransactionElectricityDetail((string)row["ElectricityID"]).Data);
            // A prepaid receipt is read from StatusPrepaidModel rather than StatusReceiptModel,
            // and it must hold a token.
            Assert.NotNull((string)detail["StatusPrepaidModel"]["receipt_key_format"]["electricity_token"]);
        }

        // T7: postpaid debits the inquiry's total plus admin fee; the app sends no Total
        [Fact]
        public void PaysAnElectricityBillV1()
        {
            // The request sends no Total. The server prices the bill itself from the inquiry.
            string uid = Buyer(300000);
            var due = Due("531000000010", "PLNPOSTPAID");
            var op = v1.createTransactionElectricity(new tblT_Transaction_Electricity { UserID = uid, TypeID = "ELT-POSTPAID", CustomerID = "531000000010", Code = "PLNPOSTPAID" });
            Assert.Equal("success", op.Status);
            // Worked as before: 300000 minus (total_price + admin_fee) from Due.
            Paid(uid, (string)Json(op.Data)["TransactionID"], 300000, due.total_price + due.admin_fee, "success");
        }

        // T7: the v1 PLN operations (prepaid debits the product's price plus fee, postpaid the
        // inquiry's partner price plus fee, its recorded total); they write no history row
        [Fact]
        public void PaysPlnPrepaidAndPostpaidV1()
        {
            // Both PLN payments below come out of this single 500000 balance, in sequence.
            string uid = Buyer(500000);
            var pre = v1.createTransactionPLNPrepaid(new tblT_Transaction_PLN_Prepaid { UserID = uid, CustomerID = "141000000006", PLNCode = "PLN50" });
            Assert.Equal(new[] { "success", "Success pay your PLN prepaid transaction." }, new[] { pre.Status, pre.Message });
            // The prepaid PLN50 payment took 52500 (500000 minus 447500), which is the product's
            // price plus fee.
            Assert.Equal(447500, Balance(uid));

            var due = Due("531000000005", "PLNPOSTPAID");
            var post = v1.createTransactionPLNPostpaid(new tblT_Transaction_PLN_Postpaid { UserID = uid, CustomerID = "531000000005" });
            Assert.Equal("success", post.Status);
            var row = Json(post.Data);
            // Both values are cast to double because the assertion compares boxed objects, and an
            // int would not equal the stored double.
            Assert.Equal(new object[] { "531000000005", (double)(due.partner_price + due.admin_fee) }, new object[] { (string)row["CustomerID"], (double)row["Total"] });
            // The postpaid debit here is partner_price plus admin_fee, not total_price as in
            // createTransactionElectricity.
            Assert.Equal(447500 - due.partner_price - due.admin_fee, Balance(uid));
            Assert.StartsWith("KD", (string)JToken.Parse((string)row["PaymentPayload"])["transaction_id"]);
            using (var db = Db())
            {
                string tid = (string)row["TransactionID"];
                var tra = db.vw_Transaction.Single(t => t.TransactionID == tid);
                // The saved transaction splits Amount (partner price) and AdminFee, and its Total
                // is their sum. The casts keep every compared value a double.
                Assert.Equal(new object[] { "PLN Postpaid", (double)due.partner_price, (double)due.admin_fee, (double)(due.partner_price + due.admin_fee), "BALANCE" },
                    new object[] { tra.Product, tra.Amount, tra.AdminFee, tra.Total, tra.PaymentMethodName });
            }
        }

        // T7: v2 postpaid debits the inquiry's total plus admin fee, whatever Total the app sends
        [Fact]
        public void PaysAnElectricityBillV2()
        {
            // 400000 must cover the total plus fee of the bill for 531000000006.
            string uid = Buyer(400000);
            var due = Due("531000000006", "PLNPOSTPAID");
            // The app sends AdminFee and a Total without the fee. The debit still comes from the
            // inquiry, as total plus fee.
            var op = v2.createTransactionElectricity(Enc(new { UserID = uid, TypeID = "ELT-POSTPAID", CustomerID = "531000000006", Code = "PLNPOSTPAID", AdminFee = due.admin_fee, Total = due.total_price, Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            string tid = (string)Json(op.Data)["TransactionID"];
            Paid(uid, tid, 400000, due.total_price + due.admin_fee, "success");
            Located(tid);
        }

        // T7 + T9: prepaid in v3, and postpaid priced from the inquiry in both operations
        [Fact]
        public void PaysForElectricityV3()
        {
            // 600000 funds the prepaid token and both postpaid bills in this test.
            string uid = Buyer(600000);
            var token = v3.createTransactionElectricity(Enc(new { UserID = uid, TypeID = "ELT-PREPAID", CustomerID = "141000000010", Code = "PLN100", Hash = Hash(Password) }));
            Assert.Equal("success", token.Status);
            var row = Plain(token.Data);
            // 600000 minus PLN100's 102500 leaves 497500, which the next payment starts from.
            Paid(uid, (string)row["TransactionID"], 600000, 102500, "success");
            var detail = Plain(v3.getTransactionElectricityDetail(Enc(new { ID = (string)row["ElectricityID"], UserID = uid })).Data);
            Assert.Equal("PLN100", (string)detail["StatusPrepaidModel"]["product_code"]);
            NotShown(v3.getTransactionElectricityDetail(Enc(new { ID = (string)row["ElectricityID"], UserID = Stranger })));

            // postpaid, PIN and plain: fee and total from the inquiry, whatever the app sends
            var due = Due("531000000008", "PLNPOSTPAID");
            // AdminFee and Total are set to 1 to show the server ignores what the app sends.
            var bill = v3.createTransactionElectricityPIN(Enc(new { UserID = uid, TypeID = "ELT-POSTPAID", CustomerID = "531000000008", Code = "PLNPOSTPAID", AdminFee = 1, Total = 1, Hash = Hash(Password) }));
            Assert.Equal("success", bill.Status);
            string pinTid = (string)Plain(bill.Data)["TransactionID"];
            // The balance before this bill is the 497500 left by the token.
            Paid(uid, pinTid, 497500, due.total_price + due.admin_fee, "success");
            var due2 = Due("531000000012", "PLNPOSTPAID");
            var plain = v3.createTransactionElectricity(Enc(new { UserID = uid, TypeID = "ELT-POSTPAID", CustomerID = "531000000012", Code = "PLNPOSTPAID", AdminFee = 1, Total = 1, Hash = Hash(Password) }));
            Assert.Equal("success", plain.Status);
            string plainTid = (string)Plain(plain.Data)["TransactionID"];
            // Chained balances: the second bill starts from 497500 minus the first bill's total
            // and fee.
            Paid(uid, plainTid, 497500 - due.total_price - due.admin_fee, due2.total_price + due2.admin_fee, "success");
            // Each transaction's stored AdminFee must be the inquiry's fee, not the 1 sent.
            // Nullable doubles are compared as the column returns them.
            using (var db = Db())
                Assert.Equal(new double?[] { due.admin_fee, due2.admin_fee }, new[] { pinTid, plainTid }.Select(t => db.tblT_Transaction.Single(x => x.TransactionID == t).AdminFee));
        }

        // T8 + T9: the receipt is the PDAM one, with the bills paid
        [Fact]
        public void PaysAWaterBillV1()
        {
            string uid = Buyer(200000);
            // The water bill's amount is read by inquiry first, just as for the other bills.
            var due = Due("3001000005", "PDAMBDG");
            var op = v1.createTransactionWater(new tblT_Transaction_Water { UserID = uid, CustomerID = "3001000005", Code = "PDAMBDG" });
            Assert.Equal("success", op.Status);
            var view = Json(op.Data);
            Paid(uid, (string)view["TransactionID"], 200000, due.total_price + due.admin_fee, "success");
            var detail = Json(v1.getTransactionWaterDetail((string)view["WaterID"]).Data);
            // Exactly one bill appears in the receipt's bills list.
            Assert.Single(detail["StatusReceiptModel"]["receipt_key_format"]["bills"]);
        }

        // T8
        [Fact]
        public void PaysAWaterBillV2()
        {
            string uid = Buyer(200000);
            var due = Due("3001000006", "PDAMBDG");
            // A distinct customer number, so the v2 test pays its own bill.
            var op = v2.createTransactionWater(Enc(new { UserID = uid, CustomerID = "3001000006", Code = "PDAMBDG", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            string tid = (string)Json(op.Data)["TransactionID"];
            Paid(uid, tid, 200000, due.total_price + due.admin_fee, "success");
            Located(tid);
        }

        // T8 + T9: the plain operation and the PIN variant (which checks no password)
        [Fact]
        public void PaysWaterBillsV3()
        {
            // 300000 covers both water bills paid in this test.
            string uid = Buyer(300000);
            var due = Due("3001000008", "PDAMBDG");
            var op = v3.createTransactionWater(Enc(new { UserID = uid, CustomerID = "3001000008", Code = "PDAMBDG", Hash = Hash(Password) }));
            Assert.Equal("success", op.Status);
            var view = Plain(op.Data);
            // The balance after the first bill is computed before the second purchase, so that it
            // can serve as the second one's starting balance.
            double after = 300000 - due.total_price - due.admin_fee;
            Paid(uid, (string)view["TransactionID"], 300000, due.total_price + due.admin_fee, "success");
            var detail = Plain(v3.getTransactionWaterDetail(Enc(new { ID = (string)view["WaterID"], UserID = uid })).Data);
            Assert.Equal("3001000008", (string)detail["StatusReceiptModel"]["customer_id"]);
            NotShown(v3.getTransactionWaterDetail(Enc(new { ID = (string)view["WaterID"], UserID = Stranger })));

            var dueSby = Due("2001000001", "PDAMSBY");
            // The PIN variant is given the same Hash as the plain call.
            var pin = v3.createTransactionWaterPIN(Enc(new { UserID = uid, CustomerID = "2001000001", Code = "PDAMSBY", Hash = Hash(Password) }));
            Assert.Equal("success", pin.Status);
            // Starts from the balance left by the first bill, and expects that minus the second
            // bill's total and fee.
            Paid(uid, (string)Plain(pin.Data)["TransactionID"], after, dueSby.total_price + dueSby.admin_fee, "success");
        }

        // Not enough balance: refused before anything is written, in v1 and v3
        [Fact]
        public void APurchaseOverTheBalanceIsRefusedAndWritesNothing()
        {
            // 5000 is below both TSEL10's 11500 and PLN20's 22500.
            string uid = Buyer(5000);
            var plain = v1.createTransactionPulsa(new tblT_Transaction_Pulsa { UserID = uid, Phone = Phone('1'), Code = "TSEL10" });
            // A different prepaid customer from the earlier token tests, refused for the same
            // shortfall.
            var enc = v3.createTransactionElectricity(Enc(new { UserID = uid, TypeID = "ELT-PREPAID", CustomerID = "141000000008", Code = "PLN20", Hash = Hash(Password) }));
            // Both versions give the same status and message, and null data.
            foreach (var op in new[] { plain, enc })
                Assert.Equal(new object[] { "failed", "Your amount is not enough to pay", null }, new[] { op.Status, op.Message, op.Data });
            // The balance is untouched and no transaction row exists, so the balance check comes
            // before any write.
            Assert.Equal(5000, Balance(uid));
            using (var db = Db()) Assert.False(db.tblT_Transaction.Any(t => t.UserID == uid));
        }

        // The password inside Hash (v2, v3): a wrong one is refused before any debit
        [Fact]
        public void AWrongPasswordInHashIsRefused()
        {
            string uid = Buyer(100000);
            // The password inside Hash is wrong, while everything else in the request is valid.
            var plain = v2.createTransactionPulsa(Enc(new { UserID = uid, Phone = Phone('2'), Code = "TSEL10", Hash = Hash("wrong-" + Password) }));
            // An empty password is refused the same way, and the bill is never reached.
            var enc = v3.createTransactionBPJSPIN(Enc(new { UserID = uid, CustomerID = "8888800000000010", Code = "BPJSKS", Hash = Hash("") }));
            foreach (var op in new[] { plain, enc })
                Assert.Equal(new[] { "failed", "Password yang Anda masukkan Salah" }, new[] { op.Status, op.Message });
            // No debit and no transaction row, so the password is checked before anything is
            // written.
            Assert.Equal(100000, Balance(uid));
            using (var db = Db()) Assert.False(db.tblT_Transaction.Any(t => t.UserID == uid));
        }

        // A failure answers the exception's message, not its stack trace
        [Fact]
        public void AnUnknownProductAnswersAnErrorWithoutTheStackTrace()
        {
            string uid = Buyer(100000);
            // Same kind of failure as AnUnknownPulsaCodeIsAnErrorV3, through the PIN operation.
            var op = v3.createTransactionPulsaPIN(Enc(new { UserID = uid, Phone = Phone('3'), Code = "NO-SUCH-CODE", Hash = Hash(Password) }));
            Assert.Equal("error", op.Status);
            Assert.StartsWith("Object reference not set to an instance of an object", op.Message);
            // Stack-trace frames contain " at ", so its absence shows that only the message is
            // returned.
            Assert.DoesNotContain(" at ", op.Message);
            Assert.Equal(100000, Balance(uid));
        }

        // Monthly limit: v1 counts a non-KYC user's completed purchases, v3 sums this month's
        // completed totals against the tier's IDR cap (Normal without KYC, Premium with)
        [Fact]
        public void TheTransactionLimitStopsPurchases()
        {
            // Without KYC this user falls under the Normal tier.
            string normal = Buyer(100000);
            // These rows are dated 40 to 44 days back. Since a month spans at most 31 days, they
            // lie before the current month, yet they still make up v1's count of 5.
            for (int i = 0; i < 5; i++) Row(normal, "Pulsa", 1000, "completed", DateTime.Now.AddDays(-40 - i));
            var plain = v1.createTransactionPulsa(new tblT_Transaction_Pulsa { UserID = normal, Phone = Phone('1'), Code = "TSEL10" });
            Assert.Equal("failed", plain.Status);
            Assert.StartsWith("Anda hanya diperbolehkan melakukan 5 transaksi.", plain.Message);

            // The caps are read from the limit table instead of being written into the test.
            double normalCap = Cap("Normal"), premiumCap = Cap("Premium");
            // One completed row worth exactly the Normal cap, five minutes ago, puts this month's
            // sum at the cap.
            Row(normal, "Pulsa", normalCap, "completed", DateTime.Now.AddMinutes(-5));
            string premium = Buyer(100000, true);
            // The Premium user starts one unit under the cap, so one more purchase is still
            // allowed.
            Row(premium, "Pulsa", premiumCap - 1, "completed", DateTime.Now.AddMinutes(-5));
            // TSEL5 costs 6500, per the balance check at the end.
            var underCap = v3.createTransactionPulsa(Enc(new { UserID = premium, Phone = Phone('3'), Code = "TSEL5", Hash = Hash(Password) }));
            Assert.Equal("success", underCap.Status);
            using (var db = Db())
            {
                // the purchase completes (as the sweep would), which takes the month over the cap
                string tid = (string)Plain(underCap.Data)["TransactionID"];
                // Marking the purchase completed brings the month's sum to the cap minus 1 plus
                // 6500, which is over the cap.
                db.tblT_Transaction.Single(t => t.TransactionID == tid).Status = "completed";
                db.SaveChanges();
            }

            // Both users are now refused in v3. The two messages differ by tier, as asserted
            // below.
            var overNormal = v3.createTransactionPulsa(Enc(new { UserID = normal, Phone = Phone('3'), Code = "TSEL10", Hash = Hash(Password) }));
            var overPremium = v3.createTransactionPulsa(Enc(new { UserID = premium, Phone = Phone('3'), Code = "TSEL10", Hash = Hash(Password) }));
            Assert.Equal(new[] { "failed", "failed" }, new[] { overNormal.Status, overPremium.Status });
            Assert.StartsWith("Anda hanya diperbolehkan melakukan 5 transaksi atau tidak lebih dari IDR ", overNormal.Message);
            Assert.StartsWith("Anda sudah melebihi limit transaksi IDR ", overPremium.Message);
            // Normal was refused every time and keeps 100000. Premium paid only the 6500, leaving
            // 93500.
            Assert.Equal(new[] { 100000.0, 100000.0 - 6500 }, new[] { Balance(normal), Balance(premium) });
        }

        // A payment the provider refuses: the debit is refunded, both history rows are written
        [Fact]
        public void APurchaseTheProviderRefusesIsRefunded()
        {
            // 100000 is enough for the 11500 debit that is later refunded.
            string uid = Buyer(100000);
            // Kudo refuses a Telkomsel product for an XL number
            var pulsa = v1.createTransactionPulsa(new tblT_Transaction_Pulsa { UserID = uid, Phone = "0817" + Phone('1').Substring(4), Code = "TSEL10" });
            // The answer still carries the transaction, because the refusal comes after it was
            // written.
            Assert.Equal(new[] { "failed", "Phone number does not match the operator" }, new[] { pulsa.Status, pulsa.Message });
            // The refused transaction's ID comes from the answer's data.
            string tid = (string)Json(pulsa.Data)["TransactionID"];
            Assert.Equal(100000, Balance(uid));
            using (var db = Db())
            {
                var tra = db.tblT_Transaction.Single(t => t.TransactionID == tid);
                Assert.Equal(new object[] { "failed", "Phone number does not match the operator" }, new object[] { tra.Status, tra.StatusMessage });
                var rows = db.tblH_User_Balance.Where(h => h.TransactionID == tid).ToList();
                // The Pulsa history row records the debit: 100000 becomes 88500, a difference of
                // 11500.
                Assert.Equal(new object[] { 100000.0, 88500.0 }, new object[] { rows.Single(h => h.Type == "Pulsa").BalancePrevious, rows.Single(h => h.Type == "Pulsa").Balance });
                // The Refund row undoes it, taking 88500 back to 100000.
                Assert.Equal(new object[] { 88500.0, 100000.0 }, new object[] { rows.Single(h => h.Type == "Refund").BalancePrevious, rows.Single(h => h.Type == "Refund").Balance });
            }

            // a voucher without a phone number: the refund is the product's price, as debited
            var voucher = v3.createTransactionVoucher(Enc(new { UserID = uid, Code = "GPLAY20", Hash = Hash(Password) }));
            // The v3 voucher request has no Phone. It fails with the provider's message after the
            // debit.
            Assert.Equal(new[] { "failed", "Invalid request" }, new[] { voucher.Status, voucher.Message });
            // The answer's data holds the transaction with status failed.
            Assert.Equal("failed", (string)Plain(voucher.Data)["Status"]);
            Assert.Equal(100000, Balance(uid));
        }

        // A PLN payment the biller refuses at once (v1 PLN operations): the debit is refunded and
        // the transaction fails with the biller's message
        [Fact]
        public void APlnPaymentTheBillerRefusesIsRefundedV1()
        {
            // Both customer numbers are ones the biller refuses.
            string uid = Buyer(300000);
            var post = v1.createTransactionPLNPostpaid(new tblT_Transaction_PLN_Postpaid { UserID = uid, CustomerID = "531000000011" });
            var pre = v1.createTransactionPLNPrepaid(new tblT_Transaction_PLN_Prepaid { UserID = uid, CustomerID = "141000000011", PLNCode = "PLN20" });
            foreach (var op in new[] { post, pre })
            {
                // Both operations answer with the biller's message.
                Assert.Equal(new[] { "failed", "Payment refused by the biller" }, new[] { op.Status, op.Message });
                // A transaction ID is returned even though the payment failed, so the row can be
                // checked.
                string tid = (string)Json(op.Data)["TransactionID"];
                using (var db = Db())
                {
                    var tra = db.tblT_Transaction.Single(t => t.TransactionID == tid);
                    Assert.Equal(new[] { "failed", "Payment refused by the biller" }, new[] { tra.Status, tra.StatusMessage });
                }
            }
            // Both debits were refunded, leaving the full 300000.
            Assert.Equal(300000, Balance(uid));
        }

        // An unknown product code (v1, v2): an error answer, nothing debited or written
        [Fact]
        public void AnUnknownProductCodeIsAnError()
        {
            // The codes ending in 0 are not in the catalogue for any of the three product kinds.
            string uid = Buyer(100000);
            var ops = new[]
            {
                v1.createTransactionPulsa(new tblT_Transaction_Pulsa { UserID = uid, Phone = Phone('1'), Code = "TSEL0" }),
                v1.createTransactionPaketData(new tblT_Transaction_PaketData { UserID = uid, Phone = Phone('1'), Code = "TSELD0" }),
                v1.createTransactionVoucher(new tblT_Transaction_Voucher { UserID = uid, Phone = Phone('1'), Code = "GPLAY0" }),
                v2.createTransactionPulsa(Enc(new { UserID = uid, Phone = Phone('2'), Code = "TSEL0", Hash = Hash(Password) })),
                v2.createTransactionPaketData(Enc(new { UserID = uid, Phone = Phone('2'), Code = "TSELD0", Hash = Hash(Password) })),
                v2.createTransactionVoucher(Enc(new { UserID = uid, Phone = Phone('2'), Code = "GPLAY0", Hash = Hash(Password) })),
            };
            // Each answer is an error with some message and null data. The message text is not
            // checked.
            foreach (var op in ops)
                Assert.Equal(new object[] { "error", true, null }, new object[] { op.Status, !string.IsNullOrEmpty(op.Message), op.Data });
            Assert.Equal(100000, Balance(uid));
            // No debit and no transaction row for any of the six attempts.
            using (var db = Db()) Assert.False(db.tblT_Transaction.Any(t => t.UserID == uid));
        }

        // Burst check (v2, v3): more than 2 transactions in 2 minutes hold the user's open ones,
        // ban the user, replace the password, write a fraud row and mail the user
        [Fact]
        public void ABurstOfPurchasesBansTheUser()
        {
            // One second of slack before the first write, used to pick out only the mail sent
            // during this test.
            DateTime start = DateTime.Now.AddSeconds(-1);
            string uid = Buyer(100000);
            // Three rows within the last 30 seconds put this user over the burst check before the
            // purchase.
            Row(uid, "Pulsa", 11500, "success", DateTime.Now.AddSeconds(-30));
            Row(uid, "Pulsa", 11500, "success", DateTime.Now.AddSeconds(-20));
            // An open top-up that the ban is expected to put on hold.
            string open = Row(uid, "Topup", 50000, "created", DateTime.Now.AddSeconds(-10));
            var op = v3.createTransactionPulsa(Enc(new { UserID = uid, Phone = Phone('3'), Code = "TSEL10", Hash = Hash(Password) }));
            // A refused burst answers with the admin message and no data.
            Assert.Equal(new object[] { "failed", "Silahkan menghubungi Admin", null }, new[] { op.Status, op.Message, op.Data });

            string uid2 = Buyer(100000);
            // The second user reaches the same count with three processed data-package rows,
            // through v2.
            for (int i = 1; i <= 3; i++) Row(uid2, "Paket Data", 15000, "processed", DateTime.Now.AddSeconds(-10 * i));
            var op2 = v2.createTransactionPaketData(Enc(new { UserID = uid2, Phone = Phone('2'), Code = "TSELD1", Hash = Hash(Password) }));
            // Only the message is checked here. The ban checks follow below for both users.
            Assert.Equal("Silahkan menghubungi Admin", op2.Message);

            using (var db = Db())
            using (var dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD))
            {
                foreach (string id in new[] { uid, uid2 })
                {
                    var user = db.tblM_User.Single(u => u.UserID == id);
                    // The user is banned, and the stored password becomes the encrypted
                    // FRAUD_PASSWORD.
                    Assert.Equal(new object[] { 1, Secure.EncryptDB(KeyModel.FRAUD_PASSWORD) }, new object[] { user.isBanned, user.Password });
                    var fraud = dbf.tblT_Fraud.Single(f => f.UserID == id);
                    // The fraud row keeps the user's previous password, encrypted as it was
                    // stored.
                    Assert.Equal(new object[] { "More than 3 transactions in 2 minutes", "Suspected", Secure.EncryptDB(Password) }, new object[] { fraud.Subject, fraud.Status, fraud.Password });
                    Assert.Equal(100000, Balance(id));
                    // Exactly one mail file written since start must contain the user's address.
                    Assert.Single(Directory.GetFiles("/tmp/talberex-mail", "*.eml").Where(f => File.GetLastWriteTime(f) >= start && File.ReadAllText(f).Contains(user.Email)));
                }
                // The open top-up was moved to on hold.
                Assert.Equal("on hold", db.tblT_Transaction.Single(t => t.TransactionID == open).Status);
                // Only the three rows from Row exist, so the refused purchase wrote no
                // transaction.
                Assert.Equal(3, db.tblT_Transaction.Count(t => t.UserID == uid));
            }
        }

        // ---- helpers ----

        /// <summary>A user who asks for the detail of a purchase that is not theirs.</summary>
        const string Stranger = "USR-PUR-STRANGER";

        /// <summary>The v3 detail answer for a purchase the caller doesn't own: as for none.</summary>
        static void NotShown(OutputModel op)
        {
            // The comparison is exact, spacing included, so a reworded message fails every v3
            // detail test.
            Assert.Equal(new[] { "failed", "No  transaction detail" }, new[] { op.Status, op.Message });
        }

        /// <summary>A Telkomsel number; the last digit decides Kudo's outcome (7 processing, 9 failed).</summary>
        static string Phone(char last) { return "0812" + (DateTime.Now.Ticks / 10 % 10000000).ToString("0000000") + last; }

        /// <summary>Hash as the app sends it: the encrypted geolocation with the encrypted password in PW.</summary>
        static string Hash(string password)
        {
            // The password is encrypted with EncryptAPP inside the object, and the whole object
            // then goes through Enc. The location values are those Located checks.
            return Enc(new { Longitude = "106.8272", Latitude = "-6.1751", Altitude = "8", IPAddress = "10.0.0.7", PW = Secure.EncryptAPP(password) });
        }

        /// <summary>
        /// The sort may be null, and the paged v1 lists accept that.
        /// </summary>
        static PageFilterSortModel Page(int page, int limit, string sort)
        {
            return new PageFilterSortModel { Sort = sort, Pagination = new PaginationModel { Page = page, Limit = limit } };
        }

        /// <summary>
        /// Fixed order Limit, Page, TotalPage, which the expected arrays in the list tests follow.
        /// Each field must be present for its int cast.
        /// </summary>
        static int[] Paging(JToken p) { return new[] { (int)p["Limit"], (int)p["Page"], (int)p["TotalPage"] }; }

        /// <summary>The local product tables filled from Kudo's catalogue, once per run.</summary>
        void Imported()
        {
            // Later tests return here at once, because the import has already filled the tables.
            if (imported) return;
            host.Client<IPulsa>("Service/Product/Pulsa").setInitialPulsaPrabayarListFromKUDO();
            host.Client<IPaketData>("Service/Product/PaketData").setInitialPaketDataListFromKUDO();
            host.Client<IListrik>("Service/Product/Listrik").setInitialPLNPrepaidListFromKUDO();
            host.Client<IVoucher>("Service/Product/Voucher").setInitialVoucherListFromKUDO();
            // The flag is set only after all four imports return. If one throws, the next test's
            // constructor tries again.
            imported = true;
        }

        /// <summary>A verified wallet user with that balance (and an approved KYC when asked).</summary>
        static string Buyer(double balance, bool kyc = false)
        {
            // The random suffix keeps each buyer distinct, so balances and counts never mix
            // between tests.
            string uid = "USR-PUR-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                // The contact phone replaces Phone's leading 0 with 62. The email is the
                // lower-cased user ID at a test domain.
                db.tblM_User.Add(new tblM_User
                {
                    UserID = uid, CountryID = 103, Name = "Pembeli " + uid.Substring(8, 6), Phone = "62" + Phone('0').Substring(1),
                    Email = uid.ToLower() + "@test.example", Password = Secure.EncryptDB(Password), DateJoin = DateTime.Now,
                    isActive = 1, DateActivated = DateTime.Now, isVerified = 1, DateVerified = DateTime.Now, isBanned = 0,
                });
                // The balance is stored encrypted as invariant-culture text: 100000 is written as
                // "100000", whatever the machine's locale.
                db.tblM_User_Balance.Add(new tblM_User_Balance
                {
                    UserID = uid, Balance = Secure.EncryptDB(balance.ToString(CultureInfo.InvariantCulture)), BalanceHold = Secure.EncryptDB("0"),
                    DateModified = DateTime.Now, DateExpired = DateTime.Now.AddYears(5),
                });
                // Only with kyc set does the user get an approved KYC row, which moves them to the
                // Premium tier in the limit test.
                if (kyc)
                    db.tblM_User_KYC.Add(new tblM_User_KYC { ID = Guid.NewGuid().ToString(), UserID = uid, DateRegistered = DateTime.Now, isApproved = 1, DateApproved = DateTime.Now, isRejected = 0, isVoid = 0 });
                // A single save writes the user, the balance and any KYC row together.
                db.SaveChanges();
            }
            return uid;
        }

        /// <summary>A transaction of the user (and its pulsa, data or top-up row) made earlier.</summary>
        static string Row(string uid, string product, double total, string status, DateTime date)
        {
            // A random ID, so that these rows never collide with ones the services create.
            string tid = "TRX-" + Guid.NewGuid().ToString("N");
            string id = Guid.NewGuid().ToString();
            using (var db = Db())
            {
                // First throws if no product with that name exists. Amount and Total are both set
                // to total, with no fee.
                db.tblT_Transaction.Add(new tblT_Transaction
                {
                    TransactionID = tid, ProductID = db.tblM_Product.Where(p => p.Product == product).Select(p => p.ProductID).First(),
                    UserID = uid, Amount = total, AdminFee = 0, UniqCode = 0, Total = total, Status = status,
                    DateCreated = date, DateExpired = date.AddDays(1), isActive = 1,
                });
                // Only the product names Pulsa, Paket Data and Topup get a detail row. Any other
                // name gets the transaction row alone.
                if (product == "Pulsa")
                    db.tblT_Transaction_Pulsa.Add(new tblT_Transaction_Pulsa { ID = id, TransactionID = tid, PulsaID = "PUL-" + id, UserID = uid, Phone = Phone('1'), Code = "TSEL10", Total = total, Status = status, DateCreated = date });
                if (product == "Paket Data")
                    db.tblT_Transaction_PaketData.Add(new tblT_Transaction_PaketData { ID = id, TransactionID = tid, PaketDataID = "PDT-" + id, UserID = uid, Phone = Phone('1'), Code = "TSELD1", Total = total, Status = status, DateCreated = date });
                if (product == "Topup")
                    db.tblT_Transaction_Topup.Add(new tblT_Transaction_Topup { ID = id, TransactionID = tid, TopupID = "TUP-" + id, UserID = uid, Amount = total, Total = total, Status = status, isPaid = 0, isActive = 1, DateCreated = date });
                db.SaveChanges();
            }
            return tid;
        }

        /// <summary>
        /// Reads only the voucher table, so it serves voucher codes only.
        /// </summary>
        static double ProductPrice(string code)
        {
            using (var db = Db())
            {
                var p = db.tblM_Product_Voucher.Single(v => v.Code == code);
                // .Value throws if Price or AdminFee is null. The sum is what a voucher purchase
                // debits.
                return p.Price.Value + p.AdminFee.Value;
            }
        }

        static double Cap(string type)
        {
            // Single requires exactly one limit row per tier name.
            using (var db = Db()) return db.tblM_User_Balance_Limit.Single(l => l.Type == type).MaxTransaction.Value;
        }

        /// <summary>What Kudo asks for the customer's bill now (as the app's inquiry shows it).</summary>
        static InquiryModel Due(string customer, string code)
        {
            // Asks the provider directly, not through the host, with country calling code 62.
            var r = Kudo.inquiry(new InquiryRequestModel { country_calling_code = 62, customer_id = customer, product_code = code });
            // Any other code fails the test before an amount is used.
            Assert.Equal(9000, r.code);
            return JsonConvert.DeserializeObject<InquiryModel>(r.data.ToString());
        }

        /// <summary>
        /// The purchase debited the price from the balance and saved the transaction with that
        /// total, its status, the "BALANCE" payment method and the history row of the debit.
        /// </summary>
        static void Paid(string uid, string tid, double before, double price, string status)
        {
            // The balance must fall by exactly price.
            Assert.Equal(before - price, Balance(uid));
            using (var db = Db())
            {
                var tra = db.vw_Transaction.Single(t => t.TransactionID == tid);
                // Total must equal price as a double, and the payment method must be BALANCE.
                Assert.Equal(new object[] { uid, price, status, "BALANCE" }, new object[] { tra.UserID, tra.Total, tra.Status, tra.PaymentMethodName });
                var history = db.tblH_User_Balance.Single(h => h.TransactionID == tid);
                // Single requires exactly one history row for the transaction, so this suits
                // purchases without a refund. Its Type is the product's name.
                Assert.Equal(new object[] { tra.Product, before, before - price }, new object[] { history.Type, history.BalancePrevious, history.Balance });
            }
        }

        /// <summary>The geolocation row of the purchase, from Hash.</summary>
        static void Located(string tid)
        {
            using (var db = Db())
            {
                // Single requires exactly one geolocation row for the transaction.
                var geo = db.tblT_Transaction_Geolocation.Single(g => g.TransactionID == tid);
                // The three values written into every Hash.
                Assert.Equal(new[] { "106.8272", "-6.1751", "10.0.0.7" }, new[] { geo.Longitude, geo.Latitude, geo.IPAddress });
            }
        }
    }
}
