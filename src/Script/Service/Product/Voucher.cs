/*
 * Manages voucher products drawn from an external catalog and payment service: it imports provider
 * groups and voucher items into local tables, serves provider and voucher lists, forwards purchase
 * and status-check calls, and reconciles pending purchases. All methods share one db context and
 * one OutputModel in op; each call overwrites op's fields, and the methods that return hand back
 * that same object, while the void ones leave their outcome only in op. Replies from the external
 * calls are branched on their numeric code, with 9000 taken as success and 9301 always given a
 * branch of its own.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PPOB;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Talberex.Int.Script.Service.Product
{
    public class Voucher : IVoucher
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        public void ProductListModel(tblM_Product_Voucher r) { }
        public void providerModel(tblM_Product_Voucher_Provider r) { }
        public void statusAirtimeResponseModel(StatusAirtimeResponseModel r) { }

        /// <summary>
        /// Existing provider and voucher rows are never updated, so running this again only adds
        /// what is new. Every insert is saved at once, so an exception partway keeps the rows saved
        /// so far while op reports only the error. Example: a group already stored with 3 of its 5
        /// codes leaves op.Message as "Success get group : 0, list : 2".
        /// </summary>
        public void setInitialVoucherListFromKUDO()
        {
            try
            {
                int ttlGroup = 0, ttlProduct = 0;
                // A missing setting makes ToString throw, so op gets Status error before any
                // catalog call; entries are not trimmed, so "a, b" sends " b" with its leading
                // space.
                foreach(string groupID in ConfigurationManager.AppSettings["KUDO_GROUP_ID_VOUCHER"].ToString().Split(','))
                {
                    // A reply with any code other than 9000 skips that group without counting it
                    // or changing op.
                    KudoResponseModel response = Script.PPOB.Kudo.productCatalogByGroupID(groupID);
                    if (response.code == 9000)
                    {
                        // pid is the ProductID of the product named voucher in any letter case; it
                        // is null when no such product exists, and new vouchers then get a null
                        // ProductID.
                        string pid = db.tblM_Product.Where(p => p.Product.ToLower() == "voucher").Select(p => p.ProductID).FirstOrDefault();
                        ProductGroupsModel jprod = JsonConvert.DeserializeObject<ProductGroupsModel>(response.data.ToString()); 
                        string group_id = jprod.product_group_id.ToString();
                        if (db.tblM_Product_Voucher_Provider.Where(p => p.GroupID == group_id).FirstOrDefault() == null)
                        {
                            tblM_Product_Voucher_Provider pv = new tblM_Product_Voucher_Provider();
                            pv.ID = Guid.NewGuid().ToString();
                            pv.GroupID = group_id;
                            pv.isActive = 1;
                            pv.DateCreated = DateTime.Now;
                            pv.Provider = jprod.product_group;
                            pv.ImageURL = jprod.product_image;
                            db.tblM_Product_Voucher_Provider.Add(pv);
                            db.SaveChanges();
                            ttlGroup++;
                        }
                        // cpv is found by matching Provider to the group name, which covers both a
                        // provider just added above and one stored on an earlier run; its ID
                        // becomes each new voucher's ProviderID.
                        var cpv = db.tblM_Product_Voucher_Provider.Where(p => p.Provider == jprod.product_group).FirstOrDefault();

                        if (jprod.product_list.Count > 0)
                        {
                            for (int j = 0; j < jprod.product_list.Count; j++)
                            {
                                string ccode = jprod.product_list[j].product_code;
                                // Duplicates are detected by product code alone across all
                                // providers, so a code already stored under any provider is
                                // skipped.
                                if (db.tblM_Product_Voucher.Where(p =>
                                   p.Code == ccode
                                   ).FirstOrDefault() == null)
                                {
                                    tblM_Product_Voucher pl = new tblM_Product_Voucher();
                                    pl.VoucherID = Guid.NewGuid().ToString();
                                    pl.ProductID = pid;
                                    pl.CountryID = 103;
                                    pl.ProviderID = cpv.ID;
                                    pl.Name = jprod.product_list[j].product_name;
                                    pl.Description = jprod.product_list[j].product_description;
                                    pl.Nominal = jprod.product_list[j].product_nominal;
                                    pl.Code = jprod.product_list[j].product_code;
                                    pl.Price = jprod.product_list[j].product_price;
                                    pl.PriceB2B = jprod.product_list[j].product_b2b_price;
                                    // The partner-to-customer price starts equal to the catalog
                                    // retail price, and both admin fees start at zero.
                                    pl.PricePartnerToCustomer = jprod.product_list[j].product_price;
                                    pl.AdminFee = 0;
                                    pl.AdminFeePartner = pl.AdminFee;
                                    // Only the exact string "Active" enables the voucher; any
                                    // other status, including "active" in lower case, stores it as
                                    // inactive.
                                    if (jprod.product_list[j].product_status == "Active")
                                    {
                                        pl.isActive = 1;
                                    }
                                    else
                                    {
                                        pl.isActive = 0;
                                    }
                                    pl.DateCreated = DateTime.Now;
                                    db.tblM_Product_Voucher.Add(pl);
                                    db.SaveChanges();
                                    ttlProduct++;
                                }
                            }
                        }
                    }
                }

                op.Status = "success";
                op.Message = "Success get group : " + ttlGroup.ToString() + ", list : " + ttlProduct.ToString();
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
        }

        public OutputModel getProviderByType(string type)
        {
            try
            {
                // The type name matches without regard to letter case; an unknown type returns
                // failed before any provider query.
                string typeid = db.tblM_Product_Voucher_Type.Where(p => p.Type.ToLower() == type.ToLower()).Select(p => p.ID).FirstOrDefault();
                if(typeid == null){
                    op.Message = "Tipe voucher tidak ditemukan";
                    op.Status = "failed";
                    return op;
                }
                // Providers of that type come back sorted by name; an empty list still yields
                // success with an empty JSON array.
                List<tblM_Product_Voucher_Provider> l = db.tblM_Product_Voucher_Provider.Where(p => p.TypeID == typeid).OrderBy(p => p.Provider).ToList();
                op.Message = "Success get provider list by Type : " + type;
                op.Data = JsonConvert.SerializeObject(l, Formatting.None);
                op.Status = "success";
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getListByProvider(string provider)
        {
            try
            {
                // prov is null for an unknown ID, and setting NominalList on it then throws, so
                // the caller receives Status error with the exception message.
                tblM_Product_Voucher_Provider prov = db.tblM_Product_Voucher_Provider.Where(p => p.ID == provider).FirstOrDefault();
                // Only active vouchers are attached, oldest first; with none, the provider is
                // still serialized into Data but Status is failed.
                List<tblM_Product_Voucher> l = db.tblM_Product_Voucher.Where(p => p.ProviderID == provider && p.isActive == 1).OrderBy(p => p.DateCreated).ToList();
                prov.NominalList = l;
                if (l.Count > 0)
                {
                    op.Message = "Success get voucher list by provider : " + provider;
                    op.Data = JsonConvert.SerializeObject(prov, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Tidak ada voucher tersedia";
                    op.Data = JsonConvert.SerializeObject(prov, Formatting.None);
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

        // payment voucher
        public OutputModel payVoucher(string phone, string pcode, string tid)
        {
            try
            {
                // The request carries a fixed country calling code of 62 with the given phone,
                // product code and partner transaction ID.
                PaymentAirtimeRequestModel r = new PaymentAirtimeRequestModel();
                r.country_calling_code = 62;
                r.phone_number = phone;
                r.product_code = pcode;
                r.partner_transaction_id = tid;
                KudoResponseModel k = Script.PPOB.Kudo.paymentAirtime(r);
                if (k.code == 9000)
                {
                    op.Message = k.message;
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = "success";
                } 
                else if(k.code == 9301)
                {
                    // For 9301 the fields are swapped against the other branches: Message carries
                    // the code as text and Status carries the service's message, so callers must
                    // read them that way round.
                    op.Message = k.code.ToString();
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = k.message;
                }
                else
                {
                    op.Message = k.message;
                    // Here Data is the raw numeric code, not JSON, unlike the other two branches.
                    op.Data = k.code;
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
        /// Looks up a purchase by partner transaction ID and maps the reply as payVoucher does,
        /// except that for other codes Data ends up holding the serialized reply data, because the
        /// second assignment replaces the code.
        /// </summary>
        public OutputModel checkVoucherStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel k = Script.PPOB.Kudo.checkStatusByTransactionID(tid);
                if (k.code == 9000)
                {
                    op.Message = k.message;
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = "success";
                } 
                else if (k.code == 9301)
                {
                    op.Message = k.code.ToString();
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = k.message;
                }
                else
                {
                    op.Message = k.message;
                    op.Data = k.code;
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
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
        /// Runs the same lookup and mapping as checkVoucherStatusByTransactionID but returns
        /// nothing, so the outcome is left only in op.
        /// </summary>
        public void checkVoucherStatusByTransactionIDInternal(string tid)
        {
            try
            {
                KudoResponseModel k = Script.PPOB.Kudo.checkStatusByTransactionID(tid);
                if (k.code == 9000)
                {
                    op.Message = k.message;
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = "success";
                } 
                else if (k.code == 9301)
                {
                    op.Message = k.code.ToString();
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = k.message;
                }
                else
                {
                    op.Message = k.message;
                    op.Data = k.code;
                    op.Data = JsonConvert.SerializeObject(k.data, Formatting.None);
                    op.Status = "failed";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
        }

        /// <summary>
        /// Polls every transaction-voucher row still marked processed, asks the service about it by
        /// its PartnerTransactionID and copies the resulting status onto the tblT_Transaction row
        /// with the same TransactionID. Code 9000 completes the purchase and is the only outcome
        /// counted; 9301 and 9302 keep it processed but store the latest reply in StatusPayload.
        /// Example: three rows answered 9000, 9302 and another code end as completed, processed,
        /// and failed with a refund, and op.Message is "success : 1".
        /// </summary>
        public OutputModel checkVoucherStatusByVoucherID()
        {
            try
            {
                int completed = 0;
                // All processed rows are loaded before the loop and each one is saved on its own,
                // so an exception on one row stops the run but keeps the changes already made to
                // earlier rows.
                List<tblT_Transaction_Voucher> lv = db.tblT_Transaction_Voucher.Where(p => p.Status == "processed").ToList();
                for(int x = 0;x< lv.Count; x++)
                {
                    string traid = lv[x].TransactionID;
                    KudoResponseModel k = Script.PPOB.Kudo.checkStatusByTransactionID(lv[x].PartnerTransactionID);
                    if (k.code == 9000)
                    {
                        // The reply is round-tripped through StatusGameVoucherResponseModel, so
                        // StatusPayload keeps only the fields that model defines.
                        StatusGameVoucherResponseModel r = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(k.data.ToString());
                        lv[x].Status = "completed";
                        lv[x].StatusPayload = JsonConvert.SerializeObject(r, Formatting.None);
                        // FirstOrDefault returns null when no tblT_Transaction row has this
                        // TransactionID, and setting Status on it then throws, ending the whole
                        // run with Status error.
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = lv[x].Status;
                        db.SaveChanges();
                        completed++;
                    }
                    else if (k.code == 9301)
                    {
                        StatusGameVoucherResponseModel r = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(k.data.ToString());
                        // The row keeps its processed status, so the next run polls it again; only
                        // StatusPayload and the parent status are rewritten.
                        lv[x].Status = "processed";
                        lv[x].StatusPayload = JsonConvert.SerializeObject(r, Formatting.None);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = lv[x].Status;
                        db.SaveChanges();
                    }
                    else if (k.code == 9302)
                    {
                        StatusGameVoucherResponseModel r = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(k.data.ToString());
                        lv[x].Status = "processed";
                        lv[x].StatusPayload = JsonConvert.SerializeObject(r, Formatting.None);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = lv[x].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        StatusGameVoucherResponseModel r = JsonConvert.DeserializeObject<StatusGameVoucherResponseModel>(Convert.ToString(k.data));
                        // Any other code marks the purchase failed, with or without data. The
                        // status is saved before the refund, so a later run will not pick this row
                        // up again unless the refund fails.
                        lv[x].Status = "failed";
                        lv[x].StatusPayload = JsonConvert.SerializeObject(r, Formatting.None);
                        tblT_Transaction tr = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        tr.Status = lv[x].Status;
                        db.SaveChanges();
                        Talberex.Int.Script.Service.Balance ba = new Balance();
                        // The user's balance is refunded for this transaction. If that fails, the
                        // rows go back to "processed" so that the next run refunds it; otherwise
                        // this branch runs at most once for each purchase.
                        if (ba.refundBalance(tr.UserID, tr.TransactionID).Status == "error")
                        {
                            lv[x].Status = "processed";
                            tr.Status = lv[x].Status;
                            db.SaveChanges();
                        }
                    }
                }

                // completed counts only rows answered with 9000 in this run; rows left processed
                // or marked failed are not counted.
                op.Message = "success : " + completed.ToString();
                op.Status = "success";
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
