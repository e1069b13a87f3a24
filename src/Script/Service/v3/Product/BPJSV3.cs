/*
 * Keeps a local table of BPJS products in step with an external catalog, lists the active ones,
 * and passes inquiry, payment and status requests for single transactions on to the Kudo methods.
 * Every request string is decrypted and read as a tblT_Transaction_BPJS before its fields are
 * copied into a request model, and success results are returned as encrypted JSON. All methods
 * share one database context and one OutputModel held in fields, so each call overwrites the
 * Status, Message and Data left by the call before. checkBPJSStatusBPJSID moves every "processed"
 * transaction to completed, processed or failed, and refunds the balance of failed ones.
 */
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PPOB;
using Talberex.Sec;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Linq;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class BPJSV3 : IBPJSV3
    {
        /// <summary>
        /// One context per instance: rows loaded or added by one method stay tracked and are saved
        /// by the next SaveChanges in any method.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object that every method fills in place; the methods that return it give
        /// back this same instance each time.
        /// </summary>
        private OutputModel op = new OutputModel();

        public void setInitialBPJSListFromKUDO()
        {
            try
            {
                int count = 0;

                // The group ID comes from app settings, so a missing key makes ToString throw, and
                // the catch then reports "error" with nothing imported.
                KudoResponseModel km = Kudo.productCatalogByGroupID(ConfigurationManager.AppSettings["KUDO_GROUP_ID_BPJS"].ToString());

                if (km.code == 9000)
                {
                    // Matches the product name without regard to case, so "BPJS" and "bpjs" both
                    // match; if no row matches, FirstOrDefault gives null and that null becomes
                    // the ProductID of every row added.
                    string productID = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();

                    ProductGroupsModel data = JsonConvert.DeserializeObject<ProductGroupsModel>(km.data.ToString());

                    // An empty catalog still falls through to "success" with the message "Success
                    // get initial bpjs : 0".
                    if (data.product_list.Count > 0)
                    {
                        for (int i = 0; i < data.product_list.Count; i++)
                        {
                            string code = data.product_list[i].product_code;
                            // Rows are keyed by Code only: a code already stored is skipped and
                            // never updated, so later price changes in the catalog are not
                            // applied.
                            tblM_Product_BPJS existing = db.tblM_Product_BPJS.Where(p => p.Code == code).FirstOrDefault();

                            if (existing == null)
                            {
                                tblM_Product_BPJS product = new tblM_Product_BPJS();
                                product.BPJSID = Guid.NewGuid().ToString();
                                product.ProductID = productID;
                                // Fixed values for every imported row; they are not read from the
                                // catalog.
                                product.CountryID = 103;
                                product.Name = data.product_list[i].product_name;
                                product.Description = data.product_list[i].product_description;
                                product.Nominal = Convert.ToDouble(data.product_list[i].product_nominal);
                                product.Code = data.product_list[i].product_code;
                                // Price and Nominal both take product_nominal, while product_price
                                // becomes the partner-to-customer price.
                                product.Price = Convert.ToDouble(data.product_list[i].product_nominal);
                                product.PriceB2B = Convert.ToDouble(data.product_list[i].product_b2b_price);
                                product.PricePartnerToCustomer = Convert.ToDouble(data.product_list[i].product_price);
                                // The admin fee is the price charged minus the face value, e.g.
                                // product_price 152500 and product_nominal 150000 give 2500, which
                                // is copied to AdminFeePartner too.
                                product.AdminFee = Convert.ToDouble(data.product_list[i].product_price - data.product_list[i].product_nominal);
                                product.AdminFeePartner = product.AdminFee;
                                // Needs an exact, case-sensitive "Active"; any other status,
                                // including "active", stores 0 and hides the row from getList.
                                if (data.product_list[i].product_status == "Active")
                                {
                                    product.isActive = 1;
                                }
                                else
                                {
                                    product.isActive = 0;
                                }
                                product.DateCreated = DateTime.Now;

                                db.tblM_Product_BPJS.Add(product);
                                // Saved one row at a time, so if a later item throws, the rows
                                // already saved stay saved even though the result says "error".
                                db.SaveChanges();
                                count++;
                            }
                        }
                    }
                    op.Status = "success";
                    op.Message = "Success get initial bpjs : " + count.ToString();

                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Failed get bpjs value";
                }
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
        }

        public OutputModel getList()
        {
            try
            {
                // Only active rows, oldest first by creation date, serialized as a whole and then
                // encrypted.
                var products = db.tblM_Product_BPJS.Where(p => p.isActive == 1).OrderBy(p => p.DateCreated).ToList();

                op.Message = "Success get bpjs list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(products));
                op.Status = "success";
            }
            catch (Exception cc)
            {
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }

        public void InquiryModel(InquiryModel r)
        {

        }

        public OutputModel inquiryBPJSInternal(string ss)
        {
            try
            {
                // Null or empty input stops here with a generic failure before any decryption.
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // The payload is decrypted and read as a transaction row, but only CustomerID and
                // Code are used for the inquiry.
                ss = ss.DecryptAPP();
                tblT_Transaction_BPJS pay = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                var request = new InquiryRequestModel();
                request.country_calling_code = 62;
                request.customer_id = pay.CustomerID;
                request.product_code = pay.Code;

                KudoResponseModel km = Kudo.inquiry(request);

                if (km.code == 9000)
                {
                    InquiryModel inquiry = JsonConvert.DeserializeObject<InquiryModel>(km.data.ToString());

                    // A provider call can succeed at the transport level and still carry inquiry
                    // status "14", which is reported as failed, with the inquiry data still
                    // encrypted into Data.
                    if (inquiry.status == "14")
                    {
                        op.Message = inquiry.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = km.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = km.message;
                    // On a non-success code the provider's data is returned as is, without
                    // encryption.
                    op.Data = km.data;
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
        /// Same request as inquiryBPJSInternal, but success also needs additional customer data,
        /// and the reply is the local product row with the inquiry attached instead of the raw
        /// inquiry data.
        /// </summary>
        public OutputModel inquiryBPJS(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = ss.DecryptAPP();
                tblT_Transaction_BPJS pay = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                var request = new InquiryRequestModel();
                request.country_calling_code = 62;
                request.customer_id = pay.CustomerID;
                request.product_code = pay.Code;

                KudoResponseModel km = Kudo.inquiry(request);

                if (km.code == 9000)
                {
                    InquiryModel inquiry = JsonConvert.DeserializeObject<InquiryModel>(km.data.ToString());

                    if (inquiry.status == "14")
                    {
                        op.Message = inquiry.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                        op.Status = "failed";
                    }
                    else
                    {
                        if (inquiry.additional_customer_data == null)
                        {
                            op.Message = inquiry.message;
                            op.Status = "failed";
                        }
                        else
                        {
                            // The catalog row is found by the requested code, and the inquiry
                            // result is set on it only for serialization; nothing is saved.
                            tblM_Product_BPJS product = db.tblM_Product_BPJS.Where(p => p.Code == pay.Code).FirstOrDefault();
                            product.Inquiry = inquiry;
                            op.Message = km.message;
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(product));
                            op.Status = "success";
                        }
                    }
                }
                else
                {
                    op.Message = km.message;
                    op.Data = km.data;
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

        public OutputModel payBPJS(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = ss.DecryptAPP();
                tblT_Transaction_BPJS transaction = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                var request = new PaymentBillpayRequestModel();
                request.country_calling_code = 62;
                request.customer_id = transaction.CustomerID;
                request.product_code = transaction.Code;
                // BPJSID is sent as the partner transaction ID, and checkBPJSStatusByTransactionID
                // queries by the same BPJSID, so a status check finds this payment.
                request.partner_transaction_id = transaction.BPJSID;

                KudoResponseModel km = Kudo.paymentBillpay(request);

                if (km.code == 9000)
                {
                    op.Message = km.message;
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                    op.Status = "success";
                }
                else if (km.code == 9301)
                {
                    op.Message = km.code.ToString();
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                    op.Status = km.message;
                }
                else
                {
                    op.Message = km.message;
                    // Data holds the numeric response code rather than encrypted data.
                    op.Data = km.code;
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

        public OutputModel checkBPJSStatusByTransactionID(string ss)
        {
            try
            {
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = ss.DecryptAPP();

                tblT_Transaction_BPJS transaction = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                // Looks up status by BPJSID, while the batch check below uses
                // PartnerTransactionID.
                KudoResponseModel km = Kudo.checkStatusByTransactionID(transaction.BPJSID);

                if (km.code == 9000)
                {
                    op.Message = km.message;
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                    op.Status = "success";
                }
                else if (km.code == 9301)
                {
                    op.Message = km.code.ToString();
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                    op.Status = km.message;
                }
                else
                {
                    op.Message = km.message;
                    op.Data = km.code;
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

        public OutputModel checkBPJSStatusBPJSID()
        {
            try
            {
                int count = 0;

                // Only transactions still "processed" are loaded, so completed and failed ones are
                // never checked again.
                var bpjsTransactions = db.tblT_Transaction_BPJS.Where(p => p.Status == "processed").ToList();

                for (int i = 0; i < bpjsTransactions.Count; i++)
                {
                    // The ID is copied into a local so the queries below compare against a plain
                    // value instead of a list element.
                    var id = bpjsTransactions[i].TransactionID;

                    KudoResponseModel km = Kudo.checkStatusByTransactionID(bpjsTransactions[i].PartnerTransactionID);

                    if (km.code == 9000)
                    {
                        // Re-serializing the typed response stores only the fields
                        // StatusBPJSResponseModel maps, not the raw provider data.
                        StatusBPJSResponseModel response = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(km.data.ToString());

                        bpjsTransactions[i].Status = "completed";
                        bpjsTransactions[i].StatusPayload = JsonConvert.SerializeObject(response);

                        var transaction = db.tblT_Transaction.Where(p => p.TransactionID == id).FirstOrDefault();
                        transaction.Status = bpjsTransactions[i].Status;
                        // One SaveChanges writes both the BPJS row and its parent transaction, so
                        // their statuses change together.
                        db.SaveChanges();

                        // Only completed transactions are counted; e.g. with five processed rows
                        // where three complete, one stays pending and one fails, the message is
                        // "success : 3".
                        count++;
                    }
                    else if (km.code == 9301)
                    {
                        StatusBPJSResponseModel response = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(km.data.ToString());
                        // The status stays "processed", so this row is picked up again on the next
                        // run; only its payload is refreshed.
                        bpjsTransactions[i].Status = "processed";
                        bpjsTransactions[i].StatusPayload = JsonConvert.SerializeObject(response);

                        var transaction = db.tblT_Transaction.Where(p => p.TransactionID == id).FirstOrDefault();
                        transaction.Status = bpjsTransactions[i].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Convert.ToString is used here so a null km.data does not throw, unlike
                        // the ToString calls in the other two branches.
                        StatusBPJSResponseModel response = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(Convert.ToString(km.data));
                        bpjsTransactions[i].Status = "failed";
                        bpjsTransactions[i].StatusPayload = JsonConvert.SerializeObject(response);

                        var transaction = db.tblT_Transaction.Where(p => p.TransactionID == id).FirstOrDefault();
                        transaction.Status = bpjsTransactions[i].Status;
                        db.SaveChanges();

                        // return balance; if it fails, back to "processed" for the next run
                        Balance balance = new Balance();
                        // The refund runs after "failed" is already saved; only an "error" status
                        // reverts the row, and any other refund status leaves it failed.
                        if (balance.refundBalance(transaction.UserID, transaction.TransactionID).Status == "error")
                        {
                            bpjsTransactions[i].Status = "processed";
                            transaction.Status = bpjsTransactions[i].Status;
                            db.SaveChanges();
                        }
                        // end return balance
                    }
                }


                op.Message = "success : " + count.ToString();
                op.Status = "success";
            }
            catch (Exception cc)
            {
                // An exception in any iteration stops the loop, and the changes already saved for
                // earlier rows stay in place.
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
