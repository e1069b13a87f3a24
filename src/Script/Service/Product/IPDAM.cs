/*
 * Declares the WCF service contract for PDAM water products: loading the list from KUDO, listing
 * it, inquiring and paying by cid and pcode (plus tid when paying), and checking status. The two
 * void operations only bring the product and status response types into the contract's metadata.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;
    using Model.PPOB.Kudo;
    using Model.PPOB.Kudo.Response;

    [ServiceContract]
    public interface IPDAM {
        [OperationContract] void ProductListModel(tblM_Product_Water r);
        [OperationContract] void statusPDAMResponseModel(StatusPDAMResponseModel r);

        [OperationContract] OutputModel setInitialPDAMListFromKUDO();
        [OperationContract] OutputModel getList();

        [OperationContract] void InquiryModel(InquiryModel r);
        [OperationContract] OutputModel inquiryWater(string cid, string pcode);
        [OperationContract] OutputModel payWater(string cid, string pcode, string tid);

        [OperationContract] OutputModel checkWaterStatusByTransactionID(string tid);
        /// <summary>
        /// Takes no argument, unlike checkWaterStatusByTransactionID, so the record selection is
        /// made inside the implementation.
        /// </summary>
        [OperationContract] OutputModel checkWaterStatusByWaterID();
    }
}
