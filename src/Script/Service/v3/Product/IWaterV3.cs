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
    /// Water bill contract: a list lookup and an inquiry.
    /// </summary>
    [ServiceContract]
    public interface IWaterV3
    {
        [OperationContract]
        OutputModel getList();

        /// <summary>
        /// Inquiry request arrives as one serialized string.
        /// </summary>
        [OperationContract]
        OutputModel inquiryWater(string ss);
    }
}
