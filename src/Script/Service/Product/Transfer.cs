/*
 * Serves the transfer product: it reads transfer settings, categories, countries and a user's
 * beneficiaries from the database, adds and soft-deletes beneficiaries, and sends stored transfer
 * transactions to several payout gateways. Each payout path loads a tblT_Transaction_Transfer row
 * by TransactionID, then the vw_User_Beneficiary row it points to. It builds a gateway-specific
 * request from them and turns the gateway reply into a status string. Most methods write into the
 * single OutputModel held in the op field and return it. So a field that one call does not set
 * keeps the value an earlier call on the same instance left there. All queries and saves go
 * through one database context per instance.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.BRI.AccountValidation;
using Talberex.Int.Model.Disburse.BRI.Transfer;
using Talberex.Int.Model.Disburse.BRI.TransferOther;
using Talberex.Int.Model.Disburse.Iris;
using Talberex.Int.Model.Disburse.MM;
using PayoutResponseModel = Talberex.Int.Model.Disburse.MM.PayoutResponseModel;
using Talberex.Int.Model.Disburse.Xendit;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Disburse;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talberex.Int.Script.Service.Product
{
    /// <summary>
    /// Holds per-instance state (context, result object, status client), so one instance carries
    /// results and tracked entities from one call into the next.
    /// </summary>
    public class Transfer:ITransfer
    {                
        /// <summary>
        /// Created with the instance and shared by every method. Entities loaded by one call stay
        /// tracked for later calls, and SaveChanges in addBeneficiary or deleteBeneficiary commits
        /// whatever this context has pending.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object, reused rather than recreated per call. createPayoutExternal
        /// replaces it with the object returned by the gateway call, and later calls then write
        /// into that object.
        /// </summary>
        private OutputModel op = new OutputModel();
        /// <summary>
        /// Used only by checkIrisStatus to look up a payout by partner reference.
        /// </summary>
        private Iris iris = new Iris();

        /// <summary>
        /// These methods and the similar ones below have empty bodies. They take a model type as a
        /// parameter and have no effect when called.
        /// </summary>
        public void viewProductTransferModel(vw_Product_Transfer r) { }
        public void adminFeeModel(tblM_Product_AdminFee r) { }
        public void BRITransferResponseModel(BRITransferResponse r) { }
        public void BRITransferOtherResponseModel(BRITransferOtherResponse r) { }

        /// <summary>
        /// Get AdminFee
        /// </summary>
        public OutputModel getAdminFee()
        {
            try
            {
                // Matches the product name case-insensitively by upper-casing it, so "Transfer" or
                // "transfer" also match. Only the first active match is used.
                var check = db.tblM_Product.Where(p => p.Product.ToUpper() == "TRANSFER" && p.isActive == 1).FirstOrDefault();
                    if (check != null)
                    {
                        op.Message = "Success get admin fee";
                        // Takes the first admin-fee row for that product. If there is none,
                        // SerializeObject(null) yields the JSON text "null" while Status is still
                        // "success".
                        op.Data = JsonConvert.SerializeObject(db.tblM_Product_AdminFee.Where(p=>p.ProductID == check.ProductID).FirstOrDefault());
                        op.Status = "success";
                    }else
                    {
                        op.Message = "No bank found.";
                        op.Status = "failed";
                    }
                
                
            }catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public void categoryModel(tblM_Product_Transfer_Category r) { }

        public OutputModel getCategory()
        {
            try
            {
                // Active categories sorted oldest first by DateCreated. ToList returns an empty
                // list rather than null, so no categories gives Data "[]" with Status "success".
                var List = db.tblM_Product_Transfer_Category.Where(p=>p.isActive == 1).OrderBy(p=>p.DateCreated).ToList();
                
                    if (List != null)
                    {
                        op.Message = "Success get category";
                        op.Data = JsonConvert.SerializeObject(List);
                        op.Status = "success";
                    }else
                    {
                        op.Message = "No admin fee found.";
                        op.Status = "failed";
                    }
                
                
            }catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        

        public OutputModel getTransferCountryAvailable()
        {
            try
            {
                var List = db.vw_Product_Transfer.Where(p => p.isActive == 1).ToList();

                // An empty result counts as failure here. Data is then not assigned, so it keeps
                // any value from an earlier call on this instance.
                if (List.Count > 0)
                {
                    op.Message = "Success get transfer country available list";
                    op.Data = JsonConvert.SerializeObject(List);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No data found.";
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



        public void viewBeneficiaryModel(vw_User_Beneficiary r) { }
        public OutputModel getBeneficiaryList(string uid)
        {
            try
            {
                // Returns only active beneficiaries of this user. Soft-deleted rows (isActive 0)
                // are hidden.
                var List = db.vw_User_Beneficiary.Where(p => p.UserID == uid && p.isActive == 1).ToList();

                if (List.Count > 0)
                {
                    op.Message = "Success get beneficiaries list";
                    op.Data = JsonConvert.SerializeObject(List);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No beneficiaries found.";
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

        public OutputModel getBeneficiaryListByCountryID(string uid, long cid)
        {
            try
            {
                // Unlike getBeneficiaryList, an empty match is still reported as success, with
                // Data "[]".
                var List = db.vw_User_Beneficiary.Where(p => p.UserID == uid && p.CountryID == cid && p.isActive == 1).ToList();


                op.Message = "Success get beneficiaries list";
                op.Data = JsonConvert.SerializeObject(List);
                op.Status = "success";

            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel checkTransferEligible(string uid)
        {
            try
            {
                // Eligibility needs a KYC row that is both approved and not rejected. Both
                // outcomes report Status "success"; the answer is carried in Data as "eligible" or
                // "not eligible".
                var kyc = db.tblM_User_KYC.Where(p => p.UserID == uid &&p.isApproved == 1 && p.isRejected == 0).FirstOrDefault();
                if(kyc != null)
                {
                    op.Message = "Success get status";
                    op.Data = "eligible";
                    op.Status = "success";
                }else
                {
                    op.Message = "Success get status";
                    op.Data = "not eligible";
                    op.Status = "success";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        
        public OutputModel checkAccount(BankAccountModel bam)
        {
            try
            {
                // Only null from validateAccount is treated as "not found". Any non-null result is
                // serialized into Data as is.
                var res = Script.Disburse.MM.validateAccount(bam);
                if(res != null)
                {
                    op.Message = "Success retrieve account";
                    op.Data = JsonConvert.SerializeObject(res);
                    op.Status = "success";
                    return op;
                }

                op.Message = "Account not found";
                op.Status = "failed";
                
            }catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        public OutputModel addBeneficiary(tblM_User_Beneficiary ben)
        {
            try
            {
                // The duplicate check uses user, country, bank and account among active rows only.
                // A previously deleted beneficiary with the same details does not block a new one.
                var check = db.tblM_User_Beneficiary.Where(p => p.UserID == ben.UserID && p.isActive == 1 && p.CountryID == ben.CountryID && p.BankID == ben.BankID && p.Account == ben.Account).FirstOrDefault();
                if(check != null)
                {
                    op.Message = "Beneficiary is registered";
                    op.Status = "failed";
                    return op;
                }
                // A fresh GUID string becomes the key, with a local-time creation stamp. The
                // entity passed in is itself added and saved, so the caller's object receives
                // these values.
                ben.BeneficiaryID = Guid.NewGuid().ToString();
                ben.CreatedDate = DateTime.Now;
                ben.isActive = 1;
                db.tblM_User_Beneficiary.Add(ben);
                db.SaveChanges();
                op.Message = "Success add beneficiary";
                op.Status = "success";
            }catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel deleteBeneficiary(tblM_User_Beneficiary ben)
        {
            try
            {
                // Looks up by BeneficiaryID alone, without checking the owning user.
                var check = db.tblM_User_Beneficiary.Where(p => p.BeneficiaryID == ben.BeneficiaryID).FirstOrDefault();
                if(check != null)
                {
                    if(check.isActive == 1)
                    {
                        // Soft delete: the row stays in the table with isActive 0, which every
                        // list query above filters out.
                        check.isActive = 0;
                        db.SaveChanges();
                        op.Message = "Success delete beneficiary";
                        op.Status = "success";
                    }else
                    {
                        op.Message = "Beneficiary is already deleted";
                        op.Status = "failed";
                    }
                }else
                {
                    op.Message = "id is not found";
                    op.Status = "failed";
                }
            }catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }


        /// <summary>
        /// Returns the raw gateway response, or null if any step throws. Callers must check for
        /// null before reading it.
        /// </summary>
        public PayoutResponseModel createPayout(string traid)
        {
            PayoutResponseModel res = new PayoutResponseModel();
            try
            {
                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                // If no transaction matches, data is null and reading data.BeneficiaryID throws.
                // The catch below then makes the method return null.
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();

                /* payload */
                PayoutRequestModel req = new PayoutRequestModel()
                {
                    PartnerReferenceID = data.TransferID,
                    RemittanceID = 1,
                    Currency = "MYR",
                    
                    AmountIDR = Convert.ToString(data.Amount),
                    Amount = Convert.ToString((data.Amount / 3450)).Replace(",", "."),
                    BeneficiaryName = ben.Name,
                    BeneficiaryBank = ben.BankCode,
                    BeneficiaryAccount = ben.Account,
                    BeneficiaryEmail = ben.Email
                };

                // Notes that are missing or shorter than seven characters are replaced by a fixed
                // text. Otherwise they are passed through Script.Utils.deleteSymbols first. For
                // example, "rent" (4 chars) gets the fixed text.
                if (data.Notes == null || data.Notes.Length < 7)
                {
                    req.Notes = "Transfer Talberex";
                }else
                {
                    req.Notes = Script.Utils.deleteSymbols(data.Notes);
                }



                BeneficiaryModel ben2 = new BeneficiaryModel()
                {
                    Name = ben.Name,
                    Address = ben.Address,
                    Email = ben.Email,
                    Phone = ben.Phone,
                    Identity = ben.Account
                };
                req.Beneficiary = ben2;


                var user = db.tblM_User.Where(p => p.UserID == data.UserID).FirstOrDefault();
                // Here an approved KYC row is enough, without the isRejected check used in
                // checkTransferEligible. If there is none, kyc.KYCValue throws and the method
                // returns null.
                var kyc = db.tblM_User_KYC.Where(p => p.UserID == data.UserID && p.isApproved == 1).FirstOrDefault();
                SenderModel sen = new SenderModel()
                {
                    Name = user.Name,
                    Address = "Talberex Indonesia",
                    Email = user.Email,
                    Phone = user.Phone,
                    Identity = kyc.KYCValue
                };
                req.Sender = sen;
                
                res = Script.Disburse.MM.createApprovePayout(req);

            }
            catch (Exception e)
            {
                res = null;
            }
            return res;
        }

        public BRITransferResponse createPayoutBRI(string traid)
        {
            BRITransferResponse res = new BRITransferResponse();
            try
            {
                
                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferRequest req = new BRITransferRequest();
                // Builds a dot-decimal amount string: a comma becomes a dot, and whole values get
                // ".00" added. For example, 150000 becomes "150000.00".
                req.Amount = data.Amount.ToString().Replace(",",".");
                if (!req.Amount.Contains("."))
                {
                    req.Amount = req.Amount + ".00";
                }
                req.sourceAccount = KeyModel.BRI_API_ACCOUNT;
                req.beneficiaryAccount = ben.Account;
                req.remark = data.TransferID;
                // Timestamp from the local clock in day-month-year order with a 24-hour time.
                req.transactionDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                // The reference is the TransferID with every hyphen removed, e.g. "ab-12-cd"
                // becomes "ab12cd".
                req.NoReferral = data.TransferID.Replace("-", "");
                res = BRIAPI.createPayout(req);

            }
            catch (Exception e)
            {
                res = null;
            }
            return res;
        }

        /* bri other */
        public BRITransferOtherResponse createPayoutBRIOther(string traid)
        {
            // Same flow as createPayoutBRI but through createPayoutOther. It sends the
            // beneficiary's bank code number and name, with no remark or timestamp. The raw
            // response, or null on any exception, is returned.
            BRITransferOtherResponse res = new BRITransferOtherResponse();
            try
            {

                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferOtherRequest req = new BRITransferOtherRequest();
                req.Amount = data.Amount.ToString().Replace(",", ".");
                if (!req.Amount.Contains("."))
                {
                    req.Amount = req.Amount + ".00";
                }
                req.sourceAccount = KeyModel.BRI_API_ACCOUNT;
                req.beneficiaryAccount = ben.Account;
                req.NoReferral = data.TransferID.Replace("-", "");
                req.bankCode = ben.BankCodeNumber;
                req.beneficiaryAccountName = ben.Name;
                res = BRIAPI.createPayoutOther(req);

            }
            catch (Exception e)
            {
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Builds the same request as createPayoutBRI, then turns the gateway code into op.Status.
        /// Only the serialized res.data goes into op.Data, not the whole response.
        /// </summary>
        public OutputModel createPayoutExternalBRI(string traid)
        {
            BRITransferResponse res = new BRITransferResponse();
            try
            {
                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferRequest req = new BRITransferRequest();
                req.Amount = data.Amount.ToString().Replace(",", ".");
                if (!req.Amount.Contains("."))
                {
                    req.Amount = req.Amount + ".00";
                }
                req.sourceAccount = KeyModel.BRI_API_ACCOUNT;
                req.beneficiaryAccount = ben.Account;
                req.remark = data.TransferID;
                req.transactionDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                req.NoReferral = data.TransferID.Replace("-", "");
                res = BRIAPI.createPayout(req);

                /* inc querying */
                if (res.responseCode == "0200")
                {
                    op.Message = res.responseDescription;
                    op.Status = "success";

                }else if (res.responseCode == "0201")
                {

                    op.Message = res.responseDescription;
                    op.Status = "pending";

                }else if (res.responseCode == "0202" || res.responseCode == "0090" || res.responseCode == "0091" || res.responseCode == "0099" || res.responseCode == "0209") //gaperlu querying
                {
                    op.Message = res.responseDescription;
                    op.Status = "failed";
                }else /* all other possibilities */
                {
                    op.Message = res.responseDescription;
                    op.Status = "failed";
                }

                op.Data = JsonConvert.SerializeObject(res.data);

            }
            catch (Exception e)
            {
                // Unlike the list methods, the full exception text including stack trace goes into
                // Message.
                op.Message = e.ToString();
                op.Status = "error";
            }
            return op;
        }

        /* bri other */
        public string checkAccountValidationBRIOtherManual(string code, string dest)
        {

            // The response created here is immediately replaced by the validation call's result.
            BRIValidationResponse res = new BRIValidationResponse();
            res = BRIAPI.AccountValidationOther(code,dest);
            if (res != null)
            {
                // Returns the validated account holder name only for code "0600". Otherwise it
                // returns null and leaves the reason in op.Message as "code - description", so
                // callers read op after a null.
                if (res.responseCode == "0600")
                {

                    return res.Name;
                }
                op.Message = res.responseCode+" - "+res.responseDescription;
                op.Status = "failed";
                return null;
            }
            // A null validation response is reported with the fixed code text "1-999", the same
            // text createPayoutExternalBRIOther uses.
            op.Message = "1-999 - cannot process account validation";
            op.Status = "failed";
            return null;
        }

        /// <summary>
        /// Same check as checkAccountValidationBRIOtherManual, but bank code and account come from
        /// the stored transaction's beneficiary. There is no try block here, so a missing
        /// transaction or beneficiary throws to the caller.
        /// </summary>
        public string checkAccountValidationBRIOther(string traid)
        {
            
            var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
            var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();

            BRIValidationResponse res = new BRIValidationResponse();
            res = BRIAPI.AccountValidationOther(ben.BankCodeNumber,ben.Account);
            if(res != null)
            {
                if(res.responseCode == "0600")
                {

                    return res.Name;
                }
                op.Message = res.responseCode+" - "+res.responseDescription;
                op.Status = "failed";
                return null;
            }
            op.Message = "1-999 - cannot process account validation";
            op.Status = "failed";
            return null;
        }



        /// <summary>
        /// Validates the destination account before paying. A failed or null validation returns
        /// early with Status "failed", and no payout request is sent.
        /// </summary>
        public OutputModel createPayoutExternalBRIOther(string traid)
        {
            BRITransferOtherResponse res = new BRITransferOtherResponse();
            try
            {
                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                BRITransferOtherRequest req = new BRITransferOtherRequest();
                req.Amount = data.Amount.ToString().Replace(",", ".");
                if (!req.Amount.Contains("."))
                {
                    req.Amount = req.Amount + ".00";
                }
                req.sourceAccount = KeyModel.BRI_API_ACCOUNT;
                // The account is trimmed here and again for validation, so surrounding spaces in
                // the stored account never reach the gateway.
                req.beneficiaryAccount = ben.Account.Trim();
                req.NoReferral = data.TransferID.Replace("-", "");
                req.bankCode = ben.BankCodeNumber;
                req.beneficiaryAccountName = ben.Name;


                BRIValidationResponse ava = new BRIValidationResponse();
                ava = BRIAPI.AccountValidationOther(req.bankCode, req.beneficiaryAccount.Trim());
                if (ava != null)
                {
                    if (ava.responseCode == "0600")
                    {

                        // The name from the validation reply replaces the stored beneficiary name,
                        // so the payout uses the name the gateway returned.
                        req.beneficiaryAccountName = ava.Name;
                    }
                    else
                    {
                        res.responseCode = "1-" + ava.responseCode;
                        res.responseDescription = ava.responseDescription;
                        op.Message = ava.responseCode + " - " + ava.responseDescription;
                        op.Status = "failed";
                        return op;
                    }
                }
                else
                {
                    res.responseCode = "1-999";
                    res.responseDescription = "cannot process account validation";
                    op.Message = "1-999 - cannot process account validation";
                    op.Status = "failed";
                    return op;
                }



                // Codes map as follows: "0700", "0610", "0788" and "81" give success. The listed
                // 06xx/07xx codes give failed, "0620" gives processed, and "99" or any unlisted
                // code gives pending. The fallback here is pending, while createPayoutExternalBRI
                // falls back to failed.
                res = BRIAPI.createPayoutOther(req);

                /* inc querying */
                if (res.responseCode == "0700" || res.responseCode == "0610" || res.responseCode == "0788" || res.responseCode == "81" )
                {
                    op.Message = res.responseCode +" - "+ res.responseDescription;
                    op.Status = "success";

                }
                else if (res.responseCode == "0601"
                    || res.responseCode == "0602"
                    || res.responseCode == "0603"
                    || res.responseCode == "0604"
                    || res.responseCode == "0605"
                    || res.responseCode == "0606"
                    || res.responseCode == "0607"
                    || res.responseCode == "0611"
                    || res.responseCode == "0612"
                    || res.responseCode == "0613"
                    || res.responseCode == "0614"
                    || res.responseCode == "0615"
                    || res.responseCode == "0616"
                    || res.responseCode == "0617"
                    || res.responseCode == "0618"
                    || res.responseCode == "0619"
                    || res.responseCode == "0701"
                    || res.responseCode == "0702"
                    || res.responseCode == "0703"
                    || res.responseCode == "0704"
                    || res.responseCode == "0705"
                    || res.responseCode == "0706"
                    || res.responseCode == "0707"
                    || res.responseCode == "0708"
                    || res.responseCode == "0709"
                    ) //gaperlu querying
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "failed";
                }else if (res.responseCode == "0620") //gaperlu querying
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "processed";
                }
                else if (res.responseCode == "99")
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "pending";
                }
                else
                {
                    op.Message = res.responseCode + " - " + res.responseDescription;
                    op.Status = "pending";
                }
                // The whole response object is serialized, unlike createPayoutExternalBRI, which
                // serializes only its data member.
                op.Data = JsonConvert.SerializeObject(res);

            }
            catch (Exception e)
            {
                op.Message = e.ToString();
                op.Status = "error";
            }
            return op;
        }



        //xendit


        public void cretePayoutXenditModel(DoDisbursementResponseModel r) { }

        public OutputModel createPayoutXendit(string traid)
        {
            DoDisbursementResponseModel res = new DoDisbursementResponseModel();
            try
            {
                // Three lookups in a row: the transaction, then its beneficiary, then the bank row
                // whose Param1 is sent as bank_code. A null at any step throws and is reported as
                // "error".
                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();
                var bank = db.tblM_Bank.Where(p => p.BankID == ben.BankID).FirstOrDefault();


                /* payload */

                res = Script.Disburse.Xendit.doDisbursement(new DoDisbursementRequestModel() {
                    external_id = data.TransferID,
                    amount = data.Amount.Value,
                    bank_code = bank.Param1,
                    account_holder_name = ben.Name.Trim(),
                    account_number = ben.Account,
                    description = data.Notes
                });

                // "PENDING" and "COMPLETED" both count as success, and Message is not set then.
                // For any status other than these and "FAILED", Status and Message keep their
                // values from an earlier call on this instance.
                if(res.status == "PENDING" || res.status == "COMPLETED")
                {
                    op.Status = "success";

                }else if (res.status == "FAILED")
                {
                    op.Message = res.disbursement_description;
                    op.Status = "failed";
                }

                op.Data = JsonConvert.SerializeObject(res);

            }
            catch (Exception e)
            {
                op.Message = e.ToString();
                op.Status = "error";
            }
            return op;
        }

        /* etc */

        public OutputModel createPayoutExternal(string traid)
        {
            PayoutResponseModel res = new PayoutResponseModel();
            try
            {
                // The payload built here matches createPayout, including the divided amount, the
                // notes rule and the KYC lookup. The difference is the gateway method called and
                // the OutputModel result.
                var data = db.tblT_Transaction_Transfer.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == data.BeneficiaryID).FirstOrDefault();

                /* payload */
                PayoutRequestModel req = new PayoutRequestModel()
                {
                    PartnerReferenceID = data.TransferID,
                    RemittanceID = 1,
                    Currency = "MYR",

                    AmountIDR = Convert.ToString(data.Amount),
                    Amount = Convert.ToString((data.Amount / 3450)).Replace(",", "."),
                    BeneficiaryName = ben.Name,
                    BeneficiaryBank = ben.BankCode,
                    BeneficiaryAccount = ben.Account,
                    BeneficiaryEmail = ben.Email
                };

                if (data.Notes == null || data.Notes.Length < 7)
                {
                    req.Notes = "Transfer Talberex";
                }
                else
                {
                    req.Notes = Script.Utils.deleteSymbols(data.Notes);
                }

                BeneficiaryModel ben2 = new BeneficiaryModel()
                {
                    Name = ben.Name,
                    Address = ben.Address,
                    Email = ben.Email,
                    Phone = ben.Phone,
                    Identity = ben.Account
                };
                req.Beneficiary = ben2;


                var user = db.tblM_User.Where(p => p.UserID == data.UserID).FirstOrDefault();
                var kyc = db.tblM_User_KYC.Where(p => p.UserID == data.UserID && p.isApproved == 1).FirstOrDefault();
                SenderModel sen = new SenderModel()
                {
                    Name = user.Name,
                    Address = "Talberex Indonesia",
                    Email = user.Email,
                    Phone = user.Phone,
                    Identity = kyc.KYCValue
                };
                req.Sender = sen;
               // The returned OutputModel replaces the shared op field itself. Later calls on this
               // instance then write into the object this gateway call returned.
               op = Script.Disburse.MM.createApprovePayoutExternal(req);

                // Data is converted to JSON only for "success" or "queued". Other statuses return
                // Data as the gateway call left it.
                if(op.Status == "success" || op.Status == "queued")
                {
                    op.Data = JsonConvert.SerializeObject(op.Data);
                }

            }
            catch (Exception e)
            {
                op.Message = e.ToString();
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Sends a caller-built request straight to createApprovePayout with no database lookups.
        /// It returns null if the call throws.
        /// </summary>
        public PayoutResponseModel payoutTest(PayoutRequestModel pay)
        {
            PayoutResponseModel res = new PayoutResponseModel();
            try
            {
                res = Script.Disburse.MM.createApprovePayout(pay);

            }
            catch (Exception e)
            {
                res = null;
            }
            return res;
        }

        public void GetPayoutResponseModel(GetPayoutResponseModel r)
        {
        }

        public OutputModel checkIrisStatus(string partnerref)
        {
            GetPayoutResponseModel res = new GetPayoutResponseModel();
            try
            {
                 // The partner reference is passed unchanged to the shared iris client.
                 res = iris.getPayoutDetail(partnerref);

                if (res != null)
                {
                    // Message is not set on either branch, so it keeps whatever an earlier call on
                    // this instance wrote there.
                    op.Status = "success";
                    op.Data = JsonConvert.SerializeObject(res);

                }
                else {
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
