/*
 * Wraps the Kudo bill-payment calls for BPJS products and mirrors their results in the local
 * database. Every public method writes its outcome into the shared op field (Status, Message and
 * usually Data), and all but setInitialBPJSListFromKUDO return it. A field a call does not set
 * keeps the value from an earlier call on the same instance. Catalog import fills
 * tblM_Product_BPJS, getList reads it back, inquiryBPJS joins a live inquiry to a stored product,
 * payBPJS submits a payment, and checkBPJSStatusBPJSID polls pending transactions and then
 * completes or refunds them. Kudo code 9000 is the success branch and 9301 has its own branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talberex.Int.Model;
using Newtonsoft.Json;
using System.Configuration;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PPOB;
using Talberex.Sec;

namespace Talberex.Int.Script.Service.Product
{
    public class BPJS : IBPJS
    {
        /// <summary>
        /// One context per instance: entities loaded by one method stay tracked for the life of the
        /// instance, and any later SaveChanges writes whatever change is pending on them.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object for every method; for example, if a catalog import fails after
        /// getList ran on the same instance, Data still holds the product list.
        /// </summary>
        OutputModel op = new OutputModel();

        #region function
        public void ProductListModel(tblM_Product_BPJS r) { }
        public void statusBPJSResponseModel(StatusBPJSResponseModel r) { }
        #endregion

        /// <summary>
        /// Imports the BPJS catalog from Kudo and inserts only products whose code is not stored
        /// yet; rows that already exist are not updated, so later upstream price changes are not
        /// copied. The outcome is left in op, not returned.
        /// </summary>
        public void setInitialBPJSListFromKUDO()
        {
            try
            {
                int added = 0;
                // If the app setting is missing, ToString on null throws and the method ends in
                // the catch with status error.
                KudoResponseModel Resp = Kudo.productCatalogByGroupID(ConfigurationManager.AppSettings["KUDO_GROUP_ID_BPJS"].ToString());
                // Any code other than 9000 ends as failed and leaves the table untouched.
                if (Resp.code == 9000)
                {
                    // The parent product is matched by a case-insensitive name; if none exists,
                    // PID is null and new rows get a null ProductID.
                    string PID = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();
                    ProductGroupsModel kResponse = JsonConvert.DeserializeObject<ProductGroupsModel>(Resp.data.ToString());
                    // An empty list still ends as success with a count of 0.
                    if (kResponse.product_list.Count > 0)
                    {
                        for (int i = 0; i < kResponse.product_list.Count; i++)
                        {
                            string code = kResponse.product_list[i].product_code;
                            // One query per item; because each insert is saved at once, a code
                            // repeated within the same response is inserted only once.
                            if (db.tblM_Product_BPJS.Where(p => p.Code == code).FirstOrDefault() == null)
                            {
                                tblM_Product_BPJS bp = new tblM_Product_BPJS();
                                bp.BPJSID = Guid.NewGuid().ToString();
                                bp.ProductID = PID;
                                bp.CountryID = 103;
                                bp.Name = kResponse.product_list[i].product_name;
                                bp.Description = kResponse.product_list[i].product_description;
                                bp.Nominal = kResponse.product_list[i].product_nominal;
                                bp.Code = kResponse.product_list[i].product_code;
                                // Price is set to the nominal, while the price the partner charges
                                // the customer goes to PricePartnerToCustomer.
                                bp.Price = kResponse.product_list[i].product_nominal;
                                bp.PriceB2B = kResponse.product_list[i].product_b2b_price;
                                bp.PricePartnerToCustomer = kResponse.product_list[i].product_price;
                                // The admin fee is the selling price minus the nominal; for
                                // example, price 27,500 with nominal 25,000 gives 2,500. The
                                // partner admin fee starts equal to it.
                                bp.AdminFee = kResponse.product_list[i].product_price - kResponse.product_list[i].product_nominal;
                                bp.AdminFeePartner = bp.AdminFee;
                                // Only the exact, case-sensitive string Active marks a row active,
                                // and getList returns only active rows.
                                if (kResponse.product_list[i].product_status == "Active")
                                {
                                    bp.isActive = 1;
                                } else
                                {
                                    bp.isActive = 0;
                                }
                                bp.DateCreated = DateTime.Now;
                                db.tblM_Product_BPJS.Add(bp);
                                // Saving per item means a failure midway keeps the rows already
                                // inserted, while the error message replaces the count.
                                db.SaveChanges();
                                added = added + 1;
                                
                            }
                        }
                    }

                    op.Status = "success";
                    // The count is the number of rows inserted in this run, not the size of the
                    // catalog.
                    op.Message = "Success get initial bpjs : " + added.ToString();
                } else
                {
                    op.Status = "failed";
                    op.Message = "Failed get bpjs value";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
        }

        /// <summary>
        /// Returns active products, oldest first, as a JSON string in Data; an empty table still
        /// reports success with an empty array.
        /// </summary>
        public OutputModel getList()
        {
            try
            {
                var ListBPJS = db.tblM_Product_BPJS.Where(p => p.isActive == 1).OrderBy(p => p.DateCreated).ToList();
                op.Message = "Success get bpjs list";
                op.Data = JsonConvert.SerializeObject(ListBPJS);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        public void InquiryModel(InquiryModel r) { }
        
        /// <summary>
        /// Runs the same inquiry as inquiryBPJS but returns Kudo's data as it is, without checking
        /// customer data or the local product table.
        /// </summary>
        public OutputModel inquiryBPJSInternal(string cid, string pcode)
        {
            try
            {
                KudoResponseModel kResponse = Kudo.inquiry(new InquiryRequestModel()
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode
                });

                if (kResponse.code == 9000)
                {
                    InquiryModel iResponse = JsonConvert.DeserializeObject<InquiryModel>(kResponse.data.ToString());
                    // Inquiry status 14 is reported as failed even though the call itself returned
                    // 9000.
                    if (iResponse.status == "14")
                    {
                        op.Message = iResponse.message;
                        // Data is kResponse.data serialized again, not the deserialized model.
                        op.Data = JsonConvert.SerializeObject(kResponse.data);
                        op.Status = "failed";
                    } else
                    {
                        op.Message = kResponse.message;
                        op.Data = JsonConvert.SerializeObject(kResponse.data);
                        op.Status = "success";
                    }     
                }
                else
                {
                    op.Message = kResponse.message;
                    // In this branch Data holds the raw data object, not a JSON string as in the
                    // other branches.
                    op.Data = kResponse.data;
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
        /// Runs an inquiry and, when it carries additional customer data, returns the stored
        /// product row for pcode as JSON with the inquiry attached.
        /// </summary>
        public OutputModel inquiryBPJS(string cid, string pcode)
        {
            try
            {
                KudoResponseModel kResponse = Kudo.inquiry(new InquiryRequestModel()
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode
                });

                if (kResponse.code == 9000)
                {

                    InquiryModel iResponse = JsonConvert.DeserializeObject<InquiryModel>(kResponse.data.ToString());
                    if (iResponse.status == "14")
                    {
                        op.Message = iResponse.message;
                        op.Data = JsonConvert.SerializeObject(kResponse.data);
                        op.Status = "failed";
                    } else if (iResponse.additional_customer_data == null)
                    {
                        // A missing additional_customer_data counts as failed; Data is not set
                        // here and keeps its earlier value.
                        op.Message = iResponse.message;
                        op.Status = "failed";
                    } else
                    {
                        tblM_Product_BPJS bpjsProduct = db.tblM_Product_BPJS.Where(p => p.Code == pcode).FirstOrDefault();
                        // The inquiry is attached to the tracked entity but never saved; if pcode
                        // is not stored locally, bpjsProduct is null and the call ends with an
                        // "error" status.
                        bpjsProduct.Inquiry = iResponse;
                        op.Message = kResponse.message;
                        op.Data = JsonConvert.SerializeObject(bpjsProduct);
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = kResponse.message;
                    op.Data = kResponse.data;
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
        /// Submits a payment; tid is sent to Kudo as partner_transaction_id, and
        /// checkBPJSStatusBPJSID polls stored transactions by that kind of id.
        /// </summary>
        public OutputModel payBPJS(string cid, string pcode, string tid)
        {
            try
            {
                KudoResponseModel kResponse = Kudo.paymentBillpay(new PaymentBillpayRequestModel()
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode,
                    partner_transaction_id = tid
                });

                if (kResponse.code == 9000)
                {
                    op.Message = kResponse.message;
                    op.Data = JsonConvert.SerializeObject(kResponse.data);
                    op.Status = "success";
                } else if (kResponse.code == 9301)
                {
                    // For 9301 the roles swap: Message holds the code as text and Status holds
                    // Kudo's message, so Status is then none of success, failed or error.
                    op.Message = kResponse.code.ToString();
                    op.Data = JsonConvert.SerializeObject(kResponse.data);
                    op.Status = kResponse.message;
                } else
                {
                    op.Message = kResponse.message;
                    // Data holds the numeric response code here, not the response data.
                    op.Data = kResponse.code;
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
        /// A single status check with the same three-way mapping as payBPJS; it writes nothing to
        /// the database.
        /// </summary>
        public OutputModel checkBPJSStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel kResponse = Kudo.checkStatusByTransactionID(tid);

                if (kResponse.code == 9000)
                {
                    op.Message = kResponse.message;
                    op.Data = JsonConvert.SerializeObject(kResponse.data);
                    op.Status = "success";
                }
                else if (kResponse.code == 9301)
                {
                    op.Message = kResponse.code.ToString();
                    op.Data = JsonConvert.SerializeObject(kResponse.data);
                    op.Status = kResponse.message;
                }
                else
                {
                    op.Message = kResponse.message;
                    op.Data = kResponse.code;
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
        /// Batch poll over every local BPJS transaction still marked processed; it updates both the
        /// BPJS row and the matching tblT_Transaction row, and reports how many completed in this
        /// run.
        /// </summary>
        public OutputModel checkBPJSStatusBPJSID()
        {
            try
            {
                int completed = 0;
                // The rows are loaded once and tracked by db, so setting Status on them is what
                // each SaveChanges writes.
                List<tblT_Transaction_BPJS> ListBPJS = db.tblT_Transaction_BPJS.Where(p => p.Status == "processed").ToList();
                for (int i = 0; i<ListBPJS.Count; i++)
                {
                    string traid = ListBPJS[i].TransactionID;
                    // Kudo is polled by the partner transaction id, while traid links the row to
                    // the general transaction table.
                    KudoResponseModel kResponse = Kudo.checkStatusByTransactionID(ListBPJS[i].PartnerTransactionID);
                    if (kResponse.code == 9000)
                    {
                        StatusBPJSResponseModel r = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(kResponse.data.ToString());
                        ListBPJS[i].Status = "completed";
                        ListBPJS[i].StatusPayload = JsonConvert.SerializeObject(r);
                        // If no tblT_Transaction matches, this throws and the rest of the list is
                        // skipped; rows saved earlier keep their new status.
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = ListBPJS[i].Status;
                        db.SaveChanges();
                        completed++;
                    }
                    else if(kResponse.code == 9301)
                    {
                        StatusBPJSResponseModel r = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(kResponse.data.ToString());
                        // 9301 keeps the row processed but stores the latest payload, so the row
                        // is polled again on the next run.
                        ListBPJS[i].Status = "processed";
                        ListBPJS[i].StatusPayload = JsonConvert.SerializeObject(r);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = ListBPJS[i].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // A failure may come without data; the payload is then stored as null.
                        StatusBPJSResponseModel r = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(Convert.ToString(kResponse.data));
                        ListBPJS[i].Status = "failed";
                        ListBPJS[i].StatusPayload = JsonConvert.SerializeObject(r);
                        tblT_Transaction t = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        t.Status = ListBPJS[i].Status;
                        // The failed status is saved before the refund; if the refund fails, the
                        // rows go back to "processed" so that the next run refunds it.
                        db.SaveChanges();
                        var b = new Balance();
                        // Only a refund Status of error counts as a failed refund; any other
                        // status is taken as done.
                        if (b.refundBalance(t.UserID, t.TransactionID).Status == "error")
                        {
                            ListBPJS[i].Status = "processed";
                            t.Status = ListBPJS[i].Status;
                            db.SaveChanges();
                        }
                    }

                }

                // The count covers only 9000 results; pending, failed and refunded rows are not
                // included.
                op.Message = "success : " + completed.ToString();
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

    }


}
