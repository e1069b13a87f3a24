/*
 * Sells prepaid phone credit through the Kudo PPOB client and keeps the local pulsa transactions
 * in step with it. getPrepaidListByPrefix decrypts a request, finds the operator from the phone
 * number's first four digits and returns that operator's active products, encrypted.
 * ExternalProcess pays one pending transaction with payPulsa, then checks its status right away.
 * checkPulsaStatusByPulsaID later polls every transaction still "processed", settling it or
 * refunding the balance. Every public method writes into the single op field and returns it, so
 * all calls on one instance share and overwrite the same result object.
 */
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Sec;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class PulsaV3 : IPulsaV3
    {
        /// <summary>
        /// One context serves the whole instance, so every method's SaveChanges also saves changes
        /// tracked by earlier calls on the same object.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object: branches that skip a property leave whatever an earlier call wrote
        /// there.
        /// </summary>
        Model.Service.OutputModel op = new Model.Service.OutputModel();

        /// <summary>
        /// Used by ExternalProcess to refund a failed payment.
        /// </summary>
        Balance ba = new Balance();

        /// <summary>
        /// Builds a four-character prefix that always starts with '0', e.g. "81234567" becomes
        /// "081234567" and gives "0812"; "0812345" also gives "0812". Callers must pass at least
        /// four characters, because indexes 1 to 3 are read after the optional '0' is added.
        /// </summary>
        private string formatPrefix(string ph)
        {
            string prefix = "0";
            if (ph[0] != '0')
            {
                ph = prefix + ph;
            }

            for (int i = 1; i < 4; i++) { prefix += ph[i]; }

            return prefix;
        }

        public Model.Service.OutputModel getPrepaidListByPrefix(string ss)
        {
            try
            {
                // Only this early exit clears Data; the other failure paths leave Data as the last
                // call set it.
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                // The request comes in as a transaction row, and only its Phone is read.
                var request = JsonConvert.DeserializeObject<tblT_Transaction_Pulsa>(ss);
                string ph = request.Phone;

                // Guards formatPrefix, which reads positions 1 to 3 and would throw on shorter
                // input.
                if (ph.Length < 4)
                {
                    op.Message = "Your phone number is too short";
                    op.Status = "failed";
                    return op;
                }

                ph = formatPrefix(ph);


                // Prefixes are looked up exactly, so the table must store them in the same "0XXX"
                // form formatPrefix produces.
                var check = db.tblM_Product_Pulsa_Operator_Prefix.Where(p => p.Prefix == ph).FirstOrDefault();
                if (check == null)
                {
                    op.Message = "Operator tidak ditemukan";
                    op.Status = "failed";
                    return op;
                }

                var pulsaOperator = db.tblM_Product_Pulsa_Operator.Where(p => p.ID == check.OperatorID).FirstOrDefault();
                // Only products whose isActive is 1 are listed, cheapest nominal first, and they
                // are attached to the operator so one serialized object carries both.
                var listProduct = db.tblM_Product_Pulsa.Where(p => p.OperatorID == check.OperatorID && p.isActive == 1).OrderBy(p => p.Nominal).ToList();
                pulsaOperator.NominalList = listProduct;

                op.Message = "Success get operator list";
                // The response is encrypted the same way the request was decrypted, so the client
                // sees the operator plus its NominalList.
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pulsaOperator, Formatting.None));
                op.Status = "success";

            }
            catch (Exception c)
            {
                op.Message = c.Message;
                op.Status = "error";
            }
            return op;
        }

        public Model.Service.OutputModel payPulsa(string phone, string pcode, string tid)
        {
            try
            {

                // Payment is sent with country code 62 and the bare phone number, so callers pass
                // the number without a country prefix.
                var res = Script.PPOB.Kudo.paymentAirtime(new Model.PPOB.Kudo.PaymentAirtimeRequestModel()
                {
                    country_calling_code = 62, //international
                    phone_number = phone,
                    product_code = pcode,
                    partner_transaction_id = tid
                });
                // Code 9000 counts as a completed payment, and its data is passed on as a JSON
                // string for ExternalProcess to deserialize.
                if (res.code == 9000)
                {
                    op.Message = res.message;
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = "success";

                }
                else if (res.code == 9301)
                {
                    op.Message = res.code.ToString();
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = res.message;
                }
                else
                {
                    op.Message = res.message;
                    // On other codes Data holds the numeric code itself, not JSON.
                    op.Data = res.code;

                    op.Status = "failed";
                }

            }
            catch (Exception c)
            {
                op.Message = c.Message;
                op.Status = "error";
            }
            return op;
        }

        public Model.Service.OutputModel checkPulsaStatusByTransactionID(string tid)
        {
            try
            {
                // Maps provider codes the same way as payPulsa: 9000 success, 9301 provider
                // message as Status, anything else failed.
                var res = Script.PPOB.Kudo.checkStatusByTransactionID(tid);
                if (res.code == 9000)
                {
                    op.Message = res.message;
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = "success";

                }
                else if (res.code == 9301)
                {
                    op.Message = res.code.ToString();
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = res.message;
                }
                else
                {
                    op.Message = res.message;
                    op.Data = res.code;
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = "failed";
                }
            }
            catch (Exception c)
            {
                op.Message = c.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Same mapping as checkPulsaStatusByTransactionID, but the outcome is left only in the
        /// shared op field and nothing is returned.
        /// </summary>
        public void checkPulsaStatusByTransactionIDInternal(string tid)
        {
            try
            {
                var res = Script.PPOB.Kudo.checkStatusByTransactionID(tid);
                string json = JsonConvert.SerializeObject(res, Formatting.None);
                if (res.code == 9000)
                {
                    op.Message = res.message;
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = "success";

                }
                else if (res.code == 9301)
                {
                    op.Message = res.code.ToString();
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = res.message;
                }
                else
                {
                    op.Message = res.message;
                    op.Data = res.code;
                    op.Data = JsonConvert.SerializeObject(res.data, Formatting.None);
                    op.Status = "failed";
                }
            }
            catch (Exception c)
            {
                op.Message = c.Message;
                op.Status = "error";
            }
        }

        /// <summary>
        /// Batch job: for each row still "processed" it asks the provider by PartnerTransactionID
        /// and maps 9000 to "completed", 9301 and 9302 to "processed", and any other code to
        /// "failed" with a refund. Each row is saved on its own, so an exception stops the loop but
        /// keeps the rows already saved; only completed rows are counted.
        /// </summary>
        public Model.Service.OutputModel checkPulsaStatusByPulsaID()
        {
            try
            {
                int counter = 0;
                // Only "processed" rows are polled; rows still "on process" are left to
                // ExternalProcess.
                var res = db.tblT_Transaction_Pulsa.Where(p => p.Status == "processed").ToList();
                for (int j = 0; j < res.Count; j++)
                {
                    var traid = res[j].TransactionID;
                    var response = Script.PPOB.Kudo.checkStatusByTransactionID(res[j].PartnerTransactionID);
                    if (response.code == 9000)
                    {
                        // The provider data is round-tripped through the status model so only its
                        // known fields are stored in StatusPayload.
                        var t = JsonConvert.DeserializeObject<Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(response.data.ToString());
                        res[j].Status = "completed";
                        res[j].StatusPayload = JsonConvert.SerializeObject(t, Formatting.None);

                        //update transaction
                        var head = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        head.Status = res[j].Status;
                        db.SaveChanges();

                        counter++;
                    }
                    else if (response.code == 9301)
                    {
                        var t = JsonConvert.DeserializeObject<Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(response.data.ToString());
                        res[j].Status = "processed";
                        res[j].StatusPayload = JsonConvert.SerializeObject(t, Formatting.None);

                        //update transaction
                        var head = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        head.Status = res[j].Status;
                        db.SaveChanges();
                    }
                    else if (response.code == 9302)
                    {
                        var t = JsonConvert.DeserializeObject<Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(response.data.ToString());
                        res[j].Status = "processed";
                        res[j].StatusPayload = JsonConvert.SerializeObject(t, Formatting.None);

                        //update transaction
                        var head = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        head.Status = res[j].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Convert.ToString is used here so a null data payload gives an empty
                        // string instead of throwing, as ToString would.
                        var t = JsonConvert.DeserializeObject<Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(Convert.ToString(response.data));
                        res[j].Status = "failed";
                        res[j].StatusPayload = JsonConvert.SerializeObject(t, Formatting.None);

                        //update transaction
                        var head = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        // The failed status is saved before the refund is made, so the row leaves
                        // the "processed" set and later runs do not refund it a second time; a
                        // refund that fails puts it back for the next run.
                        head.Status = res[j].Status;
                        db.SaveChanges();

                        //add balance refund
                        Balance b = new Balance();
                        if (b.refundBalance(head.UserID, head.TransactionID).Status == "error")
                        {
                            // Putting the row back to "processed" makes the next run poll it again
                            // and retry the refund.
                            res[j].Status = "processed";
                            head.Status = res[j].Status;
                            db.SaveChanges();
                        }
                    }
                }

                // The count covers completed rows only, e.g. two completed and three still pending
                // give "success : 2".
                op.Message = "success : " + counter;
                op.Status = "success";

            }
            catch (Exception c)
            {
                op.Message = c.Message;
                op.Status = "error";
            }
            return op;
        }



        /// <summary>
        /// Pays one pulsa transaction found by PulsaID, and only while it is "on process"; if no
        /// such row exists, op is returned as the last call left it.
        /// </summary>
        public Model.Service.OutputModel ExternalProcess(string id)
        {
            try
            {
                var res = db.tblT_Transaction_Pulsa.Where(p => p.PulsaID == id && p.Status == "on process").FirstOrDefault();

                if (res != null)
                {
                    var head = db.tblT_Transaction.Where(p => p.TransactionID == res.TransactionID).FirstOrDefault();

                    // The PulsaID with its hyphens removed is sent as the partner transaction id,
                    // e.g. "ab-cd" becomes "abcd". payPulsa returns the shared op, so response is
                    // the same object that the status check below overwrites; its fields must be
                    // read before that call.
                    var response = payPulsa(res.Phone, res.Code, res.PulsaID.Replace("-", ""));
                    if (response.Status == "success" || response.Status == "processing")
                    {
                        // Kept in the transaction_id field, which is what the status checks use
                        // later.
                        var t = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(response.Data.ToString());
                        res.PaymentPayload = JsonConvert.SerializeObject(t, Formatting.None);
                        res.PartnerTransactionID = t.transaction_id;
                        res.DateModified = DateTime.Now;

                        // "processing" is stored as "processed" so checkPulsaStatusByPulsaID will
                        // poll the row.
                        if (response.Status == "processing")
                            res.Status = "processed";
                        else
                            res.Status = response.Status;

                        head.Status = res.Status;

                        // Saved before the status check, so the partner id is stored even if that
                        // check throws.
                        db.SaveChanges();

                        var statusp = checkPulsaStatusByTransactionID(res.PartnerTransactionID);
                        if (statusp.Status == "success")
                        {
                            var st = JsonConvert.DeserializeObject<Model.PPOB.Kudo.Response.StatusAirtimeResponseModel>(statusp.Data.ToString());
                            res.StatusPayload = JsonConvert.SerializeObject(st, Formatting.None);
                            db.SaveChanges();
                            op.Status = "success";
                            op.Message = "Success pulsa transaction.";
                        }
                        else
                        {
                            // Any non-success answer here leaves the row for the batch poller
                            // instead of failing it.
                            res.Status = "processed";
                            head.Status = res.Status;
                            db.SaveChanges();
                            op.Status = "processed";
                            op.Message = "Success processing your pulsa transaction.";
                        }


                    }
                    else if (response.Status == "failed")
                    {
                        // The refund result is not checked, and the row becomes "failed" either
                        // way, so the batch job does not retry it.
                        ba.refundBalance(res.UserID, res.TransactionID);
                        res.Status = response.Status;

                        head.Status = res.Status;
                        res.StatusMessage = response.Message;
                        head.StatusMessage = res.StatusMessage;

                        db.SaveChanges();
                        op.Status = "failed";
                        op.Message = response.Message;

                    }
                    else
                    {
                        // Other statuses, such as "error" from an exception in payPulsa, change
                        // nothing in the database; the row stays "on process" and can be sent
                        // again.
                        op.Status = "created";
                        op.Message = "Success created your pulsa transaction.";
                    }
                }
            }
            catch (Exception c)
            {
                op.Status = "error";
                op.Message = c.ToString();
            }
            return op;
        }

    }
}
