// Stand-in for the cloud licensing server (a licence server): listens on this machine and refuses
// every request (sign-in, licence download, licence sync) with 401 Unauthorized. The licensing
// service finds it through the "API" / "LicenseAPIUri" settings of its cloud settings file.
using System;
using System.Net;
using System.Text;

namespace CloudLicensingServer
{
    internal static class Program
    {
        internal const string RefusalText = "The licence server refuses this request: no licence is issued here.";

        private static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8770/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Licence server stand-in refusing every request at " + prefix);
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(RefusalText);
                context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
