/*
 * Serves two top-up queries: the list of active top-up products, and a check of a requested amount
 * against the user's limit. Both write into one shared OutputModel and return it, so fields a call
 * does not set keep earlier values on a reused instance. checkAmountTopup decrypts its input with
 * Secure.DecryptAPP, reads a transaction from the JSON, and compares its Amount with the maximum
 * balance for the user's verification state.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Sec;

namespace Talberex.Int.Script.Service.v2.Product
{
    public class TopupV2:ITopupV2
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        #region function
        public void viewProductTopupModel(vw_Product_Topup r) {}
        #endregion

        /// <summary>
        /// Returns every active row of vw_Product_Topup as JSON; an empty result is reported as
        /// failed, not as an empty success.
        /// </summary>
        public OutputModel getTransferCountryAvailable()
        {
            try
            {
                var topupProducts = db.vw_Product_Topup.Where(p=>p.isActive == 1).ToList();
                if (topupProducts.Count > 0)
                {
                    op.Message = "Success get topup country available list";
                    op.Data = JsonConvert.SerializeObject(topupProducts);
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

        public OutputModel checkAmountTopup(string ss)
        {
            try
            {
                // Empty or null input returns at once with a generic message.
                if (ss == null || ss == "")
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }

                ss = Secure.DecryptAPP(ss);
                tblT_Transaction_Topup top = JsonConvert.DeserializeObject<tblT_Transaction_Topup>(ss);
                
                // The limit depends on whether the user is verified, as reported by
                // Utils.checkVerifiedUser.
                var maxTopup = Utils.getMaxBalance(Utils.checkVerifiedUser(top.UserID));
                
                // An amount equal to the limit passes; only amounts above it fail.
                if (top.Amount > maxTopup)
                {
                    op.Status = "failed";
                    // Amounts use Indonesian number formatting, so 1000000 is shown as
                    // 1.000.000,00.
                    op.Message = "Maksimal jumlah topup adalah Rp. " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", maxTopup).Replace("Rp", "Rp ");
                    op.Data = null;
                    return op;
                }
                
                // Data is not cleared on success and keeps any earlier value.
                op.Message = "Bisa lanjut topup denan nominal Rp. " + string.Format(new System.Globalization.CultureInfo("id-ID"), "{0:n}", top.Amount).Replace("Rp", "Rp ");
                op.Status = "success";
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
