/*
 * Implements ICallback with a DoWork method whose body does nothing.
 */
namespace Talberex.Int.Script.Service
{
    using Talberex.Int.Model.Service;
    using System.Data.SqlClient;

    public class Callback : ICallback
    {
        public void DoWork()
        {
        }
    }
}
