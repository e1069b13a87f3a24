/*
 * Creates and pays BPJS and paket data orders from an encrypted JSON payload, and returns stored
 * BPJS order details. Each create method runs the same path: decrypt the payload, check the
 * password, the timing and the monthly limit, charge the user's balance, save the order with its
 * transaction and geolocation rows, then call the pay method and record the outcome. Order
 * matters: the rows are saved and addSettlement is called before payment is attempted, and a
 * failed payment leads to refundBalance. Every method sets Status, Message and Data on op and
 * returns op; any exception becomes status "error" with the exception text.
 */
using Newtonsoft.Json;
using Talberex.Int.Script.Service.Product;
using System;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Talberex.Sec;
using Talberex.Int.Model.Service;
using Newtonsoft.Json.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        #region BPJS

        /// <summary>
        /// Returns early with "failed" on empty input, a wrong password, a timing hit or an
        /// exceeded limit. Otherwise it charges inquiry total plus admin fee to the balance and
        /// returns the created order, encrypted, from vw_Transaction_BPJS.
        /// </summary>
        public OutputModel createTransactionBPJSPIN(string data)
        {
            try
            {
                // Both the empty string and null are caught here, before decryption, so neither
                // reaches Secure.DecryptAPP.
                if (data == "" || data == null)
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    // The payload is decrypted before deserializing, so the client must send the
                    // JSON encrypted in the form Secure.DecryptAPP reads.
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_BPJS bpj = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(data);
                    // The Hash field carries the geolocation data and the password used just
                    // below; the same geo object is saved later against the new transaction.
                    tblT_Transaction_Geolocation geo = decodeGeo(bpj.Hash);
                    // The password is checked before any timing or limit check, so a wrong
                    // password never reaches fraudDetected.
                    if (!checkPassword(bpj.UserID, geo.PW))
                    {
                        op.Status = "failed";
                        op.Message = "Password yang Anda masukkan Salah";
                        op.Data = null;
                        return op;
                    }
                    // A true result from checkTimeTransaction is handled as fraud: fraudDetected
                    // is called for the user and the order stops with a generic contact-admin
                    // message.
                    if (checkTimeTransaction(bpj.UserID))
                    {
                        fraudDetected(bpj.UserID);
                        op.Status = "failed";
                        op.Message = "Silahkan menghubungi Admin";
                        op.Data = null;
                        return op;
                    }
                    // When the limit check fails, the message depends on KYC state: users without
                    // an approved KYC row get the Normal count and amount limits, approved users
                    // get the Premium amount limit.
                    if (!checkTransactionLimit(bpj.UserID))
                    {
                        tblM_User_Balance_Limit normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                        tblM_User_Balance_Limit premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                        // Any tblM_User_KYC row with isApproved equal to 1 counts as approved KYC.
                        if(db.tblM_User_KYC.Where(p => p.UserID == bpj.UserID && p.isApproved == 1).FirstOrDefault() == null)
                        {
                            op.Status = "failed";
                            // The amount is formatted with the id-ID culture, so thousands are
                            // grouped with dots, as in 5.000.000 for five million.
                            op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + String.Format(new CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                            op.Data = null;
                        }
                        else
                        {
                            op.Status = "failed";
                            // Only the Premium MaxTransaction amount is quoted here; no count
                            // limit applies in this message.
                            op.Message = "Anda sudah melebihi limit transaksi IDR " + String.Format(new CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                            op.Data = null;
                        }
                        return op;
                    }
                    // The product is matched case-insensitively on the name "bpjs"; if nothing
                    // matches, productID is null and is still passed to createTransaction.
                    string productID = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();
                    // The price is taken from the inquiry, not from a product table; a non-success
                    // inquiry result is returned to the caller unchanged.
                    OutputModel opInquiry = bp.inquiryBPJSInternal(bpj.CustomerID,bpj.Code);
                    if(opInquiry.Status == "success")
                    {
                        // The inquiry Data is read back as JSON text into InquiryModel, and its
                        // fields supply every price set below.
                        InquiryModel inq = JsonConvert.DeserializeObject<InquiryModel>(opInquiry.Data.ToString());
                        bpj.InquiryPayload = JsonConvert.SerializeObject(inq);

                        tblM_Product_BPJS product = db.tblM_Product_BPJS.Where(p => p.Code == bpj.Code).FirstOrDefault();

                        tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == bpj.UserID).FirstOrDefault();

                        // balanceBefore and hold are read before the deduction and later passed to
                        // addSettlement together with balanceAfter.
                        double balanceBefore = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        double hold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));

                        // Example: balance 100000, total_price 50000 and admin_fee 2500 give a new
                        // balance of 47500, stored re-encrypted.
                        double newBalance = double.Parse(Secure.DecryptDB(userBalance.Balance)) - (inq.total_price + inq.admin_fee);
                        userBalance.Balance = Secure.EncryptDB(newBalance.ToString());
                        double balanceAfter = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        userBalance.DateModified = DateTime.Now;

                        // The check runs on the re-decrypted new balance, so the order goes ahead
                        // only when the charge leaves zero or more; 47500 passes, while a charge
                        // of 120000 would give -20000 and fall to the not-enough message.
                        if (float.Parse(Secure.DecryptDB(userBalance.Balance))  >= 0)
                        {
                            // A null result from createTransaction ends the order with "Failed
                            // created your bpjs transaction." and no rows are added.
                            tblT_Transaction trans = createTransaction(bpj.UserID, productID);
                            if (trans != null)
                            {
                                bpj.ID = Guid.NewGuid().ToString();
                                // The number comes from the database sequence seq_BPJSID padded to
                                // seven digits, so value 42 gives "BPJ-0000042".
                                bpj.BPJSID = "BPJ-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_BPJSID").Single().ToString("0000000");
                                bpj.TransactionID = trans.TransactionID;

                                bpj.CustomerID = bpj.CustomerID;

                                // Customer price and base price both come from transaction_amount,
                                // partner price from partner_price, and both admin fee fields from
                                // admin_fee.
                                bpj.PricePartnerToCustomer = inq.transaction_amount;
                                bpj.Price = inq.transaction_amount;
                                bpj.PriceB2B = inq.partner_price;
                                bpj.AdminFeePartner = inq.admin_fee;
                                bpj.AdminFee = inq.admin_fee;
                                // Total matches the amount deducted from the balance above, so the
                                // stored order and the charge agree.
                                bpj.Total = inq.total_price + inq.admin_fee;
                                // UniqCode is 0 because payment is taken from the balance, and it
                                // is copied onto the transaction below.
                                bpj.UniqCode = 0;

                                bpj.Status = "created";
                                bpj.isPaid = 0;
                                bpj.isActive = 1;
                                bpj.DateCreated = DateTime.Now;
                                bpj.DateModified = DateTime.Now;
                                bpj.InquiryPayload = JsonConvert.SerializeObject(inq);

                                // The order starts as "created" and unpaid; later steps move it to
                                // processed, success or failed.
                                db.tblT_Transaction_BPJS.Add(bpj);

                                trans.Amount = bpj.Price;
                                trans.AdminFee = bpj.AdminFee;
                                trans.UniqCode = bpj.UniqCode;
                                trans.Total = bpj.Total;
                                // The payment method is the one whose name, upper-cased, equals
                                // "BALANCE"; if none exists FirstOrDefault gives the type's
                                // default.
                                trans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                                // The geolocation row decoded from Hash is tied to the new
                                // transaction so it is saved with it.
                                geo.TransactionID = trans.TransactionID;
                                geo.DateCreated = DateTime.Now;
                                db.tblT_Transaction_Geolocation.Add(geo);

                                // This first save stores the new order, the transaction amounts,
                                // the geolocation row and the reduced balance together, before any
                                // payment call.
                                db.SaveChanges();

                                // Settlement is recorded with the balance figures captured before
                                // the deduction and the recomputed balance after it.
                                ba.addSettlement("", trans.TransactionID, balanceBefore,balanceAfter,hold);

                                // The reference sent to payBPJS is the BPJS number with its dash
                                // removed, so "BPJ-0000042" is sent as "BPJ0000042".
                                OutputModel pay = bp.payBPJS(bpj.CustomerID,bpj.Code, bpj.BPJSID.Replace("-", ""));
                                // Both "success" and "processing" mean the payment was accepted,
                                // and its response is stored on the order.
                                if(pay.Status == "success" || pay.Status == "processing")
                                {
                                    PaymentBillingResponseModel py = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pay.Data.ToString());
                                    bpj.PaymentPayload = JsonConvert.SerializeObject(py);

                                    bpj.PartnerTransactionID = py.transaction_id;
                                    bpj.DateModified = DateTime.Now;

                                    // "processing" is stored as "processed", and "success" is
                                    // stored as is; the transaction gets the same status.
                                    if(pay.Status == "processing")
                                    {
                                        bpj.Status = "processed";
                                    }
                                    else
                                    {
                                        bpj.Status = pay.Status;
                                    }

                                    trans.Status = bpj.Status;

                                    // This second save records the payment payload, partner
                                    // transaction ID and new status before the status check is
                                    // made.
                                    db.SaveChanges();

                                    // The status check uses the partner transaction ID from the
                                    // payment response; only a successful check stores
                                    // StatusPayload and reports success to the caller.
                                    OutputModel stat = bp.checkBPJSStatusByTransactionID(bpj.PartnerTransactionID);
                                    if(stat.Status == "success")
                                    {
                                        StatusBPJSResponseModel status = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(stat.Data.ToString());
                                        bpj.StatusPayload = JsonConvert.SerializeObject(status);

                                        db.SaveChanges();

                                        op.Status = "success";
                                        op.Message = "Success pay your bpjs transaction.";
                                    }
                                    else
                                    {
                                        // Even when payment itself returned "success", a failed
                                        // status check makes the caller see "processed".
                                        op.Status = "processed";
                                        op.Message = "Success processing your bpjs transaction.";
                                    }
                                }
                                else if(pay.Status == "failed" || pay.Status == "error")
                                {
                                    // On a failed or error payment the balance is refunded first,
                                    // then the order and transaction are marked failed with the
                                    // payment message.
                                    ba.refundBalance(bpj.UserID, bpj.TransactionID);

                                    bpj.Status = "failed";
                                    trans.Status = bpj.Status;

                                    bpj.StatusMessage = pay.Message;
                                    trans.StatusMessage = bpj.StatusMessage;

                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = pay.Message;
                                }
                                else
                                {
                                    // Any other payment status leaves the order in its saved
                                    // "created" state and reports "created".
                                    op.Status = "created";
                                    op.Message = "Success created your bpjs transaction.";
                                }

                                // In every branch that created an order, the returned Data is the
                                // view row for that transaction, serialized and encrypted.
                                vw_Transaction_BPJS bpjsView = db.vw_Transaction_BPJS.Where(p => p.TransactionID == bpj.TransactionID).FirstOrDefault();
                                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(bpjsView));
                            }
                            else
                            {
                                op.Status = "failed";
                                op.Message = "Failed created your bpjs transaction.";
                                op.Data = null;
                            }
                        }
                        else
                        {
                            // Reached when the computed balance is negative.
                            op.Status = "failed";
                            op.Message = "Your amount is not enough to pay";
                            op.Data = null;
                        }
                        return op;
                    }
                    else
                    {
                        // The inquiry result is returned as it came, so its status and message
                        // reach the client directly.
                        return opInquiry;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, such as a null balance row or a number that
                // fails to parse, ends here with status "error".
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }
            return op;
        }

        /// <summary>
        /// Looks up one BPJS order of the requesting user and returns its status with whichever
        /// inquiry, payment and status payloads have been stored, encrypted.
        /// </summary>
        public OutputModel getTransactionBPJSDetail(string data)
        {
            try
            {
                if(data == "" || data == null)
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_BPJS request = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(data);
                    // The request's ID field is matched against BPJSID, so the caller sends the
                    // BPJS number, such as "BPJ-0000042", in ID; UserID must also match, so only
                    // the user's own orders are found.
                    tblT_Transaction_BPJS detail = db.tblT_Transaction_BPJS.Where(p => p.BPJSID == request.ID && p.UserID == request.UserID).FirstOrDefault();
                    if(detail != null)
                    {
                        PayloadStatusModel payload = new PayloadStatusModel();
                        payload.Status = detail.Status;
                        // Each payload is read only if it was stored; an order that stopped at
                        // "created" has an inquiry payload but no payment or status payload.
                        if(detail.InquiryPayload != null)
                        {
                            payload.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(detail.InquiryPayload);
                        }
                        if (detail.PaymentPayload != null)
                        {
                            payload.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(detail.PaymentPayload);
                        }
                        if(detail.StatusPayload != null)
                        {
                            payload.StatusReceiptModel = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(detail.StatusPayload);
                        }
                        

                        op.Message = "Success get transaction detail";
                        // The result holds Status and the three payload models, serialized and
                        // encrypted the same way as the create responses.
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(payload));
                        op.Status = "success";
                    }
                    else
                    {
                        // No match on BPJSID and UserID gives "failed".
                        op.Message = "No  transaction detail";
                        op.Status = "failed";

                    }
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        #endregion

        #region PAKET DATA

        /// <summary>
        /// Same steps as createTransactionBPJSPIN, but with no inquiry: prices come from the
        /// tblM_Product_PaketData row for the requested Code, and payment goes to payPaketData
        /// using the phone number.
        /// </summary>
        public OutputModel createTransactionPaketData(string data)
        {
            try
            {
                if (data == "" || data == null)
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_PaketData pak = JsonConvert.DeserializeObject<tblT_Transaction_PaketData>(data);
                    tblT_Transaction_Geolocation geo = decodeGeo(pak.Hash);
                    if (!checkPassword(pak.UserID, geo.PW))
                    {
                        op.Status = "failed";
                        op.Message = "Password yang Anda masukkan Salah";
                        op.Data = null;
                        return op;
                    }
                    if (checkTimeTransaction(pak.UserID))
                    {
                        fraudDetected(pak.UserID);
                        op.Status = "failed";
                        op.Message = "Silahkan menghubungi Admin";
                        op.Data = null;
                        return op;
                    }
                    if (!checkTransactionLimit(pak.UserID))
                    {
                        tblM_User_Balance_Limit normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                        tblM_User_Balance_Limit premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                        if (db.tblM_User_KYC.Where(p => p.UserID == pak.UserID && p.isApproved == 1).FirstOrDefault() == null)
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
                    // The product is matched case-insensitively on the name "paket data".
                    string productID = db.tblM_Product.Where(p => p.Product.ToLower() == "paket data").Select(p => p.ProductID).FirstOrDefault();
                    // If no product matches Code, product is null and the price read below throws,
                    // which the catch reports as "error"; a null Price or AdminFee throws from
                    // .Value the same way.
                    tblM_Product_PaketData product = db.tblM_Product_PaketData.Where(p => p.Code == pak.Code).FirstOrDefault();

                    tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == pak.UserID).FirstOrDefault();

                    double balanceBefore = double.Parse(Secure.DecryptDB(userBalance.Balance));
                    double hold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));

                    // Example: balance 60000, Price 25000 and AdminFee 1500 give a new balance of
                    // 33500.
                    double newBalance = double.Parse(Secure.DecryptDB(userBalance.Balance)) - (product.Price.Value + product.AdminFee.Value);
                    userBalance.Balance = Secure.EncryptDB(newBalance.ToString());
                    double balanceAfter = double.Parse(Secure.DecryptDB(userBalance.Balance));
                    userBalance.DateModified = DateTime.Now;

                    if (float.Parse(Secure.DecryptDB(userBalance.Balance)) >= 0)
                    {
                        tblT_Transaction trans = createTransaction(pak.UserID, productID);
                        if (trans != null)
                        {
                            pak.ID = Guid.NewGuid().ToString();
                            // The number comes from seq_PaketDataID padded to seven digits, so
                            // value 7 gives "PDT-0000007".
                            pak.PaketDataID = "PDT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PaketDataID").Single().ToString("0000000");
                            pak.TransactionID = trans.TransactionID;

                            pak.Phone = pak.Phone;

                            // All four price fields are copied from the product row, so what the
                            // order records is what the product row held when it was read.
                            pak.PricePartnerToCustomer = product.PricePartnerToCustomer;
                            pak.Price = product.Price;
                            pak.PriceB2B = product.PriceB2B;
                            pak.AdminFeePartner = product.AdminFeePartner;
                            pak.UniqCode = 0;
                            pak.AdminFee = product.AdminFee;

                            // Total is Price plus AdminFee, the same sum deducted from the
                            // balance.
                            pak.Total = product.Price + product.AdminFee;

                            pak.Status = "created";
                            pak.isPaid = 0;
                            pak.isActive = 1;
                            pak.DateCreated = DateTime.Now;
                            pak.DateModified = DateTime.Now;

                            db.tblT_Transaction_PaketData.Add(pak);

                            trans.Amount = pak.Price;
                            trans.AdminFee = pak.AdminFee;
                            trans.UniqCode = pak.UniqCode;
                            trans.Total = pak.Total;
                            trans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                            geo.TransactionID = trans.TransactionID;
                            geo.DateCreated = DateTime.Now;
                            db.tblT_Transaction_Geolocation.Add(geo);

                            // One save stores the order, the transaction, the geolocation row and
                            // the reduced balance before the payment call, as in the BPJS flow.
                            db.SaveChanges();

                            ba.addSettlement("", trans.TransactionID, balanceBefore, balanceAfter, hold);

                            // The phone number, product code and the dashless order number, such
                            // as "PDT0000007", are passed to payPaketData.
                            OutputModel pay = pa.payPaketData(pak.Phone, pak.Code, pak.PaketDataID.Replace("-", ""));
                            if (pay.Status == "success" || pay.Status == "processing")
                            {
                                PaymentBillingResponseModel py = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pay.Data.ToString());
                                pak.PaymentPayload = JsonConvert.SerializeObject(py);

                                pak.PartnerTransactionID = py.transaction_id;
                                pak.DateModified = DateTime.Now;

                                // As for BPJS, "processing" is stored as "processed" and "success"
                                // is stored as is.
                                if (pay.Status == "processing")
                                {
                                    pak.Status = "processed";
                                }
                                else
                                {
                                    pak.Status = pay.Status;
                                }

                                trans.Status = pak.Status;

                                db.SaveChanges();

                                // The status check uses the partner transaction ID, and its data
                                // is read as StatusAirtimeResponseModel.
                                OutputModel stat = pa.checkPaketDataStatusByTransactionID(pak.PartnerTransactionID);
                                if (stat.Status == "success")
                                {
                                    // Only a successful status check stores StatusPayload and
                                    // gives "success"; otherwise the caller sees "processed".
                                    StatusAirtimeResponseModel status = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(stat.Data.ToString());
                                    pak.StatusPayload = JsonConvert.SerializeObject(status);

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
                            else if (pay.Status == "failed" || pay.Status == "error")
                            {
                                // On a failed or error payment the balance is refunded before the
                                // order and transaction are marked failed with the payment
                                // message.
                                ba.refundBalance(pak.UserID, pak.TransactionID);

                                pak.Status = "failed";
                                trans.Status = pak.Status;

                                pak.StatusMessage = pay.Message;
                                trans.StatusMessage = pak.StatusMessage;

                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = pay.Message;
                            }
                            else
                            {
                                // Any other payment status leaves the saved order at "created".
                                op.Status = "created";
                                op.Message = "Success created your paket data transaction.";
                            }

                            // The returned Data is the vw_Transaction_PaketData row for the new
                            // transaction, serialized and encrypted.
                            vw_Transaction_PaketData pkt = db.vw_Transaction_PaketData.Where(p => p.TransactionID == pak.TransactionID).FirstOrDefault();
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pkt));
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your paket data transaction.";
                            op.Data = null;
                        }
                    }
                    else
                    {
                        // Reached when Price plus AdminFee is more than the current balance.
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    return op;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step above, including a null product or balance row, end
                // here with status "error".
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }
            return op;
        }

        #endregion
    }
}
