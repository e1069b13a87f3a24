/*
 * Declares the WCF contract for electricity operations: the prepaid list, product types, status
 * checks for PLN postpaid and prepaid transactions, and a prepaid inquiry.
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
    public interface IElectricityV3
    {
        [OperationContract]
        OutputModel getPrepaidList();

        [OperationContract]
        OutputModel getProductType();

        /// <summary>
        /// The by-transaction status checks take the id string tid, whereas
        /// checkPLNPrepaidStatusByElectricityID takes no argument at all.
        /// </summary>
        [OperationContract]
        OutputModel checkPLNPostpaidStatusByTransactionID(string tid);
        [OperationContract]
        OutputModel checkPLNPrepaidStatusByTransactionID(string tid);

        [OperationContract]
        OutputModel checkPLNPrepaidStatusByElectricityID();

        [OperationContract]
        OutputModel inquiryPLNPrepaidNew(string ss);
    }
}
