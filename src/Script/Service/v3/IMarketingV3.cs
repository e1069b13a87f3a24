/*
 * Declares a WCF contract that lists promo banners and promo products. Every operation takes no
 * arguments and returns OutputModel.
 */
namespace Talberex.Int.Script.Service.v3 {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface IMarketingV3 {
        // Promo Banner
        [OperationContract] OutputModel getTop4ActivePromoBanner();
        /// <summary>
        /// No operation here takes a parameter, so any count limit or activity filter implied by
        /// the names is applied inside the implementation.
        /// </summary>
        [OperationContract] OutputModel getAllActivePromoBanner();
        [OperationContract] OutputModel getAllPromoBanner();

        // Promo Product
        [OperationContract] OutputModel getTop4ActivePromoProduct();
        /// <summary>
        /// The product operations mirror the banner ones one for one and differ only by name.
        /// </summary>
        [OperationContract] OutputModel getAllActivePromoProduct();
        [OperationContract] OutputModel getAllPromoProduct();
    }
}
