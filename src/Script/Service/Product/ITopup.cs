/*
 * Declares a WCF contract for topup products that brings vw_Product_Topup into the metadata and
 * lists the available countries.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface ITopup {
        [OperationContract] void viewProductTopupModel(vw_Product_Topup r);
        [OperationContract] OutputModel getTransferCountryAvailable();
    }
}
