// Stand-in for a SharePoint 2003 server (continued): what the 2003 contents manager calls to create and
// rename things, over the webs, lists and items SharePointSoapServer keeps:
//   _vti_bin/Sites.asmx     GetSiteTemplates (the server's site definitions: Team Site, Blank Site,
//                           Document Workspace, all of template 1, and the portal's hidden Topic Area)
//   _vti_bin/Webs.asmx      GetListTemplates (Document Library 101, Custom List 100)
//   _vti_bin/Lists.asmx     AddList (a library or list of those templates, with its default view),
//                           UpdateList with deleteFields (removes the fields and their values),
//                           AddAttachment, GetAttachmentCollection (a list item's files, kept at
//                           <list>/Attachments/<id>/<name>, where a GET reads them)
//   _vti_bin/Views.asmx     GetViewCollection, GetView, AddView, DeleteView (views kept in the list)
//   _vti_bin/_vti_aut/author.dll  FrontPage Server Extensions RPC: open service (a web's meta-info:
//                           vti_webtemplate, vti_title, vti_description and its property bag's keys),
//                           create service (a sub-web), set service meta-info (its title,
//                           description, property bag keys and, once, its template:
//                           template 1 gives it a "Shared Documents" library), remove service (a
//                           sub-web with its sub-webs and documents), move document (renames a
//                           document or folder with what it holds), url to web url, checkout
//                           document and checkin document (the document's CheckedOutTo)
//   _vti_adm/Admin.asmx     CreateSite (a site collection of one of those templates)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;

namespace SharePointWebServices
{
    public partial class SharePointSoapServer
    {
        const string RpcVersion = "6.0.2.5530";

        static readonly string[][] SiteDefinitions =
        {
            new[] { "1", "STS#0", "Team Site" },
            new[] { "1", "STS#1", "Blank Site" },
            new[] { "1", "STS#2", "Document Workspace" },
            new[] { "31", "SPSTOPIC#0", "Topic Area" }
        };

        static readonly string[][] ListDefinitions =
        {
            new[] { "doclib", "Document Library", "101", "1" },
            new[] { "custlist", "Custom List", "100", "0" }
        };

