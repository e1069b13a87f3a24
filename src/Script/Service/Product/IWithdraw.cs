/*
 * Declares the WCF service contract for withdrawals: admin fees, banks by country, a user's saved
 * bank accounts (all, by country, or pending by country), eligibility and account checks, payout
 * creation and Iris status lookup. Country ids are long and user ids are strings. Unlike the rest,
 * createPayout and checkIrisStatus return provider-shaped models instead of OutputModel.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;

    using Model.Disburse.Iris;
    using Model.Disburse.MM;
    using PayoutResponseModel = Model.Disburse.MM.PayoutResponseModel;

    [ServiceContract]
    public interface IWithdraw {
        [OperationContract] void viewBankModel(vw_Bank r);
        [OperationContract] void adminFeeModel(tblM_Product_AdminFee r);
        [OperationContract] OutputModel getAdminFee();

        [OperationContract] OutputModel getBankListByCountryID(long cid);

        [OperationContract] void viewBankAccountModel(vw_User_Bank r);
        [OperationContract] OutputModel getBankAccountList(string uid);
        [OperationContract] OutputModel getBankAccountListByCountryID(string uid, long cid);
        /// <summary>
        /// Takes the same inputs as getBankAccountListByCountryID; only the operation name
        /// separates the pending list.
        /// </summary>
        [OperationContract] OutputModel getBankAccountListPendingByCountryID(string uid, long cid);

        [OperationContract] OutputModel checkWithdrawEligible(string uid);
        [OperationContract] OutputModel checkAccount(BankAccountModel bam);

        [OperationContract] OutputModel addBankAccount(tblM_User_Bank ben);
        [OperationContract] OutputModel deleteBankAccount(tblM_User_Bank ben);

        [OperationContract] PayoutResponseModel createPayout(string traid);
        /// <summary>
        /// Returns GetPayoutResponseModel directly, while ITransfer's checkIrisStatus wraps its
        /// result in OutputModel.
        /// </summary>
        [OperationContract] GetPayoutResponseModel checkIrisStatus(string partnerref);
    }
}
