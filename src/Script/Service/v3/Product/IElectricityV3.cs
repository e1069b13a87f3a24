using System.Transactions;
using System.Data.Entity;
using Talberex.Int.Output.Account;
using Talberex.Int.Output.Log;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using Talberex.Int.Output.Global;
using Talberex.Int.Output.KUDO.Fintech.Commerce.BillInfoRecordTypes;
using Talberex.Int.Model.View;
using Talberex.Int.Output.Cache;
using Talberex.Int.Model.Service;
using Talberex.Int.Generate;
using Talberex.Int.Schema;
using Talberex.Int.Output;
using System.ServiceModel;

namespace Talberex.Int.Script.Service.v3.Product
{
    /// <summary>
    /// Electricity contract covering prepaid and postpaid lookups.
    /// </summary>
    [ServiceContract]
    public interface IElectricityV3
    {
        [OperationContract]
        OutputModel getPrepaidList();

        [OperationContract]
        OutputModel getProductType();

        /// <summary>
        /// Status checks by transaction take a transaction identifier string rather than a
        /// serialized request.
        /// </summary>
        [OperationContract]
        OutputModel checkPLNPostpaidStatusByTransactionID(string tid);
        [OperationContract]
        OutputModel checkPLNPrepaidStatusByTransactionID(string tid);

        /// <summary>
        /// Takes no arguments, unlike the per-transaction check above.
        /// </summary>
        [OperationContract]
        OutputModel checkPLNPrepaidStatusByElectricityID();

        [OperationContract]
        OutputModel inquiryPLNPrepaidNew(string ss);
    }
}
