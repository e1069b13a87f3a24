/*
 * Withdrawal service that reads bank lists, admin fees and a user's saved bank accounts, manages
 * those accounts, and starts or checks payouts. Most methods query the shared entity context, put
 * a message, status and optional JSON into one shared OutputModel, and return it. Status
 * "success", "failed" or "error" tells callers apart; "error" carries the exception message. A new
 * account starts unapproved, so it is listed by the pending query and not the approved one.
 * createPayout builds a payout request from a stored withdraw transaction, its bank account, user
 * and approved KYC.
 */
using Newtonsoft.Json;
using Talberex.Int.Model.Disburse.Iris;
using Talberex.Int.Model.Disburse.MM;
using PayoutResponseModel = Talberex.Int.Model.Disburse.MM.PayoutResponseModel;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Disburse;
using System;
using System.Linq;

namespace Talberex.Int.Script.Service.Product
{
    public class Withdraw : IWithdraw
    {
        /// <summary>
        /// One context per Withdraw instance; addBankAccount and deleteBankAccount persist their
        /// changes through it with SaveChanges.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(Talberex.Int.Model.KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every OutputModel method returns this same object. A later call keeps any Data an
        /// earlier call on this instance left, unless it sets Data again.
        /// </summary>
        private OutputModel op = new OutputModel();
        private Iris iris = new Iris();

        public void viewBankModel(vw_Bank r)
        {
        }


        public void adminFeeModel(tblM_Product_AdminFee r)
        {
        }

