/*
 * Declares the WCF contract for BPJS operations: loading an initial list from KUDO, reading the
 * list, two inquiries and a status check.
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
    public interface IBPJSV3
    {
        /// <summary>
        /// Takes no input and returns void, so a caller learns nothing of its outcome from the
        /// return value.
        /// </summary>
        [OperationContract]
        void setInitialBPJSListFromKUDO();

        [OperationContract]
        OutputModel getList();

        [OperationContract]
        OutputModel inquiryBPJSInternal(string ss);

        [OperationContract]
        OutputModel inquiryBPJS(string ss);

        [OperationContract]
        OutputModel checkBPJSStatusBPJSID();
    }
}
