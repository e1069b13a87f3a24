/*
 * Reads promo banners and promo products from the vw_Promo_Banner and vw_Promo_Product views and
 * returns them as app-encrypted JSON. Each kind has three queries: up to four active rows, all
 * active rows, and all rows whatever their active flag. No method takes input; each fills the
 * instance's shared OutputModel with SUCCESS and data when at least one row comes back, FAILED
 * when none do, and ERROR with the exception text if anything throws. promoBannerModel and
 * promoProductModel have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.ServiceModel;
using System.Web;
using Newtonsoft.Json;
using Talberex.Sec;
using Talberex.Int.Model.Service;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Service.v3
{
    public class MarketingV3 : IMarketingV3
    {
        /// <summary>
        /// Created with the instance; these methods only read from it and never call SaveChanges.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// One OutputModel per instance; the FAILED branches set only Message and Status, so Data
        /// from an earlier success on the same instance stays in place.
        /// </summary>
        OutputModel op = new OutputModel();

        public void promoBannerModel(vw_Promo_Banner banner)
        {

        }

        public void promoProductModel(vw_Promo_Product product)
        {

        }

        public OutputModel getTop4ActivePromoBanner()
        {
            try
            {
                // Take(4) is applied without any ordering, so which four rows come back is up to
                // the database; for example, six active banners yield four of them in no fixed
                // order.
                List<vw_Promo_Banner> banners = db.vw_Promo_Banner.Where(p => p.isActive == Flag.ACTIVE).Take(4).ToList();

                // The count here is between 0 and 4; any non-zero count, even a single banner,
                // counts as success.
                if (banners.Count > 0)
                {
                    op.Message = "Success get 4 active promo banners";
                    // The view rows are serialized as they come from the database and then
                    // encrypted with Secure.EncryptAPP.
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(banners, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No active promo banners.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        public OutputModel getAllActivePromoBanner()
        {
            try
            {
                // Same filter as the top-four query but with no row limit.
                List<vw_Promo_Banner> banners = db.vw_Promo_Banner.Where(p => p.isActive == Flag.ACTIVE).ToList();

                if (banners.Count > 0)
                {
                    op.Message = "Success get all active promo banners";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(banners, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No active promo banners.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        public OutputModel getAllPromoBanner()
        {
            try
            {
                // No isActive filter, so inactive banners are included; an empty view gives "No
                // promo banners." rather than the active-only message.
                List<vw_Promo_Banner> banners = db.vw_Promo_Banner.ToList();

                if (banners.Count > 0)
                {
                    op.Message = "Success get all promo banners";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(banners, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No promo banners.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        public OutputModel getTop4ActivePromoProduct()
        {
            try
            {
                // Works like getTop4ActivePromoBanner: at most four active products, with no
                // ordering applied before Take.
                List<vw_Promo_Product> products = db.vw_Promo_Product.Where(p => p.isActive == Flag.ACTIVE).Take(4).ToList();

                if (products.Count > 0)
                {
                    op.Message = "Success get 4 active promo products";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(products, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No active promo products.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        public OutputModel getAllActivePromoProduct()
        {
            try
            {
                // Returns every active product with no limit and no ordering.
                List<vw_Promo_Product> products = db.vw_Promo_Product.Where(p => p.isActive == Flag.ACTIVE).ToList();

                if (products.Count > 0)
                {
                    op.Message = "Success get all active promo products";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(products, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No active promo products.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        public OutputModel getAllPromoProduct()
        {
            try
            {
                // Includes inactive products as well; the result is FAILED only when the view has
                // no rows at all.
                List<vw_Promo_Product> products = db.vw_Promo_Product.ToList();

                if (products.Count > 0)
                {
                    op.Message = "Success get all promo products";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(products, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No promo products.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                // Query or serialization exceptions are reported here with ERROR status; Data
                // keeps any earlier value.
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }
    }
}
