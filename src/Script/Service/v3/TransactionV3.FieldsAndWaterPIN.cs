/*
 * Pays a water bill from a user's stored balance and reads back the saved provider payloads for
 * such a payment. The create path decrypts and parses the app request, runs fraud and
 * monthly-limit checks, and asks the PDAM helper for an inquiry. It then deducts the inquiry total
 * from the encrypted balance, saves the water, main and geolocation records, records a settlement,
 * and calls the provider's payment and status lookups, saving after each step. The detail path
 * finds the user's water record by its WaterID and rebuilds whichever payloads were stored. Both
 * paths fill the shared op field and return it, with Data encrypted for the app.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Sec;
using System;
using System.Globalization;
using System.Linq;
using System.Web;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// All water-path queries and SaveChanges calls go through db, so entities added or edited
        /// during one call are tracked by the same context and persisted together.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        private FraudManagementEntities dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD);
        /// <summary>
        /// op is a single instance shared by every method of this object; each path sets Status,
        /// Message and usually Data before returning it, and any field a path leaves unset keeps
        /// what an earlier call on the same instance stored.
        /// </summary>
        private OutputModel op = new OutputModel();
        private OutputPaginationModel opg = new OutputPaginationModel();
        /// <summary>
        /// ba records settlements and refunds; pd, the PDAM helper, handles the water inquiry,
        /// payment and status calls used below.
        /// </summary>
        private Balance ba = new Balance();
        private Talberex.Int.Script.Service.v3.Product.TopupV3 tup = new Talberex.Int.Script.Service.v3.Product.TopupV3();
        private Talberex.Int.Script.Service.Product.Pulsa pu = new Talberex.Int.Script.Service.Product.Pulsa();
        private Talberex.Int.Script.Service.Product.BPJS bp = new Talberex.Int.Script.Service.Product.BPJS();
        private Talberex.Int.Script.Service.Product.PaketData pa = new Talberex.Int.Script.Service.Product.PaketData();
        private Talberex.Int.Script.Service.Product.Voucher vo = new Talberex.Int.Script.Service.Product.Voucher();
        private Talberex.Int.Script.Service.Product.Listrik li = new Talberex.Int.Script.Service.Product.Listrik();
        private Talberex.Int.Script.Service.Product.PDAM pd = new Talberex.Int.Script.Service.Product.PDAM();

        public TransactionV3()
        {
        }

        #region Water
        /// <summary>
        /// Expects app-encrypted JSON of a tblT_Transaction_Water and returns op with Status
        /// failed, error, success, processed or created, or the inquiry's own output when the
        /// inquiry does not succeed.
        /// </summary>
        public OutputModel createTransactionWaterPIN(string data)
        {
            try
            {
                // Null or empty input returns a generic failure before any decryption or database
                // work.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;

                    return op;
                }
                // The deserialized object is the same entity later filled in and added to db, so
                // the client-supplied UserID, CustomerID and Code flow straight into the stored
                // row.
                data = Secure.DecryptAPP(data);
                tblT_Transaction_Water dt = JsonConvert.DeserializeObject<tblT_Transaction_Water>(data);

                // The geolocation is decoded from Hash up front but is only attached and saved
                // once a main transaction exists.
                tblT_Transaction_Geolocation dtGeo = decodeGeo(dt.Hash);
                // A true result means the user is blocked: fraudDetected is called and a failure
                // is returned before the balance is touched.
                if (checkTimeTransaction(dt.UserID))
                {
                    fraudDetected(dt.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;

                    return op;
                }

                // When the limit check fails, the message depends on whether the user has an
                // approved KYC row (isApproved == 1): without one, the Normal-tier count and
                // amount are quoted; with one, the Premium-tier amount.
                if(!checkTransactionLimit(dt.UserID))
                {
                    tblM_User_Balance_Limit dtLimitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    tblM_User_Balance_Limit dtLimitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();

                    if (db.tblM_User_KYC.Where(p => p.UserID == dt.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        // The id-ID culture with "{0:n}" groups with periods and uses a comma for
                        // decimals, so 10000000 renders as "10.000.000,00"; the Replace strips any
                        // "Rp" symbol.
                        op.Message = $"Anda hanya diperbolehkan melakukan {dtLimitNormal.MaxTransactionInTotal} transaksi atau tidak lebih dari IDR " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", dtLimitNormal.MaxTransaction).Replace("Rp", "") + $" per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", dtLimitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                // Case-insensitive match on the product name; a missing row gives a null
                // ProductID, which is passed on to createTransaction as is.
                string ProductID = db.tblM_Product.Where(p => p.Product.ToLower() == "water").Select(p => p.ProductID).FirstOrDefault();

                OutputModel opInquiry = pd.inquiryWaterInternal(dt.CustomerID, dt.Code);

                if(opInquiry.Status == "success")
                {
                    // opInquiry.Data holds JSON text, parsed into the inquiry model and
                    // re-serialized compactly as the stored InquiryPayload.
                    Talberex.Int.Model.PPOB.Kudo.InquiryModel dtInquiry = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.InquiryModel>(opInquiry.Data.ToString());
                    dt.InquiryPayload = JsonConvert.SerializeObject(dtInquiry, Newtonsoft.Json.Formatting.None);

                    tblM_Product_Water dtWater = db.tblM_Product_Water.Where(p => p.Code == dt.Code).FirstOrDefault();
                    tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == dt.UserID).FirstOrDefault();

                    // The amount charged is total_price + admin_fee; for example a balance of
                    // 100000 with total_price 50000 and admin_fee 2500 leaves 47500.
                    double OldBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                    double OldBalanceHold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));
                    double Balance = double.Parse(Secure.DecryptDB(userBalance.Balance)) - (dtInquiry.total_price + dtInquiry.admin_fee);

                    userBalance.Balance = Secure.EncryptDB(Balance.ToString());
                    // NewBalance is read back from the just-encrypted value so the settlement
                    // receives the figure as stored.
                    double NewBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                    // The reduced balance is set on the tracked entity before the sufficiency
                    // check, and is only persisted if the flow reaches a SaveChanges below.
                    userBalance.DateModified = DateTime.Now;

                    // A result of exactly zero is accepted; only a negative balance yields the
                    // not-enough message.
                    if (float.Parse(Secure.DecryptDB(userBalance.Balance)) >= 0)
                    {
                        // A null result from createTransaction ends the call with a creation
                        // failure.
                        tblT_Transaction dtTrans = createTransaction(dt.UserID, ProductID);

                        if (dtTrans != null)
                        {
                            dt.ID = Guid.NewGuid().ToString();
                            // The suffix comes from the seq_WaterID database sequence, padded to
                            // seven digits: 42 becomes "WAT-0000042", sent to the provider as
                            // "WAT0000042".
                            dt.WaterID = "WAT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WaterID").Single().ToString("0000000");
                            dt.TransactionID = dtTrans.TransactionID;
                            dt.CustomerID = dt.CustomerID;
                            // Both the customer price and Price take transaction_amount, PriceB2B
                            // takes partner_price, and Total matches exactly the amount deducted
                            // from the balance.
                            dt.PricePartnerToCustomer = dtInquiry.transaction_amount;
                            dt.Price = dtInquiry.transaction_amount;
                            dt.PriceB2B = dtInquiry.partner_price;
                            dt.AdminFeePartner = dtInquiry.admin_fee;
                            dt.AdminFee = dtInquiry.admin_fee;
                            dt.Total = dtInquiry.total_price + dtInquiry.admin_fee;
                            dt.UniqCode = 0;
                            dt.Status = "created";
                            dt.isPaid = 0;
                            dt.isActive = 1;
                            dt.DateCreated = DateTime.Now;
                            dt.DateModified = DateTime.Now;
                            dt.InquiryPayload = JsonConvert.SerializeObject(dtInquiry, Newtonsoft.Json.Formatting.None);

                            // add transaction water
                            db.tblT_Transaction_Water.Add(dt);

                            // add transaction main
                            dtTrans.Amount = dt.Price;
                            dtTrans.AdminFee = dt.AdminFee;
                            dtTrans.UniqCode = dt.UniqCode;
                            dtTrans.Total = dt.Total;
                            // The payment method is looked up by the name "BALANCE", compared
                            // case-insensitively.
                            dtTrans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                            // add geolocation
                            dtGeo.TransactionID = dtTrans.TransactionID;
                            dtGeo.DateCreated = DateTime.Now;

                            db.tblT_Transaction_Geolocation.Add(dtGeo);

                            // This save persists the water row, main transaction, geolocation and
                            // reduced balance together before the provider is asked to pay, so the
                            // charge is already recorded at payment time.
                            db.SaveChanges();

                            // The settlement receives the old balance, new balance and unchanged
                            // hold amount, with an empty string as the first argument.
                            ba.addSettlement("", dtTrans.TransactionID, OldBalance, NewBalance, OldBalanceHold);

                            OutputModel opPayment = pd.payWater(dt.CustomerID, dt.Code, dt.WaterID.Replace("-", ""));

                            // The provider's "processing" is stored as "processed"; "success" is
                            // stored unchanged, and the main transaction mirrors whichever status
                            // results.
                            if (opPayment.Status == "success" || opPayment.Status == "processing")
                            {
                                Talberex.Int.Model.PPOB.Kudo.PaymentBillingResponseModel dtPayment = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.PaymentBillingResponseModel>(opPayment.Data.ToString());
                                dt.PaymentPayload = JsonConvert.SerializeObject(dtPayment, Newtonsoft.Json.Formatting.None);

                                // add partnertransactionid
                                dt.PartnerTransactionID = dtPayment.transaction_id;
                                dt.DateModified = DateTime.Now;

                                if (opPayment.Status == "processing")
                                {
                                    dt.Status = "processed";
                                }
                                else
                                {
                                    dt.Status = opPayment.Status;
                                }

                                dtTrans.Status = dt.Status;

                                db.SaveChanges();

                                // The status lookup uses the provider's transaction ID; on success
                                // its payload is stored and the caller gets success, otherwise the
                                // caller gets processed while the stored status stays as set
                                // above.
                                OutputModel opPaymentStatus = pd.checkWaterStatusByTransactionID(dt.PartnerTransactionID);

                                if (opPaymentStatus.Status == "success")
                                {
                                    Talberex.Int.Model.PPOB.Kudo.Response.StatusPDAMResponseModel dtStatus = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusPDAMResponseModel>(opPaymentStatus.Data.ToString());
                                    dt.StatusPayload = JsonConvert.SerializeObject(dtStatus, Formatting.None);

                                    // update status
                                    db.SaveChanges();

                                    op.Status = "success";
                                    op.Message = "Success pay your water transaction.";
                                }
                                else
                                {
                                    op.Status = "processed";
                                    op.Message = "Success processing your water transaction.";
                                }
                            }
                            else if (opPayment.Status == "failed" || opPayment.Status == "error")
                            {
                                // On failed or error the balance is refunded through ba, then both
                                // records are marked failed with the provider's message and saved.
                                ba.refundBalance(dt.UserID, dt.TransactionID);

                                dt.Status = "failed";
                                dtTrans.Status = dt.Status;

                                dt.StatusMessage = opPayment.Message;
                                dtTrans.StatusMessage = dt.StatusMessage;

                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = opPayment.Message;
                            }
                            else
                            {
                                // Any other payment status leaves both records as created with the
                                // deduction in place.
                                op.Status = "created";
                                op.Message = "Success created your water transaction.";
                            }

                            // The response is the view row for this transaction, serialized and
                            // encrypted with the app key.
                            vw_Transaction_Water dtView = db.vw_Transaction_Water.Where(p => p.TransactionID == dt.TransactionID).FirstOrDefault();

                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(dtView, Formatting.None));


                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your water transaction.";
                            op.Data = null;
                        }
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                }
                else
                {
                    return opInquiry;
                }
            }
            catch (Exception ex)
            {
                // Any exception yields status error with its message; anything already saved
                // before the exception remains in the database.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }

        /// <summary>
        /// Expects app-encrypted JSON whose ID field carries a WaterID; matching on UserID as well
        /// restricts the lookup to that user's own records.
        /// </summary>
        public OutputModel getTransactionWaterDetail(string data)
        {
            try
            {
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;

                    return op;
                }

                data = Secure.DecryptAPP(data);
                tblT_Transaction_Water dt = JsonConvert.DeserializeObject<tblT_Transaction_Water>(data);
                tblT_Transaction_Water dtTrans = db.tblT_Transaction_Water.Where(p => p.WaterID == dt.ID && p.UserID == dt.UserID).FirstOrDefault();

                if (dtTrans != null)
                {
                    // Status is always copied, while each payload is parsed only when its column
                    // is non-null, so a created-only transaction returns just the inquiry part.
                    Talberex.Int.Model.PPOB.Kudo.PayloadStatusModel dtPayload = new Talberex.Int.Model.PPOB.Kudo.PayloadStatusModel();
                    dtPayload.Status = dtTrans.Status;

                    if (dtTrans.InquiryPayload != null)
                    {
                        dtPayload.InquiryModel = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.InquiryModel>(dtTrans.InquiryPayload);
                    }

                    if (dtTrans.PaymentPayload != null)
                    {
                        dtPayload.PaymentModel = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.PaymentBillingResponseModel>(dtTrans.PaymentPayload);
                    }

                    if (dtTrans.StatusPayload != null)
                    {
                        dtPayload.StatusReceiptModel = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusPDAMResponseModel>(dtTrans.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(dtPayload, Formatting.None));

                    op.Status = "success";
                }
                else
                {
                    // This branch leaves op.Data unchanged.
                    op.Message = "No  transaction detail";
                    op.Status = "failed";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        #endregion Water
    }
}
