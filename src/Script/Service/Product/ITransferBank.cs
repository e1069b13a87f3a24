/*
 * Declares a WCF service contract with one operation, DoWork, that takes no arguments and returns
 * nothing. It is not one-way, so a client still waits for it to finish.
 */
namespace Talberex.Int.Script.Service.Product {
    using Model.Disburse.BRI.TransferOther;
    using Model.Disburse.Iris;
    using Model.Disburse.MM;
    using Model.Disburse.Xendit;
    using Model.Service;
    using System.ServiceModel;
    using System.Data.Entity;

    using Model.Disburse.BRI.Transfer;

    [ServiceContract]
    public interface ITransferBank {
        [OperationContract] void DoWork();
    }
}
