/*
 * Nested worker classes of RemoteDeployerService that take their inputs and return their results
 * through public fields, plus a set of private delegate signatures. VirtualServerCollector turns
 * the web applications of the local content service into VirtualServer records. RootSiteCollector
 * turns the site collections in one web application's content databases into RootSite records.
 * ProvisionState adds a site collection, and CreateWebState creates a subsite, applies its
 * template and settings, and deletes it again if a later step throws. Callers set the input fields
 * first, including the output lists, which the methods append to but never create. Progress and
 * failures go to LogHelper, with messages resolved by number through StringResolver.
 */
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.ApplicationPages;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.ServicesSDC;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPS2007RH.SDC;
using Talnelio.Common.SPS2010Handler;
using Talnelio.Common.SPS2010Handler.Library;
using CalneNia;
using TalnelioSourceEnumerators = CalneNia.SourceEnumerationComponents;
using System.Text;
using System.ServiceModel;
using Talnelio.Common.SPS2007Handler;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint.DelegateControls;
using Microsoft.SharePoint.WebControls;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// The caller assigns VirtualServers before calling CollectVirtualServers. Results are
        /// appended, so calling it twice on the same list adds every web application twice.
        /// </summary>
        private sealed class VirtualServerCollector
        {
            public List<VirtualServer> VirtualServers;

            /// <summary>
            /// A VirtualServer is added only after all of its fields are read. If any read for one
            /// web application throws, that application is logged and left out, and the loop goes
            /// on with the next one.
            /// </summary>
            internal void CollectVirtualServers()
            {
                // Writes the current Windows account name into the log along with the start
                // message.
                LogHelper.WriteInfoLog(StringResolver.GetString(27534), new object[] { WindowsIdentity.GetCurrent().Name });
                LogHelper.WriteInfoLog(StringResolver.GetString(50496), new object[0]);
                SPWebApplicationCollection webApplications = SPWebService.ContentService.WebApplications;
                LogHelper.WriteInfoLog(StringResolver.GetString(50613), new object[] { webApplications.Count });

                foreach (SPWebApplication webApplication in webApplications)
                {
                    // Placeholder values so that the failure log still has a name and URL to print
                    // if reading Name or the response URL throws first.
                    string url = StringResolver.GetString(50569);
                    string name = StringResolver.GetString(50569);
                    try
                    {
                        name = webApplication.Name;
                        url = webApplication.AlternateUrls.GetResponseUrl(SPUrlZone.Default, true).Uri.ToString();
                        LogHelper.WriteInfoLog(StringResolver.GetString(50591), new object[] { name, url });

                        VirtualServer virtualServer = new VirtualServer(webApplication.Id, url, name);
                        // The list is presized to the prefix count, and the prefixes are added in
                        // enumeration order.
                        List<Prefix> prefixes = new List<Prefix>(webApplication.Prefixes.Count);
                        foreach (SPPrefix prefix in webApplication.Prefixes)
                        {
                            // Each prefix name is trimmed of the Slash split characters at both
                            // ends, and a resolved string is put in front. Wildcard inclusions
                            // also get that string appended. When the trimmed name is empty, the
                            // path is only the leading string, and the length test leaves it
                            // without a second copy if that string is a single character.
                            string prefixPath = StringResolver.GetString(12761) + prefix.Name.Trim(Talnelio.Common.StringSplits.Slash);
                            if (prefix.PrefixType == SPPrefixType.WildcardInclusion && prefixPath.Length > 1)
                            {
                                prefixPath += StringResolver.GetString(12761);
                            }
                            prefixes.Add(new Prefix() { Name = prefixPath, PrefixType = prefix.PrefixType });
                        }
                        virtualServer.IncludedPaths = prefixes.ToArray();
                        // MaximumFileSize is in megabytes and is converted to bytes in long
                        // arithmetic, for example 50 becomes 50 * 1024 * 1024 = 52,428,800.
                        virtualServer.MaxFilePostSize = webApplication.MaximumFileSize * 1024L * 1024L;
                        virtualServer.SiteCount = webApplication.Sites.Count;
                        virtualServer.BlockedFileExtensions = new List<string>(webApplication.BlockedFileExtensions).ToArray();

                        // The array is sized from the alternate URL count and filled in
                        // enumeration order, so the default-zone URL read above also appears here
                        // among the others.
                        string[] alternateUrls = new string[webApplication.AlternateUrls.Count];
                        int index = 0;
                        foreach (SPAlternateUrl alternateUrl in webApplication.AlternateUrls)
                        {
                            alternateUrls[index] = alternateUrl.Uri.ToString();
                            index++;
                        }
                        virtualServer.AlternateUrls = alternateUrls;
                        VirtualServers.Add(virtualServer);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(50624), new object[] { name, url, ex });
                    }
                }
            }
        }

        /// <summary>
        /// The caller sets WebApplicationId and assigns RootSites before calling CollectRootSites.
        /// Records are appended to the existing list.
        /// </summary>
        private sealed class RootSiteCollector
        {
            public Guid WebApplicationId;
            public List<RootSite> RootSites;

            /// <summary>
            /// Finds the web application by id and reads every non-null site of each of its content
            /// databases. A site whose details can't be read is still recorded, but with a marker
            /// id and title. An exception outside the inner try ends the whole collection, because
            /// the outer try has only a finally.
            /// </summary>
            internal void CollectRootSites()
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(51773), new object[] { WebApplicationId });
                // The "as" cast gives null both when no farm object has this id and when the
                // object isn't a web application, so both cases throw before anything is added.
                SPWebApplication webApplication = SPFarm.Local.GetObject(WebApplicationId) as SPWebApplication;
                if (webApplication == null)
                {
                    throw new NullReferenceException(string.Format(StringResolver.GetString(51808), WebApplicationId));
                }
                LogHelper.WriteInfoLog(StringResolver.GetString(51796), new object[] { webApplication.Name });
                LogHelper.WriteInfoLog(StringResolver.GetString(51885), new object[] { webApplication.ContentDatabases.Count });

                foreach (SPContentDatabase contentDatabase in webApplication.ContentDatabases)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(51855), new object[] { contentDatabase.Sites.Count, contentDatabase.Name });
                    foreach (SPSite site in contentDatabase.Sites)
                    {
                        try
                        {
                            RootSite rootSite = new RootSite();
                            // A null entry is logged and skipped. The continue still runs the
                            // finally, which checks for null before disposing.
                            if (site == null)
                            {
                                LogHelper.WriteInfoLog(StringResolver.GetString(51955), new object[0]);
                                continue;
                            }
                            try
                            {
                                rootSite.Id = site.ID;
                                rootSite.Title = site.RootWeb.Title;
                                // The language code is the part of the property before the first
                                // resolved separator. For example, a value whose separator starts
                                // at index 2 yields its first two characters, and a value without
                                // the separator is kept whole.
                                string language = site.RootWeb.Properties[StringResolver.GetString(52021)];
                                // A missing property leaves the language code null.
                                if (language != null && language.Contains(StringResolver.GetString(4618)))
                                {
                                    rootSite.DefaultLanguagecode = language.Substring(0, language.IndexOf(StringResolver.GetString(4618)));
                                }
                                else
                                {
                                    rootSite.DefaultLanguagecode = language;
                                }
                                // OpenWeb returns a separate SPWeb that must be disposed. The
                                // using block does that after the locale is read.
                                using (SPWeb web = site.OpenWeb())
                                {
                                    rootSite.LCID = web.Locale.LCID;
                                }
                            }
                            catch (Exception ex)
                            {
                                // On failure Id gets Constants.BadItemId while RootSiteId below
                                // still gets the real site ID. Fields set before the throw, such
                                // as Title or the language code, keep their values unless
                                // overwritten here.
                                rootSite.Id = Constants.BadItemId;
                                rootSite.Title = StringResolver.GetString(51992);
                                LogHelper.WriteInfoLog(StringResolver.GetString(51969), new object[] { site.Url, ex });
                            }
                            // These fields are assigned outside the inner try, so a marked failure
                            // record still carries its URL, site id and database.
                            rootSite.Url = site.Url;
                            rootSite.RootSiteId = site.ID;
                            // SiteDbName holds the content database's Id GUID as a string, not its
                            // Name.
                            rootSite.SiteDbName = contentDatabase.Id.ToString();
                            rootSite.VirtualServerID = webApplication.Id;
                            RootSites.Add(rootSite);
                        }
                        finally
                        {
                            // Each SPSite from the enumeration is disposed here, whether the
                            // record was added, skipped with continue, or an exception is on its
                            // way out.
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
        /// The caller fills every field, then calls CreateSite. The new SPSite is left in
        /// CreatedSite without being disposed here, so whoever reads it owns its disposal.
        /// </summary>
        private sealed class ProvisionState
        {
            public SPSite CreatedSite;
            public string Title;
            public string Description;
            public int LocaleId;
            public string OwnerLogin;
            public string OwnerName;
            public string OwnerEmail;
            public SPWebApplication WebApplication;
            public Uri SiteUrl;
            public string Template;

            internal void CreateSite()
            {
                // LocaleId is cast to uint, so in the default unchecked context a negative id
                // wraps, for example -1 becomes 4294967295.
                CreatedSite = WebApplication.Sites.Add(SiteUrl.ToString(), Title, Description, (uint)LocaleId, Template, OwnerLogin, OwnerName, OwnerEmail);
            }
        }

        /// <summary>
        /// The caller sets WebInfo and Request, then calls CreateWeb2. WebCreated reports whether
        /// the web was added, and WebTemplateName keeps the template name as it was requested.
        /// Request.WebTemplate may be overwritten with the feature-based template name. Web holds
        /// the last SPWeb opened, which has been disposed by the time the method returns.
        /// </summary>
        private sealed class CreateWebState
        {
            public TSPWeb WebInfo;
            public bool WebCreated;
            public string WebTemplateName;
            public CreateWebRequest Request;
            public SPWeb Web;

            /// <summary>
            /// Rejects a URL that is already taken, creates the web, and optionally applies its
            /// template. It then reopens the web and sets permissions, properties, navigation,
            /// publishing features and the welcome page. Any exception after creation, other than
            /// those caught and logged at each step, deletes the new web and is rethrown.
            /// </summary>
            internal void CreateWeb2()
            {
                Uri webUri = new Uri(WebInfo.Url);
                using (SPSite site = SharePointUtils.OpenSite(WebInfo.Url))
                {
                    // The target URL is made relative to the site URL plus a resolved suffix, so
                    // that it can be compared with the names in site.AllWebs.
                    Uri siteUri = new Uri(site.Url + StringResolver.GetString(12761));
                    string relativeUrl = siteUri.MakeRelativeUri(webUri).ToString();
                    List<string> webNames = new List<string>(site.AllWebs.Names);
                    // BinarySearch is only correct on a list sorted with the same comparer. Both
                    // calls therefore use InvariantCultureIgnoreCase, and a name differing only in
                    // case counts as taken.
                    webNames.Sort(StringComparer.InvariantCultureIgnoreCase);
                    if (webNames.BinarySearch(relativeUrl, StringComparer.InvariantCultureIgnoreCase) >= 0)
                    {
                        throw new FormattedException(StringResolver.GetString(52082), new object[] { relativeUrl, WebInfo.Url });
                    }

                    string webUrl = SharePointUtils.ExtractWebRelativePath(WebInfo.Url);
                    // Reset before Add, so a failing Add leaves WebCreated false and nothing is
                    // deleted.
                    WebCreated = false;
                    LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Info, StringResolver.GetString(52143), new object[] { webUrl, site.Url });
                    string customTemplate = null;
                    WebTemplateName = Request.WebTemplate;
                    // A custom template name is built only when a feature id is given and the
                    // template has a '#' after its first character. For example, "ABC#1"
                    // contributes "ABC" after the resolved prefix, the feature id and a resolved
                    // separator. A leading '#' or no '#' leaves customTemplate null.
                    if (!string.IsNullOrEmpty(Request.WebTemplateFeatureId))
                    {
                        int hashIndex = WebTemplateName.IndexOf('#');
                        if (hashIndex > 0)
                        {
                            customTemplate = StringResolver.GetString(58316) + Request.WebTemplateFeatureId + StringResolver.GetString(52115) + WebTemplateName.Substring(0, hashIndex);
                            Request.WebTemplate = customTemplate;
                        }
                    }

                    // With customTemplate null the web is created without a template, and the
                    // template is applied afterwards. With a custom name, the template is set at
                    // creation. The using block disposes the SPWeb returned by Add even after Web
                    // is pointed at the reopened web.
                    using (SPWeb createdWeb = Web = site.AllWebs.Add(
                        webUrl,
                        string.IsNullOrEmpty(WebInfo.Title) ? null : WebInfo.Title.Trim(),
                        string.IsNullOrEmpty(WebInfo.Description) ? null : WebInfo.Description.Trim(),
                        WebInfo.Language,
                        customTemplate,
                        WebInfo.HasUniqueRoleAssignments,
                        false))
                    {
                        // Set only once Add has returned, and the catch below uses it to decide
                        // whether there is a web to delete.
                        WebCreated = true;
                        LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Info, StringResolver.GetString(52112), new object[0]);
                        // step names the stage in progress. It is advanced at each section, so the
                        // failure and delete logs show where the exception happened.
                        string step = StringResolver.GetString(52179);
                        try
                        {
                            // This tests Request.WebTemplate after any rewrite above, so a
                            // feature-based name is checked against the resolved prefix, not the
                            // original template. The out result is not used.
                            if (Request.WebTemplate.StartsWith(StringResolver.GetString(51246)))
                            {
                                LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Info, StringResolver.GetString(51251), new object[] { site.Url });
                                bool siteFeatureState;
                                SharePointUtils.EnsureSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out siteFeatureState);
                            }

                            // Skipped when the template was already given to Add.
                            if (customTemplate == null)
                            {
                                try
                                {
                                    Web.ApplyWebTemplate(Request.WebTemplate);
                                }
                                catch (SPException ex)
                                {
                                    // This error code on apply is taken to mean the publishing
                                    // infrastructure is missing, so the feature is enabled and the
                                    // apply retried once; other SPExceptions are logged and
                                    // rethrown.
                                    if (ex.ErrorCode == -2146232832)
                                    {
                                        LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Info, StringResolver.GetString(51251), new object[] { site.Url });
                                        bool retryFeatureState;
                                        SharePointUtils.EnsureSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out retryFeatureState);
                                        Web.ApplyWebTemplate(Request.WebTemplate);
                                    }
                                    else
                                    {
                                        LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Error, StringResolver.GetString(51325), new object[] { Request.WebTemplate, site.Url, ex });
                                        throw;
                                    }
                                }
                            }

                            // For two template names resolved from strings, the wiki home page web
                            // feature is ensured on the new web.
                            if (Web.WebTemplate.Equals(StringResolver.GetString(51361)) || Web.WebTemplate.Equals(StringResolver.GetString(51379)))
                            {
                                LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Info, StringResolver.GetString(51333), new object[] { Web.Url });
                                bool wikiFeatureState;
                                SharePointUtils.EnsureWebFeature(Web, Constants.WikiPageHomePageFeatureId, out wikiFeatureState);
                            }

                            // Later steps run on a newly opened SPWeb for the same URL rather than
                            // the one returned by Add. Web now points at it, and the catch below
                            // deletes through it.
                            Web.Dispose();
                            using (SPWeb openedWeb = Web = site.OpenWeb(webUrl))
                            {
                                step = StringResolver.GetString(51443);
                                if (WebInfo.HasUniqueRoleDefinitions)
                                {
                                    LogHelper.WriteInfoLog(StringResolver.GetString(51407), new object[0]);
                                    // Copies the inherited role definitions and keeps the role
                                    // assignments when breaking inheritance.
                                    Web.RoleDefinitions.BreakInheritance(true, true);
                                }

                                step = StringResolver.GetString(51498);
                                // Only the single key resolved here is copied from the bag, and
                                // only when it is present with a non-null value. Properties.Add
                                // throws if the key already exists, which sends control to the
                                // outer handler and deletes the web.
                                if (WebInfo.PropertyBag != null)
                                {
                                    string propertyValue;
                                    if (WebInfo.PropertyBag.TryGetValue(StringResolver.GetString(13348), out propertyValue))
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(51461), new object[0]);
                                        if (propertyValue != null)
                                        {
                                            LogHelper.WriteLevelLog(Talnelio.Common.LogLevel.Info, StringResolver.GetString(51487), new object[] { propertyValue });
                                            Web.Properties.Add(StringResolver.GetString(13348), propertyValue);
                                            Web.Properties.Update();
                                        }
                                    }
                                }

                                step = StringResolver.GetString(51523);
                                Web.Navigation.UseShared = Request.SharedNavigation;
                                // ParentWeb is null for a site's root web. Any parent opened here
                                // is disposed in the finally, even when a navigation step throws.
                                SPWeb parentWeb = null;
                                try
                                {
                                    parentWeb = Web.ParentWeb;
                                    if (Request.SourceSiteCustomMetaData != null)
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(51639), new object[] { Web.Title });
                                    }
                                    else
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(51680), new object[] { Web.Title, Request.SourceSiteCustomMetaData });
                                    }

                                    // The web is added to the parent's top navigation only when
                                    // this is requested, a parent exists and is not a publishing
                                    // web, and either no top navigation update is requested or no
                                    // source metadata is present. A failure there is logged and
                                    // ignored.
                                    if (Request.OnTopNav && parentWeb != null && !IsPublishingWeb(parentWeb))
                                    {
                                        if (!Request.UpdateSiteTopNavigation || Request.SourceSiteCustomMetaData == null)
                                        {
                                            LogHelper.WriteInfoLog(StringResolver.GetString(51676), new object[] { Web.Title, parentWeb.Title });
                                            try
                                            {
                                                AddToParentTopNavigationBar(Web);
                                            }
                                            catch
                                            {
                                                LogHelper.WriteInfoLog(StringResolver.GetString(52802), new object[] { Web.Title, parentWeb.Title });
                                            }
                                        }
                                    }

                                    // Added to quick launch only when neither publishing flag is
                                    // set. A FileNotFoundException is logged and ignored. Other
                                    // exceptions reach the outer handler and delete the web.
                                    if (Request.OnQuickLaunch && !WebInfo.IsPublishingInfraStructureFeatureActivated && !WebInfo.IsPublishingActivated)
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(52951), new object[] { Web.Title, parentWeb.Title });
                                        try
                                        {
                                            SharePointUtils.AddToQuickLaunch(Web);
                                        }
                                        catch (FileNotFoundException ex)
                                        {
                                            LogHelper.WriteInfoLog(StringResolver.GetString(53007), new object[] { ex });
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

                                // Regional settings are applied before Update so that they are
                                // saved with it. The meeting series import follows the Update.
                                if (Request.SourceSiteCustomMetaData != null)
                                {
                                    SharePointUtils.ApplyRegionalSettings(Web, Request.SourceSiteCustomMetaData);
                                }
                                Web.Update();

                                if (Request.SourceSiteCustomMetaData != null && Request.SourceSiteCustomMetaData.MeetingSeriesCollection != null)
                                {
                                    step = StringResolver.GetString(53114);
                                    ListItemOperations.ImportListRecords(Request.SourceSiteCustomMetaData.MeetingSeriesCollection, Web);
                                }

                                // Publishing needs the site-level infrastructure feature, so it is
                                // ensured first for either flag. The web-level publishing feature
                                // is added only when IsPublishingActivated is set. A false result
                                // from either ensure call is only logged, and creation continues.
                                if (WebInfo.IsPublishingInfraStructureFeatureActivated || WebInfo.IsPublishingActivated)
                                {
                                    LogHelper.WriteInfoLog(StringResolver.GetString(53084), new object[] { Web.Url });
                                    bool alreadyActivated;
                                    if (SharePointUtils.EnsureSiteFeature(Web.Site, Constants.PublishingInfraStructureFeatureId, out alreadyActivated))
                                    {
                                        if (!alreadyActivated)
                                        {
                                            LogHelper.WriteInfoLog(StringResolver.GetString(53226), new object[0]);
                                        }
                                    }
                                    else
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(52227), new object[0]);
                                    }

                                    if (WebInfo.IsPublishingActivated)
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(52319), new object[] { Web.Url });
                                        if (SharePointUtils.EnsureWebFeature(Web, Constants.PublishingFeatureId, out alreadyActivated))
                                        {
                                            if (!alreadyActivated)
                                            {
                                                LogHelper.WriteInfoLog(StringResolver.GetString(52380), new object[0]);
                                            }
                                        }
                                        else
                                        {
                                            LogHelper.WriteInfoLog(StringResolver.GetString(52516), new object[0]);
                                        }
                                    }
                                }

                                // Navigation and welcome page failures are logged and swallowed,
                                // so the web is kept without those settings.
                                try
                                {
                                    ApplyNavigationSettings(WebInfo.IncludeSubSiteNavigation, WebInfo.IncludePageNavigation, Web, WebInfo.Title);
                                }
                                catch (FileNotFoundException ex)
                                {
                                    LogHelper.WriteInfoLog(StringResolver.GetString(31067), new object[] { ex });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteInfoLog(StringResolver.GetString(31125), new object[] { ex });
                                }

                                try
                                {
                                    SetWelcomePage(Web);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteInfoLog(StringResolver.GetString(31169), new object[] { Web.Url, ex });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(52591), new object[] { step, ex });
                            try
                            {
                                LogHelper.WriteInfoLog(StringResolver.GetString(52555), new object[0]);
                                if (WebCreated)
                                {
                                    Web.Delete();
                                }
                            }
                            catch (Exception deleteException)
                            {
                                LogHelper.WriteInfoLog(StringResolver.GetString(52660), new object[] { webUrl, step, deleteException });
                            }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private delegate types, usable only inside RemoteDeployerService and its nested classes.
        /// Each one fixes a parameter list and return type.
        /// </summary>
        private delegate bool SiteTitleUpdater(string url, string title, string description, bool overwrite);

        private delegate string CreateSiteCollectionWorker(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails licenseActionDetails, string webApplicationUrl, string siteUrl, string title, int localeId, SourceSiteCustomMetaData sourceSiteCustomMetaData, string description, string template, string ownerLogin, string ownerName, string ownerEmail, string secondaryOwnerLogin, string secondaryOwnerName, string secondaryOwnerEmail, Dictionary<string, string> properties, bool firstOption, bool secondOption, bool thirdOption, bool fourthOption);

        private delegate CreateWebResponse CreateWebCallback(CreateWebRequest request);

        private delegate Guid CreateIdHandler(string url, string name, string value);

        private delegate bool StringPredicateHandler(string value);

        private delegate void ReportProgressHandler(string message, int current, int total);

        private delegate void ReportStatusHandler(string message, int status);

        private delegate void WriteSourceXmlHandler(string url, string name, string path, Guid id, SourceXmlGenerator generator);

        private delegate void NotifyItemHandler(string url, Guid id);

        private delegate void LogMessageHandler(string url, string message);

        private delegate void ClearPropertyBagCallback(string url);

        private delegate bool ListViewHandler(string url, Guid listId, SPHandlerViewCollection views, ListHandleViews handleViews);

        private delegate string LicenseActionByNameHandler(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails licenseActionDetails, string url, string listName, string itemName, int count, bool flag);

        private delegate string LicenseActionByIdHandler(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails licenseActionDetails, string url, string listName, Guid listId, int count, bool flag);

        private delegate void WriteListXmlHandler(SPWeb web, SPList list, string path, XmlTextWriter writer);
    }
}
