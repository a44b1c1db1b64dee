// Stand-in for a SharePoint Portal Server 2001 server (none can be had here): answers, on localhost, the
// WebDAV requests the SharePoint 2001 exporter sends to a workspace, from the folder of workspaces that
// PKMCDO's stand-in reads (see its WorkspaceFolder for the layout):
//   PROPFIND (Depth 0)  the requested properties of one item (all of them when none is named)
//   BPROPFIND           the requested properties of the items its target names
//   SEARCH              the SQL in its body: SELECT "prop", cast("prop" as '...'), ... FROM SCOPE('shallow|deep
//                       traversal of "url"') [WHERE "prop" = 'text' | true | false, joined by AND / OR], at most
//                       the rows its MS-SEARCH-MAXROWS header allows
//   INVOKE              a document's version history: the hrefs of its versions
//   GET                 a document's content
// Answers are multistatus documents ("DAV:"); a property "urn:x:y#Name" is the element Name in namespace
// "urn:x:y" (the namespace ends after the last ':', '#' or '/'; a '#' is dropped), multi-valued ones hold
// "xml:" v elements. Any user is let in: the stand-in keeps no accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using PKMCDO;

namespace SPS2001StandIn
{
    public class SPS2001Server : IDisposable
    {
        private static readonly Regex Scope = new Regex(@"SCOPE\('\s*(shallow|deep)\s+traversal\s+of\s+""([^""]+)""\s*'\)", RegexOptions.IgnoreCase);
        private static readonly Regex Condition = new Regex(@"""([^""]+)""\s*=\s*(?:'([^']*)'|(true|false))", RegexOptions.IgnoreCase);

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly string _folder;
        private Thread _thread;

        /// <summary>Serves the workspaces in folder on url (http://localhost:port/): the workspace W is url + W.</summary>
        public SPS2001Server(string url, string folder)
        {
            _baseUrl = url.TrimEnd('/');
            _folder = folder;
            _listener.Prefixes.Add(_baseUrl + "/");
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                WorkspaceResource item = Find(context.Request.Url.AbsolutePath);
                switch (context.Request.HttpMethod)
                {
                    case "GET":
                        if (item == null || !item.HasContent)
                        {
                            response.StatusCode = 404;
                            break;
                        }
                        byte[] content = File.ReadAllBytes(item.FilePath);
                        response.ContentType = "application/octet-stream";
                        response.OutputStream.Write(content, 0, content.Length);
                        break;
                    case "PROPFIND":
                        if (item == null)
                        {
                            response.StatusCode = 404;
                            break;
                        }
                        MultiStatus(response, new[] { item }, RequestedProperties(body));
                        break;
                    case "BPROPFIND":
                        var request = new XmlDocument();
                        request.LoadXml(body);
                        var targets = request.GetElementsByTagName("href", "DAV:").Cast<XmlNode>()
                            .Select(href => Find(new Uri(href.InnerText).AbsolutePath)).Where(found => found != null);
                        MultiStatus(response, targets, RequestedProperties(body));
                        break;
                    case "SEARCH":
                        var search = new XmlDocument();
                        search.LoadXml(body);
                        int maxRows;
                        if (!int.TryParse(context.Request.Headers["MS-SEARCH-MAXROWS"], out maxRows))
                            maxRows = int.MaxValue;
                        string sql = search.GetElementsByTagName("sql", "DAV:")[0].InnerText;
                        MultiStatus(response, Search(sql).Take(maxRows), Columns(sql));
                        break;
                    case "INVOKE":
                        if (item == null)
                        {
                            response.StatusCode = 404;
                            break;
                        }
                        MultiStatus(response, item.Versions(), new List<string>());
                        break;
                    default:
                        response.StatusCode = 405;
                        break;
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 400;
                byte[] message = Encoding.UTF8.GetBytes(e.Message);
                response.OutputStream.Write(message, 0, message.Length);
            }
            response.Close();
        }

        private WorkspaceResource Find(string absolutePath)
        {
            return WorkspaceFolder.Find(_folder, Uri.UnescapeDataString(absolutePath));
        }

        private string Href(WorkspaceResource item)
        {
            return Href(item.UrlPath);
        }

        private string Href(string urlPath)
        {
            return _baseUrl + string.Join("/", urlPath.Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>The properties a PROPFIND body names (namespace and name put together), or null for all.</summary>
        private static List<string> RequestedProperties(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return null;
            var request = new XmlDocument();
            request.LoadXml(body);
            var prop = request.GetElementsByTagName("prop", "DAV:").Cast<XmlElement>().FirstOrDefault();
            return prop == null ? null : prop.ChildNodes.OfType<XmlElement>().Select(FullName).ToList();
        }

        private static string FullName(XmlElement element)
        {
            string ns = element.NamespaceURI;
            string separator = ns.Length == 0 || ns.EndsWith(":") || ns.EndsWith("/") ? "" : "#";
            return ns + separator + XmlConvert.DecodeName(element.LocalName);
        }

        /// <summary>The quoted property names between SELECT and FROM (those in a cast too).</summary>
        private static List<string> Columns(string sql)
        {
            int from = sql.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase);
            return Regex.Matches(sql.Substring(0, from), @"""([^""]+)""").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        private IEnumerable<WorkspaceResource> Search(string sql)
        {
            Match scope = Scope.Match(sql);
            if (!scope.Success)
                throw new ArgumentException("No SCOPE in the query");
            WorkspaceResource root = Find(new Uri(scope.Groups[2].Value).AbsolutePath);
            if (root == null)
                return new WorkspaceResource[0];
            bool deep = scope.Groups[1].Value.Equals("deep", StringComparison.OrdinalIgnoreCase);
            IEnumerable<WorkspaceResource> items = deep ? Descendants(root) : root.Children();

            int where = sql.IndexOf("WHERE", scope.Index + scope.Length, StringComparison.OrdinalIgnoreCase);
            if (where < 0)
                return items;
            string[][] alternatives = Regex.Split(sql.Substring(where + 5), @"\s+OR\s+", RegexOptions.IgnoreCase)
                .Select(alternative => Regex.Split(alternative, @"\s+AND\s+", RegexOptions.IgnoreCase)).ToArray();
            return items.Where(item => alternatives.Any(all => all.All(condition => Holds(item, condition))));
        }

        private static IEnumerable<WorkspaceResource> Descendants(WorkspaceResource folder)
        {
            foreach (WorkspaceResource child in folder.Children())
            {
                yield return child;
                foreach (WorkspaceResource descendant in Descendants(child))
                    yield return descendant;
            }
        }

        private static bool Holds(WorkspaceResource item, string condition)
        {
            Match match = Condition.Match(condition);
            if (!match.Success)
                throw new ArgumentException("Condition not understood: " + condition);
            List<string> values;
            if (!item.Properties.TryGetValue(match.Groups[1].Value, out values))
                return false;
            if (match.Groups[2].Success)
                return values.Contains(match.Groups[2].Value);
            bool wanted = match.Groups[3].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
            return values.Any(value => (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)) == wanted);
        }

        /// <summary>Writes a 207 multistatus: each item's href and those of the properties it has (all when null).</summary>
        private void MultiStatus(HttpListenerResponse response, IEnumerable<WorkspaceResource> items, List<string> properties)
        {
            var document = new XmlDocument();
            var root = (XmlElement)document.AppendChild(document.CreateElement("a", "multistatus", "DAV:"));
            root.SetAttribute("xmlns:c", "xml:");
            foreach (WorkspaceResource item in items)
            {
                var answer = root.AppendChild(document.CreateElement("a", "response", "DAV:"));
                answer.AppendChild(document.CreateElement("a", "href", "DAV:")).InnerText = Href(item);
                var propstat = answer.AppendChild(document.CreateElement("a", "propstat", "DAV:"));
                propstat.AppendChild(document.CreateElement("a", "status", "DAV:")).InnerText = "HTTP/1.1 200 OK";
                var prop = propstat.AppendChild(document.CreateElement("a", "prop", "DAV:"));
                var values = new Dictionary<string, List<string>>(item.Properties);
                values["DAV:href"] = new List<string> { Href(item) };
                string parent = item.UrlPath.Substring(0, item.UrlPath.LastIndexOf('/'));
                if (item.Parent != null)
                    values["DAV:parentname"] = new List<string> { Href(parent) };
                if (item.VersionOf != null)
                    values["urn:schemas-microsoft-com:publishing:BaseDoc"] = new List<string> { Href(parent.Substring(0, parent.Length - WorkspaceFolder.VersionsExtension.Length)) };
                foreach (string name in (properties ?? values.Keys.ToList()).Distinct())
                {
                    List<string> value;
                    if (!values.TryGetValue(name, out value))
                        continue;
                    int cut = name.LastIndexOfAny(new[] { ':', '#', '/' });
                    string ns = name.Substring(0, cut + 1).TrimEnd('#');
                    var element = prop.AppendChild(document.CreateElement(ns == "DAV:" ? "a" : null, XmlConvert.EncodeLocalName(name.Substring(cut + 1)), ns));
                    if (value.Count == 1)
                        element.InnerText = value[0];
                    else
                        foreach (string one in value)
                            element.AppendChild(document.CreateElement("c", "v", "xml:")).InnerText = one;
                }
            }
            response.StatusCode = 207;
            response.ContentType = "text/xml; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(document.OuterXml);
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
