/*
 * Turns an encrypted transfer request into a stored balance transfer for a user. Each public
 * method decrypts and parses the request, then checks in order: the password carried in the
 * decoded geolocation hash, the transaction timing, the per-bank amount limits and the monthly
 * limit. It then deducts amount plus admin fee from the encrypted balance. When the result is not
 * negative it saves, calls createTransaction, fills the transfer and geolocation rows, saves again
 * and calls ba.addSettlement. Every result goes back through the shared op field.
 * createTransactionTransfer and createTransactionTransferPIN run the same steps in the same order.
 */
using System;
using System.Linq;
using System.Transactions;
using Newtonsoft.Json;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.Service.v3;
using Talberex.Sec;

namespace Talberex.Int.Script.Service.v3
{
    public partial class TransactionV3 : ITransactionV3
    {
        /// <summary>
        /// Returns op with Status "failed" for a rejected request, "success" with encrypted Data
        /// for a created transfer, and "error" with the exception message when any step throws. The
        /// same op instance is filled and returned on every path.
        /// </summary>
        public OutputModel createTransactionTransfer(string data)
        {
            try
            {
                // A null or empty payload stops here, before DecryptAPP is called.
                if (data == null || data == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                // The payload is decrypted first and only then parsed as JSON. The parsed object
                // is itself the row added later, once ID, status and totals are set on it.
                data = Secure.DecryptAPP(data);
                var trf = Newtonsoft.Json.JsonConvert.DeserializeObject<tblT_Transaction_Transfer>(data);
                
                // decodeGeo turns the request's Hash into the geolocation row. Its PW value feeds
                // the password check below, and the same row is stored once a transaction exists.
                var geoloc = decodeGeo(trf.Hash);
                // FirstOrDefault leaves benef null when no beneficiary matches. The checks below
                // read it only once the amount exceeds 25,000,000, so a missing beneficiary then
                // throws and lands in the catch.
                var benef = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == trf.BeneficiaryID).FirstOrDefault();

                // The password is checked before the timing check, so a wrong password returns
                // without calling fraudDetected.
                if (checkPassword(trf.UserID, geoloc.PW) == false)
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                // When checkTimeTransaction returns true, fraudDetected is called for the user and
                // the message tells them to contact the admin. No balance is read or changed.
                if (checkTimeTransaction(trf.UserID) == true)
                {
                    fraudDetected(trf.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;

                    return op;
                }



                // Amounts below 10,000 are refused; for example 9,999 fails here while 10,000
                // passes on.
                if (trf.Amount < 10000)
                {

                    op.Status = "failed";
                    op.Message = "Minimal jumlah transfer adalah Rp. 10.000";
                    op.Data = null;

                    return op;
                }

                // The ceiling depends on the beneficiary bank code: "bri" allows up to 100,000,000
                // and any other code up to 25,000,000. For example, 50,000,000 to "bri" passes
                // both checks, while the same amount to another code fails the next one. The
                // comparison is exact, so "BRI" counts as another bank.
                if (trf.Amount > 100000000 && benef.BankCode=="bri")
                {

                    op.Status = "failed";
                    op.Message = "Maksimal jumlah transfer ke "+ benef.BankName + " adalah Rp. 100.000.000";
                    op.Data = null;

                    return op;
                }

                if (trf.Amount > 25000000 && benef.BankCode != "bri")
                {

                    op.Status = "failed";
                    op.Message = "Maksimal jumlah transfer ke " + benef.BankName + " adalah Rp. 25.000.000";
                    op.Data = null;

                    return op;
                }

                //Check Transaction Limit
                if (checkTransactionLimit(trf.UserID) == false)
                {
                    var limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                    var kyc = db.tblM_User_KYC.Where(p => p.UserID == trf.UserID && p.isApproved==1).FirstOrDefault();

                    // Without a KYC row where isApproved is 1, the message quotes the Normal
                    // limits and asks the user to finish KYC. With one, it quotes the Premium
                    // MaxTransaction and asks them to wait for next month. Either way the request
                    // stops at the return below.
                    if (kyc == null)
                    {
                        op.Status = "failed";
                        // The id-ID culture groups digits with dots, so a limit of 20000000 shows
                        // as 20.000.000 followed by the culture's decimal part.
                        op.Message = "Anda hanya diperbolehkan melakukan "+limitNormal.MaxTransactionInTotal+" transaksi atau tidak lebih dari IDR " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitNormal.MaxTransaction).Replace("Rp","") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                //Searching ID TRansfer
                var type = db.tblM_Product.Where(p => p.Product == "Transfer").FirstOrDefault();

                var adminfee = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();

                double? af;

                // isPromo == 1 picks PromoAdminFee and any other value picks AdminFee. The same
                // rule is applied again when the fee is copied onto the transfer and transaction
                // rows, so af and the stored fee match.
                if (adminfee.isPromo == 1)
                {
                    af = adminfee.PromoAdminFee.Value;
                }
                else
                {
                    af = adminfee.AdminFee.Value;
                }

                
                //Minus balance
                var bal = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();

                // Balance and hold balance are stored encrypted and are decrypted to double here.
                // These pre-deduction values are later handed to ba.addSettlement.
                var previous_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance));
                var previous_hold_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.BalanceHold));

