/*
 * Reads promo banners and promo products from two database views and returns them as JSON through
 * a shared OutputModel. Each view has three reads: up to four active rows, all active rows, and
 * every row regardless of isActive. Every read has the same shape: query, serialize the list with
 * Newtonsoft.Json when it has items, otherwise report failed, and turn any exception into an error
 * status carrying its message. The entity context and the OutputModel are instance fields, so
 * calls on one Marketing object share them.
 */
namespace Talberex.Int.Script.Service
{
    using Talberex.Int.Model.Service;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Talberex.Int.Model;
    using Newtonsoft.Json;
    using Talberex.Sec;
    using System.Data.SqlClient;

    public class Marketing : IMarketing
    {
        /// <summary>
        /// One context per Marketing instance. Each method runs its query through it with ToList,
        /// so the rows come from the database at the moment of that call.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Each method returns this same object as it is. Message and Status are overwritten on
        /// every call but Data only on success, so a failed call made after a successful one still
        /// carries the earlier JSON.
        /// </summary>
        OutputModel op = new OutputModel();

        public void promoBannerModel(vw_Promo_Banner c)
        {

        }

        public void promoProductModel(vw_Promo_Product c)
        {

        }

        public OutputModel getTop4ActivePromoBanner()
        {
            try
            {
                // Take(4) runs without any ordering, so which four active banners come back
                // depends on the order the database yields. Fewer than four, even one, still
                // counts as success.
                List<vw_Promo_Banner> list = db.vw_Promo_Banner.Where(p => p.isActive == Flag.ACTIVE).Take(4).ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get 4 active promo banners";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No active promo banners.";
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

        public OutputModel getAllActivePromoBanner()
        {
            try
            {
                // Uses the same isActive filter as the top-four read but has no limit on the
                // number of rows.
                List<vw_Promo_Banner> list = db.vw_Promo_Banner.Where(p => p.isActive == Flag.ACTIVE).ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get all active promo banners";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No active promo banners.";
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

        public OutputModel getAllPromoBanner()
        {
            try
            {
                // There is no filter here, so inactive banners are included, and the messages
                // leave out the word active to match.
                List<vw_Promo_Banner> list = db.vw_Promo_Banner.ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get all promo banners";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No promo banners.";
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

        public OutputModel getTop4ActivePromoProduct()
        {
            try
            {
                // As with banners, the four products are taken without ordering. A view with three
                // active products returns all three with status success.
                List<vw_Promo_Product> list = db.vw_Promo_Product.Where(p => p.isActive == Flag.ACTIVE).Take(4).ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get 4 active promo products";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No active promo products.";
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

        public OutputModel getAllActivePromoProduct()
        {
            try
            {
                List<vw_Promo_Product> list = db.vw_Promo_Product.Where(p => p.isActive == Flag.ACTIVE).ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get all active promo products";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No active promo products.";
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

        public OutputModel getAllPromoProduct()
        {
            try
            {
                // Returns inactive products too. An empty view gives failed and leaves Data
                // untouched.
                List<vw_Promo_Product> list = db.vw_Promo_Product.ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get all promo products";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No promo products.";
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
