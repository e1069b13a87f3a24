/*
 * Declares a WCF contract with a single void operation, DoWork, that takes no arguments.
 */
using System.ServiceModel;

namespace Talberex.Int.Script.Service
{
    [ServiceContract]
    public interface ICallback
    {
        [OperationContract]
        void DoWork();
    }
}
