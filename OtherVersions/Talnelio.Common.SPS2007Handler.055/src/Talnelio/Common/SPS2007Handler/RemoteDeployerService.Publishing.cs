using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.IO;
using System.Xml.Schema;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Navigation;
using System.Web;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Security;
using Microsoft.Office.DocumentManagement.DocumentSets;
using System.Web.Security;
using Talnelio.Common.RedirectorService;
using System.Configuration;
using System.Xml.XPath;

using Talnelio.Common.SPO.DeployerService;

using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// SharePoint Deploy Service
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Derives from MarshalByRefObject so that an instance created in another AppDomain is
        /// called by reference and runs against that domain's Membership configuration.
        /// </summary>
        private class MembershipUserCollector : MarshalByRefObject
        {
            /// <summary>
            /// Returns users only from the provider whose name equals the query; any failure is
            /// logged and whatever was collected up to that point is returned, so the result may be
            /// partial or empty.
            /// </summary>
            public List<ADEntity> CollectMembershipUsers(string query)
            {
                string newDn;
                ADEntity newEntity;
                List<ADEntity> list = new List<ADEntity>();
                try
                {
                    LogHelper.WriteInfoLog("Searching users that {0}", new object[] { query });
                    LogHelper.WriteInfoLog("Providers Count:{0}", new object[] { Membership.Providers.Count });
                    foreach (MembershipProvider provider in Membership.Providers)
                    {
                        int totalRecords;
                        // Ordinal, case-sensitive comparison, so the query must match the provider
                        // name exactly.
                        if (String.Compare(provider.Name, query) == 0)
                        {
                            int pageIndex = 0;
                            while (true)
                            {
                                int countBeforePage = list.Count;
                                // Reads the provider in pages of 200 users, starting at page 0.
                                foreach (MembershipUser user in provider.GetAllUsers(pageIndex, 200, out totalRecords))
                                {
                                    // The account name is the lower-cased provider name, a
                                    // backslash and the user name; provider "Forms" and user
                                    // "UserA" give "forms\UserA".
                                    newDn = user.ProviderName.ToLower() + "\\" + user.UserName;
                                    // The same string is used as both the first and third
                                    // constructor argument.
                                    newEntity = new ADEntity(newDn, user.Email, newDn, user.UserName, user.Comment, false);
                                    list.Add(newEntity);
                                }
                                pageIndex++;
                                // Paging stops once the collected count reaches the total the
                                // provider reported for the last page read, or when a page comes
                                // back empty.
                                if (list.Count >= totalRecords || list.Count == countBeforePage)
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Failed get a list of users that {0}. Server error description{1}", new object[] { query, ex });
                }
                return list;
            }
        }

        private static readonly string[] DefaultNames = { StringResolver.GetString(51162), StringResolver.GetString(50214) };

        /// <summary>
        /// set the navigation properties
        /// </summary>
        /// <param name="includeSubSitesInNavigation">Whether sub sites are shown in the navigation.</param>
        /// <param name="includePagesInNavigation">Whether pages are shown in the navigation.</param>
        /// <param name="web">The web.</param>
        /// <param name="webUrl">The web URL used for logging.</param>
        private static void ApplyNavigationSettings(bool includeSubSitesInNavigation, bool includePagesInNavigation, SPWeb web, string webUrl)
        {
            // Webs without a publishing wrapper are left untouched.
            PublishingWeb publishingWebget = PublishingWeb.GetPublishingWeb(web);
            if (publishingWebget == null)
            {
                return;
            }

            LogHelper.WriteInfoLog("Configuring navigation for {0}, IncludeSubSitesInNavigation={1}, IncludePagesInNavigation={2}", new object[] { includeSubSitesInNavigation, includePagesInNavigation, webUrl });

            // Ordering is set to manual together with the two flags, and a single Update persists
            // all three.
            publishingWebget.NavigationOrderingMethod = OrderingMethod.Manual;
            publishingWebget.IncludeSubSitesInNavigation = includeSubSitesInNavigation;
            publishingWebget.IncludePagesInNavigation = includePagesInNavigation;
            publishingWebget.Update();

            // Close releases the wrapper obtained above once the changes are saved.
            publishingWebget.Close();
        }


        /// <summary>
        /// Determines whether the web specified is a publishing web
        /// </summary>
        /// <param name="web">The web.</param>
        /// <returns>True if it is and false otherwise</returns>
        public static bool IsPublishingWeb(SPWeb web)
        {
            // A FileNotFoundException from the publishing API is reported as "not a publishing
            // web" instead of being thrown to the caller.
            try
            {
                return IsPublishingWebCore(web);
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }
        /// <summary>
        /// Determines whether the specified web site is publishing site
        /// </summary>
        /// <param name="web">The web site.</param>
        /// <returns>True if it is and false otherwise</returns>
        private static bool IsPublishingSiteSafe(SPSite web)
        {
            // Same rule as IsPublishingWeb, applied to a site collection.
            try
            {
                return IsPublishingSiteCore(web);
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the publishing API whether the web is a publishing web
        /// </summary>
        /// <param name="web">The web.</param>
        /// <returns>True if it is and false otherwise</returns>
        private static bool IsPublishingWebCore(SPWeb web)
        {
            return PublishingWeb.IsPublishingWeb(web);
        }

        /// <summary>
        /// Asks the publishing API whether the site is a publishing site
        /// </summary>
        /// <param name="web">The web site.</param>
        /// <returns>True if it is and false otherwise</returns>
        private static bool IsPublishingSiteCore(SPSite web)
        {
            return PublishingSite.IsPublishingSite(web);
        }

        /// <summary>
        /// Returns list of page layouts that are available in the Sharepoint site
        /// </summary>
        /// <param name="web">The web.</param>
        /// <returns>layouts names collection</returns>
        private static List<string> GetPageLayoutNames(SPSite web)
        {


            List<string> layoutslist = new List<string>();
            try
            {
                // Any failure here returns the names gathered so far, so callers may get a partial
                // or empty list rather than an exception.
                PublishingSite publishingSite = new PublishingSite(web);
                foreach (PageLayout pageLayout in publishingSite.GetPageLayouts(true))
                {
                    layoutslist.Add(pageLayout.Name);
                }
                return layoutslist;
            }
            catch
            {
                return layoutslist;
            }
        }


        /// <summary>
        /// Adds web to the navigation of its parent NavigationBar
        /// </summary>
        /// <param name="web">The web.</param>
        public static void AddToParentTopNavigationBar(SPWeb web)
        {
            // A root web has no parent, so nothing is added for it.
            SPWeb currentWeb = web.ParentWeb;
            if (currentWeb == null)
            {
                return;
            }

            LogHelper.WriteInfoLog(
                 "{0} web will not be added to the PARENT top site navigation of {1} site because the PARENT site does not have its own navigation and uses the parent one",
                 new object[] { web.Title, web.ParentWeb.Title });

            SPNavigationNodeCollection navnodecollection = null;
            // When the parent inherits its navigation, the collection stays null and the web is
            // not added.
            if (!currentWeb.Navigation.UseShared)
            {
                navnodecollection = web.ParentWeb.Navigation.TopNavigationBar;
            }
            if (navnodecollection != null)
            {
                try
                {
                    // Publishing parents get a publishing navigation node of type Area; other
                    // parents get a plain node appended at the end.
                    if (IsPublishingWeb(web.ParentWeb) || SharePointUtils.HasPublishingInfrastructure(web.Site) || SharePointUtils.HasPublishingFeature(web))
                    {
                        // The node is created inside the collection that is passed in, and Update
                        // saves it.
                        SPNavigationNode resultNode = Microsoft.SharePoint.Publishing.Navigation.SPNavigationSiteMapNode.CreateSPNavigationNode(web.Title, web.Url,
                           NodeTypes.Area, navnodecollection);
                        resultNode.Update();
                        LogHelper.WriteInfoLog("{0} web with node {1} url {2} was added to PARENT {3} top navigation heading collection.",
                            new object[] { resultNode.Title, resultNode.Url, NodeTypes.Area.ToString(), web.ParentWeb.Title });
                    }
                    else
                    {
                        SPNavigationNode resultNode = SharePointUtils.CreateNavigationNode(web, web.Title);

                        // The node is appended last, so it appears after the existing top
                        // navigation entries.
                        navnodecollection.AddAsLast(resultNode);
                        LogHelper.WriteInfoLog("{0} web will not be added to the PARENT top site navigation of {1} site because it is present in the navigation",
                              new object[] { web.Title, web.ParentWeb.Title });
                    }
                }
                catch (SPException ex)
                {
                    LogHelper.WriteInfoLog("{0} web was not added to the PARENT {1} top navigation: {2}", new object[] { web.Title, web.ParentWeb.Title, ex });
                    // no need to finalize the process - it might fail because of many reasons: security, the navigation node (as a custom object of a different type) does 
                    // not exist etc
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.WriteInfoLog("{0} web was not added to the PARENT {1} top navigation because of the FileNotFoundException: {2}", new object[] { web.Title, web.ParentWeb.Title, ex });
                    // After a FileNotFoundException, a plain node is added instead; a second
                    // SharePoint error is only logged.
                    try
                    {
                        SPNavigationNode resultNode = SharePointUtils.CreateNavigationNode(web, web.Title);
                        navnodecollection.AddAsLast(resultNode);
                    }
                    catch (SPException ex2)
                    {
                        LogHelper.WriteInfoLog("{0} web was not added to the PARENT {1} top navigation: {2}", new object[] { web.Title, web.ParentWeb.Title, ex2 });
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the layout page url.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="pageLayoutName">Name of the page layout.</param>
        /// <param name="pageLayoutUrl">The page layout URL.</param>
        /// <returns>bool - true - page find, false - not.</returns>
        public static bool RetrieveLayoutPageUrl(SPSite site, string pageLayoutName, out string pageLayoutUrl)
        {
            LogHelper.WriteInfoLog("Page layout with name[{0}] on site[{1}] not found.", new object[] { pageLayoutName, site.Url });

            // The URL stays empty whenever no layout matches or the lookup fails.
            pageLayoutUrl = string.Empty;

            bool isFind = false;

            try
            {
                PublishingSite publishingSite = new PublishingSite(site);
                PageLayoutCollection pageLayoutCollection = publishingSite.PageLayouts;
                
                    foreach (PageLayout pageLoyout in pageLayoutCollection)
                    {
                        // Names are compared case-insensitively with the invariant culture, and
                        // the first layout that matches is used.
                        if (string.Compare(pageLoyout.Name, pageLayoutName,
                            true, 
                            System.Globalization.CultureInfo.InvariantCulture) != 0)
                        {
                            continue;
                        }

                        // The result combines the absolute layout URL and the layout title,
                        // separated by a comma and a space.
                        pageLayoutUrl = string.Format("{0}, {1}", site.MakeFullUrl(pageLoyout.ServerRelativeUrl), pageLoyout.Title);
                        isFind = true;
                        break;
                    }

                if (!isFind)
                {
                    LogHelper.WriteInfoLog("Page layout with name[{0}] on library[{1}] at site[{2}] not found.",
                        new object[] { pageLayoutName, pageLayoutCollection.LayoutsDocumentLibrary.RootFolder.Url, site.Url });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Page layout find error with name[{0}] at site[{1}].", new object[] { pageLayoutName, site.Url, ex });
                // Any error while looking up the layout is logged and reported as "not found".
                return false;
            }

            return isFind;
        }

        /// <summary>
        /// Sets the home page for web
        /// </summary>
        /// <param name="web">The web.</param>
        private static void SetWelcomePage(SPWeb web)
        {
            SPFolder webFolder = web.RootFolder;
            // look for home page url
            string homePageName = ConfigurationManager.AppSettings["MigratorDefaultHomepage"];

            // in case the app config is not set use the page that appears on the root
            if (string.IsNullOrEmpty(homePageName) && !string.IsNullOrEmpty(webFolder.WelcomePage))
            {
                return;
            }
            LogHelper.WriteLevelLog(LogLevel.Trace, StringResolver.GetString(50802), new object[] { homePageName, web.Url });
            try
            {
                // The configured page is applied only if the file exists in this web.
                if (web.GetFile(homePageName).Exists)
                {
                    // store the requested temporarily - if it is not found or some other problem happens
                    // use the original 
                    webFolder.WelcomePage = homePageName;
                    webFolder.Update();
                    LogHelper.WriteLevelLog(LogLevel.Trace, "Chosen home page: \"{0}\" for {1}.", new object[] { webFolder.WelcomePage, web.Url });
                }
                else
                {
                    // Throwing here sends a missing page down the same fallback path as any other
                    // failure.
                    throw new TalnelioException(
                        "Home page \'{0}\' - the requested home page was not found on the site. The home page stays the original.\r\n{1}",
                        new object[] { homePageName });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLevelLog(LogLevel.Trace, "Setting the home page of site \"{0}\" failed.\r\n Default home page will be used.\r\n{1}", new object[] { webFolder.WelcomePage, ex });

                // return "default.aspx" to the welcomepage
                try
                {
                    // The fallback is "default.aspx", and it is applied only if that file exists
                    // in the web.
                    if (web.GetFile("default.aspx").Exists)
                    {
                        LogHelper.WriteLevelLog(LogLevel.Trace, "Chosen home page: \"default.aspx\" for {0}.", new object[] { web.Url });

                        // set the welcome page to the original
                        webFolder.WelcomePage = "default.aspx";
                        webFolder.Update();
                    }
                    else
                    {
                        LogHelper.WriteLevelLog(LogLevel.AllLogingInformation,
                            "Setting the home page: default.aspx of web \"{0}\" failed becasue the file does not exists",
                            new object[] { web.Url });
                    }
                }
                catch
                {
                    LogHelper.WriteLevelLog(LogLevel.AllLogingInformation, "Setting the home page of web of site \"{0}\" failed!", new object[] { web.Url, ex });
                }
            }
        }
    }
}
