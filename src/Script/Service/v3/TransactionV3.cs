/*
 * Serves a user's transactions to an app client and contains helpers that check monthly spending
 * limits, passwords and geolocation payloads and create new transaction rows. Requests arrive as
 * strings that are decrypted with Secure.DecryptAPP and parsed as JSON, and replies are serialized
 * and re-encrypted with Secure.EncryptAPP before being placed on the op or opg result object. The
 * active and history listings each load the whole matching set from vw_Transaction, reorder it in
 * memory, cut one page, and pass only that page to getTransactionDetail, which attaches
 * product-specific detail JSON. Every method queries through the same db context member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Talberex.Int.Model.Service;
using Talberex.Sec;
using System.Net.Http;
using System.Data.Entity;
namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// Returns true when the user may still transact this calendar month, judged against the
        /// sum of completed, non-Topup transactions dated from the first of the month to its last
        /// day at 23:59:59. A user with an approved KYC row is held to the "Premium" limit and
        /// anyone else to the "Normal" limit. For example, with a MaxTransaction of 5,000,000 and a
        /// month total of exactly 5,000,000 the result is false, because reaching the limit already
        /// blocks.
        /// </summary>
        private bool checkTransactionLimit(string userid)
        {
            DateTime sd = new DateTime();
            DateTime ed = new DateTime();
            DateTime today = DateTime.Today;
            sd = new DateTime(today.Year, today.Month, 1);
            // Extends the last day of the month to 23:59:59 so transactions later that day still
            // fall inside the <= bound; in a 30-day month ed becomes day 30 at 23:59:59.
            ed = new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month)).AddHours(23).AddMinutes(59).AddSeconds(59);
            var approvedKyc = db.tblM_User_KYC.Where(p => p.UserID == userid && p.isApproved == 1).FirstOrDefault();
            var checkTransactionAmountInMonth = db.vw_Transaction.Where(p => p.UserID == userid && p.Status == "completed" && p.Product != "Topup" && p.DateCreated >= sd && p.DateCreated <= ed).ToList();
            double totalAmountInMonth = 0;
            // No qualifying transactions means nothing has been spent, so the limit tables are not
            // read at all.
            if (checkTransactionAmountInMonth.Count == 0)
            {
                return true;
            }
            else
            {
                if (checkTransactionAmountInMonth.Count != 0)
                {
                    // The ?? 0 turns a null SUM result into zero so the comparisons below work on
                    // a plain double.
                    totalAmountInMonth = db.vw_Transaction.Where(p => p.UserID == userid && p.Status == "completed" && p.Product != "Topup" && p.DateCreated >= sd && p.DateCreated <= ed).Select(p => p.Total).Sum() ?? 0;
                }
                var limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                var limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                if (approvedKyc == null)
                {
                    // When MaxTransaction is null the lifted >= comparison is false, so a row with
                    // no maximum lets the user through.
                    if (totalAmountInMonth >= limitNormal.MaxTransaction && limitNormal.MaxTransaction != null)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    if (totalAmountInMonth >= limitPremium.MaxTransaction && limitPremium.MaxTransaction != null)
                    {
                        return false;
                    }
                    return true;
                }
            }

        }
        public void viewTransactionModel(vw_Transaction r)
        {
        }
        private tblT_Transaction_Geolocation decodeGeo(string hash)
        {
            // The hash is decrypted back to JSON text first, then mapped onto a geolocation row
            // object.
            return JsonConvert.DeserializeObject<tblT_Transaction_Geolocation>(Secure.DecryptAPP(hash));
        }
        private bool checkPassword(string uid, string pass)
        {
            // Converts the app-side password form into the stored form so it can be compared
            // directly with tblM_User.Password; the result only says whether a matching user row
            // exists.
            pass = Secure.APPtoDB(pass);
            return db.tblM_User.Where(p => p.UserID == uid && p.Password == pass).Any();
        }
        public OutputModel getSort(string data)
        {
            try
            {

                // All sort options are returned; their IDs are what the listing methods expect in
                // PageFilterSortModel.Sort.
                var sort = db.tblM_Setting_Sort.ToList();
                if (sort.Count > 0)
                {
                    op.Message = "Success get sort list";
                    // The sort list is serialized and encrypted the same way as every other
                    // payload in this class.
                    op.Data = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(sort));
                    op.Status = "success";

                }
                else
                {
                    op.Message = "No sort list available.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Fills TransactionDetail on each row in place by looking up the product-specific view
        /// with the same TransactionID, then returns the same list. Product is matched
        /// case-insensitively and exactly, so "TRANSFER" and "TRANSFER ACCOUNT" go to different
        /// views; a product matching none of the names keeps its TransactionDetail unchanged.
        /// </summary>
        private List<vw_Transaction> getTransactionDetail(List<vw_Transaction> tra)
        {
            for (int i = 0; i < tra.Count; i++)
            {
                var transactionID = tra[i].TransactionID;
                if (tra[i].Product.ToUpper() == "TOPUP")
                {
                    vw_Transaction_Topup data = db.vw_Transaction_Topup.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    if (data == null)
                    {
                        // A Topup row without a matching topup view row is skipped, leaving its
                        // TransactionDetail as it was.
                        continue;
                    }
                    data.PaymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentMethodID == data.PaymentMethodID).FirstOrDefault();
                    // HowToPay is built fresh here, one entry per instruction header of the
                    // payment method, each carrying its instruction texts.
                    data.PaymentMethod.HowToPay = new List<tblM_Payment_Method_Instruction_Header>();
                    var header = db.tblM_Payment_Method_Instruction_Header.Where(p => p.PaymentMethodID == data.PaymentMethodID).ToList();
                    if (header.Count > 0)
                    {
                        for (int x = 0; x < header.Count; x++)
                        {
                            tblM_Payment_Method_Instruction_Header c = new tblM_Payment_Method_Instruction_Header();
                            // c refers to the loaded header row itself, so setting Instruction
                            // below decorates that row before it is added to HowToPay.
                            c = header[x];
                            var idh = header[x].HeaderID;
                            var text = new List<tblM_Payment_Method_Instruction_Text>();
                            c.Instruction = new List<tblM_Payment_Method_Instruction_Text>();
                            text = db.tblM_Payment_Method_Instruction_Text.Where(p => p.HeaderID == idh).ToList();
                            for (int y = 0; y < text.Count; y++)
                            {
                                c.Instruction.Add(text[y]);
                            }
                            data.PaymentMethod.HowToPay.Add(c);
                        }
                    }
                    // The whole topup object, including payment method and instructions, is stored
                    // as a JSON string inside the row rather than as a nested object.
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "WITHDRAW")
                {
                    vw_Transaction_Withdraw data = db.vw_Transaction_Withdraw.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    // For the other products the view row is serialized as found; if no row
                    // matches, FirstOrDefault yields null and the detail becomes the JSON text
                    // null.
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "TRANSFER")
                {
                    vw_Transaction_Transfer data = db.vw_Transaction_Transfer.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "TRANSFER ACCOUNT")
                {
                    vw_Transaction_Transfer_Account data = db.vw_Transaction_Transfer_Account.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "ELECTRICITY")
                {
                    vw_Transaction_Electricity data = db.vw_Transaction_Electricity.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "WATER")
                {
                    vw_Transaction_Water data = db.vw_Transaction_Water.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "PULSA")
                {
                    vw_Transaction_Pulsa data = db.vw_Transaction_Pulsa.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "BPJS")
                {
                    vw_Transaction_BPJS data = db.vw_Transaction_BPJS.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "PAKET DATA")
                {
                    vw_Transaction_PaketData data = db.vw_Transaction_PaketData.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
                if (tra[i].Product.ToUpper() == "VOUCHER")
                {
                    vw_Transaction_Voucher data = db.vw_Transaction_Voucher.Where(p => p.TransactionID == transactionID).FirstOrDefault();
                    tra[i].TransactionDetail = JsonConvert.SerializeObject(data);
                }
            }
            return tra;
        }

        public OutputPaginationModel getActiveTransaction(string data)
        {
            try
            {
                if (data == null || data == "")
                {
                    opg.Status = "failed";
                    opg.Message = "General error";
                    opg.Data = null;
                    return opg;
                }
                // decript here
                data = Talberex.Sec.Secure.DecryptAPP(data);
                // serialize datanya
                PageFilterSortModel pag = JsonConvert.DeserializeObject<PageFilterSortModel>(data);
                // Page sizes under 10 are raised to 10, so a client cannot request smaller pages.
                if (pag.Pagination.Limit < 10)
                {
                    pag.Pagination.Limit = 10;
                }
                // Pages are 1-based: page 3 with limit 10 skips the first 20 rows.
                var offset = (pag.Pagination.Page - 1) * pag.Pagination.Limit;
                // Active means any status other than the four final ones (completed, failed,
                // expired, rejected); the history listing uses exactly those four. The default
                // order is newest first.
                var tras = db.vw_Transaction.Where(p => p.UserID == pag.UserID && (p.Status != "completed" && p.Status != "failed" && p.Status != "expired" && p.Status != "rejected")).OrderByDescending(p => p.DateCreated).ToList();
                // Sort holds the ID of a tblM_Setting_Sort row; a value other than the three
                // handled here keeps the newest-first order.
                if (pag.Sort != null)
                {
                    var ss = db.tblM_Setting_Sort.Where(p => p.ID == pag.Sort).FirstOrDefault();
                    if (ss.Value == "oldest")
                    {
                        tras = tras.OrderBy(x => x.DateCreated).ToList();
                    }
                    else if (ss.Value == "higheramount")
                    {
                        tras = tras.OrderByDescending(x => x.Amount).ToList();

                    }
                    else if (ss.Value == "loweramount")
                    {
                        tras = tras.OrderBy(x => x.Amount).ToList();
                    }

                }
                // Paging is done in memory after sorting, so only this page's rows are expanded by
                // getTransactionDetail.
                var tran = tras.Skip(offset).Take(pag.Pagination.Limit).ToList();
                // The check is on the full result, not on the page, so a page number past the end
                // still reports success with an empty Data list.
                if (tras.Count > 0)
                {
                    PaginationModel paging = new PaginationModel();
                    paging.Limit = pag.Pagination.Limit;
                    paging.Page = pag.Pagination.Page;
                    // Total pages are rounded up: 25 rows at limit 10 gives 2.5, reported as 3.
                    paging.TotalPage = (int)Math.Ceiling((double)tras.Count / pag.Pagination.Limit);
                    opg.Message = "Success get active transactions";
                    var tr = getTransactionDetail(tran);
                    // Each row already carries its own detail JSON string, and the whole page list
                    // is serialized again and encrypted as one payload.
                    opg.Data = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(tr));
                    opg.Pagination = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(paging));
                    opg.Status = "success";
                }
                else
                {
                    opg.Message = "No active transaction available.";
                    opg.Status = "failed";
                }

            }
            catch (Exception x)
            {
                opg.Message = x.Message;
                opg.Status = "error";
            }
            return opg;
        }
        public OutputPaginationModel getHistoryTransaction(string data)
        {
            try
            {
                if (data == null || data == "")
                {
                    opg.Status = "failed";
                    opg.Message = "General error";
                    opg.Data = null;
                    return opg;
                }
                // decript here
                data = Talberex.Sec.Secure.DecryptAPP(data);
                // serialize datanya
                PageFilterSortModel pag = JsonConvert.DeserializeObject<PageFilterSortModel>(data);
                if (pag.Pagination.Limit < 10)
                {
                    pag.Pagination.Limit = 10;
                }
                var offset = (pag.Pagination.Page - 1) * pag.Pagination.Limit;
                // History takes only transactions in one of the four final states, newest first
                // unless a sort option changes it.
                var tras = db.vw_Transaction.Where(p => p.UserID == pag.UserID && (p.Status == "completed" || p.Status == "failed" || p.Status == "expired" || p.Status == "rejected")).OrderByDescending(p => p.DateCreated).ToList();
                if (pag.Sort != null)
                {
                    var ss = db.tblM_Setting_Sort.Where(p => p.ID == pag.Sort).FirstOrDefault();
                    if (ss.Value == "oldest")
                    {
                        tras = tras.OrderBy(x => x.DateCreated).ToList();
                    }
                    else if (ss.Value == "higheramount")
                    {
                        tras = tras.OrderByDescending(x => x.Amount).ToList();

                    }
                    else if (ss.Value == "loweramount")
                    {
                        tras = tras.OrderBy(x => x.Amount).ToList();
                    }

                }
                var tran = tras.Skip(offset).Take(pag.Pagination.Limit).ToList();
                if (tras.Count > 0)
                {
                    PaginationModel paging = new PaginationModel();
                    paging.Limit = pag.Pagination.Limit;
                    paging.Page = pag.Pagination.Page;
                    paging.TotalPage = (int)Math.Ceiling((double)tras.Count / pag.Pagination.Limit);
                    opg.Message = "Success get history transactions";
                    // Detail lookup, serialization and encryption happen in one expression here,
                    // with the same result shape as the active listing.
                    opg.Data = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(getTransactionDetail(tran)));
                    opg.Pagination = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(paging));
                    opg.Status = "success";
                }
                else
                {
                    opg.Message = "No history transaction available.";
                    opg.Status = "failed";
                }

            }
            catch (Exception x)
            {
                opg.Message = x.Message;
                opg.Status = "error";
            }
            return opg;
        }
        /// <summary>
        /// Inserts and saves a new transaction for the user and product in status "created",
        /// expiring one day after creation, and returns the saved row or null if any step fails.
        /// Callers must check for null before using the result.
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
                // The ID combines a fixed prefix, today's date as yyyyMMdd and the next value of
                // the database sequence seq_TransactionID padded to seven digits, so sequence
                // value 42 becomes 0000042.
                tra.TransactionID = "QEL/TRA/" + DateTime.Today.ToString("yyyyMMdd") + "/" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransactionID").Single().ToString("0000000");
                db.tblT_Transaction.Add(tra);
                db.SaveChanges();
            }
            catch (Exception)
            {
                // Detaching the failed entity stops the shared context from trying to insert it
                // again on a later SaveChanges.
                db.Entry(tra).State = EntityState.Detached;
                tra = null;
            }
            return tra;
        }
    }
}
