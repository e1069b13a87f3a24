/*
 * Declares the WCF service contract for data packages: loading the product list from KUDO, either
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
    public interface IPaketData {
        /// <summary>
        /// The product type here is tblM_Product_Pulsa, the same type IPulsa uses, while the
        /// operator type is specific to data packages.
        /// </summary>
        [OperationContract] void ProductListModel(tblM_Product_Pulsa r);
        [OperationContract] void operatorModel(tblM_Product_PaketData_Operator r);
        [OperationContract] void statusAirtimeResponseModel(StatusAirtimeResponseModel r);

        [OperationContract] void setInitialPaketDataListFromKUDO();
        [OperationContract] OutputModel setInitialPaketDataListFromKUDOByGroupID(string id);

        [OperationContract] OutputModel getListByPrefix(string phone);

        [OperationContract] OutputModel checkPaketDataStatusByTransactionID(string tid);
        /// <summary>
        /// The Internal variant takes the same tid but returns nothing, so a caller gets no status
        /// object back.
        /// </summary>
        [OperationContract] void checkPaketDataStatusByTransactionIDInternal(string tid);
        [OperationContract] OutputModel checkPaketDataStatusByPaketDataID();
    }
}
