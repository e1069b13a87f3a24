// Stand-ins for the outside APIs the services call: one HttpListener on localhost, one file per
// API, each an Api subclass that answers the paths under its prefix and keeps its own state.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Talberex.Stubs
{
    public abstract class Api
    {
        /// <summary>First path segment this API answers, e.g. "sms".</summary>
        public abstract string Prefix { get; }

        /// <summary>Answers one call; path is below the prefix. Returns the status code and body.</summary>
        public abstract Tuple<int, string> Handle(string method, string path, HttpListenerRequest request, string body);

        protected static Tuple<int, string> Reply(int status, string body)
        {
            return Tuple.Create(status, body);
        }
    }

    public static class Program
    {
        static void Main(string[] args)
        {
            var apis = typeof(Program).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Api)))
                .Select(t => (Api)Activator.CreateInstance(t)).ToDictionary(a => a.Prefix);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("stand-ins on port " + args[0] + ": " + string.Join(", ", apis.Keys));
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(apis, context));
            }
        }

        static void Serve(System.Collections.Generic.Dictionary<string, Api> apis, HttpListenerContext context)
        {
            Tuple<int, string> reply;
            try
            {
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var path = context.Request.Url.AbsolutePath.Trim('/');
                var slash = path.IndexOf('/');
                var prefix = slash < 0 ? path : path.Substring(0, slash);
                Api api;
                reply = apis.TryGetValue(prefix, out api)
                    ? api.Handle(context.Request.HttpMethod, slash < 0 ? "" : path.Substring(slash + 1), context.Request, body)
                    : Tuple.Create(404, "{\"message\":\"unknown API\"}");
            }
            catch (Exception ex)
            {
                reply = Tuple.Create(500, "{\"message\":" + Newtonsoft.Json.JsonConvert.ToString(ex.Message) + "}");
            }
            var bytes = Encoding.UTF8.GetBytes(reply.Item2);
            context.Response.StatusCode = reply.Item1;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
