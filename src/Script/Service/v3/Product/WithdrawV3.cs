/*
 * Handles withdrawals to bank accounts: the withdraw admin fee, bank and saved-account lists, KYC
 * eligibility, account validation, adding and soft-deleting accounts, building a payout through MM
 * and reading payout status through Iris. Most methods decrypt their input with Secure.DecryptAPP
 * and deserialize it into an entity type used only to carry filter keys. They then query through
 * the shared db context and return the shared op with encrypted JSON in Data. A new account stays
 * pending, listed by getBankAccountListPendingByCountryID, until approved; only then does
 * getBankAccountListByCountryID list it. createPayout and checkIrisStatus return provider models
 * instead, and null on any exception.
 */
using Talberex.Int.Model.Service;
using Newtonsoft.Json;
using Talberex.Int.Model.Disburse.MM;
using PayoutResponseModel = Talberex.Int.Model.Disburse.MM.PayoutResponseModel;
using Talberex.Sec;
using System;
using System.Linq;
using Talberex.Int.Script.Disburse;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.Iris;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class WithdrawV3 : IWithdrawV3
    {
        /// <summary>
        /// The context and the op result are instance fields shared by every method on one
        /// instance, so a path that leaves op.Data unset returns whatever a previous call stored
        /// there.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();
        /// <summary>
        /// Iris client used only by checkIrisStatus; payout creation goes through the static MM
        /// calls instead.
        /// </summary>
        Iris iris = new Iris();
        public OutputModel getAdminFee()
        {
            try
            {
                // Matches the product name case-insensitively by upper-casing it and takes the
                // first active match. It then returns the first admin fee row for that ProductID;
                // if there is none, null is serialized and encrypted.
                var check = db.tblM_Product.Where(p => p.Product.ToUpper() == "WITHDRAW" && p.isActive == 1).FirstOrDefault();
                if (check != null)
                {
                    op.Message = "Success get admin fee";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(db.tblM_Product_AdminFee.Where(p => p.ProductID == check.ProductID).FirstOrDefault(), Formatting.None));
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

        public OutputModel getBankListByCountryID(string ss)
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
                vw_Bank dat = JsonConvert.DeserializeObject<vw_Bank>(ss);

                // Only CountryID is read from the decrypted object, and an empty result is
                // reported as "failed" rather than as an empty list.
                var bank = db.vw_Bank.Where(p => p.CountryID == dat.CountryID && p.isActive == 1).ToList();
                if (bank.Count > 0)
                {
                    op.Message = "Success get bank list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(bank, Formatting.None));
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

        public OutputModel getBankAccountList(string ss)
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
                vw_User_Bank dat = JsonConvert.DeserializeObject<vw_User_Bank>(ss);

                // Lists every active account of the user regardless of country or approval state,
                // unlike the two ByCountryID variants below.
                var userBanks = db.vw_User_Bank.Where(p => p.UserID == dat.UserID && p.isActive == 1).ToList();
                if (userBanks.Count > 0)
                {
                    op.Message = "Success get bank account list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(userBanks, Formatting.None));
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

        public OutputModel getBankAccountListByCountryID(string ss)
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
                vw_User_Bank dat = JsonConvert.DeserializeObject<vw_User_Bank>(ss);

                // Approved accounts only: same user and country, active, and isApproved 1, so
                // pending and rejected rows are left out.
                var userBanks = db.vw_User_Bank.Where(p => p.UserID == dat.UserID && p.CountryID == dat.CountryID && p.isActive == 1 && p.isApproved == 1).ToList();
                if (userBanks.Count > 0)
                {
                    op.Message = "Success get user bank list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(userBanks, Formatting.None));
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

        public OutputModel getBankAccountListPendingByCountryID(string ss)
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
                vw_User_Bank dat = JsonConvert.DeserializeObject<vw_User_Bank>(ss);

                // Pending means neither approved nor rejected; addBankAccount creates rows in
                // exactly this state.
                var userBanks = db.vw_User_Bank.Where(p => p.UserID == dat.UserID && p.CountryID == dat.CountryID && p.isActive == 1 && p.isApproved == 0 && p.isRejected == 0).ToList();
                if (userBanks.Count > 0)
                {
                    op.Message = "Success get user bank list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(userBanks, Formatting.None));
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

        public OutputModel checkWithdrawEligible(string ss)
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
                tblM_User_KYC dat = JsonConvert.DeserializeObject<tblM_User_KYC>(ss);

                // Eligibility needs a KYC row that is both approved and not rejected. Either
                // outcome is reported as "success", with the encrypted string "eligible" or "not
                // eligible" in Data, so callers must read Data rather than Status.
                var kyc = db.tblM_User_KYC.Where(p => p.UserID == dat.UserID && p.isApproved == 1 && p.isRejected == 0).FirstOrDefault();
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
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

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

                // The decrypted JSON goes straight to MM.validateAccount. A null result is
                // reported as "Account not found", and any exception from the call becomes
                // "error".
                var acc = MM.validateAccount(JsonConvert.DeserializeObject<Model.Disburse.MM.BankAccountModel>(ss));
                if (acc != null)
                {
                    op.Message = "Success retrieve account";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(acc, Formatting.None));
                    op.Status = "success";
                    return op;
                }
                else
                {
                    op.Message = "Account not found";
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

        public OutputModel addBankAccount(string ss)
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
                tblM_User_Bank dat = JsonConvert.DeserializeObject<tblM_User_Bank>(ss);

                // The duplicate check covers only active rows with the same user, country, bank
                // and account number, so an account soft-deleted by deleteBankAccount can be added
                // again as a new row.
                var bank = db.tblM_User_Bank.Where(p => p.UserID == dat.UserID && p.isActive == 1 && p.CountryID == dat.CountryID && p.BankID == dat.BankID && p.Account == dat.Account).FirstOrDefault();
                if (bank != null)
                {
                    op.Message = "Bank account is registered";
                    op.Status = "failed";
                    return op;
                }

                // These server-side values replace whatever the client sent: a fresh GUID string
                // key, active, pending review with neither approval nor rejection set, and local
                // server time as the creation date.
                dat.UserBankID = System.Guid.NewGuid().ToString();
                dat.isActive = 1;
                dat.isApproved = 0;
                dat.isRejected = 0;
                dat.CreatedDate = System.DateTime.Now;

                db.tblM_User_Bank.Add(dat);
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

        public OutputModel deleteBankAccount(string ss)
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
                tblM_User_Bank dat = JsonConvert.DeserializeObject<tblM_User_Bank>(ss);

                // Only UserBankID is read from the decrypted object to find the row.
                var bank = db.tblM_User_Bank.Where(p => p.UserBankID == dat.UserBankID).FirstOrDefault();
                if (bank != null)
                {
                    if (bank.isActive == 1)
                    {
                        // Deletion is soft: isActive becomes 0 and the row stays, which drops it
                        // from every list above since they all filter on isActive 1. Deleting a
                        // row that is already inactive reports "failed" without saving.
                        bank.isActive = 0;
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
        /// <summary>
        /// Builds a payout request from the withdraw transaction with this TransactionID, its user
        /// bank view row, the user and an approved KYC row, then returns the result of
        /// MM.createApprovePayout. If any of those rows is missing, dereferencing it throws and the
        /// method returns null, as it does for any other exception.
        /// </summary>
        public PayoutResponseModel createPayout(string traid)
        {
            PayoutResponseModel result = new PayoutResponseModel();

            try
            {
                var data = db.tblT_Transaction_Withdraw.Where(p => p.TransactionID == traid).FirstOrDefault();
                var userBank = db.vw_User_Bank.Where(p => p.UserBankID == data.UserBankID).FirstOrDefault();

                // Currency is fixed to MYR and RemittanceID to 1. AmountIDR carries the stored
                // amount as text. Amount is the stored amount divided by 3450 and turned into text
                // with commas replaced by dots, so a culture that writes decimals with a comma
                // still yields a dotted value; a stored 6900 divides to 2.
                PayoutRequestModel req = new PayoutRequestModel()
                {
                    PartnerReferenceID = data.WithdrawID,
                    RemittanceID = 1,
                    Currency = "MYR",
                    AmountIDR = System.Convert.ToString(data.Amount),
                    Amount = System.Convert.ToString(data.Amount / 3450).Replace(",", "."),
                    BeneficiaryName = userBank.Name,
                    BeneficiaryBank = userBank.BankCode,
                    BeneficiaryAccount = userBank.Account,
                    BeneficiaryEmail = userBank.Email,
                };

                // Missing notes, or notes under 7 characters, become "Withdraw for " plus the
                // beneficiary name; for example, "rent" (4 characters) is replaced this way.
                // Longer notes are passed through Utils.deleteSymbols.
                if (data.Notes == null || data.Notes.Length < 7)
                {
                    req.Notes = "Withdraw for " + req.BeneficiaryName;
                }
                else
                {
                    req.Notes = Utils.deleteSymbols(data.Notes);
                }

                // The beneficiary's name and identity come from the bank account row, with
                // identity set to the account number. The phone is read from the user record by a
                // separate query.
                var beneficiary = new BeneficiaryModel
                {
                    Name = userBank.Name,
                    Address = "Example Office",
                    Email = "support@company.example",
                    Phone = db.tblM_User.Where(p => p.UserID == data.UserID).Select(p => p.Phone).FirstOrDefault(),
                    Identity = userBank.Account
                };


                req.Beneficiary = beneficiary;

                var user = db.tblM_User.Where(p => p.UserID == data.UserID).FirstOrDefault();
                // Any approved KYC row for the user is taken, with no filter on isRejected, and
                // its KYCValue becomes the sender identity.
                var userKYC = db.tblM_User_KYC.Where(p => p.UserID == data.UserID && p.isApproved == 1).FirstOrDefault();

                // The sender is the user's own name, email and phone, with a fixed office address.
                var sender = new SenderModel
                {
                    Name = user.Name,
                    Address = "Example Office",
                    Email = user.Email,
                    Phone = user.Phone,
                    Identity = userKYC.KYCValue,
                };

                req.Sender = sender;

                result = MM.createApprovePayout(req);


            }
            catch (Exception e)
            {
                result = null;

            }
            return result;
        }

        /// <summary>
        /// Passes the partner reference to iris.getPayoutDetail and returns its model. Any
        /// exception yields null, so callers must treat null as an unknown status.
        /// </summary>
        public GetPayoutResponseModel checkIrisStatus(string partnerref)
        {
            GetPayoutResponseModel result = new GetPayoutResponseModel();
            try
            {
                result = iris.getPayoutDetail(partnerref);
            }
            catch (Exception e)
            {
                result = null;

            }
            return result;
        }
    }
}
