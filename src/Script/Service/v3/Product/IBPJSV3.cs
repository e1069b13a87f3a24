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
    /// BPJS product contract; some operations take no arguments at all.
    /// </summary>
    [ServiceContract]
    public interface IBPJSV3
    {
        /// <summary>
        /// Returns void, so the caller learns nothing about how the call went.
        /// </summary>
        [OperationContract]
        void setInitialBPJSListFromKUDO();

        [OperationContract]
        OutputModel getList();

        /// <summary>
        /// Separate internal and public inquiry operations share the same string-in, model-out
        /// shape.
        /// </summary>
        [OperationContract]
        OutputModel inquiryBPJSInternal(string ss);

        [OperationContract]
        OutputModel inquiryBPJS(string ss);

        [OperationContract]
        OutputModel checkBPJSStatusBPJSID();
    }
}
