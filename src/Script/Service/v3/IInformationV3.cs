/*
 * Declares a WCF contract for information items. Each operation takes one string and returns
 * OutputModel.
 */
namespace Talberex.Int.Script.Service.v3 {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface IInformationV3 {
        [OperationContract] OutputModel getLatestInformation(string data);
        [OperationContract] OutputModel getAllInformation(string data);

        /// <summary>
        /// The two flag operations follow the same string-in, OutputModel-out shape as the getters.
        /// </summary>
        [OperationContract] OutputModel flagShownInformation(string data);
        [OperationContract] OutputModel flagReadInformation(string data);
    }
}
