/*
 * Declares a WCF contract with two operations: one returns the KYC options and takes no input, the
 * other takes a string and returns OutputModel.
 */
using System.ServiceModel;
using Talberex.Int.Model.Service;

namespace Talberex.Int.Script.Service.v3 {
    [ServiceContract]
    public interface IKYCV3 {
        [OperationContract] OutputModel getKYCOption();
        [OperationContract] OutputModel addKYC(string ss);
    }
}
