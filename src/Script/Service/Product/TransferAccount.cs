/*
 * Looks up the data an account-to-account transfer needs: the admin fee of the active product
 * whose name upper-cases to "TRANSFER ACCOUNT", the active transfer categories, and the active,
 * verified user a phone number belongs to. Each public method queries the shared context in db,
 * writes Message, Status and sometimes Data into the single OutputModel held in op, and returns
 * that same object. Fields a call does not set keep whatever an earlier call on this instance left
 * there. Exceptions are caught and reported as Status "error" with the exception message.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talberex.Int.Script.Service.Product
{
    public class TransferAccount : ITransferAccount
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        public void adminFeeModel(tblM_Product_AdminFee r) { }

        public OutputModel getAdminFee()
        {
            try
            {
                // The name match ignores letter case through ToUpper, and only rows with isActive
                // 1 qualify; if several match, the first one returned is used.
                tblM_Product check = db.tblM_Product.Where(p => p.Product.ToUpper() == "TRANSFER ACCOUNT" && p.isActive == 1).FirstOrDefault();
                if (check != null)
                {
                    op.Message = "Success get admin fee";
                    // Data holds the JSON of the first admin-fee row for that product, or JSON
                    // null when the product has none, while Status is still success.
                    op.Data = JsonConvert.SerializeObject(db.tblM_Product_AdminFee.Where(p => p.ProductID == check.ProductID).FirstOrDefault(),Formatting.None);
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

        public void categoryModel(tblM_Product_Transfer_Category r) { }

        public OutputModel getCategory()
        {
            try
            {
                // Categories come back oldest first by DateCreated; an empty result still
                // serializes as an empty JSON array with Status success.
                List<tblM_Product_Transfer_Category> l = db.tblM_Product_Transfer_Category.Where(p => p.isActive == 1).OrderBy(p => p.DateCreated).ToList();
                if (l != null)
                {
                    op.Message = "Success get category";
                    op.Data = JsonConvert.SerializeObject(l, Formatting.None);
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
        /// Joins the calling code and the local number, dropping at most one leading zero: cc "44"
        /// with ph "0712" or "712" both give "44712", while "00712" gives "440712". An empty ph
        /// throws on ph[0], which getUserByPhone reports as an error.
        /// </summary>
        private string formatPhone(string cc, string ph)
        {
            string full = cc;
            int val = 0;
            if (ph[0] == '0')
            {
                val = 1;
            }
            for (int i = val; i < ph.Length; i++)
            {
                full += ph[i].ToString();
            }

            return full;
        }

        public OutputModel getUserByPhone(vw_User use)
        {
            try
            {
                string phone = formatPhone(use.CallingCode, use.Phone);
                // The stored Phone must equal the combined form exactly, so a number stored
                // without the calling code or with its leading zero is not found.
                vw_User u = db.vw_User.Where(p => p.Phone == phone && p.isActive == 1 && p.isVerified == 1).FirstOrDefault();
                if(u != null)
                {
                    // The caller's own account is reported as failed, with Data cleared.
                    if(u.UserID == use.UserID)
                    {
                        op.Message = "Anda tidak bisa melakukan transfer ke akun Anda sendiri";
                        op.Data = null;
                        op.Status = "failed";
                    } else
                    {
                        op.Message = "Success get user data";
                        op.Data = JsonConvert.SerializeObject(u, Formatting.None);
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
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }
    }
}
