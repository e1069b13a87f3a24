/*
 * Serves mobile data packages. It finds a phone number's operator from its first four digits,
 * lists that operator's active packages, and passes airtime payment and status requests to the
 * Kudo client. As in ElectricityV3, each method fills the instance's single op field, and all but
 * checkPaketDataStatusByTransactionIDInternal return it. Only getListByPrefix encrypts its result;
 * the payment and status methods return the provider data as plain JSON text.
 * checkPaketDataStatusByPaketDataID settles stored purchases still marked processed and refunds
 * failures.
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
    public class PaketDataV3 : IPaketDataV3
    {
        /// <summary>
        /// Context and shared result object, used as in ElectricityV3: values a path does not set
        /// are kept from the previous call.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Builds the four-character operator prefix: a leading '0' is added when missing, then
        /// characters 1 to 3 are appended to "0". For example, "81234567" becomes "081234567" and
        /// yields "0812", and "0812345" also yields "0812". A number written as "62812..." yields
        /// "0628". The input needs at least four characters if it starts with '0', and three
        /// otherwise.
        /// </summary>
        private string formatPrefix(string ph)
        {
            string prefix = "0";
            if(ph[0] != '0')
            {
                ph = prefix + ph;
            }

            for (int i = 1; i < 4; i++)
            {
                prefix += ph[i];
            }

            return prefix;
        }
        /// <summary>
        /// Takes encrypted JSON of a tblT_Transaction_PaketData, of which only Phone is used.
        /// </summary>
        public OutputModel getListByPrefix(string ss)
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

                ss = Secure.DecryptAPP(ss);
                tblT_Transaction_PaketData pak = JsonConvert.DeserializeObject<tblT_Transaction_PaketData>(ss);

                string phone = pak.Phone;
                // Checked before formatPrefix, which reads characters 1 to 3. A null Phone throws
                // here instead and ends in the catch with Status "error".
                if (phone.Length < 4)
                {
                    op.Message = "Your phone number is too short";
                    op.Status = "failed";
                    return op;
                }

                phone = formatPrefix(phone);
                // Exact string match on the prefix table; if several rows share a prefix, the
                // first one returned decides the operator.
                tblM_Product_PaketData_Operator_Prefix check = db.tblM_Product_PaketData_Operator_Prefix.Where(p => p.Prefix == phone).FirstOrDefault();

                if (check == null)
                {
                    op.Message = "Operator tidak ditemukan";
                    op.Status = "failed";
                    return op;
                }

                // The operator is loaded separately from its prefix row. If no operator has
                // check.OperatorID, ope is null and the NominalList assignment throws into the
                // catch.
                tblM_Product_PaketData_Operator ope = db.tblM_Product_PaketData_Operator.Where(p => p.ID == check.OperatorID).FirstOrDefault();

                // Only active packages of that operator are listed, lowest Nominal first.
                List<tblM_Product_PaketData> packages = db.tblM_Product_PaketData.Where(p => p.OperatorID == check.OperatorID && p.isActive == 1).OrderBy(p=>p.Nominal).ToList();

                ope.NominalList = packages;

                op.Message = "Success get operator list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(ope));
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
        /// Buys a package through the airtime payment call, sending phone as phone_number, pcode as
        /// the product and tid as partner_transaction_id. Codes map as in the electricity payments,
        /// with Message and Status swapped for 9301, but Data is unencrypted JSON text.
        /// </summary>
        public OutputModel payPaketData(string phone , string pcode , string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.paymentAirtime(new PaymentAirtimeRequestModel
                {
                    country_calling_code = 62 , 
                    phone_number = phone ,
                    product_code = pcode ,
                    partner_transaction_id = tid
                });
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = JsonConvert.SerializeObject(output.data);
                    op.Status = "success";
                }
                else if(output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = JsonConvert.SerializeObject(output.data);
                    op.Status = output.message;
                }
                else
                {
                    op.Message = output.message;
                    // Data is the numeric code, not the reply.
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
        /// Asks the provider for the status of tid, with the same mapping as payPaketData.
        /// </summary>
        public OutputModel checkPaketDataStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.checkStatusByTransactionID(tid);
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = JsonConvert.SerializeObject(output.data);
                    op.Status = "success";
                }
                else if (output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = JsonConvert.SerializeObject(output.data);
                    op.Status = output.message;
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.code;
                    // This second assignment replaces the code, so on this path Data ends up
                    // holding the serialized reply.
                    op.Data = JsonConvert.SerializeObject(output.data);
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
        /// Same provider call and mapping as checkPaketDataStatusByTransactionID, but nothing is
        /// returned; the outcome stays only in this instance's op field.
        /// </summary>
        public void checkPaketDataStatusByTransactionIDInternal(string tid)
        {
            try
            {
                KudoResponseModel output = Kudo.checkStatusByTransactionID(tid);
                string resp = JsonConvert.SerializeObject(output);
                if (output.code == 9000)
                {
                    op.Message = output.message;
                    op.Data = JsonConvert.SerializeObject(output.data);
                    op.Status = "success";
                }
                else if (output.code == 9301)
                {
                    op.Message = output.code.ToString();
                    op.Data = JsonConvert.SerializeObject(output.data);
                    op.Status = output.message;
                }
                else
                {
                    op.Message = output.message;
                    op.Data = output.code;
                    op.Data = JsonConvert.SerializeObject(output.data);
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
        /// Same polling pass as ElectricityV3's checkPLNPrepaidStatusByElectricityID, run over
        /// package purchases with replies parsed as StatusAirtimeResponseModel. Code 9302 is
        /// handled like 9301 and keeps the row processed. A row that throws stops the loop, while
        /// rows saved before it stay saved.
        /// </summary>
        public OutputModel checkPaketDataStatusByPaketDataID()
        {
            try
            {
                // Counts only completions; the total appears in the final message, for example
                // "success : 0" when nothing completed.
                int counter = 0;
                List<tblT_Transaction_PaketData> arr = db.tblT_Transaction_PaketData.Where(p => p.Status == "processed").ToList();
                for(int i = 0; i < arr.Count; i++)
                {
                    string traid = arr[i].TransactionID;
                    KudoResponseModel output = Kudo.checkStatusByTransactionID(arr[i].PartnerTransactionID);
                    if (output.code == 9000)
                    {
                        StatusAirtimeResponseModel resp = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(output.data.ToString());
                        arr[i].Status = "completed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = arr[i].Status;
                        db.SaveChanges();
                        counter++;
                    }
                    else if (output.code == 9301)
                    {
                        // Code 9301 leaves both rows processed with a refreshed payload, so the
                        // next poll asks again.
                        StatusAirtimeResponseModel resp = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(output.data.ToString());
                        arr[i].Status = "processed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = arr[i].Status;
                        db.SaveChanges();
                    }
                    else if (output.code == 9302)
                    {
                        StatusAirtimeResponseModel resp = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(output.data.ToString());
                        arr[i].Status = "processed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = arr[i].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Any code other than 9000, 9301 or 9302 is final: both rows become failed
                        // before the refund is attempted.
                        StatusAirtimeResponseModel resp = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(Convert.ToString(output.data));
                        arr[i].Status = "failed";
                        arr[i].StatusPayload = JsonConvert.SerializeObject(resp);
                        tblT_Transaction tra = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        tra.Status = arr[i].Status;
                        db.SaveChanges();

                        Balance bal = new Balance();
                        // Refund happens only after the failed status is saved, so the same
                        // purchase is not refunded on a later poll; if it fails, both rows go
                        // back to "processed" so that a later poll refunds it.
                        if (bal.refundBalance(tra.UserID, tra.TransactionID).Status == "error")
                        {
                            arr[i].Status = "processed";
                            tra.Status = arr[i].Status;
                            db.SaveChanges();
                        }
                    }
                }

                // The message carries the completion count; Data is not set by this method.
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