        /// <summary>The answer to the calls this file serves; null for the others.</summary>
        string RespondDeploy(string serviceName, XmlElement call, XmlElement web)
        {
            switch (serviceName + "/" + call.LocalName)
            {
                case "_vti_bin/sites.asmx/GetSiteTemplates":
                    return "<GetSiteTemplatesResponse xmlns=\"" + SharePointSoapNs + "\"><GetSiteTemplatesResult>0</GetSiteTemplatesResult><TemplateList>" +
                        string.Concat(SiteDefinitions.Select(d => "<Template ID=\"" + d[0] + "\" Title=\"" + d[2] + "\" Name=\"" + d[1] +
                        "\" Description=\"\" ImageUrl=\"/_layouts/images/stsprev.png\" IsCustom=\"false\" IsSubWebOnly=\"false\" IsRootWebOnly=\"false\" IsUnique=\"false\" IsHidden=\"" +
                        (d[0] != "1" ? "true" : "false") + "\" />")) +
                        "</TemplateList></GetSiteTemplatesResponse>";
                case "_vti_bin/webs.asmx/GetListTemplates":
                    return Wrap(call, "<ListTemplates>" + string.Concat(ListDefinitions.Select(d => "<ListTemplate Name=\"" + d[0] + "\" DisplayName=\"" + d[1] +
                        "\" Type=\"" + d[2] + "\" BaseType=\"" + d[3] + "\" Unique=\"False\" Hidden=\"False\" Description=\"\" />")) + "</ListTemplates>");
                case "_vti_bin/lists.asmx/AddList":
                    string title = Arg(call, "listName");
                    string[] definition = ListDefinitions.FirstOrDefault(d => d[2] == Arg(call, "templateID"));
                    if (definition == null)
                        throw new InvalidOperationException("The list template " + Arg(call, "templateID") + " is not on this server.");
                    if (web.SelectNodes("List").Cast<XmlElement>().Any(l => string.Equals(l.GetAttribute("Title"), title, StringComparison.OrdinalIgnoreCase)))
                        throw new InvalidOperationException("A list named " + title + " already exists in this web.");
                    Guid id = AddList(WebUrl(web), title, int.Parse(definition[2], CultureInfo.InvariantCulture), false);
                    XmlElement added = FindList(web, id.ToString("B"));
                    added.SetAttribute("Description", Arg(call, "description"));
                    ListViews(web, added);
                    Save();
                    return Wrap(call, ListElement(web, added, true));
                case "_vti_bin/lists.asmx/UpdateList":
                    XmlNodeList deletes = call.SelectNodes("*[local-name()='deleteFields']//*[local-name()='Method']");
                    if (deletes.Count == 0 || call.SelectSingleNode("*[local-name()='newFields' or local-name()='updateFields' or local-name()='listProperties']/*") != null)
                        return null;
                    XmlElement list = FindList(web, Arg(call, "listName"));
                    var results = new StringBuilder();
                    foreach (XmlElement method in deletes)
                        results.Append(DeleteField(list, method));
                    Save();
                    return Wrap(call, "<Results><DeleteFields>" + results + "</DeleteFields>" + ListElement(web, list, false).Replace("<List ", "<ListProperties ") + "</Results>");
                case "_vti_bin/lists.asmx/AddAttachment":
                    XmlElement holder = FindList(web, Arg(call, "listName"));
                    XmlElement owner = holder.SelectNodes("Item").Cast<XmlElement>().FirstOrDefault(i => i.GetAttribute("ID") == Arg(call, "listItemID"));
                    string fileName = Arg(call, "fileName");
                    if (owner == null || holder.GetAttribute("BaseType") == "1" || fileName.Length == 0 || owner.SelectNodes("Attachment").Cast<XmlElement>().Any(a => a.GetAttribute("Name") == fileName))
                        throw new InvalidOperationException("The item " + Arg(call, "listItemID") + " can't take the attachment " + fileName + ".");
                    string attachmentPath = "Attachments/" + owner.GetAttribute("ID") + "/" + fileName;
                    Directory.CreateDirectory(Path.GetDirectoryName(LocalPath(web, holder, attachmentPath)));
                    File.WriteAllBytes(LocalPath(web, holder, attachmentPath), Convert.FromBase64String(Arg(call, "attachment")));
                    Child(owner, "Attachment").SetAttribute("Name", fileName);
                    Save();
                    return Wrap(call, SecurityElement.Escape(AttachmentUrl(web, holder, owner, fileName)));
                case "_vti_bin/lists.asmx/GetAttachmentCollection":
                    XmlElement attached = FindList(web, Arg(call, "listName"));
                    XmlElement withAttachments = attached.SelectNodes("Item").Cast<XmlElement>().FirstOrDefault(i => i.GetAttribute("ID") == Arg(call, "listItemID"));
                    if (withAttachments == null)
                        throw new InvalidOperationException("The item " + Arg(call, "listItemID") + " does not exist.");
                    return Wrap(call, "<Attachments>" + string.Concat(withAttachments.SelectNodes("Attachment").Cast<XmlElement>()
                        .Select(a => "<Attachment>" + SecurityElement.Escape(AttachmentUrl(web, attached, withAttachments, a.GetAttribute("Name"))) + "</Attachment>")) + "</Attachments>");
                case "_vti_adm/admin.asmx/CreateSite":
                    string sitePath = RelativePath(Arg(call, "Url"));
                    string[] siteDefinition = SiteDefinitions.FirstOrDefault(d => d[1] == Arg(call, "WebTemplate"));
                    if (sitePath.Length == 0 || FindWeb(sitePath) != null || siteDefinition == null)
                        throw new InvalidOperationException("A site collection can't be made at " + Arg(call, "Url") + " of template " + Arg(call, "WebTemplate") + ".");
                    AddWeb(Url + sitePath, Arg(call, "Title"), Arg(call, "Description"));
                    XmlElement top = FindWeb(sitePath);
                    top.SetAttribute("Language", Arg(call, "Lcid"));
                    top.SetAttribute("Template", siteDefinition[0]);
                    if (siteDefinition[0] == "1")
                        AddList(WebUrl(top), "Shared Documents", 101, false);
                    return Wrap(call, SecurityElement.Escape(WebUrl(top)));
                case "_vti_bin/views.asmx/GetViewCollection":
                    XmlElement viewed = FindList(web, Arg(call, "listName"));
                    string views = string.Concat(ListViews(web, viewed).Select(v => v.CloneNode(false).OuterXml));
                    Save();
                    return Wrap(call, "<Views>" + views + "</Views>");
                case "_vti_bin/views.asmx/GetView":
                    return Wrap(call, FindView(web, FindList(web, Arg(call, "listName")), Arg(call, "viewName")).OuterXml);
                case "_vti_bin/views.asmx/AddView":
                    XmlElement view = AddView(web, FindList(web, Arg(call, "listName")), Arg(call, "viewName"), Arg(call, "type"), Arg(call, "makeViewDefault") == "true");
                    foreach (string part in new[] { "viewFields", "query", "rowLimit" })
                    {
                        XmlNode sent = call.SelectSingleNode("*[local-name()='" + part + "']/*");
                        if (sent != null)
                            view.AppendChild(_content.ImportNode(sent, true));
                    }
                    Save();
                    return Wrap(call, view.OuterXml);
                case "_vti_bin/views.asmx/DeleteView":
                    XmlElement gone = FindView(web, FindList(web, Arg(call, "listName")), Arg(call, "viewName"));
                    gone.ParentNode.RemoveChild(gone);
                    Save();
                    return "<DeleteViewResponse xmlns=\"" + SharePointSoapNs + "\" />";
                default:
                    return null;
            }
        }

