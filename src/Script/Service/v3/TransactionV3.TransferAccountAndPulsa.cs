/*
 * Handles two purchases paid from the user's stored balance: a transfer to the account in
 * TransferTo, and a pulsa purchase priced from a product table. Each request arrives as one
 * encrypted JSON string, and the reply is given by setting Status, Message and Data on op and
 * returning it. Both methods run the same gates in order: decrypt and deserialize, decode Hash
 * into a geolocation record, then the password check, the fraud timing check and the monthly limit
 * check, each returning "failed" early. Past the gates each method debits the decrypted balance,
 * refuses a negative result, creates a transaction, saves the detail and geolocation rows and
 * records a settlement; the transfer then calls addBalanceFromTransferAccount and marks itself
 * completed, while pulsa calls the partner and maps its reply onto the stored status. Any
 * exception becomes an "error" status carrying the exception message.
 */
using Newtonsoft.Json;
using Talberex.Int.Model.Service;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Sec;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        //------------------------------------------------------v3

        public OutputModel createTransactionTransferAccount(string data)
        {
            try
            {
                // A null or empty payload is rejected before decryption, so no lookup or
                // geolocation decoding happens for it.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // The decrypted JSON is deserialized straight into the entity that is inserted
                // later, so client-sent fields such as TransferFrom, TransferTo, Amount and Notes
                // are stored as sent.
                data = Secure.DecryptAPP(data);

                tblT_Transaction_Transfer_Account trf = JsonConvert.DeserializeObject<tblT_Transaction_Transfer_Account>(data);
                // decodeGeo turns the Hash field into the geolocation entity; its PW value feeds
                // the password check, and the same object is inserted once a transaction ID
                // exists.
                var geolocation = decodeGeo(trf.Hash);

                //PasswordCheck
                if (!checkPassword(trf.UserID, geolocation.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                //#fraud detection
                if (checkTimeTransaction(trf.UserID))
                {
                    // When checkTimeTransaction returns true, fraudDetected is called for the user
                    // before the rejection, and the user is only told to contact the admin.
                    fraudDetected(trf.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                // The bounds are inclusive and apply to Amount alone, before any fee: 10,000 and
                // 100,000,000 pass, while 9,999 and 100,000,001 are rejected.
                if (trf.Amount < 10000)
                {
                    op.Status = "failed";
                    op.Message = "Minimal jumlah transfer adalah Rp. 10.000";
                    op.Data = null;
                    return op;
                }

                if (trf.Amount > 100000000)
                {
                    op.Status = "failed";
                    op.Message = "Maksimal jumlah transfer adalah Rp. 100.000.000";
                    op.Data = null;
                    return op;
                }


                // When the limit check fails, the message depends on KYC. A user with no approved
                // KYC row gets the Normal tier count and amount limits and a prompt to finish KYC.
                // Otherwise the user gets the Premium tier amount limit. A missing tier row used
                // by the chosen branch throws and ends as an error.
                if (!checkTransactionLimit(trf.UserID))
                {
                    tblM_User_Balance_Limit normalTierUser = db.tblM_User_Balance_Limit
                        .Where(p => p.Type == "Normal")
                        .FirstOrDefault();

                    tblM_User_Balance_Limit premiumTierUser = db.tblM_User_Balance_Limit
                        .Where(p => p.Type == "Premium")
                        .FirstOrDefault();

                    if(db.tblM_User_KYC.Where(p => p.UserID == trf.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        // The id-ID culture with the n format groups with dots and uses a decimal
                        // comma, so a MaxTransaction of 5000000 renders as 5.000.000,00.
                        op.Message = "Anda hanya diperbolehkan melakukan " + normalTierUser.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", normalTierUser.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    } else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", premiumTierUser.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                // With no balance row for the user, user is null, so the decrypt below throws and
                // the request ends in the catch.
                var user = db.tblM_User_Balance
                   .Where(p => p.UserID == trf.UserID)
                   .FirstOrDefault();

                // oriB keeps the balance before the debit and holdB the held balance; both go to
                // addSettlement after the first save, together with newB.
                double oriB = double.Parse(Secure.DecryptDB(user.Balance));
                double holdB = double.Parse(Secure.DecryptDB(user.BalanceHold));

                var transferAccountProduct = db.tblM_Product
                    .Where(p => p.Product == "Transfer Account")
                    .FirstOrDefault();

                var transferAccountFee = db.tblM_Product_AdminFee
                    .Where(p => p.ProductID == transferAccountProduct.ProductID)
                    .FirstOrDefault();

                // Worked example: a balance of 100,000, an Amount of 50,000 and a promo fee of
                // 2,500 give 50,000 and then 47,500. The fee is chosen by the same isPromo rule
                // used for the stored records below.
                double currentBalance = double.Parse(Secure.DecryptDB(user.Balance));
                double balanceAfterAmount = (double)(currentBalance - trf.Amount);
                double balanceAfterFee = (double)(balanceAfterAmount - (transferAccountFee.isPromo == 1 ? transferAccountFee.PromoAdminFee : transferAccountFee.AdminFee));

                // The debited value is written encrypted onto the balance row before the
                // sufficiency test, and newB is read back from that encrypted value, so the
                // settlement gets exactly what was stored.
                user.Balance = Secure.EncryptDB(balanceAfterFee.ToString());
                double newB = double.Parse(Secure.DecryptDB(user.Balance));
                user.DateModified = DateTime.Now;

                // The test reads the stored value. A balance of 40,000 against 50,000 plus a 2,500
                // fee returns failed before createTransaction is called, while a result of exactly
                // zero is allowed.
                if (float.Parse(Secure.DecryptDB(user.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    var type = db.tblM_Product
                    .Where(p => p.Product == "Transfer Account")
                    .FirstOrDefault();

                    // createTransaction supplies the parent transaction; a null result means no
                    // detail row is added and the request fails.
                    var transaction = createTransaction(trf.UserID, type.ProductID);
                    if (transaction == null)
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your transfer request to that account.";
                        op.Data = null;
                    }
                    else
                    {
                        trf.ID = Guid.NewGuid().ToString();
                        // The next value of the database sequence is padded to seven digits, so a
                        // value of 42 becomes TRA-0000042.
                        trf.TransferAccountID = "TRA-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferAccountID").Single().ToString("0000000");

                        // The detail row and the parent transaction are kept in step: status,
                        // amount, admin fee, unique code and total are set on both.
                        trf.TransactionID = transaction.TransactionID;
                        trf.TransferFrom = trf.TransferFrom;
                        trf.TransferTo = trf.TransferTo;
                        trf.Status = "created";
                        transaction.Status = trf.Status;
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        transaction.Amount = trf.Amount;

                        var adminFee = db.tblM_Product_AdminFee
                            .Where(p => p.ProductID == type.ProductID)
                            .FirstOrDefault();

                        // An isPromo of 1 selects PromoAdminFee for both records; any other value
                        // selects AdminFee.
                        if (adminFee.isPromo == 1)
                        {
                            trf.AdminFee = adminFee.PromoAdminFee;
                            transaction.AdminFee = adminFee.PromoAdminFee;
                        }
                        else
                        {
                            trf.AdminFee = adminFee.AdminFee;
                            transaction.AdminFee = adminFee.AdminFee;
                        }

                        trf.Notes = trf.Notes;

                        // UniqCode is fixed at zero here, so Total is Amount plus AdminFee, for
                        // example 50,000 + 2,500 + 0 = 52,500.
                        trf.UniqCode = 0;
                        transaction.UniqCode = trf.UniqCode;
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        transaction.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;

                        // The payment method is matched on the name BALANCE in upper case; with no
                        // match, FirstOrDefault leaves the default ID.
                        transaction.PaymentMethodID = db.tblM_Payment_Method
                            .Where(p => p.Name.ToUpper() == "BALANCE")
                            .Select(p => p.PaymentMethodID)
                            .FirstOrDefault();

                        db.tblT_Transaction_Transfer_Account.Add(trf);

                        geolocation.TransactionID = transaction.TransactionID;
                        geolocation.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(geolocation);

                        // The first save persists the transfer as created and unpaid, the
                        // geolocation row and the pending balance change. This happens before the
                        // settlement or the recipient call runs.
                        db.SaveChanges();

                        // The settlement gets the balances before and after the debit plus the
                        // held balance. addBalanceFromTransferAccount then receives TransferTo and
                        // Amount cast to float, without the fee.
                        ba.addSettlement("", transaction.TransactionID, oriB, newB, holdB);

                        ba.addBalanceFromTransferAccount(trf.TransferTo, (float)trf.Amount, transaction.TransactionID);

                        //#updatestatustransaksi
                        trf.Status = "completed";
                        // The transfer is marked completed and paid and saved again only after
                        // both calls return. If either throws, the record stays created and unpaid
                        // from the first save, and the reply is an error.
                        transaction.Status = trf.Status;
                        trf.isPaid = 1;
                        db.SaveChanges();

                        // The reply is read from the view by the new TransferAccountID, serialized
                        // and encrypted with EncryptAPP; a missing view row serializes as null.
                        var transferResponse = db.vw_Transaction_Transfer_Account
                                .Where(p => p.TransferAccountID == trf.TransferAccountID)
                                .FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(transferResponse));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a dereference of a null lookup above, ends here with
                // its message and no data.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }

        //PULSA
        public OutputModel createTransactionPulsa(string data)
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

                tblT_Transaction_Pulsa pul = JsonConvert.DeserializeObject<tblT_Transaction_Pulsa>(data);
                var geolocation = decodeGeo(pul.Hash);

                //PasswordCheck
                if (!checkPassword(pul.UserID, geolocation.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                //#fraud detection
                if (checkTimeTransaction(pul.UserID))
                {
                    fraudDetected(pul.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                if (!checkTransactionLimit(pul.UserID))
                {
                    tblM_User_Balance_Limit normalTierUser = db.tblM_User_Balance_Limit
                        .Where(p => p.Type == "Normal")
                        .FirstOrDefault();

                    tblM_User_Balance_Limit premiumTierUser = db.tblM_User_Balance_Limit
                        .Where(p => p.Type == "Premium")
                        .FirstOrDefault();

                    // The same KYC-based choice of message as in the transfer: Normal tier limits
                    // without approved KYC, and the Premium amount limit with it.
                    if (db.tblM_User_KYC.Where(p => p.UserID == pul.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        op.Message = "Anda hanya diperbolehkan melakukan " + normalTierUser.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", normalTierUser.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", premiumTierUser.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                // The product ID is matched on the lower-cased name and the price row on the
                // client's Code. An unknown Code leaves pulsaPrice null, and the price arithmetic
                // below throws into the error path. There is no amount range check here; the
                // charge comes from this row.
                var pulsaProductID = db.tblM_Product
                    .Where(p => p.Product.ToLower() == "pulsa")
                    .Select(p => p.ProductID)
                    .FirstOrDefault();

                var pulsaPrice = db.tblM_Product_Pulsa
                    .Where(p => p.Code == pul.Code)
                    .FirstOrDefault();

                //#getbalance
                var user = db.tblM_User_Balance
                .Where(p => p.UserID == pul.UserID)
                .FirstOrDefault();

                double OriBalance = double.Parse(Secure.DecryptDB(user.Balance));

                double holdBalance = double.Parse(Secure.DecryptDB(user.BalanceHold));

                double currentBalance = double.Parse(Secure.DecryptDB(user.Balance));
                // The charge is Price plus AdminFee from the price row. A balance of 30,000 with a
                // Price of 25,000 and an AdminFee of 1,500 leaves 3,500, while a balance of 20,000
                // gives -6,500 and fails below.
                double balanceAfterPayment = currentBalance - ((double)pulsaPrice.Price + (double)pulsaPrice.AdminFee);

                user.Balance = Secure.EncryptDB(balanceAfterPayment.ToString());
                double newBalance = double.Parse(Secure.DecryptDB(user.Balance));

                user.DateModified = DateTime.Now;

                if (float.Parse(Secure.DecryptDB(user.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    var transaction = createTransaction(pul.UserID, pulsaProductID);
                    if (transaction == null)
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your pulsa transaction.";
                        op.Data = null;
                    }
                    else
                    {
                        pul.ID = Guid.NewGuid().ToString();
                        // A sequence value of 42 becomes PUL-0000042; the dash is stripped to
                        // PUL0000042 when the ID is passed to payPulsa.
                        pul.PulsaID = "PUL-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PulsaID").Single().ToString("0000000");

                        pul.TransactionID = transaction.TransactionID;
                        pul.Phone = pul.Phone;
                        // All price fields, including the partner and B2B prices, come from the
                        // price row and not from the client payload, and Total is Price plus
                        // AdminFee with a UniqCode of zero.
                        pul.TypeID = pulsaPrice.TypeID;
                        pul.PricePartnerToCustomer = pulsaPrice.PricePartnerToCustomer;
                        pul.Price = pulsaPrice.Price;
                        pul.PriceB2B = pulsaPrice.PriceB2B;
                        pul.AdminFeePartner = pulsaPrice.AdminFeePartner;
                        pul.AdminFee = pulsaPrice.AdminFee;
                        pul.Total = pulsaPrice.Price + pulsaPrice.AdminFee;
                        pul.UniqCode = 0;
                        pul.Status = "created";
                        pul.isPaid = 0;
                        pul.isActive = 1;
                        pul.DateCreated = DateTime.Now;
                        pul.DateModified = DateTime.Now;

                        db.tblT_Transaction_Pulsa.Add(pul);

                        //#updatetransaction
                        transaction.Amount = pulsaPrice.Price;
                        transaction.AdminFee = pulsaPrice.AdminFee;
                        transaction.UniqCode = pul.UniqCode;
                        transaction.Total = pulsaPrice.Price + pulsaPrice.AdminFee;

                        transaction.PaymentMethodID = db.tblM_Payment_Method
                            .Where(p => p.Name.ToUpper() == "BALANCE")
                            .Select(p => p.PaymentMethodID)
                            .FirstOrDefault();

                        //#geolocation
                        geolocation.TransactionID = transaction.TransactionID;
                        geolocation.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(geolocation);

                        //#savetodatabase
                        db.SaveChanges();

                        // The first save and the settlement happen before the partner call, so the
                        // debit and the created record already exist if payPulsa or a later step
                        // throws.
                        ba.addSettlement("", transaction.TransactionID, OriBalance, newBalance, holdBalance);

                        //#process
                        var responsePulsa = pu.payPulsa(pul.Phone, pul.Code, pul.PulsaID.Replace("-", ""));

                        //if has response
                        if (responsePulsa.Status == "success" || responsePulsa.Status == "processing")
                        {
                            // Success and processing replies both carry a payload that is parsed
                            // as PaymentBillingResponseModel; its transaction_id becomes
                            // PartnerTransactionID, which the status lookup below uses.
                            PaymentBillingResponseModel PayPulsaResponse = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(responsePulsa.Data.ToString());
                            pul.PaymentPayload = JsonConvert.SerializeObject(PayPulsaResponse);
                            pul.PartnerTransactionID = PayPulsaResponse.transaction_id;
                            pul.DateModified = DateTime.Now;

                            // A processing reply is stored as processed and a success reply as
                            // success, and the transaction takes the same status.
                            if (responsePulsa.Status == "processing")
                            {
                                pul.Status = "processed";
                            }
                            else
                            {
                                pul.Status = responsePulsa.Status;
                            }

                            transaction.Status = pul.Status;

                            db.SaveChanges();

                            //if success response, check the status
                            var responseCheckStatusPulsa = pu.checkPulsaStatusByTransactionID(pul.PartnerTransactionID);

                            // The immediate status lookup only decides the reply. Success stores
                            // the status payload and answers success. Anything else answers
                            // processed, and the stored status stays as set above.
                            if (responseCheckStatusPulsa.Status == "success")
                            {
                                StatusAirtimeResponseModel CheckStatusPulsaResponse = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(responseCheckStatusPulsa.Data.ToString());
                                pul.StatusPayload = JsonConvert.SerializeObject(CheckStatusPulsaResponse);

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
                        else if (responsePulsa.Status == "failed")
                        {
                            // On a failed reply, refundBalance is called for the user and
                            // transaction first. The partner's message is then stored on both
                            // records, saved and returned.
                            ba.refundBalance(pul.UserID, pul.TransactionID);
                            pul.Status = responsePulsa.Status;
                            transaction.Status = pul.Status;
                            pul.StatusMessage = responsePulsa.Message;
                            transaction.StatusMessage = pul.StatusMessage;

                            db.SaveChanges();

                            op.Status = "failed";
                            op.Message = responsePulsa.Message;
                        }
                        else
                        {
                            // Any other partner status leaves both records at created and reports
                            // created.
                            op.Status = "created";
                            op.Message = "Success created your pulsa transaction.";
                        }

                        // Every branch that reached the partner fills Data from the pulsa view by
                        // TransactionID, so a failed reply still returns the record.
                        var pulsaResponse = db.vw_Transaction_Pulsa
                                .Where(p => p.TransactionID == pul.TransactionID)
                                .FirstOrDefault();
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pulsaResponse));
                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions from decryption, parsing, lookups or partner calls end here; nothing
                // saved before the throw is undone in this method.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }
    }
}
