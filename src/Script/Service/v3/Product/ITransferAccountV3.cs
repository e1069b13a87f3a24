/*
 * Declares the WCF contract for TransferAccount operations: the admin fee, categories and a user
 * lookup by phone.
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
    public interface ITransferAccountV3
    {
        [OperationContract]
        OutputModel getAdminFee();

        [OperationContract]
        OutputModel getCategory();

        /// <summary>
        /// This is the only operation here that takes input, the string ss.
        /// </summary>
        [OperationContract]
        OutputModel getUserByPhone(string ss);
    }
}
