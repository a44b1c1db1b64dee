// Stand-in for Microsoft Graph on this machine: a small HTTP server that answers the directory
// reads of the O365 Active Directory service (me, organization, sites/root, users, groups and their
// delta queries, with $filter "a eq b and ..." , $top and next links) from a JSON file. Only requests
// carrying the token that SignIn wrote into the service's token cache are served.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GraphStandIn
{
    public class GraphStandInServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _dataFile;
        readonly string _accessToken;
        readonly string _prefix;
        Thread _thread;

        /// <param name="prefix">For example http://localhost:8734/ ; requests are read under its v1.0/.</param>
        /// <param name="dataFile">JSON with "organization", "rootSite", "signedInUser", "users" and "groups".</param>
        /// <param name="accessToken">The bearer token a request must carry.</param>
        public GraphStandInServer(string prefix, string dataFile, string accessToken)
        {
            _prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _dataFile = dataFile;
            _accessToken = accessToken;
            _listener.Prefixes.Add(_prefix);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "GraphStandIn" };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Listen()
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

        void Answer(HttpListenerContext context)
        {
            int status = 200;
            JToken body;
            try
            {
                if (context.Request.Headers["Authorization"] != "Bearer " + _accessToken)
                {
                    status = 401;
                    body = Error("InvalidAuthenticationToken", "Access token is empty or not valid.");
                }
                else
                {
                    body = Get(context.Request.Url);
                    if (body == null)
                    {
                        status = 404;
                        body = Error("Request_ResourceNotFound", "Resource '" + context.Request.Url.AbsolutePath + "' does not exist.");
                    }
                }
            }
            catch (ArgumentException ex)
            {
                status = 400;
                body = Error("BadRequest", ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static JObject Error(string code, string message)
        {
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };
        }

        JToken Get(Uri url)
        {
            JObject data = JObject.Parse(File.ReadAllText(_dataFile));
            string path = Uri.UnescapeDataString(url.AbsolutePath).Trim('/');
            string root = new Uri(_prefix).AbsolutePath.Trim('/');
            if (root.Length > 0)
                path = path.StartsWith(root + "/") ? path.Substring(root.Length + 1) : "";
            var query = ParseQuery(url.Query);

            switch (path.ToLowerInvariant())
            {
                case "v1.0/me":
                    string upn = (string)data["signedInUser"];
                    return ((JArray)data["users"]).FirstOrDefault(u => string.Equals((string)u["userPrincipalName"], upn, StringComparison.OrdinalIgnoreCase));
                case "v1.0/organization":
                    return new JObject { ["value"] = new JArray(data["organization"]) };
                case "v1.0/sites/root":
                    return data["rootSite"];
                case "v1.0/users":
                case "v1.0/groups":
                    return Page(url, Filter((JArray)data[path.Substring(5)], query), query);
                case "v1.0/users/delta":
                case "v1.0/groups/delta":
                    return Delta(url, (JArray)data[path.Substring(5, path.Length - 11)], query);
                default:
                    return null;
            }
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[name] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// Keeps the items that meet every "property eq value" clause of $filter (joined by "and");
        /// names and text values are compared ignoring case.
        /// </summary>
        static List<JToken> Filter(JArray items, Dictionary<string, string> query)
        {
            IEnumerable<JToken> result = items;
            string filter;
            if (query.TryGetValue("$filter", out filter))
            {
                foreach (string clause in filter.Split(new[] { " and " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = clause.Trim().Split(new[] { ' ' }, 3);
                    if (parts.Length != 3 || !parts[1].Equals("eq", StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException("Unsupported filter clause: " + clause);
                    string name = parts[0];
                    string value = parts[2].Trim('\'');
                    result = result.Where(item =>
                    {
                        JToken field = ((JObject)item).GetValue(name, StringComparison.OrdinalIgnoreCase);
                        return field != null && string.Equals(field.Type == JTokenType.Boolean ? field.ToString().ToLowerInvariant() : (string)field, value, StringComparison.OrdinalIgnoreCase);
                    });
                }
            }
            return result.ToList();
        }

        /// <summary>
        /// One page of at most $top items (100 without it), from $skiptoken on, with a next link
        /// while items remain.
        /// </summary>
        static JObject Page(Uri url, List<JToken> items, Dictionary<string, string> query)
        {
            string value;
            int top = query.TryGetValue("$top", out value) ? int.Parse(value) : 100;
            int skip = query.TryGetValue("$skiptoken", out value) ? int.Parse(value) : 0;
            var page = new JObject { ["value"] = new JArray(items.Skip(skip).Take(top)) };
            if (skip + top < items.Count)
            {
                query["$skiptoken"] = (skip + top).ToString();
                page["@odata.nextLink"] = url.GetLeftPart(UriPartial.Path) + "?" + string.Join("&", query.Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)));
            }
            return page;
        }

        /// <summary>
        /// The delta token is the data file's write time: a round from the current token brings no
        /// changes; any other round (or the first) brings every item.
        /// </summary>
        JObject Delta(Uri url, JArray items, Dictionary<string, string> query)
        {
            string token = File.GetLastWriteTimeUtc(_dataFile).Ticks.ToString();
            string given;
            bool current = query.TryGetValue("$deltatoken", out given) && given == token;
            return new JObject
            {
                ["value"] = current ? new JArray() : items,
                ["@odata.deltaLink"] = url.GetLeftPart(UriPartial.Path) + "?$deltatoken=" + token
            };
        }
    }
}
