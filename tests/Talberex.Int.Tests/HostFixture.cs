using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Opens every service of the build in-process, as the program does, on a free port.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public readonly int Port;
        readonly List<ServiceHost> hosts;

        public HostFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            hosts = Program.Open(Port);
            // Mono's ServiceHost.Open leaves an ambient transaction on the opening thread: the tests' own
            // EF work would enlist in it and never commit
            System.Transactions.Transaction.Current = null;
        }

        public T Client<T>(string path)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress("http://localhost:" + Port + "/" + path + ".svc")).CreateChannel();
        }

        public void Dispose()
        {
            foreach (var host in hosts) host.Close();
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
