/*
 * Declares the WCF service contract for transactions: listing a user's active and past
 * transactions, creating each kind of transaction from a table-shaped record, and fetching single
 * records by id. Most operations return OutputModel or OutputPaginationModel. The void operations
 * that take only a view or table model return no data, and because their parameter types appear in
 * the contract, WCF describes those types in the service metadata. The interface sets no call
 * order; any order is up to the implementation.
 */
namespace Talberex.Int.Script.Service {
    using System.ServiceModel;
    using Model.Service;
    using Model.PPOB.Kudo;
    using Model.PPOB.Kudo.Response;

    /// <summary>
    /// With no Name or Namespace set on the attribute, WCF uses the interface name and the default
    /// namespace for the contract.
    /// </summary>
    [ServiceContract]
    public interface ITransaction {
        /// <summary>
        /// This operation is not marked IsOneWay, so WCF still handles it as request-reply: the
        /// client waits until the service returns or faults, even though no value comes back.
        /// </summary>
        [OperationContract] void viewTransactionModel(vw_Transaction r);
        [OperationContract] void tableTransactionTopup(tblT_Transaction_Topup r);
        
        [OperationContract] OutputModel getSort(tblM_Setting_Sort st);
        [OperationContract] OutputModel getActiveTransaction(string uid);
        /// <summary>
        /// WCF needs each operation name to be unique within a contract, so the paged form cannot
        /// overload getActiveTransaction and gets its own name. It also takes a PageFilterSortModel
        /// and returns OutputPaginationModel instead of OutputModel.
        /// </summary>
        [OperationContract] OutputPaginationModel getActiveTransactionv2(string uid, PageFilterSortModel pag);
        [OperationContract] OutputModel getHistoryTransaction(string uid);
        [OperationContract] OutputPaginationModel getHistoryTransactionv2(string uid, PageFilterSortModel pag);

        [OperationContract] OutputModel createTransactionTopup(tblT_Transaction_Topup top);

        [OperationContract] void viewTransactionWithdraw(vw_Transaction_Withdraw r);
        [OperationContract] OutputModel createTransactionWithdraw(tblT_Transaction_Withdraw wit);

        [OperationContract] void viewTransactionTransfer(vw_Transaction_Transfer r);
        [OperationContract] OutputModel createTransactionTransfer(tblT_Transaction_Transfer trf);
        /// <summary>
        /// This has the same signature as createTransactionTransfer, so callers can tell the two
        /// apart only by the operation name.
        /// </summary>
        [OperationContract] OutputModel createTransactionTransferNew(tblT_Transaction_Transfer trf);


        [OperationContract] void viewTransactionTransferAccount(vw_Transaction_Transfer_Account r);
        [OperationContract] OutputModel createTransactionTransferAccount(tblT_Transaction_Transfer_Account trf);

        [OperationContract] OutputModel createTransactionElectricity(tblT_Transaction_Electricity pln);
        [OperationContract] void ElectricityStatusModel(PayloadStatusModel r);
        /// <summary>
        /// The detail lookups take the id as a string rather than a number, so any parsing or
        /// validation happens in the implementation.
        /// </summary>
        [OperationContract] OutputModel getTransactionElectricityDetail(string eleId);

        [OperationContract] void viewTransactionWaterModel(vw_Transaction_Water r);
        [OperationContract] OutputModel createTransactionWater(tblT_Transaction_Water wat);
        [OperationContract] OutputModel getTransactionWaterDetail(string watId);

        [OperationContract] OutputModel createTransactionPLNPostpaid(tblT_Transaction_PLN_Postpaid pln);
        [OperationContract] OutputModel createTransactionPLNPrepaid(tblT_Transaction_PLN_Prepaid pln);

        [OperationContract] void viewTransactionPulsaModel(vw_Transaction_Pulsa r);
        [OperationContract] OutputModel createTransactionPulsa(tblT_Transaction_Pulsa pul);
        [OperationContract] OutputModel getTransactionPulsaDetail(string pulId);

        [OperationContract] void viewTransactionBPJSModel(vw_Transaction_BPJS r);
        [OperationContract] OutputModel createTransactionBPJS(tblT_Transaction_BPJS bpj);
        [OperationContract] OutputModel getTransactionBPJSDetail(string bpjsId);

        [OperationContract] void viewTransactionPaketDataModel(vw_Transaction_PaketData r);
        [OperationContract] OutputModel createTransactionPaketData(tblT_Transaction_PaketData pak);
        [OperationContract] OutputModel getTransactionPaketDataDetail(string pakId);

        [OperationContract] void viewTransactionVoucherModel(vw_Transaction_Voucher r);
        [OperationContract] OutputModel createTransactionVoucher(tblT_Transaction_Voucher vou);
        [OperationContract] OutputModel getTransactionVoucherDetail(string vouId);

        /// <summary>
        /// Takes a transfer id as a string and reports the outcome in an OutputModel, like the
        /// create operations.
        /// </summary>
        [OperationContract] OutputModel forceTransferFailed(string trfid);
    }
}
