/*
 * Declares the WCF service contract for transfers: admin fees, categories, countries, beneficiary
 * management, account checks, and payout creation through several disbursement models. It also
 * covers Iris status checks and account validation for BRI other-bank transfers. Payout operations
 * take a transaction id string. Most return OutputModel, but createPayout and payoutTest return
 * the MM PayoutResponseModel and the two validation calls return a plain string. The void
 * operations that take a model only bring that type into the contract's metadata.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;

    using Model.Disburse.Iris;
    using Model.Disburse.BRI.Transfer;
    using Model.Disburse.BRI.TransferOther;
    using Model.Disburse.Xendit;
    using Model.Disburse.MM;
    using PayoutResponseModel = Model.Disburse.MM.PayoutResponseModel;

    [ServiceContract]
    public interface ITransfer {
        [OperationContract] void viewProductTransferModel(vw_Product_Transfer r);
        [OperationContract] void adminFeeModel(tblM_Product_AdminFee r);

        [OperationContract] void BRITransferResponseModel(BRITransferResponse r);

        [OperationContract] OutputModel getAdminFee();

        [OperationContract] void categoryModel(tblM_Product_Transfer_Category r);
        [OperationContract] OutputModel getCategory();

        [OperationContract] OutputModel getTransferCountryAvailable();

        [OperationContract] void viewBeneficiaryModel(vw_User_Beneficiary r);
        [OperationContract] OutputModel getBeneficiaryList(string uid);
        /// <summary>
        /// The country id is a long here, while the user id stays a string.
        /// </summary>
        [OperationContract] OutputModel getBeneficiaryListByCountryID(string uid, long cid);

        [OperationContract] OutputModel checkTransferEligible(string uid);
        [OperationContract] OutputModel checkAccount(BankAccountModel bam);

        [OperationContract] OutputModel addBeneficiary(tblM_User_Beneficiary ben);
        [OperationContract] OutputModel deleteBeneficiary(tblM_User_Beneficiary ben);

        /// <summary>
        /// Returns the provider-shaped PayoutResponseModel directly, while the createPayoutExternal
        /// variants below wrap their results in OutputModel.
        /// </summary>
        [OperationContract] PayoutResponseModel createPayout(string traid);
        [OperationContract] OutputModel createPayoutExternal(string traid);
        [OperationContract] OutputModel createPayoutExternalBRI(string traid);
        [OperationContract] OutputModel createPayoutExternalBRIOther(string traid);

        /// <summary>
        /// Takes a ready-built PayoutRequestModel instead of a transaction id, so the caller
        /// assembles the request itself.
        /// </summary>
        [OperationContract] PayoutResponseModel payoutTest(PayoutRequestModel pay);

        [OperationContract] void GetPayoutResponseModel(GetPayoutResponseModel r);
        [OperationContract] OutputModel checkIrisStatus(string partnerref);


        [OperationContract] void BRITransferOtherResponseModel(BRITransferOtherResponse r);
        /// <summary>
        /// Returns a bare string instead of OutputModel. The manual variant takes code and dest
        /// directly instead of looking them up from a transaction id.
        /// </summary>
        [OperationContract] string checkAccountValidationBRIOther(string traid);
        [OperationContract] string checkAccountValidationBRIOtherManual(string code, string dest);


        /// <summary>
        /// This is an operation despite its model-like name. It takes a DoDisbursementResponseModel
        /// and returns nothing, which brings that type into the contract.
        /// </summary>
        [OperationContract] void cretePayoutXenditModel(DoDisbursementResponseModel r);
        [OperationContract] OutputModel createPayoutXendit(string traid);
    }
}