        string AttachmentUrl(XmlElement web, XmlElement list, XmlElement item, string fileName)
        {
            return Url + (web.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder")).Trim('/') + "/Attachments/" + item.GetAttribute("ID") + "/" + fileName;
        }

        #region Views

        /// <summary>The list's views; a list that has none gets its default view ("All Documents" or "All Items").</summary>
        List<XmlElement> ListViews(XmlElement web, XmlElement list)
        {
            if (list.SelectSingleNode("View") == null)
            {
                XmlElement view = AddView(web, list, list.GetAttribute("BaseType") == "1" ? "All Documents" : "All Items", "HTML", true);
                view.SetAttribute("Url", view.GetAttribute("Url").Replace("All Documents.aspx", "AllItems.aspx").Replace("All Items.aspx", "AllItems.aspx"));
                XmlElement fields = Child(view, "ViewFields");
                foreach (string name in list.GetAttribute("BaseType") == "1" ? new[] { "FileLeafRef", "Modified", "Editor" } : new[] { "Title", "Modified", "Editor" })
                    Child(fields, "FieldRef").SetAttribute("Name", name);
            }
            return list.SelectNodes("View").Cast<XmlElement>().ToList();
        }

        XmlElement AddView(XmlElement web, XmlElement list, string displayName, string type, bool makeDefault)
        {
            if (list.SelectNodes("View").Cast<XmlElement>().Any(v => v.GetAttribute("DisplayName") == displayName))
                throw new InvalidOperationException("A view named " + displayName + " already exists in the list.");
            if (makeDefault)
                foreach (XmlElement other in list.SelectNodes("View"))
                    other.SetAttribute("DefaultView", "FALSE");
            XmlElement view = Child(list, "View");
            view.SetAttribute("Name", Guid.NewGuid().ToString("B").ToUpperInvariant());
            view.SetAttribute("DisplayName", displayName);
            view.SetAttribute("Url", "/" + (web.GetAttribute("Url") + "/" + list.GetAttribute("RootFolder")).Trim('/') + (list.GetAttribute("BaseType") == "1" ? "/Forms/" : "/") + displayName + ".aspx");
            view.SetAttribute("Type", type == "" ? "HTML" : type);
            view.SetAttribute("BaseViewID", "1");
            view.SetAttribute("DefaultView", makeDefault ? "TRUE" : "FALSE");
            return view;
        }

        XmlElement FindView(XmlElement web, XmlElement list, string viewName)
        {
            XmlElement view = ListViews(web, list).FirstOrDefault(v => viewName == "" ? v.GetAttribute("DefaultView") == "TRUE" :
                string.Equals(v.GetAttribute("Name").Trim('{', '}'), viewName.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            if (view == null)
                throw new InvalidOperationException("The view " + viewName + " does not exist.");
            return view;
        }

        #endregion

        /// <summary>Removes a Method's field from the list and its values from the items; the Method's result.</summary>
        string DeleteField(XmlElement list, XmlElement method)
        {
            string name = ((XmlElement)method.SelectSingleNode("*[local-name()='Field']")).GetAttribute("Name");
            XmlElement field = list["Fields"].SelectNodes("Field").Cast<XmlElement>().FirstOrDefault(f => f.GetAttribute("Name") == name);
            if (field == null || field.GetAttribute("ReadOnly") == "TRUE" || name == "Title" || name == "FileLeafRef")
                return "<Method ID=\"" + method.GetAttribute("ID") + "\"><ErrorCode>0x81020014</ErrorCode><ErrorText>The field '" + SecurityElement.Escape(name) + "' can't be deleted.</ErrorText></Method>";
            list["Fields"].RemoveChild(field);
            foreach (XmlElement value in list.SelectNodes("Item/Field").Cast<XmlElement>().Where(v => v.GetAttribute("Name") == name).ToList())
                value.ParentNode.RemoveChild(value);
            return "<Method ID=\"" + method.GetAttribute("ID") + "\"><ErrorCode>0x00000000</ErrorCode></Method>";
        }

        #region FrontPage Server Extensions RPC

        /// <summary>Runs the RPC method a POST to a web's author.dll names; its answer, or its error as the RPC packet's status.</summary>
        string AnswerRpc(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            string method = (form["method"] ?? "").Split(':')[0];
            string answer;
            try
            {
                lock (_content)
                {
                    answer = Rpc(method, RelativePath(form["service_name"] ?? ""), form);
                    Save();
                }
            }
            catch (Exception e)
            {
                answer = "<p>status=\n<ul>\n<li>status=589826\n<li>osstatus=0\n<li>msg=" + HttpUtility.HtmlEncode(e.Message) + "\n<li>osmsg=\n</ul>\n";
            }
            return "<html><head><title>vermeer RPC packet</title></head>\n<body>\n<p>method=" + method + ":" + RpcVersion + "\n" + answer + "</body>\n</html>\n";
        }

        string Rpc(string method, string servicePath, System.Collections.Specialized.NameValueCollection form)
        {
            XmlElement web = FindWeb(servicePath);
            switch (method)
            {
                case "open service":
                    if (web == null)
                        throw new InvalidOperationException("There is no web at " + servicePath);
                    return "<p>service=\n<ul>\n<li>service_name=" + HttpUtility.HtmlEncode(servicePath) + "\n<li>meta_info=\n<ul>\n" +
                        MetaInfo("vti_webtemplate", "IR", web.HasAttribute("Template") ? web.GetAttribute("Template") : "1") +
                        MetaInfo("vti_title", "SW", web.GetAttribute("Title")) + MetaInfo("vti_description", "SW", web.GetAttribute("Description")) +
                        string.Concat(web.SelectNodes("MetaInfo").Cast<XmlElement>().Select(m => MetaInfo(m.GetAttribute("Key"), "SW", m.GetAttribute("Value")))) + "</ul>\n</ul>\n";
                case "create service":
                    if (web != null || FindWeb(ParentPath(servicePath)) == null || servicePath.Length == 0)
                        throw new InvalidOperationException("A web can't be made at " + servicePath + ": it exists or its parent doesn't.");
                    XmlElement parent = FindWeb(ParentPath(servicePath));
                    XmlElement created = Child(_content.DocumentElement, "Web");
                    created.SetAttribute("Url", servicePath);
                    created.SetAttribute("Id", Guid.NewGuid().ToString("B"));
                    created.SetAttribute("Title", servicePath.Substring(servicePath.LastIndexOf('/') + 1));
                    created.SetAttribute("Description", "");
                    created.SetAttribute("Language", parent.GetAttribute("Language"));
                    created.SetAttribute("Template", "0");
                    Directory.CreateDirectory(Path.Combine(Folder, Path.Combine(servicePath.Split('/'))));
                    return "<p>service=\n<ul>\n<li>service_name=" + HttpUtility.HtmlEncode(servicePath) + "\n</ul>\n";
                case "set service meta-info":
                    if (web == null)
                        throw new InvalidOperationException("There is no web at " + servicePath);
                    foreach (var pair in ParseMetaInfo(form["meta_info"] ?? ""))
                    {
                        if (pair.Key == "vti_title")
                            web.SetAttribute("Title", pair.Value);
                        else if (pair.Key == "vti_description")
                            web.SetAttribute("Description", pair.Value);
                        else if (pair.Key == "vti_webtemplate" && web.GetAttribute("Template") == "0")
                        {
                            if (!SiteDefinitions.Any(d => d[0] == pair.Value))
                                throw new InvalidOperationException("The site template " + pair.Value + " is not on this server.");
                            web.SetAttribute("Template", pair.Value);
                            if (pair.Value == "1")
                                AddList(WebUrl(web), "Shared Documents", 101, false);
                        }
                        else if (!pair.Key.StartsWith("vti_"))
                        {
                            // The web's property bag.
                            XmlElement property = web.SelectNodes("MetaInfo").Cast<XmlElement>().FirstOrDefault(m => m.GetAttribute("Key") == pair.Key) ?? Child(web, "MetaInfo");
                            property.SetAttribute("Key", pair.Key);
                            property.SetAttribute("Value", pair.Value);
                        }
                    }
                    return "<p>message=successfully set service meta-info\n";
                case "remove service":
                    if (web == null || servicePath.Length == 0 || SiteCollection(web) == web)
                        throw new InvalidOperationException("There is no sub-web at " + servicePath);
                    foreach (XmlElement removed in _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>()
                        .Where(w => w == web || w.GetAttribute("Url").StartsWith(servicePath + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                        _content.DocumentElement.RemoveChild(removed);
                    string local = Path.Combine(Folder, Path.Combine(servicePath.Split('/')));
                    if (Directory.Exists(local))
                        Directory.Delete(local, true);
                    return "<p>service_name=" + HttpUtility.HtmlEncode(servicePath) + "\n";
                case "url to web url":
                    string asked = RelativePath(form["url"] ?? "");
                    XmlElement holding = _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>()
                        .Where(w => w.GetAttribute("Url") == "" || asked == w.GetAttribute("Url") || asked.StartsWith(w.GetAttribute("Url") + "/", StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(w => w.GetAttribute("Url").Length).First();
                    string webPath = holding.GetAttribute("Url");
                    return "<p>webUrl=" + HttpUtility.HtmlEncode(webPath.Length == 0 ? "" : "/" + webPath) + "\n<p>fileUrl=" + HttpUtility.HtmlEncode(asked.Substring(webPath.Length).Trim('/')) + "\n";
                case "checkout document":
                case "checkin document":
                    XmlElement at, list;
                    string path;
                    int history;
                    XmlElement document = web != null && Locate((servicePath + "/" + (form["document_name"] ?? "").Trim('/')).Trim('/'), out at, out list, out path, out history) && at == web ? FindItem(list, path) : null;
                    if (document == null || document.GetAttribute("FSObjType") != "0")
                        throw new InvalidOperationException("The document " + form["document_name"] + " does not exist.");
                    bool checkingOut = method == "checkout document";
                    if (checkingOut == document.HasAttribute("CheckedOutTo"))
                        throw new InvalidOperationException("The document " + form["document_name"] + (checkingOut ? " is checked out." : " is not checked out."));
                    if (checkingOut)
                        document.SetAttribute("CheckedOutTo", "STANDIN\\user");
                    else
                        document.RemoveAttribute("CheckedOutTo");
                    return "<p>document_name=" + HttpUtility.HtmlEncode(form["document_name"]) + "\n";
                case "move document":
                    if (web == null)
                        throw new InvalidOperationException("There is no web at " + servicePath);
                    MoveItem(web, form["oldUrl"] ?? "", form["newUrl"] ?? "");
                    return "<p>message=successfully renamed\n";
                default:
                    throw new InvalidOperationException("The RPC method " + method + " is not served.");
            }
        }

        static string MetaInfo(string key, string type, string value)
        {
            return "<li>" + key + "\n<li>" + type + "|" + HttpUtility.HtmlEncode(value) + "\n";
        }

        /// <summary>A meta_info vector "[key;TYPE|value;...]", values with \ escaping ; | [ ] and \.</summary>
        static IEnumerable<KeyValuePair<string, string>> ParseMetaInfo(string vector)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            string inner = vector.Trim().TrimStart('[');
            if (inner.EndsWith("]"))
                inner = inner.Substring(0, inner.Length - 1);
            for (int i = 0; i < inner.Length; i++)
            {
                if (inner[i] == '\\' && i + 1 < inner.Length)
                    part.Append(inner[++i]);
                else if (inner[i] == ';')
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                    part.Append(inner[i]);
            }
            parts.Add(part.ToString());
            for (int i = 0; i + 1 < parts.Count; i += 2)
            {
                string value = parts[i + 1];
                yield return new KeyValuePair<string, string>(parts[i], value.Substring(value.IndexOf('|') + 1));
            }
        }

        /// <summary>Renames (moves inside its list) a document or folder given by web-relative urls; a folder takes what it holds along.</summary>
        void MoveItem(XmlElement web, string oldUrl, string newUrl)
        {
            XmlElement at, list, newList;
            string oldPath, newPath;
            int history;
            if (!Locate((web.GetAttribute("Url") + "/" + oldUrl.Trim('/')).Trim('/'), out at, out list, out oldPath, out history) || at != web)
                throw new InvalidOperationException("The document " + oldUrl + " does not exist.");
            if (!Locate((web.GetAttribute("Url") + "/" + newUrl.Trim('/')).Trim('/'), out at, out newList, out newPath, out history) || newList != list)
                throw new InvalidOperationException("The document can't be moved to " + newUrl + ".");
            XmlElement item = FindItem(list, oldPath);
            if (item == null)
                throw new InvalidOperationException("The document " + oldUrl + " does not exist.");
            if (FindItem(list, newPath) != null || (ParentPath(newPath) != "" && FindItem(list, ParentPath(newPath)) == null))
                throw new InvalidOperationException("The document can't be moved to " + newUrl + ": it exists or its folder doesn't.");
            foreach (XmlElement moved in list.SelectNodes("Item").Cast<XmlElement>().Where(i => i == item || i.GetAttribute("Path").StartsWith(oldPath + "/")).ToList())
            {
                string from = moved.GetAttribute("Path");
                string to = newPath + from.Substring(oldPath.Length);
                foreach (XmlElement version in moved.SelectNodes("Version"))
                {
                    int number = int.Parse(version.GetAttribute("Number"), CultureInfo.InvariantCulture);
                    Directory.CreateDirectory(Path.GetDirectoryName(HistoryPath(web, list, to, number)));
                    File.Move(HistoryPath(web, list, from, number), HistoryPath(web, list, to, number));
                }
                moved.SetAttribute("Path", to);
            }
            string local = LocalPath(web, list, oldPath);
            if (Directory.Exists(local))
                Directory.Move(local, LocalPath(web, list, newPath));
            else if (File.Exists(local))
                File.Move(local, LocalPath(web, list, newPath));
        }

        #endregion
    }
}
