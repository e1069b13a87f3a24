/*
 * Serves the top-up flow: lists of countries, payment types, payment methods, remittance
 * companies, branches, agents and virtual accounts, amount checks, fee and rate calculations, and
 * receipt upload. Each public OutputModel method takes an encrypted string, decrypts it with
 * Secure.DecryptAPP, and deserializes the JSON into an entity whose fields are used only as query
 * filters. The result is queried through the shared db context, serialized to compact JSON,
 * encrypted with Secure.EncryptAPP and placed in op.Data, with Status set to "success", "failed"
 * or "error". All methods write into the same op field, so anything a path does not set keeps its
 * value from an earlier call on the same instance. The calculate*Int helpers return plain models
 * and do not catch, so their exceptions surface through the wrapper that called them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Talberex.Int.Model.Service;
using Newtonsoft.Json;
using System.Web.Configuration;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Data.Entity;
using System.Linq.Expressions;
using Talberex.Sec;
using Talberex.Int.Model;
using Talberex.Int.Script.Custom;

namespace Talberex.Int.Script.Service.v3.Product
{
    /// <summary>
    /// Implements ITopupV3 over the Entity Framework context. Every method except uploadReceipt
    /// only reads; uploadReceipt is the only place that calls SaveChanges.
    /// </summary>
    public class TopupV3 : ITopupV3
    {
        /// <summary>
        /// One context per TopupV3 instance, built from KeyModel.DB_CONNECTION_STRING. Entities
        /// loaded by one call stay tracked for later calls on the same instance, and
        /// uploadReceipt's SaveChanges commits through this same context.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result holder. Each method sets Status and Message on it and sometimes Data. It
        /// is not reset between calls, so a "failed" result from a list method can still carry the
        /// Data of an earlier successful call.
        /// </summary>
        Talberex.Int.Model.Service.OutputModel op = new OutputModel();

        public void viewProductTopupModel(vw_Product_Topup r)
        {
            
        }

        /// <summary>
        /// Takes no input and returns every active row of vw_Product_Topup, meaning rows with
        /// isActive equal to 1.
        /// </summary>
        public OutputModel getTransferCountryAvailable(){
            try
            {
                var data = db.vw_Product_Topup.Where(p => p.isActive == 1).ToList();
                // An empty result is reported as "failed" with "No data found." rather than as an
                // error, so callers can tell "nothing configured" from an exception.
                if (data.Count > 0)
                {
                    op.Message = "Success get topup country available list";
                    // Compact JSON is encrypted before it is returned, so callers must DecryptAPP
                    // op.Data and then deserialize a list of vw_Product_Topup.
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                    op.Status = "success";
                }else{
                    op.Message = "No data found.";
                    op.Status = "failed";
                }

            }
            catch (Exception ex)
            {
                // Any exception, whether from the database or elsewhere, is turned into status
                // "error" and the exception's own message. The method never throws to its caller.
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Expects ss to be an encrypted JSON tblM_Country, of which only CountryID is read. It
        /// returns the active payment types offered in that country.
        /// </summary>
        public OutputModel getPaymentTypeByCountry(string ss)
        {
            try
            {
                // Only null and "" are rejected here. Any other string, including whitespace, goes
                // to DecryptAPP and deserialization, and a failure there ends in the catch block
                // with status "error".
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Country country = JsonConvert.DeserializeObject<tblM_Country>(ss);
                    // CountryIDAvailable holds a comma-separated list of IDs. Both sides are
                    // wrapped in commas so that only whole IDs match. For example, with "1,12,5"
                    // the search text ",1,12,5," contains ",12," for CountryID 12, but not ",2,"
                    // for CountryID 2, which a bare Contains("2") would have matched.
                    var data = db.tblM_Payment_Type.Where(p => p.isActive == 1 && ("," + p.CountryIDAvailable + ",").Contains("," + country.CountryID + ",")).ToList();
                    if (data.Count > 0)
                    {
                        // Bank Transfer types are removed from the list on weekends, as decided by
                        // Utils.isWeekend. The match on Type is an exact, case-sensitive
                        // comparison with "Bank Transfer".
                        for (int x = 0; x < data.Count; x++)
                        {
                            if (data[x].Type == "Bank Transfer" && Utils.isWeekend() == true)
                            {
                                data.Remove(data[x]);
                                // Stepping x back after Remove makes the loop recheck the same
                                // index, which now holds the next element. With [Bank Transfer,
                                // Bank Transfer, Card] on a weekend, x goes 0 → -1 → 0, so the
                                // second Bank Transfer is also removed before Card is reached.
                                x--;
                            }
                        }
                        op.Message = "Success get payment type list";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }else{
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }else{
                    // The empty-input path is the only one that explicitly clears op.Data.
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Reads PaymentTypeID and CountryID from the decrypted tblM_Payment_Method. It returns the
        /// active methods that match both, so a request with only one of the two set matches
        /// nothing unless the other defaults to a stored value.
        /// </summary>
        public OutputModel getPaymentMethodByType(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Payment_Method pay = JsonConvert.DeserializeObject<tblM_Payment_Method>(ss);
                    var data = db.tblM_Payment_Method.Where(p => p.PaymentTypeID == pay.PaymentTypeID && p.CountryID == pay.CountryID && p.isActive == 1).ToList();
                    if (data.Count > 0)
                    {
                        op.Message = "Success get payment method list";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }else{
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }else{
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Reads PaymentMethodID and CountryID from a decrypted tblM_Remittance_Company and lists
        /// the active companies that match both.
        /// </summary>
        public OutputModel getRemittanceCompByMethod(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Remittance_Company company = JsonConvert.DeserializeObject<tblM_Remittance_Company>(ss);
                    var data = db.tblM_Remittance_Company.Where(p => p.PaymentMethodID == company.PaymentMethodID && p.CountryID == company.CountryID && p.isActive == 1).ToList();
                    if (data.Count > 0)
                    {
                        op.Message = "Success get payment method list";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Lists branches by CompanyID. Unlike the other list methods, it applies no isActive
        /// filter, so inactive branches are included.
        /// </summary>
        public OutputModel getRemittanceCompBranchList(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Remittance_Company_Branch branch = JsonConvert.DeserializeObject<tblM_Remittance_Company_Branch>(ss);
                    var data = db.tblM_Remittance_Company_Branch.Where(p => p.CompanyID == branch.CompanyID).ToList();
                    if (data != null)
                    {
                        op.Message = "Success get branch list";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Looks up a single branch by ID, taking the first match. No isActive filter applies, and
        /// a missing ID gives "failed" / "No data found.".
        /// </summary>
        public OutputModel getRemittanceCompBranch(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Remittance_Company_Branch branch = JsonConvert.DeserializeObject<tblM_Remittance_Company_Branch>(ss);
                    var data = db.tblM_Remittance_Company_Branch.Where(p => p.ID == branch.ID).FirstOrDefault();
                    if (data != null)
                    {
                        op.Message = "Success get branch detail";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Lists the active remittance agents whose CountryID equals the one in the decrypted
        /// tblM_Country.
        /// </summary>
        public OutputModel getAgentListByCountry(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Country country = JsonConvert.DeserializeObject<tblM_Country>(ss);
                    var data = db.tblM_Remittance_Agent.Where(p => p.CountryID == country.CountryID && p.isActive == 1).ToList();
                    if (data.Count > 0)
                    {
                        op.Message = "Success get agent list";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Returns one agent by ID whatever its isActive value. A request for an unknown ID gives
        /// "failed".
        /// </summary>
        public OutputModel getAgentDetail(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Remittance_Agent agent = JsonConvert.DeserializeObject<tblM_Remittance_Agent>(ss);
                    var data = db.tblM_Remittance_Agent.Where(p => p.ID == agent.ID).FirstOrDefault();
                    if (data != null)
                    {
                        op.Message = "Success get agent detail";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Checks a requested top-up amount against the balance limit for the user.
        /// Utils.checkVerifiedUser(UserID) gives the verification state, and Utils.getMaxBalance
        /// maps that state to the limit.
        /// </summary>
        public OutputModel checkAmountTopup(string ss){
            try{
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(ss);

                    var verified = Utils.checkVerifiedUser(top.UserID);
                    var maxAmount = Utils.getMaxBalance(verified);

                    // The comparison is strict, so an amount exactly equal to the limit is
                    // accepted. On rejection op.Data is cleared. On success it is left as it was,
                    // and the messages are in Indonesian.
                    if (top.Amount > maxAmount)
                    {
                        op.Status = "failed";
                        // With culture id-ID, "{0:n}" uses "." between thousands and "," before
                        // two decimals, so a limit of 10000000 is shown as "Rp. 10.000.000,00".
                        op.Message = "Maksimal jumlah topup adalah Rp. " + string.Format(new CultureInfo("id-ID"), "{0:n}", maxAmount).Replace("Rp", "Rp ");
                        op.Data = null;
                        return op;
                    }else{
                        op.Message = "Bisa lanjut topup denan nominal Rp. "+string.Format(new CultureInfo("id-ID"), "{0:n}", top.Amount).Replace("Rp", "Rp ");
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Finds the first remittance whose FromCountryID is the requested country, then the first
        /// rate attached to it. Only the rate row is encrypted into Data.
        /// </summary>
        public OutputModel getRemitRateByCountry(string ss){
            try{
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Country country = JsonConvert.DeserializeObject<tblM_Country>(ss);
                    var remit = db.tblM_Remittance.Where(p => p.FromCountryID == country.CountryID).FirstOrDefault();
                    // When no remittance starts from that country, a second query fetches the
                    // country name for the message. For an unknown CountryID the name is null, and
                    // concatenation leaves the message ending in "from ".
                    if (remit != null)
                    {
                        var rate = db.tblM_Remittance_Rate.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
                        if (rate != null)
                        {
                            op.Message = "Success get rate detail";
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(rate, Formatting.None));
                            op.Status = "success";
                        }
                        else
                        {
                            op.Message = "Rate not found";
                            op.Status = "failed";
                        }
                    }else{
                        op.Message = "There is no remittance service available from "+db.tblM_Country.Where(p => p.CountryID == country.CountryID).Select(p => p.CountryName).FirstOrDefault();
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Works the same way as getRemitRateByCountry, but returns the first tblM_Remittance_Fee
        /// row of the remittance instead of its rate.
        /// </summary>
        public OutputModel getRemitFeeByCountry(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Country country = JsonConvert.DeserializeObject<tblM_Country>(ss);
                    var remit = db.tblM_Remittance.Where(p => p.FromCountryID == country.CountryID).FirstOrDefault();
                    if (remit != null)
                    {
                        var fee = db.tblM_Remittance_Fee.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
                        if (fee != null)
                        {
                            op.Message = "Success get fee detail";
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(fee, Formatting.None));
                            op.Status = "success";
                        }
                        else
                        {
                            op.Message = "Fee not found";
                            op.Status = "failed";
                        }
                    }
                    else
                    {
                        op.Message = "There is no remittance service available from " + db.tblM_Country.Where(p => p.CountryID == country.CountryID).Select(p => p.CountryName).FirstOrDefault();
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Chooses which remittance applies to a payment method. If any payment method for the
        /// requested CountryID and PaymentTypeID has isHaveCurrencyExchange equal to 1 (active or
        /// not), the remittance from that country is used. Otherwise the one from the country
        /// configured as ID_COUNTRY_INDONESIA is used. The rate and fee are attached to the result.
        /// </summary>
        public OutputModel getRemittance(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_Payment_Method met = JsonConvert.DeserializeObject<tblM_Payment_Method>(ss);
                    var paymentMethods = db.tblM_Payment_Method.Where(p => p.CountryID == met.CountryID && p.PaymentTypeID == met.PaymentTypeID).ToList();
                    var isHaveCurrencyExchange = false;
                    // The flag becomes true as soon as one row has the value 1. If no rows exist
                    // at all, the method falls through to the configured-country branch.
                    for (int x = 0; x < paymentMethods.Count; x++)
                    {
                        if (paymentMethods[x].isHaveCurrencyExchange == 1)
                        {
                            isHaveCurrencyExchange = true;
                        }
                    }
                    var remit = new tblM_Remittance();
                    if (isHaveCurrencyExchange)
                    {
                        // If no remittance exists for the chosen country, remit is null and the
                        // next line throws. The catch block then reports status "error" with the
                        // exception message.
                        remit = db.tblM_Remittance.Where(p => p.FromCountryID == met.CountryID).FirstOrDefault();
                        // Sets the flag only on the loaded entity so it travels in the serialized
                        // result. Nothing in this method saves it.
                        remit.isHaveCurrencyExchange = 1;
                    }
                    else
                    {
                        var idCountryIndonesia = WebConfigurationManager.AppSettings["ID_COUNTRY_INDONESIA"].ToLong();
                        remit = db.tblM_Remittance.Where(p => p.FromCountryID == idCountryIndonesia).FirstOrDefault();
                        remit.isHaveCurrencyExchange = 0;
                    }
                    // Rate and Fee are filled by separate first-match queries on RemittanceID.
                    // Either can be null, and is then serialized as null and not treated as a
                    // failure.
                    remit.Rate = db.tblM_Remittance_Rate.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
                    remit.Fee = db.tblM_Remittance_Fee.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
                    op.Message = "Success get remittance detail";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(remit, Formatting.None));
                    op.Status = "success";
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Builds the cost breakdown for a remittance, given its ID and an amount in the source
        /// currency. It does not catch, so a missing remittance, rate or fee throws a
        /// NullReferenceException, which calculateAmount turns into status "error".
        /// </summary>
        public RemittanceAmountCalculateModel calculateAmountInt(string id, double amount)
        {
            #region remit
            var remit = db.tblM_Remittance.Where(p => p.ID == id).FirstOrDefault();
            remit.Rate = db.tblM_Remittance_Rate.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
            remit.Fee = db.tblM_Remittance_Fee.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
            #endregion remit

            #region model
            // Total adds the admin fee to the amount, and TotalDestination converts only the
            // amount at the rate. For example, amount 100, fee 5 and rate 3.5 give Total 105 in
            // the source currency and TotalDestination 350 in the destination currency. UniqCode
            // is fixed at 0, and the "+ 0" in Total is its share.
            var calculate = new RemittanceAmountCalculateModel()
            {
                #region Currency
                AmoutCurrency = remit.FromCountryIDCurrency,
                Amount = amount,
                #endregion Currency

                #region Uniq
                UniqCodeCurrency = remit.FromCountryIDCurrency,
                UniqCode = 0,
                #endregion Uniq

                #region Rate
                RateCurrency = remit.Rate.RateCurrency,
                Rate = remit.Rate.Rate,
                #endregion Rate

                #region AdminFee
                AdminFeeCurrency = remit.Fee.FeeCurrency,
                AdminFee = remit.Fee.Fee,
                #endregion AdminFee 

                #region Total
                TotalCurrency = remit.FromCountryIDCurrency,
                Total = amount + remit.Fee.Fee + 0,
                #endregion Total

                #region TotalDestination
                TotalDestinationCurrency = remit.ToCountryIDCurrency,
                TotalDestination = amount * remit.Rate.Rate,
                #endregion TotalDestination

                #region extra
                RemittanceID = id,
                Remittance = remit
                #endregion extra
            };
            #endregion model

            return calculate;
        }

        /// <summary>
        /// Expects an encrypted tblT_Transaction_Topup carrying RemittanceID and Amount, and
        /// returns the encrypted RemittanceAmountCalculateModel.
        /// </summary>
        public OutputModel calculateAmount(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(ss);
                    
                    // Amount.Value throws when Amount is null, and that case also ends in the
                    // catch with status "error".
                    var calc = calculateAmountInt(top.RemittanceID, top.Amount.Value);
                    op.Message = "Success calculate amount";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(calc, Formatting.None));
                    op.Status = "success";
            
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Attaches a payment receipt to an existing top-up and moves both the top-up and its
        /// parent transaction to "payment confirmation".
        /// </summary>
        public OutputModel uploadReceipt(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblT_Transaction_Topup request = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(ss);
                    // A request without ReceiptURL returns before any database access.
                    if (request.ReceiptURL == null || request.ReceiptURL == "")
                    {
                        op.Message = "Failed upload receipt. Receipt URL is empty";
                        op.Status = "failed";
                        return op;
                    }
                    // Both TopupID and UserID must match, so a request only updates a top-up
                    // recorded under the UserID it carries.
                    var data = db.tblT_Transaction_Topup.Where(p => p.TopupID == request.TopupID && p.UserID == request.UserID).FirstOrDefault();
                    if (data != null)
                    {
                        // Reference is copied only when the method's payment type, lower-cased,
                        // equals "cash deposit machine". If the view has no row for the
                        // PaymentMethodID, this line throws before any change is saved.
                        if(db.vw_Payment_Method.Where(p => p.PaymentMethodID == data.PaymentMethodID).FirstOrDefault().PaymentType.ToLower() == "cash deposit machine")
                        {
                            data.Reference = request.Reference;
                        }
                        data.ReceiptURL = request.ReceiptURL;
                        data.Status = "payment confirmation";
                        // DateModified uses the server's local time.
                        data.DateModified = DateTime.Now;
                        // The parent transaction row receives the same status string. The single
                        // SaveChanges that follows commits it together with the top-up changes. If
                        // no parent row exists, the exception occurs before saving, so nothing is
                        // written.
                        db.tblT_Transaction.Where(p => p.TransactionID == data.TransactionID).FirstOrDefault().Status = data.Status;
                        db.SaveChanges();
                        op.Message = "Success upload receipt";
                        op.Status = "success";
                    }else{
                        op.Message = "Transfer ID is not found";
                        op.Status = "failed";
                        return op;
                    }

                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Returns the active virtual-account rows belonging to the UserID in the decrypted
        /// tblM_User_VA.
        /// </summary>
        public OutputModel getVAListByUser(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblM_User_VA userVA = JsonConvert.DeserializeObject<tblM_User_VA>(ss);
                    var data = db.tblM_User_VA.Where(p => p.UserID == userVA.UserID && p.isActive == 1).ToList();
                    if (data.Count > 0)
                    {
                        op.Message = "Success get VA list";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(data, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "No data found.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Prices a gold purchase. It uses the remittance from the country configured as
        /// ID_COUNTRY_GOLD_CREDIT to the one configured as ID_COUNTRY_INDONESIA for the conversion
        /// rate, and the gold exchange of the Indonesia country for price and fee. There is no
        /// try/catch, so any missing row or null DateUpdated throws to calculateAmountGoldExchange.
        /// </summary>
        public GoldExchangeAmountCalculateModel calculateAmountGoldExchangeInt(double amount)
        {
            #region gold
            var idCountryGoldCredit = WebConfigurationManager.AppSettings["ID_COUNTRY_GOLD_CREDIT"].ToLong();
            var idCountryIndonesia = WebConfigurationManager.AppSettings["ID_COUNTRY_INDONESIA"].ToLong();
            var remit = db.tblM_Remittance.Where(p => p.FromCountryID == idCountryGoldCredit && p.ToCountryID == idCountryIndonesia).FirstOrDefault();
            remit.Rate = db.tblM_Remittance_Rate.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
            remit.Fee = db.tblM_Remittance_Fee.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();

            var gold = db.tblM_Gold_Exchange.Where(p => p.CountryID == idCountryIndonesia).FirstOrDefault();
            gold.Price = db.tblM_Gold_Exchange_Price.Where(p => p.GoldExchangeID == gold.ID).FirstOrDefault();
            gold.Fee = db.tblM_Gold_Exchange_Fee.Where(p => p.GoldExchangeID == gold.ID).FirstOrDefault();
            #endregion remit

            #region model
            // The fee comes from the gold exchange, not the remittance, and is added to Total
            // only. Weigh divides the converted amount by SellPrice. For example, amount 100, rate
            // 15000 and SellPrice 1000000 give TotalDestination 1,500,000 and Weigh 1.5 gram, with
            // the fee not reducing the weight.
            var calculate = new GoldExchangeAmountCalculateModel()
            {
                #region Currency
                AmoutCurrency = remit.FromCountryIDCurrency,
                Amount = amount,
                #endregion Currency

                #region Uniq
                UniqCodeCurrency = remit.FromCountryIDCurrency,
                UniqCode = 0,
                #endregion Uniq

                #region Rate
                BuyPrice = gold.Price.BuyPrice,
                SellPrice = gold.Price.SellPrice,
                SellPriceUpdateDate = gold.Price.DateUpdated.Value,
                #endregion Rate

                #region AdminFee
                AdminFeeCurrency = gold.Fee.FeeCurrency,
                AdminFee = gold.Fee.Fee,
                #endregion AdminFee 

                #region Total
                TotalCurrency = remit.FromCountryIDCurrency,
                Total = amount + gold.Fee.Fee + 0,
                #endregion Total

                #region TotalDestination
                TotalDestinationCurrency = remit.ToCountryIDCurrency,
                TotalDestination = amount * remit.Rate.Rate,
                #endregion TotalDestination

                #region weigh
                WeighUnit = "gram",
                Weigh = (amount * remit.Rate.Rate) / gold.Price.SellPrice
                #endregion weigh
            };
            #endregion model

            return calculate;
        }

        /// <summary>
        /// Reads only Amount from the decrypted tblT_Transaction_Topup and returns the encrypted
        /// GoldExchangeAmountCalculateModel.
        /// </summary>
        public OutputModel calculateAmountGoldExchange(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Secure.DecryptAPP(ss);
                    tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(ss);

                    var calc = calculateAmountGoldExchangeInt(top.Amount.Value);
                    op.Message = "Success calculate amount";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(calc, Formatting.None));
                    op.Status = "success";
                    
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
        /// Uses the first tblM_Crypto_Exchange row, taken without any ordering or filter, together
        /// with its first rate and fee. Unlike the remittance and gold helpers, it subtracts the
        /// fee from the amount before converting it.
        /// </summary>
        public CryptoExchangeAmountCalculateModel calculateAmountCryptoExchangeInt(double amount)
        {
            #region crypto
            var crypto = db.tblM_Crypto_Exchange.FirstOrDefault();
            crypto.Rate = db.tblM_Crypto_Exchange_Rate.Where(p => p.CryptoExchangeID == crypto.ID).FirstOrDefault();
            crypto.Fee = db.tblM_Crypto_Exchange_Fee.Where(p => p.CryptoExchangeID == crypto.ID).FirstOrDefault();
            #endregion remit

            #region model
            // Total is the amount itself, and AmountConversion is the amount minus the fee. For
            // example, amount 100000, fee 5000 and rate 0.00001 give AmountConversion 95000 and
            // TotalDestination 0.95. An amount below the fee gives negative values, since nothing
            // here checks it.
            var calculate = new CryptoExchangeAmountCalculateModel()
            {
                #region Currency
                AmoutCurrency = crypto.FromCurrency,
                Amount = amount,
                #endregion Currency

                #region Uniq
                UniqCodeCurrency = crypto.FromCurrency,
                UniqCode = 0,
                #endregion Uniq

                #region Rate
                RateCurrency = crypto.Rate.RateCurrency,
                Rate = crypto.Rate.Rate,
                RateUpdateDate = crypto.Rate.DateUpdated.Value,
                #endregion Rate

                #region AdminFee
                AdminFeeCurrency = crypto.Fee.FeeCurrency,
                AdminFee = crypto.Fee.Fee,
                #endregion AdminFee 

                #region Total
                TotalCurrency = crypto.FromCurrency,
                Total = amount,
                #endregion Total

                #region TotalDestination
                AmountConversion = amount - crypto.Fee.Fee - 0,
                TotalDestinationCurrency = crypto.ToCurrency,
                TotalDestination = (amount - crypto.Fee.Fee - 0) * crypto.Rate.Rate,
                #endregion TotalDestination

                #region extra
                Name = crypto.Name,
                Description = crypto.Description,
                ImageURL = crypto.ImageURL
                #endregion extra
            };
            #endregion model

            return calculate;
        }


        /// <summary>
        /// Before pricing, requires the amount's text form to end in the digit 0. Otherwise it
        /// answers "failed" with an Indonesian message saying only 0 is allowed at the end of the
        /// amount.
        /// </summary>
        public OutputModel calculateAmountCryptoExchange(string ss)
        {
            try
            {
                if (ss != null && ss != "")
                {
                    ss = Talberex.Sec.Secure.DecryptAPP(ss);
                    tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(ss);

                    // ToString on the nullable amount gives "50000" for 50000, which passes, and
                    // "12345" or "50.5", which fail. For a null Amount it gives "", and
                    // Substring(-1) then throws, so the result is status "error".
                    var amountStr = top.Amount.ToString();
                    if(amountStr.Substring(amountStr.Length - 1) == "0")
                    {
                        var calc = calculateAmountCryptoExchangeInt(top.Amount.Value);
                        op.Message = "Success calculate amount";
                        op.Data = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(calc, Formatting.None));
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "Hanya angka 0 diperbolehkan di ujung nominal";
                        op.Status = "failed";
                    }
                    
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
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
