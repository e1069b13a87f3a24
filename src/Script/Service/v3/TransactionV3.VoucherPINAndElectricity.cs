/*
 * Buys a voucher or pays an electricity bill from the user's stored balance, and reads back the
 * partner payloads saved for a voucher purchase. Each create method decrypts and deserializes the
 * app payload and decodes the geolocation hash. It then runs the password, timing and
 * monthly-limit checks before it touches the balance. It deducts the cost, creates a generic
 * transaction row, a product row and a geolocation row, saves them, records a settlement and calls
 * the partner. Finally it maps the partner's answer onto both rows and refunds on failure. Every
 * method writes its result into the shared op field and works through the shared db context.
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
        /// The status returned is failed for validation, limit, balance or partner failures, and
        /// error when any exception is thrown. It is created when the partner answers with an
        /// unrecognised status, and processed or success after the partner accepts the payment.
        /// </summary>
        public OutputModel createTransactionVoucherPIN(string data)
        {
            try
            {
                // A null or empty payload stops here, before DecryptAPP and deserialization are
                // reached.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // The decrypted text is JSON for a voucher row. Its Hash field is decoded into a
                // geolocation row whose PW value is the password checked next.
                data = Secure.DecryptAPP(data);
                tblT_Transaction_Voucher vou = JsonConvert.DeserializeObject<tblT_Transaction_Voucher>(data);
                tblT_Transaction_Geolocation userGeolocation = decodeGeo(vou.Hash);

                if (!checkPassword(vou.UserID, userGeolocation.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                /* Check time transaction */
                if (checkTimeTransaction(vou.UserID))
                {
                    // When checkTimeTransaction reports a hit, the user is passed to fraudDetected
                    // first, so the flag is raised even though the request is then rejected.
                    fraudDetected(vou.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                /* Check transaction limit */
                if (!checkTransactionLimit(vou.UserID))
                {
                    // This is reached only when the monthly limit check fails. Without an approved
                    // KYC row the message quotes the Normal count and amount; with one it quotes
                    // the Premium amount. A missing Normal or Premium row makes building the
                    // message throw, which ends in the catch.
                    var normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                    var kyc = db.tblM_User_KYC.Where(p => p.UserID == vou.UserID && p.isApproved == 1).FirstOrDefault();

                    if (kyc == null)
                    {
                        op.Status = "failed";
                        // Under the id-ID culture the n format groups digits with dots and uses a
                        // comma before two decimals, so a MaxTransaction of 2000000 shows as
                        // 2.000.000,00.
                        op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                // The product name is matched without regard to case. productID is null when no
                // row matches, and it is passed as null to createTransaction.
                String productID = db.tblM_Product.Where(p => p.Product.ToLower() == "voucher").Select(p => p.ProductID).FirstOrDefault();
                // If no voucher has the requested Code, voucher is null, reading its Price below
                // throws, and the catch turns this into an error result.
                tblM_Product_Voucher voucher = db.tblM_Product_Voucher.Where(p => p.Code == vou.Code).FirstOrDefault();

                tblM_User_Balance userB = db.tblM_User_Balance.Where(p => p.UserID == vou.UserID).FirstOrDefault();
                // The balances are stored as encrypted text, so each read decrypts and parses
                // them. bBefore, bBeforeHold and bAfter are the figures later handed to
                // addSettlement.
                double bBefore = Double.Parse(Secure.DecryptDB(userB.Balance));
                double bBeforeHold = Double.Parse(Secure.DecryptDB(userB.BalanceHold));
                // The cost is Price plus AdminFee. For example, a balance of 100000 with price
                // 50000 and fee 2500 leaves 47500. The new value is written to the tracked balance
                // entity before the sufficiency check, and this method saves it only inside the
                // success branch.
                double bNow = Double.Parse(Secure.DecryptDB(userB.Balance)) - (voucher.Price.Value + voucher.AdminFee.Value);
                userB.Balance = Secure.EncryptDB(bNow.ToString());
                double bAfter = Double.Parse(Secure.DecryptDB(userB.Balance));
                userB.DateModified = DateTime.Now;

                // A zero result passes: a balance exactly equal to the cost leaves 0. Any
                // shortfall goes to the not-enough branch.
                if (float.Parse(Secure.DecryptDB(userB.Balance)) >= 0)
                {
                    // If createTransaction returns null, the failed branch below runs and the
                    // voucher row is never added.
                    tblT_Transaction transaction = createTransaction(vou.UserID, productID);

                    if (transaction != null)
                    {
                        vou.ID = Guid.NewGuid().ToString();
                        // The number comes from a database sequence padded to seven digits, so
                        // value 42 becomes VOU-0000042. The partner receives it without the dash,
                        // as VOU0000042.
                        vou.VoucherID = "VOU-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_VoucherID").Single().ToString("0000000");
                        vou.TransactionID = transaction.TransactionID;
                        vou.Phone = vou.Phone;
                        // The prices are copied from the product row, not from the request. Total
                        // is Price plus AdminFee with UniqCode fixed at 0, which matches the
                        // amount deducted above.
                        vou.PricePartnerToCustomer = voucher.PricePartnerToCustomer;
                        vou.Price = voucher.Price;
                        vou.PriceB2B = voucher.PriceB2B;
                        vou.AdminFeePartner = voucher.AdminFeePartner;
                        vou.AdminFee = voucher.AdminFee;
                        vou.Total = voucher.Price + voucher.AdminFee;
                        vou.UniqCode = 0;
                        vou.Status = "created";
                        vou.isPaid = 0;
                        vou.isActive = 1;
                        vou.DateCreated = DateTime.Now;
                        vou.DateModified = DateTime.Now;

                        db.tblT_Transaction_Voucher.Add(vou);

                        // The generic transaction mirrors the voucher amounts. Its payment method
                        // is the one whose uppercased name is BALANCE, or null when there is none.
                        transaction.Amount = vou.Price;
                        transaction.AdminFee = vou.AdminFee;
                        transaction.UniqCode = vou.UniqCode;
                        transaction.Total = vou.Total;
                        transaction.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        // The geolocation decoded from the request hash is tied to the new
                        // transaction and inserted with it.
                        userGeolocation.TransactionID = transaction.TransactionID;
                        userGeolocation.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(userGeolocation);

                        // This first save commits the deduction, the transaction amounts, the
                        // voucher and the geolocation together. As a result, the rows exist before
                        // the settlement is recorded and before the partner is called with this
                        // voucher number.
                        db.SaveChanges();

                        ba.addSettlement("", transaction.TransactionID, bBefore, bAfter, bBeforeHold);

                        OutputModel pay = vo.payVoucher(vou.Phone, vou.Code, vou.VoucherID.Replace("-", ""));

                        // Both success and processing mean the partner accepted the payment. The
                        // payment response is stored, and the partner transaction id is kept for
                        // the status lookup. processing is stored as processed and success as
                        // success, on both the voucher and the transaction.
                        if (pay.Status == "success" || pay.Status == "processing")
                        {
                            PaymentBillingResponseModel pModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pay.Data.ToString());
                            vou.PaymentPayload = JsonConvert.SerializeObject(pModel, Formatting.None);
                            vou.PartnerTransactionID = pModel.transaction_id;
                            vou.DateModified = DateTime.Now;

                            if(pay.Status == "processing")
                            {
                                vou.Status = "processed";
                            }
                            else
                            {
                                vou.Status = pay.Status;
                            }
                            transaction.Status = vou.Status;
                            db.SaveChanges();

                            // A follow-up status query by partner id decides the reply. A success
                            // answer stores the status payload and reports success; any other
                            // answer reports processed and leaves the stored statuses as set
                            // above.
                            OutputModel opPaymentStatus = vo.checkVoucherStatusByTransactionID(vou.PartnerTransactionID);

                            if (opPaymentStatus.Status == "success")
                            {
                                StatusGameVoucherResponseModel sModel = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(opPaymentStatus.Data.ToString());
                                vou.StatusPayload = JsonConvert.SerializeObject(sModel, Formatting.None);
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
                        else if (pay.Status == "failed" || pay.Status == "error")
                        {
                            /* Refund balance */
                            ba.refundBalance(vou.UserID, vou.TransactionID);

                            // After refundBalance runs for this transaction, the failure and the
                            // partner's message are saved on both rows and returned to the caller.
                            vou.Status = "failed";
                            transaction.Status = vou.Status;
                            vou.StatusMessage = pay.Message;
                            transaction.StatusMessage = vou.StatusMessage;
                            db.SaveChanges();

                            op.Status = "failed";
                            op.Message = pay.Message;
                        }
                        else
                        {
                            // Any other partner status leaves both rows at created, with the
                            // balance already deducted and saved. The caller is told the
                            // transaction was created.
                            op.Status = "created";
                            op.Message = "Success created your voucher transaction.";
                        }

                        // The reply data is the view row for this transaction, serialized and
                        // app-encrypted. It is built for every partner outcome, including failure.
                        vw_Transaction_Voucher voucherView = db.vw_Transaction_Voucher.Where(p => p.TransactionID == vou.TransactionID).FirstOrDefault();

                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(voucherView, Formatting.None));
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your voucher transaction.";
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
            catch (Exception e)
            {
                // Any exception ends here, including null lookups and parse failures. Changes
                // already committed by an earlier SaveChanges stay committed.
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }

            return op;
        }

        /// <summary>
        /// Finds one of the user's voucher transactions and returns its status and stored payloads,
        /// each decoded back into its model.
        /// </summary>
        public OutputModel getTransactionVoucherDetail(string data)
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
                tblT_Transaction_Voucher request = JsonConvert.DeserializeObject<tblT_Transaction_Voucher>(data);

                // The request's ID field is compared with the stored VoucherID, the VOU- number,
                // and UserID must match as well, so a lookup only finds the requesting user's
                // rows.
                tblT_Transaction_Voucher his = db.tblT_Transaction_Voucher.Where(p => p.VoucherID == request.ID && p.UserID == request.UserID).FirstOrDefault();

                if (his != null)
                {
                    // Each payload column is optional. A null column leaves the matching model
                    // unset, so a voucher still at created returns little more than its status.
                    PayloadStatusModel pModel = new PayloadStatusModel();

                    pModel.Status = his.Status;

                    if (his.InquiryPayload != null)
                    {
                        pModel.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(his.InquiryPayload);
                    }

                    if (his.PaymentPayload != null)
                    {
                        pModel.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(his.PaymentPayload);
                    }

                    if (his.StatusPayload != null)
                    {
                        pModel.StatusReceiptModel = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(his.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pModel, Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    // A row that does not exist, or that belongs to another user, gives failed.
                    op.Message = "No  transaction detail";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        #region electricity_transaction

        /// <summary>
        /// This follows the voucher flow's checks and balance handling, but the price comes from a
        /// live inquiry with the electricity partner. The inquiry and payment paths depend on the
        /// type row's Type value.
        /// </summary>
        public OutputModel createTransactionElectricity(string data)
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
                tblT_Transaction_Electricity pln = JsonConvert.DeserializeObject<tblT_Transaction_Electricity>(data);
                tblT_Transaction_Geolocation userGeolocation = decodeGeo(pln.Hash);

                if (!checkPassword(pln.UserID, userGeolocation.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                /* Check time transaction */
                if (checkTimeTransaction(pln.UserID))
                {
                    // This is the same timing rule as for vouchers: the user is flagged before the
                    // request is refused.
                    fraudDetected(pln.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                /* Check transaction limit */
                if (!checkTransactionLimit(pln.UserID))
                {
                    // These are the same limit messages as in the voucher flow: Normal limits
                    // without approved KYC, the Premium amount with it.
                    var normal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var premium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                    var kyc = db.tblM_User_KYC.Where(p => p.UserID == pln.UserID && p.isApproved == 1).FirstOrDefault();

                    if (kyc == null)
                    {
                        op.Status = "failed";
                        op.Message = "Anda hanya diperbolehkan melakukan " + normal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", normal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", premium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;

                }

                // TypeID from the request selects the type row. If none exists, reading pType.Type
                // throws and the catch returns error.
                tblM_Product_Electricity_Type pType = db.tblM_Product_Electricity_Type.Where(p => p.ID == pln.TypeID).FirstOrDefault();

                OutputModel inquiryOP = new OutputModel();


                // Only the exact value postpaid takes the postpaid inquiry. Any other value is
                // treated as prepaid and sends the product Code along with the customer id.
                if (pType.Type == "postpaid")
                {
                    inquiryOP = li.inquiryPLNPostpaid(pln.CustomerID);
                }
                else
                {
                    inquiryOP = li.inquiryPLNPrepaid(pln.CustomerID, pln.Code);
                }

                // A failed inquiry returns the inquiry result itself rather than op, so its status
                // and message reach the caller unchanged and no balance is deducted.
                if (inquiryOP.Status == "success")
                {

                    InquiryModel iModel = JsonConvert.DeserializeObject<InquiryModel>(inquiryOP.Data.ToString());
                    pln.InquiryPayload = JsonConvert.SerializeObject(iModel, Formatting.None);

                    // Prepaid totals come from the catalogue row for the Code: Price plus AdminFee
                    // plus UniqCode 0, so 100000 + 2500 gives 102500. Postpaid totals come from
                    // the inquiry: total_price 200000 plus admin_fee 3000 gives 203000.
                    if (pType.Type == "prepaid")
                    {
                        tblM_Product_Electricity prePlnPrice = db.tblM_Product_Electricity.Where(p => p.Code == pln.Code).FirstOrDefault();

                        pln.PricePartnerToCustomer = prePlnPrice.PricePartnerToCustomer;
                        pln.AdminFee = prePlnPrice.AdminFee;
                        pln.Price = prePlnPrice.Price;
                        pln.UniqCode = 0;
                        pln.Total = prePlnPrice.Price + prePlnPrice.AdminFee + pln.UniqCode;
                    }
                    else
                    {
                        pln.AdminFee = iModel.admin_fee;
                        pln.Total = iModel.total_price + iModel.admin_fee;
                    }

                    // For both types, Price, PriceB2B and AdminFeePartner are then taken from the
                    // inquiry response. Total keeps the value set in the branch above, and that
                    // value is what gets deducted.
                    pln.Price = iModel.transaction_amount;
                    pln.PriceB2B = iModel.partner_price;
                    pln.AdminFeePartner = iModel.admin_fee;
                    pln.UniqCode = 0;

                    tblM_User_Balance userB = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                    double bBefore = Double.Parse(Secure.DecryptDB(userB.Balance));
                    double bBeforeHold = Double.Parse(Secure.DecryptDB(userB.BalanceHold));
                    // Only Total is deducted. As for vouchers, the new balance is set on the
                    // entity before the check, and a zero result is still allowed.
                    double bNow = Double.Parse(Secure.DecryptDB(userB.Balance)) - pln.Total.Value;
                    userB.Balance = Secure.EncryptDB(bNow.ToString());
                    double bAfter = Double.Parse(Secure.DecryptDB(userB.Balance));
                    userB.DateModified = DateTime.Now;

                    if (float.Parse(Secure.DecryptDB(userB.Balance)) >= 0)
                    {
                        tblT_Transaction trx = createTransaction(pln.UserID, pType.ProductID);

                        if (trx != null)
                        {
                            pln.ID = Guid.NewGuid().ToString();
                            // The id is built from a sequence as for vouchers, so 42 gives
                            // ELE-0000042. Postpaid payment sends it with the dash and prepaid
                            // payment without it.
                            pln.ElectricityID = "ELE-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_ElectricityID").Single().ToString("0000000");
                            pln.TypeID = pType.ID;
                            pln.TransactionID = trx.TransactionID;
                            pln.CustomerID = pln.CustomerID;
                            pln.Status = "created";
                            pln.isPaid = 0;
                            pln.isActive = 1;
                            pln.DateCreated = DateTime.Now;
                            pln.DateModified = DateTime.Now;

                            pln.InquiryPayload = JsonConvert.SerializeObject(iModel, Formatting.None);

                            db.tblT_Transaction_Electricity.Add(pln);

                            // The generic transaction mirrors the electricity row's amounts and
                            // uses the BALANCE payment method.
                            trx.Amount = pln.Price;
                            trx.AdminFee = pln.AdminFee;
                            trx.UniqCode = pln.UniqCode;
                            trx.Total = pln.Total;
                            trx.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                            userGeolocation.TransactionID = trx.TransactionID;
                            userGeolocation.DateCreated = DateTime.Now;
                            db.tblT_Transaction_Geolocation.Add(userGeolocation);

                            // The deduction, transaction, electricity row and geolocation are
                            // committed together before the settlement and the partner payment.
                            db.SaveChanges();

                            ba.addSettlement("", trx.TransactionID, bBefore, bAfter, bBeforeHold);

                            OutputModel pay = new OutputModel();

                            // Payment follows the same postpaid and prepaid split as the inquiry
                            // did.
                            if (pType.Type == "postpaid")
                            {
                                pay = li.payPLNPostpaid(pln.CustomerID, pln.ElectricityID);
                            }
                            else
                            {
                                pay = li.payPLNPrepaid(pln.CustomerID, pln.Code, pln.ElectricityID.Replace("-", ""));
                            }

                            // Partner acceptance is mapped as in the voucher flow: processing is
                            // stored as processed and success as success, on both rows, together
                            // with the payment payload and the partner transaction id.
                            if (pay.Status == "success" || pay.Status == "processing")
                            {
                                PaymentBillingResponseModel pModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pay.Data.ToString());
                                pln.PaymentPayload = JsonConvert.SerializeObject(pModel, Formatting.None);
                                pln.PartnerTransactionID = pModel.transaction_id;
                                pln.DateModified = DateTime.Now;

                                if (pay.Status == "processing")
                                {
                                    pln.Status = "processed";
                                }
                                else
                                {
                                    pln.Status = pay.Status;
                                }
                                trx.Status = pln.Status;
                                db.SaveChanges();

                                OutputModel opPaymentStatus = li.checkPLNPostpaidStatusByTransactionID(pln.PartnerTransactionID);

                                if (opPaymentStatus.Status == "success")
                                {
                                    StatusPLNPrepaidResponseModel stModel = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(opPaymentStatus.Data.ToString());
                                    pln.StatusPayload = JsonConvert.SerializeObject(stModel, Formatting.None);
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
                            else if (pay.Status == "failed" || pay.Status == "error")
                            {
                                /* Refund balance */
                                ba.refundBalance(pln.UserID, pln.TransactionID);

                                // Once the balance is refunded, the failure and the partner's
                                // message are saved on both rows and returned as the reply
                                // message.
                                pln.Status = "failed";
                                trx.Status = pln.Status;
                                pln.StatusMessage = pay.Message;
                                trx.StatusMessage = pln.StatusMessage;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = pay.Message;
                            }
                            else
                            {
                                // An unrecognised partner status leaves both rows at created, with
                                // the deduction already saved.
                                op.Status = "created";
                                op.Message = "Success created your electricity transaction.";
                            }
                            // Unlike the voucher reply, the data here is the electricity row
                            // itself, with its inquiry, payment and any status payloads,
                            // serialized and app-encrypted.
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pln, Formatting.None));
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
                    return inquiryOP;
                }
            }
            catch (Exception e)
            {
                // Exceptions end here with status error. Anything saved by an earlier SaveChanges
                // in this call stays saved.
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }

            return op;
        }


        #endregion
    }
}
