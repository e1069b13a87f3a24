/*
 * Creates balance withdrawals and places user transactions on hold. Both withdraw entry points
 * decrypt and deserialize a request, then check the password, the amount range and the monthly
 * limit. They then deduct the amount plus an admin fee from the encrypted balance, save the
 * withdraw and geolocation rows, record a settlement and request a payout. Every result is
 * reported through the shared op object. checkTimeTransaction counts a user's transactions in the
 * last two minutes and, at three or more, calls holdTransaction, which sets each open transaction
 * and its product-specific detail row to "on hold".
 */
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.MM;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Sec;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// Takes an APP-encrypted JSON withdraw request and returns op with Status "success",
        /// "failed" or "error". On success, op.Data holds the encrypted JSON of the saved withdraw
        /// as read back from vw_Transaction_Withdraw. The validation steps run in order and each
        /// returns early, so a request with a wrong password is rejected before its amount is
        /// looked at.
        /// </summary>
        public OutputModel createTransactionWithdraw(string data)
        {
            try
            {
                // Null and empty input are both rejected here, before decryption is attempted.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                data = Secure.DecryptAPP(data);

                var wit = Newtonsoft.Json.JsonConvert.DeserializeObject<tblT_Transaction_Withdraw>(data);

                // The geolocation record decoded from the request hash carries the password to
                // check, and it is stored later against the new transaction.
                var geo = decodeGeo(wit.Hash);

                if (!checkPassword(wit.UserID, geo.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                // The accepted range is 10000 to 100000000 inclusive. A null Amount passes both
                // checks because nullable comparisons with null are false, and it then throws at
                // Amount.Value below, which ends in the "error" branch.
                if (wit.Amount < 10000)
                {
                    op.Status = "failed";
                    op.Message = "Minimal jumlah penarikan adalah Rp. 10.000";
                    op.Data = null;
                    return op;
                }

                if (wit.Amount > 100000000)
                {
                    op.Status = "failed";
                    op.Message = "Maksimal jumlah penarikan adalah Rp. 100.000.000";
                    op.Data = null;
                    return op;
                }

                // A false result means the monthly limit has been reached. The message then
                // depends on whether the user has an approved KYC row.
                if (!checkTransactionLimit(wit.UserID))
                {
                    var limitn = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var limitp = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                    // Without an approved KYC, the message quotes the "Normal" limit's transaction
                    // count and amount. With one, it quotes only the "Premium" amount.
                    if (db.tblM_User_KYC.Where(p => p.UserID == wit.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        // The id-ID "n" format uses dots for grouping and a comma for decimals, so
                        // a limit of 5000000 appears as "5.000.000,00".
                        op.Message = "Anda hanya diperbolehkan melakukan " +
                            limitn.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " +
                                    string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitn.MaxTransaction).Replace("Rp", "")
                            + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " +
                                    string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitp.MaxTransaction).Replace("Rp", "")
                                    + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }
                    return op;
                }

                // If the "Withdraw" product, its fee row or the user's balance row is missing, the
                // member access below throws, and the catch reports the exception message.
                var withdrawProduct = db.tblM_Product.Where(p => p.Product == "Withdraw").FirstOrDefault();
                var withdrawProductID = withdrawProduct.ProductID;
                var withdrawFee = db.tblM_Product_AdminFee.Where(p => p.ProductID == withdrawProductID).FirstOrDefault();
                var user_balance = db.tblM_User_Balance.Where(p => p.UserID == wit.UserID).FirstOrDefault();
                // The opening balance and the held amount are captured before any change, because
                // addSettlement needs the before and after values.
                var balanceawal = double.Parse(Secure.DecryptDB(user_balance.Balance));
                var holdawal = double.Parse(Secure.DecryptDB(user_balance.BalanceHold));
                double tot = double.Parse(Secure.DecryptDB(user_balance.Balance)) - wit.Amount.Value;
                // The fee is PromoAdminFee when isPromo is 1, otherwise AdminFee. For example, a
                // balance of 500000, a withdrawal of 100000 and a fee of 2500 leave 397500.
                var balance = tot - (withdrawFee.isPromo == 1 ? withdrawFee.PromoAdminFee : withdrawFee.AdminFee).Value;
                // The new balance is encrypted back onto the tracked balance entity. balanceakhir
                // is read back through decrypt and parse, so the settlement receives the value
                // exactly as it was stored.
                user_balance.Balance = Secure.EncryptDB(balance.ToString());
                var balanceakhir = double.Parse(Secure.DecryptDB(user_balance.Balance));
                user_balance.DateModified = DateTime.Now;

                // A resulting balance of exactly zero is accepted. Only a negative result takes
                // the insufficient-funds branch.
                if (float.Parse(Secure.DecryptDB(user_balance.Balance)) >= 0)
                {
                    var type = db.tblM_Product.Where(p => p.Product == "Withdraw").FirstOrDefault();
                    // createTransaction builds the parent transaction for the Withdraw product. A
                    // null result gives the "failed" response without a withdraw row.
                    var trx = createTransaction(wit.UserID, type.ProductID);
                    if (trx != null)
                    {
                        wit.ID = Guid.NewGuid().ToString();
                        // The value comes from the database sequence, zero-padded to seven digits,
                        // so 42 becomes "WTD-0000042". Larger numbers simply grow longer.
                        wit.WithdrawID = "WTD-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WithdrawID").Single().ToString("0000000");
                        wit.TransactionID = trx.TransactionID;
                        wit.UserBankID = wit.UserBankID;
                        wit.Status = "created";
                        wit.isPaid = 0;
                        wit.isActive = 1;
                        wit.Amount = wit.Amount;
                        trx.Amount = wit.Amount;
                        // The fee is chosen with the same isPromo rule used for the balance
                        // deduction, so the recorded fee matches what was taken from the balance.
                        var admin = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();
                        if (admin.isPromo == 1)
                        {
                            wit.AdminFee = admin.PromoAdminFee;
                            trx.AdminFee = admin.PromoAdminFee;
                        }
                        else
                        {
                            wit.AdminFee = admin.AdminFee;
                            trx.AdminFee = admin.AdminFee;
                        }
                        wit.UniqCode = 0;
                        trx.UniqCode = wit.UniqCode;
                        // UniqCode is fixed at 0, so Total is Amount plus AdminFee, for example
                        // 100000 + 2500 = 102500. A null operand makes Total null.
                        wit.Total = (wit.Amount + wit.AdminFee) + wit.UniqCode;
                        trx.Total = wit.Total;
                        // The payment method is matched on the upper-cased name "BALANCE". If no
                        // row matches, FirstOrDefault yields the type's default value.
                        trx.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        wit.DateCreated = DateTime.Now;
                        wit.DateModified = DateTime.Now;
                        db.tblT_Transaction_Withdraw.Add(wit);

                        // The geolocation row is linked to the new transaction so it can be saved
                        // with it.
                        geo.TransactionID = trx.TransactionID;
                        geo.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geo);

                        // This first save writes the balance change together with the new withdraw
                        // and geolocation rows. The payout step below runs only after these rows
                        // exist.
                        db.SaveChanges();

                        // The settlement records the opening balance, the balance after the
                        // deduction and the unchanged held amount for this transaction.
                        ba.addSettlement("", trx.TransactionID, balanceawal, balanceakhir, holdawal);

                        Withdraw w = new Withdraw();
                        // The payout is requested by the transaction ID saved above. A null result
                        // leaves the withdraw with status "created", and the call still returns
                        // success.
                        var payout = w.createPayout(wit.TransactionID);
                        if (payout != null)
                        {
                            // The partner's reference and status are copied onto both the withdraw
                            // and the transaction, and a second SaveChanges persists them.
                            wit.PartnerReferenceID = payout.ReferenceID;
                            wit.Status = payout.Status;
                            trx.Status = payout.Status;
                            wit.DateModified = payout.DateModified;
                            db.SaveChanges();
                        }

                        // The response is built from the view row for the new WithdrawID,
                        // serialized without indentation and encrypted for the app.
                        var withdrawView = db.vw_Transaction_Withdraw.Where(p => p.WithdrawID == wit.WithdrawID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success created your withdrawal request to that account.";
                        op.Data = Secure.EncryptAPP(Newtonsoft.Json.JsonConvert.SerializeObject(withdrawView, Newtonsoft.Json.Formatting.None));
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your withdrawal request to that account.";
                        op.Data = null;
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Saldo Anda tidak mencukupi untuk melakukan penarikan";
                    op.Data = null;
                }
            }
            catch (Exception e)
            {
                // Any exception, including failed decryption, parsing or database errors, is
                // reported as "error" with the exception's message.
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }

            // op is a shared member, so a caller sees the fields set by the latest call.
            return op;
        }

        /// <summary>
        /// Runs the same steps, checks and messages as createTransactionWithdraw, including the
        /// password check through geo.PW, and returns through the same shared op.
        /// </summary>
        public OutputModel createTransactionWithdrawPIN(string data)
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

                var wit = Newtonsoft.Json.JsonConvert.DeserializeObject<tblT_Transaction_Withdraw>(data);

                var geo = decodeGeo(wit.Hash);

                // The request is verified with checkPassword against the PW field of the decoded
                // geolocation, just as in the non-PIN method.
                if (!checkPassword(wit.UserID, geo.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (wit.Amount < 10000)
                {
                    op.Status = "failed";
                    op.Message = "Minimal jumlah penarikan adalah Rp. 10.000";
                    op.Data = null;
                    return op;
                }

                if (wit.Amount > 100000000)
                {
                    op.Status = "failed";
                    op.Message = "Maksimal jumlah penarikan adalah Rp. 100.000.000";
                    op.Data = null;
                    return op;
                }

                if (!checkTransactionLimit(wit.UserID))
                {
                    var limitn = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var limitp = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                    if (db.tblM_User_KYC.Where(p => p.UserID == wit.UserID && p.isApproved == 1).FirstOrDefault() == null)
                    {
                        op.Status = "failed";
                        op.Message = "Anda hanya diperbolehkan melakukan " +
                            limitn.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " +
                                    string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitn.MaxTransaction).Replace("Rp", "")
                            + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " +
                                    string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitp.MaxTransaction).Replace("Rp", "")
                                    + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }
                    return op;
                }

                var withdrawProduct = db.tblM_Product.Where(p => p.Product == "Withdraw").FirstOrDefault();
                var withdrawProductID = withdrawProduct.ProductID;
                var withdrawFee = db.tblM_Product_AdminFee.Where(p => p.ProductID == withdrawProductID).FirstOrDefault();
                var user_balance = db.tblM_User_Balance.Where(p => p.UserID == wit.UserID).FirstOrDefault();
                var balanceawal = double.Parse(Secure.DecryptDB(user_balance.Balance));
                var holdawal = double.Parse(Secure.DecryptDB(user_balance.BalanceHold));
                double tot = double.Parse(Secure.DecryptDB(user_balance.Balance)) - wit.Amount.Value;
                var balance = tot - (withdrawFee.isPromo == 1 ? withdrawFee.PromoAdminFee : withdrawFee.AdminFee).Value;
                user_balance.Balance = Secure.EncryptDB(balance.ToString());
                var balanceakhir = double.Parse(Secure.DecryptDB(user_balance.Balance));
                user_balance.DateModified = DateTime.Now;

                // As in the method above, the reduced balance is already set on the tracked entity
                // when this check runs. It is saved by the SaveChanges in the success path.
                if (float.Parse(Secure.DecryptDB(user_balance.Balance)) >= 0)
                {
                    var type = db.tblM_Product.Where(p => p.Product == "Withdraw").FirstOrDefault();
                    var trx = createTransaction(wit.UserID, type.ProductID);
                    if (trx != null)
                    {
                        wit.ID = Guid.NewGuid().ToString();
                        wit.WithdrawID = "WTD-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WithdrawID").Single().ToString("0000000");
                        wit.TransactionID = trx.TransactionID;
                        wit.UserBankID = wit.UserBankID;
                        wit.Status = "created";
                        wit.isPaid = 0;
                        wit.isActive = 1;
                        wit.Amount = wit.Amount;
                        trx.Amount = wit.Amount;
                        var admin = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();
                        if (admin.isPromo == 1)
                        {
                            wit.AdminFee = admin.PromoAdminFee;
                            trx.AdminFee = admin.PromoAdminFee;
                        }
                        else
                        {
                            wit.AdminFee = admin.AdminFee;
                            trx.AdminFee = admin.AdminFee;
                        }
                        wit.UniqCode = 0;
                        trx.UniqCode = wit.UniqCode;
                        wit.Total = (wit.Amount + wit.AdminFee) + wit.UniqCode;
                        trx.Total = wit.Total;
                        trx.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        wit.DateCreated = DateTime.Now;
                        wit.DateModified = DateTime.Now;
                        db.tblT_Transaction_Withdraw.Add(wit);

                        geo.TransactionID = trx.TransactionID;
                        geo.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geo);

                        db.SaveChanges();

                        ba.addSettlement("", trx.TransactionID, balanceawal, balanceakhir, holdawal);

                        Withdraw w = new Withdraw();
                        var payout = w.createPayout(wit.TransactionID);
                        if (payout != null)
                        {
                            wit.PartnerReferenceID = payout.ReferenceID;
                            wit.Status = payout.Status;
                            trx.Status = payout.Status;
                            wit.DateModified = payout.DateModified;
                            db.SaveChanges();
                        }

                        var withdrawView = db.vw_Transaction_Withdraw.Where(p => p.WithdrawID == wit.WithdrawID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success created your withdrawal request to that account.";
                        op.Data = Secure.EncryptAPP(Newtonsoft.Json.JsonConvert.SerializeObject(withdrawView, Newtonsoft.Json.Formatting.None));
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your withdrawal request to that account.";
                        op.Data = null;
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Saldo Anda tidak mencukupi untuk melakukan penarikan";
                    op.Data = null;
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }

            return op;
        }

        /// <summary>
        /// Logs a suspected-fraud record, bans the user and replaces their password with the fraud
        /// password, then sends the fraud email. An unknown userid makes user null, and the access
        /// to user.Password throws out of this method because there is no catch here.
        /// </summary>
        void fraudDetected(string userid)
        {
            tblT_Fraud fraud = new tblT_Fraud();

            var user = db.tblM_User.Where(p => p.UserID == userid).FirstOrDefault();

            fraud.ID = Guid.NewGuid().ToString();
            fraud.UserID = userid;
            // The user's existing password is kept in the fraud record before it is overwritten,
            // so the record keeps the previous value.
            fraud.Password = user.Password;
            fraud.CurrentPassword = Secure.EncryptDB(KeyModel.FRAUD_PASSWORD);
            fraud.Subject = "More than 3 transactions in 2 minutes";
            fraud.Status = "Suspected";
            fraud.DateSuspected = DateTime.Now;
            fraud.isRecovered = 0;

            // The fraud record is saved through the separate dbf context first. The user changes
            // are saved afterwards through db, so the two writes are not one unit.
            dbf.tblT_Fraud.Add(fraud);
            dbf.SaveChanges();

            user.isBanned = 1;
            // Setting the password to the same encrypted fraud value stored in CurrentPassword
            // ties the user's new password to the fraud record.
            user.Password = fraud.CurrentPassword;
            db.SaveChanges();

            Int.Script.Notifications.Email.sendEmailFraud(userid);
        }

        /// <summary>
        /// Returns true after holding the user's open transactions when three or more of their
        /// transactions were created in the last two minutes. Otherwise it returns false and
        /// changes nothing.
        /// </summary>
        bool checkTimeTransaction(string userid)
        {
            DateTime dt = DateTime.Now;
            DateTime dt2mins = dt.AddMinutes(-2);
            // Both window bounds are inclusive and use the same captured time. For example, rows
            // created 30 seconds, 1 minute and 1 minute 50 seconds ago count as 3. The rows are
            // loaded into a list before they are counted.
            int count = db.vw_Transaction.Where(p => p.UserID == userid && (p.DateCreated >= dt2mins && p.DateCreated <= dt)).ToList().Count;
            // The condition count > 2 means the third transaction in the window triggers the hold.
            if (count > 2)
            {
                holdTransaction(userid);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks every transaction of the user with status "created" or "on process" as "on hold",
        /// both on the view row and on the matching product detail row. Exceptions propagate to the
        /// caller.
        /// </summary>
        void holdTransaction(string userid)
        {
            // The list is loaded once, so rows created after this query are not held.
            var trxs = db.vw_Transaction.Where(p => p.UserID == userid && (p.Status == "created" || p.Status == "on process")).ToList();

            for (var i = 0; i < trxs.Count(); i++)
            {
                var trxid = trxs[i].TransactionID;
                // The status is changed on the loaded view row in memory as well as on the detail
                // row below.
                trxs[i].Status = "on hold";

                // The product name is upper-cased before each comparison, so the match ignores
                // case. A null Product throws here.
                if (trxs[i].Product.ToUpper() == "TOPUP")
                {
                    var topup = db.tblT_Transaction_Topup.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (topup != null)
                    {
                        topup.Status = "on hold";
                    }
                    // Each matched product branch saves, even when no detail row exists for the
                    // transaction. A product name outside these nine triggers no detail update and
                    // no save.
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "WITHDRAW")
                {
                    var wd = db.tblT_Transaction_Withdraw.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (wd != null)
                    {
                        wd.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "TRANSFER")
                {
                    var transfer = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (transfer != null)
                    {
                        transfer.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "ELECTRICITY")
                {
                    var pln = db.tblT_Transaction_Electricity.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (pln != null)
                    {
                        pln.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "WATER")
                {
                    var pam = db.tblT_Transaction_Water.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (pam != null)
                    {
                        pam.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "PULSA")
                {
                    var pulsa = db.tblT_Transaction_Pulsa.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (pulsa != null)
                    {
                        pulsa.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "BPJS")
                {
                    var bpjs = db.tblT_Transaction_BPJS.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (bpjs != null)
                    {
                        bpjs.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                // This name contains a space, so only a product named "Paket Data" in some letter
                // case, with that space, matches it.
                if (trxs[i].Product.ToUpper() == "PAKET DATA")
                {
                    var paketdata = db.tblT_Transaction_PaketData.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (paketdata != null)
                    {
                        paketdata.Status = "on hold";
                    }
                    db.SaveChanges();
                }

                if (trxs[i].Product.ToUpper() == "VOUCHER")
                {
                    var voucher = db.tblT_Transaction_Voucher.Where(p => p.TransactionID == trxid).FirstOrDefault();
                    if (voucher != null)
                    {
                        voucher.Status = "on hold";
                    }
                    db.SaveChanges();
                }
            }
        }
    }
}
