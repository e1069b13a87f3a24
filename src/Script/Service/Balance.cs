/*
 * Maintains users' stored balances and a balance history table through one shared Entity Framework
 * context. Balance and hold amounts are stored as text produced by Secure.EncryptDB and are
 * decrypted before any arithmetic. Each user has a limit: the premium limit if the user has an
 * approved, not rejected KYC row, and the normal limit otherwise. Money above the limit moves into
 * a hold, and held money moves back as the balance falls below the limit. The refund, transfer and
 * hold-release methods write history rows, and so do two rebuild methods that truncate the history
 * and replay transactions in date order; the backup-based rebuild needs backupBalance to have
 * filled the backup table first.
 */
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Disburse;
using Talberex.Sec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Globalization;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Talberex.Int.Script.Service
{
    public class Balance : IBalance
    {
        /// <summary>
        /// One context serves every method on the instance, so each SaveChanges commits whatever
        /// any earlier step left pending on it.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared across calls on this instance; each method that returns op sets its Status and
        /// Message.
        /// </summary>
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Adds the transaction's Total to the user's decrypted balance and saves, with no history
        /// row and no result. A missing user or transaction leaves a null that throws on use. The
        /// sum is written back via Convert.ToString, which follows the current culture, while the
        /// rebuild methods write with the invariant culture.
        /// </summary>
        public void refundBal(string uid, string tid)
        {
            tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == uid)
                                    .FirstOrDefault();

            tblT_Transaction transaction = db.tblT_Transaction.Where(p => p.TransactionID == tid)
                                    .FirstOrDefault();

            userBalance.Balance = Secure.EncryptDB(Convert.ToString(Convert.ToDouble(Secure.DecryptDB(userBalance.Balance)) + transaction.Total));
            db.SaveChanges();
        }

        /// <summary>
        /// Makes the same credit as refundBal but reports any exception in op instead of throwing,
        /// and then adds a Refund history row.
        /// </summary>
        public OutputModel refundBalance(string userid, string traid)
        {
            try
            {
                tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == userid)
                                        .FirstOrDefault();

                tblT_Transaction transaction = db.tblT_Transaction.Where(p => p.TransactionID == traid)
                                        .FirstOrDefault();

                // balpre is read before the update so the history row shows the balance from
                // before the refund.
                double balpre = Convert.ToDouble(Secure.DecryptDB(userBalance.Balance));
                userBalance.Balance = Secure.EncryptDB(Convert.ToString(Convert.ToDouble(Secure.DecryptDB(userBalance.Balance)) + transaction.Total));

                // The new balance and hold are read back by decrypting what was just encrypted, so
                // the history records the stored values.
                double bal = Convert.ToDouble(Secure.DecryptDB(userBalance.Balance));
                double balhol = Convert.ToDouble(Secure.DecryptDB(userBalance.BalanceHold));

                // The balance is saved before addSettlement runs; if that call throws, for example
                // because traid is missing from vw_Transaction, the refund stays saved while op
                // reports error.
                db.SaveChanges();

                addSettlement("Refund", traid, balpre, bal, balhol);
                op.Message = "Berhasil refund balance";
                op.Status = "success";
            }
            catch (Exception ex)
            {
                // ex.ToString puts the full exception text, stack trace included, into op.Message.
                op.Message = ex.ToString();
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Empties the backup table and then copies every current balance row into it, which gives
        /// initialSettlementBackup a starting row per user.
        /// </summary>
        public void backupBalance()
        {
            try
            {
                // TRUNCATE runs on the database at once, outside SaveChanges, so the table stays
                // empty even if the copy below fails.
                db.Database.ExecuteSqlCommand("TRUNCATE TABLE tblM_User_Balance_Backup");

                List<tblM_User_Balance> balances = db.tblM_User_Balance.ToList();
                int i = 0;
                while(i < balances.Count)
                {
                    tblM_User_Balance_Backup backup = new tblM_User_Balance_Backup();
                    backup.UserID = balances[i].UserID;
                    backup.Balance = balances[i].Balance;
                    backup.BalanceHold = balances[i].BalanceHold;
                    backup.DateExpired = balances[i].DateExpired;
                    backup.DateModified = balances[i].DateModified;
                    db.tblM_User_Balance_Backup.Add(backup);
                    // Saving inside the loop commits one row at a time. An exception partway
                    // leaves the rows added so far, and the empty catch swallows it, so callers
                    // get no sign of it.
                    db.SaveChanges();
                    i++;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Keeps every backup row but sets its balance and hold to an encrypted zero, so the replay
        /// in initialSettlementBackup starts at zero for each user that has a backup row.
        /// </summary>
        public void setBackupBalanceZero()
        {
            try
            {
                List<tblM_User_Balance_Backup> backups = db.tblM_User_Balance_Backup.ToList();
                int i = 0;
                while (i < backups.Count)
                {
                    backups[i].Balance = Secure.EncryptDB("0");
                    backups[i].BalanceHold = Secure.EncryptDB("0");

                    // Each save also commits any other changes pending on the shared context.
                    db.SaveChanges();
                    i++;
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Writes one balance history row, taking the transaction fields from vw_Transaction. An
        /// empty type falls back to the transaction's product name. A traid missing from the view
        /// throws on transaction.
        /// </summary>
        public void addSettlement(string type, string traid, double balpre, double bal, double balhol)
        {
            vw_Transaction transaction = db.vw_Transaction.Where(p => p.TransactionID == traid)
                                .FirstOrDefault();

            // Only the view row supplies UserID, Amount, AdminFee, UniqCode and the date; the
            // caller supplies just the three balance figures.
            tblH_User_Balance history = new tblH_User_Balance();
            history.ID = Guid.NewGuid().ToString();
            history.TransactionID = transaction.TransactionID;
            if (type == "")
            {
                history.Type = transaction.Product;
            }
            else
            {
                history.Type = type;
            }
            history.UserID = transaction.UserID;
            history.Amount = transaction.Amount;
            history.AdminFee = transaction.AdminFee;
            history.UniqCode = transaction.UniqCode;
            history.Balance = bal;
            history.BalanceHold = balhol;
            history.BalancePrevious = balpre;
            // The row takes the transaction's creation date, not the time it is written, so rows
            // rebuilt later keep the original timeline.
            history.CreatedDate = transaction.DateCreated;
            db.tblH_User_Balance.Add(history);
            db.SaveChanges();
        }

        /// <summary>
        /// Writes the same row as addSettlement but dates it one second after the transaction. That
        /// places a Refund between the debit row at the transaction's date and any hold rows dated
        /// one minute after it. DateCreated.Value throws if the view row has no date.
        /// </summary>
        public void addSettlementRefund(string type, string traid, double balpre, double bal, double balhol)
        {
            vw_Transaction transaction = db.vw_Transaction.Where(p => p.TransactionID == traid)
                                .FirstOrDefault();

            tblH_User_Balance history = new tblH_User_Balance();
            history.ID = Guid.NewGuid().ToString();
            history.TransactionID = transaction.TransactionID;
            if (type == "")
            {
                history.Type = transaction.Product;
            }
            else
            {
                history.Type = type;
            }
            history.UserID = transaction.UserID;
            history.Amount = transaction.Amount;
            history.AdminFee = transaction.AdminFee;
            history.UniqCode = transaction.UniqCode;
            history.Balance = bal;
            history.BalanceHold = balhol;
            history.BalancePrevious = balpre;
            history.CreatedDate = transaction.DateCreated.Value.AddSeconds(1);
            db.tblH_User_Balance.Add(history);
            db.SaveChanges();
        }

        /// <summary>
        /// Writes a history row that is not tied to a transaction: TransactionID is left unset,
        /// AdminFee and UniqCode are zero, and the caller gives the amount and the date. The Hold
        /// Balance and Adjust Balance rows come from here.
        /// </summary>
        public void adjustBalanceSettlement(string userid, string type, double amount, double balpre, double bal, double balhol, DateTime createdDate)
        {
            tblH_User_Balance history = new tblH_User_Balance();
            history.ID = Guid.NewGuid().ToString();
            history.Type = type;
            history.UserID = userid;
            history.Amount = amount;
            history.AdminFee = 0;
            history.UniqCode = 0;
            history.Balance = bal;
            history.BalanceHold = balhol;
            history.BalancePrevious = balpre;
            history.CreatedDate = createdDate;
            db.tblH_User_Balance.Add(history);
            db.SaveChanges();
        }

        /// <summary>
        /// Same as adjustBalanceSettlement but stores traid, which links a Receive Fund row to its
        /// transfer transaction.
        /// </summary>
        public void adjustBalanceSettlementTransaferAccount(string traid, string userid, string type, double amount, double balpre, double bal, double balhol, DateTime createdDate)
        {
            tblH_User_Balance history = new tblH_User_Balance();
            history.ID = Guid.NewGuid().ToString();
            history.TransactionID = traid;
            history.Type = type;
            history.UserID = userid;
            history.Amount = amount;
            history.AdminFee = 0;
            history.UniqCode = 0;
            history.Balance = bal;
            history.BalanceHold = balhol;
            history.BalancePrevious = balpre;
            history.CreatedDate = createdDate;
            db.tblH_User_Balance.Add(history);
            db.SaveChanges();
        }

        /// <summary>
        /// Rebuilds the whole balance history from zero by replaying each active, verified user's
        /// transactions oldest first. The running balance and hold live only in local variables, so
        /// tblM_User_Balance is not changed.
        /// </summary>
        public void initialSettlement()
        {
            // The history is emptied before the replay; because TRUNCATE runs at once, an
            // exception later in the loop leaves the history partly rebuilt.
            db.Database.ExecuteSqlCommand("TRUNCATE TABLE tblH_User_Balance");
            db.SaveChanges();
            // The limits come from tblM_User_Balance_Limit by type name, and each value passes
            // through float before widening to double.
            double maxbalpre = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").Select(p => p.MaxBalance).FirstOrDefault();
            double maxbalnor = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").Select(p => p.MaxBalance).FirstOrDefault();

            // Users are taken in join order, and each starts again at balance and hold zero.
            List<tblM_User> users = db.tblM_User.Where(p => p.isActive == Flag.ACTIVE && p.isVerified == Flag.ACTIVE).OrderBy(p => p.DateJoin).ToList();
            for(int z = 0; z < users.Count; z++)
            {
                double balpre = 0;
                double bal = 0;
                double balhol = 0;

                string uid = users[z].UserID;
                // KYC status is looked up once per user and applies to all of that user's replayed
                // transactions.
                bool kyc = db.tblM_User_KYC.Where(p => p.UserID == uid && p.isApproved == Flag.ACTIVE && p.isRejected == Flag.NOTACTIVE).Any();

                List<vw_Transaction> transactions = db.vw_Transaction.Where(p => p.UserID == uid).OrderBy(p => p.DateCreated).ToList();
                for (int x = 0; x < transactions.Count; x++)
                {
                    string tid = transactions[x].TransactionID;
                    // Only completed topups credit the balance; a topup in any other status is
                    // skipped and gets no history row.
                    if (transactions[x].Product.ToLower() == "topup")
                    {
                        if (transactions[x].Status == "completed")
                        {
                            balpre = bal;
                            bal += transactions[x].Amount.Value;
                            addSettlement("", tid, balpre, bal, balhol);

                            if (kyc)
                            {
                                // Capping after a topup. Example with limit 10,000,000 and balance
                                // 12,000,000: the hold grows by 2,000,000 and the balance becomes
                                // 10,000,000. The excess is added to any hold already there.
                                if (bal > maxbalpre)
                                {
                                    balpre = bal;
                                    balhol += bal - maxbalpre;
                                    bal = maxbalpre;
                                    // The hold row is dated one minute after the transaction so it
                                    // follows the topup row. Its amount is the excess moved,
                                    // balpre minus the capped bal.
                                    adjustBalanceSettlement(uid, "Hold Balance", balpre - bal, balpre, bal, balhol, transactions[x].DateCreated.Value.AddMinutes(1));
                                }
                            }
                            else
                            {
                                if (bal > maxbalnor)
                                {
                                    balpre = bal;
                                    balhol += bal - maxbalnor;
                                    bal = maxbalnor;
                                    adjustBalanceSettlement(uid, "Hold Balance", balpre - bal, balpre, bal, balhol, transactions[x].DateCreated.Value.AddMinutes(1));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Every other product is debited by Amount plus AdminFee plus UniqCode
                        // whatever its status, and failed or rejected ones are credited back
                        // further down.
                        balpre = bal;
                        bal -= transactions[x].Amount.Value + transactions[x].AdminFee.Value + transactions[x].UniqCode.Value;
                        addSettlement("", tid, balpre, bal, balhol);

                        if (kyc)
                        {
                            // Releases held funds after a debit. Example with limit 10,000,000,
                            // balance 7,000,000 after the debit and hold 5,000,000: require is
                            // 3,000,000 and the hold covers it, so the balance returns to
                            // 10,000,000 and the hold drops to 2,000,000. With a hold of 1,000,000
                            // instead, the balance becomes 8,000,000 and the hold 0.
                            if (balhol > 0)
                            {
                                if (bal < maxbalpre)
                                {
                                    double require = maxbalpre - bal;
                                    if (balhol - require >= 0)
                                    {
                                        balpre = bal;
                                        bal = maxbalpre;
                                        balhol -= require;
                                    }
                                    else
                                    {
                                        balpre = bal;
                                        bal += balhol;
                                        balhol = 0;
                                    }
                                    // The recorded amount is require in both branches, even when
                                    // the hold covered only part of it.
                                    adjustBalanceSettlement(uid, "Adjust Balance", require, balpre, bal, balhol, transactions[x].DateCreated.Value.AddMinutes(1));
                                }
                            }
                        }
                        else
                        {
                            // Applies the same release rule with the normal limit, for users
                            // without approved KYC.
                            if (balhol > 0)
                            {
                                if (bal < maxbalnor)
                                {
                                    double require = maxbalnor - bal;
                                    if (balhol - require >= 0)
                                    {
                                        balpre = bal;
                                        bal = maxbalnor;
                                        balhol -= require;
                                    }
                                    else
                                    {
                                        balpre = bal;
                                        bal += balhol;
                                        balhol = 0;
                                    }
                                    adjustBalanceSettlement(uid, "Adjust Balance", require, balpre, bal, balhol, transactions[x].DateCreated.Value.AddMinutes(1));
                                }
                            }
                        }

                        // The refund runs after the release step, so the release above used the
                        // debited balance, and no limit check follows the refund.
                        if (transactions[x].Status == "failed" || transactions[x].Status == "rejected")
                        {
                            balpre = bal;
                            bal += transactions[x].Amount.Value + transactions[x].AdminFee.Value + transactions[x].UniqCode.Value;
                            // Uses addSettlement, so the Refund row carries the transaction's own
                            // date, unlike the addSettlementRefund call in
                            // initialSettlementBackup.
                            addSettlement("Refund", tid, balpre, bal, balhol);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the history like initialSettlement, but replays all active transactions across
        /// users in one date order. Each user's running balance and hold are kept in that user's
        /// encrypted backup row, read before and written after every transaction. Every user
        /// involved must already have a backup row, or reading backup throws.
        /// </summary>
        public void initialSettlementBackup()
        {
            // Zeroing first means every replayed user starts at balance and hold zero, as in
            // initialSettlement.
            setBackupBalanceZero();

            db.Database.ExecuteSqlCommand("TRUNCATE TABLE tblH_User_Balance");
            db.SaveChanges();
            double maxbalpre = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").Select(p => p.MaxBalance).FirstOrDefault();
            double maxbalnor = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").Select(p => p.MaxBalance).FirstOrDefault();

            // A single global date order lets a transfer credit its recipient at the point it
            // happened among the recipient's own transactions.
            List<vw_Transaction> transactions = db.vw_Transaction.Where(p => p.isActive == Flag.ACTIVE).OrderBy(p => p.DateCreated).ToList();
            for (int z = 0; z < transactions.Count; z++)
            {
                string uid = transactions[z].UserID;
                // KYC status and the backup row are looked up again for every transaction.
                bool kyc = db.tblM_User_KYC.Where(p => p.UserID == uid && p.isApproved == Flag.ACTIVE && p.isRejected == Flag.NOTACTIVE).Any();
                tblM_User_Balance_Backup backup = db.tblM_User_Balance_Backup.Where(p => p.UserID == uid).FirstOrDefault();
                // Parsing with the invariant culture matches the invariant-culture writes below,
                // so the decimal separator survives the round trip.
                double balhol = double.Parse(Secure.DecryptDB(backup.BalanceHold), CultureInfo.InvariantCulture.NumberFormat);
                double bal = double.Parse(Secure.DecryptDB(backup.Balance), CultureInfo.InvariantCulture.NumberFormat);
                double balpre = bal;

                string tid = transactions[z].TransactionID;
                if (transactions[z].Product.ToLower() == "topup")
                {
                    // A topup that is not completed changes nothing, and its backup row is not
                    // saved.
                    if (transactions[z].Status == "completed")
                    {
                        bal += transactions[z].Amount.Value;
                        addSettlement("", tid, balpre, bal, balhol);

                        if (kyc)
                        {
                            if (bal > maxbalpre)
                            {
                                balpre = bal;
                                balhol += bal - maxbalpre;
                                bal = maxbalpre;
                                adjustBalanceSettlement(uid, "Hold Balance", balpre - bal, balpre, bal, balhol, transactions[z].DateCreated.Value.AddMinutes(1));
                            }
                        }
                        else
                        {
                            if (bal > maxbalnor)
                            {
                                balpre = bal;
                                balhol += bal - maxbalnor;
                                bal = maxbalnor;
                                adjustBalanceSettlement(uid, "Hold Balance", balpre - bal, balpre, bal, balhol, transactions[z].DateCreated.Value.AddMinutes(1));
                            }
                        }
                        // Writing the backup row carries the running totals to this user's next
                        // transaction.
                        backup.Balance = Secure.EncryptDB(bal.ToString(CultureInfo.InvariantCulture));
                        backup.BalanceHold = Secure.EncryptDB(balhol.ToString(CultureInfo.InvariantCulture));
                        backup.DateModified = transactions[z].DateCreated;
                        db.SaveChanges();
                    }
                }
                else
                {
                    // balpre already equals bal here because both come from the backup; the debit
                    // works as in initialSettlement.
                    balpre = bal;
                    bal -= transactions[z].Amount.Value + transactions[z].AdminFee.Value + transactions[z].UniqCode.Value;
                    addSettlement("", tid, balpre, bal, balhol);

                    // The sender has already been debited above; this credits the recipient's
                    // backup row and applies the recipient's own limit, unless the transfer failed
                    // or was rejected and is refunded to the sender below.
                    if (transactions[z].Product.ToLower() == "transfer account" && transactions[z].Status != "failed" && transactions[z].Status != "rejected")
                    {
                        // The recipient comes from vw_Transaction_Transfer_Account and must also
                        // have a backup row.
                        string TransferTo = db.vw_Transaction_Transfer_Account.Where(p => p.TransactionID == tid).Select(p => p.TransferTo).FirstOrDefault();
                        tblM_User_Balance_Backup recipientBackup = db.tblM_User_Balance_Backup.Where(p => p.UserID == TransferTo).FirstOrDefault();
                        bool kyc2 = db.tblM_User_KYC.Where(p => p.UserID == TransferTo && p.isApproved == Flag.ACTIVE && p.isRejected == Flag.NOTACTIVE).Any();
                        double balhol2 = double.Parse(Secure.DecryptDB(recipientBackup.BalanceHold), CultureInfo.InvariantCulture.NumberFormat);
                        double bal2 = double.Parse(Secure.DecryptDB(recipientBackup.Balance), CultureInfo.InvariantCulture.NumberFormat);
                        double balpre2 = bal2;
                        // The recipient gains only Amount; the AdminFee and UniqCode debited from
                        // the sender are not passed on.
                        bal2 += transactions[z].Amount.Value;
                        // The Receive Fund row is dated at the transaction time itself, and any
                        // hold it triggers is dated one minute later.
                        adjustBalanceSettlementTransaferAccount(tid, TransferTo, "Receive Fund", transactions[z].Amount.Value, balpre2, bal2, balhol2, transactions[z].DateCreated.Value);

                        // Only the cap is applied to the recipient here; no release of the
                        // recipient's hold is run.
                        if (kyc2)
                        {
                            if (bal2 > maxbalpre)
                            {
                                balpre2 = bal2;
                                balhol2 += bal2 - maxbalpre;
                                bal2 = maxbalpre;
                                adjustBalanceSettlement(TransferTo, "Hold Balance", balpre2 - bal2, balpre2, bal2, balhol2, transactions[z].DateCreated.Value.AddMinutes(1));
                            }
                        }
                        else
                        {
                            if (bal2 > maxbalnor)
                            {
                                balpre2 = bal2;
                                balhol2 += bal2 - maxbalnor;
                                bal2 = maxbalnor;
                                adjustBalanceSettlement(TransferTo, "Hold Balance", balpre2 - bal2, balpre2, bal2, balhol2, transactions[z].DateCreated.Value.AddMinutes(1));
                            }
                        }
                        recipientBackup.Balance = Secure.EncryptDB(bal2.ToString(CultureInfo.InvariantCulture));
                        recipientBackup.BalanceHold = Secure.EncryptDB(balhol2.ToString(CultureInfo.InvariantCulture));
                        recipientBackup.DateModified = transactions[z].DateCreated;
                        // The recipient's row is saved before the sender's, which is saved at the
                        // end of this iteration.
                        db.SaveChanges();
                    }

                    // Releases the sender's hold as in initialSettlement, using bal and balhol
                    // taken from the backup.
                    if (kyc)
                    {
                        if (balhol > 0)
                        {
                            if (bal < maxbalpre)
                            {
                                double require = maxbalpre - bal;
                                if (balhol - require >= 0)
                                {
                                    balpre = bal;
                                    bal = maxbalpre;
                                    balhol -= require;
                                }
                                else
                                {
                                    balpre = bal;
                                    bal += balhol;
                                    balhol = 0;
                                }
                                adjustBalanceSettlement(uid, "Adjust Balance", require, balpre, bal, balhol, transactions[z].DateCreated.Value.AddMinutes(1));
                            }
                        }
                    }
                    else
                    {
                        if (balhol > 0)
                        {
                            if (bal < maxbalnor)
                            {
                                double require = maxbalnor - bal;
                                if (balhol - require >= 0)
                                {
                                    balpre = bal;
                                    bal = maxbalnor;
                                    balhol -= require;
                                }
                                else
                                {
                                    balpre = bal;
                                    bal += balhol;
                                    balhol = 0;
                                }
                                adjustBalanceSettlement(uid, "Adjust Balance", require, balpre, bal, balhol, transactions[z].DateCreated.Value.AddMinutes(1));
                            }
                        }
                    }

                    if (transactions[z].Status == "failed" || transactions[z].Status == "rejected")
                    {
                        balpre = bal;
                        bal += transactions[z].Amount.Value + transactions[z].AdminFee.Value + transactions[z].UniqCode.Value;
                        // addSettlementRefund dates the Refund row one second after the
                        // transaction.
                        addSettlementRefund("Refund", tid, balpre, bal, balhol);
                    }
                    // This save comes after the refund, so the backup holds the post-refund
                    // balance for this user's next transaction.
                    backup.Balance = Secure.EncryptDB(bal.ToString(CultureInfo.InvariantCulture));
                    backup.BalanceHold = Secure.EncryptDB(balhol.ToString(CultureInfo.InvariantCulture));
                    backup.DateModified = transactions[z].DateCreated;
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// For every user whose balance is below the limit and who has a hold, moves held money
        /// into the balance up to the limit and records an Adjust Balance row dated now. Users with
        /// no hold, or with a balance at or above the limit, are left as they are.
        /// </summary>
        public OutputModel addBalanceFromPendingBalance()
        {
            // The limit queries sit outside the try, so a failure there throws to the caller
            // instead of being reported in op.
            double maxbalpre = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").Select(p => p.MaxBalance).FirstOrDefault();
            double maxbalnor = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").Select(p => p.MaxBalance).FirstOrDefault();

            try
            {
                int count = 0;
                List<tblM_User_Balance> balances = db.tblM_User_Balance.ToList();
                for (int z = 0; z < balances.Count; z++)
                {
                    string uid = balances[z].UserID;

                    // double.Parse and ToString here use the current culture, not the invariant
                    // culture used in initialSettlementBackup.
                    double bal = double.Parse(Secure.DecryptDB(balances[z].Balance));
                    double balpre = bal;
                    double balhol = double.Parse(Secure.DecryptDB(balances[z].BalanceHold));

                    bool kyc = db.tblM_User_KYC.Where(p => p.UserID == uid && p.isApproved == Flag.ACTIVE && p.isRejected == Flag.NOTACTIVE).Any();

                    if (kyc)
                    {
                        if (balhol > 0)
                        {
                            if (bal < maxbalpre)
                            {
                                // Example with limit 10,000,000, balance 6,000,000 and hold
                                // 1,500,000: require is 4,000,000, which is more than the hold, so
                                // the balance becomes 7,500,000 and the hold 0.
                                double require = maxbalpre - bal;
                                if (balhol - require >= 0)
                                {
                                    balances[z].Balance = Secure.EncryptDB(maxbalpre.ToString());
                                    balances[z].BalanceHold = Secure.EncryptDB((balhol - require).ToString());
                                }
                                else
                                {
                                    balances[z].Balance = Secure.EncryptDB((bal + balhol).ToString());
                                    balances[z].BalanceHold = Secure.EncryptDB("0");
                                }
                                // The history row gets the new figures by decrypting what was just
                                // stored. Its SaveChanges also commits the balance change above,
                                // before the loop's own save.
                                adjustBalanceSettlement(uid, "Adjust Balance", require, balpre,
                                    double.Parse(Secure.DecryptDB(balances[z].Balance)),
                                    double.Parse(Secure.DecryptDB(balances[z].BalanceHold)), DateTime.Now);
                            }
                        }
                    }
                    else
                    {
                        if (balhol > 0)
                        {
                            if (bal < maxbalnor)
                            {
                                double require = maxbalnor - bal;
                                if (balhol - require >= 0)
                                {
                                    balances[z].Balance = Secure.EncryptDB(maxbalnor.ToString());
                                    balances[z].BalanceHold = Secure.EncryptDB((balhol - require).ToString());
                                }
                                else
                                {
                                    balances[z].Balance = Secure.EncryptDB((bal + balhol).ToString());
                                    balances[z].BalanceHold = Secure.EncryptDB("0");
                                }
                                adjustBalanceSettlement(uid, "Adjust Balance", require, balpre,
                                    double.Parse(Secure.DecryptDB(balances[z].Balance)),
                                    double.Parse(Secure.DecryptDB(balances[z].BalanceHold)), DateTime.Now);
                            }
                        }
                    }
                    // Saving per user means users handled before an exception stay updated while
                    // op reports the error.
                    db.SaveChanges();
                    count++;
                }
                // count includes every user visited, whether or not any hold was released.
                op.Message = "Berhasil jalankan scheduler for balance : " + count;
                op.Status = "success";
            }
            catch (Exception ex)
            {
                // Clears op.Data, which the success path leaves as it was.
                op.Data = null;
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Credits a transfer to its recipient, then releases held funds if the new balance is
        /// still below the limit, or holds the excess if it is above the limit, as the history
        /// rebuild does. An unknown uid is skipped but still reports success with a count of 0.
        /// </summary>
        public OutputModel addBalanceFromTransferAccount(string uid, float amount, string traid)
        {
            // As in addBalanceFromPendingBalance, the limit lookups are outside the try and throw
            // to the caller.
            double maxbalpre = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").Select(p => p.MaxBalance).FirstOrDefault();
            double maxbalnor = (float)db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").Select(p => p.MaxBalance).FirstOrDefault();

            try
            {
                int count = 0;
                tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == uid).FirstOrDefault();
                if (userBalance != null)
                {
                    double bal = double.Parse(Secure.DecryptDB(userBalance.Balance));
                    double balpre = bal;
                    double balhol = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));
                    // The credit is saved at once, before any limit logic, so a later exception
                    // leaves the credited amount in place.
                    double baltemp = bal + amount;
                    userBalance.Balance = Secure.EncryptDB(baltemp.ToString());
                    db.SaveChanges();

                    // The transaction is read only for its date. An unknown traid makes the next
                    // line throw after the credit is saved, and the error goes into op.
                    tblT_Transaction transaction = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                    adjustBalanceSettlementTransaferAccount(traid, uid, "Receive Fund", amount, balpre, baltemp, balhol, transaction.DateCreated.Value);

                    // The query returns the entity the context already tracks for this user, so
                    // bal here equals baltemp and balhol is unchanged.
                    tblM_User_Balance updatedBalance = db.tblM_User_Balance.Where(p => p.UserID == uid).FirstOrDefault();
                    bal = double.Parse(Secure.DecryptDB(updatedBalance.Balance));
                    // balpre is reset to the credited balance, so the release and hold rows start
                    // from the post-credit figure.
                    balpre = bal;
                    balhol = double.Parse(Secure.DecryptDB(updatedBalance.BalanceHold));

                    bool kyc = db.tblM_User_KYC.Where(p => p.UserID == uid && p.isApproved == Flag.ACTIVE && p.isRejected == Flag.NOTACTIVE).Any();

                    if (kyc)
                    {
                        if (balhol > 0)
                        {
                            // Release runs only when the credited balance is still below the
                            // limit; the worked numbers match those in
                            // addBalanceFromPendingBalance.
                            if (bal < maxbalpre)
                            {
                                double require = maxbalpre - bal;
                                if (balhol - require >= 0)
                                {
                                    updatedBalance.Balance = Secure.EncryptDB(maxbalpre.ToString());
                                    updatedBalance.BalanceHold = Secure.EncryptDB((balhol - require).ToString());
                                }
                                else
                                {
                                    updatedBalance.Balance = Secure.EncryptDB((bal + balhol).ToString());
                                    updatedBalance.BalanceHold = Secure.EncryptDB("0");
                                }
                                adjustBalanceSettlement(uid, "Adjust Balance", require, balpre,
                                    double.Parse(Secure.DecryptDB(updatedBalance.Balance)),
                                    double.Parse(Secure.DecryptDB(updatedBalance.BalanceHold)), DateTime.Now);
                            }
                        }
                    }
                    else
                    {
                        if (balhol > 0)
                        {
                            if (bal < maxbalnor)
                            {
                                double require = maxbalnor - bal;
                                if (balhol - require >= 0)
                                {
                                    updatedBalance.Balance = Secure.EncryptDB(maxbalnor.ToString());
                                    updatedBalance.BalanceHold = Secure.EncryptDB((balhol - require).ToString());
                                }
                                else
                                {
                                    updatedBalance.Balance = Secure.EncryptDB((bal + balhol).ToString());
                                    updatedBalance.BalanceHold = Secure.EncryptDB("0");
                                }
                                adjustBalanceSettlement(uid, "Adjust Balance", require, balpre,
                                    double.Parse(Secure.DecryptDB(updatedBalance.Balance)),
                                    double.Parse(Secure.DecryptDB(updatedBalance.BalanceHold)), DateTime.Now);
                            }
                        }
                    }
                    // The cap uses bal from before any release. Release needs bal below the limit
                    // and the cap needs it above, so at most one of the two runs. Example with
                    // limit 10,000,000, balance 9,000,000, hold 0 and amount 2,000,000: bal is
                    // 11,000,000, so the balance is set to 10,000,000 and the hold to 1,000,000,
                    // recorded as a Hold Balance row of 1,000,000.
                    double maxbal = kyc ? maxbalpre : maxbalnor;
                    if (bal > maxbal)
                    {
                        updatedBalance.Balance = Secure.EncryptDB(maxbal.ToString());
                        updatedBalance.BalanceHold = Secure.EncryptDB((balhol + bal - maxbal).ToString());
                        adjustBalanceSettlement(uid, "Hold Balance", bal - maxbal, balpre, maxbal, balhol + bal - maxbal, DateTime.Now);
                    }
                    db.SaveChanges();
                    // count is 1 when the user exists and 0 otherwise.
                    count++;
                }
                op.Message = "Berhasil jalankan scheduler for balance : " + count;
                op.Status = "success";
            }
            catch (Exception ex)
            {
                op.Data = null;
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Calls the account lookup with a configured account setting and discards its result.
        /// Exceptions are written into op's fields, which this method does not return, and the next
        /// method that returns op overwrites Status and Message.
        /// </summary>
        public void getBRIBalance()
        {
            try
            {
                BRIAPI.Account(KeyModel.BRI_API_ACCOUNT);
            }
            catch (Exception ex)
            {
                op.Data = null;
                op.Message = ex.Message;
                op.Status = "error";
            }
        }
    }
}
