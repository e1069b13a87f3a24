/*
 * Drives the PPOB product services (pulsa, data packages, electricity, water, BPJS, vouchers)
 * through the shared host and the Kudo client. It checks catalogue imports, local listings,
 * inquiries, direct payments, single status checks and status sweeps. For the sweeps, helpers
 * build the state directly: Order places a Kudo order and returns its id, Wallet adds a balance
 * row, and Processed writes a "processed" parent transaction plus one product row pointing at that
 * order. Imported runs every catalogue import once per run, before tests that read local product
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PPOB;
using Talberex.Int.Script.Service.Product;
using Talberex.Int.Script.Service.v3.Product;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// PPOB products (jobs P1-P9) through the host against the Kudo stand-in. Its data decide the
    /// outcome of an order: customer or phone numbers ending in 7 stay processing, in 9 fail,
    /// GARENA33 always fails and ISAT10 is paid, then cancelled (a failed status with no data);
    /// everything else succeeds.
    /// </summary>
    [Collection("host")]
    public class ProductTests
    {
        readonly HostFixture host;
        /// <summary>
        /// Static so it survives xUnit creating a new ProductTests instance for each test; it is
        /// set only after all six imports have returned.
        /// </summary>
        static bool imported;

        public ProductTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// v1 contracts live under Service/Product and v3 under Service/v3/Product; name is the
        /// service file without its .svc extension.
        /// </summary>
        T V1<T>(string name) { return host.Client<T>("Service/Product/" + name); }
        T V3<T>(string name) { return host.Client<T>("Service/v3/Product/" + name); }

        /// <summary>
        /// Builds an 0812 number whose last digit the caller picks, because that digit steers the
        /// order outcome; the seven middle digits come from the clock. Example: ticks % 10000000 =
        /// 1234567 with last '9' gives "081212345679", and 42 would pad to "0000042".
        /// </summary>
        static string Phone(char last) { return "0812" + (DateTime.Now.Ticks % 10000000).ToString("0000000") + last; }

        /// <summary>The local product tables filled from the catalogue, once per run.</summary>
        void Imported()
        {
            // Later calls return at once, so the imports run one round per test run; listing and
            // inquiry tests depend on the rows these calls add.
            if (imported) return;
            V1<IPulsa>("Pulsa").setInitialPulsaPrabayarListFromKUDO();
            V1<IPaketData>("PaketData").setInitialPaketDataListFromKUDO();
            V1<IListrik>("Listrik").setInitialPLNPrepaidListFromKUDO();
            V1<IPDAM>("PDAM").setInitialPDAMListFromKUDO();
            V1<IBPJS>("BPJS").setInitialBPJSListFromKUDO();
            V1<IVoucher>("Voucher").setInitialVoucherListFromKUDO();
            imported = true;
        }

        /// <summary>An order at Kudo made as the purchases make it; answers Kudo's transaction id.</summary>
        static string Order(string number, string code, string partnerId, bool airtime)
        {
            // Airtime products (pulsa, data, voucher) are ordered by phone number, bill products
            // (electricity, water, BPJS) by customer id.
            KudoResponseModel r = airtime
                ? Kudo.paymentAirtime(new PaymentAirtimeRequestModel { country_calling_code = 62, phone_number = number, product_code = code, partner_transaction_id = partnerId })
                : Kudo.paymentBillpay(new PaymentBillpayRequestModel { country_calling_code = 62, customer_id = number, product_code = code, partner_transaction_id = partnerId });
            // 9000 and 9301 both count as a placed order, 9301 being the code other tests see on a
            // payment left processing; any other code fails the test with Kudo's message.
            Assert.True(r.code == 9000 || r.code == 9301, r.message);
            // Data is re-serialized and read as a billing response only to take transaction_id,
            // the id that status checks and sweeps look up.
            return JsonConvert.DeserializeObject<PaymentBillingResponseModel>(r.data.ToString()).transaction_id;
        }

        /// <summary>A wallet user's balance row; answers the user id.</summary>
        static string Wallet(TalberexEntities db, double balance, string uid = null)
        {
            // A fresh GUID unless the caller passes one, which lets a test add the balance row
            // later for a user that already has purchases.
            uid = uid ?? Guid.NewGuid().ToString();
            // Balance and hold are stored as DB-encrypted strings, the hold at zero, with the row
            // expiring a year out.
            db.tblM_User_Balance.Add(new tblM_User_Balance { UserID = uid, Balance = Secure.EncryptDB(balance.ToString()), BalanceHold = Secure.EncryptDB("0"), DateModified = DateTime.Now, DateExpired = DateTime.Now.AddYears(1) });
            db.SaveChanges();
            return uid;
        }

        /// <summary>
        /// A purchase left "processed" after its payment: the parent transaction and the product
        /// row, whose PartnerTransactionID is Kudo's id of the order. Answers the TransactionID.
        /// </summary>
        static string Processed(TalberexEntities db, string userId, string product, double total, Action<string, string> addRow)
        {
            // The GUID part makes each TransactionID unique across runs.
            string traid = "QEL/TRA/TEST/" + Guid.NewGuid().ToString("N");
            // Amount equals Total with no fee or unique code, so the refund the sweep tests expect
            // is exactly the total passed in.
            db.tblT_Transaction.Add(new tblT_Transaction
            {
                TransactionID = traid, ProductID = product, UserID = userId, Amount = total, AdminFee = 0, UniqCode = 0, Total = total,
                Status = "processed", DateCreated = DateTime.Now, DateExpired = DateTime.Now.AddDays(1), isActive = 1
            });
            // The caller's lambda adds the product row with this TransactionID and a new GUID as
            // its ID, so a single SaveChanges writes both rows together.
            addRow(traid, Guid.NewGuid().ToString());
            db.SaveChanges();
            return traid;
        }

        /// <summary>
        /// Pulsa, Data and Voucher order by phone; Electricity, Bpjs and Water order by customer
        /// id. Each stores Kudo's id as PartnerTransactionID, and the partner id prefix names the
        /// product kind.
        /// </summary>
        static string Pulsa(TalberexEntities db, string uid, string phone, string code, double total)
        {
            string kid = Order(phone, code, "PUL" + Guid.NewGuid().ToString("N"), true);
            return Processed(db, uid, "PRD-PULSA", total, (t, id) => db.tblT_Transaction_Pulsa.Add(new tblT_Transaction_Pulsa
            { ID = id, TransactionID = t, PulsaID = "PUL-" + id, UserID = uid, Phone = phone, Code = code, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }));
        }

        static string Data(TalberexEntities db, string uid, string phone, string code, double total)
        {
            string kid = Order(phone, code, "PDT" + Guid.NewGuid().ToString("N"), true);
            return Processed(db, uid, "PRD-PAKETDATA", total, (t, id) => db.tblT_Transaction_PaketData.Add(new tblT_Transaction_PaketData
            { ID = id, TransactionID = t, PaketDataID = "PDT-" + id, UserID = uid, Phone = phone, Code = code, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }));
        }

        static string Voucher(TalberexEntities db, string uid, string phone, string code, double total)
        {
            string kid = Order(phone, code, "VOU" + Guid.NewGuid().ToString("N"), true);
            return Processed(db, uid, "PRD-VOUCHER", total, (t, id) => db.tblT_Transaction_Voucher.Add(new tblT_Transaction_Voucher
            { ID = id, TransactionID = t, VoucherID = "VOU-" + id, UserID = uid, Phone = phone, Code = code, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }));
        }

        static string Electricity(TalberexEntities db, string uid, string cid, string code, double total)
        {
            string kid = Order(cid, code, "ELE" + Guid.NewGuid().ToString("N"), false);
            // PLNPOSTPAID maps to the postpaid type and any other code to prepaid, so the
            // prepaid-named sweep later meets both kinds.
            return Processed(db, uid, "PRD-ELECTRICITY", total, (t, id) => db.tblT_Transaction_Electricity.Add(new tblT_Transaction_Electricity
            { ID = id, TransactionID = t, ElectricityID = "ELE-" + id, TypeID = code == "PLNPOSTPAID" ? "ELT-POSTPAID" : "ELT-PREPAID", UserID = uid, CustomerID = cid, Code = code, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }));
        }

        static string Bpjs(TalberexEntities db, string uid, string cid, double total)
        {
            // BPJS and water use fixed product codes, so callers pass only the customer and the
            // total.
            string kid = Order(cid, "BPJSKS", "BPJ" + Guid.NewGuid().ToString("N"), false);
            return Processed(db, uid, "PRD-BPJS", total, (t, id) => db.tblT_Transaction_BPJS.Add(new tblT_Transaction_BPJS
            { ID = id, TransactionID = t, BPJSID = "BPJ-" + id, UserID = uid, CustomerID = cid, Code = "BPJSKS", Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }));
        }

        static string Water(TalberexEntities db, string uid, string cid, double total)
        {
            string kid = Order(cid, "PDAMBDG", "WAT" + Guid.NewGuid().ToString("N"), false);
            return Processed(db, uid, "PRD-WATER", total, (t, id) => db.tblT_Transaction_Water.Add(new tblT_Transaction_Water
            { ID = id, TransactionID = t, WaterID = "WAT-" + id, UserID = uid, CustomerID = cid, Code = "PDAMBDG", Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }));
        }

        /// <summary>
        /// One processed purchase of each kind, all on one order Kudo cancels (ISAT10); answers
        /// their TransactionIDs.
        /// </summary>
        static string[] Cancelled(TalberexEntities db, string uid, double total)
        {
            // Keeps 0815 and replaces the rest with a fresh number ending in 1. Phone('1') minus
            // its first four characters leaves eight digits, so "0812" + "1234567" + "1" becomes
            // "081512345671". All six rows share this one order and so meet the same outcome.
            string kid = Order("0815" + Phone('1').Substring(4), "ISAT10", "PUL" + Guid.NewGuid().ToString("N"), true);
            // These rows carry only ids, user, total, status and the shared order id, not phone,
            // code or product ids.
            return new[]
            {
                Processed(db, uid, "PRD-PULSA", total, (t, id) => db.tblT_Transaction_Pulsa.Add(new tblT_Transaction_Pulsa { ID = id, TransactionID = t, UserID = uid, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now })),
                Processed(db, uid, "PRD-PAKETDATA", total, (t, id) => db.tblT_Transaction_PaketData.Add(new tblT_Transaction_PaketData { ID = id, TransactionID = t, UserID = uid, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now })),
                Processed(db, uid, "PRD-VOUCHER", total, (t, id) => db.tblT_Transaction_Voucher.Add(new tblT_Transaction_Voucher { ID = id, TransactionID = t, UserID = uid, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now })),
                Processed(db, uid, "PRD-ELECTRICITY", total, (t, id) => db.tblT_Transaction_Electricity.Add(new tblT_Transaction_Electricity { ID = id, TransactionID = t, UserID = uid, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now })),
                Processed(db, uid, "PRD-BPJS", total, (t, id) => db.tblT_Transaction_BPJS.Add(new tblT_Transaction_BPJS { ID = id, TransactionID = t, UserID = uid, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now })),
                Processed(db, uid, "PRD-WATER", total, (t, id) => db.tblT_Transaction_Water.Add(new tblT_Transaction_Water { ID = id, TransactionID = t, UserID = uid, Total = total, Status = "processed", PartnerTransactionID = kid, DateCreated = DateTime.Now }))
            };
        }

        // P1 (Smartfren's groups come without a prefix list)
        [Fact]
        public void ImportsPulsaAndDataCataloguesAddingOnlyNewCodes()
        {
            var pulsa = V1<IPulsa>("Pulsa");
            Assert.Equal("success", pulsa.setInitialPulsaPrabayarListFromKUDO().Status);
            // The message counts groups, prefixes and products added. A second import of group 103
            // adds nothing, so codes already stored are skipped; group 104 adds a product with no
            // prefixes.
            Assert.Equal("Success get group : 1, prefix : 7, list : 3", pulsa.setInitialPulsaPrabayarListFromKUDOByGroupID("103").Message);
            Assert.Equal("Success get group : 0, prefix : 0, list : 0", pulsa.setInitialPulsaPrabayarListFromKUDOByGroupID("103").Message);
            Assert.Equal("Success get group : 1, prefix : 0, list : 1", pulsa.setInitialPulsaPrabayarListFromKUDOByGroupID("104").Message);

            var data = V1<IPaketData>("PaketData");
            data.setInitialPaketDataListFromKUDO();
            Assert.Equal("Success get group : 1, prefix : 7, list : 2", data.setInitialPaketDataListFromKUDOByGroupID("203").Message);
            Assert.Equal("Success get group : 1, prefix : 0, list : 1", data.setInitialPaketDataListFromKUDOByGroupID("204").Message);

            using (var db = Db())
            {
                var tsel10 = db.tblM_Product_Pulsa.Single(p => p.Code == "TSEL10");
                // Boxed into object arrays so one assertion compares the whole row; the numbers
                // are written as 10000.0 and so on because a boxed int never equals a boxed
                // double.
                Assert.Equal(new object[] { "PLO-TSEL", "PLT-PREPAID", "PRD-PULSA", 10000.0, 1500.0, 10200.0, 1 },
                    new object[] { tsel10.OperatorID, tsel10.TypeID, tsel10.ProductID, tsel10.Price, tsel10.AdminFee, tsel10.PriceB2B, tsel10.isActive });
                Assert.Equal(0, db.tblM_Product_Pulsa.Single(p => p.Code == "TSEL150").isActive);
                // The configured-groups import stores the customer price with no fee, the by-group
                // one the nominal plus the difference as fee.
                var tseld1 = db.tblM_Product_PaketData.Single(p => p.Code == "TSELD1");
                var isatd2 = db.tblM_Product_PaketData.Single(p => p.Code == "ISATD2");
                // A double?[] matches the nullable price and fee columns element by element.
                Assert.Equal(new double?[] { 15000, 0, 20000, 2000 }, new[] { tseld1.Price, tseld1.AdminFee, isatd2.Price, isatd2.AdminFee });
                Assert.Equal("PDO-TSEL", tseld1.OperatorID);
            }
        }

        // P1
        [Fact]
        public void ImportsElectricityWaterBpjsAndVoucherCatalogues()
        {
            var listrik = V1<IListrik>("Listrik");
            Assert.Equal("success", listrik.setInitialPLNPrepaidListFromKUDO().Status);
            listrik.setInitialPLNPrepaidListFromKUDOOld();
            // The rerun after both the new and the old prepaid import must report zero added
            // values.
            Assert.Equal("Success get initial value : 0", listrik.setInitialPLNPrepaidListFromKUDO().Message);
            Assert.Equal("success", V1<IPDAM>("PDAM").setInitialPDAMListFromKUDO().Status);
            // The BPJS import runs through the v3 service here, while the others use v1.
            V3<IBPJSV3>("BPJSV3").setInitialBPJSListFromKUDO();
            V1<IVoucher>("Voucher").setInitialVoucherListFromKUDO();

            using (var db = Db())
            {
                var pln50 = db.tblM_Product_Electricity.Single(p => p.Code == "PLN50");
                Assert.Equal(new object[] { "ELT-PREPAID", "PRD-ELECTRICITY", 50000.0, 2500.0 }, new object[] { pln50.TypeID, pln50.ProductID, pln50.Price, pln50.AdminFee });
                // Four prepaid codes, the same PLN20 to PLN200 list the listing tests expect.
                Assert.Equal(4, db.tblM_Product_Electricity.Count(p => p.TypeID == "ELT-PREPAID"));
                Assert.Equal(3, db.tblM_Product_Water.Count(p => p.ProductID == "PRD-WATER"));
                var bpjs = db.tblM_Product_BPJS.Single(p => p.Code == "BPJSKS");
                Assert.Equal(new object[] { "PRD-BPJS", 2500.0 }, new object[] { bpjs.ProductID, bpjs.AdminFee });
                Assert.Equal(new[] { "GPLAY20", "GPLAY50" }, db.tblM_Product_Voucher.Where(p => p.ProviderID == "VOP-GPLAY").Select(p => p.Code).OrderBy(c => c).ToArray());
            }
        }

        // P2
        [Fact]
        public void ListsLocalProductsAndElectricityTypes()
        {
            // Listings read local product tables, so the catalogue imports must have run first.
            Imported();
            Assert.Contains("BPJSKS", Json(V1<IBPJS>("BPJS").getList().Data).Select(p => (string)p["Code"]));
            var listrik = V1<IListrik>("Listrik");
            // Compared without sorting, so getPrepaidList must return the codes in this nominal
            // order.
            Assert.Equal(new[] { "PLN20", "PLN50", "PLN100", "PLN200" }, Json(listrik.getPrepaidList().Data).Select(p => (string)p["Code"]));
            // Sorted first, so only the set of types matters.
            Assert.Equal(new[] { "postpaid", "prepaid" }, Json(listrik.getProductType().Data).Select(p => (string)p["Type"]).OrderBy(t => t));
            Assert.Equal(new[] { "PDAMBDG", "PDAMJKT", "PDAMSBY" }, Json(V1<IPDAM>("PDAM").getList().Data).Select(p => (string)p["Code"]).OrderBy(c => c));
        }

        // P2 (v3 answers encrypted)
        [Fact]
        public void ListsLocalProductsV3()
        {
            Imported();
            // Plain decrypts the v3 Data before parsing.
            Assert.Contains("BPJSKS", Plain(V3<IBPJSV3>("BPJSV3").getList().Data).Select(p => (string)p["Code"]));
            var electricity = V3<IElectricityV3>("ElectricityV3");
            Assert.Equal(new[] { "PLN20", "PLN50", "PLN100", "PLN200" }, Plain(electricity.getPrepaidList().Data).Select(p => (string)p["Code"]));
            Assert.Equal(2, Plain(electricity.getProductType().Data).Count());
            Assert.Equal(3, Plain(V3<IWaterV3>("WaterV3").getList().Data).Count());
        }

        // P3
        [Fact]
        public void FindsOperatorAndItsProductsForAPhoneNumber()
        {
            Imported();
            var pulsa = V1<IPulsa>("Pulsa");
            // A full number with its leading 0; the data lookup below passes one without the 0, so
            // both forms must resolve to an operator.
            var tsel = Json(pulsa.getPrepaidListByPrefix("081234567890").Data);
            Assert.Equal("Telkomsel", (string)tsel["Operator"]);
            Assert.Equal(new[] { "TSEL5", "TSEL10", "TSEL25", "TSEL50", "TSEL100" }, tsel["NominalList"].Select(p => (string)p["Code"]));
            var xl = Json(V1<IPaketData>("PaketData").getListByPrefix("87812345678").Data);
            Assert.Equal("XL Data", (string)xl["Operator"]);
            Assert.Equal(new[] { "XLD2", "XLD6" }, xl["NominalList"].Select(p => (string)p["Code"]));

            // "081" fails the length check before any prefix lookup, while "0899123456" is long
            // enough but matches no operator.
            var shortNumber = pulsa.getPrepaidListByPrefix("081");
            var unknown = pulsa.getPrepaidListByPrefix("0899123456");
            Assert.Equal(new[] { "failed", "Your phone number is too short", "failed", "Operator tidak ditemukan" },
                new[] { shortNumber.Status, shortNumber.Message, unknown.Status, unknown.Message });
        }

        // P3 (v3: encrypted purchase with the phone in, encrypted operator out)
        [Fact]
        public void FindsOperatorForAPhoneNumberV3()
        {
            Imported();
            // Enc serializes the anonymous object to {"Phone":"81234567890"} and encrypts it with
            // the app key.
            var tsel = Plain(V3<IPulsaV3>("PulsaV3").getPrepaidListByPrefix(Enc(new { Phone = "81234567890" })).Data);
            Assert.Equal("Telkomsel", (string)tsel["Operator"]);
            Assert.Equal(5, tsel["NominalList"].Count());
            var data = Plain(V3<IPaketDataV3>("PaketDataV3").getListByPrefix(Enc(new { Phone = "081912345678" })).Data);
            Assert.Equal(new[] { "XLD2", "XLD6" }, data["NominalList"].Select(p => (string)p["Code"]));
        }

        // P4
        [Fact]
        public void ListsVoucherProvidersOfATypeAndAProvidersVouchers()
        {
            Imported();
            var voucher = V1<IVoucher>("Voucher");
            // Not sorted, so the service must return providers in this order; an unknown type
            // gives a failed status instead of an empty list.
            Assert.Equal(new[] { "Garena Shells", "Steam Wallet" }, Json(voucher.getProviderByType("game").Data).Select(p => (string)p["Provider"]));
            var none = voucher.getProviderByType("music");
            Assert.Equal(new[] { "failed", "Tipe voucher tidak ditemukan" }, new[] { none.Status, none.Message });
            var steam = Json(voucher.getListByProvider("VOP-STEAM").Data);
            Assert.Equal(new[] { "STEAM45", "STEAM90" }, steam["NominalList"].Select(p => (string)p["Code"]));
        }

        // P5
        [Fact]
        public void PassesKudosLiveCatalogueThrough()
        {
            var listrik = V1<IListrik>("Listrik");
            // getCatalog passes Kudo's reply through, keeping code 9000 and Kudo's own order of
            // product types.
            var all = Json(listrik.getCatalog().Data);
            Assert.Equal(9000, (int)all["code"]);
            Assert.Equal(new[] { "Prepaid", "Postpaid" }, all["data"].Select(t => (string)t["product_type"]));
            Assert.Equal("PLNPOSTPAID", (string)Json(listrik.getCatalogByGroupID("497").Data)["product_list"][0]["product_code"]);
            var unknown = listrik.getCatalogByGroupID("999");
            // An unknown group still has a success status; Data is the text "null", which the
            // string cast reads as "null".
            Assert.Equal(new[] { "success", "Product group not found", "null" }, new[] { unknown.Status, unknown.Message, (string)unknown.Data });
            // The prepaid list comes from group 496, next to the postpaid group 497 used above.
            Assert.Equal(496, (int)Json(listrik.getPLNPrepaidList().Data)["product_group_id"]);
        }

        // P6
        [Fact]
        public void InquiresTheAmountDueForACustomer()
        {
            Imported();
            var bpjs = V1<IBPJS>("BPJS");
            // An amount of 150000 plus a 2500 fee gives 152500. The Internal variant returns the
            // inquiry itself, and the plain one wraps it in the product under Inquiry.
            var bpjsInternal = Json(bpjs.inquiryBPJSInternal("8888800000000001", "BPJSKS").Data);
            Assert.Equal(new[] { 150000, 2500, 152500 }, new[] { (int)bpjsInternal["transaction_amount"], (int)bpjsInternal["admin_fee"], (int)bpjsInternal["total_price"] });
            var bpjsProduct = Json(bpjs.inquiryBPJS("8888800000000001", "BPJSKS").Data);
            Assert.Equal(new object[] { "BPJSKS", 152500 }, new object[] { (string)bpjsProduct["Code"], (int)bpjsProduct["Inquiry"]["total_price"] });

            var listrik = V1<IListrik>("Listrik");
            var postpaid = Json(listrik.inquiryPLNPostpaid("531000000001").Data);
            // Postpaid expects 291500 due plus a 5000 fee.
            Assert.Equal(new[] { 291500, 5000 }, new[] { (int)postpaid["transaction_amount"], (int)postpaid["admin_fee"] });
            // 52500 equals the 50000 nominal plus the 2500 fee the import test expects on PLN50.
            Assert.Equal(52500, (int)Json(listrik.inquiryPLNPrepaid("141000000001", "PLN50").Data)["total_price"]);
            var prepaid = Json(listrik.inquiryPLNPrepaidNew("141000000001", "PLN50").Data);
            Assert.Equal(new object[] { "PLN50", "141000000001" }, new object[] { (string)prepaid["Code"], (string)prepaid["Inquiry"]["customer_number"] });

            var water = Json(V1<IPDAM>("PDAM").inquiryWater("3001000001", "PDAMBDG").Data);
            Assert.Equal(new object[] { "PDAMBDG", 87000 }, new object[] { (string)water["Code"], (int)water["Inquiry"]["transaction_amount"] });
        }

        // P6 (v3: encrypted purchase in, encrypted product with the inquiry out)
        [Fact]
        public void InquiresTheAmountDueV3()
        {
            Imported();
            var bpjs = V3<IBPJSV3>("BPJSV3");
            Assert.Equal(150000, (int)Plain(bpjs.inquiryBPJSInternal(Enc(new { CustomerID = "8888800000000001", Code = "BPJSKS" })).Data)["transaction_amount"]);
            Assert.Equal(152500, (int)Plain(bpjs.inquiryBPJS(Enc(new { CustomerID = "8888800000000001", Code = "BPJSKS" })).Data)["Inquiry"]["total_price"]);
            Assert.Equal(52500, (int)Plain(V3<IElectricityV3>("ElectricityV3").inquiryPLNPrepaidNew(Enc(new { CustomerID = "141000000002", Code = "PLN50" })).Data)["Inquiry"]["total_price"]);
            // 89500 is the 87000 due that the v1 inquiry reports plus a 2500 fee.
            Assert.Equal(89500, (int)Plain(V3<IWaterV3>("WaterV3").inquiryWater(Enc(new { CustomerID = "3001000001", Code = "PDAMBDG" })).Data)["Inquiry"]["total_price"]);
        }

        // P6: an unknown customer comes back inside a 9000 reply with the not-found status
        [Fact]
        public void InquiryForAnUnknownCustomerFails()
        {
            Imported();
            var results = new List<OutputModel>
            {
                V1<IBPJS>("BPJS").inquiryBPJS("8888800000099999", "BPJSKS"),
                V1<IListrik>("Listrik").inquiryPLNPostpaid("539999999999"),
                V1<IPDAM>("PDAM").inquiryWater("3009999999", "PDAMBDG"),
                V3<IWaterV3>("WaterV3").inquiryWater(Enc(new { CustomerID = "3009999999", Code = "PDAMBDG" }))
            };
            // Both v1 and v3 must map an unknown customer to the same failed status and message.
            Assert.All(results, r => Assert.Equal(new[] { "failed", "Nomor pelanggan tidak ditemukan" }, new[] { r.Status, r.Message }));
            // A product Kudo does not know is a failed reply with no data.
            var noProduct = V1<IPDAM>("PDAM").inquiryWater("3001000001", "PDAMXXX");
            // object[] is needed because Data must be null here.
            Assert.Equal(new object[] { "failed", "Product not found", null }, new[] { noProduct.Status, noProduct.Message, noProduct.Data });
        }

        // P7
        [Fact]
        public void PaysProductsAtKudoDirectly()
        {
            var listrik = V1<IListrik>("Listrik");
            var results = new List<OutputModel>
            {
                listrik.payPLNPostpaid("531000000002", "ELE" + Guid.NewGuid().ToString("N")),
                listrik.payPLNPrepaid("141000000002", "PLN20", "ELE" + Guid.NewGuid().ToString("N")),
                V1<IPDAM>("PDAM").payWater("3001000002", "PDAMBDG", "WAT" + Guid.NewGuid().ToString("N")),
                V1<IVoucher>("Voucher").payVoucher(Phone('1'), "GPLAY20", "VOU" + Guid.NewGuid().ToString("N"))
            };
            Assert.All(results, r => Assert.Equal("success", r.Status));
            // Every direct payment must answer a Kudo transaction id starting with "KD".
            Assert.All(results, r => Assert.StartsWith("KD", (string)Json(r.Data)["transaction_id"]));
        }

        // P7: a payment Kudo only accepts is "processing" (the status the purchases test), a refused
        // one "failed" with Kudo's code in Data
        [Fact]
        public void PaymentsKudoAcceptsOrRefuse()
        {
            var water = V1<IPDAM>("PDAM");
            var accepted = water.payWater("3001000007", "PDAMBDG", "WAT" + Guid.NewGuid().ToString("N"));
            // The customer ends in 7, so the payment stays processing and Message carries 9301.
            Assert.Equal(new[] { "processing", "9301" }, new[] { accepted.Status, accepted.Message });
            var unknown = water.payWater("3009999999", "PDAMBDG", "WAT" + Guid.NewGuid().ToString("N"));
            // Data holds Kudo's refusal code as a boxed int, hence the object[].
            Assert.Equal(new object[] { "failed", "Customer not found", 9102 }, new[] { unknown.Status, unknown.Message, unknown.Data });
        }

        // P8
        [Fact]
        public void ChecksTheStatusOfOneKudoTransaction()
        {
            string postpaid = Order("531000000003", "PLNPOSTPAID", "ELE" + Guid.NewGuid().ToString("N"), false);
            string waterPartnerId = "WAT" + Guid.NewGuid().ToString("N");
            Order("3001000003", "PDAMBDG", waterPartnerId, false);
            string data = Order(Phone('1'), "TSELD1", "PDT" + Guid.NewGuid().ToString("N"), true);
            // Ends in 7, so this order stays processing.
            string pulsa = Order(Phone('7'), "TSEL10", "PUL" + Guid.NewGuid().ToString("N"), true);
            // GARENA33 fails regardless of the number.
            string voucher = Order(Phone('1'), "GARENA33", "VOU" + Guid.NewGuid().ToString("N"), true);

            var listrik = V1<IListrik>("Listrik").checkPLNPostpaidStatusByTransactionID(postpaid);
            Assert.Equal("success", listrik.Status);
            // The serial number must be the transaction id with its first two characters replaced,
            // so "KD0001" would give "SN0001".
            Assert.Equal("SN" + postpaid.Substring(2), (string)Json(listrik.Data)["serial_number"]);
            // Kudo also finds an order by the partner's own id.
            Assert.Equal("success", V1<IPDAM>("PDAM").checkWaterStatusByTransactionID(waterPartnerId).Status);
            Assert.Equal("success", V1<IPaketData>("PaketData").checkPaketDataStatusByTransactionID(data).Status);
            var processing = V1<IPulsa>("Pulsa").checkPulsaStatusByTransactionID(pulsa);
            Assert.Equal(new[] { "processing", "9301" }, new[] { processing.Status, processing.Message });
            var failed = V1<IVoucher>("Voucher").checkVoucherStatusByTransactionID(voucher);
            // On failure the Data still carries Kudo's reply, with transaction_status "failed".
            Assert.Equal(new[] { "failed", "Transaction failed", "failed" }, new[] { failed.Status, failed.Message, (string)Json(failed.Data)["transaction_status"] });
        }

        // P8 (v3 answers encrypted)
        [Fact]
        public void ChecksTheStatusOfOneKudoTransactionV3()
        {
            string prepaid = Order("141000000003", "PLN100", "ELE" + Guid.NewGuid().ToString("N"), false);
            string data = Order(Phone('2'), "TSELD3", "PDT" + Guid.NewGuid().ToString("N"), true);
            string pulsa = Order(Phone('3'), "TSEL25", "PUL" + Guid.NewGuid().ToString("N"), true);

            var electricity = V3<IElectricityV3>("ElectricityV3").checkPLNPrepaidStatusByTransactionID(prepaid);
            Assert.Equal("success", electricity.Status);
            // The v3 electricity check encrypts its Data, so Plain is used here.
            Assert.Equal(prepaid, (string)Plain(electricity.Data)["transaction_id"]);
            // The v3 data-package check is parsed with Json, so its Data is expected unencrypted.
            Assert.Equal(data, (string)Json(V3<IPaketDataV3>("PaketDataV3").checkPaketDataStatusByTransactionID(data).Data)["transaction_id"]);
            Assert.Equal("success", V3<IPulsaV3>("PulsaV3").checkPulsaStatusByTransactionID(pulsa).Status);
        }

        // P8: an id Kudo never issued
        [Fact]
        public void StatusOfAnUnknownTransactionFails()
        {
            var listrik = V1<IListrik>("Listrik").checkPLNPrepaidStatusByTransactionID("KD00000000999999");
            // Data holds Kudo's not-found code 9404 as a boxed int.
            Assert.Equal(new object[] { "failed", "Transaction not found", 9404 }, new[] { listrik.Status, listrik.Message, listrik.Data });
            var pulsa = V3<IPulsaV3>("PulsaV3").checkPulsaStatusByTransactionID("KD00000000999999");
            // The v3 pulsa check also returns an unencrypted Data carrying a failed
            // transaction_status.
            Assert.Equal(new[] { "failed", "Transaction not found", "failed" }, new[] { pulsa.Status, pulsa.Message, (string)Json(pulsa.Data)["transaction_status"] });
        }

        // P9
        [Fact]
        public void SweepsCompleteProcessedPurchases()
        {
            string pulsa, pending, data, voucher, electricity, bpjs, water;
            using (var db = Db())
            {
                // One 500000 wallet covers all seven purchases; the balance is not checked in this
                // test.
                string uid = Wallet(db, 500000);
                pulsa = Pulsa(db, uid, Phone('1'), "TSEL10", 11500);
                // Ends in 7, so Kudo keeps this order processing and the sweep must leave it
                // alone.
                pending = Pulsa(db, uid, Phone('7'), "TSEL10", 11500);
                data = Data(db, uid, Phone('1'), "TSELD1", 15000);
                voucher = Voucher(db, uid, Phone('1'), "STEAM45", 46500);
                electricity = Electricity(db, uid, "531000000004", "PLNPOSTPAID", 150000);
                bpjs = Bpjs(db, uid, "8888800000000002", 102500);
                water = Water(db, uid, "3001000004", 95500);
            }

            // Each sweep runs once and checks every processed row of its product. The
            // prepaid-named electricity sweep must also complete the postpaid purchase.
            var sweeps = new[]
            {
                V1<IPulsa>("Pulsa").checkPulsaStatusByPulsaID(),
                V1<IPaketData>("PaketData").checkPaketDataStatusByPaketDataID(),
                V1<IVoucher>("Voucher").checkVoucherStatusByVoucherID(),
                V1<IListrik>("Listrik").checkPLNPrepaidStatusByElectricityID(),
                V1<IBPJS>("BPJS").checkBPJSStatusBPJSID(),
                V1<IPDAM>("PDAM").checkWaterStatusByWaterID()
            };
            // Every sweep must report a message starting with "success : ".
            Assert.All(sweeps, s => Assert.StartsWith("success : ", s.Message));

            using (var db = Db())
            {
                var done = new[] { pulsa, data, voucher, electricity, bpjs, water };
                // ToList runs the query before Assert.All, so each parent row is checked in
                // memory.
                Assert.All(db.tblT_Transaction.Where(t => done.Contains(t.TransactionID)).ToList(), t => Assert.Equal("completed", t.Status));
                Assert.Equal("completed", db.tblT_Transaction_Pulsa.Single(p => p.TransactionID == pulsa).Status);
                Assert.Equal("completed", db.tblT_Transaction_Electricity.Single(p => p.TransactionID == electricity).Status);
                // The voucher's StatusPayload must keep Kudo's reply with its redeem code.
                Assert.NotNull(JObject.Parse(db.tblT_Transaction_Voucher.Single(p => p.TransactionID == voucher).StatusPayload)["redeem_data"]["code"]);
                Assert.Equal("2024-06", (string)JObject.Parse(db.tblT_Transaction_Water.Single(p => p.TransactionID == water).StatusPayload)["receipt_key_format"]["bills"][0]["month_year"]);
                // Both the product row and its parent stay "processed" for a later sweep.
                Assert.Equal("processed", db.tblT_Transaction_Pulsa.Single(p => p.TransactionID == pending).Status);
                Assert.Equal("processed", db.tblT_Transaction.Single(p => p.TransactionID == pending).Status);
            }
        }

        // P9 (v3)
        [Fact]
        public void SweepsCompleteProcessedPurchasesV3()
        {
            string pulsa, data, electricity, bpjs;
            using (var db = Db())
            {
                // A fresh wallet and fresh phone endings keep these rows apart from the v1 sweep
                // test.
                string uid = Wallet(db, 500000);
                pulsa = Pulsa(db, uid, Phone('4'), "TSEL25", 26500);
                data = Data(db, uid, Phone('4'), "TSELD3", 40000);
                electricity = Electricity(db, uid, "141000000004", "PLN20", 22500);
                bpjs = Bpjs(db, uid, "8888800000000003", 152500);
            }

            var sweeps = new[]
            {
                V3<IPulsaV3>("PulsaV3").checkPulsaStatusByPulsaID(),
                V3<IPaketDataV3>("PaketDataV3").checkPaketDataStatusByPaketDataID(),
                V3<IElectricityV3>("ElectricityV3").checkPLNPrepaidStatusByElectricityID(),
                V3<IBPJSV3>("BPJSV3").checkBPJSStatusBPJSID()
            };
            Assert.All(sweeps, s => Assert.StartsWith("success : ", s.Message));

            using (var db = Db())
            {
                var done = new[] { pulsa, data, electricity, bpjs };
                // All four parents must be completed after the v3 sweeps.
                Assert.Equal(4, db.tblT_Transaction.Count(t => done.Contains(t.TransactionID) && t.Status == "completed"));
                Assert.Equal("completed", db.tblT_Transaction_BPJS.Single(p => p.TransactionID == bpjs).Status);
                // The electricity payload must hold a token from the receipt.
                Assert.NotNull((string)JObject.Parse(db.tblT_Transaction_Electricity.Single(p => p.TransactionID == electricity).StatusPayload)["receipt_key_format"]["electricity_token"]);
            }
        }

        // P9: a purchase Kudo reports failed is failed and its total goes back to the balance
        [Fact]
        public void SweepFailsAndRefundsAPurchaseKudoFailed()
        {
            string electricity, voucher, pulsa, uid;
            using (var db = Db())
            {
                // The wallet is never debited here, since Processed writes the rows without
                // touching the balance.
                uid = Wallet(db, 100000);
                electricity = Electricity(db, uid, "531000000009", "PLNPOSTPAID", 153500);
                voucher = Voucher(db, uid, Phone('1'), "GARENA33", 10500);
                pulsa = Pulsa(db, uid, Phone('9'), "TSEL5", 6500);
            }

            // Each order fails in a different way: the customer ends in 9, GARENA33, and the phone
            // ends in 9.
            V1<IListrik>("Listrik").checkPLNPrepaidStatusByElectricityID();
            V1<IVoucher>("Voucher").checkVoucherStatusByVoucherID();
            V3<IPulsaV3>("PulsaV3").checkPulsaStatusByPulsaID();

            using (var db = Db())
            {
                var failed = new[] { electricity, voucher, pulsa };
                Assert.Equal(3, db.tblT_Transaction.Count(t => failed.Contains(t.TransactionID) && t.Status == "failed"));
                Assert.Equal("failed", db.tblT_Transaction_Voucher.Single(p => p.TransactionID == voucher).Status);
                // Refunds add each total back: 100000 + 153500 + 10500 + 6500 = 270500.
                Assert.Equal(100000 + 153500 + 10500 + 6500, double.Parse(Secure.DecryptDB(db.tblM_User_Balance.Single(b => b.UserID == uid).Balance)));
                // One Refund history row per failed purchase.
                Assert.Equal(3, db.tblH_User_Balance.Count(h => h.UserID == uid && h.Type == "Refund"));
            }
        }

        // P9: a purchase Kudo cancels (a failed status with no data) is failed and refunded too;
        // while its refund cannot be made (no balance row yet) it stays "processed" for the next sweep
        [Fact]
        public void SweepFailsACancelledPurchaseAndRefundsItOnceItCan()
        {
            // No balance row exists yet for this user id, so the first round of sweeps cannot
            // refund.
            string uid = Guid.NewGuid().ToString();
            string[] rows;
            using (var db = Db()) rows = Cancelled(db, uid, 11500);
            var v1 = new Func<OutputModel>[]
            {
                V1<IPulsa>("Pulsa").checkPulsaStatusByPulsaID, V1<IPaketData>("PaketData").checkPaketDataStatusByPaketDataID,
                V1<IVoucher>("Voucher").checkVoucherStatusByVoucherID, V1<IListrik>("Listrik").checkPLNPrepaidStatusByElectricityID,
                V1<IBPJS>("BPJS").checkBPJSStatusBPJSID, V1<IPDAM>("PDAM").checkWaterStatusByWaterID
            };
            var v3 = new Func<OutputModel>[]
            {
                V3<IPulsaV3>("PulsaV3").checkPulsaStatusByPulsaID, V3<IPaketDataV3>("PaketDataV3").checkPaketDataStatusByPaketDataID,
                V3<IElectricityV3>("ElectricityV3").checkPLNPrepaidStatusByElectricityID, V3<IBPJSV3>("BPJSV3").checkBPJSStatusBPJSID
            };

            // All ten sweeps (six v1, four v3) must still report success while no balance row
            // exists, and all six purchases stay processed.
            Assert.All(v1.Concat(v3).Select(s => s()).ToList(), s => Assert.StartsWith("success : ", s.Message));
            using (var db = Db())
                Assert.Equal(6, db.tblT_Transaction.Count(t => rows.Contains(t.TransactionID) && t.Status == "processed"));

            // Passing uid creates the missing balance row for the user who owns the purchases.
            using (var db = Db()) Wallet(db, 100000, uid);
            // Only the v1 sweeps run the second time; together they cover all six products,
            // including voucher and water, which have no v3 sweep here.
            Assert.All(v1.Select(s => s()).ToList(), s => Assert.StartsWith("success : ", s.Message));
            using (var db = Db())
            {
                Assert.Equal(6, db.tblT_Transaction.Count(t => rows.Contains(t.TransactionID) && t.Status == "failed"));
                Assert.Equal("failed", db.tblT_Transaction_Water.Single(p => rows.Contains(p.TransactionID)).Status);
                // Six Refund rows, one for each cancelled purchase, so none is refunded twice
                // across the two rounds.
                Assert.Equal(6, db.tblH_User_Balance.Count(h => h.UserID == uid && h.Type == "Refund"));
            }
            // 100000 + 6 * 11500 = 169000.
            Assert.Equal(100000 + 6 * 11500, Balance(uid));
        }

        // P9: a purchase Kudo pays but whose status then is not success is left "processed" for the
        // sweep (ExternalProcess is in no contract: called in-process)
        [Fact]
        public void ExternalProcessLeavesAnUnconfirmedPaymentToTheSweep()
        {
            // ids become each row's PulsaID, and rows receives the TransactionIDs that Processed
            // returns.
            string[] ids = { "PUL-" + Guid.NewGuid(), "PUL-" + Guid.NewGuid() }, rows;
            using (var db = Db())
            {
                string uid = Wallet(db, 100000);
                // Product rows start "on process" with no Kudo order yet; ExternalProcess is given
                // their PulsaID.
                rows = ids.Select(p => Processed(db, uid, "PRD-PULSA", 11500, (t, id) => db.tblT_Transaction_Pulsa.Add(new tblT_Transaction_Pulsa
                { ID = id, TransactionID = t, PulsaID = p, UserID = uid, Phone = "0815" + Phone('1').Substring(4), Code = "ISAT10", Total = 11500, Status = "on process", DateCreated = DateTime.Now }))).ToArray();
            }

            // The v1 and v3 implementations each handle one of the two rows.
            var v1 = new Talberex.Int.Script.Service.Product.Pulsa().ExternalProcess(ids[0]);
            var v3 = new PulsaV3().ExternalProcess(ids[1]);

            Assert.Equal(new[] { "processed", "processed" }, new[] { v1.Status, v3.Status });
            using (var db = Db())
            {
                // The product rows began as "on process", so this count shows ExternalProcess
                // moved them on; their parents were written as processed and must stay that way.
                Assert.Equal(2, db.tblT_Transaction_Pulsa.Count(p => rows.Contains(p.TransactionID) && p.Status == "processed"));
                Assert.Equal(2, db.tblT_Transaction.Count(t => rows.Contains(t.TransactionID) && t.Status == "processed"));
            }
        }
    }
}
