/*
 * Provides worker types for RemoteDeployerService, along with a set of private delegate
 * signatures. Each worker keeps its inputs and results in public fields. The caller fills the
 * fields, calls the one worker method, then reads the results back. VirtualServerCollector turns
 * every web application in the farm's content service into a VirtualServer record.
 * RootSiteCollector lists every site collection in each content database of one web application.
 * DeployState creates a site collection from the values it holds. CreateWebState creates a subweb,
 * applies its template, features, navigation and metadata, and deletes the web again if a later
 * step fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Security.Policy;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Linq;
using System.Diagnostics;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Publishing.Fields;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Meetings;
using Microsoft.Office.DocumentManagement.DocumentSets;
using SPWebPartCollection = Microsoft.SharePoint.WebPartPages.SPWebPartCollection;
using SPFieldLink = Microsoft.SharePoint.SPFieldLink;
using Talnelio.Common;
using Talnelio.Common.SPOMigrationClasses;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Native;
using Talnelio.Common.SPS2007Native.SPS2007Interop;
using Talnelio.Common.SPS2013Util;
using Talnelio.Common.SPS2013Native;
using Talnelio.Common.WSS3_0.SDC;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.ContentClassCreator;
using PublishingWeb = Microsoft.SharePoint.Publishing.PublishingWeb;
using Talnelio.Common.STP2010Handler;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPSSourceCalls;
using Talnelio.Common.SPSSourceCalls.SDC;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IDisposable, IRedirectorServiceProxy
    {
        /// <summary>
        /// Delegate types whose signatures fix how the bound methods are called; any method bound
        /// to one of them must match its parameter order and types exactly.
        /// </summary>
        private delegate bool SiteCheckHandler( string prefix, string webAppUrl, string managerString, bool setTmanager );
        /// <summary>
        /// Takes nineteen positional parameters, several of them strings in a row, so a method
        /// bound to it must keep this exact order or values land in the wrong slots.
        /// </summary>
        private delegate string LicenseActionHandler(
            LicenseActionDetails sessionId,
            string url,
            string y,
            string file,
            int dms,
            SourceSiteCustomMetaData oSiteCustomMetaData,
            string userName,
            string userPassword,
            string managedPath,
            string computerName,
            string OverrideDbServer,
            string OverrideServer,
            string logonAccount,
            string logonAccountPassword,
            Dictionary<string, string> dCredentials,
            bool deepSelect,
            bool remap,
            bool notifyOwners,
            bool isPublish);

        private delegate CreateWebResponse CreateWebDelegate(CreateWebRequest request);

        private delegate Guid CreateListDelegate( string url1, string user, string password );
        private delegate bool StringCheckHandler( string url );
        private delegate void IntRangeHandler( string webAppUrl, int serviceId, int transactionTimeout);
        private delegate void ProgressHandler( string url, int serviceId);
        private delegate void SubkeyReplacementDelegate(
            string url, string username, string password, Guid webAppid, CalneNia.SourceXmlGenerator xGen);
        private delegate void GuidNotifier( string webAppUrl, Guid webAppId );
        private delegate void KeyRemovalDelegate( string siteUrl, string username );
        private delegate void ClearPropertyBagDelegate( string url );
        private delegate bool UpdateListViewsDelegate( string url, Guid listId, SPHandlerViewCollection apH, ListHandleViews lh );
        /// <summary>
        /// Same leading parameters as LicenseActionHandler, but it stops after the file, dms and
        /// publish flag.
        /// </summary>
        private delegate string AddListDelegate(
            LicenseActionDetails sessionId,
            string url,
            string y,
            string file,
            int dms,
            bool IsPublish);
        /// <summary>
        /// Differs from AddListDelegate only in taking a site collection Guid in place of a file
        /// string.
        /// </summary>
        private delegate string AddListFromFeatureDelegate(
            LicenseActionDetails sessionId,
            string url,
            string y,
            Guid siteCollectionId,
            int dms,
            bool IsPublish);

        private delegate void ListXmlWriterHandler(
            SPWeb destWeb, SPList docList, string sourceThemeUrl, System.Xml.XmlTextWriter swXmlWebProperties);

        private sealed partial class VirtualServerCollector
        {

            /// <summary>
            /// Appends one VirtualServer to Servers for each web application that can be read
            /// fully. A web application that throws at any step is logged and skipped, and the loop
            /// goes on with the next one.
            /// </summary>
            internal void LoadVirtualServers()
            {
                // These locals are declared once and overwritten on every pass, so no value
                // carries from one web application into the next.
                VirtualServer vh = default(VirtualServer);
                List<Prefix> cW = default(List<Prefix>);
                string[] addAlt = default(string[]);
                int ci = default(int);
                string nodeName = default(string);
                string strLog = "Start XML GetVirtualServers for {0}";
                object[] array = new object[] { System.Security.Principal.WindowsIdentity.GetCurrent().Name };
                LogHelper.LogInfo(strLog, array);
                string strLog2 = "Catched Unhandled Exception: ";
                object[] array2 = new object[0];
                LogHelper.LogInfo(strLog2, array2);
                // Reads every web application known to the local content service; their count is
                // logged before the loop.
                SPWebApplicationCollection allWebApplications = SPWebService.ContentService.WebApplications;
                LogHelper.LogInfo("SPWebApplicationCollection.Count:{0}", new object[] { allWebApplications.Count });
                foreach (SPWebApplication webApp in allWebApplications)
                {
                    string responseUrl = "";
                    string webAppName = "";
                    try
                    {
                        webAppName = webApp.Name;
                        // The recorded URL is the response URL of the Default zone.
                        responseUrl = webApp.AlternateUrls.GetResponseUrl(SPUrlZone.Default, true).Uri.ToString();
                        LogHelper.LogInfo(StringTable.zm(51728), new object[] { webAppName, responseUrl });
                        vh = new VirtualServer(webApp.Id, responseUrl, webAppName);
                        cW = new List<Prefix>(webApp.Prefixes.Count);
                        foreach (SPPrefix spprefix in webApp.Prefixes)
                        {
                            // Trims the characters in StringSplits.Slash from both ends, then puts
                            // back exactly one leading slash. Given a slash set, "sites/" becomes
                            // "/sites" and an empty root prefix becomes "/".
                            nodeName = "/" + spprefix.Name.Trim(StringSplits.Slash);
                            // Only wildcard prefixes with a real path get a trailing slash, so
                            // "/sites" becomes "/sites/" while the root "/" (length 1) stays as it
                            // is.
                            if (spprefix.PrefixType == SPPrefixType.WildcardInclusion && nodeName.Length > 1)
                            {
                                nodeName += "/";
                            }
                            cW.Add(new Prefix
                            {
                                Name = nodeName,
                                PrefixType = spprefix.PrefixType
                            });
                        }
                        vh.IncludedPaths = cW.ToArray();
                        // MaximumFileSize is in megabytes; multiplying by 1024L turns it into
                        // bytes as a long, so 50 gives 52,428,800, and large values cannot
                        // overflow int.
                        vh.MaxFilePostSize = webApp.MaximumFileSize * 1024L * 1024L;
                        vh.SiteCount = webApp.Sites.Count;
                        vh.BlockedFileExtensions = new List<string>(webApp.BlockedFileExtensions).ToArray();
                        // The array is sized from the alternate URL count and filled in
                        // enumeration order, with ci as the running index.
                        addAlt = new string[webApp.AlternateUrls.Count];
                        ci = 0;
                        foreach (SPAlternateUrl alt in webApp.AlternateUrls)
                        {
                            addAlt[ci] = alt.Uri.ToString();
                            ci++;
                        }
                        vh.AlternateUrls = addAlt;
                        // The record is added only after all its fields are set, so a web
                        // application that fails part way leaves nothing in Servers.
                        Servers.Add(vh);
                    }
                    catch (Exception ex2)
                    {
                        // Catches per web application, so one broken web application does not stop
                        // the others from being collected.
                        LogHelper.LogInfo("Caught Unhandled Exception on {0} URL: {1} : {2}", new object[] { webAppName, responseUrl, ex2 });
                    }
                }
            }
        }

        /// <summary>
        /// The caller must set WebApplicationId and give RootSites a non-null list before calling
        /// LoadRootSites; results are appended to that list.
        /// </summary>
        private sealed class RootSiteCollector
        {

            public Guid WebApplicationId;

            public List<RootSite> RootSites;

            /// <summary>
            /// Walks every content database of the web application and each site collection inside
            /// it, adding one RootSite per site collection.
            /// </summary>
            internal void LoadRootSites()
            {
                string defaultLCID = default(string);
                LogHelper.LogInfo("Get SiteCollections for Web Application {0}", new object[] { WebApplicationId });
                // GetObject yields null when the Guid does not resolve to a web application, and
                // the method then stops with an exception before touching RootSites.
                SPWebApplication webApp = SPFarm.Local.GetObject(WebApplicationId) as SPWebApplication;
                if (webApp == null)
                {
                    throw new NullReferenceException("Virtual Server is null.");
                }
                LogHelper.LogInfo("Ending Web Application object from Guid:{0}", new object[] { webApp.Name });
                LogHelper.LogInfo("Sites Count for WebApp:{0}", new object[] { webApp.ContentDatabases.Count });
                foreach (SPContentDatabase contectD in webApp.ContentDatabases)
                {
                    LogHelper.LogInfo("Sites Count for WebApp:{0} ContentDB name:{1}", new object[] { contectD.Sites.Count, contectD.Name });
                    foreach (SPSite site in contectD.Sites)
                    {
                        try
                        {
                            // The RootSite is created before the null check; a null site is logged
                            // and skipped, and the finally below still runs.
                            RootSite rs = new RootSite();
                            if (site == null)
                            {
                                LogHelper.LogInfo("Site in Content DB is null", new object[0]);
                                continue;
                            }
                            // If reading the root web fails, the record is still added. It gets
                            // Constants.BadItemId and a placeholder title, while Url, RootSiteId,
                            // SiteDbName and VirtualServerID are still filled from the site and
                            // database.
                            try
                            {
                                rs.Id = site.ID;
                                rs.Title = site.RootWeb.Title;
                                // vti_languages may list several codes; only the part before the
                                // first comma is kept, so "1033,1031" gives "1033". A value with
                                // no comma, or null, is stored unchanged.
                                defaultLCID = site.RootWeb.Properties["vti_languages"];
                                if (defaultLCID != null && defaultLCID.Contains(","))
                                {
                                    rs.DefaultLanguagecode = defaultLCID.Substring(0, defaultLCID.IndexOf(","));
                                }
                                else
                                {
                                    rs.DefaultLanguagecode = defaultLCID;
                                }
                                // The root web is opened only to read its locale LCID and is
                                // disposed right away.
                                using (SPWeb rootWeb = site.OpenWeb())
                                {
                                    rs.LCID = rootWeb.Locale.LCID;
                                }
                            }
                            catch (Exception ex)
                            {
                                rs.Id = Constants.BadItemId;
                                rs.Title = "Exception reading Title";
                                LogHelper.LogInfo("[GetRootSites] Exception reading site (WEB APP ID) title (WEB URL){0}", new object[] { site.Url, ex });
                            }
                            rs.Url = site.Url;
                            // RootSiteId always holds the real site ID, even when Id was replaced
                            // by Constants.BadItemId above.
                            rs.RootSiteId = site.ID;
                            RootSite rootSite = rs;
                            Guid id = contectD.Id;
                            // SiteDbName holds the content database Guid as a string, not the
                            // database name.
                            rootSite.SiteDbName = id.ToString();
                            rs.VirtualServerID = webApp.Id;
                            RootSites.Add(rs);
                        }
                        finally
                        {
                            ((IDisposable)site)?.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the arguments for creating one site collection; WebApplication and SiteUrl must be
        /// set before CreateSite is called.
        /// </summary>
        private sealed class DeployState
        {

            public SPSite CreatedSite;

            public string Title;

            public string Description;

            public int Lcid;

            public string OwnerLogin;

            public string OwnerName;

            public string OwnerEmail;

            public SPWebApplication WebApplication;

            public Uri SiteUrl;

            public string Template;

            /// <summary>
            /// The new SPSite is left in CreatedSite and is not disposed here, so whoever reads
            /// CreatedSite holds it. Lcid is cast to uint, so it is expected as a positive code
            /// such as 1033.
            /// </summary>
            internal void CreateSite()
            {
                CreatedSite = WebApplication.Sites.Add(SiteUrl.ToString(), Title, Description, (uint)Lcid, Template, OwnerLogin, OwnerName, OwnerEmail);
            }
        }

        /// <summary>
        /// The caller sets WebDefinition and Request before calling CreateWeb2. Afterwards
        /// WebCreated tells whether the web was added, and TemplateName keeps the template name the
        /// request held on entry.
        /// </summary>
        private sealed class CreateWebState
        {

            public TSPWeb WebDefinition;

            public bool WebCreated;

            public string TemplateName;

            public CreateWebRequest Request;

            public SPWeb NewWeb;

            /// <summary>
            /// Creates the subweb named by WebDefinition.Url inside the site collection that
            /// contains it. If any step after creation fails outside the caught navigation, welcome
            /// page and quick launch calls, the new web is deleted and the exception is rethrown.
            /// </summary>
            internal void CreateWeb2()
            {
                string webTemplate = default(string);
                Uri uri = new Uri(WebDefinition.Url);
                using (SPSite sPSite = SharePointHelper.OpenSite(WebDefinition.Url))
                {
                    Uri baseUri = new Uri(sPSite.Url + "/");
                    string text = baseUri.MakeRelativeUri(uri).ToString();
                    List<string> list = new List<string>(sPSite.AllWebs.Names);
                    // A match with an existing subweb name, ignoring case, throws
                    // DeployerException before anything is created.
                    if (list.BinarySearch(text, StringComparer.InvariantCultureIgnoreCase) >= 0)
                    {
                        throw new DeployerException("Site url: \"{0}\" identical to existing url of a subweb of rootsite {1}.", new object[] { text, WebDefinition.Url });
                    }
                    // The server-relative path is used both to add the web and, later, to open it
                    // again.
                    string webName = SharePointHelper.GetServerRelativePath(WebDefinition.Url);
                    // WebCreated decides whether the failure handler deletes the web, so it stays
                    // false until AllWebs.Add has returned.
                    WebCreated = false;
                    LogHelper.LogWithLevel(LogLevel.Debug, "SourceUrl={0} RootSiteUrl{1}.", new object[] { webName, sPSite.Url });
                    webTemplate = null;
                    TemplateName = Request.WebTemplate;
                    // When a template feature id is given and the template has a '#' after its
                    // first character, it is rewritten as "WEBFID#<feature id>#<part before '#'>".
                    // For example, "STS#1" with feature id "abc" becomes "WEBFID#abc#STS". That
                    // value is passed to AllWebs.Add and also written back into
                    // Request.WebTemplate. Otherwise webTemplate stays null, and the template is
                    // applied after creation.
                    if (!string.IsNullOrEmpty(Request.WebTemplateFeatureId))
                    {
                        int num5 = TemplateName.IndexOf('#');
                        if (num5 > 0)
                        {
                            webTemplate = "WEBFID#" + Request.WebTemplateFeatureId + "#" + TemplateName.Substring(0, num5);
                            Request.WebTemplate = webTemplate;
                        }
                    }
                    // Empty title or description is passed as null, and non-empty ones are
                    // trimmed. The template may be null, the unique-permissions flag comes from
                    // the definition, and false means an existing folder at that path is not
                    // converted.
                    NewWeb = sPSite.AllWebs.Add(webName, (!string.IsNullOrEmpty(WebDefinition.Title)) ? WebDefinition.Title.Trim() : null, (!string.IsNullOrEmpty(WebDefinition.Description)) ? WebDefinition.Description.Trim() : null, WebDefinition.Language, webTemplate, WebDefinition.HasUniqueRoleAssignments, false);
                    using (SPWeb web = NewWeb)
                    {
                        // From here on, a failure in the try block below leads to deleting the new
                        // web.
                        WebCreated = true;
                        LogHelper.LogWithLevel(LogLevel.Debug, "Source develpoment mode.", new object[0]);
                        // webCreationLog records the current stage, and the failure handler writes
                        // it to the log.
                        string webCreationLog = "Check if IsPublishingSite";
                        try
                        {
                            // For CMSPUBLISHING templates, site-level publishing infrastructure is
                            // activated before the template is applied. A request rewritten to
                            // WEBFID above no longer starts with this text.
                            if (Request.WebTemplate.StartsWith("CMSPUBLISHING"))
                            {
                                LogHelper.LogWithLevel(LogLevel.Debug, "Enabling PreservingProperties {0}", new object[] { sPSite.Url });
                                SharePointHelper.TryActivateSiteFeature(sPSite, Constants.PublishingInfraStructureFeatureId, out bool flag2);
                            }
                            // Applies the template only when it was not given to AllWebs.Add; the
                            // template was either passed there or is applied here, never both.
                            if (webTemplate == null)
                            {
                                try
                                {
                                    NewWeb.ApplyWebTemplate(Request.WebTemplate);
                                }
                                catch (SPException ex)
                                {
                                    // This error code is handled by activating publishing
                                    // infrastructure and retrying once; any other template error
                                    // is logged and rethrown.
                                    if (ex.ErrorCode == -2146232832)
                                    {
                                        LogHelper.LogWithLevel(LogLevel.Debug, "Enabling PreservingProperties {0}", new object[] { sPSite.Url });
                                        SharePointHelper.TryActivateSiteFeature(sPSite, Constants.PublishingInfraStructureFeatureId, out bool flag3);
                                        NewWeb.ApplyWebTemplate(Request.WebTemplate);
                                    }
                                    else
                                    {
                                        LogHelper.LogWithLevel(LogLevel.Warning, "Could not use site template {0} for web {1}, error {2}", new object[] { Request.WebTemplate, sPSite.Url, ex });
                                        throw;
                                    }
                                }
                            }
                            // Meeting workspace templates also get the wiki home page feature
                            // activated; the result flag is not used.
                            if (NewWeb.WebTemplate.Equals("MPS") || NewWeb.WebTemplate.Equals("Meeting"))
                            {
                                LogHelper.LogWithLevel(LogLevel.Debug, "Enabling WikiPageHomePageFeature for {0}", new object[] { NewWeb.Url });
                                SharePointHelper.TryActivateWebFeature(NewWeb, Constants.WikiPageHomePageFeatureId, out bool flag4);
                            }
                            // The first SPWeb is disposed and replaced by one opened again by
                            // server-relative path. All later steps use this second object, which
                            // the inner using disposes.
                            NewWeb.Dispose();
                            SPWeb sPWeb2 = NewWeb = sPSite.OpenWeb(webName);
                            using (SPWeb web2 = sPWeb2)
                            {
                                webCreationLog = "Set Role Definitions and Inheritance";
                                // BreakInheritance(true, true) copies the parent's role
                                // definitions and keeps the role assignments before the web gets
                                // its own.
                                if (WebDefinition.HasUniqueRoleDefinitions)
                                {
                                    LogHelper.LogInfo("Break Role Definition Inheritance", new object[0]);
                                    NewWeb.RoleDefinitions.BreakInheritance(true, true);
                                }
                                webCreationLog = "Save property on PropertyBag";
                                // Only the __localizedWelcomePage entry is copied from the
                                // definition's property bag. Properties.Add raises an error if the
                                // key already exists, which would send the method into the failure
                                // handler.
                                if (WebDefinition.PropertyBag != null && WebDefinition.PropertyBag.TryGetValue("__localizedWelcomePage", out string value))
                                {
                                    LogHelper.LogInfo("Setting local welcome page properties", new object[0]);
                                    if (value != null)
                                    {
                                        LogHelper.LogWithLevel(LogLevel.Debug, "adding property {0}", new object[] { value });
                                        NewWeb.Properties.Add("__localizedWelcomePage", value);
                                        NewWeb.Properties.Update();
                                    }
                                }
                                webCreationLog = "Update Site Metadata";
                                NewWeb.Navigation.UseShared = Request.SharedNavigation;
                                SPWeb sPWeb3 = null;
                                try
                                {
                                    // The parent web is disposed in the finally below, whichever
                                    // branch runs.
                                    sPWeb3 = NewWeb.ParentWeb;
                                    if (Request.SourceSiteCustomMetaData != null)
                                    {
                                        LogHelper.LogInfo("[CreateRemoteWeb][{0}] updating site with list of custom statistics using Source Site Metadata", new object[] { NewWeb.Title });
                                    }
                                    else
                                    {
                                        LogHelper.LogInfo("[CreateRemoteWeb][{0}] updating site with list of custom statistics using TopSiteNav:{1}", new object[] { NewWeb.Title, Request.SourceSiteCustomMetaData });
                                    }
                                    // The web is added to the parent's top bar only when all of
                                    // these hold: OnTopNav is set, a parent exists, the parent is
                                    // not a publishing web, and either UpdateSiteTopNavigation is
                                    // off or no source metadata was given. Any error there is
                                    // logged and ignored.
                                    if (Request.OnTopNav && sPWeb3 != null && !RemoteDeployerService.IsPublishingWeb(sPWeb3) && (!Request.UpdateSiteTopNavigation || Request.SourceSiteCustomMetaData == null))
                                    {
                                        LogHelper.LogInfo("[CreateRemoteWeb][{0}] updating site with topnav properties({1})", new object[] { NewWeb.Title, sPWeb3.Title });
                                        try
                                        {
                                            RemoteDeployerService.AddToParentTopNavigationBar(NewWeb);
                                        }
                                        catch
                                        {
                                            LogHelper.LogInfo("[CreateRemoteWeb][{0}] parent site ({1}) is publishing", new object[] { NewWeb.Title, sPWeb3.Title });
                                        }
                                    }
                                    // Quick launch is updated only when neither publishing flag is
                                    // set. Only FileNotFoundException is absorbed; other errors
                                    // reach the outer handler and delete the web.
                                    if (Request.OnQuickLaunch && !WebDefinition.IsPublishingInfraStructureFeatureActivated && !WebDefinition.IsPublishingActivated)
                                    {
                                        LogHelper.LogInfo("[CreateRemoteWeb][{0}] updating site with quicklaunch properties", new object[] { NewWeb.Title, sPWeb3.Title });
                                        try
                                        {
                                            SharePointHelper.AddToQuickLaunch(NewWeb);
                                        }
                                        catch (FileNotFoundException ex2)
                                        {
                                            LogHelper.LogInfo("Erro FileNotFoundException {0}", new object[] { ex2 });
                                        }
                                    }
                                }
                                finally
                                {
                                    ((IDisposable)sPWeb3)?.Dispose();
                                }
                                // Regional settings from the source metadata are applied before
                                // Update, so a single Update saves them together with the
                                // navigation changes.
                                if (Request.SourceSiteCustomMetaData != null)
                                {
                                    SharePointHelper.ApplyRegionalSettings(NewWeb, Request.SourceSiteCustomMetaData);
                                }
                                NewWeb.Update();
                                // Meeting series are imported only when source metadata exists and
                                // carries a series collection.
                                if (Request.SourceSiteCustomMetaData != null && Request.SourceSiteCustomMetaData.MeetingSeriesCollection != null)
                                {
                                    webCreationLog = "Apply Meeting Series";
                                    MeetingWorkspaceHelper.ImportMeetingWebs(Request.SourceSiteCustomMetaData.MeetingSeriesCollection, NewWeb);
                                }
                                // The site-level infrastructure feature is activated before the
                                // web-level publishing feature. The "Activated" message is logged
                                // only when the call returns true and its out flag is false.
                                if (WebDefinition.IsPublishingInfraStructureFeatureActivated || WebDefinition.IsPublishingActivated)
                                {
                                    LogHelper.LogInfo("RootSiteActivation Publishing Infrastructure {0}", new object[] { NewWeb.Url });
                                    if (SharePointHelper.TryActivateSiteFeature(NewWeb.Site, Constants.PublishingInfraStructureFeatureId, out var flag5))
                                    {
                                        if (!flag5)
                                        {
                                            LogHelper.LogInfo("Publishing Infrastructure Activated", new object[0]);
                                        }
                                    }
                                    else
                                    {
                                        LogHelper.LogInfo("Publishing Infrastructure Failed", new object[0]);
                                    }
                                    if (WebDefinition.IsPublishingActivated)
                                    {
                                        LogHelper.LogInfo("RootSiteActivation Publishing {0}", new object[] { NewWeb.Url });
                                        if (SharePointHelper.TryActivateWebFeature(NewWeb, Constants.PublishingFeatureId, out bool flag6))
                                        {
                                            if (!flag6)
                                            {
                                                LogHelper.LogInfo("Publishing Activated", new object[0]);
                                            }
                                        }
                                        else
                                        {
                                            LogHelper.LogInfo("Publishing Failed", new object[0]);
                                        }
                                    }
                                }
                                // Navigation and welcome page failures are logged and ignored, so
                                // they never cause the new web to be deleted.
                                try
                                {
                                    RemoteDeployerService.ApplyNavigationSettings(WebDefinition.IncludeSubSiteNavigation, WebDefinition.IncludePageNavigation, NewWeb, WebDefinition.Title);
                                }
                                catch (FileNotFoundException ex3)
                                {
                                    LogHelper.LogInfo("[CreateRemoteWeb] Failed to perform UpdateTopAndQuickLaunchNavigation for this site {0}", new object[] { ex3 });
                                }
                                catch (Exception ex4)
                                {
                                    LogHelper.LogInfo("[CreateRemoteWeb] Failed to perform UpdateTopAndQuickLaunchNavigation {0}", new object[] { ex4 });
                                }
                                try
                                {
                                    RemoteDeployerService.ApplyWelcomePage(NewWeb);
                                }
                                catch (Exception ex5)
                                {
                                    LogHelper.LogInfo("[CreateRemoteWeb]Failed to perform SetRootNavigationForSPS2007 on {0}: {1}", new object[] { NewWeb.Url, ex5 });
                                }
                            }
                        }
                        catch (Exception ex6)
                        {
                            // Logs the stage reached and the error. If the web had been added, it
                            // is deleted, and then the original exception is rethrown.
                            LogHelper.LogInfo(StringTable.zm(49888), new object[] { webCreationLog, ex6 });
                            try
                            {
                                LogHelper.LogInfo("[CreateRemoteWeb] Deleting New site after failure", new object[0]);
                                if (WebCreated)
                                {
                                    // NewWeb may be the reopened object by now, so the delete acts
                                    // on the web at webName whichever object holds it.
                                    NewWeb.Delete();
                                }
                            }
                            catch (Exception ex7)
                            {
                                // A failed delete is logged and does not replace the original
                                // exception, which the throw below rethrows.
                                LogHelper.LogInfo("[CreateRemoteWeb] Delete New site after failure caused error for web {0} resulting site:{1}?  result of delete:{2}", new object[] { webName, webCreationLog, ex7 });
                            }
                            throw;
                        }
                        return;
                    }
                }
            }
        }
    }
}
