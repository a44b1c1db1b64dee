/*
 * Publishing and navigation helpers for the deployer service on SharePoint sites: they detect
 * publishing webs and sites, set navigation options, add a web to its parent's top navigation bar,
 * look up page layouts and set a web's welcome page. The publishing checks are wrapped so that a
 * FileNotFoundException reads as "not publishing", and several helpers log a failure and return a
 * default instead of throwing. Nested helper classes hold state for callbacks: one pages through a
 * membership provider's users, one holds regex and server converters, one loads web templates for
 * a site and locale, and one finds central administration URLs with a fallback.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using HtmlAgilityPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.License;
using Talnelio.Common.Net3;
using Talnelio.Common.SPOMigration;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Sets manual ordering and the sub-site and page inclusion flags on a publishing web. For
        /// a web that is not publishing, GetPublishingWeb returns null and the method leaves the
        /// web untouched; the changes only persist through Update, which runs before Close.
        /// </summary>
        private static void ConfigureNavigation(bool includeSubSites, bool includePages, SPWeb web, string siteName)
        {
            PublishingWeb publishingWeb = PublishingWeb.GetPublishingWeb(web);
            if (publishingWeb == null)
            {
                return;
            }
            LogHelper.LogMessage(ResourceStrings.wd(48217), new object[] { includeSubSites, includePages, siteName });
            publishingWeb.NavigationOrderingMethod = OrderingMethod.Manual;
            publishingWeb.IncludeSubSitesInNavigation = includeSubSites;
            publishingWeb.IncludePagesInNavigation = includePages;
            publishingWeb.Update();
            publishingWeb.Close();
        }

        /// <summary>
        /// Returns false instead of throwing when the publishing check raises
        /// FileNotFoundException, so callers can branch without their own handler.
        /// </summary>
        public static bool IsPublishingWeb(SPWeb web)
        {
            try
            {
                return CheckPublishingWeb(web);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same guard as IsPublishingWeb, but at site collection level.
        /// </summary>
        private static bool IsPublishingSiteSafe(SPSite site)
        {
            try
            {
                return CheckPublishingSite(site);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        private static bool CheckPublishingWeb(SPWeb web)
        {
            return PublishingWeb.IsPublishingWeb(web);
        }

        private static bool CheckPublishingSite(SPSite site)
        {
            return PublishingSite.IsPublishingSite(site);
        }

        /// <summary>
        /// Collects the names of the layouts from GetPageLayouts(true). On any exception it returns
        /// the names gathered so far, so the result can be empty or partial and never null.
        /// </summary>
        private static List<string> GetPageLayoutNames(SPSite site)
        {
            List<string> names = new List<string>();
            try
            {
                foreach (PageLayout pageLayout in new PublishingSite(site).GetPageLayouts(true))
                {
                    names.Add(pageLayout.Name);
                }
                return names;
            }
            catch
            {
                return names;
            }
        }

        /// <summary>
        /// Adds the web as a link in its parent's top navigation bar. Nothing happens for a root
        /// web (no parent) or when the parent uses shared navigation, because topNavigationBar then
        /// stays null.
        /// </summary>
        public static void AddToParentTopNavigationBar(SPWeb web)
        {
            SPWeb parentWeb = web.ParentWeb;
            if (parentWeb == null)
            {
                return;
            }
            LogHelper.LogMessage(ResourceStrings.wd(48634), new object[] { web.Title, web.ParentWeb.Title });
            SPNavigationNodeCollection topNavigationBar = null;
            if (!parentWeb.Navigation.UseShared)
            {
                topNavigationBar = web.ParentWeb.Navigation.TopNavigationBar;
            }
            if (topNavigationBar == null)
            {
                return;
            }
            try
            {
                // Publishing parents get an Area node through CreateSPNavigationNode, which takes
                // the target collection, so only Update is needed afterwards; other parents get a
                // plain node appended with AddAsLast.
                if (IsPublishingWeb(web.ParentWeb) || SharePointHelper.HasPublishingInfrastructureFeature(web.Site) || SharePointHelper.HasPublishingFeature(web))
                {
                    SPNavigationNode publishingNode = SPNavigationSiteMapNode.CreateSPNavigationNode(web.Title, web.Url, NodeTypes.Area, topNavigationBar);
                    publishingNode.Update();
                    LogHelper.LogMessage(ResourceStrings.wd(48475), new object[] { publishingNode.Title, publishingNode.Url, NodeTypes.Area.ToString(), web.ParentWeb.Title });
                }
                else
                {
                    SPNavigationNode node = SharePointHelper.CreateNavigationNode(web, web.Title);
                    topNavigationBar.AddAsLast(node);
                    LogHelper.LogMessage(ResourceStrings.wd(48512), new object[] { web.Title, web.ParentWeb.Title });
                }
            }
            catch (SPException ex)
            {
                LogHelper.LogMessage(ResourceStrings.wd(48836), new object[] { web.Title, web.ParentWeb.Title, ex });
            }
            catch (FileNotFoundException ex)
            {
                LogHelper.LogMessage(ResourceStrings.wd(48791), new object[] { web.Title, web.ParentWeb.Title, ex });
                try
                {
                    SPNavigationNode fallbackNode = SharePointHelper.CreateNavigationNode(web, web.Title);
                    topNavigationBar.AddAsLast(fallbackNode);
                    LogHelper.LogMessage(ResourceStrings.wd(48512), new object[] { web.Title, web.ParentWeb.Title });
                }
                catch (SPException innerEx)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(48836), new object[] { web.Title, web.ParentWeb.Title, innerEx });
                }
            }
        }

        /// <summary>
        /// Finds the first layout whose name matches case-insensitively under the invariant
        /// culture, so "ArticleLeft" and "articleleft" match, and formats its full URL and title
        /// into pageLayoutUrl. Returns false, with pageLayoutUrl left empty, when nothing matches
        /// or any exception occurs.
        /// </summary>
        public static bool RetrieveLayoutPageUrl(SPSite site, string pageLayoutName, out string pageLayoutUrl)
        {
            LogHelper.LogMessage(ResourceStrings.wd(48674), new object[] { pageLayoutName, site.Url });
            pageLayoutUrl = string.Empty;
            bool found = false;
            try
            {
                PageLayoutCollection pageLayouts = new PublishingSite(site).PageLayouts;
                foreach (PageLayout pageLayout in pageLayouts)
                {
                    if (string.Compare(pageLayout.Name, pageLayoutName, true, CultureInfo.InvariantCulture) != 0)
                    {
                        continue;
                    }
                    pageLayoutUrl = string.Format(ResourceStrings.wd(48671), site.MakeFullUrl(pageLayout.ServerRelativeUrl), ResourceStrings.wd(26479), pageLayout.Title);
                    found = true;
                    break;
                }
                // The miss is logged with the layouts library's root folder so the lookup location
                // shows in the log.
                if (!found)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(49121), new object[] { pageLayoutName, pageLayouts.LayoutsDocumentLibrary.RootFolder.Url, site.Url });
                }
                return found;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(ResourceStrings.wd(49065), new object[] { pageLayoutName, site.Url, ex });
                return false;
            }
        }

        /// <summary>
        /// Sets the root folder's welcome page from the app setting. It returns early only when no
        /// setting is configured and the folder already has a welcome page, so an existing page is
        /// kept unless a setting overrides it.
        /// </summary>
        private static void SetWelcomePage(SPWeb web)
        {
            SPFolder rootFolder = web.RootFolder;
            string welcomePage = ConfigurationManager.AppSettings[ResourceStrings.wd(49007)];
            if (string.IsNullOrEmpty(welcomePage) && !string.IsNullOrEmpty(rootFolder.WelcomePage))
            {
                return;
            }
            LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(48964), new object[] { welcomePage, web.Url });
            try
            {
                // A page that does not exist is turned into an exception so it goes down the same
                // fallback path as any other failure.
                if (!web.GetFile(welcomePage).Exists)
                {
                    throw new TalnelioException(ResourceStrings.wd(48907), new object[] { welcomePage });
                }
                rootFolder.WelcomePage = welcomePage;
                rootFolder.Update();
                LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(45293), new object[] { rootFolder.WelcomePage, web.Url });
            }
            catch (Exception ex)
            {
                LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(45237), new object[] { rootFolder.WelcomePage, ex });
                // Fallback: points the welcome page at a fixed resource-named page, but only if
                // that file exists in the web; otherwise the folder keeps its current value and
                // the miss is logged.
                try
                {
                    if (!web.GetFile(ResourceStrings.wd(32539)).Exists)
                    {
                        LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(45163), new object[] { web.Url });
                        return;
                    }
                    LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(45092), new object[] { web.Url });
                    rootFolder.WelcomePage = ResourceStrings.wd(32539);
                    rootFolder.Update();
                }
                catch
                {
                    // A failure in the fallback logs the original exception ex rather than the new
                    // one.
                    LogHelper.LogLevelMessage(LogLevel.Normal, ResourceStrings.wd(45549), new object[] { web.Url, ex });
                }
            }
        }

        /// <summary>
        /// Two resource-string keys kept as a fixed pair.
        /// </summary>
        private static readonly string[] DefaultKeys = new string[] { ResourceStrings.wd(45484), ResourceStrings.wd(45480) };

        #region MembershipUserLister

        /// <summary>
        /// Derives from MarshalByRefObject, so an instance made in another AppDomain is called
        /// through a proxy and its membership calls run against that domain's configured providers.
        /// </summary>
        private class MembershipUserLister : MarshalByRefObject
        {
            /// <summary>
            /// Returns the users of the membership provider whose name equals hostWebApp
            /// (culture-sensitive, case-sensitive compare). Any exception is logged and the users
            /// collected up to that point are returned.
            /// </summary>
            public List<ADEntity> ListMembershipUsers(string hostWebApp)
            {
                string prefix = null;
                ADEntity entity = null;
                List<ADEntity> collection = new List<ADEntity>();
                try
                {
                    LogHelper.LogMessage("Using Providers From {0}.", new object[] { hostWebApp });
                    LogHelper.LogMessage("Getting users from '{0}' Membership Providers.", new object[] { System.Web.Security.Membership.Providers.Count });


                    foreach (System.Web.Security.MembershipProvider provider in System.Web.Security.Membership.Providers)
                    {

                        if (string.Compare(provider.Name, hostWebApp) == 0)
                        {

                            // since we don't know exact number of users we start with page 0 until we get some elements 
                            int pageNumber = 0;

                            int allusersCountInPage;

                            while (true)
                            {
                                int countBeforePage = collection.Count;

                                // Pages of 200 with pageNumber counting from zero: a provider
                                // reporting 450 users yields 200, 400, then 450 collected, and the
                                // third pass stops the loop.
                                foreach (System.Web.Security.MembershipUser user in provider.GetAllUsers(pageNumber, 200, out allusersCountInPage))
                                {
                                    // The account name is the lowercased provider name, a
                                    // backslash and the user name, so provider "Fba" and user
                                    // "jane" give "fba\jane"; it is passed as both the first and
                                    // third ADEntity arguments.
                                    prefix = user.ProviderName.ToLower() + @"\"+ user.UserName;
                                    entity = new ADEntity(prefix, user.Email, prefix, user.UserName, user.Comment, false);
                                    collection.Add(entity);
                                }
                                pageNumber++;
                                // Each pass adds up to 200 users, and the loop ends once the
                                // collected count reaches the provider's reported total, or when
                                // a page comes back empty because the provider returns fewer
                                // users than it reports.
                                if (collection.Count >= allusersCountInPage || collection.Count == countBeforePage) break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Failed to get users from '{0}' AD source: {1}.", new object[] { hostWebApp, ex });
                }
                return collection;
            }


        }
        #endregion MembershipUserLister

        /// <summary>
        /// Holds one shared instance whose methods back the static delegate fields; the fields are
        /// declared here but not assigned in this class.
        /// </summary>
        [Serializable]
        private sealed class CallbackCache
        {
            public static Converter<SPServer, SPServerData> ServerConverter;
            public static MatchEvaluator LowerGroupEvaluator;
            public static MatchEvaluator LowerGroupEvaluatorB;
            public static MatchEvaluator LowerGroupEvaluatorC;
            public static MatchEvaluator UpperGroupEvaluator;
            public static MatchEvaluator LowerMatchEvaluator;
            public static MatchEvaluator LowerMatchEvaluatorB;
            public static MatchEvaluator UpperMatchEvaluator;
            public static readonly CallbackCache Instance = new CallbackCache();

            /// <summary>
            /// Copies address, name, role and version into a serializable data object, with the
            /// role and version as strings.
            /// </summary>
            internal SPServerData ConvertServer(SPServer server)
            {
                return new SPServerData
                {
                    Address = server.Address,
                    Name = server.Name,
                    Role = server.Role.ToString(),
                    Version = server.Version.ToString()
                };
            }

            internal string GroupToLower(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            internal string GroupToLowerB(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            internal string GroupToLowerC(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            /// <summary>
            /// Uppercases the whole match, then swaps one resource string for another in the
            /// result.
            /// </summary>
            internal string GroupToUpperReplace(Match match)
            {
                return match.Groups[0].Value.ToUpper().Replace(ResourceStrings.wd(27416), ResourceStrings.wd(27419));
            }

            internal string MatchToLower(Match match)
            {
                return match.ToString().ToLower();
            }

            internal string MatchToLowerB(Match match)
            {
                return match.ToString().ToLower();
            }

            internal string GroupToUpperReplaceB(Match match)
            {
                return match.Groups[0].Value.ToUpper().Replace(ResourceStrings.wd(27416), ResourceStrings.wd(27419));
            }
        }

        /// <summary>
        /// Fields must be set before LoadTemplates runs: SiteUrl and LocaleId select the site and
        /// language, and Templates must already be a list because it is only appended to.
        /// </summary>
        private sealed class SiteTemplateContext
        {
            public SPSite Site;
            public string SiteUrl;
            public uint LocaleId;
            public List<RSTemplate> Templates;

            internal void LoadTemplates()
            {
                // The SPSite opened here is stored in Site and is not disposed in this method.
                Site = new SPSite(SiteUrl);
                SPWebTemplateCollection webTemplates = Site.GetWebTemplates(LocaleId);
                SPWebTemplateCollection customWebTemplates = Site.GetCustomWebTemplates(LocaleId);
                // Standard templates are added before custom ones, so the list order keeps the two
                // groups apart.
                foreach (SPWebTemplate template in webTemplates)
                {
                    Templates.Add(ToTemplateModel(template));
                }
                foreach (SPWebTemplate customTemplate in customWebTemplates)
                {
                    Templates.Add(ToTemplateModel(customTemplate));
                }
            }
        }

        /// <summary>
        /// AdminUrls must be assigned a list before CollectAdminUrls runs; it receives at most one
        /// URL per call.
        /// </summary>
        private sealed class AdminUrlCollector
        {
            public List<string> AdminUrls;

            internal void CollectAdminUrls()
            {
                LogHelper.LogMessage(ResourceStrings.wd(45362), new object[0]);
                try
                {
                    // First choice is the central administration web application's default-zone
                    // response URI.
                    Uri responseUri = SPAdministrationWebApplication.Local.GetResponseUri(SPUrlZone.Default);
                    AdminUrls.Add(responseUri.ToString());
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(45321), new object[] { ex });
                    LogHelper.LogMessage(ResourceStrings.wd(45771), new object[0]);
                    try
                    {
                        using (SPGlobalAdmin globalAdmin = new SPGlobalAdmin())
                        {
                            // A null AdminPortUrl is turned into an exception so it reaches the
                            // same log-and-rethrow path as a failing SPGlobalAdmin.
                            if (globalAdmin.AdminPortUrl == null)
                            {
                                throw new NullReferenceException(ResourceStrings.wd(45743));
                            }
                            AdminUrls.Add(globalAdmin.AdminPortUrl.ToString());
                            LogHelper.LogMessage(ResourceStrings.wd(45756), new object[] { globalAdmin.AdminPortUrl.ToString() });
                        }
                    }
                    catch (Exception innerEx)
                    {
                        LogHelper.LogMessage(ResourceStrings.wd(45665), new object[] { innerEx });
                        // When both lookups fail, the second exception propagates to the caller
                        // and AdminUrls is left unchanged.
                        throw;
                    }
                }
            }
        }

        private sealed partial class VirtualServerCollector
        {
            /// <summary>
            /// The list this collector works with; nothing here creates it, so it must be assigned
            /// before use.
            /// </summary>
            public List<VirtualServer> VirtualServers;
        }
    }
}
