/*
 * Declares the WCF service contract for BPJS products: loading the product list from KUDO, listing
 * it, running inquiries by cid and pcode, and checking status. The void operations that take a
 * model only bring that model type into the contract's metadata.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;
    using Model.PPOB.Kudo;
    using Model.PPOB.Kudo.Response;

    [ServiceContract]
    public interface IBPJS {
        [OperationContract] void ProductListModel(tblM_Product_BPJS r);
        [OperationContract] void statusBPJSResponseModel(StatusBPJSResponseModel r);

        [OperationContract] void setInitialBPJSListFromKUDO();
        [OperationContract] OutputModel getList();

        [OperationContract] void InquiryModel(InquiryModel r);
        /// <summary>
        /// inquiryBPJSInternal and inquiryBPJS have the same signature, so only the operation name
        /// separates them for a client.
        /// </summary>
        [OperationContract] OutputModel inquiryBPJSInternal(string cid, string pcode);
        [OperationContract] OutputModel inquiryBPJS(string cid, string pcode);

        [OperationContract] OutputModel checkBPJSStatusBPJSID();
    }
}
