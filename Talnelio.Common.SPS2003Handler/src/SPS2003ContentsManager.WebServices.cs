using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The members the Deployer's SharePoint 2003 reader and committer call, over the server's web
    /// services: the languages (Admin), root sites and sub-sites (SiteData, Webs), lists and their
    /// fields, items and folders (Lists), document versions (Versions), document uploads (an HTTP
    /// PUT of the file to its url, then its properties through Lists), item property updates and
    /// deletes of items and lists (Lists).
    /// </summary>
    public partial class SPS2003ContentsManager
    {
        #region Languages and virtual servers

        protected override SPLanguage[] GetLanguages(string adminWebSiteUrl)
        {
            XmlNode languages = _adminWs.GetLanguages(adminWebSiteUrl);
            var result = new List<SPLanguage>();
            foreach (XmlNode lcid in languages.SelectNodes("descendant-or-self::*[local-name()='LCID']"))
            {
                int id = int.Parse(lcid.InnerText, CultureInfo.InvariantCulture);
                result.Add(new SPLanguage(id, CultureInfo.GetCultureInfo(id).DisplayName));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The blocked file extensions of each virtual server of the configuration, keyed by its url
        /// followed by a slash.
        /// </summary>
        public override Dictionary<string, string[]> GetBlockedFileExtensions()
        {
            var result = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            if (NetworkConfig.VirtualServers != null)
                foreach (VirtualServer virtualServer in NetworkConfig.VirtualServers)
                    result[virtualServer.Url.TrimEnd(StringSplits.Slash) + "/"] = (virtualServer.BlockedFileExtensions ?? new List<string>()).ToArray();
            return result;
        }

        /// <summary>SharePoint 2003 has no membership providers (forms sign-in came with 2007): there are none to read.</summary>
        public override void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers)
        {
            globalUsers.SetMembershipProviders();
        }

        #endregion

        #region Sites

        /// <summary>
        /// The site collection at the virtual server's address, read lite (its web's metadata). The
        /// configuration database lists the others, which the web services don't.
        /// </summary>
        public override SiteCollection GetRootSitesLite(VirtualServer virtualServer)
        {
            LogER("Reading the root sites of Virtual Server '{0}'", virtualServer.Url);
            try
            {
                Site rootSite = NewRootSite(virtualServer.Url.TrimEnd(StringSplits.Slash));
                ReadWebMetadata(rootSite);
                rootSite.VirtualServerId = virtualServer.Id;
                rootSite.RootSiteId = rootSite.Guid;
                rootSite.SiteDbName = string.Empty;
                return new SiteCollection(rootSite);
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Failed to get the root sites of Virtual Server '{0}'", virtualServer.Url);
            }
        }

        /// <summary>The site's web metadata; read in full, the site collection's users and cross-site groups, its site groups and permissions too.</summary>
        public override Site GetSite(Site partialSite, bool lite, bool readNavigation)
        {
            try
            {
                ReadWebMetadata(partialSite);
                partialSite.IsFullyReaded = !lite;
                if (!lite)
                {
                    partialSite.SiteUsers = GetUserCollectionFromSite(partialSite, false);
                    partialSite.CrossSiteGroups = GetCrossSiteGroupsFromSite(partialSite);
                    ReadWebSecurity(partialSite, readNavigation);
                }
                return partialSite;
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Failed to read Site '{0}'", partialSite.Url);
            }
        }

        /// <summary>
        /// The direct sub-sites of the site (Webs), each read by GetSite; one that fails to read is
        /// kept with BadItemId as its id. With specificItemUrl only the sub-site of that url.
        /// </summary>
        public override SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl, bool readNavigation)
        {
            LogER("Getting sub-sites of site: {0}", site.Url);
            try
            {
                if (site is Area)
                    return new SiteCollection(GetSubAreas((Area)site, lite).Cast<Site>());
                var subSites = new SiteCollection();
                foreach (XmlElement web in _websWs.GetWebCollection(site.Url).SelectNodes("descendant-or-self::*[local-name()='Web']"))
                {
                    string subWebUrl = web.GetAttribute("Url");
                    if (!string.IsNullOrEmpty(specificItemUrl) && !SPSUtils.IsUrlUnder(specificItemUrl, subWebUrl))
                        continue;
                    Site subSite = new WSS(site, Guid.Empty, web.GetAttribute("Title"), subWebUrl, web.GetAttribute("Description"), null, null);
                    try
                    {
                        GetSite(subSite, lite, readNavigation);
                    }
                    catch (Exception ex)
                    {
                        LogERError("Failed to fully read sub-site: {0}", subWebUrl, ex);
                        subSite.Guid = Constants.BadItemId;
                    }
                    subSites.Add(subSite);
                }
                return subSites;
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Error occurred while getting SubSites from {0}", site.Url);
            }
        }

        /// <summary>The site collection's cross-site groups (UserGroup), each with its owner and members.</summary>
        public override SPGroupCollection GetCrossSiteGroupsFromSite(Site site)
        {
            var groups = new SPGroupCollection();
            XmlNode answer = _userGroupWs.GetGroupCollectionFromSite(site.Url);
            if (answer == null || answer.FirstChild == null)
                return groups;
            foreach (XmlElement group in answer.FirstChild.ChildNodes.OfType<XmlElement>())
            {
                string name = group.GetAttribute("Name");
                List<string> userIds = GetUserCollectionFromGroup(site, name).Cast<SPUser>().Select(user => user.SpsId).ToList();
                groups.Add(SPGroup.BuildSPGroupFromParameter(group.GetAttribute("ID"), name, group.GetAttribute("Description"),
                    SPSUtils.GetNodeAttrBool(group, "OwnerIsUser"), group.GetAttribute("OwnerID"), userIds, site));
            }
            return groups;
        }

        /// <summary>The web's id, title, description, author, language and security inheritance (SiteData), its meta-info and site definition.</summary>
        private void ReadWebMetadata(Site site)
        {
            _sWebMetadata metadata;
            _sWebWithTime[] webs;
            _sListWithTime[] lists;
            _sFPUrl[] urls;
            string roles;
            string[] roleUsers, roleGroups;
            _siteDataWs.GetWeb(site.Url, out metadata, out webs, out lists, out urls, out roles, out roleUsers, out roleGroups);
            site.Guid = new Guid(metadata.WebID);
            site.Title = metadata.Title;
            site.Description = metadata.Description;
            site.Author = metadata.Author;
            site.LCID = metadata.Language;
            site.InheritedSecurity = metadata.InheritedSecurity;
            ReadWebMetaInfo(site);
        }

        #endregion

        #region Lists

        public override SPListCollection GetLists(Site site, bool showHiddenLists, string itemUrl, bool updatelrsdb)
        {
            return GetLists(site, false, showHiddenLists, itemUrl, null, updatelrsdb);
        }

        /// <summary>
        /// The site's lists (Lists); lite lists carry no fields. Hidden lists are left out unless
        /// asked for, and so are lists of other templates than listTemplateIds, and, with an item
        /// url, the lists that don't hold it.
        /// </summary>
        public override SPListCollection GetLists(Site site, bool lite, bool showHiddenLists, string itemUrl, int[] listTemplateIds, bool updatelrsdb)
        {
            LogER("Reading lists of Site '{0}'", site.Url);
            try
            {
                var result = new SPListCollection();
                foreach (XmlElement listNode in _listsWs.GetListCollection(site.Url).SelectNodes("descendant-or-self::*[local-name()='List']"))
                {
                    if (!showHiddenLists && SPSUtils.GetNodeAttrBool(listNode, "Hidden"))
                        continue;
                    if (listTemplateIds != null && !listTemplateIds.Contains(SPSUtils.GetNodeAttrInt(listNode, "ServerTemplate", -1)))
                        continue;
                    SPList list = ListFromXml(site, lite ? listNode : GetListXml(site.Url, listNode.GetAttribute("ID")), lite);
                    if (string.IsNullOrEmpty(itemUrl) || SPSUtils.IsUrlUnder(itemUrl, list.Url))
                        result.Add(list);
                }
                // A portal area's listings (Area service) are its list too.
                if (site is Area && string.IsNullOrEmpty(itemUrl) && listTemplateIds == null)
                    result.Add(new AreaListing(site, EmptyAreaListingPropertySet) { ContentTypes = new List<SPContentTypeData>() });
                return result;
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Failed to get the lists of Site '{0}'", site.Url);
            }
        }

        protected override XmlNode GetListXml(string siteUrl, string listName)
        {
            return _listsWs.GetList(siteUrl, listName);
        }

        /// <summary>A list of the site from its List element; its fields that aren't hidden, unless lite, become its properties, and it has its permissions.</summary>
        private SPList ListFromXml(Site site, XmlNode listNode, bool lite)
        {
            int serverTemplate = SPSUtils.GetNodeAttrInt(listNode, "ServerTemplate", -1);
            SPList list = ListFactory.BuildList((SPListTemplateType)serverTemplate);
            ExtractSPListPropertiesFromXml(list, listNode);
            list.Guid = new Guid(SPSUtils.GetNodeAttr(listNode, "ID"));
            list.ParentSite = site;
            list.ServerTemplate = serverTemplate;
            list.BaseType = (SPBaseType)SPSUtils.GetNodeAttrInt(listNode, "BaseType", 0);
            list.Url = new Uri(site.Url).GetLeftPart(UriPartial.Authority) + ListRootFolder(listNode);
            list.Credential = NetworkConfig.TargetCredentials;
            // SharePoint 2003 lists have no content types.
            list.ContentTypes = new List<SPContentTypeData>();
            if (lite)
                return list;
            var properties = new PropertyCollection();
            foreach (XmlElement field in listNode.SelectNodes("descendant::*[local-name()='Field']"))
            {
                if (SPSUtils.GetNodeAttrBool(field, "Hidden"))
                    continue;
                properties.Add(new Property(field.GetAttribute("Name"), field.GetAttribute("DisplayName"), SPSUtils.GetPropertyType(field), null)
                {
                    ReadOnly = SPSUtils.GetNodeAttrBool(field, "ReadOnly"),
                    FromBaseType = SPSUtils.GetNodeAttrBool(field, "FromBaseType"),
                    ExtraAttributes = field.OuterXml,
                    // A user field's legal values are the site's users, by the login names its values give them.
                    Choices = SPSUtils.GetPropertyType(field) == PropertyType.User && site.SiteUsers != null ? site.SiteUsers.Select(user => user.LoginName).ToArray() : null
                });
            }
            list.Properties = properties;
            GetListPermissions(list);
            list.IsFullyReaded = true;
            return list;
        }

        /// <summary>Gives the list a new title (Lists.UpdateList); its url stays.</summary>
        public override bool RenameList(Site parentSite, SPList list, string newName)
        {
            LogER("Renaming List '{0}' to '{1}'", list.Url, newName);
            list.Name = newName;
            return SetListProperties(list);
        }

        /// <summary>Writes the list's title, description and versioning (Lists.UpdateList).</summary>
        public override bool SetListProperties(SPList list)
        {
            CheckForBadItemId(list);
            var xmlDoc = new XmlDocument();
            XmlElement listProperties = xmlDoc.CreateElement("List");
            listProperties.SetAttribute("Title", list.Name);
            listProperties.SetAttribute("Description", list.Description ?? string.Empty);
            listProperties.SetAttribute("EnableVersioning", list.EnableVersioning ? "True" : "False");
            _listsWs.UpdateList(list.ParentSite.Url, list.Guid.ToString("B"), listProperties, null, null, null, null);
            return true;
        }

        /// <summary>
        /// Adds the property to the list as a field of its type and display name (Lists.UpdateList); the
        /// property takes the field's name as the list gives it.
        /// </summary>
        public override bool CreateProperty(SPList list, Property prop)
        {
            CheckForBadItemId(list);
            LogER("Creating property '{0}' in List '{1}'", prop.Name, list.Url);
            var xmlDoc = new XmlDocument();
            XmlElement newFields = xmlDoc.CreateElement("Fields");
            XmlElement method = (XmlElement)newFields.AppendChild(xmlDoc.CreateElement("Method"));
            method.SetAttribute("ID", "1");
            XmlElement field = (XmlElement)method.AppendChild(xmlDoc.CreateElement("Field"));
            field.SetAttribute("Type", prop.Type.ToString());
            field.SetAttribute("DisplayName", string.IsNullOrEmpty(prop.DisplayName) ? prop.Name : prop.DisplayName);
            if (prop.IsLookup)
            {
                // A lookup field shows a column of another list.
                field.SetAttribute("List", prop.GetIdOfListLookingAt());
                field.SetAttribute("ShowField", prop.PropertyLookingAt);
            }
            XmlNode result = _listsWs.UpdateList(list.ParentSite.Url, list.Guid.ToString("B"), null, newFields, null, null, null);
            if (!SPSUtils.CheckMethodResults(result))
                throw new SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(result));
            prop.Name = SPSUtils.GetNodeAttr(result.SelectSingleNode("descendant::*[local-name()='NewFields']//*[local-name()='Field']"), "Name");
            if (list.Properties != null && list.Properties.GetPropertyByName(prop.Name) == null)
                list.Properties.Add(prop);
            return true;
        }

        /// <summary>
        /// The list's server-relative root folder: its RootFolder, or else the folder of its default
        /// view (a library's views are in its Forms folder).
        /// </summary>
        private static string ListRootFolder(XmlNode listNode)
        {
            string rootFolder = SPSUtils.GetNodeAttr(listNode, "RootFolder");
            if (!string.IsNullOrEmpty(rootFolder))
                return rootFolder;
            string viewFolder = SPSUtils.GetNodeAttr(listNode, "DefaultViewUrl");
            viewFolder = viewFolder.Substring(0, viewFolder.LastIndexOf('/'));
            return viewFolder.EndsWith("/Forms", StringComparison.OrdinalIgnoreCase) ? viewFolder.Substring(0, viewFolder.Length - "/Forms".Length) : viewFolder;
        }

        /// <summary>SharePoint 2003 keeps no column default values: a folder has none.</summary>
        public override List<MetaDataDefaults> GetMetaDataDefaults(SPList list, string folderName)
        {
            return new List<MetaDataDefaults>();
        }

        #endregion

        #region Items

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder)
        {
            return GetItemsAndProperties(list, folder, list.Properties, false, false, false, false);
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, string specificItemUrl, bool updateLrsDB)
        {
            ItemCollection items = GetItemsAndProperties(list, folder, props, readVersions, readOnlyFolders, false, false);
            if (string.IsNullOrEmpty(specificItemUrl))
                return items;
            var result = new ItemCollection();
            result.AddRange(items.Where(item => SPSUtils.IsUrlUnder(specificItemUrl, item.Url)));
            return result;
        }

        /// <summary>
        /// The folders and items directly in the folder (the list's root when none), with the values
        /// of the list's fields; with readVersions each document's earlier versions too (oldest first).
        /// </summary>
        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity, bool readDiscussionWithItems)
        {
            string folderUrl = folder == null ? list.Url : folder.Url;
            try
            {
                var xmlDoc = new XmlDocument();
                XmlElement queryOptions = xmlDoc.CreateElement("QueryOptions");
                queryOptions.AppendChild(xmlDoc.CreateElement("Folder")).InnerText = folderUrl;
                var items = new Dictionary<string, Item>();
                foreach (Item item in QueryItems(list, CreateQueryNode(xmlDoc, list, string.Empty, readOnlyFolders), queryOptions))
                {
                    if (readVersions && !(item is Folder) && list.BaseType == SPBaseType.DocumentLibrary)
                        HandleItemVersions(list, items, item, null, false, true);
                    else
                        items[item.Id + "|" + item.Version] = item;
                }
                var result = new ItemCollection();
                result.AddRange(items.Values);
                return result;
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Failed to get the items of '{0}'", folderUrl);
            }
        }

        public override Item GetListItem(Item item)
        {
            return QueryItems(item.List, ItemQuery(item.List, "ID", "Counter", item.Id), RecursiveQueryOptions()).FirstOrDefault();
        }

        protected override string GetSPSDocId(SPList list, string itemUrl)
        {
            Item item = QueryItems(list, ItemQuery(list, "FileRef", "Lookup", new Uri(itemUrl).AbsolutePath), RecursiveQueryOptions()).FirstOrDefault();
            if (item == null)
                throw new SPS2003HandlerException("The item '{0}' was not found in the list '{1}'", itemUrl, list.Url);
            return item.Id;
        }

        protected override XmlElement CreateQueryNode(XmlDocument xmlDoc, SPList list, string queryOrderBy, bool readOnlyFolders)
        {
            XmlElement query = xmlDoc.CreateElement("Query");
            query.InnerXml = queryOrderBy + (readOnlyFolders ? "<Where><Eq><FieldRef Name=\"FSObjType\"/><Value Type=\"Integer\">1</Value></Eq></Where>" : string.Empty);
            return query;
        }

        private static XmlElement ItemQuery(SPList list, string fieldName, string valueType, string value)
        {
            var xmlDoc = new XmlDocument();
            XmlElement query = xmlDoc.CreateElement("Query");
            XmlElement eq = (XmlElement)query.AppendChild(xmlDoc.CreateElement("Where")).AppendChild(xmlDoc.CreateElement("Eq"));
            ((XmlElement)eq.AppendChild(xmlDoc.CreateElement("FieldRef"))).SetAttribute("Name", fieldName);
            XmlElement valueNode = (XmlElement)eq.AppendChild(xmlDoc.CreateElement("Value"));
            valueNode.SetAttribute("Type", valueType);
            valueNode.InnerText = value;
            return query;
        }

        private static XmlElement RecursiveQueryOptions()
        {
            var xmlDoc = new XmlDocument();
            XmlElement queryOptions = xmlDoc.CreateElement("QueryOptions");
            ((XmlElement)queryOptions.AppendChild(xmlDoc.CreateElement("ViewAttributes"))).SetAttribute("Scope", "RecursiveAll");
            return queryOptions;
        }

        /// <summary>The list's items the query selects (Lists.GetListItems), as folders and list items.</summary>
        private List<Item> QueryItems(SPList list, XmlElement query, XmlElement queryOptions)
        {
            XmlNode rows = _listsWs.GetListItems(list.ParentSite.Url, list.Guid.ToString("B"), null, query, null, Convert.ToString(MaxRowToRead, CultureInfo.InvariantCulture), queryOptions);
            var items = new List<Item>();
            foreach (XmlElement row in rows.SelectNodes("descendant::*[local-name()='row']"))
                items.Add(ItemFromRow(list, row));
            return items;
        }

        /// <summary>
        /// A folder (FSObjType 1) or list item from a row: its url from FileRef, its version from
        /// owshiddenversion, and a copy of each list field the row has a value of (a file's name
        /// without the "id;#" the row gives it; a user by the site user's login name, as 016 gives it,
        /// the "id;#name" only for a user the site doesn't resolve).
        /// </summary>
        private Item ItemFromRow(SPList list, XmlElement row)
        {
            string id = row.GetAttribute("ows_ID");
            string url = new Uri(list.ParentSite.Url).GetLeftPart(UriPartial.Authority) + "/" + LookupValue(row.GetAttribute("ows_FileRef"));
            string name = url.Substring(url.LastIndexOf('/') + 1);
            var properties = new PropertyCollection();
            if (list.Properties != null)
            {
                foreach (Property listProperty in list.Properties)
                {
                    XmlAttribute value = row.Attributes["ows_" + listProperty.Name];
                    if (value == null)
                        continue;
                    var property = (Property)listProperty.Clone();
                    SPUser user = listProperty.Type == PropertyType.User ? GetUserCollectionFromSite(list.ParentSite, true).Cast<SPUser>().FirstOrDefault(u => value.Value.StartsWith(u.SpsId + ";#", StringComparison.Ordinal)) : null;
                    property.Value = listProperty.Type == PropertyType.File ? LookupValue(value.Value) : user != null ? user.LoginName : value.Value;
                    properties.Add(property);
                }
            }
            Item item = LookupValue(row.GetAttribute("ows_FSObjType")) == "1"
                ? (Item)new Folder(name, url, id, list, properties)
                : new ListItem(name, url, id, list, properties, NetworkConfig.TargetCredentials);
            item.Version = row.HasAttribute("ows_owshiddenversion") ? row.GetAttribute("ows_owshiddenversion") : "1";
            return item;
        }

        /// <summary>The value of a lookup as a row gives it ("12;#value").</summary>
        private static string LookupValue(string value)
        {
            int separator = value.IndexOf(";#", StringComparison.Ordinal);
            return separator < 0 ? value : value.Substring(separator + 2);
        }

        /// <summary>
        /// Adds the document's versions (Versions) to items, keyed "id|version", oldest first: the
        /// earlier ones at their _vti_history url with the current one's values (Modified and size as
        /// they were saved), then the current one; without readAllVersions only the current one.
        /// </summary>
        protected override bool HandleItemVersions(SPList list, Dictionary<string, Item> items, Item newItem, Dictionary<string, DiscussionItem> discussionItems, bool dontAddDirectlyToItems, bool readAllVersions)
        {
            var versions = new List<Item>();
            foreach (XmlElement result in GetVersions(newItem, newItem.Url).SelectNodes("descendant::*[local-name()='result']"))
            {
                string label = result.GetAttribute("version");
                Item version = newItem;
                if (!label.StartsWith("@"))
                {
                    version = new ListItem(newItem.Name, result.GetAttribute("url"), newItem.Id, list, new PropertyCollection(newItem.Properties.Select(property => (Property)property.Clone())), NetworkConfig.TargetCredentials);
                    Property modified = version.Properties.GetPropertyByName("Modified");
                    if (modified != null && result.HasAttribute("created"))
                        modified.Value = result.GetAttribute("created");
                    Property size = version.Properties.GetPropertyByName("FileSizeDisplay");
                    if (size != null && result.HasAttribute("size"))
                        size.Value = result.GetAttribute("size");
                }
                else if (!readAllVersions)
                    versions.Clear();
                version.Version = label.TrimStart('@');
                version.VersionComments = result.GetAttribute("comments");
                versions.Insert(0, version);
                if (label.StartsWith("@") && !readAllVersions)
                    break;
            }
            foreach (Item version in versions)
                if (!items.ContainsKey(version.Id + "|" + version.Version))
                    items.Add(version.Id + "|" + version.Version, version);
            return dontAddDirectlyToItems;
        }

        #endregion

        #region Uploads and item properties

        public override ListItemCollection PutVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime)
        {
            return UploadOrAddListItemVersions(destItems, priorErrorInfo ?? new ErrorInfo(), overwrite, maximumUploadTime);
        }

        /// <summary>
        /// Uploads each version in turn, oldest first, to the document's url (an HTTP PUT: the library
        /// keeps the earlier one as a version), then writes its properties that the list has and lets
        /// change; returns each version as the list gives it back. Into a list that is no library a
        /// document goes as a new item's attachment.
        /// </summary>
        protected override ListItemCollection UploadOrAddListItemVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime)
        {
            var uploaded = new ListItemCollection();
            foreach (ListItem version in destItems)
            {
                try
                {
                    LogWriteLine("Uploading '{0}' (version {1})", version.Url, version.Version);
                    byte[] data = ReadSourceDocument(version.SourceItem);
                    if (version.List.BaseType != SPBaseType.DocumentLibrary)
                    {
                        uploaded.Add(AddItemWithAttachment(version, data));
                        continue;
                    }
                    using (var client = new WebClient())
                    {
                        client.Credentials = NetworkConfig.TargetCredentials;
                        IWebProxy proxy = NetworkConfig.GetProxySettings();
                        if (proxy != null)
                            client.Proxy = proxy;
                        try
                        {
                            client.UploadData(version.Url, "PUT", data);
                        }
                        catch (WebException ex) when (ex.Response != null)
                        {
                            // The server says why in the answer's text.
                            using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                                throw new SPS2003HandlerException("{0} {1}", ex.Message, reader.ReadToEnd());
                        }
                    }
                    string id = GetSPSDocId(version.List, version.Url);
                    UpdateItemProperties(version.List, id, version.Properties);
                    uploaded.Add((ListItem)GetListItem(new ListItem(version.Name, version.Url, id, version.List)));
                }
                catch (Exception ex)
                {
                    throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, priorErrorInfo, "Failed to upload the document '{0}'", version.Url);
                }
            }
            return uploaded;
        }

        /// <summary>The bytes of the document to upload: a file on this machine or a document at an http(s) url.</summary>
        private static byte[] ReadSourceDocument(ListItem source)
        {
            if (source == null)
                throw new SPS2003HandlerException("The document has no source to upload");
            if (!source.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return File.ReadAllBytes(source.Url);
            using (var client = new WebClient { Credentials = source.Credential })
                return client.DownloadData(source.Url);
        }

        /// <summary>Writes the item's properties that its list has and lets change, and gives it back as the list then holds it.</summary>
        public override Item SetItemProperty(Item item)
        {
            try
            {
                string id = string.IsNullOrEmpty(item.Id) ? GetSPSDocId(item.List, item.Url) : item.Id;
                UpdateItemProperties(item.List, id, item.Properties);
                return GetListItem(new ListItem(item.Name, item.Url, id, item.List));
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Failed to update the properties of '{0}'", item.Url);
            }
        }

        public override Item SetFolderProperties(Folder folder)
        {
            return SetItemProperty(folder);
        }

        /// <summary>Writes the values of the properties the list has, and lets change, to its item (Lists.UpdateListItems).</summary>
        private void UpdateItemProperties(SPList list, string id, PropertyCollection properties)
        {
            XmlElement method = BatchMethod("Update", id);
            foreach (Property property in properties ?? new PropertyCollection())
            {
                Property listProperty = list.Properties == null ? null : list.Properties.GetPropertyByName(property.Name);
                if (listProperty == null || listProperty.ReadOnly || property.DirectValue == null || property.Name == "ID" || property.Name == "FileLeafRef")
                    continue;
                AppendField(method, property.Name, property.Value.ToString());
            }
            SendBatch(list.ParentSite.Url, list.Guid.ToString("B"), method);
        }

        /// <summary>A Batch of one Method (cmd) on the item of that id, for Lists.UpdateListItems.</summary>
        private static XmlElement BatchMethod(string cmd, string id)
        {
            var xmlDoc = new XmlDocument();
            XmlElement batch = xmlDoc.CreateElement("Batch");
            batch.SetAttribute("OnError", "Continue");
            XmlElement method = (XmlElement)batch.AppendChild(xmlDoc.CreateElement("Method"));
            method.SetAttribute("ID", "1");
            method.SetAttribute("Cmd", cmd);
            AppendField(method, "ID", id);
            return method;
        }

        private static void AppendField(XmlElement method, string name, string value)
        {
            XmlElement field = (XmlElement)method.AppendChild(method.OwnerDocument.CreateElement("Field"));
            field.SetAttribute("Name", name);
            field.InnerText = value;
        }

        /// <summary>Sends the method's Batch to the list; a method the list refuses throws with its error text.</summary>
        private void SendBatch(string siteUrl, string listName, XmlElement method)
        {
            XmlNode result = _listsWs.UpdateListItems(siteUrl, listName, method.ParentNode);
            if (!SPSUtils.CheckMethodResults(result))
                throw new SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(result));
        }

        #endregion

        #region Deletes

        public override bool DeleteList(SPList list)
        {
            CheckForBadItemId(list);
            LogER("Deleting List '{0}'", list.Url);
            _listsWs.DeleteList(list.ParentSite.Url, list.Guid.ToString("B"));
            return true;
        }

        public override bool DeleteDocument(Item item)
        {
            return DeleteListItemById(item.List, item);
        }

        public override bool DeleteDocument(Item item, string siteurl, string listurl)
        {
            return DeleteListItemById(item, item.List.Guid.ToString("B"), siteurl);
        }

        /// <summary>Deletes the folder with what it holds.</summary>
        public override bool DeleteFolder(Item item)
        {
            return DeleteListItemById(item.List, item);
        }

        protected override bool DeleteListItemById(SPList list, Item item)
        {
            return DeleteListItemById(item, list.Guid.ToString("B"), list.ParentSite.Url);
        }

        /// <summary>Deletes the item (a Delete method of Lists.UpdateListItems); one without an id is found by its url.</summary>
        protected override bool DeleteListItemById(Item item, string listGUID, string parentSite)
        {
            LogER("Deleting '{0}'", item.Url);
            XmlElement method = BatchMethod("Delete", item.IdAsInt > 0 ? item.Id : GetSPSDocId(item.List, item.Url));
            AppendField(method, "FileRef", item.Url);
            SendBatch(parentSite, listGUID, method);
            return true;
        }

        #endregion
    }
}
