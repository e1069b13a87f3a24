/*
 * Handles three requests that each take an encrypted JSON string, pass it through
 * Secure.DecryptAPP, deserialize it, and write a status, message and data into op before returning
 * it. The two create methods share one sequence. They decode geolocation from the Hash, then check
 * the password, the transaction timing and the monthly limit. They deduct the price plus admin fee
 * from the user's balance, create a parent tblT_Transaction, save the detail and geolocation rows,
 * and pass the before and after balances to ba.addSettlement. They then call the partner payment,
 * followed by a status query. The BPJS path runs an inquiry first and takes its amounts from the
 * inquiry result, while the pulsa path takes them from the product row. The detail method reads
 * back the stored inquiry, payment and status payloads of one pulsa row.
 */
using Newtonsoft.Json;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Sec;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// The guards run in a fixed order, and each one returns early: empty input, wrong
        /// password, timing check, then monthly limit. The balance is only read and changed after
        /// all of them pass.
        /// </summary>
        public OutputModel createTransactionPulsaPIN(string data)
        {
            try
            {
                // Null and empty input are rejected before decryption, with a generic message and
                // null data.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;

                    return op;
                }

                data = Secure.DecryptAPP(data);

                tblT_Transaction_Pulsa trx = JsonConvert.DeserializeObject<tblT_Transaction_Pulsa>(data);
                // The request's Hash is decoded into a geolocation row. Its PW field supplies the
                // password checked next, and the same object is later saved against the new
                // transaction.
                tblT_Transaction_Geolocation geo = decodeGeo(trx.Hash);

                if (!checkPassword(trx.UserID, geo.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;

                    return op;
                }

                // A true result from checkTimeTransaction stops the request: fraudDetected is
                // called for the user, and the reply asks the user to contact Admin.
                if (checkTimeTransaction(trx.UserID))
                {
                    fraudDetected(trx.UserID);
                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;

                    return op;
                }

                // When the limit check fails, the message depends on whether the user has a KYC
                // row with isApproved == 1. Without one, the Normal count and amount are quoted;
                // with one, the Premium monthly amount is quoted.
                if (!checkTransactionLimit(trx.UserID))
                {
                    var normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();

                    if(db.tblM_User_KYC.Where(p => p.UserID == trx.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        // The id-ID culture with the n format groups thousands with dots and uses
                        // a comma decimal, so a MaxTransaction of 10000000 prints as
                        // 10.000.000,00.
                        op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + String.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + String.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                // The product id for the parent transaction is found by a case-insensitive match
                // on the product name "pulsa".
                var pid = db.tblM_Product.Where(p => p.Product.ToLower() == "pulsa").Select(p => p.ProductID).FirstOrDefault();

                // The price and fees come from the product row matched by the requested Code. The
                // values the client sent in those fields are overwritten further down.
                tblM_Product_Pulsa prd = db.tblM_Product_Pulsa.Where(p => p.Code == trx.Code).FirstOrDefault();

                // Balance and BalanceHold are decrypted with Secure.DecryptDB and parsed as
                // doubles. prev and prevHold capture them before the deduction, and together with
                // cur they are handed to ba.addSettlement once the transaction is saved.
                tblM_User_Balance mb = db.tblM_User_Balance.Where(p => p.UserID == trx.UserID).FirstOrDefault();
                // Utk Transaction Settlement
                double prev = double.Parse(Secure.DecryptDB(mb.Balance));
                double prevHold = double.Parse(Secure.DecryptDB(mb.BalanceHold));

                // The deduction is price plus admin fee. For example, a balance of 100000 with
                // Price 10000 and AdminFee 1500 gives 88500, which is re-encrypted into mb.Balance
                // and read back as cur.
                double newBalance = double.Parse(Secure.DecryptDB(mb.Balance)) - (double)(prd.Price + prd.AdminFee);
                mb.Balance = Secure.EncryptDB(newBalance.ToString());
                double cur = double.Parse(Secure.DecryptDB(mb.Balance));
                
                mb.DateModified = DateTime.Now;

                // The sufficiency test runs on the balance after the deduction. A balance of 10000
                // against Price 10000 and AdminFee 1500 gives -1500 and is refused, while an exact
                // match leaving 0 goes through.
                if (float.Parse(Secure.DecryptDB(mb.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    // A null result from createTransaction is reported as a failed creation.
                    // Otherwise its TransactionID links the pulsa row, the geolocation row and the
                    // settlement call.
                    tblT_Transaction t = createTransaction(trx.UserID, pid);
                    if (t != null)
                    {
                        trx.ID = Guid.NewGuid().ToString();
                        // PulsaID takes the next value of seq_PulsaID padded to seven digits, so
                        // 42 becomes PUL-0000042. The hyphen is stripped before the id goes to
                        // pu.payPulsa, which then receives PUL0000042.
                        trx.PulsaID = "PUL-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PulsaID").Single().ToString("0000000");
                        trx.TransactionID = t.TransactionID;
                        trx.Phone = trx.Phone;
                        trx.TypeID = prd.TypeID;
                        trx.PricePartnerToCustomer = prd.PricePartnerToCustomer;
                        trx.Price = prd.Price;
                        trx.PriceB2B = prd.PriceB2B;
                        trx.AdminFeePartner = prd.AdminFeePartner;
                        trx.AdminFee = prd.AdminFee;
                        // Total is price plus admin fee, the same amount deducted from the balance
                        // above, and UniqCode is fixed at 0 on both rows.
                        trx.Total = prd.Price + prd.AdminFee;
                        trx.UniqCode = 0;
                        trx.Status = "created";
                        trx.isPaid = 0;
                        trx.isActive = 1;
                        trx.DateCreated = DateTime.Now;
                        trx.DateModified = DateTime.Now;

                        db.tblT_Transaction_Pulsa.Add(trx);

                        t.Amount = prd.Price;
                        t.AdminFee = prd.AdminFee;
                        t.UniqCode = trx.UniqCode;
                        t.Total = prd.Price + prd.AdminFee;
                        // The payment method is the one whose name is BALANCE in any letter case.
                        t.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        
                        geo.TransactionID = t.TransactionID;
                        geo.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geo);
                        // The pending changes, including the pulsa and geolocation rows added
                        // above, are saved before any partner call is made.
                        db.SaveChanges();

                        ba.addSettlement("", t.TransactionID, prev, cur, prevHold);

                        // The partner status decides the outcome. Success or processing is
                        // recorded with its payload, failed or error leads to a refund, and any
                        // other status leaves the transaction as created.
                        var opPayment = pu.payPulsa(trx.Phone, trx.Code, trx.PulsaID.Replace("-", ""));
                        if (opPayment.Status == "success" || opPayment.Status == "processing")
                        {
                            // opPayment.Data is turned into text with ToString and parsed as
                            // PaymentBillingResponseModel. Its transaction_id is kept as
                            // PartnerTransactionID for the status query below.
                            PaymentBillingResponseModel pbr = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(opPayment.Data.ToString());
                            trx.PaymentPayload = JsonConvert.SerializeObject(pbr);
                            trx.PartnerTransactionID = pbr.transaction_id;
                            trx.DateModified = DateTime.Now;
                            
                            // A partner status of processing is stored as processed, and success
                            // is stored as it is. The parent transaction then mirrors the detail
                            // row's status.
                            if(opPayment.Status == "processing")
                                trx.Status = "processed";
                            else
                                trx.Status = opPayment.Status;

                            t.Status = trx.Status;

                            db.SaveChanges();

                            // A status query runs right after payment. Only a success result
                            // stores the status payload and reports success, so a payment that was
                            // processing can still be reported as success here. Any other result
                            // reports processed.
                            var opPaymentStatus = pu.checkPulsaStatusByTransactionID(trx.PartnerTransactionID);
                            if(opPaymentStatus.Status == "success")
                            {
                                StatusAirtimeResponseModel sap = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(opPaymentStatus.Data.ToString());
                                trx.StatusPayload = JsonConvert.SerializeObject(sap);
                                db.SaveChanges();

                                op.Status = "success";
                                op.Message = "Success pulsa transaction.";
                            }
                            else
                            {
                                op.Status = "processed";
                                op.Message = "Success processing your pulsa transaction.";
                            }
                           
                        }
                        else if(opPayment.Status == "failed" || opPayment.Status == "error")
                        {
                            // ba.refundBalance is called with the user and transaction ids. Then
                            // the failed status and the partner message are saved on both the
                            // detail and parent rows, and that message is passed back to the
                            // caller.
                            ba.refundBalance(trx.UserID, trx.TransactionID);

                            trx.Status = "failed";
                            t.Status = trx.Status;
                            trx.StatusMessage = opPayment.Message;
                            t.StatusMessage = trx.StatusMessage;
                            
                            db.SaveChanges();
                            
                            op.Status = "failed";
                            op.Message = opPayment.Message;
                        }
                        else
                        {
                            // Any partner status other than success, processing, failed or error
                            // leaves the rows as created and skips the status query.
                            op.Status = "created";
                            op.Message = "Success created your pulsa transaction.";
                        }

                        // Every path that got a parent transaction returns its view row,
                        // serialized and passed through Secure.EncryptAPP, whatever the partner
                        // outcome was.
                        var sq = db.vw_Transaction_Pulsa.Where(p => p.TransactionID == trx.TransactionID).FirstOrDefault();
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(sq));
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your pulsa transaction.";
                        op.Data = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the steps above is reported with status error and the
                // exception's message.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }

        public OutputModel getTransactionPulsaDetail(string data)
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

                tblT_Transaction_Pulsa trx = JsonConvert.DeserializeObject<tblT_Transaction_Pulsa>(data);

                // The lookup compares the stored PulsaID with the request's ID field and also
                // requires the same UserID. A caller therefore sends the PUL- identifier in ID and
                // only gets rows belonging to that user.
                var pul = db.tblT_Transaction_Pulsa.Where(p => p.PulsaID == trx.ID && p.UserID == trx.UserID).FirstOrDefault();
                if(pul != null)
                {
                    // Each payload column is deserialized only when present. A pulsa row still in
                    // created status therefore returns just its Status, with the models left null.
                    PayloadStatusModel pr = new PayloadStatusModel();
                    pr.Status = pul.Status;

                    if(pul.InquiryPayload != null)
                    {
                        pr.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(pul.InquiryPayload);
                    }

                    if (pul.PaymentPayload != null)
                    {
                        pr.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pul.PaymentPayload);
                    }

                    if (pul.StatusPayload != null)
                    {
                        pr.StatusReceiptModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(pul.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    // The assembled model is serialized and passed through Secure.EncryptAPP,
                    // matching the encrypted form of the incoming request.
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pr));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No  transaction detail";
                    op.Status = "failed";
                }

            }
            catch(Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel createTransactionBPJS(string data)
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

                tblT_Transaction_BPJS trx = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(data);
                // The same guard order as the pulsa path applies: geolocation hash, password,
                // timing check, then monthly limit, each returning early.
                tblT_Transaction_Geolocation geo = decodeGeo(trx.Hash);

                if (!checkPassword(trx.UserID, geo.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;

                    return op;
                }

                if (checkTimeTransaction(trx.UserID))
                {
                    fraudDetected(trx.UserID);
                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;

                    return op;
                }

                if (!checkTransactionLimit(trx.UserID))
                {
                    var normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();

                    if (db.tblM_User_KYC.Where(p => p.UserID == trx.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + String.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + String.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                // Unlike the pulsa path, the amounts come from a live inquiry for the CustomerID
                // and Code. A non-success inquiry result is returned to the caller unchanged.
                var pid = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();

                OutputModel opInquiry = bp.inquiryBPJSInternal(trx.CustomerID, trx.Code);
                if(opInquiry.Status == "success")
                {
                    InquiryModel ivm = JsonConvert.DeserializeObject<InquiryModel>(opInquiry.Data.ToString());
                    trx.InquiryPayload = JsonConvert.SerializeObject(ivm);

                    tblM_Product_BPJS prd = db.tblM_Product_BPJS.Where(p => p.Code == trx.Code).FirstOrDefault();

                    tblM_User_Balance mb = db.tblM_User_Balance.Where(p => p.UserID == trx.UserID).FirstOrDefault();
                    // Utk Transaction Settlement
                    double prev = double.Parse(Secure.DecryptDB(mb.Balance));
                    double prevHold = double.Parse(Secure.DecryptDB(mb.BalanceHold));

                    // The deduction is total_price plus admin_fee from the inquiry. For a
                    // total_price of 150000 and an admin_fee of 2500, 152500 is taken from the
                    // balance.
                    double newBalance = double.Parse(Secure.DecryptDB(mb.Balance)) - (ivm.total_price + ivm.admin_fee);
                    mb.Balance = Secure.EncryptDB(newBalance.ToString());
                    double cur = double.Parse(Secure.DecryptDB(mb.Balance));

                    mb.DateModified = DateTime.Now;

                    if (float.Parse(Secure.DecryptDB(mb.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        tblT_Transaction t = createTransaction(trx.UserID, pid);
                        if (t != null)
                        {
                            trx.ID = Guid.NewGuid().ToString();
                            // BPJSID uses seq_BPJSID with the same seven-digit padding, so 7
                            // becomes BPJ-0000007 and is sent to bp.payBPJS as BPJ0000007.
                            trx.BPJSID = "BPJ-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_BPJSID").Single().ToString("0000000");
                            trx.TransactionID = t.TransactionID;
                            trx.CustomerID = trx.CustomerID;
                            // Price and PricePartnerToCustomer take transaction_amount, while
                            // Total is total_price plus admin_fee. Total therefore equals the
                            // amount deducted from the balance.
                            trx.PricePartnerToCustomer = ivm.transaction_amount;
                            trx.Price = ivm.transaction_amount;
                            trx.PriceB2B = ivm.partner_price;
                            trx.AdminFeePartner = ivm.admin_fee;
                            trx.AdminFee = ivm.admin_fee;
                            trx.Total = (double?)ivm.total_price + (double?)ivm.admin_fee;
                            trx.UniqCode = 0;
                            trx.Status = "created";
                            trx.isPaid = 0;
                            trx.isActive = 1;
                            trx.DateCreated = DateTime.Now;
                            trx.DateModified = DateTime.Now;
                            trx.InquiryPayload = JsonConvert.SerializeObject(ivm);

                            db.tblT_Transaction_BPJS.Add(trx);

                            // The parent transaction copies its amounts from the detail row, so
                            // its Total is the same inquiry-based sum.
                            t.Amount = trx.Price;
                            t.AdminFee = trx.AdminFee;
                            t.UniqCode = trx.UniqCode;
                            t.Total = trx.Total;
                            t.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();


                            geo.TransactionID = t.TransactionID;
                            geo.DateCreated = DateTime.Now;
                            db.tblT_Transaction_Geolocation.Add(geo);
                            db.SaveChanges();

                            ba.addSettlement("", t.TransactionID, prev, cur, prevHold);

                            // Outcome handling mirrors the pulsa path. Success or processing
                            // records the payment payload and runs a status query, failed or error
                            // calls ba.refundBalance, and any other status leaves both rows
                            // created.
                            var opPayment = bp.payBPJS(trx.CustomerID, trx.Code, trx.BPJSID.Replace("-", ""));
                            if (opPayment.Status == "success" || opPayment.Status == "processing")
                            {
                                PaymentBillingResponseModel pbr = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(opPayment.Data.ToString());
                                trx.PaymentPayload = JsonConvert.SerializeObject(pbr);
                                trx.PartnerTransactionID = pbr.transaction_id;
                                trx.DateModified = DateTime.Now;

                                if (opPayment.Status == "processing")
                                    trx.Status = "processed";
                                else
                                    trx.Status = opPayment.Status;

                                t.Status = trx.Status;

                                db.SaveChanges();

                                var opPaymentStatus = bp.checkBPJSStatusByTransactionID(trx.PartnerTransactionID);
                                if (opPaymentStatus.Status == "success")
                                {
                                    // The status result is parsed as StatusBPJSResponseModel and
                                    // is stored in StatusPayload only when the query reports
                                    // success.
                                    StatusBPJSResponseModel spr = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(opPaymentStatus.Data.ToString());
                                    trx.StatusPayload = JsonConvert.SerializeObject(spr);
                                    db.SaveChanges();

                                    op.Status = "success";
                                    op.Message = "Success pay your bpjs transaction.";
                                }
                                else
                                {
                                    op.Status = "processed";
                                    op.Message = "Success processing your bpjs transaction.";
                                }

                            }
                            else if (opPayment.Status == "failed" || opPayment.Status == "error")
                            {
                                ba.refundBalance(trx.UserID, trx.TransactionID);

                                trx.Status = "failed";
                                t.Status = trx.Status;
                                trx.StatusMessage = opPayment.Message;
                                t.StatusMessage = trx.StatusMessage;

                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = opPayment.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your bpjs transaction.";
                            }

                            var sq = db.vw_Transaction_BPJS.Where(p => p.TransactionID == trx.TransactionID).FirstOrDefault();
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(sq));
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your bpjs transaction.";
                            op.Data = null;
                        }

                    }
                }
                else
                {
                    // The inquiry's own OutputModel is returned, so its status and message reach
                    // the caller, and the balance has not been read or changed at this point.
                    return opInquiry;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the steps above is reported with status error and the
                // exception's message, with null data.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }
    }
}
