/*
 * Handles a user's transactions: it lists active and finished ones with per-product detail, reads
 * stored partner payloads back, and creates withdrawals, transfers, bill payments, airtime, data
 * packages, vouchers and account top-ups. Most create methods follow one path. They check the
 * non-KYC transaction cap, price the order from a catalog row or a partner inquiry, then decrypt
 * the stored balance, subtract, re-encrypt, and stop if the result is negative. Next they write a
 * header row through createTransaction, add the product row, save, call the partner, map its
 * status, and call ba.refundBalance on failure. All methods share one database context and the
 * result objects held in fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.BRI.Transfer;
using Talberex.Int.Model.Disburse.MM;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Script.Service.Product;
using Talberex.Sec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talberex.Int.Script.Service
{
    /// <summary>
    /// The list and detail methods report Status as "success", "failed" or "error". The create
    /// methods can also report "created", "processed" or "processing" to signal that the partner
    /// has not confirmed yet. Each public method that returns a result catches its own exceptions
    /// and puts the text in Message instead of throwing, so callers must inspect Status rather than
    /// rely on exceptions.
    /// </summary>
    public class Transaction : ITransaction
    {
        /// <summary>
        /// One context serves the object's whole life, and every query and SaveChanges in this
        /// class goes through it. Entities loaded earlier in a method stay tracked, so a
        /// SaveChanges anywhere writes all their pending edits together. The reduced balance set on
        /// tblM_User_Balance by the create methods is never saved by a call of its own; it is first
        /// written by the SaveChanges inside createTransaction.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every OutputModel-returning method fills and returns this one object; no method assigns
        /// a new object to the field, so results from successive calls on the same instance are the
        /// same object.
        /// </summary>
        Model.Service.OutputModel op = new Model.Service.OutputModel();
        /// <summary>
        /// Plays the same role for the paginated v2 methods, which also fill Pagination.
        /// </summary>
        Model.Service.OutputPaginationModel opg = new Model.Service.OutputPaginationModel();
        /// <summary>
        /// These helpers are built once with the object and are reached only through these fields
        /// by the create methods below; none of them is reassigned later.
        /// </summary>
        Balance ba = new Balance();
        Listrik li = new Listrik();
        PDAM pd = new PDAM();
        Pulsa pu = new Pulsa();
        BPJS bp = new BPJS();
        PaketData pa = new PaketData();
        Voucher vo = new Voucher();

        public void viewTransactionModel(vw_Transaction r)
        {
        }

        /// <summary>
        /// Returns every row of tblM_Setting_Sort serialized as JSON. Their ID values are what the
        /// v2 list methods accept in pag.Sort, and their Value text picks the ordering there. An
        /// empty table gives "failed" and any exception gives "error" with the exception message.
        /// </summary>
        public Model.Service.OutputModel getSort(tblM_Setting_Sort st)
        {
            try
            {
                // Loads the whole table; the count check then separates an empty table from a
                // filled one.
                List<tblM_Setting_Sort> sta = db.tblM_Setting_Sort.ToList();
                if (sta.Count > 0)
                {
                    op.Message = "Success get sort list";
                    op.Data = JsonConvert.SerializeObject(sta);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No sort list available.";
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

        /// <summary>
        /// Fills TransactionDetail on each row of the list in place and returns the same list. The
        /// upper-cased Product name picks which table or view to read by TransactionID. A name that
        /// matches no branch leaves TransactionDetail as it was, and a branch whose lookup finds no
        /// row stores the JSON text null. Each row costs one query, two for top-ups, so a page of
        /// 50 rows issues about 50 extra queries.
        /// </summary>
        private List<vw_Transaction> getTransactionDetail(List<vw_Transaction> tra)
        {
            for (int i = 0; i < tra.Count; i++)
            {
                // The ID is copied to a local so the query lambdas below capture a plain variable;
                // Entity Framework cannot translate a list indexer such as tra[i] inside a LINQ to
                // Entities expression.
                var id = tra[i].TransactionID;
                
                // The comparison is on the upper-cased name, so "Topup", "topup" and "TOPUP" all
                // select this branch. The branches are separate ifs, but the names are distinct,
                // so at most one matches a given row.
                if (tra[i].Product.ToUpper() == "TOPUP")
                {
                    // If no top-up row exists, topup is null and the next line throws. The
                    // exception leaves this method and is reported as "error" by the calling list
                    // method's catch.
                    var topup = db.vw_Transaction_Topup.Where(p => p.TransactionID == id).FirstOrDefault();
                    // The payment method row is attached to the top-up object so it appears nested
                    // inside the serialized detail.
                    topup.PaymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentMethodID == topup.PaymentMethodID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(topup);
                }

                if (tra[i].Product.ToUpper() == "WITHDRAW")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Withdraw.Where(p => p.TransactionID == id).FirstOrDefault());
                }

                if (tra[i].Product.ToUpper() == "TRANSFER")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Transfer.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                // Equality is on the whole upper-cased name, so "TRANSFER ACCOUNT" never falls
                // into the plain "TRANSFER" branch above; it reads the account-to-account view
                // instead.
                if (tra[i].Product.ToUpper() == "TRANSFER ACCOUNT")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Transfer_Account.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                // The two PLN names read tblT tables directly, while ELECTRICITY below reads a
                // view; which one applies depends only on the Product text the row carries.
                if (tra[i].Product.ToUpper() == "PLN PREPAID")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.tblT_Transaction_PLN_Prepaid.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "PLN POSTPAID")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.tblT_Transaction_PLN_Postpaid.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "ELECTRICITY")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Electricity.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "WATER")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Water.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "PULSA")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Pulsa.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "BPJS")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_BPJS.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "PAKET DATA")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_PaketData.Where(p => p.TransactionID == id).FirstOrDefault());
                }
                if (tra[i].Product.ToUpper() == "VOUCHER")
                {
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(db.vw_Transaction_Voucher.Where(p => p.TransactionID == id).FirstOrDefault());
                }

            }
            return tra;
        }

        /// <summary>
        /// Active means any status other than the four closing ones: completed, failed, expired and
        /// rejected. So created, processed, pending and any other text count as active. Rows come
        /// newest first with no cap on the count. An empty result gives "failed" and Data is not
        /// assigned.
        /// </summary>
        public Model.Service.OutputModel getActiveTransaction(string uid)
        {
            try
            {
                List<vw_Transaction> tra = db.vw_Transaction.Where(p => p.UserID == uid && p.Status != "completed" && p.Status != "failed" && p.Status != "expired" && p.Status != "rejected").OrderByDescending(p => p.DateCreated).ToList();
                if (tra.Count > 0)
                {
                    op.Message = "Success get active transactions";
                    op.Data = JsonConvert.SerializeObject(getTransactionDetail(tra));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No active transaction available.";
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

        /// <summary>
        /// Returns true straight away for users with a tblM_User_KYC row whose isApproved is 1. For
        /// other users it counts their completed transactions, leaving out the product named Topup,
        /// and blocks once that count reaches MaxTransactionInTotal on the tblM_User_Balance_Limit
        /// row typed Normal. Example: with a maximum of 5, a user with 4 completed transfers is
        /// allowed. After the fifth completes, every create method that calls this returns "failed"
        /// before touching the balance.
        /// </summary>
        private bool checkTransactionLimit(string userid)
        {
            var kyc = db.tblM_User_KYC.Where(p => p.UserID == userid && p.isApproved == 1).FirstOrDefault();
            // Only completed rows count, so pending, processed or failed transactions never move a
            // user toward the cap.
            var completedCount = db.vw_Transaction.Where(p => p.UserID == userid && p.Status == "completed" && p.Product != "Topup").Count();
            var normalLimit = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
            if (kyc == null)
            {
                // A Normal limit row must exist for users without approved KYC. If the lookup
                // above finds none, reading MaxTransactionInTotal throws and the calling create
                // method reports "error".
                if (completedCount >= normalLimit.MaxTransactionInTotal)
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Paginated version of getActiveTransaction. All active rows are loaded newest first,
        /// optionally reordered, then cut to one page in memory. Status reflects the whole list,
        /// not the page, so a page past the end still returns "success" with an empty Data array.
        /// </summary>
        public Model.Service.OutputPaginationModel getActiveTransactionv2(string uid, Model.Service.PageFilterSortModel pag)
        {
            try
            {
                // The limit is raised to at least 10 on the caller's own pagination object, so the
                // caller sees the adjusted value too. Example: Limit 5 becomes 10.
                if (pag.Pagination.Limit < 10)
                {
                    pag.Pagination.Limit = 10;
                }
                // This is the zero-based offset of the page. Example: Page 3 with Limit 10 gives
                // start 20, so rows 21 to 30 are returned. Page 0 or lower gives a negative start,
                // which Skip treats as zero, so the first page comes back while Pagination.Page
                // still echoes the value sent.
                int start = (pag.Pagination.Page - 1) * pag.Pagination.Limit;
                // All matching rows are brought into memory first, so the optional reordering and
                // paging below work on the full list rather than in SQL.
                List<vw_Transaction> tra = db.vw_Transaction.Where(p => p.UserID == uid && p.Status != "completed" && p.Status != "failed" && p.Status != "expired" && p.Status != "rejected").OrderByDescending(p => p.DateCreated).ToList();
                if (pag.Sort != null)
                {

                    // An ID with no matching row leaves sortt null, and the next line throws,
                    // ending in "error". A row whose Value is none of the three texts below keeps
                    // the newest-first order from the query.
                    var sortt = db.tblM_Setting_Sort.Where(p => p.ID == pag.Sort).FirstOrDefault();
                    if (sortt.Value == "oldest")
                    {
                        // OrderBy and OrderByDescending in LINQ to Objects are stable, so rows
                        // with equal keys keep their newest-first order. Example: two rows of
                        // 50,000 under loweramount stay with the newer one first.
                        tra = tra.OrderBy(x => x.DateCreated).ToList();
                    }
                    else if (sortt.Value == "higheramount")
                    {
                        tra = tra.OrderByDescending(x => x.Amount).ToList();
                    }
                    else if (sortt.Value == "loweramount")
                    {
                        tra = tra.OrderBy(x => x.Amount).ToList();
                    }
                }
                // Skip and Take run on the reordered list. Take with a count larger than what
                // remains returns only what is left, so the last page can be short.
                List<vw_Transaction> trap = tra.Skip(start).Take(pag.Pagination.Limit).ToList();
                if (tra.Count > 0)
                {
                    var pagination = new Model.Service.PaginationModel();
                    pagination.Limit = pag.Pagination.Limit;
                    pagination.Page = pag.Pagination.Page;
                    // Both counts become decimals so Ceiling sees the fractional result rather
                    // than a truncated integer quotient. Example: 23 rows with Limit 10 give 2.3,
                    // rounded up to 3 pages.
                    pagination.TotalPage = (int)Math.Ceiling(Convert.ToDecimal(tra.Count) / Convert.ToDecimal(pag.Pagination.Limit));
                    opg.Message = "Success get active transactions";
                    opg.Data = JsonConvert.SerializeObject(getTransactionDetail(trap));
                    opg.Pagination = JsonConvert.SerializeObject(pagination);
                    opg.Status = "success";
                }
                else
                {
                    opg.Message = "No active transaction available.";
                    opg.Status = "failed";
                }
            }
            catch (Exception e)
            {
                opg.Message = e.Message;
                opg.Status = "error";
            }
            return opg;
        }

        /// <summary>
        /// Returns closing statuses only, newest first, and at most 50 rows. Older history is
        /// reachable only through getHistoryTransactionv2.
        /// </summary>
        public Model.Service.OutputModel getHistoryTransaction(string uid)
        {
            try
            {
                List<vw_Transaction> tra = db.vw_Transaction.Where(p => p.UserID == uid && (p.Status == "completed" || p.Status == "failed" || p.Status == "expired" || p.Status == "rejected")).OrderByDescending(p => p.DateCreated).Take(50).ToList();
                if (tra.Count > 0)
                {
                    op.Message = "Success get history transactions";
                    op.Data = JsonConvert.SerializeObject(getTransactionDetail(tra));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No history transaction available.";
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

        /// <summary>
        /// Applies the same paging, sorting and status rules as getActiveTransactionv2, but keeps
        /// the four closing statuses instead of excluding them.
        /// </summary>
        public Model.Service.OutputPaginationModel getHistoryTransactionv2(string uid, Model.Service.PageFilterSortModel pag)
        {
            try
            {
                if (pag.Pagination.Limit < 10)
                {
                    pag.Pagination.Limit = 10;
                }
                int start = (pag.Pagination.Page - 1) * pag.Pagination.Limit;
                // Unlike getHistoryTransaction there is no 50-row cap; every closing-status row of
                // the user is loaded before paging.
                List<vw_Transaction> tra = db.vw_Transaction.Where(p => p.UserID == uid && (p.Status == "completed" || p.Status == "failed" || p.Status == "expired" || p.Status == "rejected")).OrderByDescending(p => p.DateCreated).ToList();
                if (pag.Sort != null)
                {

                    var sortt = db.tblM_Setting_Sort.Where(p => p.ID == pag.Sort).FirstOrDefault();
                    if (sortt.Value == "oldest")
                    {
                        tra = tra.OrderBy(x => x.DateCreated).ToList();
                    }
                    else if (sortt.Value == "higheramount")
                    {
                        tra = tra.OrderByDescending(x => x.Amount).ToList();
                    }
                    else if (sortt.Value == "loweramount")
                    {
                        tra = tra.OrderBy(x => x.Amount).ToList();
                    }
                }
                List<vw_Transaction> trap = tra.Skip(start).Take(pag.Pagination.Limit).ToList();
                if (tra.Count > 0)
                {
                    var pagination = new Model.Service.PaginationModel();
                    pagination.Limit = pag.Pagination.Limit;
                    pagination.Page = pag.Pagination.Page;
                    // Uses the same rounding as in getActiveTransactionv2. Example: 50 rows with
                    // Limit 20 give 2.5, rounded up to 3.
                    pagination.TotalPage = (int)Math.Ceiling(Convert.ToDecimal(tra.Count) / Convert.ToDecimal(pag.Pagination.Limit));
                    opg.Message = "Success get history transactions";
                    opg.Data = JsonConvert.SerializeObject(getTransactionDetail(trap));
                    opg.Pagination = JsonConvert.SerializeObject(pagination);
                    opg.Status = "success";
                }
                else
                {
                    opg.Message = "No history transaction available.";
                    opg.Status = "failed";
                }
            }
            catch (Exception e)
            {
                opg.Message = e.Message;
                opg.Status = "error";
            }
            return opg;
        }

        /// <summary>
        /// Builds and saves the header row in tblT_Transaction that every create method links its
        /// product row to through TransactionID. Status starts as created, and the row expires one
        /// day after creation. Any exception, from the sequence query or from SaveChanges, is
        /// swallowed and turned into a null return, which the callers report as "failed".
        /// </summary>
        private tblT_Transaction createTransaction(string uid, string pid)
        {
            tblT_Transaction tra = new tblT_Transaction();

            try
            {
                tra.UserID = uid;
                tra.Status = "created";
                tra.ProductID = pid;
                tra.isActive = 1;
                tra.DateCreated = DateTime.Now;
                tra.DateExpired = DateTime.Now.AddDays(1);
                // The ID is "QEL/TRA/", today's date as yyyyMMdd, a slash, and the next value of
                // the database sequence padded to seven digits. Example: sequence value 42 ends
                // the ID with 0000042. A value above 9,999,999 prints in full, so that last part
                // grows past seven digits.
                tra.TransactionID = "QEL/TRA/" + DateTime.Today.ToString("yyyyMMdd") + "/" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransactionID").Single().ToString("0000000");
                db.tblT_Transaction.Add(tra);
                // This SaveChanges also writes any other tracked edit on the shared context, which
                // is how the balance reduction made by the caller reaches the database.
                db.SaveChanges();

            }
            catch (Exception)
            {
                // The partly filled object is discarded; only the null tells the caller something
                // failed, and the cause is not passed on.
                tra = null;
            }

            return tra;
        }

        public void viewTransactionWithdraw(vw_Transaction_Withdraw r)
        {
        }

        /// <summary>
        /// Creates a withdrawal paid from balance. The amount must be between 10,000 and
        /// 100,000,000 inclusive, the user must pass checkTransactionLimit, and the fee comes from
        /// the admin fee row of the product named Withdraw. The balance is reduced by amount plus
        /// fee before the header is created. Then the withdraw row is saved, ba.addSettlement is
        /// called, and Product.Withdraw.createPayout is asked to pay out. A payout response only
        /// updates statuses; "success" is returned once the rows exist, with or without a response.
        /// </summary>
        public Model.Service.OutputModel createTransactionWithdraw(tblT_Transaction_Withdraw wit)
        {
            try
            {
                // The bounds are checked before any database work. Example: 9,999 stops here,
                // 10,000 and 100,000,000 pass, and 100,000,001 stops at the next check.
                if (wit.Amount < 10000)
                {
                    op.Status = "failed";
                    op.Message = "Minimal jumlah transfer adalah Rp. 10.000";
                    op.Data = null;
                    return op;
                }
                if (wit.Amount > 100000000)
                {
                    op.Status = "failed";
                    op.Message = "Maksimal jumlah transfer adalah Rp. 100.000.000";
                    op.Data = null;
                    return op;
                }
                if (!checkTransactionLimit(wit.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                // A missing product or admin fee row makes the following dereference throw, which
                // ends in "error" with the full exception text.
                tblM_Product pr = db.tblM_Product.Where(p => p.Product == "Withdraw").FirstOrDefault();
                tblM_Product_AdminFee ad = db.tblM_Product_AdminFee.Where(p => p.ProductID == pr.ProductID).FirstOrDefault();
                // Only isPromo equal to 1 selects PromoAdminFee; any other value, including 0,
                // uses the regular AdminFee.
                if (ad.isPromo == 1)
                {
                    wit.AdminFee = ad.PromoAdminFee;
                }
                else
                {
                    wit.AdminFee = ad.AdminFee;
                }
                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == wit.UserID).FirstOrDefault();
                // Balances are stored as text. Each is run through Secure.DecryptDB and parsed as
                // a double. beforeamount and am hold the same value. The before, after and hold
                // values are captured here so they can be passed to ba.addSettlement once the rows
                // exist.
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                double tap = am - (double)wit.Amount;
                // Worked example: balance 500,000, amount 100,000 and fee 6,500 give tap 400,000
                // and tapf 393,500, which is encrypted back into Balance. afteramount is that
                // value read back through decrypt and parse.
                double tapf = tap - (double)wit.AdminFee;
                ub.Balance = Secure.EncryptDB(tapf.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                // The check is on the new balance, so a result of exactly zero is accepted.
                // Example: balance 106,500 with amount 100,000 and fee 6,500 leaves 0 and
                // continues; one unit less leaves -1 and returns "failed".
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do withdraw";
                    op.Data = null;
                }
                else
                {

                    // The reduced balance is written by the SaveChanges inside this call, before
                    // the withdraw row exists. A null result means the header could not be saved,
                    // and the method reports "failed".
                    tblT_Transaction tra = createTransaction(wit.UserID, pr.ProductID);
                    if (tra != null)
                    {

                        wit.ID = Guid.NewGuid().ToString();
                        // Withdrawals draw from their own sequence, so a withdraw row carries a
                        // WTD- number separate from the transaction number. Example: sequence
                        // value 7 gives WTD-0000007.
                        wit.WithdrawID = "WTD-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WithdrawID").Single().ToString("0000000");
                        wit.TransactionID = tra.TransactionID;
                        wit.UserBankID = wit.UserBankID;
                        wit.Status = "created";
                        wit.isPaid = 0;
                        wit.isActive = 1;
                        wit.Amount = wit.Amount;
                        tra.Amount = wit.Amount;
                        tra.AdminFee = wit.AdminFee;
                        wit.UniqCode = 0;
                        tra.UniqCode = wit.UniqCode;
                        // UniqCode is fixed at 0, so Total equals amount plus fee, matching what
                        // was taken from the balance. Example: 100,000 + 6,500 + 0 = 106,500.
                        wit.Total = wit.Amount + wit.AdminFee + wit.UniqCode;
                        tra.Total = wit.Total;
                        // The payment method is picked by upper-cased name. If no method is named
                        // BALANCE, the column gets the default value of its type.
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        wit.DateCreated = DateTime.Now;
                        wit.DateModified = DateTime.Now;
                        db.tblT_Transaction_Withdraw.Add(wit);
                        db.SaveChanges();
                        // This is called after SaveChanges, so the transaction ID already exists
                        // in the database. It receives the values captured before the reduction.
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                        Product.Withdraw wa = new Product.Withdraw();
                        // The payout call receives only the transaction ID. When it returns null,
                        // both rows stay at created. Otherwise the partner's reference, status
                        // text and modification time are copied unchanged onto the withdraw row,
                        // and the status onto the header.
                        PayoutResponseModel pay = wa.createPayout(wit.TransactionID);
                        if (pay != null)
                        {
                            wit.PartnerReferenceID = pay.ReferenceID;
                            wit.Status = pay.Status;
                            tra.Status = pay.Status;
                            wit.DateModified = pay.DateModified;
                            db.SaveChanges();
                        }
                        // The response reads the saved view by WithdrawID, so Data reflects what
                        // is in the database after the last save.
                        var view = db.vw_Transaction_Withdraw.Where(p => p.WithdrawID == wit.WithdrawID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success created your withdrawal request to that account.";
                        op.Data = JsonConvert.SerializeObject(view);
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
                // Unlike the list methods, the create methods put the whole exception text, stack
                // trace included, into Message.
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }

        public void viewTransactionTransfer(vw_Transaction_Transfer r)
        {
        }

        /// <summary>
        /// Follows the same flow as createTransactionWithdraw. It uses the product named Transfer,
        /// a TRF- number from its own sequence, a BeneficiaryID on the row, and
        /// Product.Transfer.createPayout for the payout.
        /// </summary>
        public Model.Service.OutputModel createTransactionTransfer(tblT_Transaction_Transfer trf)
        {
            try
            {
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
                if (!checkTransactionLimit(trf.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                tblM_Product pr = db.tblM_Product.Where(p => p.Product == "Transfer").FirstOrDefault();
                var ad = db.tblM_Product_AdminFee.Where(p => p.ProductID == pr.ProductID).FirstOrDefault();
                if (ad.isPromo == 1)
                {
                    trf.AdminFee = ad.PromoAdminFee;
                }
                else
                {
                    trf.AdminFee = ad.AdminFee;
                }
                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                double tap = am - (double)trf.Amount;
                double tapf = tap - (double)trf.AdminFee;
                ub.Balance = Secure.EncryptDB(tapf.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    // As in the withdrawal, the reduced balance reaches the database through the
                    // SaveChanges inside this call.
                    tblT_Transaction tra = createTransaction(trf.UserID, pr.ProductID);
                    if (tra != null)
                    {

                        trf.ID = Guid.NewGuid().ToString();
                        trf.TransferID = "TRF-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferID").Single().ToString("0000000");
                        trf.TransactionID = tra.TransactionID;
                        trf.BeneficiaryID = trf.BeneficiaryID;
                        trf.Status = "created";
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        tra.Amount = trf.Amount;
                        tra.AdminFee = trf.AdminFee;

                        trf.UniqCode = 0;
                        tra.UniqCode = trf.UniqCode;
                        // Example: 250,000 with a fee of 6,500 gives Total 256,500, the same sum
                        // taken from the balance above.
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        tra.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        db.tblT_Transaction_Transfer.Add(trf);
                        db.SaveChanges();
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);

                        Product.Transfer wa = new Product.Transfer();
                        PayoutResponseModel pay = wa.createPayout(trf.TransactionID);
                        if (pay != null)
                        {
                            trf.PartnerReferenceID = pay.ReferenceID;
                            trf.Status = pay.Status;
                            tra.Status = pay.Status;
                            trf.DateModified = pay.DateModified;
                            db.SaveChanges();
                        }
                        // The view is read by TransferID after the final save. The returned Status
                        // is "success" even if the payout call gave no response.
                        var view = db.vw_Transaction_Transfer.Where(p => p.TransferID == trf.TransferID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = JsonConvert.SerializeObject(view);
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

        public void viewTransactionTransferAccount(vw_Transaction_Transfer_Account r)
        {
        }

        /// <summary>
        /// Records an account-to-account transfer handled entirely here, with no payout call. It
        /// takes amount plus fee from the sender as the other transfers do, saves the row and calls
        /// ba.addSettlement. It then passes TransferTo, the amount as float and the transaction ID
        /// to ba.addBalanceFromTransferAccount. Finally it marks the row completed and paid within
        /// the same request.
        /// </summary>
        public Model.Service.OutputModel createTransactionTransferAccount(tblT_Transaction_Transfer_Account trf)
        {
            try
            {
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
                if (!checkTransactionLimit(trf.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                // The fee comes from the product named Transfer Account, a separate admin fee row
                // from the one used by createTransactionTransfer.
                tblM_Product pr = db.tblM_Product.Where(p => p.Product == "Transfer Account").FirstOrDefault();
                var ad = db.tblM_Product_AdminFee.Where(p => p.ProductID == pr.ProductID).FirstOrDefault();
                if (ad.isPromo == 1)
                {
                    trf.AdminFee = ad.PromoAdminFee;
                }
                else
                {
                    trf.AdminFee = ad.AdminFee;
                }
                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                double tap = am - (double)trf.Amount;
                double tapf = tap - (double)trf.AdminFee;
                ub.Balance = Secure.EncryptDB(tapf.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tra = createTransaction(trf.UserID, pr.ProductID);
                    if (tra != null)
                    {
                        trf.ID = Guid.NewGuid().ToString();
                        // TRA- numbers come from a sequence separate from TRF- numbers, so the two
                        // kinds of transfer are numbered independently.
                        trf.TransferAccountID = "TRA-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferAccountID").Single().ToString("0000000");
                        trf.TransactionID = tra.TransactionID;
                        trf.TransferFrom = trf.TransferFrom;
                        trf.TransferTo = trf.TransferTo;
                        trf.Status = "created";
                        tra.Status = trf.Status;
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        tra.Amount = trf.Amount;
                        tra.AdminFee = trf.AdminFee;
                        trf.Notes = trf.Notes;
                        trf.UniqCode = 0;
                        tra.UniqCode = trf.UniqCode;
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        tra.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        db.tblT_Transaction_Transfer_Account.Add(trf);
                        db.SaveChanges();
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                        // Only the amount is passed on, not the fee. Example: sending 100,000 with
                        // a 2,500 fee takes 102,500 from the sender and passes 100,000.
                        ba.addBalanceFromTransferAccount(trf.TransferTo, (float)trf.Amount, tra.TransactionID);
                        // No status other than created and completed is set in this method. If the
                        // call above throws, the catch returns "error" and the saved rows keep
                        // created.
                        trf.Status = "completed";
                        tra.Status = trf.Status;
                        trf.isPaid = 1;
                        db.SaveChanges();
                        var view = db.vw_Transaction_Transfer_Account.Where(p => p.TransferAccountID == trf.TransferAccountID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = JsonConvert.SerializeObject(view);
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

        /// <summary>
        /// A variant of createTransactionTransfer that chooses the payout route by the
        /// beneficiary's bank code. Up to the settlement call, the checks, pricing, reduction and
        /// row creation match createTransactionTransfer. One bank code goes through a bank-specific
        /// payout call whose responseCode is mapped here. Every other code uses the generic
        /// Product.Transfer.createPayout exactly as createTransactionTransfer does.
        /// </summary>
        public Model.Service.OutputModel createTransactionTransferNew(tblT_Transaction_Transfer trf)
        {
            try
            {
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
                if (!checkTransactionLimit(trf.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                tblM_Product pr = db.tblM_Product.Where(p => p.Product == "Transfer").FirstOrDefault();
                tblM_Product_AdminFee ad = db.tblM_Product_AdminFee.Where(p => p.ProductID == pr.ProductID).FirstOrDefault();
                if (ad.isPromo == 1)
                {
                    trf.AdminFee = ad.PromoAdminFee;
                }
                else
                {
                    trf.AdminFee = ad.AdminFee;
                }
                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                double tap = am - (double)trf.Amount;
                double tapf = tap - (double)trf.AdminFee;
                ub.Balance = Secure.EncryptDB(tapf.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {

                    tblT_Transaction tra = createTransaction(trf.UserID, pr.ProductID);
                    if (tra != null)
                    {

                        trf.ID = Guid.NewGuid().ToString();
                        // Shares the TRF- sequence and the transfer table with
                        // createTransactionTransfer, so rows from both methods appear together in
                        // the transfer view.
                        trf.TransferID = "TRF-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferID").Single().ToString("0000000");
                        trf.TransactionID = tra.TransactionID;
                        trf.BeneficiaryID = trf.BeneficiaryID;
                        trf.Status = "created";
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        tra.Amount = trf.Amount;
                        tra.AdminFee = trf.AdminFee;
                        trf.UniqCode = 0;
                        tra.UniqCode = trf.UniqCode;
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        tra.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        db.tblT_Transaction_Transfer.Add(trf);
                        db.SaveChanges();
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                        // A missing beneficiary row leaves benf null, so the BankCode read below
                        // throws and the method ends in "error".
                        var benf = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == trf.BeneficiaryID).FirstOrDefault();

                        Product.Transfer wa = new Product.Transfer();
                        // The comparison is exact and case-sensitive, so a code stored in any
                        // other casing takes the generic payout branch.
                        if (benf.BankCode == "bri")
                        {
                            var pay = wa.createPayoutBRI(trf.TransactionID);
                            // responseCode 0200 marks the transfer completed. 0201 marks it
                            // pending and keeps the code and description in StatusMessage. Any
                            // other code marks it failed and calls ba.refundBalance, since the
                            // listed codes and the final else do the same thing. Example: code
                            // 0209 with description D gives StatusMessage "0209 - D" and status
                            // failed on both rows.
                            if (pay.responseCode == "0200")
                            {
                                // JournalSeq from the response is kept as the partner reference in
                                // every branch.
                                trf.PartnerReferenceID = pay.JournalSeq;
                                trf.Status = "completed";
                                tra.Status = trf.Status;
                                trf.DateModified = DateTime.Now;
                            }
                            else if (pay.responseCode == "0201")
                            {
                                trf.PartnerReferenceID = pay.JournalSeq;
                                trf.Status = "pending";
                                tra.Status = trf.Status;
                                trf.StatusMessage = pay.responseCode + " - " + pay.responseDescription;
                                tra.StatusMessage = trf.StatusMessage;
                                trf.DateModified = DateTime.Now;
                            }
                            else if (pay.responseCode == "0202" || pay.responseCode == "0090" || pay.responseCode == "0091" || pay.responseCode == "0099" || pay.responseCode == "0209")
                            {
                                trf.PartnerReferenceID = pay.JournalSeq;
                                trf.Status = "failed";
                                tra.Status = trf.Status;
                                trf.StatusMessage = pay.responseCode + " - " + pay.responseDescription;
                                tra.StatusMessage = trf.StatusMessage;
                                trf.DateModified = DateTime.Now;
                                ba.refundBalance(trf.UserID, trf.TransactionID);
                            }
                            else
                            {
                                trf.PartnerReferenceID = pay.JournalSeq;
                                trf.Status = "failed";
                                tra.Status = trf.Status;
                                trf.StatusMessage = pay.responseCode + " - " + pay.responseDescription;
                                tra.StatusMessage = trf.StatusMessage;
                                trf.DateModified = DateTime.Now;
                                ba.refundBalance(trf.UserID, trf.TransactionID);
                            }
                            // One save covers the status edits of whichever branch ran; in the
                            // failure branches, ba.refundBalance is called before this save.
                            db.SaveChanges();
                        }
                        else
                        {
                            // Same handling as createTransactionTransfer: a null response leaves
                            // both rows at created.
                            PayoutResponseModel pay = wa.createPayout(trf.TransactionID);
                            if (pay != null)
                            {
                                trf.PartnerReferenceID = pay.ReferenceID;
                                trf.Status = pay.Status;
                                tra.Status = pay.Status;
                                trf.DateModified = pay.DateModified;
                                db.SaveChanges();
                            }
                        }



                        // The returned Status is "success" for every branch above, including a
                        // failed bank response; only the row's own Status inside Data tells the
                        // outcome.
                        var view = db.vw_Transaction_Transfer.Where(p => p.TransferID == trf.TransferID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = JsonConvert.SerializeObject(view);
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



        /// <summary>
        /// Creates an electricity purchase for either meter type, chosen by the
        /// tblM_Product_Electricity_Type row for TypeID. The partner inquiry runs first. Price and
        /// fee then come from the catalog row for prepaid and from the inquiry for postpaid, and
        /// the balance is reduced by Total. The payment call's status decides between success,
        /// processed, failed with a refund, or created.
        /// </summary>
        public Model.Service.OutputModel createTransactionElectricity(tblT_Transaction_Electricity pln)
        {
            try
            {
                if (!checkTransactionLimit(pln.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                tblM_Product_Electricity_Type type = db.tblM_Product_Electricity_Type.Where(p => p.ID == pln.TypeID).FirstOrDefault();
                Model.Service.OutputModel inqplnt;
                // Any Type text other than postpaid takes the prepaid inquiry, which also sends
                // the product Code.
                if (type.Type == "postpaid")
                {
                    inqplnt = li.inquiryPLNPostpaid(pln.CustomerID);
                }
                else
                {
                    inqplnt = li.inquiryPLNPrepaid(pln.CustomerID, pln.Code);
                }
                // On any other inquiry status, the inquiry's own result object is returned as is,
                // so the caller sees the partner's Status and Message instead of op.
                if (inqplnt.Status == "success")
                {
                    // Data holds JSON text. It is parsed into InquiryModel and serialized again,
                    // so the stored payload keeps only the fields InquiryModel maps.
                    InquiryModel ini = JsonConvert.DeserializeObject<InquiryModel>(inqplnt.Data.ToString());
                    pln.InquiryPayload = JsonConvert.SerializeObject(ini);

                    if (type.Type == "prepaid")
                    {
                        tblM_Product_Electricity product = db.tblM_Product_Electricity.Where(p => p.Code == pln.Code).FirstOrDefault();
                        pln.PricePartnerToCustomer = product.PricePartnerToCustomer;
                        pln.AdminFee = product.AdminFee;
                        pln.Price = product.Price;
                        pln.UniqCode = 0;
                        // Example: catalog Price 20,000 and AdminFee 1,500 give Total 21,500,
                        // which is the amount taken from the balance below.
                        pln.Total = product.Price + product.AdminFee + pln.UniqCode;
                    }
                    else
                    {
                        pln.AdminFee = ini.admin_fee;
                        // The postpaid total is the inquiry's total_price plus admin_fee. Example:
                        // 150,000 and 2,500 give 152,500.
                        pln.Total = (double?)ini.total_price + (double?)ini.admin_fee;
                    }
                    // These assignments apply to both types and come after Total is set, so Total
                    // keeps the value computed above while Price takes the inquiry's
                    // transaction_amount.
                    pln.Price = ini.transaction_amount;
                    pln.PriceB2B = ini.partner_price;
                    pln.AdminFeePartner = ini.admin_fee;
                    pln.UniqCode = 0;

                    tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                    double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                    double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                    double am = double.Parse(Secure.DecryptDB(ub.Balance));
                    // Only Total is subtracted, since the fee is already part of it. Example:
                    // balance 100,000 minus Total 21,500 leaves 78,500.
                    double tap = am - (double)pln.Total;
                    ub.Balance = Secure.EncryptDB(tap.ToString());
                    double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                    ub.DateModified = DateTime.Now;
                    if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        // The header takes its ProductID from the electricity type row, not from
                        // tblM_Product by name as the other create methods do.
                        tblT_Transaction tra = createTransaction(pln.UserID, type.ProductID);
                        if (tra != null)
                        {

                            pln.ID = Guid.NewGuid().ToString();
                            // ELE- numbers come from their own sequence. The prepaid payment call
                            // below receives this ID with the dash removed, e.g. ELE-0000042
                            // becomes ELE0000042; the postpaid call receives it unchanged.
                            pln.ElectricityID = "ELE-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_ElectricityID").Single().ToString("0000000");
                            pln.TypeID = type.ID;
                            pln.TransactionID = tra.TransactionID;
                            pln.CustomerID = pln.CustomerID;
                            pln.Status = "created";
                            pln.isPaid = 0;
                            pln.isActive = 1;
                            pln.DateCreated = DateTime.Now;
                            pln.DateModified = DateTime.Now;
                            pln.InquiryPayload = JsonConvert.SerializeObject(ini);
                            db.tblT_Transaction_Electricity.Add(pln);
                            tra.Amount = pln.Price;
                            tra.AdminFee = pln.AdminFee;
                            tra.UniqCode = pln.UniqCode;
                            tra.Total = pln.Total;
                            tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                            db.SaveChanges();
                            ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                            Model.Service.OutputModel plnp;
                            if (type.Type == "postpaid")
                            {
                                plnp = li.payPLNPostpaid(pln.CustomerID, pln.ElectricityID);
                            }
                            else
                            {
                                plnp = li.payPLNPrepaid(pln.CustomerID, pln.Code, pln.ElectricityID.Replace("-", ""));
                            }

                            // A success or processing reply saves the payment payload and the
                            // partner transaction ID onto the row. A follow-up status call by that
                            // ID then decides whether op reports success, with the status payload
                            // saved, or processed.
                            if (plnp.Status == "success" || plnp.Status == "processing")
                            {
                                PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(plnp.Data.ToString());
                                pln.PaymentPayload = JsonConvert.SerializeObject(pp);
                                pln.PartnerTransactionID = pp.transaction_id;
                                pln.DateModified = DateTime.Now;
                                // A processing reply is stored as processed, so list queries and
                                // clients see processed rather than the partner's word.
                                if (plnp.Status == "processing")
                                {
                                    pln.Status = "processed";
                                }
                                else
                                {
                                    pln.Status = plnp.Status;
                                }

                                tra.Status = pln.Status;
                                db.SaveChanges();

                                // The follow-up call is made right after the payment save. Only
                                // its success adds StatusPayload; the stored Status is not changed
                                // by it.
                                Model.Service.OutputModel cs = li.checkPLNPostpaidStatusByTransactionID(pln.PartnerTransactionID);
                                if (cs.Status == "success")
                                {
                                    StatusPLNPrepaidResponseModel ss = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(cs.Data.ToString());
                                    pln.StatusPayload = JsonConvert.SerializeObject(ss);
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
                            else if (plnp.Status == "failed")
                            {
                                // ba.refundBalance is called before the status fields change. The
                                // partner's Message is copied into StatusMessage on both rows and
                                // returned to the caller.
                                ba.refundBalance(pln.UserID, pln.TransactionID);
                                pln.Status = plnp.Status;
                                tra.Status = pln.Status;
                                pln.StatusMessage = plnp.Message;
                                tra.StatusMessage = pln.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = plnp.Message;
                            }
                            else
                            {
                                // Any payment status other than success, processing or failed
                                // leaves both rows at created and reports created; no refund is
                                // called on this path.
                                op.Status = "created";
                                op.Message = "Success created your electricity transaction.";
                            }

                            // Data here is the serialized tblT_Transaction_Electricity entity
                            // itself, not a view as in the water and BPJS payments.
                            op.Data = JsonConvert.SerializeObject(pln);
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
                    return inqplnt;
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

        /// <summary>
        /// Rebuilds the stored partner exchanges for one electricity row: the current Status plus
        /// each stored payload parsed back into its model. A payload column that is null leaves the
        /// matching property unset, so a row that never reached payment returns only Status and
        /// InquiryModel. An unknown ID gives "failed".
        /// </summary>
        public Model.Service.OutputModel getTransactionElectricityDetail(string eleId)
        {
            try
            {
                tblT_Transaction_Electricity ele = db.tblT_Transaction_Electricity.Where(p => p.ElectricityID == eleId).FirstOrDefault();
                if (ele != null)
                {

                    PayloadStatusModel data = new PayloadStatusModel();
                    data.Status = ele.Status;
                    // Each payload is optional because each is written at a different stage: the
                    // inquiry before creation, the payment after the payment call, and the status
                    // only after a successful status check.
                    if (ele.InquiryPayload != null)
                    {
                        data.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(ele.InquiryPayload);
                    }
                    if (ele.PaymentPayload != null)
                    {
                        data.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(ele.PaymentPayload);
                    }
                    if (ele.StatusPayload != null)
                    {
                        data.StatusPrepaidModel = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(ele.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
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

        public void viewTransactionWaterModel(vw_Transaction_Water r)
        {
        }

        /// <summary>
        /// Creates a water bill payment. The product ID is found by the lower-cased name water, and
        /// the inquiry result drives all amounts. The response Data is the saved water view rather
        /// than the entity. After the inquiry, the flow mirrors createTransactionElectricity,
        /// calling pd.payWater and pd.checkWaterStatusByTransactionID and numbering rows with WAT-.
        /// </summary>
        public Model.Service.OutputModel createTransactionWater(tblT_Transaction_Water wat)
        {
            try
            {
                if (!checkTransactionLimit(wat.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                // The comparison lower-cases the stored name, so "Water" and "WATER" both match.
                // If nothing matches, the string is null and is passed to createTransaction as the
                // ProductID.
                string water = db.tblM_Product.Where(p => p.Product.ToLower() == "water").Select(p => p.ProductID).FirstOrDefault();
                Model.Service.OutputModel inqwat = pd.inquiryWaterInternal(wat.CustomerID, wat.Code);
                if (inqwat.Status == "success")
                {
                    InquiryModel ini = JsonConvert.DeserializeObject<InquiryModel>(inqwat.Data.ToString());
                    wat.InquiryPayload = JsonConvert.SerializeObject(ini);

                    tblM_Product_Water wta = db.tblM_Product_Water.Where(p => p.Code == wat.Code).FirstOrDefault();

                    tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == wat.UserID).FirstOrDefault();
                    double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                    double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                    double am = double.Parse(Secure.DecryptDB(ub.Balance));
                    // The amount taken is the inquiry's total_price plus admin_fee. Example:
                    // 85,000 and 2,500 take 87,500 from the balance, the same figure stored as
                    // Total below.
                    double tap = am - ((double)ini.total_price + (double)ini.admin_fee);
                    ub.Balance = Secure.EncryptDB(tap.ToString());
                    double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                    ub.DateModified = DateTime.Now;
                    if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        tblT_Transaction tra = createTransaction(wat.UserID, water);
                        if (tra != null)
                        {

                            wat.ID = Guid.NewGuid().ToString();
                            wat.WaterID = "WAT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WaterID").Single().ToString("0000000");
                            wat.TransactionID = tra.TransactionID;
                            wat.CustomerID = wat.CustomerID;
                            wat.PricePartnerToCustomer = ini.transaction_amount;
                            wat.Price = ini.transaction_amount;
                            wat.PriceB2B = ini.partner_price;
                            wat.AdminFeePartner = ini.admin_fee;
                            wat.AdminFee = ini.admin_fee;
                            wat.Total = (double?)ini.total_price + (double?)ini.admin_fee;
                            wat.UniqCode = 0;
                            wat.Status = "created";
                            wat.isPaid = 0;
                            wat.isActive = 1;
                            wat.DateCreated = DateTime.Now;
                            wat.DateModified = DateTime.Now;
                            wat.InquiryPayload = JsonConvert.SerializeObject(ini);
                            db.tblT_Transaction_Water.Add(wat);
                            tra.Amount = wat.Price;
                            tra.AdminFee = wat.AdminFee;
                            tra.UniqCode = wat.UniqCode;
                            tra.Total = wat.Total;
                            tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                            db.SaveChanges();
                            ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                            // The partner receives the WAT- number with the dash removed, e.g.
                            // WAT-0000042 becomes WAT0000042.
                            Model.Service.OutputModel pw = pd.payWater(wat.CustomerID, wat.Code, wat.WaterID.Replace("-", ""));

                            if (pw.Status == "success" || pw.Status == "processing")
                            {
                                PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pw.Data.ToString());
                                wat.PaymentPayload = JsonConvert.SerializeObject(pp);
                                wat.PartnerTransactionID = pp.transaction_id;
                                wat.DateModified = DateTime.Now;
                                if (pw.Status == "processing")
                                {
                                    wat.Status = "processed";
                                }
                                else
                                {
                                    wat.Status = pw.Status;
                                }

                                tra.Status = wat.Status;
                                db.SaveChanges();
                                // On a successful status check, the reply is stored as
                                // StatusPDAMResponseModel. Otherwise the caller gets processed,
                                // and the row keeps the status set just above.
                                Model.Service.OutputModel cs = pd.checkWaterStatusByTransactionID(wat.PartnerTransactionID);
                                if (cs.Status == "success")
                                {
                                    StatusPDAMResponseModel ss = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(cs.Data.ToString());
                                    wat.StatusPayload = JsonConvert.SerializeObject(ss);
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
                            else if (pw.Status == "failed")
                            {
                                ba.refundBalance(wat.UserID, wat.TransactionID);
                                wat.Status = pw.Status;
                                tra.Status = wat.Status;
                                wat.StatusMessage = pw.Message;
                                tra.StatusMessage = wat.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = pw.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your water transaction.";
                            }

                            // The view is read by TransactionID after the last save, so Data
                            // reflects stored values for every outcome branch.
                            var view = db.vw_Transaction_Water.Where(p => p.TransactionID == wat.TransactionID).FirstOrDefault();

                            op.Data = JsonConvert.SerializeObject(view);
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
                    return inqwat;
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

        /// <summary>
        /// Has the same shape as getTransactionElectricityDetail for water rows, with the status
        /// payload parsed as StatusPDAMResponseModel into StatusReceiptModel.
        /// </summary>
        public Model.Service.OutputModel getTransactionWaterDetail(string watId)
        {
            try
            {
                tblT_Transaction_Water wat = db.tblT_Transaction_Water.Where(p => p.WaterID == watId).FirstOrDefault();
                if (wat != null)
                {
                    PayloadStatusModel data = new PayloadStatusModel();
                    data.Status = wat.Status;
                    if (wat.InquiryPayload != null)
                    {
                        data.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(wat.InquiryPayload);
                    }
                    if (wat.PaymentPayload != null)
                    {
                        data.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(wat.PaymentPayload);
                    }
                    if (wat.StatusPayload != null)
                    {
                        data.StatusReceiptModel = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(wat.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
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

        public void viewTransactionPulsaModel(vw_Transaction_Pulsa r)
        {
        }

        /// <summary>
        /// Creates a mobile airtime purchase priced from the tblM_Product_Pulsa row matching Code,
        /// with no partner inquiry. The reduction, header, row creation, payment and status-check
        /// steps follow the bill payments, and TypeID is copied from the catalog row. Errors are
        /// reported with the exception message only, not the full text.
        /// </summary>
        public Model.Service.OutputModel createTransactionPulsa(tblT_Transaction_Pulsa pul)
        {
            try
            {
                if (!checkTransactionLimit(pul.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                string pulsa = db.tblM_Product.Where(p => p.Product.ToLower() == "pulsa").Select(p => p.ProductID).FirstOrDefault();
                // A Code with no catalog row leaves pla null, and the price read in the reduction
                // below throws, ending in "error" before any row is written.
                tblM_Product_Pulsa pla = db.tblM_Product_Pulsa.Where(p => p.Code == pul.Code).FirstOrDefault();

                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == pul.UserID).FirstOrDefault();
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                // Example: Price 10,000 and AdminFee 1,500 take 11,500 from the balance; the same
                // sum is stored as Total on both rows.
                double tap = am - ((double)pla.Price + (double)pla.AdminFee);
                ub.Balance = Secure.EncryptDB(tap.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tra = createTransaction(pul.UserID, pulsa);
                    if (tra != null)
                    {

                        pul.ID = Guid.NewGuid().ToString();
                        pul.PulsaID = "PUL-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PulsaID").Single().ToString("0000000");
                        pul.TransactionID = tra.TransactionID;
                        pul.Phone = pul.Phone;
                        pul.TypeID = pla.TypeID;
                        pul.PricePartnerToCustomer = pla.PricePartnerToCustomer;
                        pul.Price = pla.Price;
                        pul.PriceB2B = pla.PriceB2B;
                        pul.AdminFeePartner = pla.AdminFeePartner;
                        pul.AdminFee = pla.AdminFee;
                        pul.Total = pla.Price + pla.AdminFee;
                        pul.UniqCode = 0;
                        pul.Status = "created";
                        pul.isPaid = 0;
                        pul.isActive = 1;
                        pul.DateCreated = DateTime.Now;
                        pul.DateModified = DateTime.Now;
                        db.tblT_Transaction_Pulsa.Add(pul);
                        tra.Amount = pla.Price;
                        tra.AdminFee = pla.AdminFee;
                        tra.UniqCode = pul.UniqCode;
                        tra.Total = pla.Price + pla.AdminFee;
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        db.SaveChanges();
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                        // The phone number, the product code and the PUL- number without its dash
                        // are passed to the payment call.
                        Model.Service.OutputModel pull = pu.payPulsa(pul.Phone, pul.Code, pul.PulsaID.Replace("-", ""));

                        if (pull.Status == "success" || pull.Status == "processing")
                        {
                            PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pull.Data.ToString());
                            pul.PaymentPayload = JsonConvert.SerializeObject(pp);
                            pul.PartnerTransactionID = pp.transaction_id;
                            pul.DateModified = DateTime.Now;
                            if (pull.Status == "processing")
                            {
                                pul.Status = "processed";
                            }
                            else
                            {
                                pul.Status = pull.Status;
                            }

                            tra.Status = pul.Status;
                            db.SaveChanges();

                            // A successful check stores the reply as StatusAirtimeResponseModel;
                            // createTransactionPaketData uses the same model.
                            Model.Service.OutputModel cs = pu.checkPulsaStatusByTransactionID(pul.PartnerTransactionID);
                            if (cs.Status == "success")
                            {
                                StatusAirtimeResponseModel ss = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(cs.Data.ToString());
                                pul.StatusPayload = JsonConvert.SerializeObject(ss);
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
                        else if (pull.Status == "failed")
                        {
                            ba.refundBalance(pul.UserID, pul.TransactionID);
                            pul.Status = pull.Status;
                            tra.Status = pul.Status;
                            pul.StatusMessage = pull.Message;
                            tra.StatusMessage = pul.StatusMessage;
                            db.SaveChanges();
                            op.Status = "failed";
                            op.Message = pull.Message;
                        }
                        else
                        {
                            op.Status = "created";
                            op.Message = "Success created your pulsa transaction.";
                        }

                        // Data is read from the view by TransactionID after the last save.
                        var view = db.vw_Transaction_Pulsa.Where(p => p.TransactionID == pul.TransactionID).FirstOrDefault();
                        op.Data = JsonConvert.SerializeObject(view);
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
                op.Message = e.Message;
                op.Data = null;
            }
            return op;
        }

        /// <summary>
        /// Performs the same rebuild as the other detail methods. createTransactionPulsa never
        /// writes InquiryPayload, so InquiryModel stays unset for rows it created.
        /// </summary>
        public Model.Service.OutputModel getTransactionPulsaDetail(string pulId)
        {
            try
            {
                tblT_Transaction_Pulsa pul = db.tblT_Transaction_Pulsa.Where(p => p.PulsaID == pulId).FirstOrDefault();
                if (pul != null)
                {
                    PayloadStatusModel data = new PayloadStatusModel();
                    data.Status = pul.Status;
                    if (pul.InquiryPayload != null)
                    {
                        data.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(pul.InquiryPayload);
                    }
                    if (pul.PaymentPayload != null)
                    {
                        data.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pul.PaymentPayload);
                    }
                    if (pul.StatusPayload != null)
                    {
                        data.StatusReceiptModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(pul.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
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

        public void viewTransactionBPJSModel(vw_Transaction_BPJS r)
        {
        }

        /// <summary>
        /// Creates a BPJS payment with the same steps and amount rules as createTransactionWater.
        /// The inquiry runs first, then total_price plus admin_fee is taken from the balance and a
        /// BPJ- number is assigned. The payment call receives that number with the dash removed,
        /// and a successful status check is stored as StatusBPJSResponseModel.
        /// </summary>
        public Model.Service.OutputModel createTransactionBPJS(tblT_Transaction_BPJS bpj)
        {

            try
            {
                if (!checkTransactionLimit(bpj.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                // Finds the product ID by the lower-cased name bpjs; no match gives null.
                string bpjs = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();
                Model.Service.OutputModel inqbpj = bp.inquiryBPJSInternal(bpj.CustomerID, bpj.Code);
                if (inqbpj.Status == "success")
                {
                    InquiryModel ini = JsonConvert.DeserializeObject<InquiryModel>(inqbpj.Data.ToString());
                    bpj.InquiryPayload = JsonConvert.SerializeObject(ini);

                    tblM_Product_BPJS bba = db.tblM_Product_BPJS.Where(p => p.Code == bpj.Code).FirstOrDefault();

                    tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == bpj.UserID).FirstOrDefault();
                    double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                    double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                    double am = double.Parse(Secure.DecryptDB(ub.Balance));
                    double tap = am - ((double)ini.total_price + (double)ini.admin_fee);
                    ub.Balance = Secure.EncryptDB(tap.ToString());
                    double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                    ub.DateModified = DateTime.Now;
                    if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay";
                        op.Data = null;
                    }
                    else
                    {
                        tblT_Transaction tra = createTransaction(bpj.UserID, bpjs);
                        if (tra != null)
                        {

                            bpj.ID = Guid.NewGuid().ToString();
                            bpj.BPJSID = "BPJ-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_BPJSID").Single().ToString("0000000");
                            bpj.TransactionID = tra.TransactionID;
                            bpj.CustomerID = bpj.CustomerID;
                            bpj.PricePartnerToCustomer = ini.transaction_amount;
                            bpj.Price = ini.transaction_amount;
                            bpj.PriceB2B = ini.partner_price;
                            bpj.AdminFeePartner = ini.admin_fee;
                            bpj.AdminFee = ini.admin_fee;
                            // Example: total_price 150,000 and admin_fee 2,500 give Total 152,500,
                            // equal to the amount taken above.
                            bpj.Total = (double?)ini.total_price + (double?)ini.admin_fee;
                            bpj.UniqCode = 0;
                            bpj.Status = "created";
                            bpj.isPaid = 0;
                            bpj.isActive = 1;
                            bpj.DateCreated = DateTime.Now;
                            bpj.DateModified = DateTime.Now;
                            bpj.InquiryPayload = JsonConvert.SerializeObject(ini);
                            db.tblT_Transaction_BPJS.Add(bpj);
                            tra.Amount = bpj.Price;
                            tra.AdminFee = bpj.AdminFee;
                            tra.UniqCode = bpj.UniqCode;
                            tra.Total = bpj.Total;
                            tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                            db.SaveChanges();
                            ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                            Model.Service.OutputModel pw = bp.payBPJS(bpj.CustomerID, bpj.Code, bpj.BPJSID.Replace("-", ""));

                            if (pw.Status == "success" || pw.Status == "processing")
                            {
                                PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pw.Data.ToString());
                                bpj.PaymentPayload = JsonConvert.SerializeObject(pp);
                                bpj.PartnerTransactionID = pp.transaction_id;
                                bpj.DateModified = DateTime.Now;
                                if (pw.Status == "processing")
                                {
                                    bpj.Status = "processed";
                                }
                                else
                                {
                                    bpj.Status = pw.Status;
                                }

                                tra.Status = bpj.Status;
                                db.SaveChanges();
                                Model.Service.OutputModel cs = bp.checkBPJSStatusByTransactionID(bpj.PartnerTransactionID);
                                if (cs.Status == "success")
                                {
                                    StatusBPJSResponseModel ss = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(cs.Data.ToString());
                                    bpj.StatusPayload = JsonConvert.SerializeObject(ss);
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
                            else if (pw.Status == "failed")
                            {
                                // Same failure handling as the other bill payments:
                                // ba.refundBalance is called, then the partner's Message goes onto
                                // both rows and into the reply.
                                ba.refundBalance(bpj.UserID, bpj.TransactionID);
                                bpj.Status = pw.Status;
                                tra.Status = bpj.Status;
                                bpj.StatusMessage = pw.Message;
                                tra.StatusMessage = bpj.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = pw.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your bpjs transaction.";
                            }

                            var view = db.vw_Transaction_BPJS.Where(p => p.TransactionID == bpj.TransactionID).FirstOrDefault();

                            op.Data = JsonConvert.SerializeObject(view);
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
                    return inqbpj;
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

        /// <summary>
        /// Detail rebuild for BPJS rows, keyed by BPJSID, with the status payload parsed as
        /// StatusBPJSResponseModel.
        /// </summary>
        public Model.Service.OutputModel getTransactionBPJSDetail(string bpjsId)
        {
            try
            {
                tblT_Transaction_BPJS bpj = db.tblT_Transaction_BPJS.Where(p => p.BPJSID == bpjsId).FirstOrDefault();
                if (bpj != null)
                {
                    PayloadStatusModel data = new PayloadStatusModel();
                    data.Status = bpj.Status;
                    if (bpj.InquiryPayload != null)
                    {
                        data.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(bpj.InquiryPayload);
                    }
                    if (bpj.PaymentPayload != null)
                    {
                        data.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(bpj.PaymentPayload);
                    }
                    if (bpj.StatusPayload != null)
                    {
                        data.StatusReceiptModel = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(bpj.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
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

        public void viewTransactionPaketDataModel(vw_Transaction_PaketData r)
        {
        }

        /// <summary>
        /// Creates a data package purchase priced from tblM_Product_PaketData by Code. It follows
        /// createTransactionPulsa step for step, with a PDT- number and calls to pa.payPaketData
        /// and pa.checkPaketDataStatusByTransactionID.
        /// </summary>
        public Model.Service.OutputModel createTransactionPaketData(tblT_Transaction_PaketData pak)
        {

            try
            {
                if (!checkTransactionLimit(pak.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                string paketdata = db.tblM_Product.Where(p => p.Product.ToLower() == "paket data").Select(p => p.ProductID).FirstOrDefault();
                tblM_Product_PaketData paka = db.tblM_Product_PaketData.Where(p => p.Code == pak.Code).FirstOrDefault();

                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == pak.UserID).FirstOrDefault();
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                // Example: Price 25,000 and AdminFee 1,000 take 26,000 from the balance. A missing
                // catalog row makes this line throw before any write.
                double tap = am - ((double)paka.Price + (double)paka.AdminFee);
                ub.Balance = Secure.EncryptDB(tap.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tra = createTransaction(pak.UserID, paketdata);
                    if (tra != null)
                    {

                        pak.ID = Guid.NewGuid().ToString();
                        pak.PaketDataID = "PDT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PaketDataID").Single().ToString("0000000");
                        pak.TransactionID = tra.TransactionID;
                        pak.Phone = pak.Phone;
                        pak.PricePartnerToCustomer = paka.PricePartnerToCustomer;
                        pak.Price = paka.Price;
                        pak.PriceB2B = paka.PriceB2B;
                        pak.AdminFeePartner = paka.AdminFeePartner;
                        pak.UniqCode = 0;
                        pak.AdminFee = paka.AdminFee;
                        pak.Total = paka.Price + paka.AdminFee;
                        pak.Status = "created";
                        pak.isPaid = 0;
                        pak.isActive = 1;
                        pak.DateCreated = DateTime.Now;
                        pak.DateModified = DateTime.Now;
                        db.tblT_Transaction_PaketData.Add(pak);
                        tra.Amount = pak.Price;
                        tra.AdminFee = pak.AdminFee;
                        tra.UniqCode = pak.UniqCode;
                        tra.Total = pak.Total;
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        db.SaveChanges();
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                        // The phone, the code and the PDT- number without its dash go to the
                        // payment call.
                        Model.Service.OutputModel pakk = pa.payPaketData(pak.Phone, pak.Code, pak.PaketDataID.Replace("-", ""));

                        if (pakk.Status == "success" || pakk.Status == "processing")
                        {
                            PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pakk.Data.ToString());
                            pak.PaymentPayload = JsonConvert.SerializeObject(pp);
                            pak.PartnerTransactionID = pp.transaction_id;
                            pak.DateModified = DateTime.Now;
                            if (pakk.Status == "processing")
                            {
                                pak.Status = "processed";
                            }
                            else
                            {
                                pak.Status = pakk.Status;
                            }

                            tra.Status = pak.Status;
                            db.SaveChanges();

                            Model.Service.OutputModel cs = pa.checkPaketDataStatusByTransactionID(pak.PartnerTransactionID);
                            if (cs.Status == "success")
                            {
                                StatusAirtimeResponseModel ss = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(cs.Data.ToString());
                                pak.StatusPayload = JsonConvert.SerializeObject(ss);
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
                        else if (pakk.Status == "failed")
                        {
                            ba.refundBalance(pak.UserID, pak.TransactionID);
                            pak.Status = pakk.Status;
                            tra.Status = pak.Status;
                            pak.StatusMessage = pakk.Message;
                            tra.StatusMessage = pak.StatusMessage;
                            db.SaveChanges();
                            op.Status = "failed";
                            op.Message = pakk.Message;
                        }
                        else
                        {
                            op.Status = "created";
                            op.Message = "Success created your paket data transaction.";
                        }

                        var view = db.vw_Transaction_PaketData.Where(p => p.TransactionID == pak.TransactionID).FirstOrDefault();
                        op.Data = JsonConvert.SerializeObject(view);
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

        /// <summary>
        /// Detail rebuild keyed by PaketDataID. createTransactionPaketData never writes
        /// InquiryPayload, so only payment and status payloads can appear.
        /// </summary>
        public Model.Service.OutputModel getTransactionPaketDataDetail(string pakId)
        {
            try
            {
                tblT_Transaction_PaketData pak = db.tblT_Transaction_PaketData.Where(p => p.PaketDataID == pakId).FirstOrDefault();
                if (pak != null)
                {
                    PayloadStatusModel data = new PayloadStatusModel();
                    data.Status = pak.Status;
                    if (pak.InquiryPayload != null)
                    {
                        data.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(pak.InquiryPayload);
                    }
                    if (pak.PaymentPayload != null)
                    {
                        data.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(pak.PaymentPayload);
                    }
                    if (pak.StatusPayload != null)
                    {
                        data.StatusReceiptModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(pak.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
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

        public void viewTransactionVoucherModel(vw_Transaction_Voucher r)
        {
        }

        /// <summary>
        /// Creates a voucher purchase priced from tblM_Product_Voucher by Code. It follows
        /// createTransactionPulsa with a VOU- number and calls on vo, and stores the status payload
        /// as StatusGameVoucherResponseModel.
        /// </summary>
        public Model.Service.OutputModel createTransactionVoucher(tblT_Transaction_Voucher vou)
        {

            try
            {
                if (!checkTransactionLimit(vou.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                string voucher = db.tblM_Product.Where(p => p.Product.ToLower() == "voucher").Select(p => p.ProductID).FirstOrDefault();
                tblM_Product_Voucher product = db.tblM_Product_Voucher.Where(p => p.Code == vou.Code).FirstOrDefault();

                tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == vou.UserID).FirstOrDefault();
                double beforeamount = double.Parse(Secure.DecryptDB(ub.Balance));
                double beforehold = double.Parse(Secure.DecryptDB(ub.BalanceHold));
                double am = double.Parse(Secure.DecryptDB(ub.Balance));
                // Example: Price 50,000 and AdminFee 2,000 take 52,000 from the balance.
                double tap = am - ((double)product.Price + (double)product.AdminFee);
                ub.Balance = Secure.EncryptDB(tap.ToString());
                double afteramount = double.Parse(Secure.DecryptDB(ub.Balance));
                ub.DateModified = DateTime.Now;
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                {
                    op.Status = "failed";
                    op.Message = "Your amount is not enough to pay";
                    op.Data = null;
                }
                else
                {
                    tblT_Transaction tra = createTransaction(vou.UserID, voucher);
                    if (tra != null)
                    {

                        vou.ID = Guid.NewGuid().ToString();
                        vou.VoucherID = "VOU-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_VoucherID").Single().ToString("0000000");
                        vou.TransactionID = tra.TransactionID;
                        vou.Phone = vou.Phone;
                        vou.PricePartnerToCustomer = product.PricePartnerToCustomer;
                        vou.Price = product.Price;
                        vou.PriceB2B = product.PriceB2B;
                        vou.AdminFeePartner = product.AdminFeePartner;
                        vou.AdminFee = product.AdminFee;
                        vou.Total = product.Price + product.AdminFee;
                        vou.UniqCode = 0;
                        vou.Status = "created";
                        vou.isPaid = 0;
                        vou.isActive = 1;
                        vou.DateCreated = DateTime.Now;
                        vou.DateModified = DateTime.Now;
                        db.tblT_Transaction_Voucher.Add(vou);
                        tra.Amount = vou.Price;
                        tra.AdminFee = vou.AdminFee;
                        tra.UniqCode = vou.UniqCode;
                        tra.Total = vou.Total;
                        tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();
                        db.SaveChanges();
                        ba.addSettlement("", tra.TransactionID, beforeamount, afteramount, beforehold);
                        Model.Service.OutputModel payment = vo.payVoucher(vou.Phone, vou.Code, vou.VoucherID.Replace("-", ""));

                        if (payment.Status == "success" || payment.Status == "processing")
                        {
                            PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(payment.Data.ToString());
                            vou.PaymentPayload = JsonConvert.SerializeObject(pp);
                            vou.PartnerTransactionID = pp.transaction_id;
                            vou.DateModified = DateTime.Now;
                            if (payment.Status == "processing")
                            {
                                vou.Status = "processed";
                            }
                            else
                            {
                                vou.Status = payment.Status;
                            }

                            tra.Status = vou.Status;
                            db.SaveChanges();

                            Model.Service.OutputModel cs = vo.checkVoucherStatusByTransactionID(vou.PartnerTransactionID);
                            if (cs.Status == "success")
                            {
                                StatusGameVoucherResponseModel ss = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(cs.Data.ToString());
                                vou.StatusPayload = JsonConvert.SerializeObject(ss);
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
                        else if (payment.Status == "failed")
                        {
                            ba.refundBalance(vou.UserID, vou.TransactionID);
                            vou.Status = payment.Status;
                            tra.Status = vou.Status;
                            vou.StatusMessage = payment.Message;
                            tra.StatusMessage = vou.StatusMessage;
                            db.SaveChanges();
                            op.Status = "failed";
                            op.Message = payment.Message;
                        }
                        else
                        {
                            op.Status = "created";
                            op.Message = "Success created your voucher transaction.";
                        }

                        var view = db.vw_Transaction_Voucher.Where(p => p.TransactionID == vou.TransactionID).FirstOrDefault();
                        op.Data = JsonConvert.SerializeObject(view);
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
        /// Detail rebuild keyed by VoucherID. createTransactionVoucher never writes InquiryPayload,
        /// so InquiryModel stays unset.
        /// </summary>
        public Model.Service.OutputModel getTransactionVoucherDetail(string vouId)
        {
            try
            {
                tblT_Transaction_Voucher vou = db.tblT_Transaction_Voucher.Where(p => p.VoucherID == vouId).FirstOrDefault();
                if (vou != null)
                {
                    PayloadStatusModel data = new PayloadStatusModel();
                    data.Status = vou.Status;
                    if (vou.InquiryPayload != null)
                    {
                        data.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(vou.InquiryPayload);
                    }
                    if (vou.PaymentPayload != null)
                    {
                        data.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(vou.PaymentPayload);
                    }
                    if (vou.StatusPayload != null)
                    {
                        data.StatusReceiptModel = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(vou.StatusPayload);
                    }

                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data);
                    op.Status = "success";
                }
                else
                {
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



        public void ElectricityStatusModel(PayloadStatusModel r)
        {
        }
        /// <summary>
        /// Creates a PLN postpaid payment in its own table, apart from
        /// createTransactionElectricity. The inquiry text is stored raw, Amount is the inquiry's
        /// partner_price, and the balance is reduced by Amount plus AdminFee. No ba.addSettlement
        /// call is made. On a success or processing payment, the stored Status fields stay at
        /// created while op reports success or processing.
        /// </summary>
        public Model.Service.OutputModel createTransactionPLNPostpaid(tblT_Transaction_PLN_Postpaid pln)
        {
            try
            {
                if (!checkTransactionLimit(pln.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                Model.Service.OutputModel inqpln = li.inquiryPLNPostpaid(pln.CustomerID);
                if (inqpln.Status == "success")
                {
                    // Stored as the raw Data text, not re-serialized through InquiryModel as
                    // createTransactionElectricity does.
                    pln.InquiryPayload = inqpln.Data.ToString();
                    InquiryModel ini = JsonConvert.DeserializeObject<InquiryModel>(inqpln.Data.ToString());
                    pln.Amount = ini.partner_price;
                    pln.AdminFee = ini.admin_fee;
                    pln.UniqCode = 0;
                    // Example: partner_price 148,000 and admin_fee 2,500 give Total 150,500 with
                    // UniqCode 0.
                    pln.Total = pln.Amount + pln.AdminFee + pln.UniqCode;

                    tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                    double am = double.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance));
                    // .Value throws when Amount or AdminFee is null, ending in "error".
                    double tap = am - pln.Amount.Value - pln.AdminFee.Value;
                    ub.Balance = Talberex.Sec.Secure.EncryptDB(tap.ToString());
                    ub.DateModified = System.DateTime.Now;
                    if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay PLN postpaid";
                        op.Data = null;
                    }
                    else
                    {
                        tblM_Product pr = db.tblM_Product.Where(p => p.Product == "PLN Postpaid").FirstOrDefault();
                        tblT_Transaction tra = createTransaction(pln.UserID, pr.ProductID);
                        if (tra != null)
                        {
                            pln.ID = Guid.NewGuid().ToString();
                            pln.PLNPostpaidID = "LPO-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PLNPostpaidID").Single().ToString("0000000");
                            pln.TransactionID = tra.TransactionID;
                            pln.CustomerID = pln.CustomerID;
                            pln.Status = "created";
                            pln.isPaid = 0;
                            pln.isActive = 1;
                            pln.DateCreated = System.DateTime.Now;
                            pln.DateModified = System.DateTime.Now;
                            tra.Amount = pln.Amount;
                            tra.AdminFee = pln.AdminFee;
                            tra.UniqCode = pln.UniqCode;
                            tra.Total = pln.Total;
                            tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                            db.tblT_Transaction_PLN_Postpaid.Add(pln);
                            db.SaveChanges();
                            // The LPO- number goes to the partner with its dash kept.
                            Model.Service.OutputModel plnp = li.payPLNPostpaid(pln.CustomerID, pln.PLNPostpaidID);
                            if (plnp.Status == "success" || plnp.Status == "processing")
                            {
                                PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(plnp.Data.ToString());
                                pln.PaymentPayload = plnp.Data.ToString();
                                pln.PartnerTransactionID = pp.transaction_id;
                                pln.DateModified = System.DateTime.Now;
                                db.SaveChanges();
                                // A successful check saves the status reply raw; any other result
                                // reports processing. Neither branch changes Status on the row or
                                // the header.
                                Model.Service.OutputModel cs = li.checkPLNPostpaidStatusByTransactionID(pln.PartnerTransactionID);
                                if (cs.Status == "success")
                                {
                                    pln.StatusPayload = cs.Data.ToString();
                                    db.SaveChanges();
                                    op.Status = "success";
                                    op.Message = "Success pay your PLN postpaid transaction.";
                                }
                                else
                                {
                                    op.Status = "processing";
                                    op.Message = "Success processing your PLN postpaid transaction.";
                                }

                            }
                            else if (plnp.Status == "failed")
                            {
                                ba.refundBalance(pln.UserID, pln.TransactionID);
                                pln.Status = plnp.Status;
                                tra.Status = pln.Status;
                                pln.StatusMessage = plnp.Message;
                                tra.StatusMessage = pln.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = plnp.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your PLN postpaid transaction.";
                            }
                            // Data is the serialized entity, so the caller sees the payload
                            // strings exactly as stored.
                            op.Data = JsonConvert.SerializeObject(pln);
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your PLN postpaid transaction.";
                            op.Data = null;
                        }
                    }
                }
                else
                {
                    return inqpln;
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

        /// <summary>
        /// Creates a PLN prepaid purchase in its own table. Amount and AdminFee come from the
        /// inquiry, and Total is the inquiry's total_price. The balance, however, is reduced by the
        /// catalog row's Price plus AdminFee for PLNCode. As in createTransactionPLNPostpaid, there
        /// is no settlement call, and successful payments keep Status at created.
        /// </summary>
        public Model.Service.OutputModel createTransactionPLNPrepaid(tblT_Transaction_PLN_Prepaid pln)
        {
            try
            {
                if (!checkTransactionLimit(pln.UserID))
                {
                    op.Status = "failed";
                    op.Message = "Anda hanya diperbolehkan melakukan 5 transaksi. silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                    op.Data = null;
                    return op;
                }

                Model.Service.OutputModel inqpln = li.inquiryPLNPrepaid(pln.CustomerID, pln.PLNCode);
                if (inqpln.Status == "success")
                {
                    // A PLNCode with no catalog row leaves ele null, and the reduction below
                    // throws, ending in "error".
                    tblM_Product_Electricity ele = db.tblM_Product_Electricity.Where(p => p.Code == pln.PLNCode).FirstOrDefault();
                    pln.InquiryPayload = inqpln.Data.ToString();
                    InquiryModel ini = JsonConvert.DeserializeObject<InquiryModel>(inqpln.Data.ToString());
                    pln.Amount = ini.partner_price;
                    pln.AdminFee = ini.admin_fee;
                    pln.UniqCode = 0;
                    pln.Total = ini.total_price;

                    tblM_User_Balance ub = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                    double am = double.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance));
                    // Example: catalog Price 20,000 and AdminFee 1,500 take 21,500 from the
                    // balance, whatever total_price the inquiry gave.
                    double tap = am - (ele.Price.Value + ele.AdminFee.Value);
                    ub.Balance = Talberex.Sec.Secure.EncryptDB(tap.ToString());
                    ub.DateModified = System.DateTime.Now;
                    if (float.Parse(Talberex.Sec.Secure.DecryptDB(ub.Balance)) < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your amount is not enough to pay PLN prepaid";
                        op.Data = null;
                    }
                    else
                    {
                        tblM_Product pr = db.tblM_Product.Where(p => p.Product == "PLN Prepaid").FirstOrDefault();
                        tblT_Transaction tra = createTransaction(pln.UserID, pr.ProductID);
                        if (tra != null)
                        {
                            pln.ID = Guid.NewGuid().ToString();
                            pln.PLNPrepaidID = "LPR-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_PLNPrepaidID").Single().ToString("0000000");
                            pln.TransactionID = tra.TransactionID;
                            pln.CustomerID = pln.CustomerID;
                            pln.Status = "created";
                            pln.isPaid = 0;
                            pln.isActive = 1;
                            pln.DateCreated = System.DateTime.Now;
                            pln.DateModified = System.DateTime.Now;
                            tra.Amount = pln.Amount;
                            tra.AdminFee = pln.AdminFee;
                            tra.UniqCode = pln.UniqCode;
                            tra.Total = pln.Total;
                            tra.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                            db.tblT_Transaction_PLN_Prepaid.Add(pln);
                            db.SaveChanges();
                            // The LPR- number is passed with its dash, whereas
                            // createTransactionElectricity strips the dash for its prepaid call.
                            Model.Service.OutputModel plnp = li.payPLNPrepaid(pln.CustomerID, pln.PLNCode, pln.PLNPrepaidID);
                            if (plnp.Status == "success" || plnp.Status == "processing")
                            {
                                PaymentBillingResponseModel pp = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(plnp.Data.ToString());
                                pln.PaymentPayload = plnp.Data.ToString();
                                pln.PartnerTransactionID = pp.transaction_id;
                                pln.DateModified = System.DateTime.Now;
                                db.SaveChanges();
                                // Unlike the postpaid method, the status is checked with the
                                // prepaid status call.
                                Model.Service.OutputModel cs = li.checkPLNPrepaidStatusByTransactionID(pln.PartnerTransactionID);
                                if (cs.Status == "success")
                                {
                                    pln.StatusPayload = cs.Data.ToString();
                                    db.SaveChanges();
                                    op.Status = "success";
                                    op.Message = "Success pay your PLN prepaid transaction.";
                                }
                                else
                                {
                                    op.Status = "processing";
                                    op.Message = "Success processing your PLN prepaid transaction.";
                                }

                            }
                            else if (plnp.Status == "failed")
                            {
                                ba.refundBalance(pln.UserID, pln.TransactionID);
                                pln.Status = plnp.Status;
                                tra.Status = pln.Status;
                                pln.StatusMessage = plnp.Message;
                                tra.StatusMessage = pln.StatusMessage;
                                db.SaveChanges();
                                op.Status = "failed";
                                op.Message = plnp.Message;
                            }
                            else
                            {
                                op.Status = "created";
                                op.Message = "Success created your PLN prepaid transaction.";
                            }
                            op.Data = JsonConvert.SerializeObject(pln);
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed created your PLN prepaid transaction.";
                            op.Data = null;
                        }
                    }
                }
                else
                {
                    return inqpln;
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

        public void tableTransactionTopup(tblT_Transaction_Topup r)
        {
        }

        /// <summary>
        /// Creates an account top-up request, with no transaction cap check and no balance change.
        /// It saves a header and a tblT_Transaction_Topup row with fee, rate and unique code all 0,
        /// so Total equals Amount. The payment method is looked up by a fixed name, and the account
        /// number and holder come from the user's tblM_User_VA row. The request expires 24 hours
        /// after creation, matching the header's one-day expiry.
        /// </summary>
        public Model.Service.OutputModel createTransactionTopup(tblT_Transaction_Topup top)
        {
            try
            {
                tblM_Product pr = db.tblM_Product.Where(p => p.Product == "Topup").FirstOrDefault();
                // A missing Topup product row makes pr.ProductID throw here, before any row is
                // written.
                tblT_Transaction tra = createTransaction(top.UserID, pr.ProductID);
                if (tra != null)
                {

                    top.ID = Guid.NewGuid().ToString();
                    // TUP- numbers come from their own sequence, e.g. value 42 gives TUP-0000042.
                    top.TopupID = "TUP-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TopupID").Single().ToString("0000000");
                    top.TransactionID = tra.TransactionID;
                    top.Status = "created";
                    top.isPaid = 0;
                    top.isActive = 1;
                    top.CountryID = 133;
                    top.Amount = top.Amount;
                    tra.Amount = top.Amount;
                    top.AdminFee = 0;
                    tra.AdminFee = top.AdminFee;
                    top.Rate = 0;
                    top.UniqCode = 0;
                    tra.UniqCode = top.UniqCode;
                    // Example: Amount 200,000 + 0 + 0 gives Total 200,000 on both rows.
                    top.Total = top.Amount + top.AdminFee + top.UniqCode;
                    tra.Total = top.Total;
                    top.DateCreated = DateTime.Now;
                    top.DateModified = DateTime.Now;
                    top.DateExpired = DateTime.Now.AddHours(24);
                    tblM_Payment_Method pm = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BNI VIRTUAL ACCOUNT").FirstOrDefault();
                    top.PaymentMethodID = pm.PaymentMethodID;
                    tra.PaymentMethodID = top.PaymentMethodID;
                    // A user with no tblM_User_VA row leaves va null, and the next line throws,
                    // ending in "error".
                    tblM_User_VA va = db.tblM_User_VA.Where(p => p.UserID == top.UserID).FirstOrDefault();
                    top.AccountNumber = va.VANumber;
                    top.AccountHolder = va.VAAccountHolder;
                    // The payment method entity is attached so it appears nested in the serialized
                    // top-up returned in Data.
                    top.PaymentMethod = pm;

                    db.tblT_Transaction_Topup.Add(top);
                    db.SaveChanges();
                    op.Status = "success";
                    op.Data = JsonConvert.SerializeObject(top);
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
                op.Message = e.ToString();
                op.Data = null;
            }
            return op;
        }

        /// <summary>
        /// Marks one transfer as failed on request and calls ba.refundBalance for it. The ID is
        /// upper-cased first, so "trf-0000042" finds TRF-0000042. A missing ID, or one already
        /// failed, returns "failed" without touching anything, so a second call never reaches the
        /// refund again. Any other status, completed included, goes through.
        /// </summary>
        public Model.Service.OutputModel forceTransferFailed(string trfid)
        {
            try
            {
                trfid = trfid.ToUpper();
                var trf = db.tblT_Transaction_Transfer.Where(p => p.TransferID == trfid).FirstOrDefault();
                if (trf == null)
                {
                    op.Status = "failed";
                    op.Message = "no transfer id found";
                    op.Data = null;
                    return op;
                }
                else
                {
                    if (trf.Status == "failed")
                    {
                        op.Status = "failed";
                        op.Message = "transfer id " + trfid + " is already failed";
                        op.Data = null;
                        return op;
                    }
                    ba.refundBalance(trf.UserID, trf.TransactionID);
                    //refund
                    var traid = trf.TransactionID;
                    var transaction = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                    // Both the header and the transfer row get status failed and the message
                    // "force failed", written by one save below.
                    transaction.Status = "failed";
                    transaction.StatusMessage = "force failed";
                    trf.StatusMessage = "force failed";
                    trf.Status = "failed";
                    trf.DateModified = DateTime.Now;
                    db.SaveChanges();
                    var view = db.vw_Transaction_Transfer.Where(p => p.TransferID == trfid).FirstOrDefault();
                    op.Status = "success";
                    op.Data = JsonConvert.SerializeObject(view);
                    // The success message and the view lookup both use the upper-cased ID.
                    op.Message = "Success force failed for ftransfer id " + trfid;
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
