/*
 * Serves electricity products and bills. It reads prepaid products and product types from the
 * database. It also passes inquiry, payment and status requests to the Kudo client with country
 * calling code 62, and turns each reply into an OutputModel. Every public method fills the single
 * op field held by the instance and returns it, and every success result is JSON encrypted with
 * Secure.EncryptAPP. checkPLNPrepaidStatusByElectricityID is the polling pass: it settles each
 * stored transaction still marked processed, saves the status to both transaction tables and
 * refunds failures through Balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Talberex.Int.Model.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Sec;
using Talberex.Int.Script.PPOB;

using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class ElectricityV3 : IElectricityV3
    {
        /// <summary>
        /// One database context per instance, opened with KeyModel.DB_CONNECTION_STRING and used by
        /// all methods; the status poll changes rows loaded through it and then writes them with
        /// SaveChanges.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Result object reused by every call on this instance. Each path sets only some of its
        /// fields, and the catch blocks leave Data untouched, so values from an earlier call can
        /// remain in a later result.
        /// </summary>
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Returns the active products (isActive == 1) of the prepaid type, oldest DateCreated
        /// first, as encrypted JSON.
        /// </summary>
        public OutputModel getPrepaidList()
        {
            try
            {
                // The prepaid type ID is looked up by name with case ignored; if no type matches,
                // prepaidTypeId is null and the product query simply returns an empty list.
                string prepaidTypeId = db.tblM_Product_Electricity_Type.Where(p => p.Type.ToLower() == "prepaid").Select(p => p.ID).FirstOrDefault();

                List<tblM_Product_Electricity> products = db.tblM_Product_Electricity.Where(p => p.isActive == 1 && p.TypeID == prepaidTypeId).OrderBy(p => p.DateCreated).ToList();

                op.Message = "Success get prepaid list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(products));
                op.Status = "success";
            }
            catch (Exception ex)
            {
                // Any exception, from the database, serialization or encryption, ends here with
                // Status "error" and the exception's own message.
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }
        /// <summary>
        /// Returns every electricity type row, with no filter and no ordering, as encrypted JSON.
        /// </summary>
        public OutputModel getProductType()
        {
            try
            {
                List<tblM_Product_Electricity_Type> types = db.tblM_Product_Electricity_Type.ToList();

                op.Message = "Success get electricity type list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(types));
                op.Status = "success";
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Asks the provider for the bill of customer cid with the fixed product code PLNPOSTPAID;
        /// unlike inquiryPLNPrepaid, the caller cannot choose the product.
        /// </summary>
        public OutputModel inquiryPLNPostpaid(string cid)
        {
            try
            {
                KudoResponseModel output = Kudo.inquiry(new InquiryRequestModel
                {
                    country_calling_code = 62 ,
                    customer_id = cid ,
                    product_code = "PLNPOSTPAID" /* 'PLNPOSTPAID' = PLN Postpaid*/
                });
                // Only code 9000 is parsed as an InquiryModel. output.data must be non-null here,
                // since calling ToString on null throws and lands in the catch with Status
                // "error".
                if (output.code == 9000)
                {
                    InquiryModel resp = JsonConvert.DeserializeObject<InquiryModel>(output.data.ToString());

                    // Even under code 9000, an inner status of "14" is reported as failed with the
                    // inner message, while the encrypted reply is still returned as Data.
                    if (resp.status == "14")
                    {
                        op.Message = resp.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = output.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                        op.Status = "success";
                    }
                    
                }
                else
                {
                    // Any other code passes output.data through as it is, without EncryptAPP,
                    // unlike the two branches above.
                    op.Message = output.message;
                    op.Data = output.data;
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
        /// Pays the bill of customer cid under product code PLNPOSTPAID, sending tid as
        /// partner_transaction_id; the reply is mapped three ways by code.
        /// </summary>
        public OutputModel payPLNPostpaid(string cid , string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.paymentBillpay(new PaymentBillpayRequestModel
                {
                    country_calling_code = 62,
                    customer_id = cid ,
                    product_code = "PLNPOSTPAID" , /* 'PLNPOSTPAID' = PLN Postpaid*/
                    partner_transaction_id = tid
                });
                // Code 9000 is success, with the provider's message and the encrypted reply.
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = "success";
                }
                else if(output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = output.message;
                }
                else
                {
                    
                    op.Message = output.message;
                    // Data carries the numeric code itself rather than the reply, and it is not
                    // encrypted.
                    op.Data = output.code;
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
        /// Asks the provider for the status of tid and applies the same three-way mapping as
        /// payPLNPostpaid, including the swapped fields for 9301.
        /// </summary>
        public OutputModel checkPLNPostpaidStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.checkStatusByTransactionID(tid);
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = "success";
                }
                else if (output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = output.message;
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.code;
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
        /// Same inquiry and result handling as inquiryPLNPostpaid, but the product code comes from
        /// pcode, so any product code the provider accepts can be queried.
        /// </summary>
        public OutputModel inquiryPLNPrepaid(string cid , string pcode)
        {
            try
            {
                KudoResponseModel output = Kudo.inquiry(new InquiryRequestModel
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode
                });

                if (output.code == 9000)
                {
                    InquiryModel resp = JsonConvert.DeserializeObject<InquiryModel>(output.data.ToString());

                    if (resp.status == "14")
                    {
                        op.Message = resp.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = output.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.data;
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
        /// Takes one encrypted JSON string instead of separate arguments. It is decrypted and read
        /// as a tblT_Transaction_Electricity, and only its CustomerID and Code feed the inquiry.
        /// </summary>
        public OutputModel inquiryPLNPrepaidNew(string ss)
        {
            try
            {
                // Null or empty input returns a failed result at once, without calling DecryptAPP
                // or the provider.
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;

                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblT_Transaction_Electricity pln = JsonConvert.DeserializeObject<tblT_Transaction_Electricity>(ss);


                KudoResponseModel output = Kudo.inquiry(new InquiryRequestModel
                {
                    country_calling_code = 62,
                    customer_id = pln.CustomerID,
                    product_code = pln.Code
                });

                if (output.code == 9000)
                {
                    InquiryModel resp = JsonConvert.DeserializeObject<InquiryModel>(output.data.ToString());

                    if (resp.status == "14")
                    {
                        op.Message = resp.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                        op.Status = "failed";
                    }
                    else
                    {
                        // On success, the reply is attached as Inquiry to the catalogue product
                        // with the same Code, and that product is returned instead of the raw
                        // reply. If no product has that Code, data is null, the assignment throws,
                        // and the result is Status "error".
                        tblM_Product_Electricity data = db.tblM_Product_Electricity.Where(p => p.Code == pln.Code).FirstOrDefault();
                        data.Inquiry = resp;

                        op.Message = output.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data));
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.data;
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
        /// Same request and result mapping as payPLNPostpaid, with the product code taken from
        /// pcode.
        /// </summary>
        public OutputModel payPLNPrepaid(string cid, string pcode, string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.paymentBillpay(new PaymentBillpayRequestModel
                {
                    country_calling_code = 62,
                    customer_id = cid,
                    product_code = pcode ,
                    partner_transaction_id = tid
                });
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = "success";
                }
                else if (output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = output.message;
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.code;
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
        /// Same provider call and mapping as checkPLNPostpaidStatusByTransactionID; only the ID is
        /// sent, so the result does not depend on the product.
        /// </summary>
        public OutputModel checkPLNPrepaidStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.checkStatusByTransactionID(tid);
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = "success";
                }
                else if (output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(output.data));
                    op.Status = output.message;
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.code;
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
        /// Polls the provider for every electricity transaction in status "processed", keyed by its
        /// PartnerTransactionID. Each outcome is copied to that row and to the tblT_Transaction row
        /// with the same TransactionID, and saved row by row. If a row throws, for example because
        /// no tblT_Transaction row matches and FirstOrDefault returns null, earlier rows stay saved
        /// and the rest wait for the next poll.
        /// </summary>
        public OutputModel checkPLNPrepaidStatusByElectricityID()
        {
            try
            {
                // Counts only rows moved to completed, so three rows where two complete and one
                // fails give Message "success : 2".
                int counter = 0;
                List<tblT_Transaction_Electricity> arr = db.tblT_Transaction_Electricity.Where(p => p.Status == "processed").ToList();
                for (int i = 0; i < arr.Count; i++)
                {
                    // The tblT_Transaction queries below compare against this local string.
                    string traid = arr[i].TransactionID;
                    KudoResponseModel output = Kudo.checkStatusByTransactionID(arr[i].PartnerTransactionID);
                    // Code 9000 makes the row completed and stores the parsed status reply as
                    // StatusPayload; the parent transaction row gets the same status.
                    if (output.code == 9000)
                    {
                        StatusPLNPrepaidResponseModel resp = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(output.data.ToString());
                        arr[i].Status = "completed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = arr[i].Status;
                        db.SaveChanges();
                        counter++;
                    }
                    else if (output.code == 9301)
                    {
                        StatusPLNPrepaidResponseModel resp = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(output.data.ToString());
                        arr[i].Status = "processed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = arr[i].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Any other code is final, with or without data: both rows become failed
                        // and are saved before the refund is issued.
                        StatusPLNPrepaidResponseModel resp = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(Convert.ToString(output.data));
                        arr[i].Status = "failed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        tblT_Transaction tra = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        tra.Status = arr[i].Status;
                        db.SaveChanges();

                        Balance bal = new Balance();
                        // The refund runs after the status save, so a row already marked failed is
                        // no longer picked up by later polls; if the refund fails, both rows go
                        // back to "processed" so that the next poll refunds it.
                        if (bal.refundBalance(tra.UserID, tra.TransactionID).Status == "error")
                        {
                            arr[i].Status = "processed";
                            tra.Status = arr[i].Status;
                            db.SaveChanges();
                        }
                    }
                }

                // The completion count is appended to the message; this method sets no Data.
                op.Message = "success : " + counter;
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
