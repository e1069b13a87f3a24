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
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        private OutputModel op = new OutputModel();

        public void setInitialBPJSListFromKUDO()
        {
            try
            {
                int count = 0;

                KudoResponseModel km = Kudo.productCatalogByGroupID(ConfigurationManager.AppSettings["KUDO_GROUP_ID_BPJS"].ToString());

                if (km.code == 9000)
                {
                    string productID = db.tblM_Product.Where(p => p.Product.ToLower() == "bpjs").Select(p => p.ProductID).FirstOrDefault();

                    ProductGroupsModel data = JsonConvert.DeserializeObject<ProductGroupsModel>(km.data.ToString());

                    if (data.product_list.Count > 0)
                    {
                        for (int i = 0; i < data.product_list.Count; i++)
                        {
                            string code = data.product_list[i].product_code;
                            tblM_Product_BPJS x = db.tblM_Product_BPJS.Where(p => p.Code == code).FirstOrDefault();

                            if (x == null)
                            {
                                tblM_Product_BPJS z = new tblM_Product_BPJS();
                                z.BPJSID = Guid.NewGuid().ToString();
                                z.ProductID = productID;
                                z.CountryID = 103;
                                z.Name = data.product_list[i].product_name;
                                z.Description = data.product_list[i].product_description;
                                z.Nominal = Convert.ToDouble(data.product_list[i].product_nominal);
                                z.Code = data.product_list[i].product_code;
                                z.Price = Convert.ToDouble(data.product_list[i].product_nominal);
                                z.PriceB2B = Convert.ToDouble(data.product_list[i].product_b2b_price);
                                z.PricePartnerToCustomer = Convert.ToDouble(data.product_list[i].product_price);
                                z.AdminFee = Convert.ToDouble(data.product_list[i].product_price - data.product_list[i].product_nominal);
                                z.AdminFeePartner = z.AdminFee;
                                if (data.product_list[i].product_status == "Active")
                                {
                                    z.isActive = 1;
                                }
                                else
                                {
                                    z.isActive = 0;
                                }
                                z.DateCreated = DateTime.Now;

                                db.tblM_Product_BPJS.Add(z);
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
                var z = db.tblM_Product_BPJS.Where(p => p.isActive == 1).OrderBy(p => p.DateCreated).ToList();

                op.Message = "Success get bpjs list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(z));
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
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = ss.DecryptAPP();
                tblT_Transaction_BPJS pay = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                var r1 = new InquiryRequestModel();
                r1.country_calling_code = 62;
                r1.customer_id = pay.CustomerID;
                r1.product_code = pay.Code;

                KudoResponseModel km = Kudo.inquiry(r1);

                if (km.code == 9000)
                {
                    InquiryModel o = JsonConvert.DeserializeObject<InquiryModel>(km.data.ToString());

                    if (o.status == "14")
                    {
                        op.Message = o.message;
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

                var r1 = new InquiryRequestModel();
                r1.country_calling_code = 62;
                r1.customer_id = pay.CustomerID;
                r1.product_code = pay.Code;

                KudoResponseModel km = Kudo.inquiry(r1);

                if (km.code == 9000)
                {
                    InquiryModel o = JsonConvert.DeserializeObject<InquiryModel>(km.data.ToString());

                    if (o.status == "14")
                    {
                        op.Message = o.message;
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(km.data));
                        op.Status = "failed";
                    }
                    else
                    {
                        if (o.additional_customer_data == null)
                        {
                            op.Message = o.message;
                            op.Status = "failed";
                        }
                        else
                        {
                            tblM_Product_BPJS x = db.tblM_Product_BPJS.Where(p => p.Code == pay.Code).FirstOrDefault();
                            x.Inquiry = o;
                            op.Message = km.message;
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(x));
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
                tblT_Transaction_BPJS a = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                var r1 = new PaymentBillpayRequestModel();
                r1.country_calling_code = 62;
                r1.customer_id = a.CustomerID;
                r1.product_code = a.Code;
                r1.partner_transaction_id = a.BPJSID;

                KudoResponseModel km = Kudo.paymentBillpay(r1);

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

                tblT_Transaction_BPJS a = JsonConvert.DeserializeObject<tblT_Transaction_BPJS>(ss);

                KudoResponseModel km = Kudo.checkStatusByTransactionID(a.BPJSID);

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

                var x = db.tblT_Transaction_BPJS.Where(p => p.Status == "processed").ToList();

                for (int i = 0; i < x.Count; i++)
                {
                    var id = x[i].TransactionID;

                    KudoResponseModel km = Kudo.checkStatusByTransactionID(x[i].PartnerTransactionID);

                    if (km.code == 9000)
                    {
                        StatusBPJSResponseModel response = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(km.data.ToString());

                        x[i].Status = "completed";
                        x[i].StatusPayload = JsonConvert.SerializeObject(response);

                        var X2 = db.tblT_Transaction.Where(p => p.TransactionID == id).FirstOrDefault();
                        X2.Status = x[i].Status;
                        db.SaveChanges();

                        count++;
                    }
                    else if (km.code == 9301)
                    {
                        StatusBPJSResponseModel response = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(km.data.ToString());
                        x[i].Status = "processed";
                        x[i].StatusPayload = JsonConvert.SerializeObject(response);

                        var X2 = db.tblT_Transaction.Where(p => p.TransactionID == id).FirstOrDefault();
                        X2.Status = x[i].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        StatusBPJSResponseModel response = JsonConvert.DeserializeObject<StatusBPJSResponseModel>(Convert.ToString(km.data));
                        x[i].Status = "failed";
                        x[i].StatusPayload = JsonConvert.SerializeObject(response);

                        var X2 = db.tblT_Transaction.Where(p => p.TransactionID == id).FirstOrDefault();
                        X2.Status = x[i].Status;
                        db.SaveChanges();

                        // return balance; if it fails, back to "processed" for the next run
                        Balance balance = new Balance();
                        if (balance.refundBalance(X2.UserID, X2.TransactionID).Status == "error")
                        {
                            x[i].Status = "processed";
                            X2.Status = x[i].Status;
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
                op.Message = cc.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
