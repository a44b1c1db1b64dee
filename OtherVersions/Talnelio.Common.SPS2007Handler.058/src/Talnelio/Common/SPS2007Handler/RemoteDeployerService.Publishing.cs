/*
 * SharePoint publishing helpers for the remote deployer: they set navigation on a destination web,
 * detect publishing webs and sites, look up page layouts, add a web to its parent's top navigation
 * bar and pick a welcome page. Each direct use of the publishing API sits in its own non-inlined
 * method or inside a catch for FileNotFoundException, so a server without the publishing
 * assemblies takes the non-publishing path. The nested classes do smaller jobs: paging membership
 * users, binding regex evaluators and a server converter, loading web templates, and finding the
 * central administration URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Globalization;
using System.Xml.XPath;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using Talnelio.Common;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Field members
        /// <summary>
        /// Two fixed strings in a static read-only array; the reference can't be reassigned, though
        /// the elements can still be changed.
        /// </summary>
        private static readonly string[] DefaultValues = { "FrontEnd", "Application" };
        #endregion Field members

        #region Private methods

        /// <summary>
        /// Internal helper to control tree navigation at destination
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ConfigureNavigation(bool includeSubSitesInNavigation, bool includePagesInNavigation, SPWeb web, string webUrl)
        {
            // A null result leaves the web untouched and writes no log entry.
            PublishingWeb pubWeb = PublishingWeb.GetPublishingWeb(web);
            if (null != pubWeb)
            {
                LogHelper.LogInfo("Successfully configured navigation for publishing web {0}, includeSubSitesInNavigation {1}, includePagesInNavigation {2}",
                                        new object[] { includeSubSitesInNavigation,
                                        includePagesInNavigation,
                                        webUrl });
                // Manual ordering is set in the same batch as the two include flags, so one Update
                // call persists all three settings.
                pubWeb.NavigationOrderingMethod = Microsoft.SharePoint.Publishing.OrderingMethod.Manual;
                pubWeb.IncludeSubSitesInNavigation = includeSubSitesInNavigation;
                pubWeb.IncludePagesInNavigation = includePagesInNavigation;
                pubWeb.Update();
                // Close is called right after Update, so pubWeb must not be used again after this
                // point.
                pubWeb.Close();
            }
        }

        /// <summary>
        /// Helper to determine the web is a publishing one
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPublishingWeb(SPWeb web)
        {
            // The JIT compiles IsPublishingWebRaw only when it is first called here. If the
            // publishing assembly can't be loaded then, the FileNotFoundException arises inside
            // this try and the web counts as non-publishing. Any other exception still propagates.
            try
            {
                return IsPublishingWebRaw(web);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Helper to determine the site is a publishing one
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsPublishingSiteSafe(SPSite site)
        {
            // Works like IsPublishingWeb: a missing publishing assembly gives false, and other
            // exceptions reach the caller.
            try
            {
                return IsPublishingSiteRaw(site);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Helper to determine the web is a publishing one
        /// This block of code isolates publishing api usage into separate method so we can prevent loading Publishing features and other references
        /// on systems without publishing
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsPublishingWebRaw(SPWeb web)
        {
            return PublishingWeb.IsPublishingWeb(web);
        }

        /// <summary>
        /// Helper to determine publishing site
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsPublishingSiteRaw(SPSite site)
        {
            // NoInlining keeps this call out of IsPublishingSiteSafe, so the publishing types are
            // resolved only when this method is compiled, inside the caller's try.
            return PublishingSite.IsPublishingSite(site);
        }

        /// <summary>
        /// Despite its name, the parameter is a site collection; the result is the list of layout
        /// names, or empty if the publishing API can't be used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static List<string> GetPageLayoutNames(SPSite web)
        {
            List<string> result = new List<string>();
            try
            {
                // The true argument asks the publishing API to include hidden layouts as well.
                foreach (PageLayout item in new PublishingSite(web).GetPageLayouts(true))
                    result.Add(item.Name);
                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Helper to sync navigation bar of the current and parent web - since aperantly we may miss some entries due
        /// to navigation is not aware about subsites uploaded in bulk fasion
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToParentTopNavigationBar(SPWeb web)
        {
            // A root web has no parent, so there is nothing to add to and the method returns at
            // once.
            SPWeb parentWeb = web.ParentWeb;
            if (parentWeb == null)
                return;

            LogHelper.LogInfo("Adding web {0} navigation entry to parent web {1}..", new object[] { web.Title, web.ParentWeb.Title });
            Microsoft.SharePoint.Navigation.SPNavigationNodeCollection webNodes = null;
            if (!parentWeb.Navigation.UseShared)
            {
                // We are never going to modify inherited navigation
                webNodes = web.ParentWeb.Navigation.TopNavigationBar;
            }
            // webNodes stays null when the parent uses shared navigation, and in that case nothing
            // is added.
            if (null != webNodes)
            {
                SPNavigationNode node = null;
                try
                {
                    // The plain node is used only when none of the three checks finds publishing
                    // on the parent, the site or the web; if any one finds it, the node is built
                    // through the publishing site map API as an Area node.
                    if (!IsPublishingWeb(web.ParentWeb) && !DeployerHelpers.HasPublishingInfrastructure(web.Site) && !DeployerHelpers.HasPublishingFeature(web))
                    {
                        node = DeployerHelpers.CreateNavigationNode(web, web.Title);
                        webNodes.AddAsLast(node);
                        LogHelper.LogInfo("Site {0} is added to navigation top nav bar of the web {1}", new object[] { web.Title, web.ParentWeb.Title });
                    }
                    else
                    {
                        // Unlike the plain branch, this one calls Update on the created node
                        // instead of calling AddAsLast on the collection.
                        node = Microsoft.SharePoint.Publishing.Navigation.SPNavigationSiteMapNode.CreateSPNavigationNode(web.Title, web.Url, Microsoft.SharePoint.Publishing.NodeTypes.Area, webNodes);
                        node.Update();
                        LogHelper.LogInfo(@"Navigation node title {0}, url {1}, type {2} created successffully in parent web {3}", new object[] { node.Title, node.Url, Microsoft.SharePoint.Publishing.NodeTypes.Area.ToString(), web.ParentWeb.Title });
                    }
                }
                catch (SPException ex)
                {
                    // Any SPException from either branch is logged at info level and absorbed, so
                    // a duplicate entry does not stop the deployment.
                    LogHelper.LogInfo("Unable to add web '{0}' to navigation bar of the parent web '{1}', most likely because it is there already, error '{2}'", new object[] { web.Title, web.ParentWeb.Title, ex });
                }
                catch (FileNotFoundException ex)
                {
                    // A FileNotFoundException here comes from publishing code that can't be
                    // loaded, so a retry through the plain node path makes sense.
                    LogHelper.LogInfo("Unable to add web '{0}' to navigation bar of the parent web '{1}', most likely because required DLL's are misssing on SP server error '{2}'. Retrying with default mode as            non-publishing web", new object[] { web.Title, web.ParentWeb.Title, ex });
                    try
                    {
                        // The retry uses the plain node creation of the non-publishing branch;
                        // only an SPException from it is absorbed, and any other error leaves the
                        // method.
                        SPNavigationNode node2 = DeployerHelpers.CreateNavigationNode(web, web.Title);
                        webNodes.AddAsLast(node2);
                        LogHelper.LogInfo("Site {0} is added to navigation top nav bar of the web {1}", new object[] { web.Title, web.ParentWeb.Title });
                    }
                    catch (SPException intEx)
                    {
                        LogHelper.LogInfo("Unable to add web '{0}' to navigation bar of the parent web '{1}', most likely because it is there already, error '{2}'", new object[] { web.Title, web.ParentWeb.Title, intEx });
                    }
                }
            }
        }
        /// <summary>
        /// Gets path of the page layout for provided display name.
        /// </summary>
        /// <param name="site">site, where page layouts are stored.</param>
        /// <param name="pageLayoutName">display name of the page layout.</param>
        /// <param name="pageLayoutUrl">path of the page layout.</param>
        /// <returns>true, if page layout with specified name, exists.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RetrieveLayoutPageUrl(SPSite site, string pageLayoutName, out string pageLayoutUrl)
        {
            // site.Url is read before the try, so a null site throws here instead of being logged.
            LogHelper.LogInfo("RetrieveLayoutPageUrl for layout page {0}, site {1}", new object[] { pageLayoutName, site.Url });
            // The out value starts empty and keeps that value unless a match is found, including
            // when the lookup throws.
            pageLayoutUrl = string.Empty;
            bool result = false;
            try
            {
                PageLayoutCollection pageLayoutList = new PublishingSite(site).PageLayouts;
                foreach (PageLayout pageLayout in pageLayoutList)
                {
                    // The name comparison ignores case and uses the invariant culture; the first
                    // matching layout wins and the loop stops.
                    if (string.Compare(pageLayout.Name, pageLayoutName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        // For a layout whose full URL is U and whose title is T, the value is
                        // "U,#siitem, T". The full URL comes from MakeFullUrl applied to the
                        // layout's server-relative path.
                        pageLayoutUrl = string.Format(@"{0},#{1}, {2}", site.MakeFullUrl(pageLayout.ServerRelativeUrl), @"siitem", pageLayout.Title);
                        result = true;
                        break;
                    }
                }
                // safe check - something is wrong here.
                if (result == false)
                {
                    LogHelper.LogInfo("Unable to retrieve page layout {0} from {1} - using any layout!", new object[] { pageLayoutName, pageLayoutList.LayoutsDocumentLibrary.RootFolder.Url, site.Url });
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a site without publishing, is logged and reported as false
                // instead of being thrown.
                LogHelper.LogInfo("Unable to request PageLayout collection for layout page {0}, site {1}. '{2}'", new object[] { pageLayoutName, site.Url, e });
                result = false;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetWelcomePage(SPWeb web)
        {
            // The root folder holds the WelcomePage setting that this method reads and writes.
            SPFolder root = web.RootFolder;

            // Every path through the body ends in break, so the loop runs at most once; the breaks
            // serve as early exits.
            while (true)
            {
                // The page named by the CustomDefaultPage app setting takes precedence over
                // whatever welcome page the web already has.
                string defaultPage = ConfigurationManager.AppSettings["CustomDefaultPage"];

                // With no custom page configured and an existing welcome page, the current setting
                // is kept.
                if (string.IsNullOrEmpty(defaultPage) && !string.IsNullOrEmpty(root.WelcomePage))
                    break;

                LogHelper.LogWithLevel(LogLevel.Info, @"Setting default page for web ..'{0}'...{1}", new object[] { defaultPage, web.Url });
                try
                {
                    // A missing file is turned into an exception so that it takes the same
                    // default.aspx fallback path as any other failure.
                    if (web.GetFile(defaultPage).Exists == false)
                    {
                        throw new TalnelioException(@"{0} does not exist", new object[] { defaultPage });
                    }
                    root.WelcomePage = defaultPage;
                    root.Update();
                    LogHelper.LogWithLevel(LogLevel.Info, "Default page set to '{0}' for '{1}'", new object[] { root.WelcomePage, web.Url });
                    break;
                }

                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.Info, "Unable to set {0} as 'welcome page' for web: {1}", new object[] { root.WelcomePage, ex });
                    try
                    {
                        // The fallback sets default.aspx only if that file exists in the web;
                        // otherwise the welcome page stays as it was.
                        if (!web.GetFile(@"default.aspx").Exists)
                        {
                            LogHelper.LogWithLevel(LogLevel.Warning, "No 'default.aspx' found at {0} - skipping default page settings", new object[] { web.Url });
                            break;
                        }
                        else
                        {
                            LogHelper.LogWithLevel(LogLevel.Info, "Settings home page to {0}", new object[] { web.Url });
                            root.WelcomePage = @"default.aspx";
                            root.Update();
                        }
                    }
                    catch
                    {
                        // Failures in the fallback are only logged, so the method never throws
                        // after the first attempt fails.
                        LogHelper.LogWithLevel(LogLevel.Warning, "Unable to set default page for {0} - {1}", new object[] { web.Url, ex });
                    }
                    break;
                }
            }
        }
        #endregion Private methods

        /// <summary>
        /// Derives from MarshalByRefObject, so callers in another application domain reach an
        /// instance through a proxy instead of a serialized copy.
        /// </summary>
        private class DomainQueryWorker : MarshalByRefObject
        {
            /// <summary>
            /// Returns every user of the membership provider whose name matches providerName
            /// exactly, read in pages of 200. If no provider matches, or an error occurs, it
            /// returns what was collected so far.
            /// </summary>
            public List<ADEntity> FindMembershipUsers(string providerName)
            {
                List<ADEntity> result = new List<ADEntity>();
                try
                {
                    LogHelper.LogInfo(ResourceStrings.zm(54230), new object[] { providerName });
                    LogHelper.LogInfo(ResourceStrings.zm(54188), new object[] { Membership.Providers.Count });
                    foreach (MembershipProvider provider in Membership.Providers)
                    {
                        // string.Compare without options is case-sensitive, so provider names must
                        // match in case.
                        if (string.Compare(provider.Name, providerName) != 0)
                            continue;

                        int pageIndex = 0;
                        while (true)
                        {
                            int totalRecords;
                            foreach (MembershipUser user in provider.GetAllUsers(pageIndex, 200, out totalRecords))
                            {
                                // The login name is the lowercased provider name, a fixed
                                // separator from the resource strings, and the user name as
                                // stored.
                                string loginName = user.ProviderName.ToLower() + ResourceStrings.zm(1428) + user.UserName;
                                ADEntity entity = new ADEntity(loginName, user.Email, loginName, user.UserName, user.Comment, false);
                                result.Add(entity);
                            }
                            pageIndex++;
                            // Paging ends once the collected count reaches the reported total. For
                            // example, with 450 users, pages 0, 1 and 2 give 200, 400 and 450
                            // entries, and the loop stops after page 2. With zero users, it stops
                            // after the first, empty page.
                            if (result.Count >= totalRecords)
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(ResourceStrings.zm(54157), new object[] { providerName, ex });
                }
                return result;
            }
        }

        /// <summary>
        /// The static delegate fields and the singleton Instance belong together: each instance
        /// method below fits the signature of one of the Converter or MatchEvaluator fields, so it
        /// can be bound to Instance.
        /// </summary>
        [Serializable]
        private sealed class DelegateCache
        {
            public static Converter<SPServer, SPServerData> ServerConverter;
            public static MatchEvaluator LowerCaseEvaluatorA;
            public static MatchEvaluator LowerCaseEvaluatorB;
            public static MatchEvaluator LowerCaseEvaluatorC;
            public static MatchEvaluator UpperCaseEvaluatorA;
            public static MatchEvaluator LowerCaseEvaluatorD;
            public static MatchEvaluator LowerCaseEvaluatorE;
            public static MatchEvaluator UpperCaseEvaluatorB;
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>
            /// Copies four server properties into a plain data object; Role and Version are stored
            /// as their string forms.
            /// </summary>
            internal SPServerData ToServerData(SPServer server)
            {
                return new SPServerData
                {
                    Address = server.Address,
                    Name = server.Name,
                    Role = server.Role.ToString(),
                    Version = server.Version.ToString()
                };
            }

            internal string ToLowerGroupA(Match match)
            {
                // Groups[0] is the whole match, so the matched text comes back lowercased.
                return match.Groups[0].Value.ToLower();
            }

            internal string ToLowerGroupB(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            internal string ToLowerGroupC(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            internal string ToUpperDashedA(Match match)
            {
                // The matched text is uppercased, then each occurrence of one resource string is
                // replaced by another.
                return match.Groups[0].Value.ToUpper().Replace(ResourceStrings.zm(9813), ResourceStrings.zm(9816));
            }

            internal string ToLowerMatchA(Match match)
            {
                // Match.ToString returns the matched text, so this gives the same result as the
                // Groups[0] variants.
                return match.ToString().ToLower();
            }

            internal string ToLowerMatchB(Match match)
            {
                return match.ToString().ToLower();
            }

            internal string ToUpperDashedB(Match match)
            {
                return match.Groups[0].Value.ToUpper().Replace(ResourceStrings.zm(9813), ResourceStrings.zm(9816));
            }
        }

        /// <summary>
        /// Collects the web templates of one site collection for one locale; Templates must be set
        /// to a list before LoadTemplates runs.
        /// </summary>
        private sealed class SiteTemplateContext
        {
            public SPSite Site;
            public string SiteUrl;
            public uint TemplateLocale;
            public List<RSTemplate> Templates;

            internal void LoadTemplates()
            {
                // The SPSite opened here stays in Site and is not disposed by this class, so
                // whoever holds the context has to release it.
                Site = new SPSite(SiteUrl);
                SPWebTemplateCollection webTemplates = Site.GetWebTemplates(TemplateLocale);
                SPWebTemplateCollection customTemplates = Site.GetCustomWebTemplates(TemplateLocale);
                // Built-in templates are added before custom ones, and both use the same locale.
                foreach (SPWebTemplate template in webTemplates)
                    Templates.Add(CreateTemplate(template));
                foreach (SPWebTemplate template in customTemplates)
                    Templates.Add(CreateTemplate(template));
            }
        }

        /// <summary>
        /// Finds the central administration URL; AdminUrls must be set to a list before
        /// CollectAdminUrls runs.
        /// </summary>
        private sealed class AdminUrlCollector
        {
            public List<string> AdminUrls;

            internal void CollectAdminUrls()
            {
                LogHelper.LogInfo(ResourceStrings.zm(54104), new object[0]);
                try
                {
                    // The first attempt takes the default-zone response URI of the local
                    // administration web application.
                    Uri adminUri = SPAdministrationWebApplication.Local.GetResponseUri(SPUrlZone.Default);
                    AdminUrls.Add(adminUri.ToString());
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(ResourceStrings.zm(54067), new object[] { ex });
                    LogHelper.LogInfo(ResourceStrings.zm(52465), new object[0]);
                    try
                    {
                        // The fallback reads the admin port URL through SPGlobalAdmin, which is
                        // disposed when the using block ends.
                        using (SPGlobalAdmin globalAdmin = new SPGlobalAdmin())
                        {
                            // A null port URL is turned into an exception so that it is logged and
                            // rethrown like any other fallback failure.
                            if (globalAdmin.AdminPortUrl == null)
                                throw new NullReferenceException(ResourceStrings.zm(52461));
                            AdminUrls.Add(globalAdmin.AdminPortUrl.ToString());
                            LogHelper.LogInfo(ResourceStrings.zm(52446), new object[] { globalAdmin.AdminPortUrl.ToString() });
                        }
                    }
                    catch (Exception innerEx)
                    {
                        LogHelper.LogInfo(ResourceStrings.zm(52395), new object[] { innerEx });
                        // Only a failure of the fallback reaches the caller; a failure of the
                        // first attempt alone is only logged.
                        throw;
                    }
                }
            }
        }

        private sealed partial class VirtualServerHolder
        {
            /// <summary>
            /// The list of virtual servers is held in a public field.
            /// </summary>
            public List<VirtualServer> Servers;
        }
    }
}
