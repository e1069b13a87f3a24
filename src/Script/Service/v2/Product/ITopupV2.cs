namespace Talberex.Int.Script.Service.v2.Product {
    using System.ServiceModel;
    using Model.Service;

    /// <summary>
    /// Top-up contract of v2: the country list and the check of an amount against the user's
    /// top-up limit (an encrypted string in).
    /// </summary>
    [ServiceContract]
    public interface ITopupV2 {
        /// <summary>
        /// Registers the top-up product view type in the metadata.
        /// </summary>
        [OperationContract] void viewProductTopupModel(vw_Product_Topup r);
        [OperationContract] OutputModel getTransferCountryAvailable();
        [OperationContract] OutputModel checkAmountTopup(string ss);
    }
}
