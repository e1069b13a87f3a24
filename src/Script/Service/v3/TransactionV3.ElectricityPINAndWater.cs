/*
 * Creates electricity and water bill payments that are paid from a user's stored balance, and
 * reads back the details of an electricity payment. Each create method decrypts an app payload
 * into a transaction record and decodes a geolocation record from its Hash. It then checks the
 * password, a timing rule and a monthly limit, and runs a partner inquiry to price the bill. Next
 * it debits the decrypted balance, saves the record, the parent transaction, the geolocation and
 * the balance together, and adds a settlement. Last, it calls the partner payment and maps the
 * returned status onto the stored records, calling refundBalance on failure.
 */
using Newtonsoft.Json;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Sec;
using System;
using System.Globalization;
using System.Linq;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// Expects an APP-encrypted JSON electricity record carrying UserID, TypeID, CustomerID,
        /// Code and Hash. It returns op holding an APP-encrypted copy of the record once payment is
        /// attempted, the inquiry's own result when the inquiry fails, or a failed or error status
        /// otherwise.
        /// </summary>
        public OutputModel createTransactionElectricityPIN(string data)
        {
            try
            {
                // A null or empty payload is rejected before decryption, so DecryptAPP is never
                // called with an empty string.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_Electricity pln = JsonConvert.DeserializeObject<tblT_Transaction_Electricity>(data);
                    // The decoded geolocation supplies the password checked next. The same object
                    // is later stamped with the TransactionID and inserted, so it has to be kept
                    // until the first SaveChanges.
                    tblT_Transaction_Geolocation geo = decodeGeo(pln.Hash);

                    if (checkPassword(pln.UserID, geo.PW) == false)
                    {
                        op.Status = "failed";
                        op.Message = "Password yang Anda masukkan Salah";
                        op.Data = null;
                        return op;
                    }
                    
                    // A true result from the timing check is treated as suspicious: fraudDetected
                    // is called for the user, and the request stops with a contact-admin message.
                    if (checkTimeTransaction(pln.UserID) == true)
                    {
                        fraudDetected(pln.UserID);
                        op.Status = "failed";
                        op.Message = "Silahkan menghubungi Admin";
                        op.Data = null;
                        return op;
                    }

                    // When the limit check fails, the message depends on whether an approved KYC
                    // row exists. Without one, the Normal limit's transaction count and amount are
                    // quoted; with one, only the Premium amount is quoted. Format n under id-ID
                    // groups digits with dots and uses a comma for decimals, so 1000000 prints as
                    // 1.000.000,00.
                    if (checkTransactionLimit(pln.UserID) == false)
                    {
                        tblM_User_Balance_Limit limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                        tblM_User_Balance_Limit limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                        if (db.tblM_User_KYC.Where(p => p.UserID == pln.UserID && p.isApproved == 1).FirstOrDefault() == null)
                        {
                            op.Status = "failed";
                            op.Message = "Anda hanya diperbolehkan melakukan " + limitNormal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitNormal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                            op.Data = null;
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                            op.Data = null;
                        }
                        return op;
                    }

                    // The type row chooses both the inquiry call and the payment call. Any Type
                    // other than "postpaid" takes the prepaid route, which also sends the product
                    // Code. A missing type row throws and ends in the catch below.
                    tblM_Product_Electricity_Type type = db.tblM_Product_Electricity_Type.Where(p => p.ID == pln.TypeID).FirstOrDefault();
                    OutputModel opInquiry = new OutputModel();
                    if (type.Type == "postpaid")
                    {
                        opInquiry = li.inquiryPLNPostpaid(pln.CustomerID);
                    }
                    else
                    {
                        opInquiry = li.inquiryPLNPrepaid(pln.CustomerID, pln.Code);
                    }
                    
                    
                    // A non-success inquiry is returned unchanged from the else branch, so the
                    // caller sees the partner call's own status and message.
                    if(opInquiry.Status=="success")
                    {
                        InquiryModel inquiry = JsonConvert.DeserializeObject<InquiryModel>(opInquiry.Data.ToString());
                        pln.InquiryPayload = JsonConvert.SerializeObject(inquiry);
                        // Prepaid totals come from the local product row, for example price 20000
                        // plus admin fee 2500 plus unique code 0 gives 22500. Postpaid totals come
                        // from the inquiry, for example total_price 100000 plus admin_fee 3000
                        // gives 103000.
                        if (type.Type == "prepaid")
                        {
                            tblM_Product_Electricity product = db.tblM_Product_Electricity.Where(p => p.Code == pln.Code).FirstOrDefault();
                            pln.PricePartnerToCustomer = product.PricePartnerToCustomer;
                            pln.AdminFee = product.AdminFee;
                            pln.Price = product.Price;
                            pln.UniqCode = 0;
                            pln.Total = product.Price + product.AdminFee + pln.UniqCode;
                        }
                        else
                        {
                            pln.AdminFee = inquiry.admin_fee;
                            pln.Total = inquiry.total_price + inquiry.admin_fee;
                        }
                        // For both types, Price, PriceB2B and AdminFeePartner are then taken from
                        // the inquiry, so the prepaid Price set from the product is replaced here.
                        // Total keeps the value computed above.
                        pln.Price = inquiry.transaction_amount;
                        pln.PriceB2B = inquiry.partner_price;
                        pln.AdminFeePartner = inquiry.admin_fee;
                        pln.UniqCode = 0;

                        // Opening balance and hold are captured before the debit so the settlement
                        // can record before and after figures. Total is nullable, so the
                        // difference is nullable too and .Value unwraps it.
                        tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                        double openingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        double openingBalanceHold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));
                        double balance = (double.Parse(Secure.DecryptDB(userBalance.Balance)) - pln.Total).Value;
                        userBalance.Balance = Secure.EncryptDB(balance.ToString());
                        double closingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        userBalance.DateModified = DateTime.Now;
                        // The debit is applied first and checked afterwards. A balance of 50000
                        // against a total of 22500 leaves 27500 and continues. A balance of 20000
                        // leaves -2500 and returns the not-enough message without any SaveChanges
                        // in this method.
                        if (float.Parse(Secure.DecryptDB(userBalance.Balance)) >= 0)
                        {
                            // A null parent transaction ends the request as failed. The
                            // electricity record is only filled in once a TransactionID exists to
                            // link it to.
                            tblT_Transaction tr = createTransaction(pln.UserID, type.ProductID);
                            if (tr != null)
                            {
                                pln.ID = Guid.NewGuid().ToString();
                                // The sequence value is zero-padded to seven digits, so 42 becomes
                                // ELE-0000042. The prepaid payment call later sends it without the
                                // hyphen, as ELE0000042.
                                pln.ElectricityID = "ELE-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_ElectricityID").Single().ToString("0000000");
                                pln.TypeID = type.ID;
                                pln.TransactionID = tr.TransactionID;
                                pln.CustomerID = pln.CustomerID;
                                pln.Status = "created";
                                pln.isPaid = 0;
                                pln.isActive = 1;
                                pln.DateCreated = DateTime.Now;
                                pln.DateModified = DateTime.Now;
                                pln.InquiryPayload = JsonConvert.SerializeObject(inquiry);
                                db.tblT_Transaction_Electricity.Add(pln);

                                tr.Amount = pln.Price;
                                tr.AdminFee = pln.AdminFee;
                                tr.UniqCode = pln.UniqCode;
                                tr.Total = pln.Total;
                                // The payment method is matched by its upper-cased name BALANCE;
                                // if no row matches, FirstOrDefault yields the default value.
                                tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                                geo.TransactionID = tr.TransactionID;
                                geo.DateCreated = DateTime.Now;
                                db.tblT_Transaction_Geolocation.Add(geo);

                                // This first save writes the new record, the parent transaction's
                                // amounts, the geolocation row and the debited balance together.
                                // It happens before the settlement and the partner payment call,
                                // so a later failure leaves these rows stored.
                                db.SaveChanges();

                                // Settlement receives the opening and closing balances and the
                                // hold captured before the debit.
                                ba.addSettlement("", tr.TransactionID, openingBalance, closingBalance, openingBalanceHold);
                                OutputModel opPayment = new OutputModel();
                                if (type.Type == "postpaid")
                                {
                                    opPayment = li.payPLNPostpaid(pln.CustomerID, pln.ElectricityID);
                                }
                                else
                                {
                                    opPayment = li.payPLNPrepaid(pln.CustomerID, pln.Code, pln.ElectricityID.Replace("-", ""));
                                }

                                


                                // A partner "processing" is stored as "processed", and "success"
                                // is stored as is. Either value is copied to the parent
                                // transaction and saved with the payment payload and the partner
                                // transaction ID, which the status lookup below needs.
                                if (opPayment.Status == "success" || opPayment.Status == "processing")
                                {
                                    PaymentBillingResponseModel payment = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(opPayment.Data.ToString());
                                    pln.PaymentPayload = JsonConvert.SerializeObject(payment);
                                    pln.PartnerTransactionID = payment.transaction_id;
                                    pln.DateModified = DateTime.Now;
                                    if(opPayment.Status == "processing")
                                    {
                                        pln.Status = "processed";
                                    }
                                    else
                                    {
                                        pln.Status = opPayment.Status;
                                    }
                                    tr.Status = pln.Status;
                                    db.SaveChanges();

                                    // The status lookup uses the partner transaction ID for both
                                    // types. Only a success here makes the response success;
                                    // otherwise the response says processed, while the stored
                                    // status stays as set above.
                                    OutputModel opPaymentStatus = li.checkPLNPostpaidStatusByTransactionID(pln.PartnerTransactionID);
                                    if (opPaymentStatus.Status == "success")
                                    {
                                        StatusPLNPrepaidResponseModel status = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(opPaymentStatus.Data.ToString());
                                        pln.StatusPayload = JsonConvert.SerializeObject(status);

                                        db.SaveChanges();

                                        op.Status = "success";
                                        op.Message = "Success pay your electricity transaction.";
                                    }
                                    else
                                    {
                                        op.Status = "processed";
                                        op.Message = "Success processing your electricity transaction.";
                                    }
                                }
                                else if (opPayment.Status == "failed" || opPayment.Status == "error")
                                {
                                    ba.refundBalance(pln.UserID, pln.TransactionID);

                                    pln.Status = "failed";
                                    tr.Status = pln.Status;
                                    pln.StatusMessage = opPayment.Message;
                                    tr.StatusMessage = pln.StatusMessage;

                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = opPayment.Message;
                                }
                                else
                                {
                                    op.Status = "created";
                                    op.Message = "Success created your electricity transaction.";
                                }
                                // Data is the whole electricity record serialized and
                                // APP-encrypted, including its inquiry and payment payload
                                // strings.
                                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pln));
                            }
                            else
                            {
                                op.Status = "failed";
                                op.Message = "Failed created your electricity transaction.";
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
            }
            catch (Exception e)
            {
                // Any exception, such as a missing product or balance row or an unparsable
                // balance, gives status "error" with the exception message; changes already saved
                // before it remain saved.
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }
            return op;
        }
        /// <summary>
        /// Decrypts an APP JSON request and matches its ID field against the stored ElectricityID
        /// together with UserID, so a record is only found for the user who owns it.
        /// </summary>
        public OutputModel getTransactionElectricityDetail(string data)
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
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_Electricity request = JsonConvert.DeserializeObject<tblT_Transaction_Electricity>(data);
                    tblT_Transaction_Electricity electricity = db.tblT_Transaction_Electricity.Where(p => p.ElectricityID == request.ID && p.UserID == request.UserID).FirstOrDefault();
                    if (electricity != null)
                    {
                        // Each stored payload is parsed back only when it is present, so a record
                        // that never reached payment returns its status with no payment or status
                        // model.
                        PayloadStatusModel res = new PayloadStatusModel();
                        res.Status = electricity.Status;
                        if(electricity.InquiryPayload!=null)
                        {
                            res.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(electricity.InquiryPayload);
                        }
                        if (electricity.PaymentPayload != null)
                        {
                            res.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(electricity.PaymentPayload);
                        }
                        if (electricity.StatusPayload != null)
                        {
                            res.StatusPrepaidModel = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(electricity.StatusPayload);
                        }
                        op.Message = "Success get transaction detail";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(res));
                        op.Status = "success";
                    }
                    else
                    {
                        // No record for that ID and user pair gives a failed status.
                        op.Message = "No  transaction detail";
                        op.Status = "failed";
                    }
                }
                
            }
            catch (Exception e)
            {
                // Decryption, deserialization or query errors become status "error" with the
                // exception message.
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Follows the same steps as the electricity method, with three differences: the product ID
        /// comes from the product row named water, every amount comes from the inquiry, and the
        /// response is the water view row rather than the record itself.
        /// </summary>
        public OutputModel createTransactionWater(string data)
        {
            try
            {
                // A null or empty payload is rejected before decryption.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_Water wat = JsonConvert.DeserializeObject<tblT_Transaction_Water>(data);
                    // The decoded geolocation supplies the password and is later inserted against
                    // the new TransactionID.
                    tblT_Transaction_Geolocation geo = decodeGeo(wat.Hash);

                    if (checkPassword(wat.UserID, geo.PW) == false)
                    {
                        op.Status = "failed";
                        op.Message = "Password yang Anda masukkan Salah";
                        op.Data = null;
                        return op;
                    }

                    // A true timing check calls fraudDetected and stops the request.
                    if (checkTimeTransaction(wat.UserID) == true)
                    {
                        fraudDetected(wat.UserID);
                        op.Status = "failed";
                        op.Message = "Silahkan menghubungi Admin";
                        op.Data = null;
                        return op;
                    }

                    // The limit message is chosen by whether an approved KYC row exists, exactly
                    // as in the electricity method.
                    if (checkTransactionLimit(wat.UserID) == false)
                    {
                        tblM_User_Balance_Limit limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                        tblM_User_Balance_Limit limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                        if (db.tblM_User_KYC.Where(p => p.UserID == wat.UserID && p.isApproved == 1).FirstOrDefault() == null)
                        {
                            op.Status = "failed";
                            op.Message = "Anda hanya diperbolehkan melakukan " + limitNormal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitNormal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                            op.Data = null;
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                            op.Data = null;
                        }
                        return op;
                    }

                    // The product ID is found by a lower-cased name match on "water", and the
                    // inquiry sends the customer ID and code.
                    string productID = db.tblM_Product.Where(p => p.Product.ToLower() == "water").Select(p => p.ProductID).FirstOrDefault();
                    OutputModel opInquiry = pd.inquiryWaterInternal(wat.CustomerID, wat.Code);
                    if(opInquiry.Status=="success")
                    {
                        InquiryModel inquiry = JsonConvert.DeserializeObject<InquiryModel>(opInquiry.Data.ToString());
                        wat.InquiryPayload = JsonConvert.SerializeObject(inquiry);
                        tblM_Product_Water product = db.tblM_Product_Water.Where(p => p.Code == wat.Code).FirstOrDefault();
                        tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == wat.UserID).FirstOrDefault();
                        double openingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        double openingBalanceHold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));
                        // The debit is total_price plus admin_fee from the inquiry: 75000 plus
                        // 2500 takes 77500 off the balance, and the same sum becomes the stored
                        // Total below.
                        double balance = double.Parse(Secure.DecryptDB(userBalance.Balance)) - (inquiry.total_price + inquiry.admin_fee);
                        userBalance.Balance = Secure.EncryptDB(balance.ToString());
                        double closingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        userBalance.DateModified = DateTime.Now;
                        // A balance that would go below zero returns the not-enough message before
                        // any save.
                        if (float.Parse(Secure.DecryptDB(userBalance.Balance)) >= 0)
                        {
                            // The parent transaction must exist before the water record can take
                            // its TransactionID.
                            tblT_Transaction tr = createTransaction(wat.UserID, productID);
                            if (tr != null)
                            {
                                wat.ID = Guid.NewGuid().ToString();
                                // A sequence value of 42 gives WAT-0000042, which is sent to
                                // payWater as WAT0000042.
                                wat.WaterID = "WAT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WaterID").Single().ToString("0000000");
                                wat.TransactionID = tr.TransactionID;
                                wat.CustomerID = wat.CustomerID;
                                // PricePartnerToCustomer and Price both take the inquiry's
                                // transaction_amount, and the admin fee fills both fee fields.
                                wat.PricePartnerToCustomer = inquiry.transaction_amount;
                                wat.Price = inquiry.transaction_amount;
                                wat.PriceB2B = inquiry.partner_price;
                                wat.AdminFeePartner = inquiry.admin_fee;
                                wat.AdminFee = inquiry.admin_fee;
                                wat.Total = inquiry.total_price + inquiry.admin_fee;
                                wat.UniqCode = 0;
                                wat.Status = "created";
                                wat.isPaid = 0;
                                wat.isActive = 1;
                                wat.DateCreated = DateTime.Now;
                                wat.DateModified = DateTime.Now;
                                wat.InquiryPayload = JsonConvert.SerializeObject(inquiry);
                                db.tblT_Transaction_Water.Add(wat);

                                tr.Amount = wat.Price;
                                tr.AdminFee = wat.AdminFee;
                                tr.UniqCode = wat.UniqCode;
                                tr.Total = wat.Total;
                                tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                                geo.TransactionID = tr.TransactionID;
                                geo.DateCreated = DateTime.Now;
                                db.tblT_Transaction_Geolocation.Add(geo);

                                // The first save writes the record, the parent transaction, the
                                // geolocation and the debited balance before the settlement and
                                // the payment call.
                                db.SaveChanges();

                                ba.addSettlement("", tr.TransactionID, openingBalance, closingBalance, openingBalanceHold);
                                OutputModel opPayment = pd.payWater(wat.CustomerID, wat.Code, wat.WaterID.Replace("-", ""));
                                // Status mapping matches electricity: "processing" is stored as
                                // "processed" and "success" as is, and both are saved with the
                                // payment payload and the partner ID.
                                if (opPayment.Status == "success" || opPayment.Status == "processing")
                                {
                                    PaymentBillingResponseModel payment = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(opPayment.Data.ToString());
                                    wat.PaymentPayload = JsonConvert.SerializeObject(payment);
                                    wat.PartnerTransactionID = payment.transaction_id;
                                    wat.DateModified = DateTime.Now;
                                    if (opPayment.Status == "processing")
                                    {
                                        wat.Status = "processed";
                                    }
                                    else
                                    {
                                        wat.Status = opPayment.Status;
                                    }
                                    
                                    tr.Status = wat.Status;
                                    db.SaveChanges();

                                    // Only a successful status lookup by partner transaction ID
                                    // stores the status payload and reports success; otherwise the
                                    // response says processed.
                                    OutputModel opPaymentStatus = pd.checkWaterStatusByTransactionID(wat.PartnerTransactionID);
                                    if (opPaymentStatus.Status == "success")
                                    {
                                        StatusPDAMResponseModel status = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(opPaymentStatus.Data.ToString());
                                        wat.StatusPayload = JsonConvert.SerializeObject(status);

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
                                    // A failed or error payment calls refundBalance, then marks
                                    // both records failed with the partner message and saves them.
                                    ba.refundBalance(wat.UserID, wat.TransactionID);
                                    wat.Status = "failed";
                                    tr.Status = wat.Status;
                                    wat.StatusMessage = opPayment.Message;
                                    tr.StatusMessage = wat.StatusMessage;
                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = opPayment.Message;
                                }
                                else
                                {
                                    // Any other payment status leaves the records at "created".
                                    op.Status = "created";
                                    op.Message = "Success created your water transaction.";
                                }
                                // The response is the view row for this TransactionID, read after
                                // the saves. If the view has no such row, the serialized value is
                                // null.
                                vw_Transaction_Water vw = db.vw_Transaction_Water.Where(p => p.TransactionID == wat.TransactionID).FirstOrDefault();
                                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(vw));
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
            }
            catch (Exception e)
            {
                // Any exception gives status "error" with its message, and changes saved earlier
                // in the method stay in place.
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }
            return op;
        }
    }
}
