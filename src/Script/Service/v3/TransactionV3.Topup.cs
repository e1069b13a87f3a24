/*
 * Creates a top-up request from an encrypted JSON payload. It decrypts and deserializes the
 * record, then rejects it if the amount is over the user's cap or the timing check flags the user;
 * otherwise it creates a parent transaction. One branch on payment type picks the calculator that
 * sets amounts, fees, unique code and totals, and a second branch on payment type sets account
 * details and expiry. The top-up and geolocation rows are saved in one SaveChanges call, then the
 * view row is read back, payment instructions are attached, and the result is encrypted for the
 * caller.
 */
using Newtonsoft.Json;
using Talberex.Int.Model.Service;
using Talberex.Sec;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        public OutputModel createTransactionTopup(string data)
        {
            try
            {
                // Null or empty input fails before any decryption or database work.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // Decryption must come before deserialization. A decrypt failure or malformed JSON
                // throws and ends in the catch block with status "error".
                data = Secure.DecryptAPP(data);

                tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(data);
                // The geolocation is decoded from the payload's Hash before any checks run, but it
                // is only saved if a parent transaction is created.
                tblT_Transaction_Geolocation geo = decodeGeo(top.Hash);

                // The cap depends on whether the user is verified, so the same amount can pass for
                // one user and fail for another.
                double maxTopupAmount = Utils.getMaxBalance(Utils.checkVerifiedUser(top.UserID));

                // If Amount is null, this comparison is false and the request passes. The later
                // .Value read then throws into the catch block.
                if (top.Amount > maxTopupAmount)
                {
                    op.Status = "failed";
                    // The id-ID culture uses dots for thousands and a comma for decimals, so
                    // 5000000 formats as 5.000.000,00.
                    op.Message = "Maksimal jumlah topup adalah IDR " + String.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", maxTopupAmount).Replace("Rp", "Rp ");
                    op.Data = null;
                    return op;
                }

                // When the timing check trips, fraudDetected runs first and the method returns
                // before any transaction or top-up row exists.
                if (checkTimeTransaction(top.UserID))
                {
                    fraudDetected(top.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;
                    return op;
                }

                // The product is found by its name "Topup". If no row matches, reading ProductID
                // throws into the catch block.
                tblM_Product product = db.tblM_Product.Where(p => p.Product == "Topup").FirstOrDefault();
                tblT_Transaction transaction = createTransaction(top.UserID, product.ProductID);
                if (transaction != null)
                {
                    top.ID = Guid.NewGuid().ToString();
                    // The number comes from a database sequence and is padded to seven digits, so
                    // 42 becomes TUP-0000042. Longer numbers are kept in full.
                    top.TopupID = "TUP-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TopupID").Single().ToString("0000000");
                    top.TransactionID = transaction.TransactionID;
                    top.Status = "created";
                    top.isPaid = 0;
                    top.isActive = 1;

                    // The type is lowercased so it can be compared with the lowercase literals
                    // below. An unknown PaymentTypeID gives null, and ToLower then throws.
                    string paymentType = db.tblM_Payment_Type.Where(p => p.PaymentTypeID == top.PaymentTypeID).Select(p => p.Type).FirstOrDefault().ToLower();

                    // This first chain picks only the calculator; account details are set by the
                    // second chain further down. Any type not named here uses the general
                    // remittance calculation.
                    if (paymentType == "cash deposit machine")
                    {
                        // The first exchange row is used. Its Rate supplies the stored rate, and
                        // its ID becomes the top-up's RemittanceID.
                        tblM_Crypto_Exchange crypto = db.tblM_Crypto_Exchange.FirstOrDefault();
                        crypto.Rate = db.tblM_Crypto_Exchange_Rate.Where(p => p.CryptoExchangeID == crypto.ID).FirstOrDefault();
                        crypto.Fee = db.tblM_Crypto_Exchange_Fee.Where(p => p.CryptoExchangeID == crypto.ID).FirstOrDefault();

                        CryptoExchangeAmountCalculateModel calculate = tup.calculateAmountCryptoExchangeInt(top.Amount.Value);

                        top.AmoutCurrency = calculate.AmoutCurrency;
                        // Amount is replaced by the converted value after the raw amount has been
                        // passed to the calculator. Amount, AdminFee, UniqCode and Total are
                        // mirrored onto the parent transaction so both records agree.
                        top.Amount = calculate.AmountConversion;
                        transaction.Amount = top.Amount;
                        top.AdminFeeCurrency = calculate.AdminFeeCurrency;
                        top.AdminFee = calculate.AdminFee;
                        transaction.AdminFee = top.AdminFee;
                        top.UniqCodeCurrency = calculate.UniqCodeCurrency;
                        top.UniqCode = calculate.UniqCode;
                        transaction.UniqCode = top.UniqCode;
                        top.RateCurrency = crypto.Rate.RateCurrency;
                        top.Rate = crypto.Rate.Rate;
                        top.TotalCurrency = calculate.TotalCurrency;
                        top.Total = calculate.Total;
                        transaction.Total = top.Total;
                        top.TotalDestinationCurrency = calculate.TotalDestinationCurrency;
                        top.TotalDestination = calculate.TotalDestination;
                        top.RemittanceID = crypto.ID;
                    }
                    else if (paymentType == "gold exchange")
                    {
                        // The remittance row is chosen by a fixed country pair. Its rate, not the
                        // calculator's, is stored on the top-up.
                        tblM_Remittance remit = db.tblM_Remittance.Where(p => p.FromCountryID == 133 && p.ToCountryID == 103).FirstOrDefault();
                        remit.Rate = db.tblM_Remittance_Rate.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();
                        remit.Fee = db.tblM_Remittance_Fee.Where(p => p.RemittanceID == remit.ID).FirstOrDefault();

                        GoldExchangeAmountCalculateModel calculate = tup.calculateAmountGoldExchangeInt(top.Amount.Value);

                        top.AmoutCurrency = calculate.AmoutCurrency;
                        top.Amount = calculate.Amount;
                        transaction.Amount = top.Amount;
                        top.AdminFeeCurrency = calculate.AdminFeeCurrency;
                        top.AdminFee = calculate.AdminFee;
                        transaction.AdminFee = top.AdminFee;
                        top.UniqCodeCurrency = calculate.UniqCodeCurrency;
                        top.UniqCode = calculate.UniqCode;
                        transaction.UniqCode = top.UniqCode;
                        top.RateCurrency = remit.Rate.RateCurrency;
                        top.Rate = remit.Rate.Rate;
                        top.TotalCurrency = calculate.TotalCurrency;
                        top.Total = calculate.Total;
                        transaction.Total = top.Total;
                        top.TotalDestinationCurrency = calculate.TotalDestinationCurrency;
                        top.TotalDestination = calculate.TotalDestination;
                        // Gold details go into Param1 to Param4 as strings. The second chain's
                        // gold exchange branch writes only the payment method, account and expiry
                        // fields, so these values are kept.
                        top.Param1 = calculate.WeighUnit;
                        top.Param2 = calculate.Weigh.ToString();
                        top.Param3 = calculate.SellPrice.ToString();
                        top.Param4 = calculate.BuyPrice.ToString();
                        top.RemittanceID = remit.ID;
                    }
                    else
                    {
                        // The general path uses the RemittanceID sent by the client and takes the
                        // rate and rate currency from the calculation result.
                        RemittanceAmountCalculateModel calculate = tup.calculateAmountInt(top.RemittanceID, top.Amount.Value);

                        top.AmoutCurrency = calculate.AmoutCurrency;
                        top.Amount = calculate.Amount;
                        transaction.Amount = top.Amount;
                        top.AdminFeeCurrency = calculate.AdminFeeCurrency;
                        top.AdminFee = calculate.AdminFee;
                        transaction.AdminFee = top.AdminFee;
                        top.UniqCodeCurrency = calculate.UniqCodeCurrency;
                        top.UniqCode = calculate.UniqCode;
                        transaction.UniqCode = top.UniqCode;
                        top.RateCurrency = calculate.RateCurrency;
                        top.Rate = calculate.Rate;
                        top.TotalCurrency = calculate.TotalCurrency;
                        top.Total = calculate.Total;
                        transaction.Total = top.Total;
                        top.TotalDestinationCurrency = calculate.TotalDestinationCurrency;
                        top.TotalDestination = calculate.TotalDestination;
                    }

                    // This runs after every calculator branch, so the transaction always gets the
                    // amount currency that was just calculated.
                    transaction.PaymentMethodParam1 = top.AmoutCurrency;
                    // DateCreated must be set before the second chain, because the bank transfer
                    // and gold exchange branches compute expiry from it.
                    top.DateCreated = DateTime.Now;
                    top.DateModified = DateTime.Now;

                    // The talberex mitra, gold exchange and cash deposit machine branches find the
                    // method by PaymentTypeID and overwrite PaymentMethodID. The other branches
                    // use the PaymentMethodID sent by the client. A type matching no branch leaves
                    // PaymentMethod unset.
                    if (paymentType == "talberex mitra")
                    {
                        tblM_Payment_Method paymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentTypeID == top.PaymentTypeID).FirstOrDefault();
                        top.PaymentMethod = paymentMethod;
                        top.PaymentMethodID = paymentMethod.PaymentMethodID;
                        // The user must have a virtual account row; if not, reading VANumber
                        // throws into the catch block.
                        tblM_User_VA userVA = db.tblM_User_VA.Where(p => p.UserID == top.UserID).FirstOrDefault();
                        top.AccountNumber = userVA.VANumber;
                        top.AccountHolder = userVA.VAAccountHolder;
                        // The expiry is the current time plus the method's MaxTimeGiven hours; for
                        // example, 24 gives the same time the next day.
                        top.DateExpired = DateTime.Now.AddHours(paymentMethod.MaxTimeGiven.Value);
                    }
                    else if (paymentType == "remittance company")
                    {
                        tblM_Payment_Method paymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentMethodID == top.PaymentMethodID).FirstOrDefault();
                        top.PaymentMethod = paymentMethod;
                        tblM_User_VA userVA = db.tblM_User_VA.Where(p => p.UserID == top.UserID).FirstOrDefault();
                        top.AccountNumber = userVA.VANumber;
                        top.AccountHolder = userVA.VAAccountHolder;
                        top.DateExpired = DateTime.Now.AddHours(paymentMethod.MaxTimeGiven.Value);
                    }
                    else if (paymentType == "bank transfer")
                    {
                        tblM_Payment_Method paymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentMethodID == top.PaymentMethodID).FirstOrDefault();
                        top.PaymentMethod = paymentMethod;
                        // For bank transfer, the destination account comes from the payment
                        // method's Param1 and Param2, not from the user.
                        top.AccountNumber = paymentMethod.Param1;
                        top.AccountHolder = paymentMethod.Param2;
                        top.DateExpired = getExpirationBankTransfer(top.DateCreated.Value);
                        transaction.DateExpired = top.DateExpired;
                        top.Param4 = "9010014320";
                        // Dropping the four-character prefix leaves the padded sequence, so
                        // TUP-0000042 gives Q0000042.
                        top.Param5 = "Q" + top.TopupID.Substring(4);
                    }
                    else if (paymentType == "virtual account")
                    {
                        tblM_Payment_Method paymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentMethodID == top.PaymentMethodID).FirstOrDefault();
                        top.PaymentMethod = paymentMethod;
                        tblM_User_VA userVA = db.tblM_User_VA.Where(p => p.UserID == top.UserID).FirstOrDefault();
                        top.AccountNumber = userVA.VANumber;
                        top.AccountHolder = userVA.VAAccountHolder;
                        top.DateExpired = DateTime.Now.AddHours(paymentMethod.MaxTimeGiven.Value);
                    }
                    else if (paymentType == "gold exchange")
                    {
                        tblM_Payment_Method paymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentTypeID == top.PaymentTypeID).FirstOrDefault();
                        top.PaymentMethod = paymentMethod;
                        top.PaymentMethodID = paymentMethod.PaymentMethodID;
                        top.AccountNumber = paymentMethod.Param1;
                        top.AccountHolder = paymentMethod.Param2;
                        top.DateExpired = getExpirationBankTransfer(top.DateCreated.Value);
                        transaction.DateExpired = top.DateExpired;
                    }
                    else if (paymentType == "cash deposit machine")
                    {
                        tblM_Payment_Method paymentMethod = db.tblM_Payment_Method.Where(p => p.PaymentTypeID == top.PaymentTypeID).FirstOrDefault();
                        top.PaymentMethod = paymentMethod;
                        top.PaymentMethodID = paymentMethod.PaymentMethodID;
                        top.AccountNumber = paymentMethod.Param1;
                        top.AccountHolder = paymentMethod.Param2;
                        top.DateExpired = DateTime.Now.AddHours(paymentMethod.MaxTimeGiven.Value);
                        transaction.DateExpired = top.DateExpired;
                    }

                    // This is copied after the second chain so the transaction gets any
                    // PaymentMethodID that the chain overwrote.
                    transaction.PaymentMethodID = top.PaymentMethodID;
                    db.tblT_Transaction_Topup.Add(top);

                    // The geolocation row is linked to the new transaction, so it is only written
                    // on this success path.
                    geo.TransactionID = transaction.TransactionID;
                    geo.DateCreated = DateTime.Now;
                    db.tblT_Transaction_Geolocation.Add(geo);

                    // One SaveChanges call writes the added top-up and geolocation rows together.
                    db.SaveChanges();

                    // The view is queried after saving so it returns the stored row with its
                    // joined columns. If nothing matches, setting PaymentMethod throws.
                    vw_Transaction_Topup suc = db.vw_Transaction_Topup.Where(p => p.TopupID == top.TopupID).FirstOrDefault();
                    suc.PaymentMethod = top.PaymentMethod;
                    // HowToPay starts as a fresh list, so instructions are built only from the
                    // queries below.
                    suc.PaymentMethod.HowToPay = new List<tblM_Payment_Method_Instruction_Header>();
                    List<tblM_Payment_Method_Instruction_Header> headers = db.tblM_Payment_Method_Instruction_Header.Where(p => p.PaymentMethodID == suc.PaymentMethodID).ToList<tblM_Payment_Method_Instruction_Header>();

                    if (headers.Count > 0)
                    {
                        for (int i = 0; i < headers.Count; i++)
                        {
                            tblM_Payment_Method_Instruction_Header header = new tblM_Payment_Method_Instruction_Header();
                            header = headers[i];
                            // The ID is copied into a local so the query below captures a plain
                            // value.
                            long idHeader = headers[i].HeaderID;
                            header.Instruction = new List<tblM_Payment_Method_Instruction_Text>();
                            List<tblM_Payment_Method_Instruction_Text> instructions = db.tblM_Payment_Method_Instruction_Text.Where(p => p.HeaderID == idHeader).ToList<tblM_Payment_Method_Instruction_Text>();

                            // Instruction texts are added in the order the query returns them.
                            for (int x = 0; x < instructions.Count; x++)
                            {
                                header.Instruction.Add(instructions[x]);
                            }

                            suc.PaymentMethod.HowToPay.Add(header);
                        }
                    }

                    op.Status = "success";
                    // The response is serialized and encrypted the same way the request arrived.
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(suc));
                    op.Message = "Success created your topup request.";
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Failed created your topup request.";
                    op.Data = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including null lookups above, becomes status "error" with the
                // exception's own message.
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }

        /// <summary>
        /// Picks a payment deadline from the hour of dateCreated. From 9:00 to 15:59 it returns
        /// 16:00 today, before 9:00 it returns 9:00 today, and from 16:00 on it returns 9:00
        /// tomorrow. For example, 10:30 gives 16:00, 07:15 gives 09:00 and 18:00 gives 09:00 the
        /// next day. The date part comes from DateTime.Today; only the hour of dateCreated is read.
        /// </summary>
        private DateTime getExpirationBankTransfer(DateTime dateCreated)
        {
            // This starting value is always replaced by one of the three branches.
            DateTime dateExpired = new DateTime();
            if (dateCreated.Hour >= 9 && dateCreated.Hour < 16)
            {
                dateExpired = DateTime.Today.AddHours(16);
            }
            else if (dateCreated.Hour < 9)
            {
                dateExpired = DateTime.Today.AddHours(9);
            }
            else
            {
                dateExpired = DateTime.Today.AddDays(1).AddHours(9);
            }

            return dateExpired;
        }
    }
}
