/*
 * Declares a WCF contract whose only operation, DoWork, takes nothing and returns nothing.
 */
namespace Talberex.Int.Script.Service.v3 {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface IBalanceV3 {
        [OperationContract] void DoWork();
    }
}
