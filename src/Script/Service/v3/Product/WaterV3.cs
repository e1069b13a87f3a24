/*
 * Lists the active water products and runs a customer inquiry for one of them. getList returns the
 * catalogue. inquiryWater decrypts a request, calls Kudo.inquiry, and returns the matching product
 * row with the inquiry detail attached. Payloads travel as JSON wrapped by Secure.DecryptAPP and
 * Secure.EncryptAPP. Both methods fill and return the single OutputModel held in op, so any field
 * a path leaves unset keeps what an earlier call on the same instance stored.
 */
using Newtonsoft.Json;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.Service;
using Talberex.Sec;
using Talberex.Int.Script;
using Talberex.Int.Script.PPOB;
using System;
using System.Linq;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class WaterV3 : IWaterV3
    {
        /// <summary>
        /// One context per instance, shared by getList and inquiryWater.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        public OutputModel getList()
        {
            try
            {
                var wat = db.tblM_Product_Water.Where(p => p.isActive == 1).ToList();
                op.Message = "Success get water list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(wat, Formatting.None));
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel inquiryWater(string ss)
        {
            try
            {
                // Null or empty input returns "failed" before decryption is attempted. The
                // decrypted JSON must deserialize to a transaction row carrying CustomerID and
                // Code.
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblT_Transaction_Water wat = JsonConvert.DeserializeObject<tblT_Transaction_Water>(ss);

                KudoResponseModel response = Kudo.inquiry(new InquiryRequestModel
                {
                    country_calling_code = 62,
                    customer_id = wat.CustomerID,
                    product_code = wat.Code
                });


                // Only response code 9000 leads into the detail checks. Any other code returns the
                // provider's message and data as received, without encryption, under "failed".
                if (response.code == 9000)
                {
                    InquiryModel detail = JsonConvert.DeserializeObject<InquiryModel>(response.data.ToString());
                    // Inside a 9000 reply, detail status "14" still counts as failure, and the raw
                    // reply data is returned encrypted for the caller to read.
                    if (detail.status == "14")
                    {
                        op.Message = detail.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(response.data, Formatting.None));
                        op.Status = "failed";
                    }
                    else
                    {
                        if (detail.additional_customer_data == null)
                        {
                            op.Message = detail.message;
                            op.Status = "failed";
                        }
                        else
                        {
                            tblM_Product_Water water = new tblM_Product_Water();
                            // If no product row has the requested Code, water is null and the next
                            // line throws, which the catch turns into status "error" with the
                            // exception message.
                            water = db.tblM_Product_Water.Where(p => p.Code == wat.Code).FirstOrDefault();
                            water.Inquiry = detail;
                            op.Message = response.message;
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(water, Formatting.None));
                            op.Status = "success";

                        }
                    }
                }
                else
                {
                    op.Message = response.message;
                    op.Data = response.data;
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
    }
}
