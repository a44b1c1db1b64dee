// Stand-in for a SharePoint 2003 server's web services on this machine (no SharePoint Portal Server
// 2003 can be had here): a small HTTP server answering the SOAP calls the Deployer's 2003 contents
// manager sends, over webs, lists, folders and documents it keeps in a folder:
//   _vti_bin/Webs.asmx      GetWeb, GetWebCollection
//   _vti_bin/SiteData.asmx  GetWeb (with its permissions and site groups, see Security.cs)
//   _vti_bin/Lists.asmx     GetListCollection, GetList, GetListItems (CAML Eq/Neq/And/Or, QueryOptions
//                           Folder), UpdateListItems (New folder, Update, Delete), UpdateList (title,
//                           description, versioning, new fields), DeleteList
//   _vti_bin/Versions.asmx  GetVersions
//   _vti_bin/UserGroup.asmx GetUserCollectionFromSite, GetGroupCollectionFromSite, GetUserCollectionFromGroup
//                           (a site collection's users: the account the stand-in makes its changes as)
//   _vti_adm/Admin.asmx     GetLanguages (the languages of the webs kept)
//   HTTP PUT of a document (a new item, or a new version of one when its library keeps versions) and
//   GET of a document or of an earlier version (<web>/_vti_history/<n>/<path>).
// The webs, lists and items are kept in <folder>/_site.xml, a document's bytes at its path under the
// folder. Any other call, or a web, list or item that is not kept, is answered with a SOAP fault or
// an HTTP error.
using System;
using System.Collections.Generic;
using System.Globalization;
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
    public partial class SharePointSoapServer : IDisposable
    {
        const string SoapEnvelopeNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string SharePointSoapNs = "http://schemas.microsoft.com/sharepoint/soap/";
        const string DirectoryNs = "http://schemas.microsoft.com/sharepoint/soap/directory/";
        const string ContentFile = "_site.xml";

        readonly HttpListener _listener = new HttpListener();
        readonly XmlDocument _content = new XmlDocument();
        readonly bool _ownsFolder;
        Thread _thread;

        /// <summary>Listens on http://localhost:{a free port}/, keeping its content in a new temporary folder (removed on Dispose).</summary>
        public SharePointSoapServer() : this(null, null)
        {
        }

        /// <summary>
        /// Listens on url (a free port on localhost when null) and keeps its content in folder (a new
        /// temporary folder when null), reading what an earlier run left there.
        /// </summary>
        public SharePointSoapServer(string url, string folder)
        {
            if (url == null)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                url = "http://localhost:" + port + "/";
            }
            Url = url.TrimEnd('/') + "/";
            _ownsFolder = folder == null;
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "sharepoint-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string contentPath = Path.Combine(Folder, ContentFile);
            if (File.Exists(contentPath))
                _content.Load(contentPath);
            else
                _content.LoadXml("<Server />");
            _listener.Prefixes.Add(Url);
        }

        /// <summary>The server's root, e.g. http://localhost:40123/ .</summary>
        public string Url { get; private set; }

        /// <summary>The folder holding _site.xml and the documents.</summary>
        public string Folder { get; private set; }

        /// <summary>Keeps a web under its full url (English, LCID 1033).</summary>
        public void AddWeb(string url, string title, string description)
        {
            lock (_content)
            {
                string path = RelativePath(url);
                XmlElement web = FindWeb(path) ?? (XmlElement)_content.DocumentElement.AppendChild(_content.CreateElement("Web"));
                web.SetAttribute("Url", path);
                web.SetAttribute("Id", web.GetAttribute("Id") != "" ? web.GetAttribute("Id") : Guid.NewGuid().ToString("B"));
                web.SetAttribute("Title", title);
                web.SetAttribute("Description", description ?? "");
                web.SetAttribute("Language", "1033");
                if (SiteCollection(web) == web && web.SelectSingleNode("User") == null)
                {
                    XmlElement user = Child(web, "User");
                    user.SetAttribute("ID", "1");
                    user.SetAttribute("Name", "Stand-in user");
                    user.SetAttribute("LoginName", "STANDIN\\user");
                    user.SetAttribute("Email", "");
                    user.SetAttribute("IsSiteAdmin", "True");
                    user.SetAttribute("IsDomainGroup", "False");
                    AddDefaultRoles(web);
                }
                Save();
            }
        }

        /// <summary>
        /// Keeps a list in the web at webUrl: a document library (template 101, base type 1) or a
        /// generic list (100, base type 0), with the fields such a list has and the given extra text
        /// fields. Returns its id.
        /// </summary>
        public Guid AddList(string webUrl, string title, int serverTemplate, bool enableVersioning, params string[] textFields)
        {
            lock (_content)
            {
                XmlElement web = FindWeb(RelativePath(webUrl));
                if (web == null)
                    throw new InvalidOperationException("The web " + webUrl + " does not exist.");
                var id = Guid.NewGuid();
                XmlElement list = Child(web, "List");
                bool library = serverTemplate == 101;
                list.SetAttribute("ID", id.ToString("B").ToUpperInvariant());
                list.SetAttribute("Title", title);
                list.SetAttribute("RootFolder", library ? title : "Lists/" + title);
                list.SetAttribute("ServerTemplate", serverTemplate.ToString(CultureInfo.InvariantCulture));
                list.SetAttribute("BaseType", library ? "1" : "0");
                list.SetAttribute("EnableVersioning", enableVersioning ? "True" : "False");
                list.SetAttribute("Description", "");
                list.SetAttribute("NextId", "1");
                XmlElement fields = Child(list, "Fields");
                AddField(fields, "ID", "ID", "Counter", true);
                AddField(fields, "Title", "Title", "Text", false);
                AddField(fields, "Created", "Created", "DateTime", false);
                AddField(fields, "Modified", "Modified", "DateTime", false);
                AddField(fields, "Author", "Created By", "User", true);
                AddField(fields, "Editor", "Modified By", "User", true);
                AddField(fields, "FileRef", "URL Path", "Lookup", true).SetAttribute("Hidden", "TRUE");
                AddField(fields, "FSObjType", "Item Type", "Lookup", true).SetAttribute("Hidden", "TRUE");
                AddField(fields, "owshiddenversion", "owshiddenversion", "Integer", true).SetAttribute("Hidden", "TRUE");
                if (library)
                {
                    AddField(fields, "FileLeafRef", "Name", "File", false);
                    AddField(fields, "File_x0020_Size", "File Size", "Lookup", true).SetAttribute("Hidden", "TRUE");
                    AddField(fields, "FileSizeDisplay", "File Size", "Computed", true);
                }
                foreach (string field in textFields)
                    AddField(fields, field, field, "Text", false);
                Save();
                return id;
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
                try
                {
                    if (context.Request.HttpMethod == "PUT")
                        Reply(context, Put(Uri.UnescapeDataString(context.Request.Url.AbsolutePath), context.Request), "text/plain", new byte[0]);
                    else if (context.Request.HttpMethod == "GET")
                        Reply(context, 200, "application/octet-stream", Get(Uri.UnescapeDataString(context.Request.Url.AbsolutePath)));
                    else if (context.Request.Url.AbsolutePath.EndsWith("/_vti_aut/author.dll", StringComparison.OrdinalIgnoreCase))
                        Reply(context, 200, "application/x-vermeer-rpc", Encoding.UTF8.GetBytes(AnswerRpc(context)));
                    else
                        AnswerSoap(context);
                }
                catch (Exception e)
                {
                    try { Reply(context, e is FileNotFoundException ? 404 : 409, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
                    catch (Exception) { }
                }
            }
        }

        static void Reply(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        void AnswerSoap(HttpListenerContext context)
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
                lock (_content)
                {
                    body = Respond(Uri.UnescapeDataString(context.Request.Url.AbsolutePath), call);
                }
            }
            catch (Exception e)
            {
                status = 500;
                body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
            }
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapEnvelopeNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
            Reply(context, status, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope));
        }

        string Respond(string path, XmlElement call)
        {
            int service = path.LastIndexOf("/_vti_", StringComparison.OrdinalIgnoreCase);
            if (call == null || service < 0)
                throw new InvalidOperationException("No such web method at " + path);
            string serviceName = path.Substring(service + 1).ToLowerInvariant();
            XmlElement web = FindWeb(path.Substring(0, service).Trim('/'));
            if (web == null)
                throw new InvalidOperationException("There is no web at " + Url + path.Substring(0, service).Trim('/'));
            string served = RespondDeploy(serviceName, call, web);
            if (served != null)
                return served;
            string result;
            string securityAreasOrColumns = RespondSecurityAreasOrColumns(serviceName, call, web);
            if (securityAreasOrColumns != null)
                return securityAreasOrColumns;
            switch (serviceName + "/" + call.LocalName)
            {
                case "_vti_bin/webs.asmx/GetWeb":
                    string webUrl = Arg(call, "webUrl");
                    string webPath = webUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? RelativePath(webUrl) : (web.GetAttribute("Url") + "/" + webUrl.Trim('/')).Trim('/');
                    XmlElement asked = FindWeb(webPath);
                    if (asked == null)
                        throw new InvalidOperationException("The web " + Url + webPath + " does not exist.");
                    return Wrap(call, WebElement(asked));
                case "_vti_bin/webs.asmx/GetWebCollection":
                    return Wrap(call, "<Webs>" + string.Concat(SubWebs(web).Select(WebElement)) + "</Webs>");
                case "_vti_bin/sitedata.asmx/GetWeb":
                    return SiteDataWeb(call, web);
                case "_vti_adm/admin.asmx/GetLanguages":
                    return Wrap(call, "<Languages>" + string.Concat(_content.DocumentElement.SelectNodes("Web").Cast<XmlElement>()
                        .Select(w => w.GetAttribute("Language")).Distinct().Select(l => "<LCID>" + l + "</LCID>")) + "</Languages>");
                case "_vti_bin/lists.asmx/GetListCollection":
                    return Wrap(call, "<Lists>" + string.Concat(web.SelectNodes("List").Cast<XmlElement>().Select(l => ListElement(web, l, false))) + "</Lists>");
                case "_vti_bin/lists.asmx/GetList":
                    return Wrap(call, ListElement(web, FindList(web, Arg(call, "listName")), true));
                case "_vti_bin/lists.asmx/GetListItems":
                    return Wrap(call, ListItems(web, FindList(web, Arg(call, "listName")), call));
                case "_vti_bin/lists.asmx/UpdateListItems":
                    result = UpdateListItems(web, FindList(web, Arg(call, "listName")), call["updates", call.NamespaceURI]);
                    Save();
                    return Wrap(call, result);
                case "_vti_bin/usergroup.asmx/GetUserCollectionFromSite":
                    return Wrap(call, "<GetUserCollectionFromSite xmlns=\"" + DirectoryNs + "\"><Users>" + string.Concat(SiteCollection(web).SelectNodes("User").Cast<XmlElement>().Select(u => u.OuterXml)) + "</Users></GetUserCollectionFromSite>");
                case "_vti_bin/usergroup.asmx/GetGroupCollectionFromSite":
                    return Wrap(call, "<GetGroupCollectionFromSite xmlns=\"" + DirectoryNs + "\"><Groups>" + string.Concat(SiteCollection(web).SelectNodes("Group").Cast<XmlElement>().Select(g => g.CloneNode(false).OuterXml)) + "</Groups></GetGroupCollectionFromSite>");
                case "_vti_bin/usergroup.asmx/GetUserCollectionFromGroup":
                    XmlElement group = SiteCollection(web).SelectNodes("Group").Cast<XmlElement>().FirstOrDefault(g => g.GetAttribute("Name") == Arg(call, "groupName"));
                    if (group == null)
                        throw new InvalidOperationException("The group " + Arg(call, "groupName") + " does not exist.");
                    return Wrap(call, "<GetUserCollectionFromGroup xmlns=\"" + DirectoryNs + "\"><Users>" + string.Concat(group.SelectNodes("User").Cast<XmlElement>().Select(u => u.OuterXml)) + "</Users></GetUserCollectionFromGroup>");
                case "_vti_bin/lists.asmx/UpdateList":
                    XmlElement updated = FindList(web, Arg(call, "listName"));
                    XmlElement properties = (XmlElement)call.SelectSingleNode("*[local-name()='listProperties']/*[local-name()='List']");
                    foreach (string attribute in new[] { "Title", "Description", "EnableVersioning" })
                        if (properties != null && properties.HasAttribute(attribute))
                            updated.SetAttribute(attribute, properties.GetAttribute(attribute));
                    var newFields = new StringBuilder();
                    foreach (XmlElement method in call.SelectNodes("*[local-name()='newFields']//*[local-name()='Method']"))
                        newFields.Append(NewField(updated, method));
                    Save();
                    return Wrap(call, "<Results><NewFields>" + newFields + "</NewFields>" + ListElement(web, updated, false).Replace("<List ", "<ListProperties ") + "</Results>");
                case "_vti_bin/lists.asmx/DeleteList":
                    XmlElement deleted = FindList(web, Arg(call, "listName"));
                    foreach (XmlElement item in deleted.SelectNodes("Item[not(contains(@Path, '/'))]").Cast<XmlElement>().ToList())
                        DeleteItem(web, deleted, item);
                    web.RemoveChild(deleted);
                    Save();
                    return "<DeleteListResponse xmlns=\"" + SharePointSoapNs + "\" />";
                case "_vti_bin/versions.asmx/GetVersions":
                    return Wrap(call, Versions(web, Arg(call, "fileName")));
                default:
                    throw new InvalidOperationException("Web method " + call.LocalName + " of " + serviceName + " is not served.");
            }
        }

        static string Arg(XmlElement call, string name)
        {
            XmlElement arg = call[name, call.NamespaceURI];
            return arg == null ? "" : arg.InnerText;
        }

        static string Wrap(XmlElement call, string result)
        {
            return "<" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\"><" + call.LocalName + "Result>" + result + "</" + call.LocalName + "Result></" + call.LocalName + "Response>";
        }

        #region Webs

        /// <summary>The top web of the site collection web is in (its nearest ancestor that has no web above it).</summary>
        XmlElement SiteCollection(XmlElement web)
        {
            for (string path = web.GetAttribute("Url"); path.Length > 0; path = web.GetAttribute("Url"))
            {
                XmlElement parent = FindWeb(ParentPath(path));
                if (parent == null)
                    break;
                web = parent;
            }
            return web;
        }

        /// <summary>The webs directly below web (a site collection under /sites/ is none of the root's).</summary>
        IEnumerable<XmlElement> SubWebs(XmlElement web)
        {
            string path = web.GetAttribute("Url");
            return _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>().Where(w =>
            {
                string child = w.GetAttribute("Url");
                int slash = child.LastIndexOf('/');
                return child != path && (slash < 0 ? "" : child.Substring(0, slash)) == path && child.Length > 0;
            });
        }

        string WebUrl(XmlElement web)
        {
            return (Url + web.GetAttribute("Url")).TrimEnd('/');
        }

        string WebElement(XmlElement web)
        {
            return "<Web Title=\"" + SecurityElement.Escape(web.GetAttribute("Title")) + "\" Url=\"" + SecurityElement.Escape(WebUrl(web)) + "\" Description=\"" + SecurityElement.Escape(web.GetAttribute("Description")) + "\" />";
        }

        string SiteDataWeb(XmlElement call, XmlElement web)
        {
            var answer = new StringBuilder("<GetWebResponse xmlns=\"" + SharePointSoapNs + "\"><GetWebResult>0</GetWebResult><sWebMetadata>");
            answer.Append("<WebID>" + web.GetAttribute("Id") + "</WebID><Title>" + SecurityElement.Escape(web.GetAttribute("Title")) + "</Title><Description>" +
                SecurityElement.Escape(web.GetAttribute("Description")) + "</Description><Author>" + SecurityElement.Escape(web.GetAttribute("Author")) +
                "</Author><Language>" + web.GetAttribute("Language") + "</Language><LastModified>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) +
                "</LastModified><LastModifiedForceRecrawl>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) +
                "</LastModifiedForceRecrawl><ValidSecurityInfo>true</ValidSecurityInfo><InheritedSecurity>" + (SiteCollection(web) != web && web["Permissions"] == null ? "true" : "false") +
                "</InheritedSecurity><AllowAnonymousAccess>false</AllowAnonymousAccess><AnonymousViewListItems>false</AnonymousViewListItems><Permissions>" +
                SecurityElement.Escape(PermissionsXml(SiteCollection(web), web)) + "</Permissions></sWebMetadata><vWebs>");
            foreach (XmlElement sub in SubWebs(web))
                answer.Append("<_sWebWithTime><Url>" + SecurityElement.Escape(WebUrl(sub)) + "</Url><LastModified>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) + "</LastModified></_sWebWithTime>");
            answer.Append("</vWebs><vLists>");
            foreach (XmlElement list in web.SelectNodes("List"))
                answer.Append("<_sListWithTime><InternalName>" + list.GetAttribute("ID") + "</InternalName><LastModified>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) +
                    "</LastModified><IsEmpty>" + (list.SelectSingleNode("Item") == null ? "true" : "false") + "</IsEmpty></_sListWithTime>");
            answer.Append("</vLists><vFPUrls />" + WebRoles(web) + "</GetWebResponse>");
            return answer.ToString();
        }

        #endregion

        #region Lists and items

        XmlElement FindList(XmlElement web, string listName)
        {
            XmlElement list = web.SelectNodes("List").Cast<XmlElement>().FirstOrDefault(l =>
                string.Equals(l.GetAttribute("ID"), listName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(l.GetAttribute("ID").Trim('{', '}'), listName.Trim('{', '}'), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(l.GetAttribute("Title"), listName, StringComparison.OrdinalIgnoreCase));
            if (list == null)
                throw new InvalidOperationException("List does not exist: " + listName);
            return list;
        }

        string ListElement(XmlElement web, XmlElement list, bool withFields)
        {
            string root = (web.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder")).Trim('/');
            var xml = new StringBuilder("<List ID=\"" + list.GetAttribute("ID") + "\" Title=\"" + SecurityElement.Escape(list.GetAttribute("Title")) +
                "\" Description=\"" + SecurityElement.Escape(list.GetAttribute("Description")) + "\" DefaultViewUrl=\"/" + SecurityElement.Escape(root) +
                (list.GetAttribute("BaseType") == "1" ? "/Forms" : "") + "/AllItems.aspx\" ServerTemplate=\"" + list.GetAttribute("ServerTemplate") +
                "\" BaseType=\"" + list.GetAttribute("BaseType") + "\" EnableVersioning=\"" + list.GetAttribute("EnableVersioning") +
                "\" ItemCount=\"" + list.SelectNodes("Item").Count + "\" Hidden=\"False\" Version=\"" + list.GetAttribute("NextId") + "\"");
            if (!withFields)
                return xml + " />";
            return xml + ">" + list["Fields"].OuterXml + "</List>";
        }

        /// <summary>The rows of the items in the folder the query options name (the list's root when none), that match the query.</summary>
        string ListItems(XmlElement web, XmlElement list, XmlElement call)
        {
            XmlNode folderNode = call.SelectSingleNode("*[local-name()='queryOptions']//*[local-name()='Folder']");
            string folder = folderNode == null ? "" : FolderInList(web, list, folderNode.InnerText);
            XmlNode where = call.SelectSingleNode("*[local-name()='query']//*[local-name()='Where']");
            bool recursive = call.SelectSingleNode("*[local-name()='queryOptions']//*[local-name()='ViewAttributes'][contains(@Scope,'Recursive')]") != null;
            var rows = list.SelectNodes("Item").Cast<XmlElement>()
                .Where(item => recursive ? (folder == "" || item.GetAttribute("Path").StartsWith(folder + "/")) : ParentPath(item.GetAttribute("Path")) == folder)
                .Where(item => where == null || where.FirstChild == null || Matches(web, list, item, (XmlElement)where.SelectSingleNode("*")))
                .Select(item => Row(web, list, item)).ToList();
            return "<listitems xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data ItemCount=\"" +
                rows.Count + "\">" + string.Concat(rows) + "</rs:data></listitems>";
        }

        /// <summary>A folder url (absolute, server-relative or relative to the list) as a path inside the list.</summary>
        string FolderInList(XmlElement web, XmlElement list, string url)
        {
            string path = RelativePath(url);
            string root = (web.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder")).Trim('/');
            if (path.Equals(root, StringComparison.OrdinalIgnoreCase))
                return "";
            if (path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
                return path.Substring(root.Length + 1);
            return path;
        }

        static string ParentPath(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? "" : path.Substring(0, slash);
        }

        bool Matches(XmlElement web, XmlElement list, XmlElement item, XmlElement condition)
        {
            var parts = condition.SelectNodes("*").Cast<XmlElement>().ToList();
            switch (condition.LocalName)
            {
                case "And":
                    return Matches(web, list, item, parts[0]) && Matches(web, list, item, parts[1]);
                case "Or":
                    return Matches(web, list, item, parts[0]) || Matches(web, list, item, parts[1]);
                case "Eq":
                case "Neq":
                    string field = parts.First(p => p.LocalName == "FieldRef").GetAttribute("Name");
                    string wanted = parts.First(p => p.LocalName == "Value").InnerText;
                    string value = Value(web, list, item, field);
                    if (value.Contains(";#"))
                        value = value.Substring(value.IndexOf(";#", StringComparison.Ordinal) + 2);
                    bool equal = string.Equals(value.Trim('/'), wanted.Trim('/'), StringComparison.OrdinalIgnoreCase) ||
                        (field == "FileRef" && string.Equals(value, RelativePath(wanted), StringComparison.OrdinalIgnoreCase));
                    return condition.LocalName == "Eq" ? equal : !equal;
                default:
                    throw new InvalidOperationException("The query element " + condition.LocalName + " is not served.");
            }
        }

        /// <summary>An item's value of a field as a row gives it (lookups as id;#value).</summary>
        string Value(XmlElement web, XmlElement list, XmlElement item, string field)
        {
            string id = item.GetAttribute("ID");
            string path = item.GetAttribute("Path");
            switch (field)
            {
                case "ID": return id;
                case "FileRef": return id + ";#" + (web.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder") + "/" + path).Trim('/');
                case "FileLeafRef": return id + ";#" + path.Substring(path.LastIndexOf('/') + 1);
                case "FSObjType": return id + ";#" + item.GetAttribute("FSObjType");
                case "owshiddenversion": return item.GetAttribute("Version");
                case "File_x0020_Size":
                case "FileSizeDisplay":
                    if (item.GetAttribute("FSObjType") == "1")
                        return "";
                    string size = new FileInfo(LocalPath(web, list, path)).Length.ToString(CultureInfo.InvariantCulture);
                    return field == "FileSizeDisplay" ? size : id + ";#" + size;
                default:
                    XmlElement value = item.SelectNodes("Field").Cast<XmlElement>().FirstOrDefault(f => f.GetAttribute("Name") == field);
                    return value == null ? "" : value.InnerText;
            }
        }

        string Row(XmlElement web, XmlElement list, XmlElement item)
        {
            var row = new StringBuilder("<z:row");
            foreach (XmlElement field in list["Fields"].SelectNodes("Field"))
            {
                string name = field.GetAttribute("Name");
                string value = Value(web, list, item, name);
                if (value.Length > 0)
                    row.Append(" ows_" + name + "=\"" + SecurityElement.Escape(value) + "\"");
            }
            return row + " />";
        }

        /// <summary>Runs a Batch of Methods on the list; each gives a Result with its ErrorCode and, done, the item's row.</summary>
        string UpdateListItems(XmlElement web, XmlElement list, XmlElement updates)
        {
            var results = new StringBuilder("<Results xmlns=\"" + SharePointSoapNs + "\">");
            XmlNode batch = updates == null ? null : updates.SelectSingleNode("descendant-or-self::*[local-name()='Batch']");
            if (batch == null)
                throw new InvalidOperationException("No Batch was sent.");
            foreach (XmlElement method in batch.SelectNodes("*[local-name()='Method']"))
            {
                string cmd = method.GetAttribute("Cmd");
                var values = method.SelectNodes("*[local-name()='Field']").Cast<XmlElement>().ToDictionary(f => f.GetAttribute("Name"), f => f.InnerText);
                string error = null;
                XmlElement item = null;
                try
                {
                    string id;
                    if (cmd == "New")
                    {
                        string baseName;
                        values.TryGetValue("BaseName", out baseName);
                        string fsObjType;
                        values.TryGetValue("FSObjType", out fsObjType);
                        item = NewItem(web, list, fsObjType == "1" ? baseName : null);
                    }
                    else if (values.TryGetValue("ID", out id))
                    {
                        item = list.SelectNodes("Item").Cast<XmlElement>().FirstOrDefault(i => i.GetAttribute("ID") == id);
                        if (item == null)
                            throw new InvalidOperationException("The item " + id + " does not exist. It may have been deleted by another user.");
                        if (cmd == "Delete")
                        {
                            DeleteItem(web, list, item);
                            item = null;
                        }
                        else if (cmd != "Update")
                            throw new InvalidOperationException("The command " + cmd + " is not served.");
                    }
                    else
                        throw new InvalidOperationException("No item ID was sent.");
                    if (item != null)
                        SetValues(list, item, values);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                results.Append("<Result ID=\"" + method.GetAttribute("ID") + "," + cmd + "\"><ErrorCode>" + (error == null ? "0x00000000" : "0x81020014") + "</ErrorCode>");
                if (error != null)
                    results.Append("<ErrorText>" + SecurityElement.Escape(error) + "</ErrorText>");
                if (item != null)
                    results.Append(Row(web, list, item).Replace("<z:row", "<z:row xmlns:z=\"#RowsetSchema\""));
                results.Append("</Result>");
            }
            return results + "</Results>";
        }

        /// <summary>A new field of the list from a Method's Field (its name from its display name, as SharePoint makes it); the Method's result.</summary>
        string NewField(XmlElement list, XmlElement method)
        {
            var sent = (XmlElement)method.SelectSingleNode("*[local-name()='Field']");
            string name = XmlConvert.EncodeLocalName(sent.GetAttribute("DisplayName"));
            if (name.Length == 0 || list["Fields"].SelectNodes("Field").Cast<XmlElement>().Any(f => f.GetAttribute("Name") == name))
                return "<Method ID=\"" + method.GetAttribute("ID") + "\"><ErrorCode>0x81020020</ErrorCode><ErrorText>A field named '" + SecurityElement.Escape(name) + "' is already in the list or has no name.</ErrorText></Method>";
            XmlElement field = AddField(list["Fields"], name, sent.GetAttribute("DisplayName"), sent.GetAttribute("Type"), false);
            // A lookup's list and the column of it shown.
            foreach (string attribute in new[] { "List", "ShowField" })
                if (sent.HasAttribute(attribute))
                    field.SetAttribute(attribute, sent.GetAttribute(attribute));
            return "<Method ID=\"" + method.GetAttribute("ID") + "\"><ErrorCode>0x00000000</ErrorCode>" + field.OuterXml + "</Method>";
        }

        /// <summary>Removes the item, with its versions, and a folder with what it holds.</summary>
        void DeleteItem(XmlElement web, XmlElement list, XmlElement item)
        {
            string path = item.GetAttribute("Path");
            foreach (XmlElement held in list.SelectNodes("Item").Cast<XmlElement>().Where(i => i == item || i.GetAttribute("Path").StartsWith(path + "/")).ToList())
            {
                foreach (XmlElement version in held.SelectNodes("Version"))
                    File.Delete(HistoryPath(web, list, held.GetAttribute("Path"), int.Parse(version.GetAttribute("Number"), CultureInfo.InvariantCulture)));
                list.RemoveChild(held);
            }
            string local = LocalPath(web, list, path);
            if (item.GetAttribute("FSObjType") == "1" && Directory.Exists(local))
                Directory.Delete(local, true);
            else if (File.Exists(local))
                File.Delete(local);
        }

        /// <summary>A new item of the list: a folder at folderPath (its parent must be there), or a list item.</summary>
        XmlElement NewItem(XmlElement web, XmlElement list, string folderPath)
        {
            int id = int.Parse(list.GetAttribute("NextId"), CultureInfo.InvariantCulture);
            string path = folderPath == null ? id + "_.000" : folderPath.Trim('/');
            if (folderPath != null)
            {
                if (path.Length == 0 || FindItem(list, path) != null)
                    throw new InvalidOperationException("A folder named " + path + " already exists.");
                if (ParentPath(path) != "" && FindItem(list, ParentPath(path)) == null)
                    throw new InvalidOperationException("The folder " + ParentPath(path) + " does not exist.");
                Directory.CreateDirectory(LocalPath(web, list, path));
            }
            XmlElement item = Child(list, "Item");
            item.SetAttribute("ID", id.ToString(CultureInfo.InvariantCulture));
            item.SetAttribute("Path", path);
            item.SetAttribute("FSObjType", folderPath == null ? "0" : "1");
            item.SetAttribute("Version", "1");
            list.SetAttribute("NextId", (id + 1).ToString(CultureInfo.InvariantCulture));
            string now = XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
            SetValues(list, item, new Dictionary<string, string> { { "Created", now }, { "Modified", now }, { "Author", "1;#Stand-in user" }, { "Editor", "1;#Stand-in user" } });
            return item;
        }

        XmlElement FindItem(XmlElement list, string path)
        {
            return list.SelectNodes("Item").Cast<XmlElement>().FirstOrDefault(i => string.Equals(i.GetAttribute("Path"), path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes the values of the list's fields; a field the list doesn't have fails the method.</summary>
        void SetValues(XmlElement list, XmlElement item, Dictionary<string, string> values)
        {
            foreach (var pair in values)
            {
                if (pair.Key == "ID" || pair.Key == "FSObjType" || pair.Key == "FileRef" || pair.Key == "BaseName" || pair.Key == "FileLeafRef" || pair.Key == "owshiddenversion" || pair.Key == "_ModerationStatus")
                    continue;
                if (list["Fields"].SelectNodes("Field").Cast<XmlElement>().All(f => f.GetAttribute("Name") != pair.Key))
                    throw new InvalidOperationException("The field " + pair.Key + " is not in the list " + list.GetAttribute("Title") + ".");
                XmlElement value = item.SelectNodes("Field").Cast<XmlElement>().FirstOrDefault(f => f.GetAttribute("Name") == pair.Key) ?? Child(item, "Field");
                value.SetAttribute("Name", pair.Key);
                value.InnerText = pair.Value;
            }
        }

        #endregion

        #region Documents and versions

        /// <summary>
        /// Finds the web, list and path inside the list of a server-relative path; with history set,
        /// a path under a web's _vti_history/&lt;n&gt;/ gives that version's number.
        /// </summary>
        bool Locate(string serverPath, out XmlElement web, out XmlElement list, out string path, out int historyVersion)
        {
            string relative = serverPath.Trim('/');
            historyVersion = 0;
            list = null;
            path = null;
            web = _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>()
                .Where(w => w.GetAttribute("Url") == "" || relative.StartsWith(w.GetAttribute("Url") + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(w => w.GetAttribute("Url").Length).FirstOrDefault();
            if (web == null)
                return false;
            string inWeb = relative.Substring(web.GetAttribute("Url").Length).Trim('/');
            if (inWeb.StartsWith("_vti_history/", StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = inWeb.Split(new[] { '/' }, 3);
                if (parts.Length < 3 || !int.TryParse(parts[1], out historyVersion))
                    return false;
                inWeb = parts[2];
            }
            foreach (XmlElement candidate in web.SelectNodes("List"))
            {
                string root = candidate.GetAttribute("RootFolder");
                if (inWeb.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
                {
                    list = candidate;
                    path = inWeb.Substring(root.Length + 1);
                    return true;
                }
            }
            return false;
        }

        string LocalPath(XmlElement web, XmlElement list, string path)
        {
            return Path.Combine(Folder, Path.Combine((web.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder") + "/" + path).Trim('/').Split('/')));
        }

        string HistoryPath(XmlElement web, XmlElement list, string path, int version)
        {
            return Path.Combine(Folder, Path.Combine((web.GetAttribute("Url") + "/_vti_history/" + version + "/" + list.GetAttribute("RootFolder") + "/" + path).Trim('/').Split('/')));
        }

        /// <summary>Stores a document: a new item in its folder, or the next version of the item there (201 or 200).</summary>
        int Put(string serverPath, HttpListenerRequest request)
        {
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                bytes = buffer.ToArray();
            }
            lock (_content)
            {
                XmlElement web, list;
                string path;
                int history;
                if (!Locate(serverPath, out web, out list, out path, out history) || history != 0 || list.GetAttribute("BaseType") != "1")
                    throw new InvalidOperationException("No document library holds " + serverPath);
                if (ParentPath(path) != "" && FindItem(list, ParentPath(path)) == null)
                    throw new InvalidOperationException("The folder " + ParentPath(path) + " does not exist.");
                XmlElement item = FindItem(list, path);
                int status = 200;
                string local = LocalPath(web, list, path);
                if (item == null)
                {
                    item = NewItem(web, list, null);
                    item.SetAttribute("Path", path);
                    status = 201;
                }
                else if (list.GetAttribute("EnableVersioning") == "True")
                {
                    int version = int.Parse(item.GetAttribute("Version"), CultureInfo.InvariantCulture);
                    string old = HistoryPath(web, list, path, version);
                    Directory.CreateDirectory(Path.GetDirectoryName(old));
                    File.Copy(local, old, true);
                    XmlElement kept = Child(item, "Version");
                    kept.SetAttribute("Number", version.ToString(CultureInfo.InvariantCulture));
                    kept.SetAttribute("Created", Value(web, list, item, "Modified"));
                    kept.SetAttribute("Size", new FileInfo(local).Length.ToString(CultureInfo.InvariantCulture));
                    item.SetAttribute("Version", (version + 1).ToString(CultureInfo.InvariantCulture));
                    SetValues(list, item, new Dictionary<string, string> { { "Modified", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) } });
                }
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllBytes(local, bytes);
                Save();
                return status;
            }
        }

        byte[] Get(string serverPath)
        {
            lock (_content)
            {
                XmlElement web, list;
                string path;
                int history;
                if (Locate(serverPath, out web, out list, out path, out history))
                {
                    string local = history == 0 ? LocalPath(web, list, path) : HistoryPath(web, list, path, history);
                    if (File.Exists(local))
                        return File.ReadAllBytes(local);
                }
                throw new FileNotFoundException("Not found: " + serverPath);
            }
        }

        /// <summary>The versions of a document: the current one first (@n), then the earlier ones, newest first.</summary>
        string Versions(XmlElement web, string fileName)
        {
            XmlElement list, at;
            string path;
            int history;
            string serverPath = fileName.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? RelativePath(fileName) : (web.GetAttribute("Url") + "/" + fileName.Trim('/')).Trim('/');
            XmlElement item = null;
            if (Locate(serverPath, out at, out list, out path, out history) && history == 0)
                item = FindItem(list, path);
            if (item == null || item.GetAttribute("FSObjType") != "0")
                throw new InvalidOperationException("The file " + fileName + " does not exist.");
            string url = Url + (at.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder") + "/" + path).Trim('/');
            var xml = new StringBuilder("<results xmlns=\"" + SharePointSoapNs + "\"><list id=\"" + list.GetAttribute("ID") + "\" /><versioning enabled=\"" +
                (list.GetAttribute("EnableVersioning") == "True" ? "1" : "0") + "\" /><settings url=\"" + SecurityElement.Escape(WebUrl(at) + "/" + list.GetAttribute("RootFolder")) + "/Forms/DispForm.aspx\" />");
            xml.Append(VersionElement("@" + item.GetAttribute("Version"), url, Value(at, list, item, "Modified"), new FileInfo(LocalPath(at, list, path)).Length));
            foreach (XmlElement version in item.SelectNodes("Version").Cast<XmlElement>().Reverse())
                xml.Append(VersionElement(version.GetAttribute("Number"), Url + (at.GetAttribute("Url") + "/_vti_history/" + version.GetAttribute("Number") + "/" + list.GetAttribute("RootFolder") + "/" + path).Trim('/'),
                    version.GetAttribute("Created"), long.Parse(version.GetAttribute("Size"), CultureInfo.InvariantCulture)));
            return xml + "</results>";
        }

        static string VersionElement(string version, string url, string created, long size)
        {
            return "<result version=\"" + version + "\" url=\"" + SecurityElement.Escape(url) + "\" created=\"" + created + "\" createdBy=\"Stand-in user\" size=\"" + size + "\" comments=\"\" />";
        }

        #endregion

        #region Content

        XmlElement FindWeb(string path)
        {
            return _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>().FirstOrDefault(w => string.Equals(w.GetAttribute("Url"), path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A url (absolute or server-relative) as a path below the server's root, without slashes at its ends.</summary>
        string RelativePath(string url)
        {
            if (url.StartsWith(Url, StringComparison.OrdinalIgnoreCase) || url.TrimEnd('/') + "/" == Url)
                url = url.Length > Url.Length ? url.Substring(Url.Length) : "";
            else if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                url = new Uri(url).AbsolutePath;
            return Uri.UnescapeDataString(url).Trim('/');
        }

        XmlElement Child(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(_content.CreateElement(name));
        }

        XmlElement AddField(XmlElement fields, string name, string displayName, string type, bool readOnly)
        {
            XmlElement field = Child(fields, "Field");
            field.SetAttribute("Name", name);
            field.SetAttribute("DisplayName", displayName);
            field.SetAttribute("Type", type);
            if (readOnly)
                field.SetAttribute("ReadOnly", "TRUE");
            return field;
        }

        void Save()
        {
            _content.Save(Path.Combine(Folder, ContentFile));
        }

        #endregion

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
            if (_ownsFolder)
                Directory.Delete(Folder, true);
        }
    }
}
