/*
 * Declares the WCF contract for Pulsa operations: a prepaid list looked up from a phone string,
 * and status checks by transaction id or with no argument.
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
    public interface IPulsaV3
    {
        [OperationContract]
        OutputModel getPrepaidListByPrefix(string phone);

        [OperationContract]
        OutputModel checkPulsaStatusByTransactionID(string tid);

        /// <summary>
        /// Takes tid like its OutputModel sibling but returns void, so callers receive no status.
        /// </summary>
        [OperationContract]
        void checkPulsaStatusByTransactionIDInternal(string tid);

        [OperationContract]
        OutputModel checkPulsaStatusByPulsaID();
    }
}
