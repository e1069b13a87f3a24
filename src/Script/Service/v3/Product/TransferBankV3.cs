/*
 * Serves a bank-transfer product. It reads product, fee, category, country and beneficiary data
 * from the database, validates destination accounts, manages saved beneficiaries and submits
 * payouts. Methods that take an ss string decrypt it with Secure.DecryptAPP, parse the JSON into
 * an entity and query through the instance's db context. They return the shared op object with
 * Status, Message and usually an encrypted JSON Data payload. Account checks route by bank code to
 * checkAccountBRI or checkAccountBRIOther, which write into the same op that checkAccount then
 * rebuilds. Payout methods load the transfer row by TransactionID and then its beneficiary view
 * row, build a provider request, and either return the raw response or map response codes to a
 * status string.
 */
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.BRI.AccountValidation;
using Talberex.Int.Model.Disburse.BRI.Transfer;
using Talberex.Int.Model.Disburse.BRI.TransferOther;
using Talberex.Int.Model.Disburse.Iris;
using Talberex.Int.Model.Disburse.MM;
using PayoutResponseModel = Talberex.Int.Model.Disburse.MM.PayoutResponseModel;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Disburse;
using Talberex.Sec;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class TransferBankV3 : ITransferBankV3
    {
        /// <summary>
        /// One context, built from KeyModel.DB_CONNECTION_STRING when the instance is created.
        /// Every query and SaveChanges in the class goes through it, so all methods on one instance
        /// share it.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// One result object shared by every method on the instance. Each method sets some of
        /// Status, Message and Data and returns this same object, so a field a call does not set
        /// keeps the value an earlier call left. A caller holding an earlier result sees it change
        /// on the next call.
        /// </summary>
        OutputModel op = new OutputModel();
        /// <summary>
        /// Used only by checkIrisStatus, to look up a payout by partner reference.
        /// </summary>
        Iris iris = new Iris();
        /// <summary>
        /// Finds the first active product whose upper-cased name equals "TRANSFER" and returns the
        /// first admin-fee row with that ProductID as encrypted JSON. If the product exists but has
        /// no fee row, FirstOrDefault yields null, which serializes to the JSON literal null, and
        /// the status is still success.
        /// </summary>
        public OutputModel getAdminFee()
        {
            try
            {
                // Comparing ToUpper() lets a stored "Transfer" or "transfer" match as well.
                var product = db.tblM_Product.Where(p => p.Product.ToUpper() == "TRANSFER" && p.isActive == 1).FirstOrDefault();
                if (product != null)//OK
                {
                    op.Message = "Success get admin fee";
                    // The fee row is serialized without indentation and then encrypted, so callers
                    // must decrypt Data before parsing it.
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(db.tblM_Product_AdminFee.Where(p => p.ProductID == product.ProductID).FirstOrDefault(), Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No bank found.";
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
        /// Returns all active transfer categories ordered by DateCreated, oldest first, as
        /// encrypted JSON. An empty result is serialized as an empty JSON array.
        /// </summary>
        public OutputModel getCategory()
        {
            try
            {
                var categories = db.tblM_Product_Transfer_Category.Where(p => p.isActive == 1).OrderBy(p => p.DateCreated).ToList();
                if (categories != null)//OK
                {
                    op.Message = "Success get category";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(categories, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No admin fee found.";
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
        /// Lists the active rows of vw_Product_Transfer as encrypted JSON. Unlike
        /// getBeneficiaryListByCountryID, an empty list is reported as failed with "No data
        /// found.", and Data is left unchanged on that path.
        /// </summary>
        public OutputModel getTransferCountryAvailable()
        {
            try
            {
                List<vw_Product_Transfer> countries = db.vw_Product_Transfer.Where(p => p.isActive == 1).ToList();
                //EXISTS
                if (countries.Count > 0)
                {
                    op.Message = "Success get transfer country available list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(countries, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No data found.";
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
        /// Decrypts ss into a vw_User and returns that user's active beneficiaries; only UserID
        /// from the payload is used. Null or empty input returns failed "General error" with Data
        /// cleared, before any decryption is tried. An empty list gives failed "No beneficiaries
        /// found." with Data left as it was.
        /// </summary>
        public OutputModel getBeneficiaryList(string ss)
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
                // Decryption and JSON parsing sit inside the try, so input that cannot be
                // decrypted or parsed ends in the catch with status error and the exception
                // message.
                ss = Secure.DecryptAPP(ss);
                vw_User us = JsonConvert.DeserializeObject<vw_User>(ss);
                List<vw_User_Beneficiary> beneficiaries = db.vw_User_Beneficiary.Where(p => p.UserID == us.UserID && p.isActive == 1).ToList();
                //EXISTS
                if (beneficiaries.Count > 0)
                {
                    op.Message = "Success get beneficiaries list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(beneficiaries, Newtonsoft.Json.Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No beneficiaries found.";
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
        /// Same lookup as getBeneficiaryList, but it also requires the beneficiary's CountryID to
        /// equal the CountryID in the decrypted user payload. It reports success even when nothing
        /// matches, so the caller gets an encrypted empty JSON array rather than a failed status.
        /// </summary>
        public OutputModel getBeneficiaryListByCountryID(string ss)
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
                vw_User us = JsonConvert.DeserializeObject<vw_User>(ss);
                List<vw_User_Beneficiary> beneficiaries = db.vw_User_Beneficiary.Where(p => p.UserID == us.UserID && p.CountryID == us.CountryID && p.isActive == 1).ToList();
                op.Message = "Success get beneficiaries list";
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(beneficiaries, Newtonsoft.Json.Formatting.None));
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
        /// Eligibility rests on finding one KYC row for the user that is both approved (isApproved
        /// 1) and not rejected (isRejected 0). Both outcomes return status success. The answer is
        /// in Data as the encrypted string "eligible" or "not eligible", so callers must decrypt
        /// Data rather than test Status.
        /// </summary>
        public OutputModel checkTransferEligible(string ss)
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
                vw_User us = JsonConvert.DeserializeObject<vw_User>(ss);
                // FirstOrDefault means one qualifying row is enough, even if the user also has
                // other rows that are unapproved or rejected.
                tblM_User_KYC kyc = db.tblM_User_KYC.Where(p => p.UserID == us.UserID && p.isApproved == 1 && p.isRejected == 0).FirstOrDefault();
                if (kyc != null)
                {
                    op.Message = "Success get status";
                    op.Data = Secure.EncryptAPP("eligible");
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Success get status";
                    op.Data = Secure.EncryptAPP("not eligible");
                    op.Status = "success";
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
        /// Decrypts a BankAccountModel and looks up the account holder's name. Bank code "bri" goes
        /// to checkAccountBRI with the account number only; any other code goes to
        /// checkAccountBRIOther with both code and number. On success it returns an encrypted
        /// BankAccountModel that echoes the code and number and adds the name. On failure it
        /// overwrites the helper's provider message with "Account not found".
        /// </summary>
        public OutputModel checkAccount(string ss)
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
                // The bank-code test below is a case-sensitive string comparison, so only exactly
                // "bri" takes the first branch. "BRI" in upper case goes to the other-bank lookup.
                BankAccountModel request = JsonConvert.DeserializeObject<BankAccountModel>(ss);
                //bri
                if (request.BankCode == "bri")
                {
                        // result is the same object as op, because the helper returns the shared
                        // field. AccountName must be read from result.Data before op.Data is
                        // overwritten with the encrypted account; reversing those steps would lose
                        // the name.
                        var result = checkAccountBRI(request.AccountNo);
                        if (result.Status == "success")
                        {
                            BankAccountModel account = new BankAccountModel();
                            account.BankCode = request.BankCode;
                            account.AccountNo = request.AccountNo;
                            account.AccountName = result.Data.ToString();
                            op.Message = "Success retrieve account";
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(account, Newtonsoft.Json.Formatting.None));
                            op.Status = "success";
                            return op;
                        }
                        else
                        {
                            op.Message = "Account not found";
                            op.Status = "failed";
                            op.Data = null;
                        }
                } else//non bri
                {
                    // This helper first maps the app's bank code to the provider's code through
                    // tblM_Bank. If that mapping throws, the exception lands in this method's
                    // catch as status error.
                    var result = checkAccountBRIOther(request.BankCode, request.AccountNo);
                    if (result.Status == "success")
                        {
                            BankAccountModel account = new BankAccountModel();
                            account.BankCode = request.BankCode;
                            account.AccountNo = request.AccountNo;
                            account.AccountName = result.Data.ToString();
                            op.Message = "Success retrieve account";
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(account, Newtonsoft.Json.Formatting.None));
                            op.Status = "success";
                            return op;
                        }
                        else
                        {
                            op.Message = "Account not found";
                            op.Status = "failed";
                            op.Data = null;
                        }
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
        /// Calls BRIAPI.AccountValidation with the configured source account
        /// KeyModel.BRI_API_ACCOUNT and the target account number. Response code "0100" is success,
        /// with Data set to the returned beneficiaryAccountName. Any other code is failed, with
        /// Message built as code, " - ", description; for example code X and description Y give "X
        /// - Y". A null response gives failed with a fixed message. There is no try here, so
        /// exceptions from the API call propagate to the caller.
        /// </summary>
        public OutputModel checkAccountBRI(string account)
        {
            BRIValidationResponse result = new BRIValidationResponse();
            // The BRIValidationResponse created above is replaced here, so only the API's return
            // value is examined.
            result = BRIAPI.AccountValidation(KeyModel.BRI_API_ACCOUNT, account);
            if(result != null)
            {
                if(result.responseCode == "0100")
                {
                        op.Data = result.Data.beneficiaryAccountName;
                        op.Status = "success";
                        return op;
                }
                else
                {
                    op.Message = result.responseCode+" - "+ result.responseDescription;
                    op.Status = "failed";
                    return op;
                }
            }
            op.Message = "1-999 - cannot process account validation";
            op.Status = "failed";
            return op;
        }

        /// <summary>
        /// Looks up the tblM_Bank row whose BankCode equals code and sends that row's Code column,
        /// not the app code, to BRIAPI.AccountValidationOther. Success is response code "0600",
        /// with Data set to result.Name. Other codes and a null response are reported the same way
        /// as in checkAccountBRI. If no bank row matches, reading bankcode.Code throws, and with no
        /// try here the exception goes to the caller.
        /// </summary>
        public OutputModel checkAccountBRIOther(string code, string account)
        {
            var bankcode = db.tblM_Bank.Where(p => p.BankCode == code).FirstOrDefault();
            BRIValidationResponse result = new BRIValidationResponse();
            result = BRIAPI.AccountValidationOther(bankcode.Code, account);
            if (result != null)
            {
                if (result.responseCode == "0600")
                {
                        op.Data = result.Name;
                        op.Status = "success";
                        return op;
                }
                else
                {
                    op.Message = result.responseCode + " - " + result.responseDescription;
                    op.Status = "failed";
                    return op;
                }
            }
            op.Message = "1-999 - cannot process account validation";
            op.Status = "failed";
            return op;
        }

        /// <summary>
        /// Decrypts a tblM_User_Beneficiary and inserts it, unless an active row already has the
        /// same UserID, CountryID, BankID and Account; in that case it returns failed "Beneficiary
        /// is registered". Rows set inactive by deleteBeneficiary do not block a re-add, so adding
        /// a deleted account again creates a new row with a new ID.
        /// </summary>
        public OutputModel addBeneficiary(string ss)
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
                tblM_User_Beneficiary ben = JsonConvert.DeserializeObject<tblM_User_Beneficiary>(ss);
                var existing = db.tblM_User_Beneficiary.Where(p => p.UserID == ben.UserID && p.isActive == 1 && p.CountryID == ben.CountryID && p.BankID == ben.BankID && p.Account == ben.Account).FirstOrDefault();
                //EXISTS
                if (existing != null)
                {
                    op.Message = "Beneficiary is registered";
                    op.Status = "failed";
                    return op;
                }
                // Any BeneficiaryID, CreatedDate or isActive in the payload is overwritten with a
                // fresh GUID string, the server's local time and 1, so clients cannot choose them.
                ben.BeneficiaryID = Guid.NewGuid().ToString();
                ben.CreatedDate = DateTime.Now;
                ben.isActive = 1;
                db.tblM_User_Beneficiary.Add(ben);
                // The row is written only here; if SaveChanges throws, the catch reports status
                // error with the exception message.
                db.SaveChanges();
                op.Message = "Success add beneficiary";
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
        /// Soft delete: finds the row by BeneficiaryID alone and sets isActive to 0 rather than
        /// removing it, which is why the list and add methods filter on isActive == 1. A row
        /// already at 0 gives failed "Beneficiary is already deleted", and an unknown ID gives
        /// failed "id is not found".
        /// </summary>
        public OutputModel deleteBeneficiary(string ss)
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
                tblM_User_Beneficiary ben = JsonConvert.DeserializeObject<tblM_User_Beneficiary>(ss);
                tblM_User_Beneficiary beneficiary = db.tblM_User_Beneficiary.Where(p => p.BeneficiaryID == ben.BeneficiaryID).FirstOrDefault();
                if (beneficiary != null)
                {
                    if (beneficiary.isActive == 1)
                    {
                        beneficiary.isActive = 0;
                        db.SaveChanges();
                        op.Message = "Success delete beneficiary";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "Beneficiary is already deleted";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "id is not found";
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
        /// Builds a payout request for MM.createApprovePayout from a stored transfer. It loads the
        /// tblT_Transaction_Transfer row by TransactionID, its beneficiary from
        /// vw_User_Beneficiary, the user row and an approved KYC row, then fills the beneficiary
        /// and sender blocks. It returns the call's result, or null if any step throws, including
        /// when a lookup finds no row and its properties are then read.
        /// </summary>
        public PayoutResponseModel createPayout(string traid) {
            PayoutResponseModel p = new PayoutResponseModel();
            try
            {
                tblT_Transaction_Transfer data = db.tblT_Transaction_Transfer.Where(pp => pp.TransactionID == traid).FirstOrDefault();
                vw_User_Beneficiary bens = db.vw_User_Beneficiary.Where(pp => pp.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                // Amount is the stored amount divided by 3450, as a string with any comma turned
                // into a dot, and is sent with Currency "MYR"; AmountIDR carries the undivided
                // amount. For example, a stored 345000 gives an Amount of 100 and an AmountIDR of
                // 345000. Notes that are null or shorter than 7 characters are replaced by a fixed
                // text; longer notes go through Utils.deleteSymbols.
                PayoutRequestModel payoutreq = new PayoutRequestModel
                {
                    PartnerReferenceID = data.TransferID,
                    RemittanceID = 1,
                    Amount = Convert.ToString(data.Amount / 3450).Replace(",", "."),
                    Currency = "MYR",
                    AmountIDR = Convert.ToString(data.Amount),
                    BeneficiaryName = bens.Name,
                    BeneficiaryBank = bens.BankCode,
                    BeneficiaryAccount = bens.Account,
                    BeneficiaryEmail = bens.Email,
                    Notes = (data.Notes == null || data.Notes.Length < 7) ? "Transfer Talberex" : Utils.deleteSymbols(data.Notes)
                };
                // Identity reuses the beneficiary's bank account number.
                BeneficiaryModel ben = new BeneficiaryModel()
                {
                    Name = bens.Name,
                    Address = bens.Address,
                    Email = bens.Email,
                    Phone = bens.Phone,
                    Identity = bens.Account
                };
                payoutreq.Beneficiary = ben;

                tblM_User u = new tblM_User();
                tblM_User_KYC uKYC = new tblM_User_KYC();
                u = db.tblM_User.Where(pp => pp.UserID == data.UserID).FirstOrDefault();
                // This KYC lookup requires only isApproved == 1, not isRejected == 0 as
                // checkTransferEligible does. A user with no approved row leaves uKYC null, so
                // reading KYCValue below throws and the method returns null.
                uKYC = db.tblM_User_KYC.Where(pp => pp.UserID == data.UserID && pp.isApproved == 1).FirstOrDefault();
                // The sender's address is a fixed string, not taken from the user row.
                SenderModel sen = new SenderModel()
                {
                    Name = u.Name,
                    Address = "Talberex Indonesia",
                    Email = u.Email,
                    Phone = u.Phone,
                    Identity = uKYC.KYCValue
                };
                payoutreq.Sender = sen;
                p = MM.createApprovePayout(payoutreq);
            }
            catch (Exception ex)
            {
                p = null;
            }
            return p;
        }

        /// <summary>
        /// Sends a same-bank transfer through BRIAPI.createPayout, from the configured source
        /// account to the beneficiary's account, and returns the raw response or null on any
        /// exception. TransferID is used as the remark and, with hyphens removed, as NoReferral, so
        /// "ab-12-cd" is sent as "ab12cd". The timestamp is local server time in day-month-year
        /// order.
        /// </summary>
        public BRITransferResponse createPayoutBRI(string traid)
        {
            BRITransferResponse p = new BRITransferResponse();
            try
            {
                tblT_Transaction_Transfer data = db.tblT_Transaction_Transfer.Where(pp => pp.TransactionID == traid).FirstOrDefault();
                vw_User_Beneficiary bens = db.vw_User_Beneficiary.Where(pp => pp.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferRequest payoutreq = new BRITransferRequest
                {
                    Amount = data.Amount.ToString().Replace(",","."),
                    sourceAccount = KeyModel.BRI_API_ACCOUNT,
                    beneficiaryAccount = bens.Account,
                    remark = data.TransferID,
                    transactionDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                    NoReferral = data.TransferID.Replace("-","")
                };
                // Ensures the amount always carries a decimal point: after the comma swap,
                // "150000" becomes "150000.00", while "150000,50" has already become "150000.50"
                // and is left as it is.
                if (!payoutreq.Amount.Contains("."))
                {
                    payoutreq.Amount = payoutreq.Amount + ".00";
                }
                p = BRIAPI.createPayout(payoutreq);
            }
            catch (Exception ex)
            {
                p = null;
            }
            return p;
        }

        /// <summary>
        /// Other-bank variant. Inside the request it resolves the beneficiary's BankCode to the
        /// tblM_Bank Code column, then calls BRIAPI.createPayoutOther and returns the raw response
        /// or null on any exception. It sets no remark or timestamp. If no bank row matches, Select
        /// followed by FirstOrDefault yields null, so bankCode is sent as null rather than
        /// throwing.
        /// </summary>
        public BRITransferOtherResponse createPayoutBRIOther(string traid)
        {
            BRITransferOtherResponse p = new BRITransferOtherResponse();
            try
            {
                tblT_Transaction_Transfer data = db.tblT_Transaction_Transfer.Where(pp => pp.TransactionID == traid).FirstOrDefault();
                vw_User_Beneficiary bens = db.vw_User_Beneficiary.Where(pp => pp.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferOtherRequest payoutreq = new BRITransferOtherRequest
                {
                    Amount = data.Amount.ToString().Replace(",", "."),
                    sourceAccount = KeyModel.BRI_API_ACCOUNT,
                    beneficiaryAccount = bens.Account,
                    NoReferral = data.TransferID.Replace("-", ""),
                    bankCode = db.tblM_Bank.Where(pp => pp.BankCode == bens.BankCode).Select(pp => pp.Code).FirstOrDefault(),
                    beneficiaryAccountName = bens.Name
                };
                if (!payoutreq.Amount.Contains("."))
                {
                    payoutreq.Amount = payoutreq.Amount + ".00";
                }
                p = BRIAPI.createPayoutOther(payoutreq);
            }
            catch (Exception ex)
            {
                p = null;
            }
            return p;
        }

        /// <summary>
        /// Endpoint form of createPayoutBRI. The TransactionID comes from an encrypted
        /// tblT_Transaction payload, then the same request is built and sent. Code "0200" maps to
        /// success, "0201" to pending, and every other code, listed or not, to failed. Message is
        /// the provider's description without the code, and Data holds only the encrypted res.data,
        /// not the whole response.
        /// </summary>
        public OutputModel createPayoutExternalBRI(string ss)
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
                tblT_Transaction tra = JsonConvert.DeserializeObject<tblT_Transaction>(ss);
                BRITransferResponse res = new BRITransferResponse();
                tblT_Transaction_Transfer data = db.tblT_Transaction_Transfer.Where(pp => pp.TransactionID == tra.TransactionID).FirstOrDefault();
                vw_User_Beneficiary bens = db.vw_User_Beneficiary.Where(pp => pp.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferRequest payoutreq = new BRITransferRequest
                {
                    Amount = data.Amount.ToString().Replace(",", "."),
                    sourceAccount = KeyModel.BRI_API_ACCOUNT,
                    beneficiaryAccount = bens.Account,
                    remark = data.TransferID,
                    transactionDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                    NoReferral = data.TransferID.Replace("-", "")
                };
                if (!payoutreq.Amount.Contains("."))
                {
                    payoutreq.Amount = payoutreq.Amount + ".00";
                }
                // If the API returns null, reading responseCode throws, and the catch reports
                // status error.
                res = BRIAPI.createPayout(payoutreq);
                if (res.responseCode == "0200")
                {
                    op.Message = res.responseDescription;
                    op.Status = "success";
                }
                else if (res.responseCode == "0201")
                {
                    op.Message = res.responseDescription;
                    op.Status = "pending";
                }
                else if (res.responseCode == "0202" || res.responseCode == "0090" || res.responseCode == "0091" || res.responseCode == "0099" || res.responseCode == "0209")
                {
                    op.Message = res.responseDescription;
                    op.Status = "failed";
                }
                else
                {
                    op.Message = res.responseDescription;
                    op.Status = "failed";
                }
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(res.data));
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the exception type and stack trace, unlike the
                // message-only text the lookup methods return.
                op.Message = ex.ToString();
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Endpoint form of the other-bank transfer. Unlike createPayoutBRIOther, it takes the bank
        /// code straight from the view's BankCodeNumber rather than looking it up in tblM_Bank.
        /// Message keeps the code as "code - description", and Data is the whole response as
        /// encrypted JSON.
        /// </summary>
        public OutputModel createPayoutExternalBRIOther(string ss)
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
                tblT_Transaction tra = JsonConvert.DeserializeObject<tblT_Transaction>(ss);
                BRITransferOtherResponse res = new BRITransferOtherResponse();
                tblT_Transaction_Transfer data = db.tblT_Transaction_Transfer.Where(pp => pp.TransactionID == tra.TransactionID).FirstOrDefault();
                vw_User_Beneficiary bens = db.vw_User_Beneficiary.Where(pp => pp.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferOtherRequest payoutreq = new BRITransferOtherRequest
                {
                    Amount = data.Amount.ToString().Replace(",", "."),
                    sourceAccount = KeyModel.BRI_API_ACCOUNT,
                    beneficiaryAccount = bens.Account,
                    NoReferral = data.TransferID.Replace("-", ""),
                    bankCode = bens.BankCodeNumber,
                    beneficiaryAccountName = bens.Name
                };
                    if (!payoutreq.Amount.Contains("."))
                    {
                        payoutreq.Amount = payoutreq.Amount + ".00";
                    }
                    res = BRIAPI.createPayoutOther(payoutreq);
                // Success codes are "0700", "0610", "0788" and "81". Failed codes are "0601" to
                // "0607", "0611" to "0619" and "0701" to "0709". "0620" is processed. "99" and any
                // other code, such as "0608" or "0600", are pending. An unlisted code is therefore
                // treated as pending here, whereas createPayoutExternalBRI treats it as failed.
                if (res.responseCode == "0700" || res.responseCode == "0610" || res.responseCode == "0788" || res.responseCode == "81")//SUCCESS
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "success";
                }
                else if (res.responseCode == "0601" || res.responseCode == "0602" || res.responseCode == "0603" || res.responseCode == "0604" || res.responseCode == "0605" || res.responseCode == "0606" || res.responseCode == "0607" || res.responseCode == "0611" || res.responseCode == "0612" || res.responseCode == "0613" || res.responseCode == "0614" || res.responseCode == "0615" || res.responseCode == "0616" || res.responseCode == "0617" || res.responseCode == "0618" || res.responseCode == "0619" || res.responseCode == "0701" || res.responseCode == "0702" || res.responseCode == "0703" || res.responseCode == "0704" || res.responseCode == "0705" || res.responseCode == "0706" || res.responseCode == "0707" || res.responseCode == "0708" || res.responseCode == "0709")//FAILED
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "failed";
                }
                else if (res.responseCode == "0620")//PROCESSED
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "processed";
                }
                else if (res.responseCode == "99")//PENDING
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "pending";
                }
                else
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "pending";
                }
                // The full response, including responseCode, is returned to the caller encrypted,
                // so the caller can re-check the code itself.
                op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(res, Newtonsoft.Json.Formatting.None));
            }
            catch (Exception ex)
            {
                op.Message = ex.ToString();
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Endpoint form of createPayout. It builds the same request from the decrypted
        /// TransactionID and calls MM.createApprovePayoutExternal. When that result's status is
        /// "success" or "queued", its Data is serialized to JSON and encrypted in place; for other
        /// statuses Data is returned as the call left it. Exceptions, including a missing transfer,
        /// beneficiary, user or approved KYC row, give status error with the full exception text.
        /// </summary>
        public OutputModel createPayoutExternal(string ss)
        {
            PayoutResponseModel p = new PayoutResponseModel();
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
                tblT_Transaction tra = JsonConvert.DeserializeObject<tblT_Transaction>(ss);
                tblT_Transaction_Transfer data = db.tblT_Transaction_Transfer.Where(pp => pp.TransactionID == tra.TransactionID).FirstOrDefault();
                vw_User_Beneficiary bens = db.vw_User_Beneficiary.Where(pp => pp.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                // Amount, AmountIDR and Notes are derived exactly as in createPayout.
                PayoutRequestModel payoutreq = new PayoutRequestModel
                {
                    PartnerReferenceID = data.TransferID,
                    RemittanceID = 1,
                    Amount = Convert.ToString(data.Amount / 3450).Replace(",", "."),
                    Currency = "MYR",
                    AmountIDR = Convert.ToString(data.Amount),
                    BeneficiaryName = bens.Name,
                    BeneficiaryBank = bens.BankCode,
                    BeneficiaryAccount = bens.Account,
                    BeneficiaryEmail = bens.Email,
                    Notes = (data.Notes == null || data.Notes.Length < 7) ? "Transfer Talberex" : Utils.deleteSymbols(data.Notes)
                };
                BeneficiaryModel ben = new BeneficiaryModel()
                {
                    Name = bens.Name,
                    Address = bens.Address,
                    Email = bens.Email,
                    Phone = bens.Phone,
                    Identity = bens.Account
                };
                payoutreq.Beneficiary = ben;

                tblM_User u = new tblM_User();
                tblM_User_KYC uKYC = new tblM_User_KYC();
                u = db.tblM_User.Where(pp => pp.UserID == data.UserID).FirstOrDefault();
                uKYC = db.tblM_User_KYC.Where(pp => pp.UserID == data.UserID && pp.isApproved == 1).FirstOrDefault();
                SenderModel sen = new SenderModel()
                {
                    Name = u.Name,
                    Address = "Talberex Indonesia",
                    Email = u.Email,
                    Phone = u.Phone,
                    Identity = uKYC.KYCValue
                };
                payoutreq.Sender = sen;
                // Assigning to op replaces the shared field, so later methods on this instance
                // write into the object returned here.
                op = MM.createApprovePayoutExternal(payoutreq);
                if(op.Status == "success" || op.Status =="queued")
                {
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(op.Data, Newtonsoft.Json.Formatting.None));
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.ToString();
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Fetches payout details by partner reference through the iris field and returns them as
        /// encrypted JSON with status success. A null reply gives failed without setting Message,
        /// so Message keeps its earlier value. Exceptions give status error with the exception
        /// message.
        /// </summary>
        public OutputModel checkIrisStatus(string partnerref) {
            GetPayoutResponseModel p = new GetPayoutResponseModel();
            try
            {
                p = iris.getPayoutDetail(partnerref);
                if (p != null)
                {
                    op.Status = "success";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(p, Newtonsoft.Json.Formatting.None));
                }
                else
                {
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
    }
}
