/*
 * Declares the WCF service contract for vouchers: loading the list from KUDO, finding providers by
 * type and products by provider, paying with a phone, pcode and tid, and checking status. The void
 * model operations only bring their parameter types into the contract's metadata.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;
    using Model.PPOB.Kudo;
    using Model.PPOB.Kudo.Response;

    [ServiceContract]
    public interface IVoucher {
        [OperationContract] void ProductListModel(tblM_Product_Voucher r);
        [OperationContract] void providerModel(tblM_Product_Voucher_Provider r);
        [OperationContract] void statusAirtimeResponseModel(StatusAirtimeResponseModel r);

        [OperationContract] void setInitialVoucherListFromKUDO();

        [OperationContract] OutputModel getProviderByType(string type);
        /// <summary>
        /// Takes the provider as a string, such as one taken from a getProviderByType result.
        /// </summary>
        [OperationContract] OutputModel getListByProvider(string provider);

        [OperationContract] OutputModel payVoucher(string phone, string pcode, string tid);

        [OperationContract] OutputModel checkVoucherStatusByTransactionID(string tid);
        /// <summary>
        /// Takes the same tid as checkVoucherStatusByTransactionID but returns nothing.
        /// </summary>
        [OperationContract] void checkVoucherStatusByTransactionIDInternal(string tid);
        [OperationContract] OutputModel checkVoucherStatusByVoucherID();
    }
}
