/*
 * Declares the WCF contract for bank transfers: fees, categories and countries, beneficiary
 * listing, adding and deleting, eligibility and account checks, external payouts and an Iris
 * status check.
 */
using System.Transactions;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using Talberex.Int.Model.Service;
using System.ServiceModel;

namespace Talberex.Int.Script.Service.v3.Product
{
    [ServiceContract]
    public interface ITransferBankV3
    {
        [OperationContract]
        OutputModel getAdminFee();

        [OperationContract]
        OutputModel getCategory();

        [OperationContract]
        OutputModel getTransferCountryAvailable();

        /// <summary>
        /// Beneficiary listing has a general form and a ByCountryID form, and both take one string
        /// ss.
        /// </summary>
        [OperationContract]
        OutputModel getBeneficiaryList(string ss);

        [OperationContract]
        OutputModel getBeneficiaryListByCountryID(string ss);

        [OperationContract]
        OutputModel checkTransferEligible(string ss);

        [OperationContract]
        OutputModel checkAccount(string ss);

        [OperationContract]
        OutputModel addBeneficiary(string ss);

        [OperationContract]
        OutputModel deleteBeneficiary(string ss);

        /// <summary>
        /// The payout operations take a string named traid and the status check takes partnerref,
        /// while the rest take ss.
        /// </summary>
        [OperationContract]
        OutputModel createPayoutExternal(string traid);

        [OperationContract]
        OutputModel createPayoutExternalBRI(string traid);

        [OperationContract]
        OutputModel checkIrisStatus(string partnerref);
    }
}