                // The new balance is the old balance minus the amount minus the fee. With 200,000
                // stored, a 150,000 transfer and a 6,500 fee, it becomes 43,500, which is
                // encrypted back onto the row.
                var minus_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance)) - trf.Amount.Value;

                var hold_balance = minus_balance - af.Value;

                bal.Balance = Talberex.Sec.Secure.EncryptDB(hold_balance.ToString());

                // current_balance is read back from the encrypted string just written, so it
                // reflects the ToString and Parse round trip.
                var current_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance));

                bal.DateModified = DateTime.Now;

                // A negative result, such as 100,000 - 150,000 - 6,500, gives the "not enough"
                // failure, and this branch calls no SaveChanges.
                if (float.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance)) < 0)
                {

                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    // The deducted balance is saved before createTransaction is called, so the
                    // deduction is already persisted when the transaction is requested.
                    db.SaveChanges();

                    var send_trans = createTransaction(trf.UserID, type.ProductID);

                    if (send_trans != null)
                    {
                        trf.ID = Guid.NewGuid().ToString();
                        // The transfer number takes the next value of the database sequence
                        // seq_TransferID, padded to seven digits: 42 becomes "TRF-0000042", and
                        // longer values print in full.
                        trf.TransferID = "TRF-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferID").Single().ToString("0000000");
                        trf.TransactionID = send_trans.TransactionID;
                        trf.BeneficiaryID = trf.BeneficiaryID;
                        // Status, amount, fee, unique code and total are mirrored onto send_trans
                        // so both rows agree.
                        trf.Status = "on process";
                        send_trans.Status = trf.Status;
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        send_trans.Amount = trf.Amount;
                        if (adminfee.isPromo == 1)
                        {
                            trf.AdminFee = adminfee.PromoAdminFee;
                            send_trans.AdminFee = adminfee.PromoAdminFee;
                        }
                        else
                        {
                            trf.AdminFee = adminfee.AdminFee;
                            send_trans.AdminFee = adminfee.AdminFee;
                        }

                        trf.UniqCode = 0;
                        send_trans.UniqCode = trf.UniqCode;
                        // With UniqCode fixed at 0, Total is amount plus fee, for example 150,000
                        // + 6,500 = 156,500.
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        send_trans.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        // The payment method name is uppercased before comparing, so "Balance" or
                        // "balance" matches "BALANCE". With no match, the default value is
                        // assigned.
                        send_trans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        // The transfer and the geolocation row, now tied to the new TransactionID,
                        // are added and then written together by the next SaveChanges.
                        db.tblT_Transaction_Transfer.Add(trf);

                        geoloc.TransactionID = send_trans.TransactionID;
                        geoloc.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geoloc);

                        db.SaveChanges();

                        // Receives the new TransactionID, the balances before and after deduction,
                        // and the hold balance before it. It runs only after the transfer row is
                        // saved.
                        ba.addSettlement("", send_trans.TransactionID, previous_balance, current_balance, previous_hold_balance);

                        //Get Bank Account User
                        var user = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == trf.BeneficiaryID).FirstOrDefault();

                        // The response is read from vw_Transaction_Transfer by the new TransferID,
                        // serialized without indentation and encrypted with EncryptAPP.
                        var res = db.vw_Transaction_Transfer.Where(p => p.TransferID == trf.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(res, Formatting.None));

                    }

                    else
                    {
                        // Writes back the balance decrypted at the start, undoing the deduction
                        // saved above when createTransaction returned null.
                        bal.Balance = Talberex.Sec.Secure.EncryptDB(previous_balance.ToString());
                        db.SaveChanges();

                        op.Status = "failed";
                        op.Message = "Failed created your transfer request to that account.";
                        op.Data = null;
                    }



                }
            }
            catch (Exception ex)
            {
                // Any exception from decryption, parsing, a missing row or a save ends here, and
                // its message is returned as is with Status "error".
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }

        /// <summary>
        /// Runs the same validation, deduction and saving steps as createTransactionTransfer, with
        /// the same messages. A change to the rules in one is not picked up by the other.
        /// </summary>
        public OutputModel createTransactionTransferPIN(string data)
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

                data = Secure.DecryptAPP(data);
                var trf = Newtonsoft.Json.JsonConvert.DeserializeObject<tblT_Transaction_Transfer>(data);

                var geoloc = decodeGeo(trf.Hash);
                var benef = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == trf.BeneficiaryID).FirstOrDefault();

                // The order matches the other method: password, timing, amount limits, then the
                // monthly limit, so every rejection happens before any balance is read.
                if (checkPassword(trf.UserID, geoloc.PW) == false)
                {
                    op.Status = "failed";
                    op.Message = "Password yang Anda masukkan Salah";
                    op.Data = null;
                    return op;
                }

                if (checkTimeTransaction(trf.UserID) == true)
                {
                    fraudDetected(trf.UserID);

                    op.Status = "failed";
                    op.Message = "Silahkan menghubungi Admin";
                    op.Data = null;

                    return op;
                }



                if (trf.Amount < 10000)
                {

                    op.Status = "failed";
                    op.Message = "Minimal jumlah transfer adalah Rp. 10.000";
                    op.Data = null;

                    return op;
                }

                // The per-bank ceilings are the same and inclusive, so exactly 25,000,000 to a
                // code other than "bri" is allowed.
                if (trf.Amount > 100000000 && benef.BankCode == "bri")
                {

                    op.Status = "failed";
                    op.Message = "Maksimal jumlah transfer ke " + benef.BankName + " adalah Rp. 100.000.000";
                    op.Data = null;

                    return op;
                }

                if (trf.Amount > 25000000 && benef.BankCode != "bri")
                {

                    op.Status = "failed";
                    op.Message = "Maksimal jumlah transfer ke " + benef.BankName + " adalah Rp. 25.000.000";
                    op.Data = null;

                    return op;
                }

                //Check Transaction Limit
                if (checkTransactionLimit(trf.UserID) == false)
                {
                    var limitNormal = db.tblM_User_Balance_Limit.Where(p => p.Type == "Normal").FirstOrDefault();
                    var limitPremium = db.tblM_User_Balance_Limit.Where(p => p.Type == "Premium").FirstOrDefault();
                    var kyc = db.tblM_User_KYC.Where(p => p.UserID == trf.UserID && p.isApproved == 1).FirstOrDefault();

                    if (kyc == null)
                    {
                        op.Status = "failed";
                        op.Message = "Anda hanya diperbolehkan melakukan " + limitNormal.MaxTransactionInTotal + " transaksi atau tidak lebih dari IDR " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitNormal.MaxTransaction).Replace("Rp", "") + " per bulan. Silahkan selesaikan KYC terlebih dahulu umtuk melanjutkan transaksi";
                        op.Data = null;
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Anda sudah melebihi limit transaksi IDR " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", limitPremium.MaxTransaction).Replace("Rp", "") + " di bulan ini. Silahkan transaksi kembali di bulan berikutnya";
                        op.Data = null;
                    }

                    return op;
                }

                //Searching ID TRansfer
                var type = db.tblM_Product.Where(p => p.Product == "Transfer").FirstOrDefault();

                var adminfee = db.tblM_Product_AdminFee.Where(p => p.ProductID == type.ProductID).FirstOrDefault();

                double? af;

                if (adminfee.isPromo == 1)
                {
                    af = adminfee.PromoAdminFee.Value;
                }
                else
                {
                    af = adminfee.AdminFee.Value;
                }


                //Minus balance
                var bal = db.tblM_User_Balance.Where(p => p.UserID == trf.UserID).FirstOrDefault();

                var previous_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance));
                var previous_hold_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.BalanceHold));

                // Same arithmetic: the stored balance minus the amount minus the chosen fee,
                // re-encrypted onto the row before the sign check.
                var minus_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance)) - trf.Amount.Value;

                var hold_balance = minus_balance - af.Value;

                bal.Balance = Talberex.Sec.Secure.EncryptDB(hold_balance.ToString());

                var current_balance = double.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance));

                bal.DateModified = DateTime.Now;

                if (float.Parse(Talberex.Sec.Secure.DecryptDB(bal.Balance)) < 0)
                {

                    op.Status = "failed";
                    op.Message = "Your amount is not enough to do transfer";
                    op.Data = null;
                }
                else
                {
                    // Saving here persists the deduction. If createTransaction then returns null,
                    // the else branch below restores previous_balance.
                    db.SaveChanges();

                    var send_trans = createTransaction(trf.UserID, type.ProductID);

                    if (send_trans != null)
                    {
                        trf.ID = Guid.NewGuid().ToString();
                        // Draws the next value from seq_TransferID, the same sequence the other
                        // method uses.
                        trf.TransferID = "TRF-" + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_TransferID").Single().ToString("0000000");
                        trf.TransactionID = send_trans.TransactionID;
                        trf.BeneficiaryID = trf.BeneficiaryID;
                        trf.Status = "on process";
                        send_trans.Status = trf.Status;
                        trf.isPaid = 0;
                        trf.isActive = 1;
                        trf.Amount = trf.Amount;
                        send_trans.Amount = trf.Amount;
                        if (adminfee.isPromo == 1)
                        {
                            trf.AdminFee = adminfee.PromoAdminFee;
                            send_trans.AdminFee = adminfee.PromoAdminFee;
                        }
                        else
                        {
                            trf.AdminFee = adminfee.AdminFee;
                            send_trans.AdminFee = adminfee.AdminFee;
                        }

                        trf.UniqCode = 0;
                        send_trans.UniqCode = trf.UniqCode;
                        trf.Total = trf.Amount + trf.AdminFee + trf.UniqCode;
                        send_trans.Total = trf.Total;
                        trf.DateCreated = DateTime.Now;
                        trf.DateModified = DateTime.Now;
                        send_trans.PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name.ToUpper() == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault();

                        db.tblT_Transaction_Transfer.Add(trf);

                        geoloc.TransactionID = send_trans.TransactionID;
                        geoloc.DateCreated = DateTime.Now;
                        db.tblT_Transaction_Geolocation.Add(geoloc);

                        db.SaveChanges();

                        // Called after the second SaveChanges, with the same before and after
                        // figures as in the other method.
                        ba.addSettlement("", send_trans.TransactionID, previous_balance, current_balance, previous_hold_balance);

                        //Get Bank Account User
                        var user = db.vw_User_Beneficiary.Where(p => p.BeneficiaryID == trf.BeneficiaryID).FirstOrDefault();

                        var res = db.vw_Transaction_Transfer.Where(p => p.TransferID == trf.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success created your transfer request to that account.";
                        op.Data = Talberex.Sec.Secure.EncryptAPP(JsonConvert.SerializeObject(res, Formatting.None));

                    }

                    else
                    {
                        // Undoes the saved deduction by writing back the balance decrypted at the
                        // start.
                        bal.Balance = Talberex.Sec.Secure.EncryptDB(previous_balance.ToString());
                        db.SaveChanges();

                        op.Status = "failed";
                        op.Message = "Failed created your transfer request to that account.";
                        op.Data = null;
                    }



                }
            }
            catch (Exception ex)
            {
                // Any thrown exception ends here, with its message and Status "error".
                op.Status = "error";
                op.Message = ex.Message;
                op.Data = null;
            }

            return op;
        }
    }
}
