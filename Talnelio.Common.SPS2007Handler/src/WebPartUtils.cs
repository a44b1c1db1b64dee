/*
 * Carries SharePoint web parts, list views and links from a source description onto a target site.
 * ResolveZoneId picks a zone on the target page. LoadWebPartFromMapping, CreateWebPart and
 * SetWebPartProperty build a part and fill in its settings. ConvertWebPart and
 * ImportWebPartFromFile turn a live web part into a TzSPWebPart from its exported XML plus its
 * reflected properties. FilterFieldMappings, UpdateViewFields and TryGetRelatedPropertyMapping
 * rename fields through a stored mapping. The Try* link methods and RewriteHtmlLinks rewrite links
 * through the link resolver service. The only shared state is the static regex, the excluded-name
 * array and a lazily filled factory type.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.WebParts;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common.SPS2003Handler;

/// <summary>
/// All members are static; cachedFactoryType is the only field that changes after type
/// initialisation.
/// </summary>
internal class WebPartUtils
{
    /// <summary>
    /// Set by the first InvokeStaticMethodByName call that finds the factory type; while it stays
    /// null the assembly search is repeated on every call.
    /// </summary>
    private static System.Type cachedFactoryType;
    private const string VtiHistoryPattern = "/_vti_history/\\d+";
    /// <summary>
    /// Built once in the static constructor with case-insensitive matching, and read only by
    /// IsVtiHistoryPath.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex VtiHistoryRegex;
    /// <summary>
    /// Holds one resource-string entry set in the static constructor; IsExcludedName scans it.
    /// </summary>
    private static readonly string[] ExcludedNames;

    /// <summary>
    /// Runs before any member is first used, so both static fields are ready for every method
    /// below.
    /// </summary>
    static WebPartUtils()
    {
        VtiHistoryRegex = new Regex(ResourceStrings.GetString(91352), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        ExcludedNames = new string[] { ResourceStrings.GetString(91306) };
    }

    /// <summary>
    /// 获取目标页面中与Web部件匹配的ZoneID
    /// </summary>
    internal static string ResolveZoneId(PageContext pc, TzSPWebPart twp, out bool zoneMatched)
    {
        // Starts true and is cleared only when all four matching passes below fail.
        zoneMatched = true;

        // On a page with no zones the part keeps its own ZoneId, which still counts as a match.
        if (pc.Zones.Count == 0)
        {
            return twp.ZoneId;
        }

        var zoneId = twp.ZoneId;

        string zoneName = twp.SourceZoneId;

        // Pass one is an exact, case-insensitive match on ZoneId, and it returns the page's own
        // spelling of the zone.
        foreach (var zone in pc.Zones)
        {
            if (string.Compare(zone, zoneId, true) == 0)
            {
                return zone;
            }
        }

        LogHelper.LogMessage(string.Format(ResourceStrings.GetString(93084), zoneId), new object[0]);

        LogHelper.LogMessage(ResourceStrings.GetString(93013), new object[0]);

        // Pass two is a substring match: the first page zone whose lower-cased name contains the
        // lower-cased ZoneId wins, so ZoneId "Left" picks "LeftColumn" if that zone is listed
        // first.
        var lname = zoneId.ToLower();

        foreach (var zone in pc.Zones)
        {
            if (zone.ToLower().Contains(lname))
            {
                return zone;
            }
        }

        // Pass three is an exact match on the source zone name; when zoneName is null,
        // string.Compare treats any non-null zone as different, so the pass falls through.
        foreach (var zone in pc.Zones)
        {
            if (string.Compare(zone, zoneName, true) == 0)
            {
                return zone;
            }
        }

        // Pass four repeats the substring test for the source zone name; the null guard is needed
        // because ToLower would throw.
        if (zoneName != null)
        {
            var zoneNameToCompareWith = zoneName.ToLower();
            foreach (var zone in pc.Zones)
            {
                if (zone.ToLower().Contains(zoneNameToCompareWith))
                {
                    return zone;
                }
            }
        }

        // When no pass matches, the original ZoneId is returned with zoneMatched false, and the
        // caller decides what to do with it.
        LogHelper.LogMessage(ResourceStrings.GetString(92988), new object[0]);
        zoneMatched = false;
        return zoneId;
    }

    /// <summary>
    /// 获取webparts
    /// </summary>
    internal static TzSPWebPart ConvertWebPart(WebPart webPart, string zoneId, string xmlString)
    {
        // A null XmlResolver stops the parser from fetching any external DTD or entity named in
        // the exported XML.
        var xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml(xmlString);
        var xmlNode = xmlDocument.SelectSingleNode(ResourceStrings.GetString(93348));

        // The full type name and the assembly's full name become the part's type and version; the
        // namespace is used only to complete a one-part type attribute below.
        var turl = webPart.GetType().FullName;
        var branch = webPart.GetType().Namespace;
        var version = webPart.GetType().Assembly.FullName;

        if (xmlNode != null)
        {
            var xmlAttribute = xmlNode.Attributes[ResourceStrings.GetString(19294)];
            if (xmlAttribute != null)
            {
                var typeName = xmlAttribute.Value;
                // A type attribute with no comma is completed in place: its value is followed by a
                // resource-string separator and the part's namespace. For example, "X" becomes
                // "X", then the separator, then the namespace.
                if (typeName.Split(Talnelio.Common.StringSplits.Comma).Length == 1)
                {
                    xmlNode.Attributes[ResourceStrings.GetString(19294)].Value = typeName + ResourceStrings.GetString(26479) + branch;
                }
            }
        }

        // Built from the edited document element, so the completed type attribute is part of what
        // CreateWebPart sees.
        var tzSPWebPart = TzSPWebPart.CreateWebPart(xmlDocument.DocumentElement, turl, version);
        tzSPWebPart.UniqueId = webPart.UniqueID;
        tzSPWebPart.ZoneId = zoneId;
        tzSPWebPart.ZoneIndex = webPart.ZoneIndex.ToString();
        // Public instance properties are read by reflection to fill in values that the exported
        // XML did not carry.
        var properties = webPart.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        if (properties.Length == 0)
        {
            return tzSPWebPart;
        }
        for (int i = 0; i < properties.Length; i++)
        {
            var pi = properties[i];
            try
            {
                // A field already taken from the XML is kept as it is, so the XML value wins over
                // the reflected one.
                if (tzSPWebPart.Fields.Contains(pi.Name))
                {
                    continue;
                }

                // A true result from IsStorableProperty means the property is skipped, whatever
                // the method's name suggests.
                if (IsStorableProperty(pi))
                {
                    continue;
                }

                // Null values are skipped, and all other values are stored as their ToString text.
                var value = pi.GetValue(webPart, null);
                if (value == null)
                {
                    continue;
                }
                tzSPWebPart.SetPropertyValue(pi.Name, value.ToString());
            }
            catch (Exception ex)
            {
                // A getter that throws is logged with the property name, and the loop goes on with
                // the next property.
                LogHelper.LogMessage(ResourceStrings.GetString(93374), new object[] { pi.Name, ex });
            }
        }
        return tzSPWebPart;
    }

    /// <summary>
    /// 判断属性是否为指定属性或不存储的属性
    /// </summary>
    internal static bool IsStorableProperty(PropertyInfo pi)
    {
        // Four property names taken from resource strings are always reported as true, which makes
        // ConvertWebPart skip them.
        if (pi.Name == ResourceStrings.GetString(93293) || pi.Name == ResourceStrings.GetString(93302) || pi.Name == ResourceStrings.GetString(93311) || pi.Name == ResourceStrings.GetString(93274))
        {
            return true;
        }

        try
        {
            // A property marked with WebPartStorage(Storage.None) gives true. Any other storage
            // setting, or no attribute at all, gives false, and the property is then copied.
            if (System.Attribute.GetCustomAttribute(pi, typeof(Microsoft.SharePoint.WebPartPages.WebPartStorageAttribute)) is Microsoft.SharePoint.WebPartPages.WebPartStorageAttribute wpsa && wpsa != null)
            {
                return wpsa.Storage == Microsoft.SharePoint.WebPartPages.Storage.None;
            }

            return false;
        }
        catch
        {
            // If reading the attribute fails, the result is false, so the property is still
            // copied.
            return false;
        }
    }

    /// <summary>
    /// 视图处理
    /// </summary>
    internal static string FilterFieldMappings(string xmlMap, string sourceXmlString, SPList list)
    {
        var xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml(xmlMap);
        // These are the field nodes of the view map, which are renamed or dropped below.
        var xmlNodeList = xmlDocument.DocumentElement.SelectNodes(ResourceStrings.GetString(93222));

        // The source XML is deserialized into the list generator, and its RelatedPropertyMapping
        // text is loaded as a second document that maps old field names to new ones.
        var sPS2003BaseListSourceXmlGenerator = Utils.DeserializeFromXml(sourceXmlString, typeof(CalneNia.SPS2003BaseListSourceXmlGenerator)) as CalneNia.SPS2003BaseListSourceXmlGenerator;
        var xmlDocument2 = new XmlDocument();
        xmlDocument2.XmlResolver = null;
        xmlDocument2.LoadXml(sPS2003BaseListSourceXmlGenerator.RelatedPropertyMapping);

        // The selected nodes are copied to a list first, so removing one does not end the loop.
        foreach (XmlNode item in xmlNodeList.Cast<XmlNode>().ToList())
        {
            // The mapping node is found by an XPath built from a resource prefix, the item's field
            // name and a resource suffix.
            var xmlNode = xmlDocument2.SelectSingleNode(ResourceStrings.GetString(93244) + item.Attributes[ResourceStrings.GetString(27227)].Value + ResourceStrings.GetString(30207));
            if (xmlNode != null)
            {
                // The item is renamed only when the mapping's two names differ and the target list
                // really has the mapped field.
                if (xmlNode.Attributes[ResourceStrings.GetString(30177)].Value != xmlNode.Attributes[ResourceStrings.GetString(29722)].Value && list.Fields.ContainsField(xmlNode.Attributes[ResourceStrings.GetString(29722)].Value))
                {
                    item.Attributes[ResourceStrings.GetString(27227)].Value = xmlNode.Attributes[ResourceStrings.GetString(29722)].Value;
                }
            }
            // After any rename, an item whose name is not a field of the list is removed. For
            // example, with mapping A→B: if the list has B, the item becomes B and stays; if the
            // list has neither A nor B, it is removed.
            if (!list.Fields.ContainsField(item.Attributes[ResourceStrings.GetString(27227)].Value))
            {
                item.ParentNode.RemoveChild(item);
            }
        }

        // Returns the whole map document with the surviving, possibly renamed, items.
        return xmlDocument.OuterXml;
    }

    /// <summary>
    /// 视图配置
    /// </summary>
    internal static void UpdateViewFields(string xmlMap, string sourceXmlString, SPList list, string viewId)
    {
        var xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml(xmlMap);
        var xmlNodeList = xmlDocument.DocumentElement.SelectNodes(ResourceStrings.GetString(93222));

        var sPS2003BaseListSourceXmlGenerator = Utils.DeserializeFromXml(sourceXmlString, typeof(CalneNia.SPS2003BaseListSourceXmlGenerator)) as CalneNia.SPS2003BaseListSourceXmlGenerator;
        var xmlDocument2 = new XmlDocument();
        xmlDocument2.XmlResolver = null;
        xmlDocument2.LoadXml(sPS2003BaseListSourceXmlGenerator.RelatedPropertyMapping);
        // The view is looked up by the GUID in viewId; a string that is not a GUID makes the Guid
        // constructor throw a FormatException.
        var sPView = list.Views[new Guid(viewId)];
        // Clearing first means the saved view holds exactly the fields added below, in the order
        // of the map.
        sPView.ViewFields.DeleteAll();
        foreach (XmlNode item in xmlNodeList)
        {
            var xmlNode = xmlDocument2.SelectSingleNode(ResourceStrings.GetString(93244) + item.Attributes[ResourceStrings.GetString(27227)].Value + ResourceStrings.GetString(30207));
            if (xmlNode != null)
            {
                // When the mapping renames a field, only the mapped name is tried; if the list
                // lacks it, the item is dropped and its original name is not used.
                if (xmlNode.Attributes[ResourceStrings.GetString(30177)].Value != xmlNode.Attributes[ResourceStrings.GetString(29722)].Value)
                {
                    if (!list.Fields.ContainsField(xmlNode.Attributes[ResourceStrings.GetString(29722)].Value))
                    {
                        continue;
                    }
                    sPView.ViewFields.Add(xmlNode.Attributes[ResourceStrings.GetString(29722)].Value);
                    continue;
                }
            }
            // With no mapping node, or a mapping to the same name, the original name is added if
            // the list has that field.
            if (!list.Fields.ContainsField(item.Attributes[ResourceStrings.GetString(27227)].Value))
            {
                continue;
            }
            sPView.ViewFields.Add(item.Attributes[ResourceStrings.GetString(27227)].Value);
        }
        // Nothing is saved until this call, so an exception earlier in the method leaves the
        // stored view unchanged.
        sPView.Update();
    }

    /// <summary>
    /// 通过ID或URL解析目标链接
    /// </summary>
    public static bool TryResolveByIdOrUrl(string newLink, string eupsXmlPath, out string curLink)
    {
        // The output starts as the input, so a failed lookup hands the caller back its original
        // link.
        curLink = newLink;
        // A GUID input returns the service's first result as it is. Any other input has its first
        // result URL-decoded at the end.
        if (Utils.IsGuid(newLink))
        {
            string[] temp;
            try
            {
                temp = GetLinkResolverServiceClient(newLink, eupsXmlPath);
            }
            catch (Exception e)
            {
                // Service errors are logged at low level and reported as false, not thrown.
                Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(93666), new object[] { newLink, e });
                return false;
            }
            if (temp == null || temp.Length == 0)
            {
                return false;
            }
            curLink = temp[0];
            return true;
        }

        string[] links;
        try
        {
            links = GetLinkResolverServiceClient(newLink, eupsXmlPath);
            if (links == null || links.Length == 0)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(93575), new object[] { newLink, e });
            return false;
        }
        // Only the first registered result is used, even when the service returns several.
        curLink = Utils.UrlDecode(links[0]);

        return true;
    }

    /// <summary>
    /// 解析URL链接
    /// </summary>
    public static bool TryResolveUrlLink(String linkContentTypeId, String eupsXmlPath, out string contentTypeId)
    {
        // Same pattern as the other Try* methods: the output defaults to the input, a service
        // error or an empty result gives false, and a hit is the URL-decoded first result.
        contentTypeId = linkContentTypeId;
        string[] temp;
        try
        {
            temp = GetLinkResolverServiceClient(linkContentTypeId, eupsXmlPath);

            if (temp == null || temp.Length == 0)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(93478), new object[] { linkContentTypeId, e });
            return false;
        }
        contentTypeId = Utils.UrlDecode(temp[0]);

        return true;
    }

    /// <summary>
    /// 路径处理
    /// </summary>
    public static bool TryResolveDocumentLink(string url, string eupsXmlPath, out string webUrl)
    {
        // Service errors and empty results leave webUrl equal to url and return false; otherwise
        // the first result is URL-decoded.
        webUrl = url;
        string[] temp;
        try
        {
            temp = GetLinkResolverServiceClient(url, eupsXmlPath);
            if (temp == null || temp.Length == 0)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(93890), new object[] { url, e });
            return false;
        }
        webUrl = Utils.UrlDecode(temp[0]);
        return true;
    }

    /// <summary>
    /// 解析已注册的链接
    /// </summary>
    public static bool TryResolveRegisteredLink(string contentTypeGroup, string eupsXmlPath, out string contentType)
    {
        // Unlike the URL variants, this one returns the first result without URL-decoding it.
        contentType = contentTypeGroup;
        string[] resolved;
        try
        {
            resolved = GetLinkResolverServiceClient(contentTypeGroup, eupsXmlPath);
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(93800), new object[] { contentTypeGroup, e });
            return false;
        }
        if (resolved == null || resolved.Length == 0)
        {
            return false;
        }
        contentType = resolved[0];
        return true;
    }

    /// <summary>
    /// 解析列表链接
    /// </summary>
    public static bool TryResolveListLink(string webUrl, string eupsXmlPath, out string webId)
    {
        // The output falls back to webUrl on failure; a hit returns the first result, URL-decoded.
        webId = webUrl;
        string[] resolved;
        try
        {
            resolved = GetLinkResolverServiceClient(webUrl, eupsXmlPath);
            if (resolved == null || resolved.Length == 0)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(93716), new object[] { webUrl, e });
            return false;
        }
        webId = Utils.UrlDecode(resolved[0]);
        return true;
    }

    /// <summary>
    /// 解析项目链接
    /// </summary>
    public static bool TryResolveItemLink(string documentLibrary, string eupsXmlPath, out string docLibrary)
    {
        // Like TryResolveRegisteredLink, this returns the first result as it is, with no
        // URL-decoding.
        docLibrary = documentLibrary;
        string[] temp;
        try
        {
            temp = GetLinkResolverServiceClient(documentLibrary, eupsXmlPath);
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(93203), ResourceStrings.GetString(94141), new object[] { documentLibrary, e });
            return false;
        }
        if (temp == null || temp.Length == 0)
        {
            return false;
        }
        docLibrary = temp[0];
        return true;
    }

    /// <summary>
    /// 路径服务
    /// </summary>
    private static String[] GetLinkResolverServiceClient(string autoCompleteText, string sourceId)
    {
        // The first argument becomes SourceItemId and the second becomes EcmType; callers pass the
        // path from eupsXmlPath as that second argument.
        GetUrlRequest request = new GetUrlRequest();
        request.SourceItemId = autoCompleteText;
        request.EcmType = sourceId;
        return LinkResolverServiceClient.GetRegisteredItem(request, true);
    }

    /// <summary>
    /// 从Web部件库文件导入Web部件
    /// </summary>
    internal static TzSPWebPart ImportWebPartFromFile(SPWeb web, SPFile page, string typeName, string assemblyName)
    {
        try
        {
            // Looks in the web part gallery for a file whose stored type and assembly names match;
            // with no match, the method returns null.
            var sPFile = FindCatalogFile(web, typeName, assemblyName);
            if (sPFile == null)
            {
                return null;
            }
            using (var stream = sPFile.OpenBinaryStream())
            using (var xmlReader = XmlReader.Create(stream))
            using (var sPLimitedWebPartManager = page.GetLimitedWebPartManager(PersonalizationScope.Shared))
            {
                try
                {
                    // The gallery file is imported through the page's shared-scope manager, and
                    // the import error message is discarded.
                    var webPart = sPLimitedWebPartManager.ImportWebPart(xmlReader, out _);
                    var stringBuilder = new StringBuilder();
                    // Export mode All is set so that ExportWebPart writes every property. The
                    // finally block puts back the value captured on the next line.
                    webPart.ExportMode = WebPartExportMode.All;
                    var exportMode = webPart.ExportMode;
                    try
                    {
                        webPart.ExportMode = WebPartExportMode.All;
                        using (var writer = new StringWriter(stringBuilder))
                        using (var strXtw = new XmlTextWriter(writer))
                        {
                            sPLimitedWebPartManager.ExportWebPart(webPart, strXtw);
                        }
                    }
                    finally
                    {
                        webPart.ExportMode = exportMode;
                    }
                    // The exported XML, together with the zone that the manager reports, is
                    // converted the same way as any other part.
                    return ConvertWebPart(webPart, sPLimitedWebPartManager.GetZoneID(webPart), stringBuilder.ToString());
                }
                finally
                {
                    // The manager's Web is disposed here, after the export and the conversion have
                    // finished with it.
                    sPLimitedWebPartManager.Web.Dispose();
                }
            }
        }
        catch (Exception e)
        {
            // Any failure, including a failed import, is logged with the type and assembly names
            // and yields null.
            LogHelper.LogMessage(ResourceStrings.GetString(93988), new object[] { typeName, assemblyName, e });
            return null;
        }
    }

    /// <summary>
    /// 获取网站的服务器相对路径
    /// </summary>
    internal static string GetWebServerRelativeUrl(string newUrl)
    {
        SPWeb spweb = null;
        try
        {
            // The web is opened only to read its server-relative URL. It is released in the
            // finally block, and any exception from opening it reaches the caller.
            spweb = SharePointHelper.OpenWeb(newUrl);
            return spweb.ServerRelativeUrl;
        }
        finally
        {
            if (spweb != null)
            {
                SharePointHelper.DisposeWebAndSite(spweb);
            }
        }
    }

    /// <summary>
    /// 获取列表字段的关联属性映射
    /// </summary>
    internal static bool TryGetRelatedPropertyMapping(string webUrl, string listName, string fieldName, out string mappedFieldName)
    {
        // The output defaults to fieldName, so a missing mapping still leaves a usable name.
        mappedFieldName = fieldName;
        SPWeb sPWeb = null;
        try
        {
            sPWeb = SharePointHelper.OpenWeb(webUrl);
            // Without the generator collection in the web's property bag there is nothing to map,
            // so the method returns false.
            if (!sPWeb.Properties.ContainsKey(ResourceStrings.GetString(25207)))
            {
                return false;
            }
            var sourceXmlGeneratorCollection = WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(sPWeb.Properties[ResourceStrings.GetString(25207)]);
            // A list name that does not exist throws here, and the catch below turns that into
            // false.
            var guid = sPWeb.Lists[listName].ID;
            foreach (var item in sourceXmlGeneratorCollection)
            {
                // Only list generators whose key equals the list's ID are searched; the first
                // mapping node found sets the output and ends the loop.
                if (!(item.Value is CalneNia.SPS2003BaseListSourceXmlGenerator))
                {
                    continue;
                }

                if (item.Key == guid)
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(item.Value.RelatedPropertyMapping);
                    var xmlNode = xmlDocument.SelectSingleNode(ResourceStrings.GetString(93244) + fieldName + ResourceStrings.GetString(30207));
                    if (xmlNode != null)
                    {
                        mappedFieldName = xmlNode.Attributes[ResourceStrings.GetString(29722)].Value;
                        break;
                    }
                }
            }

            // Returns true even when no mapping node was found; fieldName is then passed through
            // unchanged.
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            // The web is released whether the lookup succeeded, returned early or threw.
            SharePointHelper.DisposeWebAndSite(sPWeb);
        }
    }

    /// <summary>
    /// 根据映射加载Web部件
    /// </summary>
    internal static WebPart LoadWebPartFromMapping(PageContext pc, TzSPWebPart twp)
    {
        var utilities = Talnelio.Common.SPS2007Handler.DataUtils.GetIOC<IUtilities>();
        string assemblyName;
        string typeName;
        // Without a mapping both names are the sentinel checked below, so the part's own type
        // and assembly are used.
        if (twp.Mapping == null)
        {
            assemblyName = ResourceStrings.GetString(90354);
            typeName = ResourceStrings.GetString(90354);
        }
        else
        {
            assemblyName = twp.Mapping.TargetAssembly;
            typeName = twp.Mapping.TargetType;
            // A mapped assembly is turned into a fully qualified name unless it holds the
            // sentinel, which is resolved from the part itself below.
            if (assemblyName != ResourceStrings.GetString(90354))
            {
                assemblyName = utilities.GetCurrentQualifiedAssemblyName(assemblyName);
            }
        }
        // The two sentinel checks act separately. For example, a mapping with a real TargetType
        // and a sentinel TargetAssembly gives the mapped type loaded from the part's own assembly.
        if (typeName == ResourceStrings.GetString(90354))
        {
            typeName = twp.Type;
        }
        if (assemblyName == ResourceStrings.GetString(90354))
        {
            assemblyName = utilities.GetCurrentQualifiedAssemblyName(twp.Assembly);
        }
        return CreateWebPart(pc, typeName, assemblyName);
    }

    /// <summary>
    /// WEB 部件服务器控件
    /// </summary>
    private static WebPart CreateWebPart(PageContext pc, string typeName, string qualifiedAssemblyName)
    {
        // Two stages: first reflection, then an import from the web part gallery if reflection
        // throws.
        WebPart webPart = null;
        try
        {
            try
            {
                LogHelper.LogMessage(ResourceStrings.GetString(90364), new object[] { typeName, qualifiedAssemblyName });
                // A cast or reflection failure goes to the catch below. A null result from
                // InvokeStaticMethodByName does not go there, so the gallery is not tried in that
                // case.
                webPart = (WebPart)InvokeStaticMethodByName(typeName, qualifiedAssemblyName);
            }
            catch (Exception e)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(90287), new object[] { typeName, qualifiedAssemblyName, e });
                // The gallery fallback imports the file into the target page's shared-scope
                // manager.
                var sPFile = FindCatalogFile(pc.Web, typeName, qualifiedAssemblyName);
                if (sPFile == null)
                {
                    // This exception is caught by the outer catch; with webPart still null, it
                    // ends in the exception thrown at the end of the method.
                    throw new Exception(string.Format(ResourceStrings.GetString(90206), typeName, qualifiedAssemblyName));
                }
                using (Stream stream = sPFile.OpenBinaryStream())
                using (XmlReader xmlReader = XmlReader.Create(stream))
                using (var spcwpm = pc.Page.GetLimitedWebPartManager(PersonalizationScope.Shared))
                {
                    try
                    {
                        webPart = spcwpm.ImportWebPart(xmlReader, out var errorMessage);
                    }
                    finally
                    {
                        spcwpm.Web.Dispose();
                    }
                }
            }
        }
        catch
        {
            // Inner failures are only logged here, so every failure path reaches the null check
            // below.
            LogHelper.LogMessage(ResourceStrings.GetString(90141), new object[] { typeName, qualifiedAssemblyName });
        }
        if (webPart != null)
        {
            return webPart;
        }
        // Callers see a single exception, with the type and assembly names, whichever stage
        // failed.
        throw new Exception(string.Format(ResourceStrings.GetString(90577), typeName, qualifiedAssemblyName));
    }

    /// <summary>
    /// set web part properties
    /// </summary>
    internal static void SetWebPartProperty(string field, string value, WebPart webPart)
    {
        object value2 = default(object);
        try
        {
            // The property is looked up by name among public members; a name the part does not
            // have is ignored without a log entry.
            if (webPart.GetType().GetProperty(field) is PropertyInfo pi && pi != null)
            {
                if (!pi.CanWrite)
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(90833), new object[] { field, webPart.Title });
                }
                else if (Utils.TryConvertStringToPropertyTypeValue(pi, value, out value2))
                {
                    pi.SetValue(webPart, value2, null);
                }
                else
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(90759), new object[] { field, pi.PropertyType, webPart.Title });
                }
            }
        }
        catch (TargetInvocationException e)
        {
            LogHelper.LogMessage(ResourceStrings.GetString(90710), new object[] { webPart.Title, field, value, e.InnerException });
        }
        catch (Exception e)
        {
            // No exception leaves this method; every failure only produces a log entry.
            LogHelper.LogMessage(ResourceStrings.GetString(90710), new object[] { webPart.Title, field, value, e });
        }
    }

    /// <summary>
    /// 在Web部件库中查找文件
    /// </summary>
    private static SPFile FindCatalogFile(SPWeb spweb, string typeName, string assemblyName)
    {
        // Only the site's web part gallery is searched.
        var catalog = spweb.GetCatalog(SPListTemplateType.WebPartCatalog);
        var erm = catalog.Items.GetEnumerator();
        try
        {
            while (erm.MoveNext())
            {
                var file = ((SPListItem)erm.Current).File;
                // A missing property leaves an empty string, so a file without that key can only
                // match an empty name.
                string url = string.Empty;
                if (file.Properties.ContainsKey(ResourceStrings.GetString(90640)))
                {
                    url = file.Properties[ResourceStrings.GetString(90640)].ToString();
                }

                string url2 = string.Empty;
                if (file.Properties.ContainsKey(ResourceStrings.GetString(91104)))
                {
                    url2 = file.Properties[ResourceStrings.GetString(91104)].ToString();
                }

                // Both the type and the assembly must match, case-insensitively; the first
                // matching file in gallery order is returned.
                if (string.Compare(url, typeName, true) != 0)
                {
                    continue;
                }

                if (string.Compare(url2, assemblyName, true) != 0)
                {
                    continue;
                }

                return file;
            }
        }
        finally
        {
            // The enumerator is disposed only when it implements IDisposable, and this happens
            // even on an early return.
            if (erm is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
        return null;
    }

    /// <summary>
    /// 通过反射创建Web部件实例
    /// </summary>
    internal static object InvokeStaticMethodByName(string typeName, string qualifiedAssemblyName)
    {
        try
        {
            // The type name and assembly are joined with a resource separator. This overload of
            // Type.GetType returns null instead of throwing when the type cannot be found, and
            // that null is passed on to the factory.
            Type type = Type.GetType(typeName + ResourceStrings.GetString(34548) + qualifiedAssemblyName);
            // The factory type is searched for once and then reused. A failed search leaves the
            // cache null, so it is tried again next time.
            if (cachedFactoryType == null)
            {
                cachedFactoryType = FindReferencedType(ResourceStrings.GetString(91120), ResourceStrings.GetString(91047));
            }
            // A non-public static method, chosen by resource name, is called with the resolved
            // type as its only argument. With no factory type or no such method, the result is
            // null.
            if (cachedFactoryType != null && cachedFactoryType.GetMethod(ResourceStrings.GetString(91050), BindingFlags.NonPublic | BindingFlags.Static) is MethodInfo methodInfo)
            {
                return methodInfo.Invoke(null, new object[1] { type });
            }
            return null;
        }
        catch (Exception e)
        {
            LogHelper.LogMessage(ResourceStrings.GetString(91015), new object[] { typeName, qualifiedAssemblyName, e });
            // The exception is logged and then rethrown, so that CreateWebPart can fall back to
            // the gallery.
            throw;
        }
    }

    /// <summary>
    /// 在引用的程序集中查找类型
    /// </summary>
    private static Type FindReferencedType(string pageTypeName, string assemblySimpleName)
    {
        // Only assemblies referenced by this executing assembly are searched.
        AssemblyName[] referencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
        for (int i = 0; i < referencedAssemblies.Length; i++)
        {
            AssemblyName assemblyName = referencedAssemblies[i];
            // Simple names are compared case-insensitively: the text before the first comma of
            // each name, or the whole of assemblySimpleName when it has no comma. For example,
            // "Foo.Bar, Version=…" is reduced to "Foo.Bar".
            if (string.Compare(assemblyName.FullName.Substring(0, assemblyName.FullName.IndexOf(',')), assemblySimpleName.Substring(0, (assemblySimpleName.IndexOf(',') == -1) ? assemblySimpleName.Length : assemblySimpleName.IndexOf(',')), true) == 0)
            {
                // A matching assembly without the type does not stop the search; the loop moves on
                // to the next reference.
                Type type = Assembly.Load(assemblyName.FullName).GetType(pageTypeName);
                if (type != null)
                {
                    return type;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 判断是否为历史版本路径
    /// </summary>
    public static bool IsVtiHistoryPath(string fieldValue)
    {
        // The pattern is the one built in the static constructor, and matching is
        // case-insensitive.
        return VtiHistoryRegex.IsMatch(fieldValue);
    }

    /// <summary>
    /// 富文本解析
    /// </summary>
    public static bool RewriteHtmlLinks(string html, string eupsXmlPath, out string updatedHTML, out List<string> matchesFound)
    {
        // Starts true and is ANDed with every lookup, so one miss makes the result false while the
        // rest of the links are still rewritten.
        var result = true;

        // Collects the values that could not be resolved, so the caller can report them.
        matchesFound = new List<string>();

        var htmlDoc = new HtmlDocument();
        string newLink = null;
        string newText = null;
        try
        {

            var resolver = LinkResolverFactory.GetLinkResolver(eupsXmlPath);

            // Keeps the original tag and attribute case when the document is written back out.
            htmlDoc.OptionOutputOriginalCase = true;

            htmlDoc.LoadHtml(html);

            // Unclosed tags are tolerated; any other parse error returns the input unchanged and
            // false.
            if (htmlDoc.ParseErrors != null && htmlDoc.ParseErrors.Count() > 0)
            {
                foreach (var e in htmlDoc.ParseErrors)
                {
                    if (e.Code != HtmlParseErrorCode.TagNotClosed)
                    {
                        updatedHTML = html;
                        return false;
                    }
                }
            }
            var imgNodes = htmlDoc.DocumentNode.SelectNodes(ResourceStrings.GetString(28984));
            if (imgNodes != null)
            {
                foreach (var node in imgNodes)
                {
                    try
                    {
                        var source = node.Attributes[ResourceStrings.GetString(28931)];

                        // The first node set is resolved through the resolver from
                        // LinkResolverFactory, not through the service methods above.
                        var found = resolver.TryGetMatchingTargetItemUrl(source.Value, out newLink);
                        if (!found)
                        {
                            matchesFound.Add(source.Value);
                        }

                        result &= found;

                        // The attribute is overwritten with whatever the resolver returned in
                        // newLink, whether or not a match was found.
                        source.Value = newLink;

                        if (!String.IsNullOrEmpty(node.InnerText))
                        {
                            try
                            {
                                found = resolver.TryGetMatchingTargetItemUrl(node.InnerText, out newText);
                                if (!found)
                                {
                                    if (!matchesFound.Contains(node.InnerText))
                                    {
                                        matchesFound.Add(node.InnerText);
                                    }
                                }
                                result &= found;

                                // Changed text is replaced inside the inner HTML so that markup is
                                // kept. For example, "<b>x</b>" with text "x" becomes "<b>y</b>".
                                // If the text is not found in the inner HTML, the whole inner HTML
                                // is replaced.
                                if (node.InnerText != newText)
                                {
                                    if (node.InnerHtml.Contains(node.InnerText))
                                    {
                                        node.InnerHtml = node.InnerHtml.Replace(
                                            node.InnerText, newText);
                                    }
                                    else
                                    {
                                        node.InnerHtml = newText;
                                    }
                                }

                            }
                            catch
                            {
                            }
                        }
                    }

                    catch
                    {
                    }
                }
            }

            // The second node set is resolved with TryResolveUrlLink, which falls back to the
            // original value, so a miss leaves the attribute unchanged.
            var hrefNodes = htmlDoc.DocumentNode.SelectNodes(ResourceStrings.GetString(28947));
            if (hrefNodes != null)
            {
                foreach (var node in hrefNodes)
                {
                    try
                    {
                        // A node without the expected attribute throws on the next line, and the
                        // empty catch skips that node.
                        var source = node.Attributes[ResourceStrings.GetString(29415)];

                        var b = TryResolveUrlLink(source.Value, eupsXmlPath, out var outString);
                        if (!b)
                        {
                            if (!matchesFound.Contains(source.Value))
                            {
                                matchesFound.Add(source.Value);
                            }
                        }
                        result &= b;

                        source.Value = outString;

                    }
                    catch
                    {
                    }
                }
            }

            // Only a fully processed document is serialized; a failure anywhere outside the
            // per-node catches returns the original HTML and false.
            var sb = new StringBuilder();
            using (var output = new StringWriter(sb))
            {
                htmlDoc.Save(output);
            }
            updatedHTML = sb.ToString();
            return result;
        }
        catch
        {
            updatedHTML = html;
            return false;
        }
        finally
        {
            htmlDoc = null;
        }
    }

    /// <summary>
    /// 规范化带大括号的名称
    /// </summary>
    public static bool NormalizeBracedName(string input, out string mapReference)
    {
        // Input that starts with '{' or ends with '}' is treated as already wrapped: it is only
        // upper-cased, and the method returns false. An empty string throws on the index.
        if (input[0] == '{' || input[input.Length - 1] == '}')
        {
            mapReference = input.ToUpper();
            return false;
        }

        // Other input is upper-cased and wrapped in two resource strings, and the method returns
        // true. For example, "abc" becomes the prefix, then "ABC", then the suffix.
        mapReference = ResourceStrings.GetString(56803) + input.ToUpper() + ResourceStrings.GetString(56813);
        return true;
    }

    /// <summary>
    /// 获取Web部件修复器
    /// </summary>
    public static IFullWebPartFixer GetFullWebPartFixer(string reference)
    {
        // Returns null for a null or empty reference, and also when the container cannot resolve
        // the reference; the second case is logged.
        if (string.IsNullOrEmpty(reference)) return null;
        try
        {
            return Talnelio.Common.SPS2007Handler.DataUtils.GetIOC<IFullWebPartFixer>(reference);
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Low, ResourceStrings.GetString(53241), ResourceStrings.GetString(90917), new object[] { reference, e });
            return null;
        }
    }

    /// <summary>
    /// 判断名称是否被排除
    /// </summary>
    public static bool IsExcludedName(string innerXml, string fullName)
    {
        // Both conditions must hold: innerXml must equal an excluded name, and fullName must equal
        // one of two resource values. Both comparisons are case-sensitive.
        for (int i = 0; i < ExcludedNames.Length; i++)
        {
            string excludedName = ExcludedNames[i];
            if (string.Compare(innerXml, excludedName) != 0)
            {
                continue;
            }
            if (string.Compare(fullName, ResourceStrings.GetString(90889)) == 0 || string.Compare(fullName, ResourceStrings.GetString(90904)) == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 去除字符串中的标记
    /// </summary>
    public static string StripMarkers(string xmlString)
    {
        // Two resource patterns are removed in turn, both case-insensitively; the second runs on
        // the output of the first.
        var result = Regex.Replace(xmlString, ResourceStrings.GetString(91369), string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        xmlString = result;
        xmlString = Regex.Replace(xmlString, ResourceStrings.GetString(91334), string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        return xmlString;
    }
}
