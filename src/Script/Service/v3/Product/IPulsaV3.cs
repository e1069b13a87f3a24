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
    /// Phone credit contract; the list lookup takes the phone number directly.
    /// </summary>
    [ServiceContract]
    public interface IPulsaV3
    {
        [OperationContract]
        OutputModel getPrepaidListByPrefix(string phone);

        [OperationContract]
        OutputModel checkPulsaStatusByTransactionID(string tid);

        /// <summary>
        /// Void counterpart of the check above, so it gives the caller no status.
        /// </summary>
        [OperationContract]
        void checkPulsaStatusByTransactionIDInternal(string tid);

        /// <summary>
        /// Takes no arguments, unlike the per-transaction checks.
        /// </summary>
        [OperationContract]
        OutputModel checkPulsaStatusByPulsaID();
    }
}