        public OutputModel getAdminFee()
        {
            try
            {
                // The product name is upper-cased before comparing, so any casing of "withdraw"
                // matches; only an active row counts.
                var check = db.tblM_Product.Where(p => p.Product.ToUpper() == "WITHDRAW" && p.isActive == 1).FirstOrDefault();
                if (check != null)
                {
                    op.Message = "Success get admin fee";
                    // Only the first admin fee row for the product is used. If there is none,
                    // Json.NET serializes null as the text "null" and the status is still success.
                    op.Data = JsonConvert.SerializeObject(db.tblM_Product_AdminFee.Where(p => p.ProductID == check.ProductID).FirstOrDefault());
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No bank found.";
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


        public OutputModel getBankListByCountryID(long cid)
        {
            try
            {
                // Only active banks of the country are returned. An empty list is reported as
                // failed, not as a successful empty array.
                var check = db.vw_Bank.Where(p => p.CountryID == cid && p.isActive == 1).ToList();
                if (check.Count > 0)
                {
                    op.Message = "Success get bank list";
                    op.Data = JsonConvert.SerializeObject(check);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No bank found.";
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


        public void viewBankAccountModel(vw_User_Bank r)
        {
        }


        public OutputModel getBankAccountList(string uid)
        {
            try
            {
                var check = db.vw_User_Bank.Where(p => p.UserID == uid && p.isActive == 1).ToList();
                if (check.Count > 0)
                {
                    op.Message = "Success get bank account list";
                    op.Data = JsonConvert.SerializeObject(check);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No bank account found.";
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


        public OutputModel getBankAccountListByCountryID(string uid, long cid)
        {
            try
            {
                // Approved accounts only. Newly added accounts have isApproved 0 and isRejected 0,
                // so they appear in the pending query below until that changes.
                var check = db.vw_User_Bank.Where(p => p.UserID == uid && p.CountryID == cid && p.isActive == 1 && p.isApproved == 1).ToList();
                if (check.Count > 0)
                {
                    op.Message = "Success get user bank list";
                    op.Data = JsonConvert.SerializeObject(check);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No user bank found.";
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


        public OutputModel getBankAccountListPendingByCountryID(string uid, long cid)
        {
            try
            {
                // Pending means active, not yet approved and not rejected, which is the state
                // addBankAccount gives every new row.
                var check = db.vw_User_Bank.Where(p => p.UserID == uid && p.CountryID == cid && p.isActive == 1 && p.isApproved == 0 && p.isRejected == 0).ToList();
                if (check.Count > 0)
                {
                    op.Message = "Success get user bank list";
                    op.Data = JsonConvert.SerializeObject(check);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No user bank found.";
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


        public OutputModel checkWithdrawEligible(string uid)
        {
            try
            {
                // Eligibility needs a KYC row that is approved and not rejected. Both outcomes
                // report success; only Data differs ("eligible" or "not eligible").
                var check = db.tblM_User_KYC.Where(p => p.UserID == uid && p.isApproved == 1 && p.isRejected == 0).FirstOrDefault();
                if (check != null)
                {
                    op.Message = "Success get status";
                    op.Data = "eligible";
                    op.Status = "success";
                }
                else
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
                // A null result is reported as "Account not found" with status failed; a non-null
                // one is serialized into Data.
                BankAccountModel check = Talberex.Int.Script.Disburse.MM.validateAccount(bam);
                if (check != null)
                {
                    op.Message = "Success retrieve account";
                    op.Data = JsonConvert.SerializeObject(check);
                    op.Status = "success";
                    return op;
                }

                op.Message = "Account not found";
                op.Status = "failed";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }


        public OutputModel addBankAccount(tblM_User_Bank ben)
        {
            try
            {
                // Duplicates are checked only among active rows with the same user, country, bank
                // and account. A soft-deleted match does not block re-adding the same account.
                var check = db.tblM_User_Bank.Where(p => p.UserID == ben.UserID && p.isActive == 1 && p.CountryID == ben.CountryID && p.BankID == ben.BankID && p.Account == ben.Account).FirstOrDefault();
                if (check != null)
                {
                    op.Message = "Bank account is registered";
                    op.Status = "failed";
                    return op;
                }

                // The key is generated here, so any UserBankID the caller supplied is overwritten.
                ben.UserBankID = Guid.NewGuid().ToString();
                ben.isActive = 1;
                // New rows start unapproved and unrejected, which places them in the pending list.
                ben.isApproved = 0;
                ben.isRejected = 0;
                ben.CreatedDate = DateTime.Now;

                db.tblM_User_Bank.Add(ben);
                db.SaveChanges();
                op.Message = "Success add bank account";
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }


        public OutputModel deleteBankAccount(tblM_User_Bank ben)
        {
            try
            {
                var data = db.tblM_User_Bank.Where(p => p.UserBankID == ben.UserBankID).FirstOrDefault();
                if (data != null)
                {
                    // Deletion is soft: the row stays and isActive goes to 0. A second delete of
                    // the same id reports failed instead of repeating the change.
                    if (data.isActive == 1)
                    {
                        data.isActive = 0;
                        db.SaveChanges();
                        op.Message = "Success delete bank account";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "Bank account is already deleted";
                        op.Status = "failed";
                    }

                    
                }
                else
                {
                    op.Message = "id is not found";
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

        public PayoutResponseModel createPayout(string traid)
        {
            PayoutResponseModel res = new PayoutResponseModel();
            try
            {
                // The withdraw row and its bank account are looked up first. Any exception in
                // these lookups or later steps ends in the catch, which returns null instead of a
                // response.
                var data = db.tblT_Transaction_Withdraw.Where(p => p.TransactionID == traid).FirstOrDefault();
                var ben = db.vw_User_Bank.Where(p => p.UserBankID == data.UserBankID).FirstOrDefault();

                PayoutRequestModel drm = new PayoutRequestModel();
                // The withdraw's own ID is sent as the partner reference, so the same value can
                // later be passed to checkIrisStatus.
                drm.PartnerReferenceID = data.WithdrawID;
                drm.RemittanceID = 1;
                drm.Currency = "MYR";
                drm.AmountIDR = Convert.ToString(data.Amount);
                // The amount is divided by 3450 before being sent; for example 345000 gives "100".
                // Replacing commas makes the text use a dot decimal separator even where the
                // culture formats with a comma, so "12,5" becomes "12.5".
                drm.Amount = Convert.ToString(data.Amount / 3450).Replace(",", ".");
                drm.BeneficiaryName = ben.Name;
                drm.BeneficiaryBank = ben.BankCode;
                drm.BeneficiaryAccount = ben.Account;
                drm.BeneficiaryEmail = ben.Email;
                // Notes that are missing or shorter than 7 characters are replaced. For example
                // "abc" becomes "Withdraw for " plus the beneficiary name. Longer notes are passed
                // through Utils.deleteSymbols.
                if (data.Notes == null || data.Notes.Length < 7)
                {
                    drm.Notes = "Withdraw for " + drm.BeneficiaryName;
                }
                else
                {
                    drm.Notes = Utils.deleteSymbols(data.Notes);
                }

                BeneficiaryModel be = new BeneficiaryModel();
                be.Name = ben.Name;
                be.Address = "Sample Office Address";
                be.Email = "contact@example.com";
                // The beneficiary phone comes from the withdrawing user's own record, and the
                // account number doubles as the beneficiary identity.
                be.Phone = db.tblM_User.Where(p => p.UserID == data.UserID).Select(p => p.Phone).FirstOrDefault();
                be.Identity = ben.Account;
                drm.Beneficiary = be;

                var user = db.tblM_User.Where(p => p.UserID == data.UserID).FirstOrDefault();
                // The sender identity is the KYCValue of the first approved KYC row. Unlike
                // checkWithdrawEligible, this lookup does not filter on isRejected.
                var kyc = db.tblM_User_KYC.Where(p => p.UserID == data.UserID && p.isApproved == 1).FirstOrDefault();

                SenderModel se = new SenderModel();
                se.Name = user.Name;
                se.Address = "Sample Office Address";
                se.Email = user.Email;
                se.Phone = user.Phone;
                se.Identity = kyc.KYCValue;
                drm.Sender = se;

                // The response of createApprovePayout is returned unchanged to the caller.
                res = Talberex.Int.Script.Disburse.MM.createApprovePayout(drm);
            }
            catch (Exception e)
            {
                res = null;
            }

            return res;
        }

        public GetPayoutResponseModel checkIrisStatus(string partnerref)
        {
            GetPayoutResponseModel res = new GetPayoutResponseModel();
            try
            {
                // Any exception from the detail lookup yields null. Callers must handle null as
                // well as a populated response.
                res = iris.getPayoutDetail(partnerref);
            }
            catch (Exception e)
            {
                res = null;
            }

            return res;
        }
    }
}
