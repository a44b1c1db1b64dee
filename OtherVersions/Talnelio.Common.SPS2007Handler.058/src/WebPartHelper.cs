/*
 * Static helpers that move SharePoint web parts and their page settings onto a target site and
 * rewrite the links they carry. Incoming parts are matched to page zones, turned into serializable
 * TzSPWebPart objects, and later rebuilt as live WebPart instances. Rebuilding tries a reflective
 * loader first and falls back to importing a matching Web Part Gallery file. List view fields are
 * renamed or dropped using a source-to-target field mapping kept with the list's XML generator.
 * Link rewriting sends item ids, HTML href values and image sources through the link resolver
 * service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using HtmlAgilityPack;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.WebParts;
using CalneNia;
using APISRH = Talnelio.Common.SPS2007LinkResolverService;
using Storage = Microsoft.SharePoint.WebPartPages.Storage;
using TzSPWebPart = Talnelio.Common.SPS2003Handler.TzSPWebPart;
using WebPartStorageAttribute = Microsoft.SharePoint.WebPartPages.WebPartStorageAttribute;

/// <summary>
/// Stateless apart from the lazily cached loader type, so every member can be called directly
/// without setup.
/// </summary>
internal class WebPartHelper {
    /// <summary>
    /// Filled by the first call to InvokeResolvedMethod that finds the loader type, then reused. A
    /// null lookup result is not stored, so the search repeats on later calls until it succeeds.
    /// </summary>
    private static Type _webPartLoaderType;

    /// <summary>
    /// Pattern text matches "/_vti_history/" followed by one or more digits.
    /// </summary>
    private const string _vtiHistoryZonIdRegEx = "/_vti_history/\\d+";
    /// <summary>
    /// Compiled once and matched case-insensitively by IsVtiHistoryUrl.
    /// </summary>
    private static readonly Regex _vtiHistoryZonIdRegexPattern = new Regex(ResourceStrings.zm(74364), RegexOptions.Compiled | RegexOptions.IgnoreCase);
    
    /// <summary>
    /// Holds a single entry, which is the only name IsReservedName can accept.
    /// </summary>
    private static readonly string[] _supportedSharewareFeatures = new string[] { ResourceStrings.zm(74322) };

    /// <summary>
    /// Tries four matches in order and returns the page's own spelling of the first zone found:
    /// exact ZoneId ignoring case, a zone containing ZoneId, exact SourceZoneId, then a zone
    /// containing SourceZoneId. For example, with zones Header and MainZone and ZoneId "main", the
    /// first pass fails and the second returns MainZone. The out flag is false only when every pass
    /// fails.
    /// </summary>
    internal static string ResolveZoneId(PageContext pageContext, TzSPWebPart webPart, out bool IsNameEqualsButCaseSinsetive) {
        IsNameEqualsButCaseSinsetive = true;

        // With no page zones nothing can be matched, so the part's own ZoneId comes back and the
        // flag stays true.
        if(pageContext.Zones.Count == 0) {   
            return webPart.ZoneId;
        }

        string zoneId = webPart.ZoneId;
        string linkResolverZoneId = webPart.SourceZoneId;
        foreach(string currentZone in pageContext.Zones) {
            if(string.Compare(currentZone, zoneId, true) == 0) {
                return currentZone;
            }
        }
        LogHelper.LogInfo(string.Format(ResourceStrings.zm(76088), zoneId));

        LogHelper.LogInfo(ResourceStrings.zm(76529));

        // ZoneId must be non-null from here, because ToLower is called on it. The containment test
        // is one-way: the page zone must contain the wanted id, not the reverse.
        string tmpzoneId = zoneId.ToLower();
        foreach(string currentZone in pageContext.Zones) {
            if(currentZone.ToLower().Contains(tmpzoneId)) {
                return currentZone;
            }
        }

        foreach(string currentZone in pageContext.Zones) {
            if(string.Compare(currentZone, linkResolverZoneId, true) == 0) {
                return currentZone;
            }
        }
        // SourceZoneId is only lowercased when all earlier passes have failed, so a null value
        // matters only on this path.
        string tmplinkResolverZoneId = linkResolverZoneId.ToLower();
        foreach(string currentZone in pageContext.Zones) {
            if(currentZone.ToLower().Contains(tmplinkResolverZoneId)) {
                return currentZone;
            }
        }

        LogHelper.LogInfo(ResourceStrings.zm(76504));
        // Falling back to the unmatched ZoneId is the only path that clears the flag.
        IsNameEqualsButCaseSinsetive = false;
        return zoneId;
    }

    /// <summary>
    /// Builds a serializable copy of a live web part from its exported XML. The part's runtime type
    /// supplies the class and assembly names, and its public property values fill in whatever the
    /// XML did not already hold.
    /// </summary>
    internal static TzSPWebPart ConvertWebPart(WebPart web, string zoneId, string xml) {

        #region gets web part class
        string webPartClassName, webPartAssemblyName, webPartNameSpace;

        webPartClassName = web.GetType().FullName;
        webPartAssemblyName = web.GetType().Assembly.FullName;
        webPartNameSpace = web.GetType().Namespace;
        #endregion

        var doc = new XmlDocument();
        // A null resolver keeps LoadXml from fetching external DTDs or entities that the exported
        // markup refers to.
        doc.XmlResolver = null;
        try {
            doc.LoadXml(xml);
            XmlNode odef = doc.SelectSingleNode(ResourceStrings.zm(76384));
            if(odef != null) {
                XmlAttribute oAsmblNm = odef.Attributes[ResourceStrings.zm(11878)];
                if(oAsmblNm != null) {
                    string strings = oAsmblNm.Value;
                    // The attribute is only extended when its value has no comma. A value that
                    // already has comma-separated parts is left alone; otherwise the live type's
                    // namespace is appended after a separator.
                    if(strings.Split(StringSplits.Comma).Length == 1) {
                        odef.Attributes[ResourceStrings.zm(11878)].Value = strings + ResourceStrings.zm(6632) + webPartNameSpace;
                    }
                }
            }
            // The whole exported document goes to CreateWebPart, along with the runtime class and
            // assembly names. Unique id, zone and zone index are then overwritten from the live
            // part and the caller's zone.
            var res = TzSPWebPart.CreateWebPart(doc.DocumentElement, webPartClassName, webPartAssemblyName);
            res.UniqueId = web.UniqueID;
            res.ZoneId = zoneId;
            res.ZoneIndex = web.ZoneIndex.ToString();

            // These values go on top of the exported XML. A property is copied only when the XML
            // fields lack it and IsPersistableProperty returns false for it.
            PropertyInfo[] _props = web.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

            if(_props.Length > 0) {
                foreach(var _prop in _props) {
                    try {
                        if(res.Fields.Contains(_prop.Name) || IsPersistableProperty(_prop)) {
                            continue;
                        }

                        // Null values are skipped and every other value is stored as its ToString
                        // text. Indexers and getters that throw end in the catch below, so one bad
                        // property never stops the rest.
                        object propVal = _prop.GetValue(web, null);
                        if(propVal != null) {
                            res.SetPropertyValue(_prop.Name, propVal.ToString());
                        }
                    }
                    catch(Exception ex) {
                        // Logged at info level and then skipped, so the conversion still returns a
                        // result.
                        LogHelper.LogInfo(ResourceStrings.zm(76382), _prop.Name, ex);
                    }
                }
            }

            return res;    // ready wp to return
        }
        #region finally
        finally {
            doc = null;
        }
        #endregion
    }

    /// <summary>
    /// Returns true for four fixed property names. Otherwise it returns true only when the property
    /// carries WebPartStorageAttribute with Storage.None. A missing attribute or a reflection
    /// failure gives false.
    /// </summary>
    internal static bool IsPersistableProperty(PropertyInfo prop) {
        if(prop.Name == ResourceStrings.zm(76329) || prop.Name == ResourceStrings.zm(76310) || prop.Name == ResourceStrings.zm(76319) || prop.Name == ResourceStrings.zm(76770)) {
            return true;
        }

        try {
            var res = Attribute.GetCustomAttribute(prop, typeof(WebPartStorageAttribute)) as
                      WebPartStorageAttribute;

            return res != null ? res.Storage == Storage.None : false;
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// Renames and prunes the view-field nodes of a view XML so they match the target list, then
    /// returns the edited XML. The mapping comes from the list's serialized source XML generator.
    /// </summary>
    internal static string RemapSourceFields(string initXml, string sGeneratorViewMap, SPList trgtLst) {
        #region loads customer mapping xml
        var _planformXml = new XmlDocument();
        _planformXml.XmlResolver = null;

        _planformXml.LoadXml(initXml);
        // Each selected node must carry the name attribute used below, or reading its Value throws
        // and the whole call fails.
        XmlNodeList initViewFields = _planformXml.DocumentElement.SelectNodes(ResourceStrings.zm(76774));

        // deserializes source xml generator
        var sharepointXmlGenerator = Utils.DeserializeFromXml(sGeneratorViewMap, typeof(SPS2003BaseListSourceXmlGenerator)) as SPS2003BaseListSourceXmlGenerator;

        // gets mapping from source xml mapper which contains collection of mapping nodes
        var srcSchmMapper = new XmlDocument();
        srcSchmMapper.XmlResolver = null;

        // The mapping document is the generator's RelatedPropertyMapping; a generator that fails
        // to deserialize makes this line throw.
        srcSchmMapper.LoadXml(sharepointXmlGenerator.RelatedPropertyMapping);
        #endregion

        var _viewFieldsMapEnumerator = initViewFields.GetEnumerator();
        try {
            while(_viewFieldsMapEnumerator.MoveNext()) {
                var viewFldInstObjItem = (XmlNode)_viewFieldsMapEnumerator.Current;

                // Looks up the mapping entry whose XPath is built from the field's current name.
                XmlNode peerNode = srcSchmMapper.SelectSingleNode(ResourceStrings.zm(76760)
                                                                  + viewFldInstObjItem.Attributes[ResourceStrings.zm(9624)].Value
                                                                  + ResourceStrings.zm(3674));
                if(peerNode != null) {
                    // A rename happens only when the entry's two attributes differ and the target
                    // list really has the mapped name. For example, source Title1 mapped to Title
                    // is renamed only if the list contains Title.
                    if(peerNode.Attributes[ResourceStrings.zm(3705)].Value !=
                        peerNode.Attributes[ResourceStrings.zm(3680)].Value) {
                        if(trgtLst.Fields.ContainsField(peerNode.Attributes[ResourceStrings.zm(3680)].Value)) {
                            viewFldInstObjItem.Attributes[ResourceStrings.zm(9624)].Value = peerNode.Attributes[ResourceStrings.zm(3680)].Value;
                        }
                    }
                }

                // drops fields the target list doesn't have
                if(!trgtLst.Fields.ContainsField(viewFldInstObjItem.Attributes[ResourceStrings.zm(9624)].Value)) {
                    // This test runs on the possibly renamed value, so a field survives when
                    // either its original or its mapped name exists in the list.
                    viewFldInstObjItem.ParentNode.RemoveChild(viewFldInstObjItem);
                }
            }
        }
        finally {
            var _viewFieldsMapEnumAsIDisposable = _viewFieldsMapEnumerator as IDisposable;
            if(_viewFieldsMapEnumAsIDisposable != null) {
                _viewFieldsMapEnumAsIDisposable.Dispose();
            }
        }

        // Nodes removed above are missing from the returned text.
        return _planformXml.OuterXml;
    }
    
    /// <summary>
    /// Rebuilds the stored fields of one view of the target list from the view XML, using the same
    /// source-to-target field mapping as RemapSourceFields.
    /// </summary>
    internal static void UpdateViewFields(string initXml, string sGeneratorViewMap, SPList trgtLst, string viewId) {
        #region loads customer mapping xml
        var _planformXml = new XmlDocument();
        _planformXml.XmlResolver = null;

        _planformXml.LoadXml(initXml);
        XmlNodeList initViewFields = _planformXml.DocumentElement.SelectNodes(ResourceStrings.zm(76774));

        // deserializes source xml generator
        var sharepointXmlGenerator = Utils.DeserializeFromXml(sGeneratorViewMap, typeof(SPS2003BaseListSourceXmlGenerator)) as SPS2003BaseListSourceXmlGenerator;

        // gets mapping from source xml mapper which contains collection of mapping nodes
        var srcSchmMapper = new XmlDocument();
        srcSchmMapper.XmlResolver = null;

        srcSchmMapper.LoadXml(sharepointXmlGenerator.RelatedPropertyMapping);
        #endregion

        SPView initial = trgtLst.Views[new Guid(viewId)];
        // The view's current fields are all cleared first; the loop then adds fields back in XML
        // order.
        initial.ViewFields.DeleteAll();

        var _viewFieldsMapEnumerator = initViewFields.GetEnumerator();
        try {
            while(_viewFieldsMapEnumerator.MoveNext()) {
                var viewFldInstObjItem = _viewFieldsMapEnumerator.Current as XmlNode;

                // gets node from mapping xml contains property from view field
                XmlNode _mapViewInfo = srcSchmMapper.SelectSingleNode(ResourceStrings.zm(76760)
                                                                      + viewFldInstObjItem.Attributes[ResourceStrings.zm(9624)].Value
                                                                      + ResourceStrings.zm(3674));

                XmlNode peerNode = _mapViewInfo;
                if(peerNode != null) {
                    // When the mapping renames a field, only the mapped name is tried. If the list
                    // lacks it, the field is skipped even when the list has the original name.
                    if(peerNode.Attributes[ResourceStrings.zm(3705)].Value !=
                        peerNode.Attributes[ResourceStrings.zm(3680)].Value) {
                        if(!trgtLst.Fields.ContainsField(peerNode.Attributes[ResourceStrings.zm(3680)].Value)) {
                            continue;
                        }

                        initial.ViewFields.Add(peerNode.Attributes[ResourceStrings.zm(3680)].Value);

                        continue; // continue to next field
                    }
                }

                // if not custom field add it default
                if(!(trgtLst.Fields.ContainsField(viewFldInstObjItem.Attributes[ResourceStrings.zm(9624)].Value))) {
                    continue;
                }

                // This path handles fields with no mapping entry or with an identical mapping;
                // they are added under their own name when the list has it.
                initial.ViewFields.Add(viewFldInstObjItem.Attributes[ResourceStrings.zm(9624)].Value);
            }
        }
        finally {
            var _viewFieldsMapEnumAsIDisposable = _viewFieldsMapEnumerator as IDisposable;
            if(_viewFieldsMapEnumAsIDisposable != null) {
                _viewFieldsMapEnumAsIDisposable.Dispose();
            }
        }
        // Update runs only after the whole loop completes, so an exception thrown earlier skips
        // it.
        initial.Update();
    }

    /// <summary>
    /// Resolves a registered source id through the link resolver service. On failure it returns
    /// false and leaves path equal to id. A GUID id yields the first stored value unchanged, and
    /// any other id yields that value URL-decoded.
    /// </summary>
    public static bool TryResolveItemUrl(string id, string ECMType, out string path) {
        path = id;
        string[] arr;
        if(Utils.IsGuid(id)) {
            try {
                arr = GetRegisteredItem(id, ECMType);
            }
            catch(Exception ex) {
                Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(76714), id, ex);
                return false;
            }
            // Only the first element of the service result is used; a null or empty array counts
            // as unresolved.
            if(arr == null || arr.Length == 0) return false;
            path = arr[0];
            return true;
        }

        try {
            arr = GetRegisteredItem(id, ECMType);
            if(arr == null || arr.Length == 0) return false;
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(76615), id, ex);
            return false;
        }
        path = Utils.UrlDecode(arr[0]);
        return true;
    }

    /// <summary>
    /// Same lookup as TryResolveItemUrl without the GUID branch: the first value is always
    /// URL-decoded. RewriteHtmlLinks uses it for image sources.
    /// </summary>
    public static bool TryResolveDecodedUrl(string id, string ECMType, out string path) {
        path = id;
        string[] arr;
        try {
            arr = GetRegisteredItem(id, ECMType);
            if(arr == null || arr.Length == 0) return false;
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(74982), id, ex);
            return false;
        }
        path = Utils.UrlDecode(arr[0]);
        return true;
    }

    /// <summary>
    /// Behaves like TryResolveDecodedUrl and logs a different message on failure.
    /// </summary>
    public static bool TryResolveDecodedLinkUrl(string id, string ECMType, out string path) {
        path = id;
        string[] arr;
        try {
            arr = GetRegisteredItem(id, ECMType);
            if(arr == null || arr.Length == 0) return false;
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(74890), id, ex);
            return false;
        }
        path = Utils.UrlDecode(arr[0]);
        return true;
    }

    /// <summary>
    /// Returns the first stored value exactly as the service gave it, with no decoding.
    /// </summary>
    public static bool TryResolveRawUrl(string id, string ECMType, out string path) {
        path = id;
        string[] arr;
        try {
            arr = GetRegisteredItem(id, ECMType);
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(74796), id, ex);
            return false;
        }
        if(arr == null || arr.Length == 0) return false;
        path = arr[0];
        return true;
    }

    /// <summary>
    /// Decoded variant that logs its own message on failure.
    /// </summary>
    public static bool TryResolveDecodedAssetUrl(string id, string ECMType, out string path) {
        path = id;
        string[] arr;
        try {
            arr = GetRegisteredItem(id, ECMType);
            if(arr == null || arr.Length == 0) return false;
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(75184), id, ex);
            return false;
        }
        path = Utils.UrlDecode(arr[0]);
        return true;
    }

    /// <summary>
    /// Raw variant that logs its own message on failure; path keeps the undecoded first value.
    /// </summary>
    public static bool TryResolveRawAssetUrl(string id, string ECMType, out string path) {
        path = id;
        string[] arr;
        try {
            arr = GetRegisteredItem(id, ECMType);
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(76731), ResourceStrings.zm(75097), id, ex);
            return false;
        }
        if(arr == null || arr.Length == 0) return false;
        path = arr[0];
        return true;
    }

    /// <summary>
    /// Every TryResolve method goes through this call, so a service exception reaches their catch
    /// blocks, where it is logged and turned into false.
    /// </summary>
    private static string[] GetRegisteredItem(string sourceItemId, string ecmType)
    {
        APISRH.GetUrlRequest getUrlParameters = new APISRH.GetUrlRequest() {
            SourceItemId = sourceItemId,
            EcmType = ecmType
        };

        return LinkResolverServiceClient.GetRegisteredItem(getUrlParameters, true);
    }

    /// <summary>
    /// Finds a Web Part Gallery file in linkWeb whose two stored properties match zoneName and
    /// zoneIndex. It imports that file through the page's shared-scope manager, exports the part
    /// again with export mode All, and converts the exported XML. Any failure is logged and gives
    /// null.
    /// </summary>
    internal static TzSPWebPart ImportWebPartFromLibrary(SPWeb linkWeb, SPFile file, string zoneName, string zoneIndex) {
        #region serrawebpart serializing
        string xml = null;
        
        try {
            SPFile fileToEnum = GetFileToAccess(linkWeb, zoneName, zoneIndex);
            if(fileToEnum == null) {
                return null;
            }

            // The stream, reader and manager are all nested in using blocks, so every one of them
            // is disposed on each exit path, including the early return.
            using(var specificFileStream = fileToEnum.OpenBinaryStream()) {
                using(var specificXmlReader = XmlReader.Create(specificFileStream)) {
                    using(var wpManager = file.GetLimitedWebPartManager(PersonalizationScope.Shared)) {
                        try {
                            string errorMessage;
                            // If the import yields no part, the next line throws, and the outer
                            // catch turns that into a null result.
                            WebPart currentWebPart = wpManager.ImportWebPart(specificXmlReader, out errorMessage);
                            currentWebPart.ExportMode = WebPartExportMode.All;

                            var buffer = new StringBuilder();
                            // Export mode is forced to All around the export so every property
                            // lands in the XML, and the finally block puts back the value read
                            // here.
                            WebPartExportMode origMode = currentWebPart.ExportMode;
                            try {
                                currentWebPart.ExportMode = WebPartExportMode.All;

                                using(var stringBuffer = new StringWriter(buffer)) {
                                    using(var xmlDocument = new XmlTextWriter(stringBuffer)) {
                                        wpManager.ExportWebPart(currentWebPart, xmlDocument);
                                    }
                                }

                                xml = buffer.ToString();
                            }
                            finally {
                                currentWebPart.ExportMode = origMode;
                            }

                            // The zone comes from the manager's view of the imported part, not
                            // from the zoneName argument.
                            var serWp = ConvertWebPart(currentWebPart, wpManager.GetZoneID(currentWebPart), xml);

                            return serWp;
                        }
                        finally {
                            // The manager's web is disposed when the inner block exits, before the
                            // manager itself.
                            wpManager.Web.Dispose();
                        }
                    }
                }
            }
        }
        #region catch
        catch(Exception ex) {
            LogHelper.LogInfo(ResourceStrings.zm(75488), zoneName, zoneIndex, ex);
        }
        #endregion

        return null;
        #endregion
    }

    /// <summary>
    /// Opens the site only long enough to read its server-relative URL, and hands the web back to
    /// DeployerHelpers in every case.
    /// </summary>
    internal static string GetServerRelativeUrl(string siteUrl) {
        SPWeb web = null;
        try {
            web = DeployerHelpers.OpenWebByUrl(siteUrl);

            return web.ServerRelativeUrl;
        }
        finally {
            if(web != null) {
                DeployerHelpers.DisposeWeb(web);
            }
        }
    }

    /// <summary>
    /// Maps a source field name to its target name using the list generators stored in the site's
    /// property bag. It returns false when the bag entry is missing or when anything throws, for
    /// example an unknown list name. It returns true otherwise, even when no mapping exists, in
    /// which case the out value is the input name.
    /// </summary>
    internal static bool TryFindTargetFieldName(string sSiteUrl, string sListName, string sFieldName,
                                                        out string sTargetFieldName) {
        sTargetFieldName = sFieldName;
        SPWeb spWebSharePointSite = null;
        
        try {
            spWebSharePointSite = DeployerHelpers.OpenWebByUrl(sSiteUrl);

            if(!spWebSharePointSite.Properties.ContainsKey(ResourceStrings.zm(7356))) {
                return false;
            }

            var xmlGenerator = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(spWebSharePointSite.Properties[ResourceStrings.zm(7356)]);
            // Generators are keyed by list ID, so the list name is turned into its ID once, before
            // the loop.
            Guid currentGuid = spWebSharePointSite.Lists[sListName].ID;
            foreach(var pair in xmlGenerator) {
                // only list generators hold field mappings
                if(!(pair.Value is SPS2003BaseListSourceXmlGenerator)) {
                    continue;
                }

                // if field belongs to this list
                if(pair.Key == currentGuid) {
                    var mapper = new XmlDocument();
                    mapper.XmlResolver = null;
                    mapper.LoadXml(pair.Value.RelatedPropertyMapping);
                    XmlNode mappedFieldInfo = mapper.SelectSingleNode(ResourceStrings.zm(76760)
                                                                      + sFieldName
                                                                      + ResourceStrings.zm(3674));
                    // The first generator for this list that has an entry wins; the loop ends
                    // there.
                    if(mappedFieldInfo != null) {
                        sTargetFieldName = mappedFieldInfo.Attributes[ResourceStrings.zm(3680)].Value;
                        break;
                    }
                }
            }

            return true;
        }
        #region catch
        catch {
            return false;
        }
        #endregion
        #region fianlly
        finally {
            // Runs on every exit path, including the early return and the catch.
            DeployerHelpers.DisposeWeb(spWebSharePointSite);
        }
        #endregion
    }

    /// <summary>
    /// Decides the target class and assembly. A mapping supplies them when present, and any value
    /// equal to the resource sentinel falls back to the serialized Type and Assembly. Without a
    /// mapping, both start as the sentinel, so both fall back.
    /// </summary>
    internal static WebPart CreateWebPartFromMapping(PageContext pageContext, TzSPWebPart serWp) {

        #region prepares assembly names (sort of adapter)

        string className = ResourceStrings.zm(75418); string assemblyName = ResourceStrings.zm(75418);

        // The same resolved utilities object qualifies both the mapped assembly and the serialized
        // one.
        IUtilities compiler = DataUtils.GetIOC<IUtilities>();

        if(serWp.Mapping != null) {
            className = serWp.Mapping.TargetType;
            assemblyName = serWp.Mapping.TargetAssembly;

            // Only a mapped assembly that differs from the sentinel is qualified here. A sentinel
            // value is replaced from serWp.Assembly below.
            if(assemblyName != ResourceStrings.zm(75418)) {
                assemblyName = compiler.GetCurrentQualifiedAssemblyName(assemblyName);
            }
        }

        if(className == ResourceStrings.zm(75418)) {
            className = serWp.Type;
        }
        #endregion
        #region downgrades and finally

        if(assemblyName == ResourceStrings.zm(75418)) {
            assemblyName = compiler.GetCurrentQualifiedAssemblyName(serWp.Assembly);
        }

        return CreateAndOrInjectWebPartByTypeInfo(pageContext, className, assemblyName);
        #endregion
    }

    /// <summary>
    /// Builds a web part of the given type in two ways. First the reflective loader; if that
    /// throws, including a failed cast to WebPart, it imports a Web Part Gallery file whose two
    /// stored properties equal type and assembly. Errors from both attempts are only logged. The
    /// single failure signal is the exception thrown when no part was produced.
    /// </summary>
    private static WebPart CreateAndOrInjectWebPartByTypeInfo(PageContext pageContext, string type, string assembly) {
        WebPart loadedWebPart = null;
        try {
            try {
                LogHelper.LogInfo(ResourceStrings.zm(75416), type, assembly);
                // If the loader returns null without throwing, the fallback import is not tried,
                // and the null check below throws.
                loadedWebPart = (WebPart)InvokeResolvedMethod(type, assembly);
            }
            catch(Exception ex) {
                LogHelper.LogInfo(ResourceStrings.zm(75375), type, assembly, ex);

                // The type and assembly strings are passed as the two property values that
                // GetFileToAccess compares.
                SPFile specifiedFile = GetFileToAccess(pageContext.Web, type, assembly);
                if(specifiedFile == null) {
                    throw new Exception(string.Format(ResourceStrings.zm(75774), type, assembly));
                }

                var fileStreamWithWpXml = specifiedFile.OpenBinaryStream();
                using(fileStreamWithWpXml) {
                    var xmlReader = XmlReader.Create(fileStreamWithWpXml);
                    using(xmlReader) {
                        // The limited manager works on the current page in the shared
                        // personalization scope.
                        var limitedWpManager = pageContext.Page.GetLimitedWebPartManager(PersonalizationScope.Shared);
                        using(limitedWpManager) {
                            try {
                                string errorMessage;
                                loadedWebPart = limitedWpManager.ImportWebPart(xmlReader, out errorMessage);
                            }
                            finally {
                                limitedWpManager.Web.Dispose();
                            }
                        }
                    }
                }
            }
        }
        catch {
            // Catches every failure, including the not-found exception thrown above, so only the
            // null check decides the outcome.
            LogHelper.LogInfo(ResourceStrings.zm(75705), type, assembly);
        }

        if(loadedWebPart == null) {
            throw new Exception(string.Format(ResourceStrings.zm(75637), type, assembly));
        }

        return loadedWebPart;
    }
    
    /// <summary>
    /// Sets one public property on a live part from its string form. A missing property is silently
    /// ignored, while read-only or unconvertible ones are logged and skipped. Exceptions are logged
    /// and never rethrown.
    /// </summary>
    internal static void SetWebPartProperty(string name, string value, WebPart wp) {
        try {
            PropertyInfo webPartPropertyInfo = wp.GetType().GetProperty(name);
            if(webPartPropertyInfo != default(PropertyInfo)) {
                if(webPartPropertyInfo.CanWrite) {
                    object valObj = null;
                    // The helper turns the text into the property's type; on failure the value is
                    // left untouched.
                    if(Utils.TryConvertStringToPropertyTypeValue(webPartPropertyInfo, value, ref valObj)) {
                        webPartPropertyInfo.SetValue(wp, valObj, null);
                    }
                    else {
                        LogHelper.LogInfo(ResourceStrings.zm(73799), name, webPartPropertyInfo.PropertyType, wp.Title);
                    }
                }
                else {
                    LogHelper.LogInfo(ResourceStrings.zm(73845), name, wp.Title);
                }
            }
        }
        catch(TargetInvocationException ex) {
            // Exceptions raised inside the setter arrive wrapped, so the inner exception is logged
            // instead.
            LogHelper.LogInfo(ResourceStrings.zm(74230), wp.Title, name, value, ex.InnerException);
        }
        catch(Exception ex) {
            LogHelper.LogInfo(ResourceStrings.zm(74230), wp.Title, name, value, ex);
        }
    }

    /// <summary>
    /// Scans the Web Part Gallery of the given web in list order and returns the first file whose
    /// two properties match the arguments, ignoring case, or null if none do.
    /// </summary>
    private static SPFile GetFileToAccess(SPWeb SPWeb, string zoneName, string zoneIndex) {
        IEnumerator spListItemsEnumerator = null;
        var spQueryResult = SPWeb.GetCatalog(SPListTemplateType.WebPartCatalog).Items;
        spListItemsEnumerator = spQueryResult.GetEnumerator();
        
        try {
            while(spListItemsEnumerator.MoveNext()) {
                SPFile currentFile = ((SPListItem)spListItemsEnumerator.Current).File;
                string checkingZoneId;

                // A missing property is read as an empty string, so only empty arguments can match
                // files that lack it.
                checkingZoneId = string.Empty;
                if(currentFile.Properties.ContainsKey(ResourceStrings.zm(74164))) {
                    checkingZoneId = currentFile.Properties[ResourceStrings.zm(74164)].ToString();
                }

                string checkingZoneIndex = string.Empty;
                if(currentFile.Properties.ContainsKey(ResourceStrings.zm(74148))) {
                    checkingZoneIndex = currentFile.Properties[ResourceStrings.zm(74148)].ToString();
                }

                if(string.Compare(checkingZoneId, zoneName, true) != 0) {
                    continue;
                }

                // Reaching here means the first property matched; the file is returned when the
                // second one matches too.
                if(!(string.Compare(checkingZoneIndex, zoneIndex, true) != 0)) {
                    return currentFile;
                }
            }
        }

        #region finally
        finally {
            // The enumerator is disposed when it supports IDisposable, whether the loop returns a
            // file or ends.
            var spListItemsEnumAsIDisposable = spListItemsEnumerator as IDisposable;
            if(spListItemsEnumAsIDisposable != null) {
                spListItemsEnumAsIDisposable.Dispose();
            }
        }
        #endregion

        return null;
    }
    
    /// <summary>
    /// Resolves a Type from the type and assembly names, then hands it to a static non-public
    /// method found on a loader type inside a referenced assembly. It returns that method's result,
    /// or null when the loader type or the method cannot be found.
    /// </summary>
    internal static object InvokeResolvedMethod(string type, string assembly) {
        MethodInfo loadClassMethodConfig = default(MethodInfo);
        try {
            // The name is built by joining type and assembly with a separator. Type.GetType
            // returns null here rather than throwing when the type cannot be found, and that null
            // is still passed on.
            Type webPartRealClass = Type.GetType(type + ResourceStrings.zm(81700) + assembly);
            if(_webPartLoaderType == null) {
                _webPartLoaderType = InitializeLoaderTypeAndLookForLoadMethod(ResourceStrings.zm(74132), ResourceStrings.zm(74087));
            }

            if(_webPartLoaderType != null) {
                loadClassMethodConfig = _webPartLoaderType.GetMethod(ResourceStrings.zm(74066), BindingFlags.Static | BindingFlags.NonPublic);
                if(loadClassMethodConfig != null) {
                    // Invoked as a static method with the resolved Type as its only argument.
                    return loadClassMethodConfig.Invoke(null, new object[] { webPartRealClass });
                }
            }
        }
        catch(Exception ex) {
            LogHelper.LogInfo(ResourceStrings.zm(74055), type, assembly, ex);

            // Logged and rethrown, so CreateAndOrInjectWebPartByTypeInfo still sees the failure
            // and can fall back.
            throw;
        }
        return null;
    }
    
    /// <summary>
    /// Walks the assemblies referenced by the executing assembly and matches their simple names,
    /// ignoring case, against the part of assemblyName before its first comma. It returns the named
    /// type from the first match that defines it, otherwise null.
    /// </summary>
    private static Type InitializeLoaderTypeAndLookForLoadMethod(string typeName, string assemblyName) {
        int step;
        AssemblyName webPartDefinitionTargetAssembly = default(AssemblyName);

        AssemblyName[] neededReferencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();

        for(step = 0; step < neededReferencedAssemblies.Length; step++) {
            webPartDefinitionTargetAssembly = neededReferencedAssemblies[step];
            var _ref = webPartDefinitionTargetAssembly.FullName.Substring(0, webPartDefinitionTargetAssembly.FullName.IndexOf(','));
            // A name with no comma is used whole. For example, "Foo, Version=1.0" and "Foo" both
            // compare as Foo.
            var _asm = assemblyName.Substring(0, (assemblyName.IndexOf(',') == -1) ? assemblyName.Length : assemblyName.IndexOf(','));

            if(string.Compare(_ref, _asm, true) != 0) {
                continue;
            }

            // Loads by full name, so the version in the reference is the one that gets loaded.
            var loaderType = Assembly.Load(webPartDefinitionTargetAssembly.FullName).GetType(typeName);

            if(loaderType != null) {
                return loaderType;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the URL against the history pattern; Regex.IsMatch throws on a null URL.
    /// </summary>
    public static bool IsVtiHistoryUrl(string url) {
        return _vtiHistoryZonIdRegexPattern.IsMatch(url);
    }

    /// <summary>
    /// Rewrites href values, link text and image sources in an HTML fragment through the resolver
    /// for ecmType. It returns true only when every lookup resolved, and collects unresolved values
    /// in unresolvedLinks. Any parse error other than TagNotClosed, or any failure outside the
    /// per-node handlers, returns the original HTML and false.
    /// </summary>
    public static bool RewriteHtmlLinks(string html, string ecmType, out string newHtml, out List<string> unresolvedLinks) {
        string newUrl = null, newInnerText = null;
        bool allResolved = true;
        unresolvedLinks = new List<string>();
        var htmlDocument = new HtmlDocument();
        try {
            ILinkResolver linkResolver = LinkResolverFactory.GetLinkResolver(ecmType);

            htmlDocument.LoadHtml(html);
            htmlDocument.OptionOutputOriginalCase = true;

            if(htmlDocument.ParseErrors != null && htmlDocument.ParseErrors.Count() > 0) {
                foreach(HtmlParseError parseError in htmlDocument.ParseErrors) {
                    if(parseError.Code != HtmlParseErrorCode.TagNotClosed) {
                        newHtml = html;
                        return false;
                    }
                }
            }

            HtmlNodeCollection linkNodes = htmlDocument.DocumentNode.SelectNodes(ResourceStrings.zm(5019));
            if(linkNodes != null) {
                foreach(HtmlNode linkNode in linkNodes) {
                    try {
                        HtmlAttribute linkAttribute = linkNode.Attributes[ResourceStrings.zm(4998)];
                        // Each href value is sent to the resolver. The href list is not
                        // deduplicated, while text and image values are only added when they are
                        // new.
                        bool resolved = linkResolver.TryGetMatchingTargetItemUrl(linkAttribute.Value, ref newUrl);
                        if(!resolved) {
                            unresolvedLinks.Add(linkAttribute.Value);
                        }
                        // allResolved becomes false after the first failed lookup and cannot
                        // become true again.
                        allResolved &= resolved;
                        linkAttribute.Value = newUrl;

                        // Link text is resolved separately, since it can itself be a URL.
                        if(!string.IsNullOrEmpty(linkNode.InnerText)) {
                            try {
                                resolved = linkResolver.TryGetMatchingTargetItemUrl(linkNode.InnerText, ref newInnerText);
                                if(!resolved && !unresolvedLinks.Contains(linkNode.InnerText)) {
                                    unresolvedLinks.Add(linkNode.InnerText);
                                }
                                allResolved &= resolved;

                                if(linkNode.InnerText != newInnerText) {
                                    // When the plain text appears literally in the inner markup,
                                    // only that text is replaced and surrounding tags survive.
                                    // When the text is split by child tags, for example a<b>b</b>
                                    // giving "ab", the whole inner markup is replaced by the new
                                    // text.
                                    if(linkNode.InnerHtml.Contains(linkNode.InnerText)) {
                                        linkNode.InnerHtml = linkNode.InnerHtml.Replace(linkNode.InnerText, newInnerText);
                                    }
                                    else {
                                        linkNode.InnerHtml = newInnerText;
                                    }
                                }
                            }
                            catch {
                            }
                        }
                    }
                    catch {
                    }
                }
            }

            HtmlNodeCollection imageNodes = htmlDocument.DocumentNode.SelectNodes(ResourceStrings.zm(4982));
            if(imageNodes != null) {
                foreach(HtmlNode imageNode in imageNodes) {
                    try {
                        HtmlAttribute sourceAttribute = imageNode.Attributes[ResourceStrings.zm(4962)];
                        string newSource;
                        // Image sources go through the service lookup with URL decoding, not
                        // through the link resolver.
                        bool resolved = TryResolveDecodedUrl(sourceAttribute.Value, ecmType, out newSource);
                        if(!resolved && !unresolvedLinks.Contains(sourceAttribute.Value)) {
                            unresolvedLinks.Add(sourceAttribute.Value);
                        }
                        allResolved &= resolved;
                        sourceAttribute.Value = newSource;
                    }
                    catch {
                    }
                }
            }

            // Saved with the original tag case, because OptionOutputOriginalCase was set before
            // saving.
            var buffer = new StringBuilder();
            using(var writer = new StringWriter(buffer)) {
                htmlDocument.Save(writer);
            }

            newHtml = buffer.ToString();
            return allResolved;
        }
        catch {
            // An outer failure, such as a resolver that cannot be created, leaves the input
            // untouched.
            newHtml = html;
            return false;
        }
        finally {
            htmlDocument = null;
        }
    }

    /// <summary>
    /// Uppercases a token name. A value that starts with { or ends with } counts as already wrapped
    /// and gives false. Anything else is wrapped in the two resource strings and gives true.
    /// oldLink must be non-empty, because index 0 is read first.
    /// </summary>
    public static bool NormalizeTokenName(string oldLink, out string newLink) {
        if(oldLink[0] == '{' || oldLink[oldLink.Length - 1] == '}') {
            newLink = oldLink.ToUpper();
            
            return false;
        }

        newLink = ResourceStrings.zm(63480) + oldLink.ToUpper() + ResourceStrings.zm(63486);
        return true;
    }

    /// <summary>
    /// Looks up a fixer by its registered name. An empty name or a failed lookup gives null, and
    /// the failure is logged.
    /// </summary>
    public static IFullWebPartFixer CreateFullWebPartFixer(string fixerType) {
        if(string.IsNullOrEmpty(fixerType)) {
            return null;
        }

        try {
            return DataUtils.GetIOC<IFullWebPartFixer>(fixerType);
        }
        catch(Exception ex) {
            Log.WriteLine(LogLevel.Error, ResourceStrings.zm(33242), ResourceStrings.zm(74465), fixerType, ex);
            return null;
        }
    }

    /// <summary>
    /// True only when name equals the single listed entry, compared case-sensitively, and kind
    /// equals one of two resource values.
    /// </summary>
    public static bool IsReservedName(string name, string kind) {
        foreach(string reservedName in _supportedSharewareFeatures) {
            if(string.Compare(name, reservedName) != 0) {
                continue;
            }

            if(string.Compare(kind, ResourceStrings.zm(74445)) == 0 || string.Compare(kind, ResourceStrings.zm(74428)) == 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Deletes every match of two resource patterns in turn, ignoring case; the second pattern runs
    /// on the output of the first.
    /// </summary>
    public static string CleanMarkup(string markup) {
        markup = Regex.Replace(markup, ResourceStrings.zm(74413), string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        markup = Regex.Replace(markup, ResourceStrings.zm(74374), string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        return markup;
    }
}
