/*
 * Reads the local SharePoint farm's layout and builds site collections and subwebs, as private
 * helpers nested in RemoteDeployerService. VirtualServerCollector.Load turns each web application
 * into a VirtualServer record, and RootSiteCollector.Load turns every site collection of one web
 * application into a RootSite record. DeployContext and CreateWebContext are filled in by their
 * caller first and then run Create. CreateWebContext.Create adds a web, applies its template,
 * copies settings from the source web, and deletes the web again if a later step fails. The file
 * also declares private delegate types and a helper that converts UTC time into a SharePoint time
 * zone.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.ServiceModel;
using System.Web;
using System.Web.ApplicationServices;
using System.Xml;

using HtmlAgilityPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DataFormWebPart = Microsoft.SharePoint.WebPartPages.DataFormWebPart;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LicenseService;
using CalneNia;

// ReSharper disable CommentTypo
// ReSharper disable UnusedVariable
// ReSharper disable LocalVariableHidesMember
// ReSharper disable UseIndexedProperty

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        private sealed partial class VirtualServerCollector
        {
            /// <summary>
            /// Walks every web application of the farm's content service and appends one
            /// VirtualServer per application to VirtualServers. The list is never cleared here, so
            /// a second call adds duplicates. Each application is handled inside its own try, so
            /// one failing application is logged and left out, and the loop goes on to the next.
            /// </summary>
            internal void Load()
            {
                // Logs the current Windows identity before any farm object is read.
                LogHelper.LogMessage(ResourceStrings.wd(21688), new object[] { WindowsIdentity.GetCurrent().Name });
                LogHelper.LogMessage(ResourceStrings.wd(45654), new object[0]);
                SPWebApplicationCollection webApplications = SPWebService.ContentService.WebApplications;
                LogHelper.LogMessage(ResourceStrings.wd(45625), new object[] { webApplications.Count });

                foreach (SPWebApplication webApplication in webApplications)
                {
                    // Both values start as the same placeholder, so the catch below can log
                    // something even when reading the name or URL is what threw.
                    string responseUrl = ResourceStrings.wd(45597);
                    string name = ResourceStrings.wd(45597);
                    try
                    {
                        name = webApplication.Name;
                        // The Default zone response URL is the URL stored on the VirtualServer.
                        responseUrl = webApplication.AlternateUrls.GetResponseUrl(SPUrlZone.Default, true).Uri.ToString();
                        LogHelper.LogMessage(ResourceStrings.wd(46055), new object[] { name, responseUrl });

                        VirtualServer virtualServer = new VirtualServer(webApplication.Id, responseUrl, name);
                        // Presized to the number of prefixes, since there is exactly one entry per
                        // SPPrefix.
                        List<Prefix> prefixes = new List<Prefix>(webApplication.Prefixes.Count);
                        foreach (SPPrefix prefix in webApplication.Prefixes)
                        {
                            // Trim strips characters in StringSplits.Slash from both ends of the
                            // stored name before the value of ResourceStrings.wd(28519) is put in
                            // front.
                            string prefixName = ResourceStrings.wd(28519) + prefix.Name.Trim(StringSplits.Slash);
                            // Only wildcard inclusions get the same value added at the end. The
                            // length check skips the suffix when the result is one character or
                            // shorter, as happens when the stored name trims to empty and the
                            // added value is a single character.
                            if (prefix.PrefixType == SPPrefixType.WildcardInclusion && prefixName.Length > 1)
                            {
                                prefixName += ResourceStrings.wd(28519);
                            }
                            // A plain enum cast, so PrefixType has to keep the same underlying
                            // values as SPPrefixType.
                            prefixes.Add(new Prefix { Name = prefixName, PrefixType = (PrefixType)prefix.PrefixType });
                        }
                        virtualServer.IncludedPaths = prefixes.ToArray();
                        // MaximumFileSize is in megabytes. The long literals keep the product
                        // 64-bit, so 50 becomes 52,428,800 bytes and 2048 becomes 2,147,483,648
                        // without int overflow.
                        virtualServer.MaxFilePostSize = webApplication.MaximumFileSize * 1024L * 1024L;
                        virtualServer.SiteCount = webApplication.Sites.Count;
                        // Copies the blocked extensions into a new array, detached from the
                        // SharePoint collection.
                        virtualServer.BlockedFileExtensions = new List<string>(webApplication.BlockedFileExtensions).ToArray();

                        // The array is sized from Count and filled in enumeration order, with
                        // index tracking the next free slot.
                        string[] alternateUrls = new string[webApplication.AlternateUrls.Count];
                        int index = 0;
                        foreach (SPAlternateUrl alternateUrl in webApplication.AlternateUrls)
                        {
                            alternateUrls[index] = alternateUrl.Uri.ToString();
                            index++;
                        }
                        virtualServer.AlternateUrls = alternateUrls;
                        // Reached only when every field above was read. An exception at any
                        // earlier step leaves this web application out of VirtualServers.
                        VirtualServers.Add(virtualServer);
                    }
                    catch (Exception ex)
                    {
                        // Logs the name and URL as far as they were read, with the placeholder for
                        // any that were not.
                        LogHelper.LogMessage(ResourceStrings.wd(46038), new object[] { name, responseUrl, ex });
                    }
                }
            }
        }

        /// <summary>
        /// The caller sets WebApplicationId and a non-null RootSites list, then calls Load. Load
        /// appends one RootSite per site collection found in any content database of that web
        /// application.
        /// </summary>
        private sealed class RootSiteCollector
        {
            public Guid WebApplicationId;
            public List<RootSite> RootSites;

            internal void Load()
            {
                LogHelper.LogMessage(ResourceStrings.wd(45953), new object[] { WebApplicationId });
                // GetObject looks the id up in the local farm. The as-cast gives null both for an
                // unknown id and for an object that is not a web application, and both cases throw
                // with the id in the message.
                SPWebApplication webApplication = SPFarm.Local.GetObject(WebApplicationId) as SPWebApplication;
                if (webApplication == null)
                {
                    throw new NullReferenceException(string.Format(ResourceStrings.wd(45942), WebApplicationId));
                }
                LogHelper.LogMessage(ResourceStrings.wd(45914), new object[] { webApplication.Name });
                LogHelper.LogMessage(ResourceStrings.wd(45873), new object[] { webApplication.ContentDatabases.Count });

                // Site collections are grouped by content database, so the outer loop visits each
                // database and the inner loop each site in it.
                foreach (SPContentDatabase contentDatabase in webApplication.ContentDatabases)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(45847), new object[] { contentDatabase.Sites.Count, contentDatabase.Name });
                    foreach (SPSite site in contentDatabase.Sites)
                    {
                        try
                        {
                            RootSite rootSite = new RootSite();
                            // A null entry is logged and skipped. The continue still runs the
                            // finally block, whose null check makes it do nothing.
                            if (site == null)
                            {
                                LogHelper.LogMessage(ResourceStrings.wd(46331), new object[0]);
                                continue;
                            }
                            try
                            {
                                // Failures while reading the title, language or locale do not drop
                                // the site. The catch replaces Id with Constants.BadItemId and
                                // sets a placeholder title, while DefaultLanguagecode and LCID
                                // keep whatever was set before the failure.
                                rootSite.Id = site.ID;
                                rootSite.Title = site.RootWeb.Title;
                                // The language code is cut at the first separator when one is
                                // present. A missing property leaves it null.
                                string languageCode = site.RootWeb.Properties[ResourceStrings.wd(46265)];
                                if (languageCode != null && languageCode.Contains(ResourceStrings.wd(19208)))
                                {
                                    rootSite.DefaultLanguagecode = languageCode.Substring(0, languageCode.IndexOf(ResourceStrings.wd(19208)));
                                }
                                else
                                {
                                    rootSite.DefaultLanguagecode = languageCode;
                                }
                                // OpenWeb with no argument opens the site's root web. The using
                                // block disposes it once its locale's LCID has been copied.
                                using (SPWeb web = site.OpenWeb())
                                {
                                    CultureInfo locale = web.Locale;
                                    rootSite.LCID = locale.LCID;
                                }
                            }
                            catch (Exception ex)
                            {
                                rootSite.Id = Constants.BadItemId;
                                rootSite.Title = ResourceStrings.wd(46229);
                                LogHelper.LogMessage(ResourceStrings.wd(46179), new object[] { site.Url, ex });
                            }
                            // These fields are set whether or not the inner block failed. A bad
                            // item therefore still carries its URL and real site ID in RootSiteId,
                            // even when Id holds BadItemId.
                            rootSite.Url = site.Url;
                            rootSite.RootSiteId = site.ID;
                            // Stores the content database's Id as a string, not its Name.
                            rootSite.SiteDbName = contentDatabase.Id.ToString();
                            rootSite.VirtualServerID = webApplication.Id;
                            RootSites.Add(rootSite);
                        }
                        finally
                        {
                            // Every enumerated SPSite is disposed here, whether it was added or
                            // not. An exception from the lines above this try has no catch, so
                            // after disposal it ends Load with the sites collected so far.
                            if (site != null)
                            {
                                site.Dispose();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller fills every field and then calls Create, which adds a site collection to
        /// WebApplication and keeps the returned SPSite in CreatedSite. Create does not dispose
        /// that object. LocaleId must be non-negative, because the unchecked cast to uint would
        /// wrap a negative value, for example -1 to 4294967295.
        /// </summary>
        private sealed class DeployContext
        {
            public SPSite CreatedSite;
            public string Title;
            public string Description;
            public int LocaleId;
            public string OwnerLogin;
            public string OwnerName;
            public string OwnerEmail;
            public SPWebApplication WebApplication;
            public Uri SiteUri;
            public string Template;

            internal void Create()
            {
                // Arguments go in the order URL, title, description, locale, template, then owner
                // login, name and email.
                CreatedSite = WebApplication.Sites.Add(SiteUri.ToString(), Title, Description, (uint)LocaleId, Template, OwnerLogin, OwnerName, OwnerEmail);
            }
        }

        /// <summary>
        /// The caller sets SourceWeb and Request, then calls Create. It makes a web at
        /// SourceWeb.Url, applies the template, copies settings and sets navigation, publishing
        /// features and the welcome page. Afterwards WebCreated says whether the web was added and
        /// WebTemplateName holds the requested template. Request.WebTemplate may be rewritten along
        /// the way.
        /// </summary>
        private sealed class CreateWebContext
        {
            public TSPWeb SourceWeb;
            public bool WebCreated;
            public string WebTemplateName;
            public CreateWebRequest Request;
            public SPWeb CreatedWeb;

            internal void Create()
            {
                Uri webUri = new Uri(SourceWeb.Url);
                using (SPSite site = SharePointHelper.OpenSite(SourceWeb.Url))
                {
                    // Builds a base URL from the site collection's URL, from which MakeRelativeUri
                    // gives the target web's path inside the site collection.
                    Uri siteUri = new Uri(site.Url + ResourceStrings.wd(28519));
                    string relativeUrl = siteUri.MakeRelativeUri(webUri).ToString();
                    List<string> webNames = new List<string>(site.AllWebs.Names);
                    // A non-negative BinarySearch result means a web with this relative URL
                    // already exists, compared case-insensitively. That case throws
                    // DeployerException before anything is created.
                    if (webNames.BinarySearch(relativeUrl, StringComparer.InvariantCultureIgnoreCase) >= 0)
                    {
                        throw new DeployerException(ResourceStrings.wd(46148), new object[] { relativeUrl, SourceWeb.Url });
                    }

                    // webUrl is the site-relative path used both for AllWebs.Add and for reopening
                    // the web later.
                    string webUrl = SharePointHelper.GetSiteRelativePath(SourceWeb.Url);
                    // Records whether AllWebs.Add has succeeded. The cleanup in the outer catch
                    // deletes the web only when this is true.
                    WebCreated = false;
                    LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(46135), new object[] { webUrl, site.Url });
                    string customTemplate = null;
                    // Saves the requested template name before the feature branch below may
                    // overwrite Request.WebTemplate.
                    WebTemplateName = Request.WebTemplate;
                    if (!string.IsNullOrEmpty(Request.WebTemplateFeatureId))
                    {
                        // Only a '#' after the first character counts. With "MYTPL#0", for
                        // example, the text before '#' is "MYTPL", and it is wrapped with the
                        // feature id into customTemplate. If there is no '#' or it is at index 0,
                        // customTemplate stays null.
                        int separatorIndex = WebTemplateName.IndexOf('#');
                        if (separatorIndex > 0)
                        {
                            customTemplate = ResourceStrings.wd(56803) + Request.WebTemplateFeatureId + ResourceStrings.wd(46107) + WebTemplateName.Substring(0, separatorIndex);
                            // Overwriting Request.WebTemplate changes the request object the
                            // caller passed in.
                            Request.WebTemplate = customTemplate;
                        }
                    }

                    // customTemplate is null unless the feature branch above built one. Title and
                    // description are trimmed, and empty ones become null. Unique permissions
                    // follow the source web.
                    CreatedWeb = site.AllWebs.Add(
                        webUrl,
                        string.IsNullOrEmpty(SourceWeb.Title) ? null : SourceWeb.Title.Trim(),
                        string.IsNullOrEmpty(SourceWeb.Description) ? null : SourceWeb.Description.Trim(),
                        SourceWeb.Language,
                        customTemplate,
                        SourceWeb.HasUniqueRoleAssignments,
                        false);
                    using (CreatedWeb)
                    {
                        WebCreated = true;
                        LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(46566), new object[0]);
                        // step names the current phase. The outer catch logs it so a failure can
                        // be traced to its stage.
                        string step = ResourceStrings.wd(46555);
                        try
                        {
                            bool featureActivated;
                            // For template names starting with the value of
                            // ResourceStrings.wd(46512), the publishing infrastructure feature is
                            // ensured on the site collection before the template is applied.
                            if (Request.WebTemplate.StartsWith(ResourceStrings.wd(46512)))
                            {
                                LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(46523), new object[] { site.Url });
                                SharePointHelper.EnsureSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out featureActivated);
                            }
                            // Only when Add received no template, since a custom template was
                            // already applied by Add.
                            if (customTemplate == null)
                            {
                                try
                                {
                                    CreatedWeb.ApplyWebTemplate(Request.WebTemplate);
                                }
                                catch (SPException ex)
                                {
                                    // Only this one error code leads to ensuring the publishing
                                    // infrastructure feature on the site and applying the template
                                    // once more. Any other SPException is logged and rethrown, so
                                    // the half-made web is deleted below.
                                    if (ex.ErrorCode == -2146232832)
                                    {
                                        LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(46523), new object[] { site.Url });
                                        SharePointHelper.EnsureSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out featureActivated);
                                        // If this second attempt fails, nothing here catches it.
                                        // The exception reaches the outer catch, which deletes the
                                        // web.
                                        CreatedWeb.ApplyWebTemplate(Request.WebTemplate);
                                    }
                                    else
                                    {
                                        LogHelper.LogLevelMessage(LogLevel.Low, ResourceStrings.wd(46401), new object[] { Request.WebTemplate, site.Url, ex });
                                        throw;
                                    }
                                }
                            }
                            // The web wiki home page feature is ensured only for these two
                            // template names, checked against the template the web actually has.
                            if (CreatedWeb.WebTemplate.Equals(ResourceStrings.wd(46389)) || CreatedWeb.WebTemplate.Equals(ResourceStrings.wd(46395)))
                            {
                                LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(46345), new object[] { CreatedWeb.Url });
                                SharePointHelper.EnsureWebFeature(CreatedWeb, Constants.WikiPageHomePageFeatureId, out featureActivated);
                            }

                            // The web is disposed and opened again by webUrl, so all later steps
                            // work on a newly loaded object after the template and feature
                            // changes.
                            CreatedWeb.Dispose();
                            CreatedWeb = site.OpenWeb(webUrl);
                            using (CreatedWeb)
                            {
                                step = ResourceStrings.wd(46843);
                                if (SourceWeb.HasUniqueRoleDefinitions)
                                {
                                    LogHelper.LogMessage(ResourceStrings.wd(46807), new object[0]);
                                    // The two true arguments copy the parent's role definitions
                                    // and keep the existing role assignments.
                                    CreatedWeb.RoleDefinitions.BreakInheritance(true, true);
                                }

                                step = ResourceStrings.wd(46780);
                                if (SourceWeb.PropertyBag != null)
                                {
                                    string propertyValue;
                                    // Only this one key is copied from the source's property bag,
                                    // and only when its value is non-null. Properties.Update
                                    // writes it to the web.
                                    if (SourceWeb.PropertyBag.TryGetValue(ResourceStrings.wd(24940), out propertyValue))
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(46729), new object[0]);
                                        if (propertyValue != null)
                                        {
                                            LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(46695), new object[] { propertyValue });
                                            CreatedWeb.Properties.Add(ResourceStrings.wd(24940), propertyValue);
                                            CreatedWeb.Properties.Update();
                                        }
                                    }
                                }

                                step = ResourceStrings.wd(46667);
                                // Saved by the CreatedWeb.Update call further down, together with
                                // the regional settings.
                                CreatedWeb.Navigation.UseShared = Request.SharedNavigation;
                                SPWeb parentWeb = null;
                                try
                                {
                                    // ParentWeb may be null, which the top navigation check below
                                    // allows for. When it is not null, the finally block disposes
                                    // it.
                                    parentWeb = CreatedWeb.ParentWeb;
                                    if (Request.SourceSiteCustomMetaData != null)
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(46655), new object[] { CreatedWeb.Title });
                                    }
                                    else
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(47094), new object[] { CreatedWeb.Title, Request.SourceSiteCustomMetaData });
                                    }

                                    // The web is added to the parent's top bar only when the
                                    // request asks for it, the parent exists and is not a
                                    // publishing web, and either no site top navigation update was
                                    // requested or there is no metadata. A failure here is only
                                    // logged.
                                    if (Request.OnTopNav && parentWeb != null && !RemoteDeployerService.IsPublishingWeb(parentWeb))
                                    {
                                        if (!Request.UpdateSiteTopNavigation || Request.SourceSiteCustomMetaData == null)
                                        {
                                            LogHelper.LogMessage(ResourceStrings.wd(47010), new object[] { CreatedWeb.Title, parentWeb.Title });
                                            try
                                            {
                                                RemoteDeployerService.AddToParentTopNavigationBar(CreatedWeb);
                                            }
                                            catch
                                            {
                                                LogHelper.LogMessage(ResourceStrings.wd(46932), new object[] { CreatedWeb.Title, parentWeb.Title });
                                            }
                                        }
                                    }

                                    // Quick Launch is used only when the source had neither
                                    // publishing flag set. A FileNotFoundException is logged,
                                    // while any other exception goes to the outer catch and
                                    // deletes the web.
                                    if (Request.OnQuickLaunch && !SourceWeb.IsPublishingInfraStructureFeatureActivated && !SourceWeb.IsPublishingActivated)
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(35039), new object[] { CreatedWeb.Title, parentWeb.Title });
                                        try
                                        {
                                            SharePointHelper.AddWebToQuickLaunch(CreatedWeb);
                                        }
                                        catch (FileNotFoundException ex)
                                        {
                                            LogHelper.LogMessage(ResourceStrings.wd(34967), new object[] { ex });
                                        }
                                    }
                                }
                                finally
                                {
                                    if (parentWeb != null)
                                    {
                                        parentWeb.Dispose();
                                    }
                                }

                                if (Request.SourceSiteCustomMetaData != null)
                                {
                                    SharePointHelper.ApplyRegionalSettings(CreatedWeb, Request.SourceSiteCustomMetaData);
                                }
                                CreatedWeb.Update();

                                if (Request.SourceSiteCustomMetaData != null && Request.SourceSiteCustomMetaData.MeetingSeriesCollection != null)
                                {
                                    step = ResourceStrings.wd(34892);
                                    DeploymentHelper.ProcessDeploymentItems(Request.SourceSiteCustomMetaData.MeetingSeriesCollection, CreatedWeb);
                                }

                                // The publishing infrastructure feature is ensured at site
                                // collection level first. The publishing web feature follows only
                                // when the source had publishing itself on. In both cases failure
                                // and fresh activation are only logged and do not stop the
                                // creation.
                                if (SourceWeb.IsPublishingInfraStructureFeatureActivated || SourceWeb.IsPublishingActivated)
                                {
                                    LogHelper.LogMessage(ResourceStrings.wd(34850), new object[] { CreatedWeb.Url });
                                    bool alreadyActivated;
                                    if (SharePointHelper.EnsureSiteFeature(CreatedWeb.Site, Constants.PublishingInfraStructureFeatureId, out alreadyActivated))
                                    {
                                        if (!alreadyActivated)
                                        {
                                            LogHelper.LogMessage(ResourceStrings.wd(35324), new object[0]);
                                        }
                                    }
                                    else
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(35211), new object[0]);
                                    }

                                    if (SourceWeb.IsPublishingActivated)
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(35111), new object[] { CreatedWeb.Url });
                                        if (SharePointHelper.EnsureWebFeature(CreatedWeb, Constants.PublishingFeatureId, out alreadyActivated))
                                        {
                                            if (!alreadyActivated)
                                            {
                                                LogHelper.LogMessage(ResourceStrings.wd(35554), new object[0]);
                                            }
                                        }
                                        else
                                        {
                                            LogHelper.LogMessage(ResourceStrings.wd(35498), new object[0]);
                                        }
                                    }
                                }

                                try
                                {
                                    // Navigation errors are logged, with a separate message for a
                                    // missing file, and never stop the creation.
                                    RemoteDeployerService.ConfigureNavigation(SourceWeb.IncludeSubSiteNavigation, SourceWeb.IncludePageNavigation, CreatedWeb, SourceWeb.Title);
                                }
                                catch (FileNotFoundException ex)
                                {
                                    LogHelper.LogMessage(ResourceStrings.wd(9931), new object[] { ex });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogMessage(ResourceStrings.wd(9857), new object[] { ex });
                                }

                                try
                                {
                                    // A welcome page failure is logged with the web's URL and does
                                    // not roll the web back.
                                    RemoteDeployerService.SetWelcomePage(CreatedWeb);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogMessage(ResourceStrings.wd(9853), new object[] { CreatedWeb.Url, ex });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs the failing step, deletes the web if Add had succeeded, and
                            // logs any failure of that delete. The bare throw then rethrows the
                            // original exception with its stack trace.
                            LogHelper.LogMessage(ResourceStrings.wd(35447), new object[] { step, ex });
                            try
                            {
                                LogHelper.LogMessage(ResourceStrings.wd(35411), new object[0]);
                                if (WebCreated)
                                {
                                    CreatedWeb.Delete();
                                }
                            }
                            catch (Exception deleteException)
                            {
                                LogHelper.LogMessage(ResourceStrings.wd(35386), new object[] { webUrl, step, deleteException });
                            }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private delegate types that fix parameter lists and return types. Each declaration here
        /// only defines a signature and binds no method.
        /// </summary>
        private delegate bool FourArgBoolHandler(string webUrl, string listUrl, string viewUrl, bool isTopLink);

        /// <summary>
        /// This signature passes all site collection creation inputs as separate parameters, from
        /// license details and source URLs to flags for workflows, URL mapping and page versioning,
        /// and returns a string.
        /// </summary>
        private delegate string CreateSiteCollectionCallback(
            LicenseActionDetails licenceProxy, string sourceWarURL, string sourceSiteURL, string destinationSiteUrl,
            int applicationPoolId, SourceSiteCustomMetaData sourceSiteCustomMetaData, string sitePath,
            string appPoolDB,
            string appPoolName, string appPoolUser, string webAppName, string contentDataBase, string homePageName,
            string siteServerName, Dictionary<string, string> listRoleMaps,
            bool canHandlePageWorkFlows, bool canHandlePageVersioningWorkFlows,
            bool genUrlMapping,
            bool pagesVersioning);

        private delegate CreateWebResponse CreateWebDelegate(CreateWebRequest request);

        private delegate Guid CreateListDelegate(string webAppName, string username, string domain);

        private delegate bool StringPredicate(string siteUrl);

        private delegate void AssociateGroupDelegate(string webUrl, int height, int width);

        private delegate void CreateGroupDelegate(string webUrl, int webAppHashCode);

        private delegate void ReplaceSubkeyDelegate(string webUrl, string urlFrom, string wpName, Guid wpTargetId, SourceXmlGenerator sourceXmlGenerator );

        private delegate void RemoveListEntryDelegate(string webUrl, Guid wpTargetId);

        private delegate void RemoveWebPropertyDelegate(string webUrl, string html);

        private delegate void CleanWebPropertyBagCallback(string pageUrl);

        private delegate bool ListViewHandler(string listGuid, Guid webAppGuid,
            SPHandlerViewCollection views, ListHandleViews handleViews);

        private delegate string LicenseStringHandler(LicenseActionDetails licenseActionDetails, string viewUrl, string sourceSiteURL, string sourceWarURL, int sizeOfWebList, bool createSite);

        private delegate string LicenseGuidHandler(LicenseActionDetails licenseActionDetails, string viewUrl, string sourceSiteURL, Guid sourceWebAppId, int sizeOfWebList, bool createSite);

        private delegate void WriteListXmlHandler(SPWeb web, SPList list, string input, XmlTextWriter r);
    }

    /// <summary>
    /// Holds static time zone conversion for SharePoint date values.
    /// </summary>
    public class SPDateTimeUtils
    {
        /// <summary>
        /// The input is read as UTC and shifted into the given SharePoint time zone, so in a zone
        /// at UTC+2, 10:00 UTC becomes 12:00. A null timezone throws NullReferenceException,
        /// because the call is made on it.
        /// </summary>
        public static DateTime ConvertToSPDateTime(DateTime dateTime, SPTimeZone timezone)
        {
            return timezone.UTCToLocalTime(dateTime);
        }
    }
}
