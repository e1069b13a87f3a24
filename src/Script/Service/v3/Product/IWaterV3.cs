/*
 * Declares the WCF contract for water operations: a parameterless list and an inquiry taking one
 * string ss.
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
    public interface IWaterV3
    {
        [OperationContract]
        OutputModel getList();

        [OperationContract]
        OutputModel inquiryWater(string ss);
    }
}
