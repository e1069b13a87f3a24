/*
 * Lists the active rows of the vw_Product_Topup view as JSON through a shared OutputModel. It
 * reports 'failed' when no row is active and 'error' with the exception message when the query
 * throws.
 */
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Newtonsoft.Json;
using Talberex.Int.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Talberex.Int;
using Talberex.Int.Model;
using Talberex.Int.Script.PPOB;

namespace Talberex.Int.Script.Service.Product
{
    public class Topup : ITopup
    {
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

        OutputModel op = new OutputModel();
        public void viewProductTopupModel(vw_Product_Topup r) { }
        /// <summary>
        /// Returns all active rows of vw_Product_Topup. op is shared and never reset, so a 'failed'
        /// result keeps the Data of any earlier call on the same instance.
        /// </summary>
        public OutputModel getTransferCountryAvailable()
        {
            try
            {
                List<vw_Product_Topup> l = db.vw_Product_Topup.Where(p => p.isActive == 1).ToList();
                if (l.Count > 0)
                {
                    op.Message = "Success get topup country available list";
                    op.Data = JsonConvert.SerializeObject(l);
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
    }
}
