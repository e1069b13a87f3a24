/*
 * Declares the WCF contract for PaketData operations: listing by prefix, plus status checks keyed
 * by transaction id tid or taking no argument.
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
    public interface IPaketDataV3
    {
        [OperationContract]
        OutputModel getListByPrefix(string ss);

        [OperationContract]
        OutputModel checkPaketDataStatusByTransactionID(string tid);

        /// <summary>
        /// This Internal variant returns void, so a client calling it over the contract gets no
        /// status back.
        /// </summary>
        [OperationContract]
        void checkPaketDataStatusByTransactionIDInternal(string tid);

        [OperationContract]
        OutputModel checkPaketDataStatusByPaketDataID();
    }
}
