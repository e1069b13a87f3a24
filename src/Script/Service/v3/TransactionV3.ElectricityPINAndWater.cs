using Newtonsoft.Json;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service.Product;
using Talberex.Sec;
using System;
using System.Globalization;
using System.Linq;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        public OutputModel createTransactionElectricityPIN(string data)
        {
            try
            {
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_Electricity pln = JsonConvert.DeserializeObject<tblT_Transaction_Electricity>(data);
                    tblT_Transaction_Geolocation geo = decodeGeo(pln.Hash);

                    if (checkPassword(pln.UserID, geo.PW) == false)
                    {
                        op.Status = "failed";
                        op.Message = "Password yang Anda masukkan Salah";
                        op.Data = null;
                        return op;
                    }
                    
                    if (checkTimeTransaction(pln.UserID) == true)
                    {
                        fraudDetected(pln.UserID);
                        op.Status = "failed";
                        op.Message = "Silahkan menghubungi Admin";
                        op.Data = null;
                        return op;
                    }

                    if (checkTransactionLimit(pln.UserID) == false)
                    {
                        tblM_User_Balance_Limit limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                        tblM_User_Balance_Limit limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                        if (db.tblM_User_KYC.Where(p => p.UserID == pln.UserID && p.isApproved == 1).FirstOrDefault() == null)
                        {
                            op.Status = "failed";
                            op.Message = "Anda hanya diperbolehkan melakukan " + limitNormal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitNormal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                            op.Data = null;
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                            op.Data = null;
                        }
                        return op;
                    }

                    tblM_Product_Electricity_Type type = db.tblM_Product_Electricity_Type.Where(p => p.ID == pln.TypeID).FirstOrDefault();
                    OutputModel op4 = new OutputModel();
                    if (type.Type == "postpaid")
                    {
                        op4 = li.inquiryPLNPostpaid(pln.CustomerID);
                    }
                    else
                    {
                        op4 = li.inquiryPLNPrepaid(pln.CustomerID, pln.Code);
                    }
                    
                    
                    if(op4.Status=="success")
                    {
                        InquiryModel k = JsonConvert.DeserializeObject<InquiryModel>(op4.Data.ToString());
                        pln.InquiryPayload = JsonConvert.SerializeObject(k);
                        if (type.Type == "prepaid")
                        {
                            tblM_Product_Electricity product = db.tblM_Product_Electricity.Where(p => p.Code == pln.Code).FirstOrDefault();
                            pln.PricePartnerToCustomer = product.PricePartnerToCustomer;
                            pln.AdminFee = product.AdminFee;
                            pln.Price = product.Price;
                            pln.UniqCode = 0;
                            pln.Total = product.Price + product.AdminFee + pln.UniqCode;
                        }
                        else
                        {
                            pln.AdminFee = k.admin_fee;
                            pln.Total = k.total_price + k.admin_fee;
                        }
                        pln.Price = k.transaction_amount;
                        pln.PriceB2B = k.partner_price;
                        pln.AdminFeePartner = k.admin_fee;
                        pln.UniqCode = 0;

                        tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == pln.UserID).FirstOrDefault();
                        double openingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        double openingBalanceHold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));
                        double balance = (double.Parse(Secure.DecryptDB(userBalance.Balance)) - pln.Total).Value;
                        userBalance.Balance = Secure.EncryptDB(balance.ToString());
                        double closingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        userBalance.DateModified = DateTime.Now;
                        if (float.Parse(Secure.DecryptDB(userBalance.Balance)) >= 0)
                        {
                            tblT_Transaction tr = createTransaction(pln.UserID, type.ProductID);
                            if (tr != null)
                            {
                                pln.ID = Guid.NewGuid().ToString();
                                pln.ElectricityID = "ELE-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_ElectricityID").Single().ToString("0000000");
                                pln.TypeID = type.ID;
                                pln.TransactionID = tr.TransactionID;
                                pln.CustomerID = pln.CustomerID;
                                pln.Status = "created";
                                pln.isPaid = 0;
                                pln.isActive = 1;
                                pln.DateCreated = DateTime.Now;
                                pln.DateModified = DateTime.Now;
                                pln.InquiryPayload = JsonConvert.SerializeObject(k);
                                db.tblT_Transaction_Electricity.Add(pln);

                                tr.Amount = pln.Price;
                                tr.AdminFee = pln.AdminFee;
                                tr.UniqCode = pln.UniqCode;
                                tr.Total = pln.Total;
                                tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                                geo.TransactionID = tr.TransactionID;
                                geo.DateCreated = DateTime.Now;
                                db.tblT_Transaction_Geolocation.Add(geo);

                                db.SaveChanges();

                                ba.addSettlement("", tr.TransactionID, openingBalance, closingBalance, openingBalanceHold);
                                OutputModel op5 = new OutputModel();
                                if (type.Type == "postpaid")
                                {
                                    op5 = li.payPLNPostpaid(pln.CustomerID, pln.ElectricityID);
                                }
                                else
                                {
                                    op5 = li.payPLNPrepaid(pln.CustomerID, pln.Code, pln.ElectricityID.Replace("-", ""));
                                }

                                


                                if (op5.Status == "success" || op5.Status == "processing")
                                {
                                    PaymentBillingResponseModel p = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(op5.Data.ToString());
                                    pln.PaymentPayload = JsonConvert.SerializeObject(p);
                                    pln.PartnerTransactionID = p.transaction_id;
                                    pln.DateModified = DateTime.Now;
                                    if(op5.Status == "processing")
                                    {
                                        pln.Status = "processed";
                                    }
                                    else
                                    {
                                        pln.Status = op5.Status;
                                    }
                                    tr.Status = pln.Status;
                                    db.SaveChanges();

                                    OutputModel op3 = li.checkPLNPostpaidStatusByTransactionID(pln.PartnerTransactionID);
                                    if (op3.Status == "success")
                                    {
                                        StatusPLNPrepaidResponseModel s = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(op3.Data.ToString());
                                        pln.StatusPayload = JsonConvert.SerializeObject(s);

                                        db.SaveChanges();

                                        op.Status = "success";
                                        op.Message = "Success pay your electricity transaction.";
                                    }
                                    else
                                    {
                                        op.Status = "processed";
                                        op.Message = "Success processing your electricity transaction.";
                                    }
                                }
                                else if (op5.Status == "failed" || op5.Status == "error")
                                {
                                    ba.refundBalance(pln.UserID, pln.TransactionID);

                                    pln.Status = "failed";
                                    tr.Status = pln.Status;
                                    pln.StatusMessage = op5.Message;
                                    tr.StatusMessage = pln.StatusMessage;

                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = op5.Message;
                                }
                                else
                                {
                                    op.Status = "created";
                                    op.Message = "Success created your electricity transaction.";
                                }
                                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(pln));
                            }
                            else
                            {
                                op.Status = "failed";
                                op.Message = "Failed created your electricity transaction.";
                                op.Data = null;
                            }
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Your amount is not enough to pay";
                            op.Data = null;
                        }
                    }
                    else
                    {
                        return op4;
                    }
                    
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }
            return op;
        }
        public OutputModel getTransactionElectricityDetail(string data)
        {
            try
            {
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_Electricity entity = JsonConvert.DeserializeObject<tblT_Transaction_Electricity>(data);
                    tblT_Transaction_Electricity e = db.tblT_Transaction_Electricity.Where(p => p.ElectricityID == entity.ID && p.UserID == entity.UserID).FirstOrDefault();
                    if (e != null)
                    {
                        PayloadStatusModel res = new PayloadStatusModel();
                        res.Status = e.Status;
                        if(e.InquiryPayload!=null)
                        {
                            res.InquiryModel = JsonConvert.DeserializeObject<InquiryModel>(e.InquiryPayload);
                        }
                        if (e.PaymentPayload != null)
                        {
                            res.PaymentModel = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(e.PaymentPayload);
                        }
                        if (e.StatusPayload != null)
                        {
                            res.StatusPrepaidModel = JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(e.StatusPayload);
                        }
                        op.Message = "Success get transaction detail";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(res));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No  transaction detail";
                        op.Status = "failed";
                    }
                }
                
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        public OutputModel createTransactionWater(string data)
        {
            try
            {
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                else
                {
                    data = Secure.DecryptAPP(data);
                    tblT_Transaction_Water wat = JsonConvert.DeserializeObject<tblT_Transaction_Water>(data);
                    tblT_Transaction_Geolocation geo = decodeGeo(wat.Hash);

                    if (checkPassword(wat.UserID, geo.PW) == false)
                    {
                        op.Status = "failed";
                        op.Message = "Password yang Anda masukkan Salah";
                        op.Data = null;
                        return op;
                    }

                    if (checkTimeTransaction(wat.UserID) == true)
                    {
                        fraudDetected(wat.UserID);
                        op.Status = "failed";
                        op.Message = "Silahkan menghubungi Admin";
                        op.Data = null;
                        return op;
                    }

                    if (checkTransactionLimit(wat.UserID) == false)
                    {
                        tblM_User_Balance_Limit limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                        tblM_User_Balance_Limit limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                        if (db.tblM_User_KYC.Where(p => p.UserID == wat.UserID && p.isApproved == 1).FirstOrDefault() == null)
                        {
                            op.Status = "failed";
                            op.Message = "Anda hanya diperbolehkan melakukan " + limitNormal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitNormal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                            op.Data = null;
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new CultureInfo("id-ID"), "{0:n}", limitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                            op.Data = null;
                        }
                        return op;
                    }

                    string type = db.tblM_Product.Where(p => p.Product.ToLower() == "water").Select(p => p.ProductID).FirstOrDefault();
                    OutputModel op4 = pd.inquiryWaterInternal(wat.CustomerID, wat.Code);
                    if(op4.Status=="success")
                    {
                        InquiryModel k = JsonConvert.DeserializeObject<InquiryModel>(op4.Data.ToString());
                        wat.InquiryPayload = JsonConvert.SerializeObject(k);
                        tblM_Product_Water product = db.tblM_Product_Water.Where(p => p.Code == wat.Code).FirstOrDefault();
                        tblM_User_Balance userBalance = db.tblM_User_Balance.Where(p => p.UserID == wat.UserID).FirstOrDefault();
                        double openingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        double openingBalanceHold = double.Parse(Secure.DecryptDB(userBalance.BalanceHold));
                        double balance = double.Parse(Secure.DecryptDB(userBalance.Balance)) - (k.total_price + k.admin_fee);
                        userBalance.Balance = Secure.EncryptDB(balance.ToString());
                        double closingBalance = double.Parse(Secure.DecryptDB(userBalance.Balance));
                        userBalance.DateModified = DateTime.Now;
                        if (float.Parse(Secure.DecryptDB(userBalance.Balance)) >= 0)
                        {
                            tblT_Transaction tr = createTransaction(wat.UserID, type);
                            if (tr != null)
                            {
                                wat.ID = Guid.NewGuid().ToString();
                                wat.WaterID = "WAT-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_WaterID").Single().ToString("0000000");
                                wat.TransactionID = tr.TransactionID;
                                wat.CustomerID = wat.CustomerID;
                                wat.PricePartnerToCustomer = k.transaction_amount;
                                wat.Price = k.transaction_amount;
                                wat.PriceB2B = k.partner_price;
                                wat.AdminFeePartner = k.admin_fee;
                                wat.AdminFee = k.admin_fee;
                                wat.Total = k.total_price + k.admin_fee;
                                wat.UniqCode = 0;
                                wat.Status = "created";
                                wat.isPaid = 0;
                                wat.isActive = 1;
                                wat.DateCreated = DateTime.Now;
                                wat.DateModified = DateTime.Now;
                                wat.InquiryPayload = JsonConvert.SerializeObject(k);
                                db.tblT_Transaction_Water.Add(wat);

                                tr.Amount = wat.Price;
                                tr.AdminFee = wat.AdminFee;
                                tr.UniqCode = wat.UniqCode;
                                tr.Total = wat.Total;
                                tr.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                                geo.TransactionID = tr.TransactionID;
                                geo.DateCreated = DateTime.Now;
                                db.tblT_Transaction_Geolocation.Add(geo);

                                db.SaveChanges();

                                ba.addSettlement("", tr.TransactionID, openingBalance, closingBalance, openingBalanceHold);
                                OutputModel op5 = pd.payWater(wat.CustomerID, wat.Code, wat.WaterID.Replace("-", ""));
                                if (op5.Status == "success" || op5.Status == "processing")
                                {
                                    PaymentBillingResponseModel p = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(op5.Data.ToString());
                                    wat.PaymentPayload = JsonConvert.SerializeObject(p);
                                    wat.PartnerTransactionID = p.transaction_id;
                                    wat.DateModified = DateTime.Now;
                                    if (op5.Status == "processing")
                                    {
                                        wat.Status = "processed";
                                    }
                                    else
                                    {
                                        wat.Status = op5.Status;
                                    }
                                    
                                    tr.Status = wat.Status;
                                    db.SaveChanges();

                                    OutputModel op3 = pd.checkWaterStatusByTransactionID(wat.PartnerTransactionID);
                                    if (op3.Status == "success")
                                    {
                                        StatusPDAMResponseModel s = JsonConvert.DeserializeObject<StatusPDAMResponseModel>(op3.Data.ToString());
                                        wat.StatusPayload = JsonConvert.SerializeObject(s);

                                        db.SaveChanges();

                                        op.Status = "success";
                                        op.Message = "Success pay your water transaction.";
                                    }
                                    else
                                    {
                                        op.Status = "processed";
                                        op.Message = "Success processing your water transaction.";
                                    }
                                    
                                }
                                else if (op5.Status == "failed" || op5.Status == "error")
                                {
                                    ba.refundBalance(wat.UserID, wat.TransactionID);
                                    wat.Status = "failed";
                                    tr.Status = wat.Status;
                                    wat.StatusMessage = op5.Message;
                                    tr.StatusMessage = wat.StatusMessage;
                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = op5.Message;
                                }
                                else
                                {
                                    op.Status = "created";
                                    op.Message = "Success created your water transaction.";
                                }
                                vw_Transaction_Water vw = db.vw_Transaction_Water.Where(p => p.TransactionID == wat.TransactionID).FirstOrDefault();
                                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(vw));
                            }
                            else
                            {
                                op.Status = "failed";
                                op.Message = "Failed created your water transaction.";
                                op.Data = null;
                            }
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Your amount is not enough to pay";
                            op.Data = null;
                        }

                    }
                    else
                    {
                        return op4;
                    }
                    

                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                op.Message = e.Message;
                op.Data = null;
            }
            return op;
        }
    }
}
