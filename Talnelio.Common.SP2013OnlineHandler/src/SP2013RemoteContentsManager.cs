/*
 * Creates and configures SharePoint webs and site columns through the client object model, and
 * also reads localized string resources with caching, finds a site-setup path from a template XML
 * file, and gzip-compresses files into memory. Sub-site creation runs CreateSubSite, then
 * CreateWeb, then AddSiteColumns, which calls CreateSiteColumns and then CreateSPSSiteColumns; the
 * columns the server reports back replace the matching entries in the source site's SiteColumns.
 * CreateSiteColumns refreshes the static _renamedColumnsInfo, and AddSiteColumns reads it right
 * after to map new column names back to old ones. Client calls get their context from
 * Admin.GetAuthenticatedClientContext and send batched requests with
 * ExecuteQueryWithIncrementalRetry. Public entry points wrap failures in
 * FaultException<ExceptionDetail>.
 */
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing.Navigation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Talnelio.Common;
using Talnelio.Common.ActiveDirectory;
using Talnelio.Common.Branding;
using Talnelio.Common.Net3;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Threading;
using Talnelio.DE2.BusinessLogic;
using Talnelio.O365.SandboxedContracts;
using Talnelio.SP2013Online.Utils;
using admin = Microsoft.Online.SharePoint.TenantAdministration;
using File = Microsoft.SharePoint.Client.File;
using Folder = Microsoft.SharePoint.Client.Folder;
using Logging = Talnelio.SP2013Online.Utils.Logging;
using System.ServiceModel;
using Talnelio.Common.OnlineCommonUtils;
using Site = Talnelio.Common.SPS2003Handler.Site;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager, ISPS2010ContentsManager
    {
        /// <summary>
        /// Static, so one dictionary is shared by every instance of this manager.
        /// </summary>
        public static Dictionary<string, string> _siteUsers;
        /// <summary>
        /// Static and shared across instances; CreateSiteColumns replaces it on each call, and
        /// AddSiteColumns reads it to map a column's new name back to its old one.
        /// </summary>
        private static RenamedSiteCol[] _renamedColumnsInfo;

        private readonly bool _continueOnErrorInVersions;
        private IADReadManager _adReadManager;
        private Dictionary<string, long> _domainToEntityCount;
        private List<RenamedSiteCol> _renamedColumns;
        private bool _isNtmlAuth;

        private int _spConnectedUserId;
        private ApiHandlerBase SharePointApiHandler;
        private Dictionary<string, string> _renamedCT;
        /// <summary>
        /// SharePoint content type IDs are hierarchical: the discussion board ID extends the folder
        /// base ID below, so both share the 0x0120 prefix.
        /// </summary>
        private const string DISCUSSION_BOARD_CT_ID = "0x012002";
        private const string FOLDER_CT_BASE_ID = "0x0120";

        /// <summary>
        /// The audio, image and video IDs below each begin with this rich media asset ID, so they
        /// are child content types of it.
        /// </summary>
        private const string RICH_MEDIA_ASSET_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B";
        private const string AUDIO_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B006973ACD696DC4858A76371B2FB2F439A";
        private const string IMAGE_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B00AADE34325A8B49CDA8BB4DB53328F214";
        private const string VIDEO_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B00291D173ECE694D56B19D111489C4369D";

        /// <summary>
        /// Reads the version of the referenced Microsoft.SharePoint.Client assembly. The comparison
        /// checks a major number against itself, and the catch also falls through to true, so every
        /// path returns true; Single throws, and the catch logs, when the reference is missing or
        /// listed twice.
        /// </summary>
        private bool CheckSharePointVersion()
        {
            var referencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies().ToList();
            try
            {
                var stringVersion = referencedAssemblies.Where(item => item.Name.Equals("Microsoft.SharePoint.Client"))
                    .Select(item => item.Version).Single();
                var versionString = stringVersion.ToString().Split(StringSplits.Period);
                var spAssemblyVersion = new GetAssemblyVersion()
                {
                    Major = Convert.ToInt16(versionString[0]),
                    Minor = Convert.ToInt16(versionString[1]),
                    Build = Convert.ToInt16(versionString[2]),
                    Revision = Convert.ToInt16(versionString[3])
                };
                var currentVersion = new Version(spAssemblyVersion.Major, spAssemblyVersion.Minor, spAssemblyVersion.Revision, spAssemblyVersion.Build);
                return (currentVersion.Major >= spAssemblyVersion.Major);
            }
            catch (Exception)
            {
                LogER("SharePoint is not found");
            }
            return true;
        }

        /// <summary>
        /// Initialization is skipped while no web server extension location is configured;
        /// otherwise both readers are initialized against this manager.
        /// </summary>
        public void InitAyalsStaticClasses()
        {
            if (string.IsNullOrEmpty(NetworkConfig.WebServerExtensionLocation))
            {
                return;
            }
            CustomFieldsReader.Init(this);
            ResourceReader.Init(this, true);
        }

        /// <summary>
        /// Errors are logged and rethrown to the caller. A null lcIds list also fails inside the
        /// try block.
        /// </summary>
        public SPStringResource GetStringResources(string webUrl, List<int> lcIds)
        {
            try
            {
                Log.WriteLine(LogLevel.Error, "Calling GetStringResources");
                var cacheManager = CacheFactory.GetCacheManager();
                // The cache key includes the web URL and LCIDs, so each combination is cached
                // separately.
                var cacheKey = "O365StringResources|" + webUrl + "|" + string.Join(",", lcIds.Select(i => i.ToString()).ToArray());
                if (cacheManager.Contains(cacheKey))
                {
                    return cacheManager.GetData(cacheKey) as SPStringResource;
                }
                var SPStringResources = new SPStringResource();
                // A page URL is turned into the URL of the web that contains it before the
                // resources are requested.
                if (webUrl.EndsWith(".aspx"))
                {
                    webUrl = SharePointApiHandler.WebUrlFromPageUrl(webUrl);
                }
                var stringResource = O365WebUtils.GetStringResource(webUrl, lcIds.ToArray());
                foreach (var resource in stringResource.Resources)
                {
                    // Each resource key must be a numeric LCID. A non-numeric key makes int.Parse
                    // throw, and nothing is cached.
                    var lcid = int.Parse(resource.Key);
                    SPStringResources.Add(lcid, resource.Value);
                }
                cacheManager.Add(cacheKey, SPStringResources);
                return SPStringResources;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "Failed to get string resources from web url '{0}'.", webUrl, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns null, after logging, when the template file is missing, has no root element, or
        /// the Templates node query returns null.
        /// </summary>
        public string GetWebServerExtensionLocation()
        {
            if (!System.IO.File.Exists(_customTemplateXml))
            {
                LogER("Could not find CustomTemplateXml file at path '{0}'", _customTemplateXml);
                return null;
            }
            var customTemplateXmlDoc = new XmlDocument();
            customTemplateXmlDoc.Load(_customTemplateXml);
            if (customTemplateXmlDoc.DocumentElement == null)
            {
                LogER("Invalid XML in CustomTemplateXml file at '{0}'", _customTemplateXml);
                return null;
            }
            var templates = customTemplateXmlDoc.DocumentElement.SelectNodes("/CustomTemlate/Templates");
            if (templates == null)
            {
                LogER("Invalid XML (missing /Templates/Template) in CustomTemplateXml file at '{0}'", _customTemplateXml);
                return null;
            }
            string siteSetupPath;
            // The two 2013 on-premises multi-tenant types use the second Templates node; every
            // other SharePoint type uses the first.
            if (NetworkConfig.SharePointType == SharePointType._2013OnpremMt ||
                NetworkConfig.SharePointType == SharePointType._2013OnpremStMt)
                siteSetupPath = XmlUtils.GetNodeAttrStr(templates.Item(1), "path");
            else
                siteSetupPath = XmlUtils.GetNodeAttrStr(templates.Item(0), "path");
            // A relative path such as "Setup" is resolved against the executable's folder, while a
            // rooted path is returned unchanged.
            if (!Path.IsPathRooted(siteSetupPath))
                siteSetupPath = Path.Combine(Utils.GetExeFilePath(), siteSetupPath);
            return siteSetupPath;
        }


        /// <summary>
        /// Reads the file in 1 KB chunks into a GZipStream that writes to a MemoryStream, and
        /// returns the compressed bytes. Argument and missing-file errors are thrown before the try
        /// block, so they are not logged here.
        /// </summary>
        private static byte[] GetCompressedFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            if (!System.IO.File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }
            try
            {
                using (var output = new MemoryStream())
                {
                    // The third argument, leaveOpen true, keeps the MemoryStream usable after the
                    // GZipStream is closed, so ToArray can still read it.
                    var zipStream = new GZipStream(output, CompressionMode.Compress, true);
                    FileStream source = null;
                    var buffer = new byte[1024];
                    try
                    {
                        source = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            zipStream.Write(buffer, 0, read);
                        }
                    }
                    finally
                    {
                        if (source != null)
                            source.Close();
                    }

                    // make sure no data is missed now that we've read all input data
                    zipStream.Close();
                    return output.ToArray();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "Failed during GetCompressedFile, file: '{0}'", fileName, ex);
                throw;
            }
        }

        /// <summary>
        /// Runs ConcreteSetSiteTitleAndDescription on a ThreadHelper and blocks until it finishes.
        /// ThrowException rethrows any worker exception here, so it is logged and wrapped in a
        /// FaultException. The result is true only when the worker returned a boolean true.
        /// </summary>
        public bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation)
        {
            try
            {
                var bado = new ThreadHelper(
                    new ConcreteSetSiteTitleAndDescriptionDelegate(ConcreteSetSiteTitleAndDescription),
                    new object[] {siteUrl, title, description, inheritNavigation});
                bado.Start();
                bado.WaitForThread();
                bado.ThrowException();
                return (bado.Output is bool && (bool) bado.Output);
            }
            catch (Exception error)
            {
                LogWriteLine("Failed to Set Title and Description for site '{0}'", siteUrl, error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
        }

        /// <summary>
        /// Uses two round trips. The first loads the server-relative URLs of the site's root web
        /// and of the target web, and the second saves the new title, description and navigation
        /// setting.
        /// </summary>
        public bool ConcreteSetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation)
        {
            LogWriteLine("Setting Title '{0}' , Description '{1}' for site '{2}", title, description, siteUrl);
            var context = Admin.GetAuthenticatedClientContext(siteUrl);
            var rootWeb = context.Site.RootWeb;
            var subWeb = context.Web;
            
            context.Load(rootWeb, r => r.ServerRelativeUrl);
            context.Load(subWeb, web => web.ServerRelativeUrl);
            context.ExecuteQueryWithIncrementalRetry();

          

            subWeb.Title = title;
            subWeb.Description = description;
            // Equal URLs mean the target is the root web, so the shared-navigation flag is set
            // only on sub-webs.
            if (rootWeb.ServerRelativeUrl != subWeb.ServerRelativeUrl)
            {
                subWeb.Navigation.UseShared = inheritNavigation;
            }
            subWeb.Update();
            context.ExecuteQueryWithIncrementalRetry();
            return true;
        }





        /// <summary>
        /// Builds a web description from the source site, creates it with CreateWeb, then adds the
        /// site's columns to the new web. site.Url is overwritten with the URL the server returned,
        /// so callers see the created location. Any failure is logged and rethrown.
        /// </summary>
        private void CreateSubSite(Site site, string webTemplate)
        {
            var sub = new TSPWeb();

            var csr = new CreateWebRequest { ActionDetails = LicenseActionDetails, Web = sub };
            try
            {
                // Only templates whose name starts with "MPS#", matched case-insensitively, carry
                // SourceSiteCustomMetaData on the request.
                if (webTemplate.StartsWith("MPS#", true, CultureInfo.InvariantCulture))
                {
                    SourceSiteCustomMetaData sourceSiteCustomMetaData = null;

                    if (!string.IsNullOrEmpty(site.SourceSiteCustomMetaData))
                    {
                        // First tries to read the string as a serialized SourceSiteCustomMetaData.
                        // If that throws, it reads it again as a list of dictionaries stored as
                        // the meeting series, with TimeZone null. If the second read also throws,
                        // the outer catch logs and rethrows.
                        try
                        {
                            var serializer = new DataContractSerializer(typeof(SourceSiteCustomMetaData));
                            using (var stringReader = new StringReader(site.SourceSiteCustomMetaData))
                            using (var xmlReader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit })
                            {
                                sourceSiteCustomMetaData = serializer.ReadObject(xmlReader) as SourceSiteCustomMetaData;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriteLine("Error deserializing SourceSiteCustomMetaData. Retrying using previous version data", ex);

                            sourceSiteCustomMetaData = new SourceSiteCustomMetaData() { TimeZone = null };

                            var serializer = new DataContractSerializer(typeof(List<Dictionary<string, object>>));
                            using (var stringReader = new StringReader(site.SourceSiteCustomMetaData))
                            using (var xmlReader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit })
                            {
                                sourceSiteCustomMetaData.MeetingSeriesCollection = serializer.ReadObject(xmlReader) as List<Dictionary<string, object>>;
                            }
                        }
                    }
                    csr.SourceSiteCustomMetaData = sourceSiteCustomMetaData;
                }

                csr.WebTemplate = webTemplate;

                sub.Url = site.Url;
                sub.Title = site.Title;
                sub.Description = site.Description;
                sub.Language = site.LCID;
                // Inherited security means the new web gets neither unique role assignments nor
                // unique role definitions; both flags are the inverse of InheritedSecurity.
                sub.HasUniqueRoleAssignments = !site.InheritedSecurity;
                sub.HasUniqueRoleDefinitions = !site.InheritedSecurity;
                sub.PropertyBag = site.PropertyBag;
                sub.IsPublishingInfraStructureFeatureActivated = site.IsPublishingInfrastructureActivated;
                sub.IsPublishingActivated = site.IsPublishingActivated;
                // Navigation settings are copied only for WSS sites.
                if (site is WSS)
                {
                    csr.SharedNavigation = site.InheritNavigation;
                    csr.OnTopNav = ((WSS)site).OnTopNavigationBar;
                    csr.OnQuickLaunch = ((WSS)site).OnQuickLaunch;
                }

                var res = CreateWeb(csr);


                // Columns are created on the URL returned by CreateWeb, so this must run after the
                // web exists.
                if (site.SiteColumns != null && site.SiteColumns.Count > 0)
                {
                    AddSiteColumns(res.Web.Url, site);
                }

                site.Url = res.Web.Url;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed creating sub-site '{0}'.", site.Url, ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces each entry in site.SiteColumns with the Property built from the column actually
        /// created. Nothing changes when CreateSiteColumns returns null or an empty dictionary.
        /// </summary>
        private void AddSiteColumns(string siteUrl, Site site)
        {
            var rePropDic = CreateSiteColumns(siteUrl, site.SiteColumns);
            if (rePropDic == null || rePropDic.Count <= 0) return;
            foreach (var propKey in rePropDic.Keys)
            {
                // If the created name appears as a NewName in _renamedColumnsInfo, the matching
                // OldName is used to find the source property.
                var tprop = propKey;
                if (_renamedColumnsInfo != null && _renamedColumnsInfo.Length > 0)
                {
                    foreach (var renamedCol in _renamedColumnsInfo)
                    {
                        if (renamedCol.NewName.Equals(propKey))
                        {
                            tprop = renamedCol.OldName;
                            break;
                        }
                    }
                }
                var prop = site.SiteColumns.GetPropertyByName(tprop);
                if (prop != null)
                {
                    site.SiteColumns.Remove(prop);
                    site.SiteColumns.Add(rePropDic[propKey]);
                    continue;
                }
                // Fallback lookup: first lowercase the hex in escape sequences, so "A_x002F_B"
                // becomes "A_x002f_B". Failing that, use the Name of the dictionary entry under
                // that key. A missing key throws, the empty catch absorbs it, and that column is
                // left as it was.
                try
                {
                    //Try converting to lower
                    tprop = System.Text.RegularExpressions.Regex.Replace(tprop, "_x([0-9A-F]{4})_", (match) =>
                    {
                        return match.Groups[0].Value.ToLower();
                    });
                    prop = site.SiteColumns.GetPropertyByName(tprop);
                    if (prop == null)
                    {
                        tprop = rePropDic[tprop].Name;
                        prop = site.SiteColumns.GetPropertyByName(tprop);
                    }
                    if (prop != null)
                    {
                        site.SiteColumns.Remove(prop);
                        site.SiteColumns.Add(rePropDic[propKey]);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Converts the source properties to field data, asks which ones the web still needs, and
        /// creates those. Returns null when either step throws, which AddSiteColumns treats as
        /// nothing to replace.
        /// </summary>
        private Dictionary<string, Property> CreateSiteColumns(string siteUrl, IEnumerable<Property> siteColumns)
        {
            var colsList = siteColumns.Select(Property.ToField).ToList();

            LogER("Getting Site Columns to add to Site '{0}'", siteUrl);
            SPFieldData[] colsToAdd;
            List<SPFieldData> colsAdded;
            try
            {
                colsToAdd = GetSiteColumnsToAdd(siteUrl, colsList.ToArray());
                // Refreshed here so AddSiteColumns, which runs right after, sees the renames for
                // this web.
                _renamedColumnsInfo = GetRenamedColumnsInfo();
            }
            catch (Exception e)
            {
                LogERError("Failed getting Site Column to add to Site '{0}'", siteUrl, e);
                return null;
            }

            LogER("Found " + colsToAdd.Length.ToString() + " Site Columns to add to Site '{0}'", siteUrl);

            LogER("Creating Site Columns in Site '{0}'", siteUrl);

            colsAdded = new List<SPFieldData>();

            try
            {
                colsAdded.AddRange(CreateSPSSiteColumns(siteUrl, colsToAdd));
            }
            catch (Exception e)
            {
                LogERError("Failed to add Site Columns to Site '{0}'", siteUrl, e);
                return null;
            }
            // The dictionary is keyed by StaticName when it matches InternalName ignoring case,
            // and by InternalName otherwise. A repeated InternalName is skipped, so the first
            // occurrence wins.
            var siteColDict = new Dictionary<string, Property>(colsAdded.Count);
            foreach (var field in colsAdded)
            {
                if (siteColDict.ContainsKey(field.InternalName)) continue;
                if (string.Compare(field.InternalName, field.StaticName, true) == 0)
                {
                    siteColDict.Add(field.StaticName, PropertyFromField(field, TemplateManager, string.Empty));
                }
                else
                {
                    siteColDict.Add(field.InternalName, PropertyFromField(field, TemplateManager, string.Empty));
                }
            }
            return siteColDict;
        }

        /// <summary>
        /// Adds each requested column to the web and returns field data read back from the server
        /// for the columns that were added. A column that fails is logged and skipped. Failures
        /// outside the per-column loop, such as getting the context or the first load, are wrapped
        /// in a FaultException.
        /// </summary>
        public SPFieldData[] CreateSPSSiteColumns(string siteUrl, SPFieldData[] siteColumnsToAdd)
        {
            Web web = null;

            try
            {
                var ctxCol = Admin.GetAuthenticatedClientContext(siteUrl);
                if (ctxCol.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }
                web = ctxCol.Web;

                // One round trip loads the web URL, the fields available to the web (its own plus
                // inherited ones), and the web's own fields, which are used later to find each
                // added column.
                ctxCol.Load(web, web1 => web1.Url);
                var availableFields = web.AvailableFields;
                var availableFieldsOnWeb = web.Fields;
                
                ctxCol.Load(availableFieldsOnWeb);
                ctxCol.Load(availableFields);
                ctxCol.ExecuteQueryWithIncrementalRetry();

                var colsList = new List<SPFieldData>(siteColumnsToAdd.Length);

                foreach (var fieldData in siteColumnsToAdd)
                {
                    var fieldName = string.Empty;
                    Logging.LogWriteLine("Creating Site Column '{0}' in Site '{1}'", fieldData.Title, siteUrl);
                    try
                    {
                        // File-type columns and names already present in this site or its parent
                        // are skipped without being added to the result.
                        if (fieldData.TypeAsString.Equals("File"))
                        {
                            continue;
                        }
                        if (CheckFieldNameExistsInCurrentAndParentSite(ctxCol, web, fieldData.InternalName))
                        {
                            continue;
                        }

                        var xml = new XmlDocument();
                        xml.LoadXml(fieldData.SchemaXml);

                        Microsoft.SharePoint.Client.Field field;

                        if (xml.DocumentElement != null)
                        {
                            // The Version attribute is removed from the schema before it is sent.
                            xml.DocumentElement.RemoveAttribute("Version");

                            try
                            {
                                // When the internal name clashes with an available field's name or
                                // title, a numeric suffix is added. If "Status" and "Status1" are
                                // taken, the loop tries 1, then 2, and stops at "Status2".
                                if (availableFields.Any(fld => (fld.InternalName == fieldData.InternalName || fld.Title == fieldData.InternalName)))
                                {
                                    var index = 0;
                                    var whilecontinue = true;
                                    var updatedfieldName = string.Empty;
                                    while (whilecontinue)
                                    {
                                        index++;
                                        var internalName = fieldData.InternalName + index.ToString();
                                        if (!availableFields.Any(fld => (fld.InternalName == internalName || fld.Title == internalName)))
                                        {
                                            whilecontinue = false;
                                        }
                                        // This runs on every pass, so after the loop it holds the
                                        // schema whose Name is the first free suffixed name.
                                        updatedfieldName = SPSContentTypeUtils.ReplaceXmlAttributeValue(xml.InnerXml, "Name", internalName);
                                    }
                                    // The second argument, true, also adds the field to the
                                    // default view.
                                    var fieldadd = web.Fields.AddFieldAsXml(updatedfieldName, true, AddFieldOptions.AddFieldToDefaultView);
                                    ctxCol.Load(fieldadd, fld => fld.InternalName);
                                    ctxCol.ExecuteQueryWithIncrementalRetry();
                                    fieldName = fieldadd.InternalName;
                                    // The stored schema is replaced with the renamed version.
                                    fieldData.SchemaXml = updatedfieldName;
                                }
                                else
                                {
                                    var fieldadd = web.Fields.AddFieldAsXml(xml.InnerXml, true, AddFieldOptions.AddFieldToDefaultView);
                                    ctxCol.Load(fieldadd, fld => fld.InternalName);
                                    ctxCol.ExecuteQueryWithIncrementalRetry();
                                    fieldName = fieldadd.InternalName;
                                }
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    Logging.LogWriteLine(
                                        "Trying to add Site Column '{0}' type = {1}, hidden = {2}, sealed = {3}, read-only = {4} to site '{5}' using fall back method.",
                                        fieldData.Title,
                                        fieldData.TypeAsString,
                                        fieldData.Hidden,
                                        fieldData.Sealed,
                                        fieldData.ReadOnlyField,
                                        siteUrl);
                                    // Retries with the ID attribute removed, so the schema no
                                    // longer fixes the field's ID. If this also throws, fieldName
                                    // stays empty.
                                    xml.DocumentElement.RemoveAttribute("ID");
                                    var fieldadd = web.Fields.AddFieldAsXml(xml.InnerXml, true, AddFieldOptions.AddFieldToDefaultView);
                                    ctxCol.Load(fieldadd, fld => fld.InternalName);
                                    ctxCol.ExecuteQueryWithIncrementalRetry();
                                    fieldName = fieldadd.InternalName;
                                    Logging.LogWriteLine("Added field:'{0}' successfully using fall back method.", fieldData.Title);
                                }
                                catch (Exception ex)
                                {
                                    Logging.LogWriteLine(
                                        "Failed adding Site Column '{0}' type = {1}, hidden = {2}, sealed = {3}, read-only = {4} to site '{5}' using fall back method.",
                                        fieldData.Title,
                                        fieldData.TypeAsString,
                                        fieldData.Hidden,
                                        fieldData.Sealed,
                                        fieldData.ReadOnlyField,
                                        siteUrl,
                                        ex);
                                }
                            }
                        }

                        // An empty name means neither add attempt succeeded, or the schema had no
                        // root element.
                        if (fieldName.Equals(string.Empty))
                        {
                            continue;
                        }
                        // Each candidate is checked inside its own try, so a field whose
                        // InternalName or Title was not loaded is passed over instead of ending
                        // the search. The column is skipped if nothing matches.
                        field = availableFieldsOnWeb.AsEnumerable().Select(x =>
                        {
                            try
                            {
                                if (x.InternalName == fieldName || x.Title == fieldName)
                                {
                                    return x;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            return null;
                        }).Where(y => y != null).FirstOrDefault();
                        if (field == null) continue;
                        // The full field is loaded before its properties are updated from
                        // fieldData.
                        ctxCol.Load(field);
                        ctxCol.ExecuteQueryWithIncrementalRetry();

                        try
                        {
                            // fieldData takes the server's internal name, which can differ from
                            // the requested one after suffixing.
                            fieldData.InternalName = field.InternalName;
                            SPSContentTypeUtils.UpdateSPFieldFromSPFieldData(field, fieldData);
                            field.Update();
                            ctxCol.ExecuteQueryWithIncrementalRetry();

                        }
                        catch (Exception ex)
                        {
                            Logging.LogWriteLine("Failed updating field '{0}'.", fieldName, ex);
                        }

                        Logging.LogWriteLine("Building field from type '{0}'.", field.TypeAsString);

                        // The returned data is built from the server field, so it reflects
                        // server-side values. It is added even when the update above failed.
                        colsList.Add(SPSContentTypeUtils.CreateSPFieldDataFromSPField(field));
                        Logging.LogWriteLine("Site Column '{0}' successfully added.", fieldData.Title);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogWriteLine("Failed adding Site Column '{0}' type = {1}, hidden = {2}, sealed = {3}, readonly = {4} to site '{5}'",
                            fieldData.Title, fieldData.TypeAsString, fieldData.Hidden, fieldData.Sealed, fieldData.ReadOnlyField, siteUrl, ex);
                    }
                }

                return colsList.ToArray();
            }
            catch (Exception error)
            {
                Logging.LogWriteLine("Failed creating Site Columns to site '{0}'", siteUrl, error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
        }
    }
}
