// Stand-in for SharePoint Online's file URLs: an HTTP GET of a file of the stand-in tenant, or of one
// of its versions (<web>/_vti_history/<version id>/<path in the web>), answers its content. Only
// site collections named with this machine's host and a port (e.g. http://localhost:8793/sites/docs)
// are served: the first context opened for such a site starts an HttpListener on that host and port,
// in its process. No sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.SharePoint.Client
{
    internal static class StandInFileServer
    {
        private const string History = "/_vti_history/";
        private static readonly HashSet<string> Served = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Serves the URL's host and port when it names this machine and a port.</summary>
        internal static void Serve(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp || uri.IsDefaultPort
                || !uri.IsLoopback && !string.Equals(uri.Host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return;
            var prefix = "http://" + uri.Authority + "/";
            lock (Served)
            {
                if (!Served.Add(prefix)) return;
                var listener = new HttpListener();
                listener.Prefixes.Add(prefix);
                try { listener.Start(); }
                // Another program of the tenant serves that port already.
                catch (HttpListenerException) { return; }
                catch (SocketException) { return; }
                new Thread(() => Listen(listener)) { IsBackground = true, Name = "Stand-in files " + prefix }.Start();
            }
        }

        private static void Listen(HttpListener listener)
        {
            while (true)
            {
                var context = listener.GetContext();
                using (var response = context.Response)
                {
                    try
                    {
                        var content = context.Request.HttpMethod == "GET" ? Content(context.Request.Url) : null;
                        if (content == null)
                        {
                            response.StatusCode = 404;
                            continue;
                        }
                        response.ContentLength64 = content.Length;
                        response.OutputStream.Write(content, 0, content.Length);
                    }
                    // A request the tenant can't answer fails alone; the program goes on.
                    catch (Exception)
                    {
                        response.StatusCode = 500;
                    }
                }
            }
        }

        /// <summary>The content of the file at the URL, or of the version its history path names; null when there is none.</summary>
        internal static byte[] Content(Uri url)
        {
            StandInTenant.Refresh();
            var authority = StandInTenant.Authority(url.AbsoluteUri);
            var path = Uri.UnescapeDataString(url.AbsolutePath);
            var site = StandInTenant.FindSite(authority + path);
            if (site == null) return null;
            var history = path.IndexOf(History, StringComparison.OrdinalIgnoreCase);
            if (history < 0)
            {
                var file = site.FindWeb(authority + path).GetFileByServerRelativeUrl(path);
                return file.Exists ? Read(file.OpenBinaryStream().Value) : null;
            }
            var web = site.FindWeb(authority + path.Substring(0, history));
            var rest = path.Substring(history + History.Length);
            int id;
            if (web == null || rest.IndexOf('/') < 0 || !int.TryParse(rest.Substring(0, rest.IndexOf('/')), out id)) return null;
            var versioned = web.GetFileByServerRelativeUrl(web.ServerRelativeUrl.TrimEnd('/') + rest.Substring(rest.IndexOf('/')));
            var version = versioned.Exists ? versioned.Versions.GetById(id) : null;
            return version == null ? null : Read(version.OpenBinaryStream().Value);
        }

        private static byte[] Read(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
