// Stand-in for a Confluence server (no server can be had here). It answers, on localhost, the
// REST calls the Confluence exporter makes while it exports spaces: server manifest, current user,
// users, spaces, pages and their children, attachments (list and download), comments, labels,
// versions, restrictions, groups and the storage-to-view conversion. Content comes from a folder:
//   <folder>/<SPACEKEY>/_space.txt            first line: the space name (optional)
//   <folder>/<SPACEKEY>/<Title>.html          a page; its body in storage format
//   <folder>/<SPACEKEY>/<Title>/<Child>.html  child pages of <Title>
//   <folder>/<SPACEKEY>/<Title>.attachments/  the page's attachments (any files)
//   <folder>/<SPACEKEY>/<Title>.comments/*.html  the page's comments
//   <folder>/<SPACEKEY>/<Title>.versions/     the page's earlier versions, one body a file, in name order
//                                             (version 1, 2, ...); <Title>.html is the version after them
// Ids are given in the order the files are read (sorted by path); an earlier version is its own
// (historical) content, as Confluence keeps it, listed only in its page's versions. Sign-in: the calls that need a
// user must carry basic authentication; the user named there is taken as signed in, without any
// check of the password (the stand-in keeps no accounts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConfluenceStandIn
{
    public class ConfluenceServer : IDisposable
    {
        public const string Version = "7.13.0";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly List<Space> _spaces = new List<Space>();
        private readonly Dictionary<long, Content> _content = new Dictionary<long, Content>();
        private Thread _thread;
        private long _nextId = 1001;

        /// <summary>
        /// Reads the spaces from contentFolder and gets ready to listen on url (http://localhost:port/).
        /// </summary>
        public ConfluenceServer(string url, string contentFolder)
        {
            _baseUrl = url.TrimEnd('/');
            _listener.Prefixes.Add(_baseUrl + "/");
            foreach (var folder in Directory.GetDirectories(contentFolder).OrderBy(f => f, StringComparer.Ordinal))
            {
                var key = Path.GetFileName(folder);
                var nameFile = Path.Combine(folder, "_space.txt");
                var space = new Space
                {
                    Key = key,
                    Name = File.Exists(nameFile) ? File.ReadLines(nameFile).FirstOrDefault()?.Trim() ?? key : key,
                    Type = key.StartsWith("~") ? "personal" : "global"
                };
                _spaces.Add(space);
                ReadPages(space, folder, null);
            }
        }

        /// <summary>Requests answered, as "METHOD path", in order.</summary>
        public List<string> Requests { get; } = new List<string>();

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Confluence stand-in" };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }

            _listener.Close();
        }

        #region Content

        private class Space
        {
            public string Key;
            public string Name;
            public string Type;
            public long HomePage;
        }

        private class Content
        {
            public long Id;
            public string Type;
            public string Title;
            public Space Space;
            public Content Parent;
            public string Body;
            public string FilePath;
            public DateTime Created;
            public DateTime Modified;
            public int Number = 1;
            public Content Current;
        }

        private void ReadPages(Space space, string folder, Content parent)
        {
            foreach (var file in Directory.GetFiles(folder, "*.html").OrderBy(f => f, StringComparer.Ordinal))
            {
                var page = Add(new Content
                {
                    Type = "page",
                    Title = Path.GetFileNameWithoutExtension(file),
                    Space = space,
                    Parent = parent,
                    Body = File.ReadAllText(file),
                    FilePath = file,
                    Created = File.GetCreationTimeUtc(file),
                    Modified = File.GetLastWriteTimeUtc(file)
                });
                if (parent == null && space.HomePage == 0)
                {
                    space.HomePage = page.Id;
                }

                var stem = Path.Combine(folder, page.Title);
                var earlier = Directory.Exists(stem + ".versions") ? Directory.GetFiles(stem + ".versions").OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
                page.Number = earlier.Count + 1;
                for (var i = 0; i < earlier.Count; i++)
                {
                    Add(new Content { Type = "page", Title = page.Title, Space = space, Parent = parent, Current = page, Number = i + 1, Body = File.ReadAllText(earlier[i]), FilePath = earlier[i], Created = page.Created, Modified = File.GetLastWriteTimeUtc(earlier[i]) });
                }

                if (Directory.Exists(stem + ".attachments"))
                {
                    foreach (var attachment in Directory.GetFiles(stem + ".attachments").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        Add(new Content { Type = "attachment", Title = Path.GetFileName(attachment), Space = space, Parent = page, FilePath = attachment, Created = File.GetCreationTimeUtc(attachment), Modified = File.GetLastWriteTimeUtc(attachment) });
                    }
                }

                if (Directory.Exists(stem + ".comments"))
                {
                    foreach (var comment in Directory.GetFiles(stem + ".comments", "*.html").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        Add(new Content { Type = "comment", Title = "Re: " + page.Title, Space = space, Parent = page, Body = File.ReadAllText(comment), FilePath = comment, Created = File.GetCreationTimeUtc(comment), Modified = File.GetLastWriteTimeUtc(comment) });
                    }
                }

                if (Directory.Exists(stem))
                {
                    ReadPages(space, stem, page);
                }
            }
        }

        private Content Add(Content content)
        {
            content.Id = _nextId++;
            _content.Add(content.Id, content);
            return content;
        }

        #endregion

        #region HTTP

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            lock (Requests)
            {
                Requests.Add(request.HttpMethod + " " + path);
            }

            try
            {
                if (path == "/rest/applinks/1.0/manifest.json")
                {
                    WriteJson(response, new JObject { ["id"] = "confluence-stand-in", ["name"] = "Confluence", ["typeId"] = "confluence", ["version"] = Version, ["buildNumber"] = 8703, ["url"] = _baseUrl });
                    return;
                }

                var user = SignedInUser(request);
                if (user == null)
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"Confluence\"");
                    Write(response, HttpStatusCode.Unauthorized, "text/plain", Encoding.UTF8.GetBytes("Basic authentication required"));
                    return;
                }

                if (!Route(request, response, path, user))
                {
                    Write(response, HttpStatusCode.NotFound, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
                }
            }
            catch (Exception ex)
            {
                Write(response, HttpStatusCode.InternalServerError, "text/plain", Encoding.UTF8.GetBytes(ex.ToString()));
            }
        }

        /// <summary>
        /// The user named in the request's basic authentication; null when it carries none.
        /// </summary>
        private static string SignedInUser(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            var name = pair.Split(new[] { ':' }, 2)[0];
            return name.Length == 0 ? null : name;
        }

        private bool Route(HttpListenerRequest request, HttpListenerResponse response, string path, string user)
        {
            var query = request.QueryString;
            Match match;
            if (request.HttpMethod == "POST")
            {
                if (path == "/rest/api/contentbody/convert/view")
                {
                    var body = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                    long id;
                    long.TryParse(query["contentIdContext"], out id);
                    _content.TryGetValue(id, out var context);
                    WriteJson(response, new JObject { ["value"] = ToView((string)body["value"], context), ["representation"] = "view" });
                    return true;
                }

                return false;
            }

            if (path == "/rest/api/user/current")
            {
                WriteJson(response, User(user));
                return true;
            }

            if (path == "/rest/api/user")
            {
                var name = query["username"] ?? query["key"];
                WriteJson(response, User(name));
                return true;
            }

            if (path == "/rest/api/space")
            {
                var type = query["type"];
                WriteList(response, request, _spaces.Where(s => type == null || s.Type == type).Select(SpaceJson));
                return true;
            }

            if ((match = Regex.Match(path, @"^/rest/api/space/(?<key>[^/]+)$")).Success)
            {
                var space = _spaces.FirstOrDefault(s => s.Key == Uri.UnescapeDataString(match.Groups["key"].Value));
                if (space == null)
                {
                    return false;
                }

                var json = SpaceJson(space);
                json["description"] = new JObject { ["plain"] = new JObject { ["value"] = space.Name, ["representation"] = "plain" } };
                json["homepage"] = new JObject { ["id"] = space.HomePage.ToString() };
                json["permissions"] = new JArray();
                WriteJson(response, json);
                return true;
            }

            if (path == "/rest/api/content")
            {
                var type = query["type"] ?? "page";
                var items = _content.Values.Where(c => c.Type == type && c.Current == null && (query["spaceKey"] == null || c.Space.Key == query["spaceKey"]) && (query["title"] == null || c.Title == query["title"]));
                WriteList(response, request, items.Select(ContentJson));
                return true;
            }

            if ((match = Regex.Match(path, @"^/rest/api/content/(?<id>\d+)(?<rest>/.*)?$")).Success)
            {
                if (!_content.TryGetValue(long.Parse(match.Groups["id"].Value), out var content))
                {
                    return false;
                }

                switch (match.Groups["rest"].Value)
                {
                    case "":
                        WriteJson(response, ContentJson(content));
                        return true;
                    case "/child/page":
                        WriteList(response, request, Children(content, "page").Select(ContentJson));
                        return true;
                    case "/child/attachment":
                        WriteList(response, request, Children(content, "attachment").Select(ContentJson));
                        return true;
                    case "/child/comment":
                        WriteList(response, request, Children(content, "comment").Select(ContentJson));
                        return true;
                    case "/label":
                        WriteList(response, request, Enumerable.Empty<JObject>());
                        return true;
                    case "/version":
                        WriteList(response, request, _content.Values.Where(c => c == content || c.Current == content).OrderByDescending(c => c.Number).Select(c =>
                        {
                            var version = VersionJson(c);
                            version["content"] = new JObject { ["id"] = c.Id.ToString(), ["type"] = c.Type, ["status"] = Status(c) };
                            return version;
                        }));
                        return true;
                }

                if (match.Groups["rest"].Value.StartsWith("/restriction/byOperation/"))
                {
                    var operation = match.Groups["rest"].Value.Substring("/restriction/byOperation/".Length);
                    WriteJson(response, new JObject
                    {
                        ["operation"] = operation,
                        ["restrictions"] = new JObject { ["user"] = new JObject { ["results"] = new JArray() }, ["group"] = new JObject { ["results"] = new JArray() } }
                    });
                    return true;
                }

                return false;
            }

            if ((match = Regex.Match(path, @"^/download/attachments/(?<id>\d+)/(?<name>[^/]+)$")).Success)
            {
                var name = Uri.UnescapeDataString(match.Groups["name"].Value);
                var attachment = _content.Values.FirstOrDefault(c => c.Type == "attachment" && c.Parent.Id == long.Parse(match.Groups["id"].Value) && c.Title == name);
                if (attachment == null)
                {
                    return false;
                }

                Write(response, HttpStatusCode.OK, MimeMapping.GetMimeMapping(name), File.ReadAllBytes(attachment.FilePath));
                return true;
            }

            if (path == "/rest/api/group")
            {
                WriteList(response, request, new[] { new JObject { ["type"] = "group", ["name"] = "confluence-users" } });
                return true;
            }

            if ((match = Regex.Match(path, @"^/rest/api/group/(?<name>[^/]+)(?<member>/member)?$")).Success)
            {
                if (match.Groups["name"].Value != "confluence-users")
                {
                    return false;
                }

                if (match.Groups["member"].Success)
                {
                    WriteList(response, request, Enumerable.Empty<JObject>());
                }
                else
                {
                    WriteJson(response, new JObject { ["type"] = "group", ["name"] = "confluence-users" });
                }

                return true;
            }

            return false;
        }

        #endregion

        #region JSON

        private JObject User(string name)
        {
            return new JObject
            {
                ["type"] = "known",
                ["username"] = name,
                ["userKey"] = name,
                ["displayName"] = name,
                ["_links"] = new JObject { ["webui"] = "/display/~" + name }
            };
        }

        private JObject SpaceJson(Space space)
        {
            return new JObject
            {
                ["id"] = Math.Abs(space.Key.GetHashCode()),
                ["key"] = space.Key,
                ["name"] = space.Name,
                ["type"] = space.Type,
                ["_links"] = new JObject { ["webui"] = "/display/" + space.Key, ["self"] = _baseUrl + "/rest/api/space/" + space.Key }
            };
        }

        private IEnumerable<Content> Children(Content parent, string type)
        {
            return _content.Values.Where(c => c.Parent == parent && c.Type == type && c.Current == null);
        }

        private JObject VersionJson(Content content)
        {
            return new JObject { ["by"] = User("admin"), ["when"] = content.Modified, ["number"] = content.Number };
        }

        private static string Status(Content content)
        {
            return content.Current == null ? "current" : "historical";
        }

        private JObject ContentJson(Content content)
        {
            var json = new JObject
            {
                ["id"] = content.Id.ToString(),
                ["type"] = content.Type,
                ["status"] = Status(content),
                ["title"] = content.Title,
                ["space"] = new JObject { ["key"] = content.Space.Key, ["name"] = content.Space.Name, ["homepage"] = new JObject { ["id"] = content.Space.HomePage.ToString() } },
                ["history"] = new JObject { ["latest"] = content.Current == null, ["createdBy"] = User("admin"), ["createdDate"] = content.Created },
                ["version"] = VersionJson(content),
                ["ancestors"] = new JArray(Ancestors(content).Select(a => new JObject { ["id"] = a.Id.ToString(), ["type"] = a.Type, ["title"] = a.Title })),
                ["_links"] = new JObject { ["webui"] = WebUi(content), ["self"] = _baseUrl + "/rest/api/content/" + content.Id }
            };
            if (content.Type == "attachment")
            {
                json["extensions"] = new JObject { ["mediaType"] = MimeMapping.GetMimeMapping(content.Title), ["fileSize"] = new FileInfo(content.FilePath).Length, ["comment"] = string.Empty };
                json["_links"]["download"] = "/download/attachments/" + content.Parent.Id + "/" + Uri.EscapeDataString(content.Title) + "?version=1";
            }
            else
            {
                json["body"] = new JObject
                {
                    ["storage"] = new JObject { ["value"] = content.Body, ["representation"] = "storage" },
                    ["view"] = new JObject { ["value"] = ToView(content.Body, content), ["representation"] = "view" }
                };
            }

            if (content.Type == "comment")
            {
                json["container"] = new JObject { ["id"] = content.Parent.Id.ToString(), ["type"] = content.Parent.Type };
            }

            return json;
        }

        private static IEnumerable<Content> Ancestors(Content content)
        {
            var list = new List<Content>();
            for (var parent = content.Parent; parent != null; parent = parent.Parent)
            {
                list.Insert(0, parent);
            }

            return list;
        }

        private string WebUi(Content content)
        {
            switch (content.Type)
            {
                case "attachment":
                    return "/pages/viewpageattachments.action?pageId=" + content.Parent.Id;
                case "comment":
                    return "/pages/viewpage.action?pageId=" + content.Parent.Id + "#comment-" + content.Id;
                default:
                    return "/display/" + content.Space.Key + "/" + Uri.EscapeDataString(content.Title).Replace("%20", "+");
            }
        }

        /// <summary>
        /// Storage format to view HTML, as far as pages kept as files need it: images and links to
        /// attachments and pages become img and a elements; other markup stays as it is.
        /// </summary>
        private string ToView(string storage, Content context)
        {
            var page = context?.Type == "comment" ? context.Parent : context;
            var html = Regex.Replace(storage ?? string.Empty, @"<ac:image[^>]*>\s*<ri:attachment ri:filename=""(?<name>[^""]+)""\s*/>\s*</ac:image>", m =>
                "<img class=\"confluence-embedded-image\" src=\"" + _baseUrl + "/download/attachments/" + page?.Id + "/" + Uri.EscapeDataString(HttpUtility.HtmlDecode(m.Groups["name"].Value)) + "\" />");
            html = Regex.Replace(html, @"<ac:link[^>]*>\s*<ri:attachment ri:filename=""(?<name>[^""]+)""\s*/>\s*</ac:link>", m =>
                "<a href=\"" + _baseUrl + "/download/attachments/" + page?.Id + "/" + Uri.EscapeDataString(HttpUtility.HtmlDecode(m.Groups["name"].Value)) + "\">" + m.Groups["name"].Value + "</a>");
            html = Regex.Replace(html, @"<ac:link[^>]*>\s*<ri:page ri:content-title=""(?<title>[^""]+)""(\s+ri:space-key=""(?<space>[^""]+)"")?\s*/>\s*</ac:link>", m =>
            {
                var title = HttpUtility.HtmlDecode(m.Groups["title"].Value);
                var space = m.Groups["space"].Success ? m.Groups["space"].Value : page?.Space.Key;
                var target = _content.Values.FirstOrDefault(c => c.Type == "page" && c.Title == title && c.Space.Key == space);
                var href = target != null ? _baseUrl + WebUi(target) : _baseUrl + "/display/" + space + "/" + Uri.EscapeDataString(title).Replace("%20", "+");
                return "<a href=\"" + href + "\">" + m.Groups["title"].Value + "</a>";
            });
            return html;
        }

        private void WriteList(HttpListenerResponse response, HttpListenerRequest request, IEnumerable<JObject> items)
        {
            var query = request.QueryString;
            int start, limit;
            if (!int.TryParse(query["start"], out start))
            {
                start = 0;
            }

            if (!int.TryParse(query["limit"], out limit) || limit <= 0)
            {
                limit = 25;
            }

            var all = items.ToList();
            var page = all.Skip(start).Take(limit).ToList();
            var json = new JObject { ["results"] = new JArray(page), ["start"] = start, ["limit"] = limit, ["size"] = page.Count, ["_links"] = new JObject { ["base"] = _baseUrl } };
            if (start + limit < all.Count)
            {
                var next = HttpUtility.ParseQueryString(string.Empty);
                foreach (string key in query)
                {
                    next[key] = query[key];
                }

                next["start"] = (start + limit).ToString();
                next["limit"] = limit.ToString();
                json["_links"]["next"] = request.Url.AbsolutePath + "?" + next;
            }

            WriteJson(response, json);
        }

        private static void WriteJson(HttpListenerResponse response, JObject json)
        {
            Write(response, HttpStatusCode.OK, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode status, string contentType, byte[] body)
        {
            response.StatusCode = (int)status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        #endregion
    }
}
