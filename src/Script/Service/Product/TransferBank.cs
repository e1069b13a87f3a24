/*
 * Implements ITransferBank with a database context and an output object; DoWork has an empty body.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;

namespace Talberex.Int.Script.Service.Product
{
    public class TransferBank : ITransferBank
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        public void DoWork() { }
    }
}
