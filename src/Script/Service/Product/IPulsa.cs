/*
 * Declares the WCF service contract for prepaid pulsa: loading the product list from KUDO, either
 * fully or by a group id, listing products by phone prefix, and checking status by transaction id
 * or over all records. The void model operations only bring their parameter types into the
 * contract's metadata.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;
    using Model.PPOB.Kudo;
    using Model.PPOB.Kudo.Response;

    [ServiceContract]
    public interface IPulsa {
        [OperationContract] void ProductListModel(tblM_Product_Pulsa r);
        [OperationContract] void operatorModel(tblM_Product_Pulsa_Operator r);
        [OperationContract] void statusAirtimeResponseModel(StatusAirtimeResponseModel r);

        [OperationContract] OutputModel setInitialPulsaPrabayarListFromKUDO();
        [OperationContract] OutputModel setInitialPulsaPrabayarListFromKUDOByGroupID(string id);

        [OperationContract] OutputModel getPrepaidListByPrefix(string phone);

        [OperationContract] OutputModel checkPulsaStatusByTransactionID(string tid);
        /// <summary>
        /// Matches checkPulsaStatusByTransactionID in its input but returns nothing, so the caller
        /// receives no OutputModel.
        /// </summary>
        [OperationContract] void checkPulsaStatusByTransactionIDInternal(string tid);
        [OperationContract] OutputModel checkPulsaStatusByPulsaID();
    }
}
