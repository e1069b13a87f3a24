/*
 * Declares the WCF contract for promo banners and products. Each kind has an operation taking a
 * view entity plus three getters returning OutputModel: the top four active, all active, and all.
 */
using System.Data.Entity;
using System.Data.SqlClient;
using System.ServiceModel;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Sec;

namespace Talberex.Int.Script.Service
{
    [ServiceContract]
    public interface IMarketing
    {
        /// <summary>
        /// Takes a view row and returns nothing; promoProductModel does the same for products.
        /// </summary>
        [OperationContract]
        void promoBannerModel(vw_Promo_Banner c);

        [OperationContract]
        OutputModel getTop4ActivePromoBanner();

        [OperationContract]
        OutputModel getAllActivePromoBanner();

        [OperationContract]
        OutputModel getAllPromoBanner();

        [OperationContract]
        void promoProductModel(vw_Promo_Product c);

        [OperationContract]
        OutputModel getTop4ActivePromoProduct();

        [OperationContract]
        OutputModel getAllActivePromoProduct();

        [OperationContract]
        OutputModel getAllPromoProduct();
    }
}
