using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// What the Deployer's 2003 committer calls to deploy into a site, over the server's web services
    /// and FrontPage Server Extensions RPC (author.dll, which SharePoint 2003 makes, renames and removes
    /// webs and documents through): the server's site definitions (Sites) with their list templates
    /// (Webs), new lists of a template (Lists.AddList) with the fields they need, their views (Views),
    /// sub-sites (create service, then their template, title and description as meta-info), site titles,
    /// sub-site deletes and document and folder renames (move document).
    /// </summary>
    public partial class SPS2003ContentsManager
    {
        private const string RpcVersion = "6.0.2.5530";

        #region Templates

        /// <summary>
        /// The lists a new web of SharePoint 2003's site definition (by its id) has, which no web service tells: the team
        /// site definition's (STS, 1) document library; a portal area's (the Area service's hidden definitions) none.
        /// </summary>
        private static readonly Dictionary<int, string> SiteDefinitionLibraries = new Dictionary<int, string> { { 1, "Shared Documents" } };

        /// <summary>
        /// The server's site definitions for the language (Sites), each with the list templates the
        /// server offers (Webs, as Central Administration's web has them) and the lists a new web of it has
        /// (its list configurations); the hidden ones are the portal's area definitions.
        /// </summary>
        public override SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            string url = NetworkConfig.CentralAdminWebSite;
            Template[] templates;
            new SPS2003SitesWsWrapper(NetworkConfig).GetSiteTemplates(url, lcid, out templates);
            var result = new SPWebTemplateCollection();
            foreach (Template template in templates ?? new Template[0])
            {
                var webTemplate = new SPWebTemplate(template.Name, template.ID, template.Title, template.ImageUrl, template.IsHidden, template.IsUnique, template.IsCustom);
                int hash = template.Name.IndexOf('#');
                int configuration;
                if (hash > 0 && int.TryParse(template.Name.Substring(hash + 1), out configuration))
                    webTemplate.ConfigurationId = configuration;
                webTemplate.ListTemplates = GetListTemplatesOfWeb(url, (int)lcid);
                string library;
                ListTemplate libraryTemplate = webTemplate.ListTemplates.FirstOrDefault(t => t.ServerTemplate == (int)SPListTemplateType.DocumentLibrary);
                webTemplate.ListConfigurations = SiteDefinitionLibraries.TryGetValue(template.ID, out library) && libraryTemplate != null
                    ? new[] { new TemplateListConfiguration(libraryTemplate, library, library, false) } : new TemplateListConfiguration[0];
                result.Add(webTemplate);
            }
            return result;
        }

        /// <summary>
        /// The list templates of the web (Webs.GetListTemplates); each has the fields of its base type, as a new list of
        /// it has, and its lists' folder (Lists/ for lists, the web's root for libraries).
        /// </summary>
        private ListTemplateCollection GetListTemplatesOfWeb(string webUrl, int lcid)
        {
            var listTemplates = new ListTemplateCollection((ListTemplate)null);
            foreach (XmlElement node in _websWs.GetListTemplates(webUrl).SelectNodes("descendant::*[local-name()='ListTemplate']"))
            {
                int baseType = SPSUtils.GetNodeAttrInt(node, "BaseType", 0);
                listTemplates.Add(new ListTemplate
                {
                    Name = node.GetAttribute("Name"),
                    Title = node.GetAttribute("DisplayName"),
                    DisplayName = node.GetAttribute("DisplayName"),
                    Description = node.GetAttribute("Description"),
                    Url = baseType == (int)SPBaseType.DocumentLibrary ? node.GetAttribute("Name") : "Lists/" + node.GetAttribute("Name"),
                    ServerTemplate = SPSUtils.GetNodeAttrInt(node, "Type", -1),
                    BaseType = (SPBaseType)baseType,
                    IsHidden = SPSUtils.GetNodeAttrBool(node, "Hidden"),
                    IsUnique = SPSUtils.GetNodeAttrBool(node, "Unique"),
                    Language = lcid,
                    SupportFolderCreation = baseType == (int)SPBaseType.DocumentLibrary,
                    OnQuickLaunch = true,
                    Properties = BaseTypeFields(baseType)
                });
            }
            return listTemplates;
        }

        /// <summary>The fields every list of the base type has: title, creation and change, and a library's file name.</summary>
        private static PropertyCollection BaseTypeFields(int baseType)
        {
            var fields = new PropertyCollection
            {
                new Property("Title", "Title", PropertyType.Text, null),
                new Property("Created", "Created", PropertyType.DateTime, null),
                new Property("Modified", "Modified", PropertyType.DateTime, null),
                new Property("Author", "Created By", PropertyType.User, null) { ReadOnly = true },
                new Property("Editor", "Modified By", PropertyType.User, null) { ReadOnly = true }
            };
            if (baseType == (int)SPBaseType.DocumentLibrary)
                fields.Add(new Property("FileLeafRef", "Name", PropertyType.File, null));
            return fields;
        }

        /// <summary>The web's meta-info (FrontPage RPC open service) as its MetaData, and its site definition (vti_webtemplate).</summary>
        private void ReadWebMetaInfo(Site site)
        {
            string answer = Rpc(site.Url, "open service", new FPSEParam("service_name", ServicePath(site.Url)));
            var metaData = new Dictionary<string, string>();
            foreach (Match pair in Regex.Matches(answer, @"<li>([^\n<|]+)\s*<li>[A-Z]{2}\|([^\n]*)"))
                metaData[pair.Groups[1].Value.Trim()] = HttpUtility.HtmlDecode(pair.Groups[2].Value);
            site.MetaData = metaData;
            string template;
            int templateId;
            if (metaData.TryGetValue("vti_webtemplate", out template) && int.TryParse(template, out templateId))
                site.TemplateId = templateId;
        }

        #endregion

        #region Lists and views

        public override SPList CreateList(SPList listToCreate, bool retrieveExisting, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            return CreateList(listToCreate, retrieveExisting, null, mappedCTsName, sourceListCTs, mappedCTObject);
        }

        public override SPList CreateList(SPList listToCreate, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            return CreateList(listToCreate, false, priorErrorInfo, mappedCTsName, sourceListCTs, mappedCTObject);
        }

        /// <summary>
        /// Makes the list in its site from its server template under its url's name (Lists.AddList), gives
        /// it its title, description and versioning, and adds the fields of its properties that a new list
        /// of the template lacks; a property of a field the list has takes that field's name.
        /// </summary>
        private SPList AddListWithProperties(SPList listToCreate)
        {
            Site site = listToCreate.ParentSite;
            string urlName = string.IsNullOrEmpty(listToCreate.Url) ? listToCreate.Name : listToCreate.Url.TrimEnd('/').Substring(listToCreate.Url.TrimEnd('/').LastIndexOf('/') + 1);
            LogER("Creating List '{0}' in Site '{1}'", listToCreate.Name, site.Url);
            SPList created = ListFromXml(site, _listsWs.AddList(site.Url, Uri.UnescapeDataString(urlName), listToCreate.Description ?? string.Empty, listToCreate.ServerTemplate), false);
            listToCreate.Guid = created.Guid;
            listToCreate.Url = created.Url;
            SetListProperties(listToCreate);
            var existing = created.Properties;
            listToCreate.Properties = listToCreate.Properties ?? new PropertyCollection();
            foreach (Property property in listToCreate.Properties.Cast<Property>().ToList())
            {
                Property field = existing.Cast<Property>().FirstOrDefault(p => p.Name == property.Name) ??
                    existing.Cast<Property>().FirstOrDefault(p => !string.IsNullOrEmpty(property.DisplayName) && p.DisplayName == property.DisplayName);
                if (field != null)
                    property.Name = field.Name;
                else if (!property.ReadOnly)
                    CreateProperty(listToCreate, property);
            }
            listToCreate.IsFullyReaded = true;
            return listToCreate;
        }

        /// <summary>A new list of the site from the list template of that name or title (Webs, Lists.AddList).</summary>
        private SPList AddListFromTemplate(Site parentSite, string title, string templateName)
        {
            ListTemplate template = GetListTemplatesOfWeb(parentSite.Url, (int)parentSite.LCID).FirstOrDefault(t => t.Name == templateName || t.Title == templateName);
            if (template == null)
                throw new SPS2003HandlerUserException(string.Format("The list template '{0}' is not in the site '{1}'", templateName, parentSite.Url));
            return ListFromXml(parentSite, _listsWs.AddList(parentSite.Url, title, string.Empty, template.ServerTemplate), false);
        }

        /// <summary>The list's views (Views), each read whole.</summary>
        private SPHandlerViewCollection ReadViews(SPList list)
        {
            var views = new SPHandlerViewCollection();
            string listName = list.Guid.ToString("B");
            foreach (XmlElement view in _viewsWs.GetViewCollection(list.ParentSite.Url, listName).SelectNodes("descendant::*[local-name()='View']"))
                views.Add(SP2003HandlerView.BuildFromXmlNode(_viewsWs.GetView(list.ParentSite.Url, listName, view.GetAttribute("Name"))));
            return views;
        }

        /// <summary>
        /// Adds to the list the views it is given that it hasn't by title (Views.AddView), with their fields,
        /// query and row limit; the list then holds the views it has.
        /// </summary>
        public override void AddViewsToList(SPList listToCreate)
        {
            CheckForBadItemId(listToCreate);
            SPHandlerViewCollection existing = ReadViews(listToCreate);
            if (listToCreate.Views != null && listToCreate.HandleViews != ListHandleViews.SkipViews && listToCreate.HandleViews != ListHandleViews.DoNotMigrate)
            {
                foreach (SPHandlerView view in listToCreate.Views.Where(v => !v.Hidden && existing.All(e => e.Title != v.Title)))
                {
                    LogER("Adding view '{0}' to List '{1}'", view.Title, listToCreate.Url);
                    _viewsWs.AddView(listToCreate.ParentSite.Url, listToCreate.Guid.ToString("B"), view.Title, SP2003HandlerView.GetViewFieldsNode(view),
                        string.IsNullOrEmpty(view.Query) ? null : SP2003HandlerView.GetQueryNode(view), SP2003HandlerView.GetRowLimitNode(view), "HTML", view.DefaultView);
                }
                existing = ReadViews(listToCreate);
            }
            listToCreate.Views = existing;
        }

        #endregion

        #region Sites

        public override Site CreateSubSite(Site site, int lcid, string siteTemplateName, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId)
        {
            SPWebTemplate template = GetWebTemplates((uint)lcid).FirstOrDefault(t => t.Name == siteTemplateName);
            if (template == null)
                throw new SPS2003HandlerUserException(string.Format("The site template '{0}' is not on the server", siteTemplateName));
            return CreateSubSite(site, template, errorInfo, portalSite, customWebFeatureId);
        }

        /// <summary>A new web at the site's url below its parent (RPC create service), then its template, title and description.</summary>
        private Site CreateWeb(Site site, SPWebTemplate webTemplate)
        {
            string url = site.Url.TrimEnd('/');
            LogER("Creating Site '{0}' of template '{1}'", url, webTemplate.Name);
            Rpc(url.Substring(0, url.LastIndexOf('/')), "create service", new FPSEParam("service_name", ServicePath(url)));
            SetWebMetaInfo(url, "vti_webtemplate", "IW", webTemplate.ID.ToString(), "vti_title", "SW", site.Title, "vti_description", "SW", site.Description);
            site.TemplateId = webTemplate.ID;
            return site;
        }

        /// <summary>Removes the sub-site with its sub-sites (RPC remove service, sent to its parent).</summary>
        private bool RemoveWeb(string url)
        {
            url = url.TrimEnd('/');
            LogER("Deleting Site '{0}'", url);
            Rpc(url.Substring(0, url.LastIndexOf('/')), "remove service", new FPSEParam("service_name", ServicePath(url)));
            return true;
        }

        /// <summary>Writes meta-info keys of the web (RPC set service meta-info): name, type and value, in threes.</summary>
        private void SetWebMetaInfo(string siteUrl, params string[] keyTypeValues)
        {
            var vector = new StringBuilder("[");
            for (int i = 0; i + 2 < keyTypeValues.Length; i += 3)
                vector.Append(i == 0 ? "" : ";").Append(keyTypeValues[i]).Append(';').Append(keyTypeValues[i + 1]).Append('|')
                    .Append(Regex.Replace(keyTypeValues[i + 2] ?? string.Empty, @"[\\;|\[\]]", @"\$0"));
            Rpc(siteUrl, "set service meta-info", new FPSEParam("service_name", ServicePath(siteUrl)), new FPSEParam("meta_info", vector.Append(']').ToString()));
        }

        /// <summary>
        /// Keeps a list's source in its web's property bag (the web's meta-info, RPC set service meta-info) under the
        /// Deployer's key and the list's id; a list with no source has nothing to keep. A failure is only a warning.
        /// </summary>
        public override void WriteItemSourceToPropertyBag(ISPSecurityElement item)
        {
            var list = item as SPList;
            if (list == null || list.SourceXml == null)
                return;
            try
            {
                SetWebMetaInfo(list.ParentSite.Url, "{DFC8691F-2432-4741-B780-3CAE3235A612}" + list.Guid.ToString("B"), "SW", Utils.SerializeToXml(list.SourceXml));
            }
            catch (Exception ex)
            {
                LogERWarning("Failed saving list information to the web propertybag.", ex);
            }
        }

        /// <summary>A new site collection at the site's url (Admin.CreateSite), read as the site.</summary>
        public override Site CreateRootSite(Site site, SPWebTemplate webTemplate, Site portalSite, ErrorInfo priorError)
        {
            LogER("Creating root Site '{0}' of template '{1}'", site.Url, webTemplate.Name);
            CreateRootSite(site, webTemplate, portalSite == null ? null : portalSite.Url, portalSite == null ? null : portalSite.Title);
            return GetSite(site, true, false);
        }

        #endregion

        #region Documents and folders

        /// <summary>Gives the document or folder (at its url) a new name in its folder (RPC move document).</summary>
        private bool MoveDocument(Item item, string newName)
        {
            string siteUrl = item.List.ParentSite.Url.TrimEnd('/');
            string oldUrl = item.Url.Substring(siteUrl.Length).Trim('/');
            string newUrl = oldUrl.Substring(0, oldUrl.LastIndexOf('/') + 1) + newName;
            LogER("Renaming '{0}' to '{1}'", item.Url, newName);
            Rpc(siteUrl, "move document", new FPSEParam("service_name", ServicePath(siteUrl)), new FPSEParam("oldUrl", Uri.UnescapeDataString(oldUrl)),
                new FPSEParam("newUrl", Uri.UnescapeDataString(newUrl)), new FPSEParam("url_list", "[]"), new FPSEParam("rename_option", "findbacklinks"),
                new FPSEParam("put_option", "edit"), new FPSEParam("docopy", "false"));
            item.Url = siteUrl + "/" + newUrl;
            item.Name = newName;
            return true;
        }

        /// <summary>A file deployed into a list that is no library: a new item titled with its name, with its properties and the file as its attachment.</summary>
        private ListItem AddItemWithAttachment(ListItem version, byte[] data)
        {
            XmlElement method = BatchMethod("New", "New");
            AppendField(method, "Title", version.Name);
            XmlNode result = _listsWs.UpdateListItems(version.List.ParentSite.Url, version.List.Guid.ToString("B"), method.ParentNode);
            if (!SPSUtils.CheckMethodResults(result))
                throw new SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(result));
            string id = SPSUtils.GetNodeAttr(result.SelectSingleNode("descendant::*[local-name()='row']"), "ows_ID");
            UpdateItemProperties(version.List, id, version.Properties);
            var item = new ListItem(version.Name, version.Url, id, version.List);
            ConcreteAddAttachments(item, version.Name, data);
            return (ListItem)GetListItem(item);
        }

        /// <summary>An RPC method on a document, sent to its web (found with RPC url to web url) with the document's web-relative url.</summary>
        private bool DocumentRpc(string documentUrl, string method, params FPSEParam[] parameters)
        {
            Uri document = new Uri(documentUrl);
            string root = document.GetLeftPart(UriPartial.Authority);
            string answer = Rpc(root, "url to web url", new FPSEParam("url", Uri.UnescapeDataString(document.AbsolutePath)), new FPSEParam("flags", "0"));
            string webUrl = HttpUtility.HtmlDecode(Regex.Match(answer, @"<p>webUrl=([^\n<]*)").Groups[1].Value);
            string fileUrl = HttpUtility.HtmlDecode(Regex.Match(answer, @"<p>fileUrl=([^\n<]*)").Groups[1].Value);
            Rpc(root + webUrl, method, new[] { new FPSEParam("service_name", webUrl.Length == 0 ? "/" : webUrl), new FPSEParam("document_name", fileUrl) }.Concat(parameters).ToArray());
            return true;
        }

        #endregion

        #region FrontPage Server Extensions RPC

        /// <summary>The web's server-relative path, as RPC's service_name takes it ("/" for the server's root).</summary>
        private static string ServicePath(string siteUrl)
        {
            return "/" + Uri.UnescapeDataString(new Uri(siteUrl).AbsolutePath).Trim('/');
        }

        /// <summary>
        /// Posts an RPC method with its parameters to the web's author.dll and returns the answer packet; a
        /// packet with an error status throws its message.
        /// </summary>
        private string Rpc(string webUrl, string method, params FPSEParam[] parameters)
        {
            var body = new StringBuilder("method=" + HttpUtility.UrlEncode(method + ":" + RpcVersion));
            foreach (FPSEParam parameter in parameters)
                body.Append('&').Append(parameter.ParamName).Append('=').Append(HttpUtility.UrlEncode(parameter.ParamVal));
            var request = (HttpWebRequest)WebRequest.Create(webUrl.TrimEnd('/') + "/_vti_bin/_vti_aut/author.dll");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers["X-Vermeer-Content-Type"] = "application/x-www-form-urlencoded";
            request.Credentials = NetworkConfig.TargetCredentials;
            IWebProxy proxy = NetworkConfig.GetProxySettings();
            if (proxy != null)
                request.Proxy = proxy;
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            string answer;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                answer = reader.ReadToEnd();
            Match error = Regex.Match(answer, @"<li>msg=([^\n<]*)");
            if (answer.Contains("<p>status=") && error.Success)
                throw new SPS2003HandlerUserException(HttpUtility.HtmlDecode(error.Groups[1].Value));
            return answer;
        }

        #endregion
    }
}
