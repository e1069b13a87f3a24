/*
 * Handles two purchases paid from a user's stored balance, data packages and vouchers, plus a
 * lookup of one data package purchase's stored payloads. Each create method decrypts and
 * deserializes the request. It then checks the password carried in the geolocation hash, the time
 * check and the monthly limit. Next it deducts price plus admin fee from the decrypted balance,
 * and only when the result is not negative does it record the transaction, geolocation and
 * settlement before calling the partner. The partner's reply sets the stored status and triggers a
 * refund on failure, and a view row is returned encrypted. All three methods answer through op's
 * Status, Message and Data, and turn any exception into status "error".
 */
using Newtonsoft.Json;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using System;
using System.Globalization;
using System.Linq;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// Creates a data package purchase paid from balance. It returns early with "failed" on
        /// empty input, a wrong password, the time check or the limit check. Otherwise the balance
        /// is deducted and the partner reply decides between the "success", "processed", "failed"
        /// and "created" outcomes.
        /// </summary>
        public OutputModel createTransactionPaketDataPIN(string data)
        {
            try
            {
                // Null or empty input stops here with the generic message, before any decryption
                // or parsing is tried.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // The request arrives encrypted and must decrypt to JSON for a
                // tblT_Transaction_PaketData. Its Hash is decoded by decodeGeo into the
                // geolocation row, which also carries the PW checked next and is stored later with
                // the transaction.
                data = Sec.Secure.DecryptAPP(data);
                tblT_Transaction_PaketData trPaketData = JsonConvert.DeserializeObject<tblT_Transaction_PaketData>(data);
                tblT_Transaction_Geolocation geo = decodeGeo(trPaketData.Hash);

                //check PIN
                if (!checkPassword(trPaketData.UserID, geo.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                //check time fraud
                if (checkTimeTransaction(trPaketData.UserID))
                {
                    // When checkTimeTransaction returns true, fraudDetected is called for the user
                    // before the rejection is returned, and no balance or product data is touched.
                    fraudDetected(trPaketData.UserID);
                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                //check transaction limit
                if (!checkTransactionLimit(trPaketData.UserID))
                {
                    // Both limit rows are read, but only one is used. It is chosen by whether the
                    // user has a tblM_User_KYC row with isApproved == 1: without one, the message
                    // quotes the Normal row's transaction count and amount; with one, the Premium
                    // amount.
                    var normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();

                    if (db.tblM_User_KYC.Where(p => p.UserID == trPaketData.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        // With the id-ID culture the n format groups thousands with dots and uses
                        // a comma for decimals, so a MaxTransaction of 5000000 is shown as
                        // 5.000.000,00.
                        op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + String.Format(new CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }  
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + String.Format(new CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }
                        
                    // Both limit messages return here, before any product lookup or balance
                    // change.
                    return op;
                }

                //get product type
                var productID = db.tblM_Product.Where(p => p.Product.ToLower() == "paket data").Select(p => p.ProductID).FirstOrDefault();

                //get product
                var pr = db.tblM_Product_PaketData.Where(p => p.Code == trPaketData.Code).FirstOrDefault();

                //Payment with balance
                //get source balance
                var srcBalance = db.tblM_User_Balance.Where(p => p.UserID == trPaketData.UserID).FirstOrDefault();
                // The product type ID and the product row were matched above, by lower-cased name
                // and by the request's Code. The stored Balance and BalanceHold are encrypted
                // strings; they are decrypted and parsed so the values from before the purchase
                // can be passed to addSettlement later.
                double balance = double.Parse(Sec.Secure.DecryptDB(srcBalance.Balance)); //balance sebelumnya                
                double balanceHold = double.Parse(Sec.Secure.DecryptDB(srcBalance.BalanceHold));                
                // New balance = old balance − (Price + AdminFee), encrypted back into srcBalance.
                // For example, a balance of 50000 with Price 45000 and AdminFee 1500 becomes 3500.
                srcBalance.Balance = Sec.Secure.EncryptDB((double.Parse(Sec.Secure.DecryptDB(srcBalance.Balance)) - (pr.Price.Value + pr.AdminFee.Value)).ToString()); //balance baru
                double balanceAfter = double.Parse(Sec.Secure.DecryptDB(srcBalance.Balance));
                srcBalance.DateModified = DateTime.Now;

                // The check runs on the already deducted value. With 40000 against a 46500 total
                // the result is −6500, so the method answers "Your amount is not enough to pay"
                // and creates no transaction.
                if (float.Parse(Sec.Secure.DecryptDB(srcBalance.Balance)) >= 0)
                {
                    //create transaction
                    var trans = createTransaction(trPaketData.UserID, productID);
                    // When createTransaction returns null, no purchase row is added and "failed"
                    // is returned.
                    if (trans != null)
                    {
                        trPaketData.ID = Guid.NewGuid().ToString();
                        // PaketDataID uses the next value of seq_PaketDataID padded to seven
                        // digits, so 42 becomes "PDT-0000042". The hyphen is stripped to
                        // "PDT0000042" when it is sent to payPaketData.
                        trPaketData.PaketDataID = "PDT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PaketDataID").Single().ToString("0000000");
                        trPaketData.TransactionID = trans.TransactionID;
                        trPaketData.Phone = trPaketData.Phone;
                        // Prices and fees are copied from the product row, not taken from the
                        // request.
                        trPaketData.PricePartnerToCustomer = pr.PricePartnerToCustomer;
                        trPaketData.Price = pr.Price;
                        trPaketData.PriceB2B = pr.PriceB2B;
                        trPaketData.AdminFeePartner = pr.AdminFeePartner;
                        // UniqCode is fixed at 0 here and copied to the transaction below.
                        trPaketData.UniqCode = 0;
                        trPaketData.AdminFee = pr.AdminFee;
                        // Total is Price + AdminFee, the same sum deducted from the balance, e.g.
                        // 45000 + 1500 = 46500.
                        trPaketData.Total = pr.Price + pr.AdminFee;
                        trPaketData.Status = "created";
                        trPaketData.isPaid = 0;
                        trPaketData.isActive = 1;
                        trPaketData.DateCreated = DateTime.Now;
                        trPaketData.DateModified = DateTime.Now;
                        db.tblT_Transaction_PaketData.Add(trPaketData);

                        //update transaction
                        trans.Amount = trPaketData.Price;
                        trans.AdminFee = trPaketData.AdminFee;
                        trans.UniqCode = trPaketData.UniqCode;
                        trans.Total = trPaketData.Total;
                        // The payment method is the tblM_Payment_Method row named BALANCE,
                        // ignoring case. If none exists, FirstOrDefault yields the type's default
                        // value.
                        trans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        //insert geo
                        geo.TransactionID = trans.TransactionID;
                        geo.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geo);

                        // This save stores the deducted balance, the new purchase row, the
                        // transaction amounts and the geolocation. It runs before addSettlement
                        // and the partner call, so these stay stored even if a later step throws
                        // and the catch returns "error".
                        db.SaveChanges();

                        //create settlement
                        ba.addSettlement("", trans.TransactionID, balance, balanceAfter,balanceHold);


                        //execute process to base              
                        var exec = pa.payPaketData(trPaketData.Phone, trPaketData.Code, trPaketData.PaketDataID.Replace("-", ""));

                        // "success" and "processing" both count as accepted. The partner's Data is
                        // read as a PaymentBillingResponseModel whose transaction_id becomes
                        // PartnerTransactionID, which the status lookup below needs.
                        if (exec.Status == "success" || exec.Status == "processing")
                        {
                            PaymentBillingResponseModel pbr = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(exec.Data.ToString());
                            trPaketData.PaymentPayload = JsonConvert.SerializeObject(pbr, Formatting.None);
                            trPaketData.PartnerTransactionID = pbr.transaction_id;
                            trPaketData.DateModified = DateTime.Now;

                            // "processing" is stored as "processed" and "success" is stored
                            // unchanged; the parent transaction takes the same status.
                            if (exec.Status == "processing") { trPaketData.Status = "processed"; } else { trPaketData.Status = exec.Status; }
                            trans.Status = trPaketData.Status;
                            
                            db.SaveChanges();

                            //get detail status
                            var detail = pa.checkPaketDataStatusByTransactionID(trPaketData.PartnerTransactionID);

                            // Only a "success" from checkPaketDataStatusByTransactionID stores the
                            // status payload and reports success. Any other answer reports
                            // "processed" to the caller, even when the stored status is already
                            // "success" from the payment call.
                            if (detail.Status == "success")
                            {
                                //parse result to object
                                StatusAirtimeResponseModel sar = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(detail.Data.ToString());
                                trPaketData.StatusPayload = JsonConvert.SerializeObject(sar, Formatting.None);
                                db.SaveChanges();

                                op.Status = "success";                               
                                op.Message = "Success paket data transaction.";
                            }
                            else
                            {
                                op.Status = "processed";
                                op.Message = "Success processing your paket data transaction.";
                            }
                        }
                        else if (exec.Status == "failed" || exec.Status == "error")
                        {
                            //refund saldo
                            ba.refundBalance(trPaketData.UserID, trPaketData.TransactionID);

                            // For a failed or error reply, refundBalance runs first with the user
                            // and transaction IDs. Then both records take "failed" and the
                            // partner's message, which is also returned to the caller.
                            trPaketData.Status = "failed";
                            trans.Status = trPaketData.Status;
                            trPaketData.StatusMessage = exec.Message;
                            trans.StatusMessage = trPaketData.StatusMessage; db.SaveChanges();

                            op.Status = "failed";
                            op.Message = exec.Message;
                        }
                        else
                        {
                            // Any other partner status leaves both stored records at "created" and
                            // reports "created".
                            op.Status = "created";
                            op.Message = "Success created your paket data transaction.";
                        }

                        // The returned data is the vw_Transaction_PaketData row for this
                        // TransactionID, read after the saves, then serialized and encrypted with
                        // EncryptAPP. The success, processed, failed and created outcomes all
                        // return it.
                        var obj = db.vw_Transaction_PaketData.Where(p => p.TransactionID == trPaketData.TransactionID).FirstOrDefault();
                        op.Data = Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(obj, Formatting.None));
                    }

                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your paket data transaction.";
                        op.Data = null;
                    }
                } else
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing product or balance row, becomes
                // status "error" with the exception text. Changes made after the last SaveChanges
                // are not saved by this method.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }

        /// <summary>
        /// Returns the status and the stored inquiry, payment and status payloads of one data
        /// package purchase, encrypted the same way as the create responses.
        /// </summary>
        public OutputModel getTransactionPaketDataDetail(string data)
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

                data = Sec.Secure.DecryptAPP(data);
                tblT_Transaction_PaketData input = JsonConvert.DeserializeObject<tblT_Transaction_PaketData>(data);

                //check
                var detail = db.tblT_Transaction_PaketData.Where(p => p.PaketDataID == input.ID && p.UserID == input.UserID).FirstOrDefault();
                // The lookup compares the stored PaketDataID (such as "PDT-0000042") with the
                // request's ID field and also requires UserID to match.
                if(detail != null)
                {
                    PayloadStatusModel result = new PayloadStatusModel();
                    result.Status = detail.Status;
                    // Each payload is deserialized only when present, and missing ones stay null
                    // in the result. The status payload is read as StatusAirtimeResponseModel, the
                    // type createTransactionPaketDataPIN stores.
                    if (detail.InquiryPayload != null) { result.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(detail.InquiryPayload); }
                    if (detail.PaymentPayload != null) { result.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(detail.PaymentPayload); }
                    if (detail.StatusPayload != null) { result.StatusReceiptModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(detail.StatusPayload); }

                    op.Message = "Success get transaction detail";
                    op.Data = Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(result, Formatting.None));
                    op.Status = "success";
                } else
                {
                    // A purchase that does not match gives "failed", and this path sets no Data.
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

        /// <summary>
        /// The voucher version of createTransactionPaketDataPIN runs the same checks, deduction,
        /// saves and partner handling. It uses tblM_Product_Voucher, the seq_VoucherID sequence,
        /// the "VOU-" prefix and payVoucher instead.
        /// </summary>
        public OutputModel createTransactionVoucher(string data)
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

                data = Sec.Secure.DecryptAPP(data);
                tblT_Transaction_Voucher trVoucher = JsonConvert.DeserializeObject<tblT_Transaction_Voucher>(data);
                // The geolocation decoded from Hash carries the PW checked against the user before
                // the time and limit checks.
                tblT_Transaction_Geolocation geo = decodeGeo(trVoucher.Hash);

                //check PIN
                if (!checkPassword(trVoucher.UserID, geo.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                //check time fraud
                if (checkTimeTransaction(trVoucher.UserID))
                {
                    fraudDetected(trVoucher.UserID);
                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                //check transaction limit
                if (!checkTransactionLimit(trVoucher.UserID))
                {
                    //transaction limit is less than current + new transaction
                    var normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    // As in the data package flow, an approved KYC record selects the Premium
                    // message and its absence the Normal one.
                    var premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();

                    if (db.tblM_User_KYC.Where(p => p.UserID == trVoucher.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + String.Format(new CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + String.Format(new CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }                        

                    return op;
                }

                //get product type
                var productID = db.tblM_Product.Where(p => p.Product.ToLower() == "voucher").Select(p => p.ProductID).FirstOrDefault();

                //get product
                var pr = db.tblM_Product_Voucher.Where(p => p.Code == trVoucher.Code).FirstOrDefault();

                //Payment with balance
                //get source balance
                var srcBalance = db.tblM_User_Balance.Where(p => p.UserID == trVoucher.UserID).FirstOrDefault();
                double balance = double.Parse(Sec.Secure.DecryptDB(srcBalance.Balance));
                double balanceHold = double.Parse(Sec.Secure.DecryptDB(srcBalance.BalanceHold));
                // Same deduction from the voucher product: Price 20000 and AdminFee 1000 taken
                // from 25000 leave 4000, which passes the non-negative check below.
                srcBalance.Balance = Sec.Secure.EncryptDB((double.Parse(Sec.Secure.DecryptDB(srcBalance.Balance)) - (pr.Price.Value + pr.AdminFee.Value)).ToString()); //get AdminFee from tblM_Product_Voucher
                double balanceAfter = double.Parse(Sec.Secure.DecryptDB(srcBalance.Balance));
                srcBalance.DateModified = DateTime.Now;

                if (float.Parse(Sec.Secure.DecryptDB(srcBalance.Balance)) >= 0)
                {
                    //create transaction
                    var trans = createTransaction(trVoucher.UserID, productID);
                    if (trans != null)
                    {
                        //insert data tblT_Transaction_Voucher
                        trVoucher.ID = Guid.NewGuid().ToString();
                        // A sequence value of 7 gives "VOU-0000007", sent to payVoucher as
                        // "VOU0000007".
                        trVoucher.VoucherID = "VOU-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_VoucherID").Single().ToString("0000000");
                        trVoucher.TransactionID = trans.TransactionID;
                        trVoucher.Phone = trVoucher.Phone;
                        trVoucher.PricePartnerToCustomer = pr.PricePartnerToCustomer;
                        trVoucher.Price = pr.Price;
                        trVoucher.PriceB2B = pr.PriceB2B;
                        trVoucher.AdminFeePartner = pr.AdminFeePartner;
                        trVoucher.AdminFee = pr.AdminFee;
                        trVoucher.Total = pr.Price + pr.AdminFee;
                        trVoucher.UniqCode = 0;
                        trVoucher.Status = "created";
                        trVoucher.isPaid = 0;
                        trVoucher.isActive = 1;
                        trVoucher.DateCreated = DateTime.Now;
                        trVoucher.DateModified = DateTime.Now;
                        db.tblT_Transaction_Voucher.Add(trVoucher);

                        //update transaction
                        trans.Amount = trVoucher.Price;
                        trans.AdminFee = trVoucher.AdminFee;
                        trans.UniqCode = trVoucher.UniqCode;
                        trans.Total = trVoucher.Total;
                        trans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        //insert geo
                        geo.TransactionID = trans.TransactionID;
                        geo.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geo);

                        // The purchase row, transaction amounts, geolocation and deducted balance
                        // are saved before the settlement and the partner call.
                        db.SaveChanges();

                        //create settlement
                        ba.addSettlement("", trans.TransactionID, balance, balanceAfter, balanceHold);

                        //execute process to base             
                        var exec = vo.payVoucher(trVoucher.Phone, trVoucher.Code, trVoucher.VoucherID.Replace("-", ""));

                        if (exec.Status == "success" || exec.Status == "processing")
                        {
                            PaymentBillingResponseModel pbr = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(exec.Data.ToString());
                            trVoucher.PaymentPayload = JsonConvert.SerializeObject(pbr, Formatting.None);
                            trVoucher.PartnerTransactionID = pbr.transaction_id;
                            trVoucher.DateModified = DateTime.Now;

                            // Same mapping: "processing" is stored as "processed", and the
                            // transaction copies the status.
                            if (exec.Status == "processing") { trVoucher.Status = "processed"; } else { trVoucher.Status = exec.Status; }
                            trans.Status = trVoucher.Status;
                            
                            db.SaveChanges();

                            //get detail status
                            var detail = vo.checkVoucherStatusByTransactionID(trVoucher.PartnerTransactionID);

                            // Voucher status data is read as StatusGameVoucherResponseModel,
                            // unlike the airtime model used for data packages.
                            if (detail.Status == "success")
                            {   
                                StatusGameVoucherResponseModel sar = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(detail.Data.ToString());
                                trVoucher.StatusPayload = JsonConvert.SerializeObject(sar, Formatting.None);
                                db.SaveChanges();

                                op.Status = "success";
                                op.Message = "Success voucher transaction.";
                            }
                            else
                            {
                                op.Status = "processed";
                                op.Message = "Success processing your voucher transaction.";
                            }
                        }
                        else if (exec.Status == "failed" || exec.Status == "error")
                        {
                            //refund saldo
                            ba.refundBalance(trVoucher.UserID, trVoucher.TransactionID);

                            // After refundBalance, both records are marked "failed" with the
                            // partner's message, which is saved and returned.
                            trVoucher.Status = "failed";
                            trans.Status = trVoucher.Status;
                            trVoucher.StatusMessage = exec.Message;
                            trans.StatusMessage = trVoucher.StatusMessage;
                            db.SaveChanges();

                            op.Status = "failed";
                            op.Message = exec.Message;
                        }
                        else
                        {
                            // Unrecognized partner statuses keep the records at "created".
                            op.Status = "created";
                            op.Message = "Success created your voucher transaction.";
                        }

                        // The response comes from the vw_Transaction_Voucher row for this
                        // TransactionID, encrypted with EncryptAPP.
                        var obj = db.vw_Transaction_Voucher.Where(p => p.TransactionID == trVoucher.TransactionID).FirstOrDefault();
                        op.Data = Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(obj, Formatting.None));
                    }

                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your voucher transaction.";
                        op.Data = null;
                    }
                } else
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become status "error" with the exception text and no Data.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }
    }
}
