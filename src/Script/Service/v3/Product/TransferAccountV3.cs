/*
 * Looks up data for transferring to another account: the admin fee of the active transfer product,
 * the active transfer categories, and a recipient found by phone number. Each public method fills
 * one shared OutputModel with Status, Message and Data, where Data is JSON serialized and then
 * passed through Secure.EncryptAPP. getUserByPhone decrypts and deserializes its input, normalizes
 * the phone with formatPhone, and then queries users. Exceptions are caught and returned as status
 * "error" with the exception message.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Sec;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Talberex.Int.Script.Service.v3.Product
{
    public class TransferAccountV3 : ITransferAccountV3
    {
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// One OutputModel per instance, shared by every method; each call sets fields on it and
        /// returns this same object.
        /// </summary>
        private OutputModel op = new OutputModel();
        public OutputModel getAdminFee()
        {
            try
            {
                // ToUpper makes the match ignore the case of the stored product name; only active
                // products count, and the first match wins.
                var check = db.tblM_Product.Where(p => p.Product.ToUpper() == "TRANSFER ACCOUNT" && p.isActive == 1).FirstOrDefault();
                if (check != null)
                {
                    op.Message = "Success get admin fee";
                    // If the product has no fee row, SerializeObject(null) gives the text "null",
                    // which is encrypted and still reported as success.
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(db.tblM_Product_AdminFee.Where(p => p.ProductID == check.ProductID).FirstOrDefault()));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No admin fee found.";
                    op.Status = "failed";
                }
            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        public OutputModel getCategory()
        {
            try
            {
                // Active categories come back oldest first; an empty list still takes the success
                // branch and is sent as an encrypted empty JSON array.
                var categories = db.tblM_Product_Transfer_Category.Where(p => p.isActive == 1).OrderBy(p => p.DateCreated).ToList();
                if (categories != null)
                {
                    op.Message = "Success get category";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(categories));
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No admin fee found.";
                    op.Status = "failed";
                }
            }
            catch(Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Prefixes the calling code and drops one leading '0', e.g. cc "62", ph "08123" gives
        /// "628123"; an empty ph throws at ph[0].
        /// </summary>
        private string formatPhone(string cc, string ph)
        {
            string hasil = cc;
            int start = 0;
            var zero = ph[0]; // ACCESS ZERO CHARACTER
            if (zero == '0') { start = 1; }

            for (int i = start; i < ph.Length; i++)
            {
                hasil += ph[i].ToString();
            }
            return hasil;
        }

        public OutputModel getUserByPhone(string ss)
        {
            try
            {
                if (string.IsNullOrEmpty(ss))
                {
                    op.Status = "failed";
                    op.Message = "General error";
                    op.Data = null;
                    return op;
                }
                // The input is encrypted JSON of a vw_User, giving CallingCode, Phone and the
                // caller's UserID.
                ss = Secure.DecryptAPP(ss);

                var request = JsonConvert.DeserializeObject<vw_User>(ss);
                var phone = formatPhone(request.CallingCode, request.Phone);

                var check = db.vw_User.Where(p => p.Phone == phone && p.isActive == 1 && p.isVerified == 1).FirstOrDefault();
                if (check != null)
                {
                    // A match on the caller's own UserID is refused; the message says you cannot
                    // transfer to your own account.
                    if (check.UserID == request.UserID)
                    {
                        op.Message = "Anda tidak bisa melakukan transfer ke akun Anda sendiri";
                        op.Data = null;
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = "Success get user data";
                        op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(check));
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = "Nomor HP tidak terdaftar";
                    op.Data = null;
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                // Decryption, deserialization and empty-phone failures end here, and Data keeps
                // its earlier value.
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
