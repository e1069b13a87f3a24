/*
 * Hosts every concrete class in this assembly that implements at least one [ServiceContract]
 * interface over plain HTTP on localhost, at the port in appSettings PORT, and then keeps the
 * process running.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace Talberex.Int
{
    /// <summary>
    /// The start: opens one ServiceHost per service class in the build.
    /// </summary>
    public static class Program
    {
        public static List<ServiceHost> Open(int port)
        {
            var hosts = new List<ServiceHost>();
            foreach (var type in typeof(Program).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                var contracts = type.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false)).ToList();
                if (contracts.Count == 0)
                {
                    continue;
                }
                // The URL path comes from the namespace below Talberex.Int.Script.; for example,
                // class C in Talberex.Int.Script.Service.v2.Product is served at
                // Service/v2/Product/C.svc.
                var path = type.Namespace.Substring("Talberex.Int.Script.".Length).Replace('.', '/') + "/" + type.Name + ".svc";
                var host = new ServiceHost(type, new Uri("http://localhost:" + port + "/" + path));
                // one instance per call, as IIS gives a sessionless binding (Mono would share one instance)
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
                // All the contracts of a class share one binding, and each is added at the base
                // address itself through the empty relative address.
                var binding = new BasicHttpBinding();
                foreach (var contract in contracts)
                {
                    host.AddServiceEndpoint(contract, binding, "");
                }
                // Lets an HTTP GET of the base address with ?wsdl return the service metadata.
                host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                host.Open();
                hosts.Add(host);
            }
            return hosts;
        }

        static void Main()
        {
            // int.Parse throws when PORT is missing or not a whole number, so nothing is hosted.
            foreach (var host in Open(int.Parse(ConfigurationManager.AppSettings["PORT"])))
            {
                Console.WriteLine(host.BaseAddresses[0]);
            }
            // The hosts serve requests on their own threads, so the main thread only blocks
            // forever to keep the process alive.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
