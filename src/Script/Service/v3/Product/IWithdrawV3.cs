/*
 * Declares the WCF contract for withdrawals: the admin fee, bank and bank account lists (including
 * by country and pending), eligibility and account checks, and adding or deleting a bank account.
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
    public interface IWithdrawV3
    {
        /// <summary>
        /// This is the only operation here without input; every other one takes one string ss, and
        /// all of them return OutputModel.
        /// </summary>
        [OperationContract]
        OutputModel getAdminFee();

        [OperationContract]
        OutputModel getBankListByCountryID(string ss);

        [OperationContract]
        OutputModel getBankAccountList(string ss);

        [OperationContract]
        OutputModel getBankAccountListByCountryID(string ss);

        [OperationContract]
        OutputModel getBankAccountListPendingByCountryID(string ss);

        [OperationContract]
        OutputModel checkWithdrawEligible(string ss);

        [OperationContract]
        OutputModel checkAccount(string ss);

        [OperationContract]
        OutputModel addBankAccount(string ss);

        [OperationContract]
        OutputModel deleteBankAccount(string ss);
    }
}
