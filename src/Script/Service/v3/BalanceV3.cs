/*
 * Implements IBalanceV3 with a database context and an output model created for each instance;
 * DoWork has an empty body, so a call reads and changes nothing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.ServiceModel;
using System.Web;
using Newtonsoft.Json;
using Talberex.Sec;
using Talberex.Int.Model.Service;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Service.v3
{
    public class BalanceV3 : IBalanceV3
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        public void DoWork()
        {
            
        }
    }
}
