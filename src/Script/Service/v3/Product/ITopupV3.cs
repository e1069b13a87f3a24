/*
 * Declares the WCF contract for top-up support: countries, payment types, methods, remittance
 * companies and branches, agents, amount, rate and fee lookups, receipt upload and VA listing. The
 * lookups are named as a chain from country to type to method to company, each taking one string
 * ss, but the contract itself enforces no order between them.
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
    public interface ITopupV3
    {
        /// <summary>
        /// The only parameterless operation here. ITransferBankV3 declares an operation with the
        /// same name, but each contract exposes its own.
        /// </summary>
        [OperationContract]
        OutputModel getTransferCountryAvailable();

        [OperationContract]
        OutputModel getPaymentTypeByCountry(string ss);

        [OperationContract]
        OutputModel getPaymentMethodByType(string ss);

        [OperationContract]
        OutputModel getRemittanceCompByMethod(string ss);

        [OperationContract]
        OutputModel getRemittanceCompBranchList(string ss);

        [OperationContract]
        OutputModel getRemittanceCompBranch(string ss);

        [OperationContract]
        OutputModel getAgentListByCountry(string ss);

        [OperationContract]
        OutputModel getAgentDetail(string ss);

        /// <summary>
        /// The three calculate operations share one string-in, OutputModel-out shape, so the kind
        /// of calculation is picked by which operation is called.
        /// </summary>
        [OperationContract]
        OutputModel calculateAmount(string ss);

        [OperationContract]
        OutputModel uploadReceipt(string ss);

        [OperationContract]
        OutputModel checkAmountTopup(string ss);

        [OperationContract]
        OutputModel getRemitRateByCountry(string ss);

        [OperationContract]
        OutputModel getRemitFeeByCountry(string ss);

        [OperationContract]
        OutputModel getRemittance(string ss);

        [OperationContract]
        OutputModel getVAListByUser(string ss);
        [OperationContract]
        OutputModel calculateAmountGoldExchange(string ss);
        [OperationContract]
        OutputModel calculateAmountCryptoExchange(string ss);
    }
}
