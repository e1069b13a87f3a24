/*
 * Creates the wallet's customer transactions: topups, withdrawals, transfers, and airtime, data,
 * voucher, electricity, BPJS and water payments, each sent as one app-encrypted JSON string. The
 * create methods decrypt the payload into its detail entity and decode the geolocation hash from
 * it. Apart from topup, each checks the password and the two-minute burst rule. The paying flows
 * then take price plus fee off the encrypted balance, save a tblT_Transaction header through
 * createTransaction with the detail and geolocation rows, and record a settlement through Balance.
 * Biller flows also call the partner and copy its reply onto both records, refunding when the
 * partner reports failure. All of this runs on one long-lived context and one shared OutputModel
 * held in fields.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Talberex.Int.Model;
using Talberex.Sec;
using Talberex.Int.Model.Service;
using Newtonsoft.Json;
using System.Globalization;
using Talberex.Int.Model.PPOB.Kudo;

namespace Talberex.Int.Script.Service.v2
{
    /// <summary>
    /// Implements ITransactionV2 with its state in instance fields: the database contexts, the
    /// result object and the product helpers are created once per instance and reused by every call
    /// on it.
    /// </summary>
    public class TransactionV2 : ITransactionV2
    {
        /// <summary>
        /// Main Entity Framework context, shared by all methods of the instance. Entities loaded in
        /// one step stay tracked, so any SaveChanges writes every pending edit on the context, not
        /// only the edits made just before it.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Separate context for the fraud database. Only fraudDetected writes to it, and its
        /// SaveChanges commits independently of the main context.
        /// </summary>
        FraudManagementEntities dbf = new FraudManagementEntities(KeyModel.DB_CONNECTION_STRING_FRAUD);
        /// <summary>
        /// Result object that the create methods fill and return. A caller gets this same instance
        /// back on each call, and a field that a path leaves unset keeps the value it had after the
        /// previous call on this instance.
        /// </summary>
        OutputModel op = new OutputModel();
        OutputPaginationModel opg = new OutputPaginationModel();
        /// <summary>
        /// Balance helper used for the settlement record after each deduction, for refunds after a
        /// failed partner payment, and for the credit in the account-transfer flow.
        /// </summary>
        Balance ba = new Balance();
        /// <summary>
        /// Product helpers wrapping the partner inquiry, payment and status calls. Each create
        /// method uses only the helper for its own product.
        /// </summary>
        Talberex.Int.Script.Service.Product.Pulsa pu = new Talberex.Int.Script.Service.Product.Pulsa();
        Talberex.Int.Script.Service.Product.BPJS bp = new Talberex.Int.Script.Service.Product.BPJS();
        Talberex.Int.Script.Service.Product.PaketData pa = new Talberex.Int.Script.Service.Product.PaketData();
        Talberex.Int.Script.Service.Product.Voucher vo = new Talberex.Int.Script.Service.Product.Voucher();
        Talberex.Int.Script.Service.Product.Listrik li = new Talberex.Int.Script.Service.Product.Listrik();
        Talberex.Int.Script.Service.Product.PDAM pd = new Talberex.Int.Script.Service.Product.PDAM();

        public void viewTransactionModel(vw_Transaction r)
        {
        }

        /// <summary>
        /// Reverses the app-side encryption of a request's Hash field and reads the result as a
        /// geolocation row. Besides location data, the row carries PW, the password the create
        /// methods verify. A Hash that does not decrypt or parse makes this throw, and the caller's
        /// catch reports it as an error result.
        /// </summary>
        tblT_Transaction_Geolocation decodeGeo(string hash)
        {
            return JsonConvert.DeserializeObject<tblT_Transaction_Geolocation>(Secure.DecryptAPP(hash));
        }

        /// <summary>
        /// Converts the app-encrypted password into the form stored in the database, then reports
        /// whether a user row has exactly that UserID and Password. A wrong password and an unknown
        /// user both give false, so the callers show the same wrong-password message for either.
        /// </summary>
        bool checkPassword(string uid, string pass)
        {
            pass = Secure.APPtoDB(pass);
            return db.tblM_User.Where(p => p.UserID == uid && p.Password == pass).Any();
        }

        /// <summary>
        /// Counts the user's transactions created in the last two minutes, excluding Topup, and
        /// returns true when the count is above two. True also puts the user's open transactions on
        /// hold. The current request has no header yet, so only earlier transactions count.
        /// Example: checked at 10:01:40, rows at 10:00:10, 10:00:50 and 10:01:30 all fall inside
        /// the window from 09:59:40, giving 3 &gt; 2 and true; with only two such rows the result
        /// is false.
        /// </summary>
        bool checkTimeTransaction(string userid)
        {
            DateTime dt = DateTime.Now;
            // Start of the window; the query treats both ends as inclusive.
            DateTime dt2mins = dt.AddMinutes(-2);
            // Rows whose Product is exactly Topup are left out, so incoming topups never count
            // towards the limit. ToList loads the matching rows before they are counted.
            if(db.vw_Transaction.Where(p => p.UserID == userid && p.Product != "Topup" && 
                (p.DateCreated >= dt2mins && p.DateCreated <= dt)).ToList().Count > 2)
            {
                //hold it
                holdTransaction(userid);
                return true;
            }
            else
            {
                return false;
            }
        }

        void holdTransaction(string userid)
        {
            // Loads every created or on process transaction of the user. Unlike the burst count,
            // this query does not exclude Topup, so pending topups also get their view-row status
            // set to on hold.
            List<vw_Transaction> transactions = db.vw_Transaction.Where(p => p.UserID == userid && (p.Status == "created" || p.Status == "on process")).ToList();
            for (int i = 0; i < transactions.Count; i++)
            {
                string transactionid = transactions[i].TransactionID;
                transactions[i].Status = "on hold";
                // Product names are compared upper-cased, so Withdraw and WITHDRAW both match; a
                // null Product makes ToUpper throw.
                if (transactions[i].Product.ToUpper() == "WITHDRAW")
                {
                    // FirstOrDefault allows a transaction that has no detail row: the status copy
                    // is then skipped, but SaveChanges still runs.
                    var ws = db.tblT_Transaction_Withdraw.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    // Each matching branch saves at once, so rows processed before an exception
                    // keep their on hold status.
                    db.SaveChanges();
                }
                if (transactions[i].Product.ToUpper() == "TRANSFER")
                {
                    var ws = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
                // The remaining branches repeat the pattern for electricity, water, pulsa, BPJS,
                // paket data and voucher detail tables. A product name outside the eight listed
                // here changes only the loaded view row.
                if (transactions[i].Product.ToUpper() == "ELECTRICITY")
                {
                    var ws = db.tblT_Transaction_Electricity.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
                if (transactions[i].Product.ToUpper() == "WATER")
                {
                    var ws = db.tblT_Transaction_Water.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
                if (transactions[i].Product.ToUpper() == "PULSA")
                {
                    var ws = db.tblT_Transaction_Pulsa.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
                if (transactions[i].Product.ToUpper() == "BPJS")
                {
                    var ws = db.tblT_Transaction_BPJS.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
                if (transactions[i].Product.ToUpper() == "PAKET DATA")
                {
                    var ws = db.tblT_Transaction_PaketData.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
                if (transactions[i].Product.ToUpper() == "VOUCHER")
                {
                    var ws = db.tblT_Transaction_Voucher.Where(p => p.TransactionID == transactionid).FirstOrDefault();
                    if (ws != null)
                    {
                        ws.Status = "on hold";
                    }
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Builds and saves the header row for one user and product with status created, isActive 1
        /// and an expiry one day after creation. Returns the saved entity, or null when anything
        /// inside the try fails. Callers check for null before adding their detail rows.
        /// </summary>
        tblT_Transaction createTransaction(string uid, string pid)
        {
            tblT_Transaction tr = new tblT_Transaction();

            try
            {
                tr.UserID = uid;
                tr.Status = "created";
                tr.ProductID = pid;
                tr.isActive = 1;
                tr.DateCreated = DateTime.Now;
                tr.DateExpired = DateTime.Now.AddDays(1);
                // The ID is QEL/TRA/, today's date as yyyyMMdd, a slash, and the next
                // seq_TransactionID value padded to seven digits. For example, sequence value 4821
                // gives QEL/TRA/yyyyMMdd/0004821; a value longer than seven digits prints in full.
                tr.TransactionID = "QEL/TRA/" + DateTime.Today.ToString("yyyyMMdd") + "/" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransactionID").Single().ToString("0000000");
                db.tblT_Transaction.Add(tr);
                // This SaveChanges commits every pending change on the shared context. That
                // includes a balance deduction the caller made on a tracked tblM_User_Balance row
                // before calling here.
                db.SaveChanges();
            }
            catch (Exception)
            {
                // Detaching removes the unsaved header from the shared context, so the caller's
                // next SaveChanges does not try to insert it again. Callers read the null return
                // as failure.
                db.Entry(tr).State = EntityState.Detached;
                tr = null;
            }

            return tr;
        }

        /// <summary>
        /// Records a topup request paid into the user's virtual account. There is no password or
        /// burst check here, only a maximum amount that depends on the user's verification. The
        /// user balance is not changed; the topup detail starts with status created and isPaid 0.
        /// </summary>
        public OutputModel createTransactionTopup(string data)
        {
            try
            {
                // Null or empty input is rejected before decryption with a generic message.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // After decryption, data is the JSON of a topup detail; its Hash field holds the
                // geolocation, encrypted separately.
                data = Secure.DecryptAPP(data);

                // Deserializing straight into the entity fills whatever the app sent. ID, status,
                // fees and dates are overwritten below, but Amount and UserID are taken from the
                // request.
                tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(top.Hash);
                // The limit comes from Utils, chosen by whether Utils reports the user as
                // verified.
                var maxamount = Utils.getMaxBalance(Utils.checkVerifiedUser(top.UserID));
                if(top.Amount > maxamount)
                {
                    op.Status = "failed";
                    // id-ID number formatting uses dot grouping and a comma decimal separator, so
                    // a numeric limit of 2000000 appears in the message as 2.000.000,00.
                    op.Message = "Maksimal jumlah topup adalah Rp. " + string.Format(new CultureInfo("id-ID"), "{0:n}", maxamount).Replace("Rp", "Rp ");
                    op.Data = null;
                    return op;
                }

                // Looks up the Topup product; if it is missing, product is null, the next line
                // throws, and the catch turns that into an error result.
                var product = db.tblM_Product.Where(p => p.Product == "Topup").FirstOrDefault();

                // Once this returns non-null, the header row is already saved. An exception after
                // this point leaves that header in place without a topup detail.
                tblT_Transaction transaction = createTransaction(top.UserID, product.ProductID);

                if (transaction != null)
                {
                    // The detail gets a fresh GUID string as its ID, and it is linked to the new
                    // header through TransactionID.
                    top.ID = Guid.NewGuid().ToString();
                    // TopupID is TUP- followed by the next seq_TopupID value padded to seven
                    // digits, so 17 gives TUP-0000017.
                    top.TopupID = "TUP-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TopupID").Single().ToString("0000000");
                    top.TransactionID = transaction.TransactionID;
                    top.Status = "created";
                    top.isPaid = 0;
                    top.isActive = 1;
                    top.CountryID = 133;
                    top.Amount = top.Amount;
                    transaction.Amount = top.Amount;
                    top.AdminFee = 0;
                    transaction.AdminFee = top.AdminFee;
                    top.Rate = 0;
                    top.UniqCode = 0;
                    transaction.UniqCode = top.UniqCode;
                    // AdminFee and UniqCode are both set to zero just above, so Total equals
                    // Amount: 250000 + 0 + 0 = 250000, and the header gets the same value.
                    top.Total = top.Amount + top.AdminFee + top.UniqCode;
                    transaction.Total = top.Total;
                    top.DateCreated = DateTime.Now;
                    top.DateModified = DateTime.Now;
                    top.DateExpired = DateTime.Now.AddHours(24);

                    // The payment method is the row whose upper-cased name matches the
                    // virtual-account name; if no row matches, the next line throws.
                    var methodpaymentBNI = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").FirstOrDefault();

                    top.PaymentMethodID = methodpaymentBNI.PaymentMethodID;
                    transaction.PaymentMethodID = top.PaymentMethodID;

                    // The user's first virtual-account row supplies the account number and holder
                    // returned for payment; a user without one makes the next line throw.
                    var virtualaccount = db.tblM_User_VA.Where(p => p.UserID == top.UserID).FirstOrDefault();

                    top.AccountNumber = virtualaccount.VANumber;
                    top.AccountHolder = virtualaccount.VAAccountHolder;
                    // The navigation property holds the payment-method entity itself, so it is
                    // also part of the JSON returned below.
                    top.PaymentMethod = methodpaymentBNI;

                    db.tblT_Transaction_Topup.Add(top);

                    // The geolocation row is tied to the new header through its TransactionID.
                    tg.TransactionID = transaction.TransactionID;
                    tg.DateCreated = DateTime.Now;

                    db.tblT_Transaction_Geolocation.Add(tg);
                    // One SaveChanges writes the topup detail, the geolocation row, and the
                    // amount, fee and payment-method updates on the header.
                    db.SaveChanges();
                    op.Status = "success";
                    // Data is the topup entity as compact JSON, including the account number and
                    // holder the user pays into.
                    op.Data = JsonConvert.SerializeObject(top, Formatting.None);
                    op.Message = "Success created your topup request.";
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Failed created your topup request.";
                    op.Data = null;
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                // The full exception text, stack trace included, becomes the message.
                op.Message = e.ToString();
                op.Data = null;
            }

            return op;
        }

        public void viewTransactionWithdraw(vw_Transaction_Withdraw r)
        {
        }

        /// <summary>
        /// Suspends a user flagged by the burst rule. A Suspected record goes into the fraud
        /// database with the user's stored password and the encrypted fixed fraud password. The
        /// user row is then banned, its password replaced with that same encrypted value, and an
        /// email is sent. The fraud row is saved first, so the old password is kept there before
        /// the user row changes. An unknown user makes usr null, and the first use of it throws
        /// before anything is saved.
        /// </summary>
        void fraudDetected(string userid)
        {
            tblT_Fraud dbFraud = new tblT_Fraud();

            tblM_User usr = db.tblM_User.Where(p => p.UserID == userid).FirstOrDefault();

            //lock user
            //add to fraud table as permanent
            dbFraud.ID = Guid.NewGuid().ToString();
            dbFraud.UserID = userid;
            dbFraud.Password = usr.Password;
            // EncryptDB of the configured fraud password, reused below as the user's new stored
            // password, so the user's previous password stops matching in checkPassword.
            dbFraud.CurrentPassword = Secure.EncryptDB(KeyModel.FRAUD_PASSWORD);
            dbFraud.Subject = "More than 3 transactions in 2 minutes";
            dbFraud.Status = "Suspected";
            dbFraud.DateSuspected = DateTime.Now;
            dbFraud.isRecovered = 0;
            dbf.tblT_Fraud.Add(dbFraud);
            dbf.SaveChanges();

            
            usr.isBanned = 1;
            usr.Password = dbFraud.CurrentPassword;
            // Saves on the main context, which also commits any other pending edits tracked there
            // alongside the ban and the new password.
            db.SaveChanges();

            //SEND EMAIL TO USER
            Notifications.Email.sendEmailFraud(userid);
        }

        /// <summary>
        /// Creates a withdrawal from the balance to a user bank account. The request must pass the
        /// password check, the burst rule and the amount limits. The amount plus the admin fee is
        /// then deducted, the header and detail are saved, and a settlement is recorded. Finally
        /// the payout service is asked to send the money, and when it answers, its reference and
        /// status are copied back.
        /// </summary>
        public OutputModel createTransactionWithdraw(string data)
        {
            try
            {
                if(data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                data = Secure.DecryptAPP(data);

                tblT_Transaction_Withdraw wit = JsonConvert.DeserializeObject<tblT_Transaction_Withdraw>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(wit.Hash);

                // tg.PW comes from the decrypted geolocation hash and is checked against the
                // account named by the request's UserID.
                if (!checkPassword(wit.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                //check how many transactions this user had within 2 mins
                //then call the METHOD to flag as fraud always by email
                //hold all on process and created transactions in 2 minutes earlier
                if (checkTimeTransaction(wit.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(wit.UserID);

                    // By this point fraudDetected has banned the user and replaced the password,
                    // and checkTimeTransaction has already put the open transactions on hold.
                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                // The bounds are inclusive: 10000 and 100000000 pass, while 9999 and 100000001
                // fail. A null Amount makes both comparisons false; Amount.Value further down then
                // throws, which ends in the error result.
                if(wit.Amount < 10000)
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

                var type = db.tblM_Product.Where(p => p.Product == "Withdraw").FirstOrDefault();
                // Admin-fee row for the Withdraw product. A missing product or fee row makes this
                // line or the isPromo test throw.
                var fee = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();

                Double adminFee = 0;
                // isPromo 1 selects the promotional fee and any other value selects the normal
                // fee; the chosen fee must have a value, or .Value throws.
                if (fee.isPromo == 1)
                {
                    adminFee = fee.PromoAdminFee.Value;
                }
                else
                {
                    adminFee = fee.AdminFee.Value;
                }

                // First balance row for the user; a user without one makes the next line throw.
                var balances = db.tblM_User_Balance.Where(p => p.UserID == wit.UserID).FirstOrDefault();
                // Balance and hold are stored as encrypted strings and parsed here as double with
                // the current culture; origin_b and origin_bh keep the values from before the
                // deduction.
                double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                // New balance = old balance - (amount + fee). For example, 500000 - (100000 +
                // 6500) = 393500. The new value is written to the tracked row, so the next
                // SaveChanges on the main context persists it.
                double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (wit.Amount.Value + adminFee);
                balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                // destin_b is read back from the re-encrypted string, so the settlement receives
                // the value exactly as it is stored.
                double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                balances.DateModified = DateTime.Now;

                // A result below zero ends with the insufficient-balance message; for example,
                // 50000 - (100000 + 6500) = -56500.
                if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Saldo Anda tidak mencukupi untuk melakukan penarikan";
                    op.Data = null;
                }
                else
                {
                    // The SaveChanges inside createTransaction also commits the deducted balance,
                    // because that row is tracked by the same context.
                    tblT_Transaction tr = createTransaction(wit.UserID, type.ProductID);

                    if (tr != null)
                    {
                        wit.ID = Guid.NewGuid().ToString();
                        // WithdrawID is WTD- followed by the next seq_WithdrawID value padded to
                        // seven digits.
                        wit.WithdrawID = "WTD-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WithdrawID").Single().ToString("0000000");
                        wit.TransactionID = tr.TransactionID;
                        wit.UserBankID = wit.UserBankID;
                        wit.Status = "created";
                        wit.isPaid = 0;
                        wit.isActive = 1;
                        wit.Amount = wit.Amount;
                        tr.Amount = wit.Amount;

                        // The fee stored on detail and header is chosen by the same isPromo rule
                        // as the deducted fee, so both agree.
                        if (fee.isPromo == 1)
                        {
                            wit.AdminFee = fee.PromoAdminFee;
                            tr.AdminFee = fee.PromoAdminFee;
                        }
                        else
                        {
                            wit.AdminFee = fee.AdminFee;
                            tr.AdminFee = fee.AdminFee;
                        }

                        wit.UniqCode = 0;
                        tr.UniqCode = wit.UniqCode;
                        // Total = Amount + AdminFee + 0. With 100000 and a 6500 fee that is
                        // 106500, the same sum taken from the balance.
                        wit.Total = wit.Amount + wit.AdminFee + wit.UniqCode;
                        tr.Total = wit.Total;
                        // The header's payment method is the row named BALANCE. If none exists,
                        // FirstOrDefault yields the default value of the id type.
                        tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        wit.DateCreated = DateTime.Now;
                        wit.DateModified = DateTime.Now;

                        db.tblT_Transaction_Withdraw.Add(wit);

                        tg.TransactionID = tr.TransactionID;
                        tg.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(tg);
                        // Saves the detail, geolocation and header updates before the payout call,
                        // so the rows exist when createPayout receives the TransactionID.
                        db.SaveChanges();

                        // Settlement receives the balance before and after the deduction and the
                        // unchanged hold; the first argument is passed as an empty string.
                        ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                        Talberex.Int.Script.Service.Product.Withdraw st = new Talberex.Int.Script.Service.Product.Withdraw();
                        Model.Disburse.MM.PayoutResponseModel pr = st.createPayout(wit.TransactionID);
                        // A null payout response leaves both rows at created. A non-null one puts
                        // the payout's status on the detail and the header, and its reference on
                        // the detail.
                        if(pr != null)
                        {
                            wit.PartnerReferenceID = pr.ReferenceID;
                            wit.Status = pr.Status;
                            tr.Status = pr.Status;
                            wit.DateModified = pr.DateModified;
                            db.SaveChanges();
                        }

                        // The returned data is the withdrawal view row, read after all saves,
                        // rather than the entity.
                        var withdraw = db.vw_Transaction_Withdraw.Where(p => p.WithdrawID == wit.WithdrawID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success created your withdrawal request to that account.";
                        op.Data = JsonConvert.SerializeObject(withdraw, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your withdrawal request to that account.";
                        op.Data = null;
                    }
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.ToString();
                op.Data = null;
            }

            return op;
        }

        public void viewTransactionTransfer(vw_Transaction_Transfer r)
        {
        }

        /// <summary>
        /// Creates a transfer to a saved beneficiary, paid from the balance, with the same checks
        /// and limits as withdrawals. Unlike withdraw, the deduction is saved before the header is
        /// created and written back if no header can be made. The transfer starts as on process,
        /// and no outside service is called here.
        /// </summary>
        public OutputModel createTransactionTransfer(string data)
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

                tblT_Transaction_Transfer trf = JsonConvert.DeserializeObject<tblT_Transaction_Transfer>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(trf.Hash);

                if (!checkPassword(trf.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(trf.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(trf.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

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

                var type = db.tblM_Product.Where(p => p.Product == "Transfer").FirstOrDefault();
                var fee = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();

                Double adminFee = 0;
                if (fee.isPromo == 1)
                {
                    adminFee = fee.PromoAdminFee.Value;
                }
                else
                {
                    adminFee = fee.AdminFee.Value;
                }

                // The balance steps match the withdraw flow: with 300000, an amount of 50000 and a
                // fee of 2500, the new balance is 247500.
                var balances = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();
                double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (trf.Amount.Value + adminFee);
                balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                balances.DateModified = DateTime.Now;

                if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    // Commits the deduction before the header exists; the else branch below writes
                    // origin_b back if createTransaction returns null.
                    db.SaveChanges();

                    tblT_Transaction tr = createTransaction(trf.UserID, type.ProductID);

                    if (tr != null)
                    {
                        trf.ID = Guid.NewGuid().ToString();
                        trf.TransferID = "TRF-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferID").Single().ToString("0000000");
                        trf.TransactionID = tr.TransactionID;
                        trf.BeneficiaryID = trf.BeneficiaryID;
                        // Transfers start as on process rather than created, and the header copies
                        // that status.
                        trf.Status = "on process";
                        tr.Status = trf.Status;
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        tr.Amount = trf.Amount;

                        if (fee.isPromo == 1)
                        {
                            trf.AdminFee = fee.PromoAdminFee;
                            tr.AdminFee = fee.PromoAdminFee;
                        }
                        else
                        {
                            trf.AdminFee = fee.AdminFee;
                            tr.AdminFee = fee.AdminFee;
                        }

                        trf.UniqCode = 0;
                        tr.UniqCode = trf.UniqCode;
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        tr.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        db.tblT_Transaction_Transfer.Add(trf);

                        tg.TransactionID = tr.TransactionID;
                        tg.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(tg);
                        db.SaveChanges();

                        // Settlement receives the before and after balances of this transfer
                        // together with the hold read at the start.
                        ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                        vw_User_Beneficiary stb = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == trf.BeneficiaryID).FirstOrDefault();

                        // The returned data is the transfer view row, found by the new TransferID.
                        var transfer = db.vw_Transaction_Transfer.Where(p => p.TransferID == trf.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = JsonConvert.SerializeObject(transfer, Formatting.None);
                    }
                    else
                    {
                        // Writes back the balance decrypted before the deduction (for example,
                        // 247500 returns to 300000) and saves it.
                        balances.Balance = Secure.EncryptDB(origin_b.ToString());
                        db.SaveChanges();

                        op.Status = "failed";
                        op.Message = "Failed created your transfer request to that account.";
                        op.Data = null;
                    }
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }

        public void viewTransactionTransferAccount(vw_Transaction_Transfer_Account r)
        {
        }

        /// <summary>
        /// Returns the disabled-feature result for every input, so the transfer steps below the
        /// first check do not run.
        /// </summary>
        public OutputModel createTransactionTransferAccount(string data)
        {
            try
            {
                // When data is null, data != "" is true; for any non-null string, data != null is
                // true. The condition therefore holds every time, and Status is failed with the
                // disabled-feature message.
                if (data != null || data != "")
                {
                    op.Status = "failed";
                    op.Message = "Fitur ini sementara dinonaktifkan";
                    return op;
                }

                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                data = Secure.DecryptAPP(data);

                tblT_Transaction_Transfer_Account trf = JsonConvert.DeserializeObject<tblT_Transaction_Transfer_Account>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(trf.Hash);

                if (!checkPassword(trf.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(trf.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(trf.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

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

                var type = db.tblM_Product.Where(p => p.Product == "Transfer Account").FirstOrDefault();
                var fee = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();

                Double adminFee = 0;
                if (fee.isPromo == 1)
                {
                    adminFee = fee.PromoAdminFee.Value;
                }
                else
                {
                    adminFee = fee.AdminFee.Value;
                }

                var balances = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();
                double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (trf.Amount.Value + adminFee);
                balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                balances.DateModified = DateTime.Now;

                if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tr = createTransaction(trf.UserID, type.ProductID);

                    if (tr != null)
                    {
                        trf.ID = Guid.NewGuid().ToString();
                        trf.TransferAccountID = "TRA-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferAccountID").Single().ToString("0000000");
                        trf.TransactionID = tr.TransactionID;
                        trf.TransferFrom = trf.TransferFrom;
                        trf.TransferTo = trf.TransferTo;
                        trf.Status = "created";
                        tr.Status = trf.Status;
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        tr.Amount = trf.Amount;

                        if (fee.isPromo == 1)
                        {
                            trf.AdminFee = fee.PromoAdminFee;
                            tr.AdminFee = fee.PromoAdminFee;
                        }
                        else
                        {
                            trf.AdminFee = fee.AdminFee;
                            tr.AdminFee = fee.AdminFee;
                        }

                        trf.Notes = trf.Notes;
                        trf.UniqCode = 0;
                        tr.UniqCode = trf.UniqCode;
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        tr.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        db.tblT_Transaction_Transfer_Account.Add(trf);

                        tg.TransactionID = tr.TransactionID;
                        tg.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(tg);
                        db.SaveChanges();

                        ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);
                        ba.addBalanceFromTransferAccount(trf.TransferTo, (float)trf.Amount.Value, tr.TransactionID);

                        trf.Status = "completed";
                        tr.Status = trf.Status;
                        trf.isPaid = 1;
                        db.SaveChanges();

                        var transfer = db.vw_Transaction_Transfer_Account.Where(p => p.TransferAccountID == trf.TransferAccountID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = JsonConvert.SerializeObject(transfer, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your transfer request to that account.";
                        op.Data = null;
                    }
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }

        public void viewTransactionPulsaModel(vw_Transaction_Pulsa r)
        {

        }

        /// <summary>
        /// Buys airtime for a phone from the balance. Price and fee come from the catalog row for
        /// the requested Code. The header and detail are saved before the partner payment. The
        /// partner's reply then decides the outcome: success, processed, failure with a refund, or
        /// staying at created.
        /// </summary>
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
                tblT_Transaction_Geolocation tg = decodeGeo(pul.Hash);

                if (!checkPassword(pul.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(pul.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(pul.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                var productid = db.tblM_Product.Where(p => p.Product.ToLower() == "pulsa").Select(p => p.ProductID).FirstOrDefault();

                // Catalog row for the requested Code. An unknown code leaves product null; the
                // deduction line then throws, ending in the error result.
                var product = db.tblM_Product_Pulsa.Where(p => p.Code == pul.Code).FirstOrDefault();

                var balances = db.tblM_User_Balance.Where(p => p.UserID == pul.UserID).FirstOrDefault();
                double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                // Deducts catalog Price + AdminFee: 20000 + 1500 taken from 100000 leaves 78500.
                double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (product.Price.Value + product.AdminFee.Value);
                balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                balances.DateModified = DateTime.Now;

                if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    // As in the withdraw flow, the header save here also commits the balance
                    // deduction.
                    tblT_Transaction tr = createTransaction(pul.UserID, productid);

                    if (tr != null)
                    {
                        pul.ID = Guid.NewGuid().ToString();
                        // PulsaID is PUL- followed by the next seq_PulsaID value padded to seven
                        // digits.
                        pul.PulsaID = "PUL-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PulsaID").Single().ToString("0000000");
                        pul.TransactionID = tr.TransactionID;
                        pul.Phone = pul.Phone;
                        pul.TypeID = product.TypeID;
                        // Every price field is copied from the catalog row, so any price values
                        // sent by the app are overwritten.
                        pul.PricePartnerToCustomer = product.PricePartnerToCustomer;
                        pul.Price = product.Price;
                        pul.PriceB2B = product.PriceB2B;
                        pul.AdminFeePartner = product.AdminFeePartner;
                        pul.AdminFee = product.AdminFee;
                        // Total = Price + AdminFee, the same sum deducted from the balance.
                        pul.Total = product.Price + product.AdminFee;
                        pul.UniqCode = 0;
                        pul.Status = "created";
                        pul.isPaid = 0;
                        pul.isActive = 1;
                        pul.DateCreated = DateTime.Now;
                        pul.DateModified = DateTime.Now;

                        db.tblT_Transaction_Pulsa.Add(pul);

                        tr.Amount = product.Price;
                        tr.AdminFee = product.AdminFee;
                        tr.UniqCode = pul.UniqCode;
                        tr.Total = product.Price + product.AdminFee;
                        tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        tg.TransactionID = tr.TransactionID;
                        tg.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(tg);
                        // Detail, geolocation and header are saved before the partner call, so a
                        // payment attempt has stored records to update.
                        db.SaveChanges();

                        ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                        // The partner reference is the PulsaID without its dash: PUL-0000042
                        // becomes PUL0000042.
                        OutputModel resp = pu.payPulsa(pul.Phone, pul.Code, pul.PulsaID.Replace("-", ""));

                        // Both success and processing mean the partner accepted the order;
                        // processing is stored as processed.
                        if (resp.Status == "success" || resp.Status == "processing")
                        {
                            // resp.Data holds the partner's payment reply as JSON text; it is
                            // parsed here and stored again in compact form.
                            PaymentBillingResponseModel tempresp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(resp.Data.ToString());

                            pul.PaymentPayload = JsonConvert.SerializeObject(tempresp, Formatting.None);
                            pul.PartnerTransactionID = tempresp.transaction_id;
                            pul.DateModified = DateTime.Now;
                            if (resp.Status == "processing")
                            {
                                pul.Status = "processed";
                            }
                            else
                            {
                                pul.Status = resp.Status;
                            }
                            tr.Status = pul.Status;
                            db.SaveChanges();

                            // Asks right away for the status by the partner's transaction id. Only
                            // a success reply stores StatusPayload and reports success; any other
                            // reply reports processed, and the stored statuses stay as set above.
                            var cps = pu.checkPulsaStatusByTransactionID(pul.PartnerTransactionID);
                            if (cps.Status == "success")
                            {
                                Talberex.Int.Model.PPOB.Kudo.Response.StatusAirtimeResponseModel tempr = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(cps.Data.ToString());
                                pul.StatusPayload = JsonConvert.SerializeObject(tempr, Formatting.None);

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
                        else if (resp.Status == "failed")
                        {
                            //REFUND
                            ba.refundBalance(pul.UserID, pul.TransactionID);
                            // The refund is requested before the statuses change. Detail and
                            // header then both become failed and carry the partner's message,
                            // which is also returned.
                            pul.Status = resp.Status;
                            tr.Status = pul.Status;
                            pul.StatusMessage = resp.Message;
                            tr.StatusMessage = pul.StatusMessage;
                            db.SaveChanges();
                            op.Status = "failed";
                            op.Message = resp.Message;
                        }
                        else
                        {
                            // Any other partner status leaves both rows at created, with no
                            // refund.
                            op.Status = "created";
                            op.Message = "Success created your pulsa transaction.";
                        }

                        // On every path that created a header, Data is the pulsa view row for this
                        // TransactionID.
                        var pulsa = db.vw_Transaction_Pulsa.Where(p => p.TransactionID == pul.TransactionID).FirstOrDefault();
                        op.Data = JsonConvert.SerializeObject(pulsa, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your pulsa transaction.";
                        op.Data = null;
                    }
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                // Only the exception message is returned here, without the stack trace that the
                // flows using e.ToString() include.
                op.Message = e.Message;
                op.Data = null;
            }

            return op;
        }

        public void viewTransactionBPJSModel(vw_Transaction_BPJS r)
        {

        }

        /// <summary>
        /// Pays a BPJS bill from the balance. The amount comes from a live inquiry for the
        /// CustomerID and Code, not from the catalog. A failed inquiry is returned to the caller as
        /// its own OutputModel, and op is not touched.
        /// </summary>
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

                tblT_Transaction_BPJS bpj = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(bpj.Hash);

                if (!checkPassword(bpj.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(bpj.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(bpj.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                var productid = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();

                // The inquiry runs before any balance read, so a rejected customer number never
                // changes the balance.
                var inquiry = bp.inquiryBPJSInternal(bpj.CustomerID, bpj.Code);
                if (inquiry.Status == "success")
                {
                    // inquiry.Data is the inquiry reply as JSON text; it is parsed here and stored
                    // compactly as InquiryPayload, and stored again when the detail is filled.
                    Talberex.Int.Model.PPOB.Kudo.InquiryModel inqResp = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.InquiryModel>(inquiry.Data.ToString());
                    bpj.InquiryPayload = JsonConvert.SerializeObject(inqResp, Formatting.None);
                    var product = db.tblM_Product_BPJS.Where(p => p.Code == bpj.Code).FirstOrDefault();

                    var balances = db.tblM_User_Balance.Where(p => p.UserID == bpj.UserID).FirstOrDefault();
                    double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                    double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                    // Deducts the inquiry's total_price plus admin_fee: 150000 + 2500 taken from
                    // 400000 leaves 247500.
                    double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (inqResp.total_price + inqResp.admin_fee);
                    balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                    double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                    balances.DateModified = DateTime.Now;

                    if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        // As in the other flows, this header save also commits the deduction made
                        // just above.
                        tblT_Transaction tr = createTransaction(bpj.UserID, productid);

                        if (tr != null)
                        {
                            bpj.ID = Guid.NewGuid().ToString();
                            // BPJSID is BPJ- followed by the next seq_BPJSID value padded to seven
                            // digits.
                            bpj.BPJSID = "BPJ-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_BPJSID").Single().ToString("0000000");
                            bpj.TransactionID = tr.TransactionID;
                            bpj.CustomerID = bpj.CustomerID;
                            // PricePartnerToCustomer and Price both take transaction_amount, while
                            // Total is built from total_price plus admin_fee, the same sum as the
                            // deduction.
                            bpj.PricePartnerToCustomer = inqResp.transaction_amount;
                            bpj.Price = inqResp.transaction_amount;
                            bpj.PriceB2B = inqResp.partner_price;
                            bpj.AdminFeePartner = inqResp.admin_fee;
                            bpj.AdminFee = inqResp.admin_fee;
                            bpj.Total = (Double)inqResp.total_price + (Double)inqResp.admin_fee;
                            bpj.UniqCode = 0;
                            bpj.Status = "created";
                            bpj.isPaid = 0;
                            bpj.isActive = 1;
                            bpj.DateCreated = DateTime.Now;
                            bpj.DateModified = DateTime.Now;
                            bpj.InquiryPayload = JsonConvert.SerializeObject(inqResp, Formatting.None);

                            db.tblT_Transaction_BPJS.Add(bpj);

                            tr.Amount = bpj.Price;
                            tr.AdminFee = bpj.AdminFee;
                            tr.UniqCode = bpj.UniqCode;
                            tr.Total = bpj.Total;
                            tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                            tg.TransactionID = tr.TransactionID;
                            tg.DateCreated = DateTime.Now;

                            db.tblT_Transaction_Geolocation.Add(tg);
                            db.SaveChanges();

                            ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                            // The partner reference is the BPJSID without its dash.
                            OutputModel resp = bp.payBPJS(bpj.CustomerID, bpj.Code, bpj.BPJSID.Replace("-", ""));
                            if (resp.Status == "success" || resp.Status == "processing")
                            {
                                PaymentBillingResponseModel tempresp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(resp.Data.ToString());

                                bpj.PaymentPayload = JsonConvert.SerializeObject(tempresp, Formatting.None);
                                bpj.PartnerTransactionID = tempresp.transaction_id;
                                bpj.DateModified = DateTime.Now;
                                // As in the pulsa flow, processing is stored as processed, and the
                                // header copies the detail's status.
                                if (resp.Status == "processing")
                                {
                                    bpj.Status = "processed";
                                }
                                else
                                {
                                    bpj.Status = resp.Status;
                                }
                                tr.Status = bpj.Status;
                                db.SaveChanges();

                                // The status check uses the partner transaction id just stored,
                                // and its reply is parsed as the BPJS status model.
                                var cps = bp.checkBPJSStatusByTransactionID(bpj.PartnerTransactionID);
                                if (cps.Status == "success")
                                {
                                    Talberex.Int.Model.PPOB.Kudo.Response.StatusBPJSResponseModel tempr = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusBPJSResponseModel>(cps.Data.ToString());
                                    bpj.StatusPayload = JsonConvert.SerializeObject(tempr, Formatting.None);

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
                            else if (resp.Status == "failed")
                            {
                                //REFUND
                                ba.refundBalance(bpj.UserID, bpj.TransactionID);
                                // The refund has already been requested when these failed statuses
                                // and the partner message are saved together.
                                bpj.Status = resp.Status;
                                tr.Status = bpj.Status;
                                bpj.StatusMessage = resp.Message;
                                tr.StatusMessage = bpj.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = resp.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your bpjs transaction.";
                            }

                            // Data is the BPJS view row for this transaction.
                            var bpjs = db.vw_Transaction_BPJS.Where(p => p.TransactionID == bpj.TransactionID).FirstOrDefault();
                            op.Data = JsonConvert.SerializeObject(bpjs, Formatting.None);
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
                    // Returns the inquiry result unchanged, so the caller sees the inquiry's
                    // status and message instead of op.
                    return inquiry;
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }

        public void viewTransactionPaketDataModel(vw_Transaction_PaketData r)
        {

        }

        /// <summary>
        /// Buys a data package for a phone from the balance, priced by the catalog row for Code.
        /// The order of deduct, save, pay and status check, and the status mapping, are those of
        /// the pulsa flow, with the paket data helper, sequence and tables.
        /// </summary>
        public OutputModel createTransactionPaketData(string data)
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

                tblT_Transaction_PaketData pak = JsonConvert.DeserializeObject<tblT_Transaction_PaketData>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(pak.Hash);

                if (!checkPassword(pak.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(pak.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(pak.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                var productid = db.tblM_Product.Where(p => p.Product.ToLower() == "paket data").Select(p => p.ProductID).FirstOrDefault();

                // An unknown Code leaves product null, and the deduction line throws into the
                // error result.
                var product = db.tblM_Product_PaketData.Where(p => p.Code == pak.Code).FirstOrDefault();

                var balances = db.tblM_User_Balance.Where(p => p.UserID == pak.UserID).FirstOrDefault();
                double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                // Catalog Price + AdminFee leaves the balance: 50000 + 1500 taken from 60000
                // leaves 8500.
                double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (product.Price.Value + product.AdminFee.Value);
                balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                balances.DateModified = DateTime.Now;

                if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tr = createTransaction(pak.UserID, productid);

                    if (tr != null)
                    {
                        pak.ID = Guid.NewGuid().ToString();
                        // PaketDataID is PDT- followed by the next seq_PaketDataID value padded to
                        // seven digits.
                        pak.PaketDataID = "PDT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PaketDataID").Single().ToString("0000000");
                        pak.TransactionID = tr.TransactionID;
                        pak.Phone = pak.Phone;
                        pak.PricePartnerToCustomer = product.PricePartnerToCustomer;
                        pak.Price = product.Price;
                        pak.PriceB2B = product.PriceB2B;
                        pak.AdminFeePartner = product.AdminFeePartner;
                        pak.UniqCode = 0;
                        pak.AdminFee = product.AdminFee;
                        // Total is the same Price + AdminFee sum deducted above, and the header
                        // copies it.
                        pak.Total = product.Price + product.AdminFee;
                        pak.Status = "created";
                        pak.isPaid = 0;
                        pak.isActive = 1;
                        pak.DateCreated = DateTime.Now;
                        pak.DateModified = DateTime.Now;

                        db.tblT_Transaction_PaketData.Add(pak);

                        tr.Amount = pak.Price;
                        tr.AdminFee = pak.AdminFee;
                        tr.UniqCode = pak.UniqCode;
                        tr.Total = pak.Total;
                        tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        tg.TransactionID = tr.TransactionID;
                        tg.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(tg);
                        db.SaveChanges();

                        ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                        // The partner reference is PaketDataID without its dash, for example
                        // PDT0000009.
                        OutputModel resp = pa.payPaketData(pak.Phone, pak.Code, pak.PaketDataID.Replace("-", ""));
                        if (resp.Status == "success" || resp.Status == "processing")
                        {
                            PaymentBillingResponseModel tempresp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(resp.Data.ToString());

                            pak.PaymentPayload = JsonConvert.SerializeObject(tempresp, Formatting.None);
                            pak.PartnerTransactionID = tempresp.transaction_id;
                            pak.DateModified = DateTime.Now;
                            if (resp.Status == "processing")
                            {
                                pak.Status = "processed";
                            }
                            else
                            {
                                pak.Status = resp.Status;
                            }
                            tr.Status = pak.Status;
                            db.SaveChanges();

                            var cps = pa.checkPaketDataStatusByTransactionID(pak.PartnerTransactionID);
                            if (cps.Status == "success")
                            {
                                // The paket data status reply is read with the airtime status
                                // model, the same one the pulsa flow uses.
                                Talberex.Int.Model.PPOB.Kudo.Response.StatusAirtimeResponseModel tempr = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(cps.Data.ToString());
                                pak.StatusPayload = JsonConvert.SerializeObject(tempr, Formatting.None);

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
                        else if (resp.Status == "failed")
                        {
                            //REFUND
                            ba.refundBalance(pak.UserID, pak.TransactionID);
                            pak.Status = resp.Status;
                            tr.Status = pak.Status;
                            pak.StatusMessage = resp.Message;
                            tr.StatusMessage = pak.StatusMessage;
                            db.SaveChanges();
                            op.Status = "failed";
                            op.Message = resp.Message;
                        }
                        else
                        {
                            op.Status = "created";
                            op.Message = "Success created your paket data transaction.";
                        }

                        // Data is the paket data view row for this transaction.
                        var paketdata = db.vw_Transaction_PaketData.Where(p => p.TransactionID == pak.TransactionID).FirstOrDefault();
                        op.Data = JsonConvert.SerializeObject(paketdata, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your paket data transaction.";
                        op.Data = null;
                    }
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

        public void viewTransactionVoucherModel(vw_Transaction_Voucher r)
        {
        }

        /// <summary>
        /// Buys a voucher delivered to a phone, priced by the voucher catalog row for Code. It
        /// follows the pulsa flow's sequence of deduct, save, pay, status check, and refund on
        /// failure.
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

                data = Secure.DecryptAPP(data);

                tblT_Transaction_Voucher vou = JsonConvert.DeserializeObject<tblT_Transaction_Voucher>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(vou.Hash);

                if (!checkPassword(vou.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(vou.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(vou.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                var productid = db.tblM_Product.Where(p => p.Product.ToLower() == "voucher").Select(p => p.ProductID).FirstOrDefault();

                // An unknown Code leaves product null, and the deduction line throws into the
                // error result.
                var product = db.tblM_Product_Voucher.Where(p => p.Code == vou.Code).FirstOrDefault();

                var balances = db.tblM_User_Balance.Where(p => p.UserID == vou.UserID).FirstOrDefault();
                double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                // Example: 10000 + 1000 taken from a 10000 balance gives -1000, which fails the
                // check below without creating a header.
                double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (product.Price.Value + product.AdminFee.Value);
                balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                balances.DateModified = DateTime.Now;

                if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tr = createTransaction(vou.UserID, productid);

                    if (tr != null)
                    {
                        vou.ID = Guid.NewGuid().ToString();
                        // VoucherID is VOU- followed by the next seq_VoucherID value padded to
                        // seven digits.
                        vou.VoucherID = "VOU-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_VoucherID").Single().ToString("0000000");
                        vou.TransactionID = tr.TransactionID;
                        vou.Phone = vou.Phone;
                        vou.PricePartnerToCustomer = product.PricePartnerToCustomer;
                        vou.Price = product.Price;
                        vou.PriceB2B = product.PriceB2B;
                        vou.AdminFeePartner = product.AdminFeePartner;
                        vou.AdminFee = product.AdminFee;
                        // Total is the same Price + AdminFee sum that was deducted.
                        vou.Total = product.Price + product.AdminFee;
                        vou.UniqCode = 0;
                        vou.Status = "created";
                        vou.isPaid = 0;
                        vou.isActive = 1;
                        vou.DateCreated = DateTime.Now;
                        vou.DateModified = DateTime.Now;

                        db.tblT_Transaction_Voucher.Add(vou);

                        tr.Amount = vou.Price;
                        tr.AdminFee = vou.AdminFee;
                        tr.UniqCode = vou.UniqCode;
                        tr.Total = vou.Total;
                        tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        tg.TransactionID = tr.TransactionID;
                        tg.DateCreated = DateTime.Now;

                        db.tblT_Transaction_Geolocation.Add(tg);
                        db.SaveChanges();

                        ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                        // The partner reference is VoucherID without its dash.
                        OutputModel resp = vo.payVoucher(vou.Phone, vou.Code, vou.VoucherID.Replace("-", ""));
                        if (resp.Status == "success" || resp.Status == "processing")
                        {
                            PaymentBillingResponseModel tempresp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(resp.Data.ToString());

                            vou.PaymentPayload = JsonConvert.SerializeObject(tempresp, Formatting.None);
                            vou.PartnerTransactionID = tempresp.transaction_id;
                            vou.DateModified = DateTime.Now;
                            if (resp.Status == "processing")
                            {
                                vou.Status = "processed";
                            }
                            else
                            {
                                vou.Status = resp.Status;
                            }
                            tr.Status = vou.Status;
                            db.SaveChanges();

                            var cps = vo.checkVoucherStatusByTransactionID(vou.PartnerTransactionID);
                            if (cps.Status == "success")
                            {
                                // The voucher status reply is read with the game voucher status
                                // model.
                                Talberex.Int.Model.PPOB.Kudo.Response.StatusGameVoucherResponseModel tempr = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusGameVoucherResponseModel>(cps.Data.ToString());
                                vou.StatusPayload = JsonConvert.SerializeObject(tempr, Formatting.None);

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
                        else if (resp.Status == "failed")
                        {
                            //REFUND
                            ba.refundBalance(vou.UserID, vou.TransactionID);
                            vou.Status = resp.Status;
                            tr.Status = vou.Status;
                            vou.StatusMessage = resp.Message;
                            tr.StatusMessage = vou.StatusMessage;
                            db.SaveChanges();
                            op.Status = "failed";
                            op.Message = resp.Message;
                        }
                        else
                        {
                            op.Status = "created";
                            op.Message = "Success created your voucher transaction.";
                        }

                        // Data is the voucher view row for this transaction.
                        var voucher = db.vw_Transaction_Voucher.Where(p => p.TransactionID == vou.TransactionID).FirstOrDefault();
                        op.Data = JsonConvert.SerializeObject(voucher, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed created your voucher transaction.";
                        op.Data = null;
                    }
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
        /// Pays for electricity from the balance, with the prepaid or postpaid type chosen by
        /// TypeID. The type decides which inquiry and payment calls run. Prepaid takes its fee and
        /// total from the catalog, postpaid from the inquiry. Unlike the other flows, the returned
        /// data is the electricity entity itself, not a view row.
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
                tblT_Transaction_Geolocation tg = decodeGeo(pln.Hash);

                if (!checkPassword(pln.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(pln.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(pln.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                // Type row for the request's TypeID: its Type text picks the branch, and its
                // ProductID becomes the header's product. A missing row makes the next line throw.
                var types = db.tblM_Product_Electricity_Type.Where(p => p.ID == pln.TypeID).FirstOrDefault();

                OutputModel inquiry;
                // Only the exact text postpaid uses the postpaid inquiry; every other Type value
                // goes to the prepaid inquiry together with the Code.
                if (types.Type == "postpaid")
                {
                    inquiry = li.inquiryPLNPostpaid(pln.CustomerID);
                }
                else
                {
                    inquiry = li.inquiryPLNPrepaid(pln.CustomerID, pln.Code);
                }

                if (inquiry.Status == "success")
                {
                    Talberex.Int.Model.PPOB.Kudo.InquiryModel inqResp = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.InquiryModel>(inquiry.Data.ToString());
                    pln.InquiryPayload = JsonConvert.SerializeObject(inqResp, Formatting.None);

                    // This test needs the exact text prepaid, so a type that is neither string
                    // gets the inquiry-based pricing of the else branch.
                    if (types.Type == "prepaid")
                    {
                        //fill the prices
                        var product = db.tblM_Product_Electricity.Where(p => p.Code == pln.Code).FirstOrDefault();
                        pln.PricePartnerToCustomer = product.PricePartnerToCustomer;
                        pln.AdminFee = product.AdminFee;
                        pln.Price = product.Price;
                        pln.UniqCode = 0;
                        // Prepaid Total = catalog Price + AdminFee + 0; for example, 100000 + 2500
                        // = 102500.
                        pln.Total = product.Price + product.AdminFee + pln.UniqCode;
                    }
                    else
                    {
                        pln.AdminFee = inqResp.admin_fee;
                        // Postpaid Total = inquiry total_price + admin_fee; for example, 215000 +
                        // 3000 = 218000.
                        pln.Total = (Double)inqResp.total_price + (Double)inqResp.admin_fee;
                    }
                    // These inquiry values are set whichever branch ran above.
                    pln.Price = inqResp.transaction_amount;
                    pln.PriceB2B = inqResp.partner_price;
                    pln.AdminFeePartner = inqResp.admin_fee;
                    pln.UniqCode = 0;

                    var balances = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                    double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                    double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                    // The deduction is the Total computed above, so both pricing rules go through
                    // this single balance step.
                    double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (pln.Total.Value);
                    balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                    double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                    balances.DateModified = DateTime.Now;

                    if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        // The header's product comes from the type row rather than from a
                        // tblM_Product lookup by name.
                        tblT_Transaction tr = createTransaction(pln.UserID, types.ProductID);

                        if (tr != null)
                        {
                            pln.ID = Guid.NewGuid().ToString();
                            // ElectricityID is ELE- followed by the next seq_ElectricityID value
                            // padded to seven digits.
                            pln.ElectricityID = "ELE-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_ElectricityID").Single().ToString("0000000");
                            pln.TypeID = types.ID;
                            pln.TransactionID = tr.TransactionID;
                            pln.CustomerID = pln.CustomerID;
                            pln.Status = "created";
                            pln.isPaid = 0;
                            pln.isActive = 1;
                            pln.DateCreated = DateTime.Now;
                            pln.DateModified = DateTime.Now;
                            pln.InquiryPayload = JsonConvert.SerializeObject(inqResp, Formatting.None);

                            db.tblT_Transaction_Electricity.Add(pln);

                            tr.Amount = pln.Price;
                            tr.AdminFee = pln.AdminFee;
                            tr.UniqCode = pln.UniqCode;
                            tr.Total = pln.Total;
                            tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                            tg.TransactionID = tr.TransactionID;
                            tg.DateCreated = DateTime.Now;

                            db.tblT_Transaction_Geolocation.Add(tg);
                            db.SaveChanges();

                            ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                            OutputModel resp;
                            if (types.Type == "postpaid")
                            {
                                // Postpaid payment receives the ElectricityID with its dash
                                // (ELE-0000007), while prepaid receives it without (ELE0000007).
                                resp = li.payPLNPostpaid(pln.CustomerID, pln.ElectricityID);
                            }
                            else
                            {
                                resp = li.payPLNPrepaid(pln.CustomerID, pln.Code, pln.ElectricityID.Replace("-", ""));
                            }
                            if (resp.Status == "success" || resp.Status == "processing")
                            {
                                PaymentBillingResponseModel tempresp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(resp.Data.ToString());

                                pln.PaymentPayload = JsonConvert.SerializeObject(tempresp, Formatting.None);
                                pln.PartnerTransactionID = tempresp.transaction_id;
                                pln.DateModified = DateTime.Now;
                                // processing is stored as processed, and the header copies the
                                // detail's status, as in the other biller flows.
                                if (resp.Status == "processing")
                                {
                                    pln.Status = "processed";
                                }
                                else
                                {
                                    pln.Status = resp.Status;
                                }
                                tr.Status = pln.Status;
                                db.SaveChanges();

                                var cps = li.checkPLNPostpaidStatusByTransactionID(pln.PartnerTransactionID);
                                if (cps.Status == "success")
                                {
                                    Talberex.Int.Model.PPOB.Kudo.Response.StatusPLNPrepaidResponseModel tempr = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusPLNPrepaidResponseModel>(cps.Data.ToString());
                                    pln.StatusPayload = JsonConvert.SerializeObject(tempr, Formatting.None);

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
                            else if (resp.Status == "failed")
                            {
                                //REFUND
                                ba.refundBalance(pln.UserID, pln.TransactionID);
                                pln.Status = resp.Status;
                                tr.Status = pln.Status;
                                pln.StatusMessage = resp.Message;
                                tr.StatusMessage = pln.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = resp.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your electricity transaction.";
                            }

                            // Data is the electricity entity serialized directly, including
                            // InquiryPayload and any PaymentPayload set above.
                            op.Data = JsonConvert.SerializeObject(pln, Formatting.None);
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your electricity transaction.";
                            op.Data = null;
                        }
                    }
                }
                else
                {
                    // An inquiry failure ends here, before any balance read, and the caller
                    // receives the inquiry's own status and message.
                    return inquiry;
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }

        public void viewTransactionWaterModel(vw_Transaction_Water r)
        {
        }

        /// <summary>
        /// Pays a water bill from the balance. Like the BPJS flow, it prices from a live inquiry by
        /// CustomerID and Code and returns the inquiry result when that fails. It then follows the
        /// shared pay, status-check and refund steps with the water helper.
        /// </summary>
        public OutputModel createTransactionWater(string data)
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

                tblT_Transaction_Water wat = JsonConvert.DeserializeObject<tblT_Transaction_Water>(data);
                tblT_Transaction_Geolocation tg = decodeGeo(wat.Hash);

                if (!checkPassword(wat.UserID, tg.PW))
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(wat.UserID))
                {
                    //flag this user as fraud
                    fraudDetected(wat.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                var productid = db.tblM_Product.Where(p => p.Product.ToLower() == "water").Select(p => p.ProductID).FirstOrDefault();

                // The inquiry runs first, so a rejected customer number never reaches the balance.
                var inquiry = pd.inquiryWaterInternal(wat.CustomerID, wat.Code);
                if (inquiry.Status == "success")
                {
                    Talberex.Int.Model.PPOB.Kudo.InquiryModel inqResp = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.InquiryModel>(inquiry.Data.ToString());
                    wat.InquiryPayload = JsonConvert.SerializeObject(inqResp, Formatting.None);
                    var product = db.tblM_Product_Water.Where(p => p.Code == wat.Code).FirstOrDefault();

                    var balances = db.tblM_User_Balance.Where(p => p.UserID == wat.UserID).FirstOrDefault();
                    double origin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                    double origin_bh = double.Parse(Secure.DecryptDB(balances.BalanceHold));
                    // Deducts total_price + admin_fee: 85000 + 2500 = 87500 taken from the
                    // balance.
                    double temp_balance = double.Parse(Secure.DecryptDB(balances.Balance)) - (inqResp.total_price + inqResp.admin_fee);
                    balances.Balance = Secure.EncryptDB(temp_balance.ToString());
                    double destin_b = double.Parse(Secure.DecryptDB(balances.Balance));
                    balances.DateModified = DateTime.Now;

                    if (float.Parse(Secure.DecryptDB(balances.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        tblT_Transaction tr = createTransaction(wat.UserID, productid);

                        if (tr != null)
                        {
                            wat.ID = Guid.NewGuid().ToString();
                            // WaterID is WAT- followed by the next seq_WaterID value padded to
                            // seven digits.
                            wat.WaterID = "WAT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WaterID").Single().ToString("0000000");
                            wat.TransactionID = tr.TransactionID;
                            wat.CustomerID = wat.CustomerID;
                            wat.PricePartnerToCustomer = inqResp.transaction_amount;
                            wat.Price = inqResp.transaction_amount;
                            wat.PriceB2B = inqResp.partner_price;
                            wat.AdminFeePartner = inqResp.admin_fee;
                            wat.AdminFee = inqResp.admin_fee;
                            // Total repeats the sum deducted above, while Price holds
                            // transaction_amount.
                            wat.Total = (Double)inqResp.total_price + (Double)inqResp.admin_fee;
                            wat.UniqCode = 0;
                            wat.Status = "created";
                            wat.isPaid = 0;
                            wat.isActive = 1;
                            wat.DateCreated = DateTime.Now;
                            wat.DateModified = DateTime.Now;
                            wat.InquiryPayload = JsonConvert.SerializeObject(inqResp, Formatting.None);

                            db.tblT_Transaction_Water.Add(wat);

                            tr.Amount = wat.Price;
                            tr.AdminFee = wat.AdminFee;
                            tr.UniqCode = wat.UniqCode;
                            tr.Total = wat.Total;
                            tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                            tg.TransactionID = tr.TransactionID;
                            tg.DateCreated = DateTime.Now;

                            db.tblT_Transaction_Geolocation.Add(tg);
                            db.SaveChanges();

                            ba.addSettlement("", tr.TransactionID, origin_b, destin_b, origin_bh);

                            // The partner reference is WaterID without its dash.
                            OutputModel resp = pd.payWater(wat.CustomerID, wat.Code, wat.WaterID.Replace("-", ""));
                            if (resp.Status == "success" || resp.Status == "processing")
                            {
                                PaymentBillingResponseModel tempresp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(resp.Data.ToString());

                                wat.PaymentPayload = JsonConvert.SerializeObject(tempresp, Formatting.None);
                                wat.PartnerTransactionID = tempresp.transaction_id;
                                wat.DateModified = DateTime.Now;
                                if (resp.Status == "processing")
                                {
                                    wat.Status = "processed";
                                }
                                else
                                {
                                    wat.Status = resp.Status;
                                }
                                tr.Status = wat.Status;
                                db.SaveChanges();

                                var cps = pd.checkWaterStatusByTransactionID(wat.PartnerTransactionID);
                                if (cps.Status == "success")
                                {
                                    // The status reply is parsed with the PDAM status model and
                                    // stored compactly as StatusPayload.
                                    Talberex.Int.Model.PPOB.Kudo.Response.StatusPDAMResponseModel tempr = JsonConvert.DeserializeObject<Talberex.Int.Model.PPOB.Kudo.Response.StatusPDAMResponseModel>(cps.Data.ToString());
                                    wat.StatusPayload = JsonConvert.SerializeObject(tempr, Formatting.None);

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
                            else if (resp.Status == "failed")
                            {
                                //REFUND
                                ba.refundBalance(wat.UserID, wat.TransactionID);
                                // The refund has already been requested; the failed status and the
                                // partner message are saved on both rows together.
                                wat.Status = resp.Status;
                                tr.Status = wat.Status;
                                wat.StatusMessage = resp.Message;
                                tr.StatusMessage = wat.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = resp.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your water transaction.";
                            }

                            // Data is the water view row for this transaction.
                            var wats = db.vw_Transaction_Water.Where(p => p.TransactionID == wat.TransactionID).FirstOrDefault();
                            op.Data = JsonConvert.SerializeObject(wats, Formatting.None);
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your water transaction.";
                            op.Data = null;
                        }
                    }
                }
                else
                {
                    return inquiry;
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }
    }
}
