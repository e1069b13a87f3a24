/*
 * Declares a WCF contract that creates each kind of transaction from a single string argument.
 * Every operation returns OutputModel, so any parsing of the string into a record happens in the
 * implementation.
 */
namespace Talberex.Int.Script.Service.v2 {
    using System;
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface ITransactionV2 {
        /// <summary>
        /// The parameter uses the String alias from System, which is the same type as string.
        /// </summary>
        [OperationContract] OutputModel createTransactionTopup(String data);
        [OperationContract] OutputModel createTransactionWithdraw(String data);
        [OperationContract] OutputModel createTransactionTransfer(String data);
        [OperationContract] OutputModel createTransactionTransferAccount(String data);
        [OperationContract] OutputModel createTransactionPulsa(String data);
        [OperationContract] OutputModel createTransactionBPJS(String data);
        [OperationContract] OutputModel createTransactionPaketData(String data);
        [OperationContract] OutputModel createTransactionVoucher(String data);
        [OperationContract] OutputModel createTransactionElectricity(String data);
        [OperationContract] OutputModel createTransactionWater(String data);
    }
}
