/*
 * Checks that the Callback service, opened by the shared host fixture, answers a DoWork call over
 * HTTP; the call only has to not throw.
 */
using Talberex.Int.Script.Service;
using Xunit;

namespace Talberex.Int.Tests
{
    [Collection("host")]
    public class HostTests
    {
        readonly HostFixture host;

        public HostTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void CallbackDoWorkAnswersThroughTheHost()
        {
            host.Client<ICallback>("Service/Callback").DoWork();
        }
    }
}
