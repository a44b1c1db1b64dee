/*
 * Nested helpers for RemoteDeployerService that read the local SharePoint farm and provision new
 * sites and sub-webs. VirtualServerCollector walks the content service's web applications and adds
 * a VirtualServer record for each one it reads fully to Servers. RootSiteCollector walks one web
 * application's content databases and appends a RootSite for each site collection. DeployContext
 * and CreateWebContext are filled in by the caller, which then calls CreateSite or ProvisionWeb;
 * ProvisionWeb reports its outcome through WebCreated, WebTemplateName, CreatedWeb and a possibly
 * rewritten Request.WebTemplate. The delegates at the end only fix method signatures.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Principal;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Talnelio.Common;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007LicenseService;
    using CalneNia;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        // Nested Types
        private sealed partial class VirtualServerCollector
        {
            /// <summary>
            /// Each web application is handled inside its own try, so one that fails is logged and
            /// skipped and the loop moves on; Servers only ever receives records whose fields were
            /// all read without error.
            /// </summary>
            internal void CollectVirtualServers()
            {
                LogHelper.LogInfo(StringTable.zm(8491), new object[] { WindowsIdentity.GetCurrent().Name });
                LogHelper.LogInfo(StringTable.zm(33789), new object[0]);
                // The web applications of the farm's content service, as seen from the process
                // identity logged just above.
                SPWebApplicationCollection webApplications = SPWebService.ContentService.WebApplications;
                LogHelper.LogInfo(StringTable.zm(33730), new object[] { webApplications.Count });
                foreach (SPWebApplication webApplication in webApplications)
                {
                    // Both start with the same placeholder, so the catch below still has values to
                    // log if reading the name or URL throws first.
                    string responseUrl = StringTable.zm(33574);
                    string name = StringTable.zm(33574);
                    try
                    {
                        name = webApplication.Name;
                        // A null response URL makes the .Uri access throw, which the catch treats
                        // like any other failure for this application.
                        responseUrl = webApplication.AlternateUrls.GetResponseUrl(SPUrlZone.Default, true).Uri.ToString();
                        LogHelper.LogInfo(StringTable.zm(33580), new object[] { name, responseUrl });
                        VirtualServer server = new VirtualServer(webApplication.Id, responseUrl, name);
                        // Capacity is preset to the prefix count, so the list never has to grow.
                        List<Prefix> prefixes = new List<Prefix>(webApplication.Prefixes.Count);
                        foreach (SPPrefix prefix in webApplication.Prefixes)
                        {
                            // The prefix name has the StringTable.zm(28349) value prepended after
                            // any StringSplits.Slash characters are trimmed from both ends.
                            string path = StringTable.zm(28349) + prefix.Name.Trim(StringSplits.Slash);
                            // Only wildcard-inclusion prefixes get the same value appended at the
                            // end, and only when the built path is longer than one character.
                            if (prefix.PrefixType == SPPrefixType.WildcardInclusion && path.Length > 1)
                            {
                                path += StringTable.zm(28349);
                            }
                            prefixes.Add(new Prefix { Name = path, PrefixType = prefix.PrefixType });
                        }
                        server.IncludedPaths = prefixes.ToArray();
                        // MaximumFileSize is in megabytes; the long literals make the product a
                        // long and keep it from overflowing int, e.g. 50 becomes 50 * 1024 * 1024
                        // = 52,428,800 bytes.
                        server.MaxFilePostSize = webApplication.MaximumFileSize * 1024L * 1024L;
                        server.SiteCount = webApplication.Sites.Count;
                        server.BlockedFileExtensions = new List<string>(webApplication.BlockedFileExtensions).ToArray();
                        // The array is sized from the collection's Count and filled in enumeration
                        // order, using a separate counter because the collection is enumerated
                        // rather than indexed.
                        string[] alternateUrls = new string[webApplication.AlternateUrls.Count];
                        int index = 0;
                        foreach (SPAlternateUrl alternateUrl in webApplication.AlternateUrls)
                        {
                            alternateUrls[index] = alternateUrl.Uri.ToString();
                            index++;
                        }
                        server.AlternateUrls = alternateUrls;
                        // Adding happens last, so a failure at any earlier step leaves Servers
                        // untouched for this application.
                        Servers.Add(server);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged together with whatever name and URL had been
                        // read, and it is not rethrown.
                        LogHelper.LogInfo(StringTable.zm(33661), new object[] { name, responseUrl, ex });
                    }
                }
            }
        }

        /// <summary>
        /// The caller must set WebApplicationId and a non-null RootSites list before calling
        /// CollectRootSites; results are appended, so any existing entries stay in place.
        /// </summary>
        private sealed class RootSiteCollector
        {
            public Guid WebApplicationId;
            public List<RootSite> RootSites;

            internal void CollectRootSites()
            {
                LogHelper.LogInfo(StringTable.zm(33610), new object[] { WebApplicationId });
                // GetObject looks the id up in the local farm; the as-cast yields null both for an
                // unknown id and for an object that is not a web application, and either case
                // throws.
                SPWebApplication webApplication = SPFarm.Local.GetObject(WebApplicationId) as SPWebApplication;
                if (webApplication == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.zm(33437), WebApplicationId));
                }
                LogHelper.LogInfo(StringTable.zm(33505), new object[] { webApplication.Name });
                LogHelper.LogInfo(StringTable.zm(33498), new object[] { webApplication.ContentDatabases.Count });
                foreach (SPContentDatabase contentDatabase in webApplication.ContentDatabases)
                {
                    LogHelper.LogInfo(StringTable.zm(33340), new object[] { contentDatabase.Sites.Count, contentDatabase.Name });
                    foreach (SPSite site in contentDatabase.Sites)
                    {
                        try
                        {
                            // The RootSite is built before the null check; a null entry is logged
                            // and skipped, and the finally block still runs for it but has nothing
                            // to dispose.
                            RootSite rootSite = new RootSite();
                            if (site == null)
                            {
                                LogHelper.LogInfo(StringTable.zm(33280), new object[0]);
                                continue;
                            }
                            try
                            {
                                // If any property read in this block fails, Id becomes
                                // Constants.BadItemId and Title a placeholder, but the entry is
                                // still added below, while RootSiteId keeps the real site.ID.
                                rootSite.Id = site.ID;
                                rootSite.Title = site.RootWeb.Title;
                                string language = site.RootWeb.Properties[StringTable.zm(33346)];
                                // When the separator is present, only the part before its first
                                // occurrence is kept as the language code; an absent property
                                // leaves it null.
                                if (language != null && language.Contains(StringTable.zm(19099)))
                                {
                                    rootSite.DefaultLanguagecode = language.Substring(0, language.IndexOf(StringTable.zm(19099)));
                                }
                                else
                                {
                                    rootSite.DefaultLanguagecode = language;
                                }
                                // The web opened here is disposed as soon as its locale's LCID has
                                // been copied.
                                using (SPWeb web = site.OpenWeb())
                                {
                                    rootSite.LCID = web.Locale.LCID;
                                }
                            }
                            catch (Exception ex)
                            {
                                rootSite.Id = Constants.BadItemId;
                                rootSite.Title = StringTable.zm(33214);
                                LogHelper.LogInfo(StringTable.zm(33192), new object[] { site.Url, ex });
                            }
                            // These assignments lie outside the inner try, so they run on both the
                            // success and fallback paths; an exception here has no catch and ends
                            // the whole collection after the finally block disposes the site.
                            rootSite.Url = site.Url;
                            rootSite.RootSiteId = site.ID;
                            // The content database's Id GUID is stored as text, not its Name.
                            rootSite.SiteDbName = contentDatabase.Id.ToString();
                            rootSite.VirtualServerID = webApplication.Id;
                            RootSites.Add(rootSite);
                        }
                        finally
                        {
                            if (site != null)
                            {
                                // Every non-null SPSite from the enumeration is disposed here,
                                // whether it was added or not.
                                site.Dispose();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the arguments for a new site collection; the caller fills the fields first, and
        /// CreateSite stores the result in CreatedSite.
        /// </summary>
        private sealed class DeployContext
        {
            public SPSite CreatedSite;
            public string SiteTitle;
            public string SiteDescription;
            public int SiteLcid;
            public string OwnerLogin;
            public string OwnerName;
            public string OwnerEmail;
            public SPWebApplication WebApplication;
            public Uri SiteUrl;
            public string WebTemplate;

            internal void CreateSite()
            {
                // SiteLcid is cast to uint, so in an unchecked context a negative value wraps,
                // e.g. -1 becomes 4294967295.
                CreatedSite = WebApplication.Sites.Add(SiteUrl.ToString(), SiteTitle, SiteDescription, (uint)SiteLcid, WebTemplate, OwnerLogin, OwnerName, OwnerEmail);
            }
        }

        /// <summary>
        /// Caller sets WebDefinition and Request before ProvisionWeb; if a step fails after the web
        /// exists, the web is deleted and the exception is rethrown.
        /// </summary>
        private sealed class CreateWebContext
        {
            public TSPWeb WebDefinition;
            public bool WebCreated;
            public string WebTemplateName;
            public CreateWebRequest Request;
            public SPWeb CreatedWeb;

            internal void ProvisionWeb()
            {
                // new Uri throws for a relative or malformed WebDefinition.Url before any site is
                // opened.
                Uri webUri = new Uri(WebDefinition.Url);
                using (SPSite site = SharePointUtils.OpenSite(WebDefinition.Url))
                {
                    // The site URL with the StringTable.zm(28349) value appended is the base, so
                    // relativeUrl is the web's path below the site collection.
                    Uri siteUri = new Uri(site.Url + StringTable.zm(28349));
                    string relativeUrl = siteUri.MakeRelativeUri(webUri).ToString();
                    List<string> existingWebs = new List<string>(site.AllWebs.Names);
                    // Names are compared ignoring case; a match throws DeploymentException before
                    // anything is created.
                    if (existingWebs.BinarySearch(relativeUrl, StringComparer.InvariantCultureIgnoreCase) >= 0)
                    {
                        throw new DeploymentException(StringTable.zm(33167), new object[] { relativeUrl, WebDefinition.Url });
                    }

                    string webUrl = SharePointUtils.GetWebRelativeUrl(WebDefinition.Url);
                    // Reset so that the rollback below deletes only a web that AllWebs.Add
                    // actually created.
                    WebCreated = false;
                    LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(33244), new object[] { webUrl, site.Url });
                    string featureTemplate = null;
                    WebTemplateName = Request.WebTemplate;
                    // A feature-based template is built only when a feature id is given and '#'
                    // appears after position 0, e.g. "STS#1" has '#' at index 3 and yields the
                    // prefix "STS"; a missing '#' (-1) or a leading one (0) leaves featureTemplate
                    // null. Request.WebTemplate is overwritten, while WebTemplateName keeps the
                    // original value.
                    if (!string.IsNullOrEmpty(Request.WebTemplateFeatureId))
                    {
                        int hashIndex = WebTemplateName.IndexOf('#');
                        if (hashIndex > 0)
                        {
                            featureTemplate = StringTable.zm(47481) + Request.WebTemplateFeatureId + StringTable.zm(33056) + WebTemplateName.Substring(0, hashIndex);
                            Request.WebTemplate = featureTemplate;
                        }
                    }

                    // Empty titles and descriptions become null, others are trimmed; with a null
                    // featureTemplate the web is created without a template, which is applied
                    // below. CreatedWeb and newWeb are the same object, disposed when the using
                    // ends.
                    using (SPWeb newWeb = CreatedWeb = site.AllWebs.Add(
                        webUrl,
                        string.IsNullOrEmpty(WebDefinition.Title) ? null : WebDefinition.Title.Trim(),
                        string.IsNullOrEmpty(WebDefinition.Description) ? null : WebDefinition.Description.Trim(),
                        WebDefinition.Language,
                        featureTemplate,
                        WebDefinition.HasUniqueRoleAssignments,
                        false))
                    {
                        // From here on, step records the current stage so the catch can log where
                        // the failure happened.
                        WebCreated = true;
                        LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(33069), new object[0]);
                        string step = StringTable.zm(33120);
                        try
                        {
                            bool wasActive;
                            // Templates starting with the StringTable.zm(33115) value get
                            // publishing infrastructure activated on the site collection before
                            // the template is applied; wasActive is not used.
                            if (Request.WebTemplate.StartsWith(StringTable.zm(33115)))
                            {
                                LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(33088), new object[] { site.Url });
                                SharePointUtils.TryActivateSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out wasActive);
                            }
                            // Only a web created without a template has one applied here, since
                            // AllWebs.Add already applied a feature-based template.
                            if (featureTemplate == null)
                            {
                                try
                                {
                                    CreatedWeb.ApplyWebTemplate(Request.WebTemplate);
                                }
                                catch (SPException ex)
                                {
                                    // For this error code, publishing infrastructure is activated
                                    // on the site collection and the apply is retried once. Any
                                    // other SPException is logged and rethrown.
                                    if (ex.ErrorCode == -2146232832)
                                    {
                                        LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(33088), new object[] { site.Url });
                                        SharePointUtils.TryActivateSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out wasActive);
                                        CreatedWeb.ApplyWebTemplate(Request.WebTemplate);
                                    }
                                    else
                                    {
                                        LogHelper.LogAtLevel(LogLevel.Warning, StringTable.zm(32906), new object[] { Request.WebTemplate, site.Url, ex });
                                        throw;
                                    }
                                }
                            }
                            // When the resulting template matches either of two values, the wiki
                            // home page feature is activated on the new web.
                            if (CreatedWeb.WebTemplate.Equals(StringTable.zm(32990)) || CreatedWeb.WebTemplate.Equals(StringTable.zm(32960)))
                            {
                                LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(32818), new object[] { CreatedWeb.Url });
                                SharePointUtils.TryActivateWebFeature(CreatedWeb, Constants.WikiPageHomePageFeatureId, out wasActive);
                            }

                            // The web is disposed and reopened by URL; CreatedWeb is reassigned,
                            // so every later step and the rollback work on the reopened object.
                            CreatedWeb.Dispose();
                            using (SPWeb openedWeb = CreatedWeb = site.OpenWeb(webUrl))
                            {
                                step = StringTable.zm(32768);
                                if (WebDefinition.HasUniqueRoleDefinitions)
                                {
                                    LogHelper.LogInfo(StringTable.zm(32892), new object[0]);
                                    CreatedWeb.RoleDefinitions.BreakInheritance(true, true);
                                }

                                step = StringTable.zm(32839);
                                string propertyValue;
                                // The property is copied only when the bag exists, holds the key
                                // and has a non-null value; an Add that throws, e.g. on an
                                // existing key, reaches the rollback below.
                                if (WebDefinition.PropertyBag != null && WebDefinition.PropertyBag.TryGetValue(StringTable.zm(27824), out propertyValue))
                                {
                                    LogHelper.LogInfo(StringTable.zm(34738), new object[0]);
                                    if (propertyValue != null)
                                    {
                                        LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(34732), new object[] { propertyValue });
                                        CreatedWeb.Properties.Add(StringTable.zm(27824), propertyValue);
                                        CreatedWeb.Properties.Update();
                                    }
                                }

                                step = StringTable.zm(34800);
                                // The shared-navigation flag is stored by the CreatedWeb.Update
                                // call further down.
                                CreatedWeb.Navigation.UseShared = Request.SharedNavigation;
                                SPWeb parentWeb = null;
                                // The parent web, which is null for a root web, is disposed in the
                                // finally whatever happens in between.
                                try
                                {
                                    parentWeb = CreatedWeb.ParentWeb;
                                    if (Request.SourceSiteCustomMetaData != null)
                                    {
                                        LogHelper.LogInfo(StringTable.zm(34756), new object[] { CreatedWeb.Title });
                                    }
                                    else
                                    {
                                        LogHelper.LogInfo(StringTable.zm(34589), new object[] { CreatedWeb.Title, Request.SourceSiteCustomMetaData });
                                    }
                                    // Top navigation is changed only when requested, when a parent
                                    // exists and is not a publishing web, and when either no
                                    // top-navigation update was requested or no source metadata
                                    // was given; any failure is logged and ignored.
                                    if (Request.OnTopNav && parentWeb != null && !IsPublishingWeb(parentWeb)
                                        && (!Request.UpdateSiteTopNavigation || Request.SourceSiteCustomMetaData == null))
                                    {
                                        LogHelper.LogInfo(StringTable.zm(34665), new object[] { CreatedWeb.Title, parentWeb.Title });
                                        try
                                        {
                                            AddToParentTopNavigationBar(CreatedWeb);
                                        }
                                        catch
                                        {
                                            LogHelper.LogInfo(StringTable.zm(34559), new object[] { CreatedWeb.Title, parentWeb.Title });
                                        }
                                    }
                                    // Quick launch is skipped for publishing definitions; only
                                    // FileNotFoundException is swallowed here, and other
                                    // exceptions reach the rollback.
                                    if (Request.OnQuickLaunch && !WebDefinition.IsPublishingInfraStructureFeatureActivated && !WebDefinition.IsPublishingActivated)
                                    {
                                        LogHelper.LogInfo(StringTable.zm(34404), new object[] { CreatedWeb.Title, parentWeb.Title });
                                        try
                                        {
                                            SharePointUtils.AddToQuickLaunch(CreatedWeb);
                                        }
                                        catch (FileNotFoundException ex)
                                        {
                                            LogHelper.LogInfo(StringTable.zm(34236), new object[] { ex });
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

                                // Regional settings are applied before Update, so one Update
                                // persists them together with the navigation setting.
                                if (Request.SourceSiteCustomMetaData != null)
                                {
                                    SharePointUtils.ApplyRegionalSettings(CreatedWeb, Request.SourceSiteCustomMetaData);
                                }
                                CreatedWeb.Update();
                                // Meeting workspace processing runs only when the source metadata
                                // carries a meeting series collection.
                                if (Request.SourceSiteCustomMetaData != null && Request.SourceSiteCustomMetaData.MeetingSeriesCollection != null)
                                {
                                    step = StringTable.zm(34295);
                                    SharePointLookups.ProcessMeetingWorkspace(Request.SourceSiteCustomMetaData.MeetingSeriesCollection, CreatedWeb);
                                }

                                // Publishing needs the site-level infrastructure feature, then the
                                // web-level feature when IsPublishingActivated; a false result or
                                // an inactive feature is only logged.
                                if (WebDefinition.IsPublishingInfraStructureFeatureActivated || WebDefinition.IsPublishingActivated)
                                {
                                    LogHelper.LogInfo(StringTable.zm(34281), new object[] { CreatedWeb.Url });
                                    bool activated;
                                    if (SharePointUtils.TryActivateSiteFeature(CreatedWeb.Site, Constants.PublishingInfraStructureFeatureId, out activated))
                                    {
                                        if (!activated)
                                        {
                                            LogHelper.LogInfo(StringTable.zm(34055), new object[0]);
                                        }
                                    }
                                    else
                                    {
                                        LogHelper.LogInfo(StringTable.zm(33968), new object[0]);
                                    }
                                    if (WebDefinition.IsPublishingActivated)
                                    {
                                        LogHelper.LogInfo(StringTable.zm(34028), new object[] { CreatedWeb.Url });
                                        if (SharePointUtils.TryActivateWebFeature(CreatedWeb, Constants.PublishingFeatureId, out activated))
                                        {
                                            if (!activated)
                                            {
                                                LogHelper.LogInfo(StringTable.zm(33833), new object[0]);
                                            }
                                        }
                                        else
                                        {
                                            LogHelper.LogInfo(StringTable.zm(33873), new object[0]);
                                        }
                                    }
                                }

                                // Navigation and welcome-page failures are logged and swallowed,
                                // so the web is kept even if these last steps fail.
                                try
                                {
                                    ConfigurePublishingNavigation(WebDefinition.IncludeSubSiteNavigation, WebDefinition.IncludePageNavigation, CreatedWeb, WebDefinition.Title);
                                }
                                catch (FileNotFoundException ex)
                                {
                                    LogHelper.LogInfo(StringTable.zm(6104), new object[] { ex });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogInfo(StringTable.zm(5906), new object[] { ex });
                                }
                                try
                                {
                                    SetWelcomePage(CreatedWeb);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogInfo(StringTable.zm(5998), new object[] { CreatedWeb.Url, ex });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rollback: the web is deleted only if it was created, a failed delete
                            // is logged with the URL and stage, and the original exception is
                            // rethrown with its stack trace intact.
                            LogHelper.LogInfo(StringTable.zm(35740), new object[] { step, ex });
                            try
                            {
                                LogHelper.LogInfo(StringTable.zm(35832), new object[0]);
                                if (WebCreated)
                                {
                                    CreatedWeb.Delete();
                                }
                            }
                            catch (Exception deleteEx)
                            {
                                LogHelper.LogInfo(StringTable.zm(35777), new object[] { webUrl, step, deleteEx });
                            }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The delegate types below fix parameter lists and return types only; CreateWebHandler
        /// maps a CreateWebRequest to a CreateWebResponse.
        /// </summary>
        private delegate bool SiteSettingsWorker(string id, string scope, string siteUrl, bool isLegacy);

        private delegate string CreateSiteWorker(LicenseActionDetails actionDetails, string listTitle, string listDescription, string templateName, int lcid, SourceSiteCustomMetaData sourceSiteCustomMetaData, string sourcedOn, string SourceId, string sharePointProtocol, string sourceListGuid, string targetWebUrl, string targetListGuid, string targetSiteGuid, string targetSiteId, Dictionary<string, string> listProperty, bool includeInQuickLaunch, bool hasUniqueRoleAssignments, bool breakRoleInheritance, bool treatAsCopy);

        private delegate CreateWebResponse CreateWebHandler(CreateWebRequest webRequest);

        private delegate Guid CreateListWorker(string name, string url, string userName);

        private delegate bool ListUpdateWorker(string url);

        private delegate void ApplyGroupAssociationDelegate(string arg, int wait, int wait2);

        private delegate void ApplyGroupCreationDelegate(string arg, int wait);

        private delegate void ReplaceSubkeyCallback(string arg1, string arg2, string arg3, Guid g, SourceXmlGenerator sxg);

        private delegate void GuidActionHandler(string arg1, Guid g);

        private delegate void PropertyRemovalDelegate(string arg1, string arg2);

        private delegate void ClearPropertyBagDelegate(string arg);

        private delegate bool UpdateViewsDelegate(string contextWebServerRelativeUrl, Guid listId, SPHandlerViewCollection views, ListHandleViews listHandle);

        private delegate string AddListDelegate(LicenseActionDetails actionDetails, string assetLibraryGuid, string requestFiles, string spWebUrl, int maxPicThumbnailHeight, bool isLastSignedIn);

        private delegate string AddListFromFeatureDelegate(LicenseActionDetails actionDetails, string assetLibraryGuid, string requestFiles, Guid userId, int maxPicThumbnailHeight, bool isLastSignedIn);

		private delegate void ListUpdateCallback(SPWeb web, SPList splist, String outputPath, XmlTextWriter dataViewWebPart);
    }
}
