using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberex.Int.Model;
using Talberex.Sec;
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

    /// <summary>
    /// What the test classes share: the database, the app's payload form, reading back from a stand-in.
    /// </summary>
    public static class Shared
    {
        public static TalberexEntities Db() { return new TalberexEntities(KeyModel.DB_CONNECTION_STRING); }

        public static string Enc(object value) { return Secure.EncryptAPP(JsonConvert.SerializeObject(value)); }

        public static JToken Json(object data) { return JToken.Parse((string)data); }

        public static JToken Plain(object data) { return JToken.Parse(Secure.DecryptAPP((string)data)); }

        public static double Balance(string uid)
        {
            using (var db = Db()) return double.Parse(Secure.DecryptDB(db.tblM_User_Balance.Single(b => b.UserID == uid).Balance), CultureInfo.InvariantCulture);
        }

        public static string Download(string url)
        {
            using (var web = new WebClient()) return web.DownloadString(url);
        }
    }
}
