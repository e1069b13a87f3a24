/*
 * Declares a WCF service contract for transactions: listing active and historical ones, sorting,
 * creating transactions of several product kinds and reading back their detail. Every operation
 * takes one string named data and returns a result model, so the request's structure comes from
 * the implementing class, not from this contract. Most create operations come paired with a PIN
 * variant, and six product kinds also have a detail lookup.
 */
using System.Data.SqlClient;
using Talberex.Int.Model.Service;
using Newtonsoft.Json;
using Talberex.Int.Model;
using System.ServiceModel;

namespace Talberex.Int.Script.Service.v3
{
    /// <summary>
    /// [ServiceContract] makes the interface visible to WCF, and only members carrying
    /// [OperationContract] become callable operations, so a method added here without that
    /// attribute is not exposed to clients.
    /// </summary>
    [ServiceContract]
    public interface ITransactionV3
    {
        [OperationContract]
        OutputModel getSort(string data);

        /// <summary>
        /// The two list operations return OutputPaginationModel rather than OutputModel, so their
        /// clients expect the paginated result type, and changing either return type changes the
        /// wire contract.
        /// </summary>
        [OperationContract]
        OutputPaginationModel getActiveTransaction(string data);
        [OperationContract]
        OutputPaginationModel getHistoryTransaction(string data);

        [OperationContract]
        OutputModel createTransactionTopup(string data);
        [OperationContract]
        OutputModel createTransactionWithdraw(string data);
        /// <summary>
        /// Each PIN variant has the same single string parameter as its plain sibling, so whatever
        /// it checks must be read from that string.
        /// </summary>
        [OperationContract]
        OutputModel createTransactionWithdrawPIN(string data);
        [OperationContract]
        OutputModel createTransactionTransfer(string data);
        [OperationContract]
        OutputModel createTransactionTransferPIN(string data);
        [OperationContract]
        OutputModel createTransactionTransferAccount(string data);
        [OperationContract]
        OutputModel createTransactionPulsa(string data);
        [OperationContract]
        OutputModel createTransactionPulsaPIN(string data);
        [OperationContract]
        OutputModel getTransactionPulsaDetail(string data);
        [OperationContract]
        OutputModel createTransactionBPJS(string data);
        [OperationContract]
        OutputModel createTransactionBPJSPIN(string data);
        [OperationContract]
        OutputModel getTransactionBPJSDetail(string data);
        [OperationContract]
        OutputModel createTransactionPaketData(string data);
        [OperationContract]
        OutputModel createTransactionPaketDataPIN(string data);
        [OperationContract]
        OutputModel getTransactionPaketDataDetail(string data);
        [OperationContract]
        OutputModel createTransactionVoucher(string data);
        [OperationContract]
        OutputModel createTransactionVoucherPIN(string data);
        [OperationContract]
        OutputModel getTransactionVoucherDetail(string data);
        [OperationContract]
        OutputModel createTransactionElectricity(string data);
        [OperationContract]
        OutputModel createTransactionElectricityPIN(string data);
        [OperationContract]
        OutputModel getTransactionElectricityDetail(string data);
        [OperationContract]
        OutputModel createTransactionWater(string data);
        [OperationContract]
        OutputModel createTransactionWaterPIN(string data);
        [OperationContract]
        OutputModel getTransactionWaterDetail(string data);
    }
}
