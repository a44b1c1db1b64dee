// Stand-in for a SharePoint 2003 server's SOAP web services on this machine: a small HTTP server
// that keeps sub-sites in memory and answers the Webs service's GetWeb and GetWebCollection calls
// (_vti_bin/Webs.asmx) with the XML those web methods return. Any other call, or a web that is not
// kept, is answered with a SOAP fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace SharePointWebServices
{
    public class SharePointSoapServer : IDisposable
    {
        const string SoapEnvelopeNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string SharePointSoapNs = "http://schemas.microsoft.com/sharepoint/soap/";

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, KeyValuePair<string, string>> _webs =
            new Dictionary<string, KeyValuePair<string, string>>(StringComparer.OrdinalIgnoreCase);
        Thread _thread;

        /// <summary>Listens on http://localhost:{a free port}/.</summary>
        public SharePointSoapServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        /// <summary>The server's root, e.g. http://localhost:40123/ .</summary>
        public string Url { get; private set; }

        /// <summary>Keeps a web under its full url.</summary>
        public void AddWeb(string url, string title, string description)
        {
            lock (_webs)
            {
                _webs[url.TrimEnd('/')] = new KeyValuePair<string, string>(title, description);
            }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "SharePointSoapServer" };
            _thread.Start();
        }

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            string body;
            int status = 200;
            try
            {
                var request = new XmlDocument();
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.LoadXml(reader.ReadToEnd());
                }
                var ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", SoapEnvelopeNs);
                var call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
                body = Respond(context.Request.Url.AbsolutePath, call);
            }
            catch (Exception e)
            {
                status = 500;
                body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
            }
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapEnvelopeNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(envelope);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        string Respond(string path, XmlElement call)
        {
            if (call == null || call.NamespaceURI != SharePointSoapNs || !path.EndsWith("/_vti_bin/Webs.asmx", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("No such web method at " + path);
            }
            // The web the service is called on: the path before _vti_bin.
            string serviceWeb = (Url.TrimEnd('/') + path.Substring(0, path.Length - "/_vti_bin/Webs.asmx".Length)).TrimEnd('/');
            string result;
            lock (_webs)
            {
                switch (call.LocalName)
                {
                    case "GetWeb":
                        string webUrl = call["webUrl", SharePointSoapNs] != null ? call["webUrl", SharePointSoapNs].InnerText : "";
                        string url = webUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? webUrl.TrimEnd('/') : (serviceWeb + "/" + webUrl.Trim('/')).TrimEnd('/');
                        if (!_webs.ContainsKey(url))
                        {
                            throw new InvalidOperationException("The web " + url + " does not exist.");
                        }
                        result = WebElement(url);
                        break;
                    case "GetWebCollection":
                        // The direct sub-sites of the web the service is called on.
                        result = "<Webs>" + string.Concat(_webs.Keys
                            .Where(u => u.StartsWith(serviceWeb + "/", StringComparison.OrdinalIgnoreCase) && u.IndexOf('/', serviceWeb.Length + 1) < 0)
                            .Select(WebElement)) + "</Webs>";
                        break;
                    default:
                        throw new InvalidOperationException("Web method " + call.LocalName + " is not served.");
                }
            }
            return "<" + call.LocalName + "Response xmlns=\"" + SharePointSoapNs + "\"><" + call.LocalName + "Result>" + result + "</" + call.LocalName + "Result></" + call.LocalName + "Response>";
        }

        string WebElement(string url)
        {
            var web = _webs[url];
            return "<Web Title=\"" + SecurityElement.Escape(web.Key) + "\" Url=\"" + SecurityElement.Escape(url) + "\" Description=\"" + SecurityElement.Escape(web.Value ?? "") + "\" />";
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }
    }
}
