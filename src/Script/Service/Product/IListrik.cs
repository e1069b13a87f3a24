/*
 * Declares the WCF service contract for electricity products. It covers loading PLN prepaid
 * product lists from KUDO, catalog and product-type listings, postpaid and prepaid inquiry and
 * payment, and status checks by transaction id or over all records. Inquiry and payment take the
 * customer id, and for prepaid also pcode, plus a tid on payment. The void operations that take a
 * response or table model only bring those types into the contract's metadata.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;
    using Model.PPOB.Kudo;
    using Model.PPOB.Kudo.Response;

    [ServiceContract]
    public interface IListrik {
        [OperationContract] void KudoResponseModel(KudoResponseModel r);
        [OperationContract] void ProductPLNModel(tblM_Product_PLN r);
        [OperationContract] void ProductListModel(tblM_Product_Electricity r);
        [OperationContract] void ElectricityTypeListModel(tblM_Product_Electricity_Type r);

        /// <summary>
        /// The Old variant returns nothing, while setInitialPLNPrepaidListFromKUDO returns an
        /// OutputModel, so only the newer one reports a result to the caller.
        /// </summary>
        [OperationContract] void setInitialPLNPrepaidListFromKUDOOld();
        [OperationContract] OutputModel setInitialPLNPrepaidListFromKUDO();

        [OperationContract] OutputModel getPrepaidList();
        [OperationContract] OutputModel getProductType();
        [OperationContract] OutputModel getCatalog();
        
        [OperationContract] void ProductGroupsModel(ProductGroupsModel r);
        /// <summary>
        /// The group id is passed as a string; the ProductGroupsModel operation above brings the
        /// related group type into the contract.
        /// </summary>
        [OperationContract] OutputModel getCatalogByGroupID(string gid);

        [OperationContract] OutputModel getPLNPrepaidList();

        [OperationContract] void InquiryModel(InquiryModel r);
        [OperationContract] OutputModel inquiryPLNPostpaid(string cid);
        [OperationContract] void StatusPLNPostpaidResponseModel(StatusPLNPostpaidResponseModel r);
        [OperationContract] void StatusPLNPrepaidResponseModel(StatusPLNPrepaidResponseModel r);
        [OperationContract] void PaymentBillingResponseModel(PaymentBillingResponseModel r);

        /// <summary>
        /// Postpaid payment takes no pcode, unlike payPLNPrepaid, which needs cid, pcode and tid.
        /// </summary>
        [OperationContract] OutputModel payPLNPostpaid(string cid, string tid);
        [OperationContract] OutputModel inquiryPLNPrepaid(string cid, string pcode);
        /// <summary>
        /// This has the same signature as inquiryPLNPrepaid; only the operation name separates the
        /// two.
        /// </summary>
        [OperationContract] OutputModel inquiryPLNPrepaidNew(string cid, string pcode);
        [OperationContract] OutputModel payPLNPrepaid(string cid, string pcode, string tid);

        [OperationContract] OutputModel checkPLNPostpaidStatusByTransactionID(string tid);
        [OperationContract] OutputModel checkPLNPrepaidStatusByTransactionID(string tid);
        /// <summary>
        /// Takes no arguments, unlike the two checks above that take a transaction id.
        /// </summary>
        [OperationContract] OutputModel checkPLNPrepaidStatusByElectricityID();
    }
}
