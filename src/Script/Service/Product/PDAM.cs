/*
 * Wraps a remote bill-payment provider's water (PDAM) operations around the local water product
 * and transaction tables, turning each provider response into an OutputModel carrying a status
 * string, message and data. A catalogue sync inserts products whose codes are not yet stored, and
 * a list call returns the active ones. Inquiry calls check a customer's bill, the public variant
 * attaching the stored product row. Payment and status calls pass results through, while the
 * polling method walks water transactions still in "processed" state, updates them and their
 * general transaction rows, and refunds failures. All methods share one database context and one
 * OutputModel held in fields, and each turns an exception into Status "error" with the exception
 * message.
 */
namespace Talberex.Int.Script.Service.Product
{
    using System;
    using System.Linq;
    using Talberex.Int.Model.Service;
    using Talberex.Int.Model.PPOB.Kudo;
    using Newtonsoft.Json;
    using Talberex.Int.Model.PPOB.Kudo.Response;
    using System.Configuration;
    public class PDAM : IPDAM
    {
        /// <summary>
        /// One context lives as long as the instance, so entities loaded by one method stay tracked
        /// and any later SaveChanges call flushes every pending change made through it.
        /// </summary>
        TalberexEntities db = new TalberexEntities(Talberex.Int.Model.KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every method returns this same object rather than a new one, so a property a call does
        /// not set, such as Data on the error path, keeps whatever an earlier call on the same
        /// instance left there.
        /// </summary>
        OutputModel op = new OutputModel();
        public void ProductListModel(tblM_Product_Water r)
        {}
       public void statusPDAMResponseModel(StatusPDAMResponseModel r)
        { }
        /// <summary>
        /// Fetches the provider's water catalogue for the group ID read from app settings and
        /// inserts each product whose code has no local row. Existing rows are never updated, so
        /// repeat runs only add new codes, and the message reports how many were inserted.
        /// </summary>
        public OutputModel setInitialPDAMListFromKUDO()
        {
            try
            {
                
                #region 
                int total_initial_added = 0;
                // AppSettings returns null for a missing key, and calling ToString on it throws;
                // the catch then reports Status "error".
                KudoResponseModel res = Script.PPOB.Kudo.productCatalogByGroupID(ConfigurationManager.AppSettings["KUDO_GROUP_ID_WATER"].ToString());
                #endregion
                #region operation
                // Only code 9000 leads to inserts; any other code returns "failed" and leaves the
                // table unchanged.
                if (res.code == 9000)
                {
                    // Finds the parent product whose lowercased name is "water"; if none exists,
                    // FirstOrDefault yields the default value, which every inserted row then
                    // receives as its ProductID.
                    var product_id_pdam = db.tblM_Product.Where(p => p.Product.ToLower() == "water").Select(p => p.ProductID).FirstOrDefault();
                    ProductGroupsModel product_list = JsonConvert.DeserializeObject<ProductGroupsModel>(res.data.ToString());
                    if (product_list.product_list.Count > 0)
                    {
                        for (int a = 0; a < product_list.product_list.Count; a++)
                        {
                            string code = product_list.product_list[a].product_code;
                            // The lookup hits the database on each pass. Because every insert is
                            // saved before the next pass, a code that appears twice in one
                            // catalogue is inserted once, and its second copy finds the first and
                            // is skipped.
                            var c = db.tblM_Product_Water.Where(p => p.Code == code).FirstOrDefault();
                            if (c == null)
                            {
                                tblM_Product_Water r = new tblM_Product_Water();
                                r.WaterID = Guid.NewGuid().ToString();
                                r.ProductID = product_id_pdam;
                                r.CountryID = 103;
                                r.Name = product_list.product_list[a].product_name;
                                r.Description = product_list.product_list[a].product_description;
                                r.Nominal = product_list.product_list[a].product_nominal;
                                r.Code = product_list.product_list[a].product_code;
                                // Price takes the nominal amount, while the provider's
                                // product_price goes to PricePartnerToCustomer.
                                r.Price = product_list.product_list[a].product_nominal;
                                r.PriceB2B = product_list.product_list[a].product_b2b_price;
                                r.PricePartnerToCustomer = product_list.product_list[a].product_price;
                                // The fee is the price above nominal, for example 52500 minus
                                // 50000 gives 2500, and the partner fee copies it.
                                r.AdminFee = product_list.product_list[a].product_price - product_list.product_list[a].product_nominal;
                                r.AdminFeePartner = r.AdminFee;
                                // The comparison is exact and case-sensitive, so any other status
                                // text, including "active", stores 0 and keeps the row out of
                                // getList.
                                if (product_list.product_list[a].product_status == "Active")
                                {
                                    r.isActive = 1;
                                }
                                else
                                {
                                    r.isActive = 0;
                                }
                                r.DateCreated = DateTime.Now;
                                db.tblM_Product_Water.Add(r);
                                // Saving per row means an exception partway through keeps the rows
                                // already inserted, but the result then shows the error text
                                // instead of the count.
                                db.SaveChanges();
                                total_initial_added = total_initial_added + 1;
                            }
                        }

                    }
                    op.Status = "success";
                    op.Message = "Success get initial value : " + total_initial_added;
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Failed get initial value";
                }
                #endregion
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Returns every row with isActive equal to 1, serialized to JSON in Data.
        /// </summary>
        public OutputModel getList()
        {
            try
            {
                #region Declaration
               var lstWater = db.tblM_Product_Water.Where(p => p.isActive == 1).ToList();
                #endregion
                #region operation
                // ToList returns a list rather than null, so a successful query always takes this
                // branch; an empty table gives "[]" with Status "success".
                if (lstWater != null)
                {
                    op.Message = "Success get water list";
                    op.Data = JsonConvert.SerializeObject(lstWater);
                    op.Status = "success";
                }
                #endregion
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
        public void InquiryModel(InquiryModel r)
        {}
        /// <summary>
        /// Runs a bill inquiry without touching the local tables. Inner status "14" is reported as
        /// "failed" with the inner message, and any other inner status as "success" with the outer
        /// message.
        /// </summary>
        public OutputModel inquiryWaterInternal(string cid, string pcode)
        {
            try
            {
                #region KUDO Logic
                // The calling code is fixed at 62 in this and every other provider request here.
                KudoResponseModel res = Script.PPOB.Kudo.inquiry(new InquiryRequestModel
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode,
                });
                if (res.code == 9000)
                {
                    var inquiryData = JsonConvert.DeserializeObject<InquiryModel>(res.data.ToString());
                    if(inquiryData.status == "14")
                    {
                        op.Message = inquiryData.message;
                        op.Data = JsonConvert.SerializeObject(res.data);
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = res.message;
                        op.Data = JsonConvert.SerializeObject(res.data);
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = res.message;
                    // Unlike the other branches, Data receives the raw response object without
                    // JSON serialization.
                    op.Data = res.data;
                    op.Status = "failed";
                }
                #endregion
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }


        /// <summary>
        /// Same inquiry as inquiryWaterInternal, but it also requires additional_customer_data and,
        /// on success, returns the stored product row with the inquiry result attached.
        /// </summary>
        public OutputModel inquiryWater(string cid, string pcode)
        {
            try
            {
                #region KUDO Logic
                    KudoResponseModel res = Script.PPOB.Kudo.inquiry(new InquiryRequestModel
                    {
                        country_calling_code = 62,
                        customer_id = cid,
                        product_code = pcode,
                    });
                    if (res.code == 9000)
                    {
                        var inquiryData = JsonConvert.DeserializeObject<InquiryModel>(res.data.ToString());
                        if(inquiryData.status == "14")
                        {
                            op.Message = inquiryData.message;
                            op.Data = JsonConvert.SerializeObject(res.data);
                            op.Status = "failed";
                        }
                        else if (inquiryData.additional_customer_data == null)
                        {
                            // A missing additional_customer_data counts as failure even though the
                            // outer code was 9000, and Data is left as it was.
                            op.Message = inquiryData.message;
                            op.Status = "failed";
                        }
                        else
                        {                      
                            // If no product row has this code, the assignment on the next line
                            // throws and the catch returns "error".
                            var waterData = db.tblM_Product_Water.Where(p => p.Code == pcode).FirstOrDefault();
                            waterData.Inquiry = inquiryData;
                            op.Message = res.message;
                            
                            op.Data = JsonConvert.SerializeObject(waterData);
                            op.Status = "success";
                            
                        }
                    }
                    else
                    {
                        op.Message = res.message;
                        op.Data = res.data;
                        op.Status = "failed";
                    }
                #endregion
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Submits a payment. The tid sent as partner_transaction_id is the value that
        /// checkWaterStatusByWaterID later reads from PartnerTransactionID when it polls.
        /// </summary>
        public OutputModel payWater(string cid, string pcode, string tid)
        {
            try
            {
                KudoResponseModel res = Script.PPOB.Kudo.paymentBillpay(new PaymentBillpayRequestModel
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode,
                    partner_transaction_id = tid,
                });
                #region KUDO Logic
                if (res.code == 9000)
                {
                    op.Message = res.message;
                    op.Data = JsonConvert.SerializeObject(res.data);
                    op.Status = "success";
                }
                else if (res.code == 9301)
                {
                    // For 9301 the fields are swapped: Message holds the code as text and Status
                    // holds the provider's message, so callers see "9301" in Message rather than a
                    // fixed status word.
                    op.Message = res.code.ToString();
                    op.Data = JsonConvert.SerializeObject(res.data);
                    op.Status = res.message;
                }
                else
                {
                    op.Message = res.message;
                    // On other codes Data carries the numeric code instead of the payload.
                    op.Data = res.code;
                    op.Status = "failed";
                }
                #endregion
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Applies the same three-way mapping as payWater to a single status lookup by partner
        /// transaction ID.
        /// </summary>
        public OutputModel checkWaterStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel res = Script.PPOB.Kudo.checkStatusByTransactionID(tid);
                if (res.code == 9000)
                {
                    op.Message = res.message;
                    op.Data = JsonConvert.SerializeObject(res.data);
                    op.Status = "success";
                }
                else if (res.code == 9301)
                {
                    op.Message = res.code.ToString();
                    op.Data = JsonConvert.SerializeObject(res.data);
                    op.Status = res.message;
                }
                else
                {
                    op.Message = res.message;
                    op.Data = res.code;
                    op.Status = "failed";
                }
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Polls the provider once for each water transaction in "processed" state and moves it to
        /// "completed" or "failed", or leaves it "processed", mirroring the new status onto the
        /// matching general transaction row.
        /// </summary>
        public OutputModel checkWaterStatusByWaterID()
        {
            try
            {
                int updated_transaction = 0;
                // The list is loaded before the loop. Completed and failed rows drop out of later
                // polls, while rows that get 9301 stay in the set.
                var waterTransactions = db.tblT_Transaction_Water.Where(p => p.Status == "processed").ToList();
                for (int a = 0; a < waterTransactions.Count; a++)
                {
                    // TransactionID links to the general transaction table, whereas the provider
                    // is queried by PartnerTransactionID.
                    var traid = waterTransactions[a].TransactionID;
                    KudoResponseModel res = Script.PPOB.Kudo.checkStatusByTransactionID(waterTransactions[a].PartnerTransactionID);
                    if (res.code == 9000)
                    {
                        // The payload is round-tripped through StatusPDAMResponseModel, so only
                        // the fields that model maps are stored.
                        var kudo_status_response = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(res.data.ToString());
                        waterTransactions[a].Status = "completed";
                        waterTransactions[a].StatusPayload = JsonConvert.SerializeObject(kudo_status_response);

                        // If no general transaction matches, the next line throws and the catch
                        // ends the loop. Rows already saved keep their changes, and the remaining
                        // ones wait for the next run.
                        var tra_data = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        tra_data.Status = waterTransactions[a].Status;

                        db.SaveChanges();
                        updated_transaction++;
                        
                    }
                    else if (res.code == 9301)
                    {
                        var kudo_status_response = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(res.data.ToString());
                        // The status stays "processed"; only the stored payload is refreshed, and
                        // the row is not counted.
                        waterTransactions[a].Status = "processed";
                        waterTransactions[a].StatusPayload = JsonConvert.SerializeObject(kudo_status_response);
                        var tra_data = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        tra_data.Status = waterTransactions[a].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Any other code, with or without data, marks the transaction failed and
                        // refunds the user. The refund runs after SaveChanges; if it fails, both
                        // rows go back to "processed" so that the next poll refunds it.
                        var kudo_status_response = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(Convert.ToString(res.data));
                        waterTransactions[a].Status = "failed";
                        waterTransactions[a].StatusPayload = JsonConvert.SerializeObject(kudo_status_response);
                        var tra_data = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        tra_data.Status = waterTransactions[a].Status;
                        db.SaveChanges();

                        Balance bal = new Balance();
                        // Only an "error" status from the refund triggers the revert; any other
                        // result, including a failed refund reported differently, leaves both rows
                        // "failed".
                        if (bal.refundBalance(tra_data.UserID, tra_data.TransactionID).Status == "error")
                        {
                            waterTransactions[a].Status = "processed";
                            tra_data.Status = waterTransactions[a].Status;
                            db.SaveChanges();
                        }
                    }


                }
                // The count covers only rows moved to "completed", not failed or still-processed
                // ones.
                op.Message = "success : " + updated_transaction.ToString();
                op.Status = "success";
                

            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
       

    }
}
