/*
 * Declares a WCF contract with one operation, addTrackerURL, which takes a token and returns an
 * OutputModel.
 */
using System.Data.Entity;
using System.Data.SqlClient;
using System.ServiceModel;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;
using Talberex.Sec;

namespace Talberex.Int.Script.Service
{
    [ServiceContract]
    public interface ITracker
    {
        [OperationContract]
        OutputModel addTrackerURL(string token);
    }
}
