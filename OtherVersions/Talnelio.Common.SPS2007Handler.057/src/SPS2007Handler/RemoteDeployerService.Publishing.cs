/*
 * Wraps SharePoint Publishing calls so that farms without the Publishing assembly degrade
 * gracefully rather than fail. It covers publishing detection, page layout lookup, adding a web to
 * its parent's top navigation, and choosing a web's welcome page. It also defines small helper
 * classes for the service: a membership user reader, a holder of conversion and regex evaluator
 * methods, and collectors for web templates, Central Administration URLs and virtual servers. Most
 * public helpers log failures and return false, an empty or partial result, or nothing, instead of
 * rethrowing; the Central Administration collector is the one that rethrows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common;
using Navigation = Microsoft.SharePoint.Publishing.Navigation;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Publishing types are referenced only inside the non-inlined CheckPublishingWeb, so a
        /// missing Publishing assembly surfaces as a FileNotFoundException during that call, where
        /// the try below can catch it and return false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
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
        /// Same pattern as IsPublishingWeb, but for a site collection; any exception other than
        /// FileNotFoundException still propagates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPublishingSiteSafe(SPSite o)
        {
            try
            {
                return CheckPublishingSite(o);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Must stay a separate non-inlined method: if it were inlined, loading the Publishing
        /// assembly would happen while compiling the caller, outside its try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckPublishingWeb(SPWeb o)
        {
            return PublishingWeb.IsPublishingWeb(o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckPublishingSite(SPSite o)
        {
            return PublishingSite.IsPublishingSite(o);
        }

        //
        // Summary:
        //     Gathers the page layout names of the site, including its child webs.
        //
        // Parameters:
        //   site:
        //     The site that will be scanned for page layouts recursively
        //
        // Returns:
        //     List of page layout names; the names gathered so far if retrieval fails
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<string> GetPageLayoutNames(SPSite site)
        {
            // Created before the try so that the catch can return whatever names were added before
            // a failure.
            List<string> result = new List<string>();
            try
            {
                PublishingSite publishingSite = new PublishingSite(site);
                // recurse: true makes GetPageLayouts include layouts from child webs; duplicate
                // names are kept as returned.
                foreach (PageLayout row in publishingSite.GetPageLayouts(recurse: true))
                {
                    result.Add(row.Name);
                }
                return result;
            }
            catch
            {
                return result;
            }
        }

        //
        // Summary:
        //     Add a web to navigation bar of parent
        //
        // Parameters:
        //   web:
        //     The web to be added to navigation
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToParentTopNavigationBar(SPWeb web)
        {
            // A root web has no parent, so nothing is added for it.
            SPWeb parentWeb = web.ParentWeb;
            if (parentWeb == null)
            {
                return;
            }
            LogHelper.LogInfo(StringTable.zm(39169), new object[] { web.Title, web.ParentWeb.Title });
            // Stays null when the parent inherits shared navigation, so nodes are added only to a
            // parent that keeps its own top bar.
            SPNavigationNodeCollection spNavigationNodeCollection = null;
            if (!parentWeb.Navigation.UseShared)
            {
                spNavigationNodeCollection = web.ParentWeb.Navigation.TopNavigationBar;
            }
            if (spNavigationNodeCollection == null)
            {
                return;
            }
            try
            {
                SPNavigationNode node;
                // A plain navigation node is used only when none of the three publishing checks
                // succeeds; any one of them switches to the publishing node type. IsPublishingWeb
                // already absorbs a missing assembly itself, so the FileNotFoundException handler
                // below deals with failures from the other calls.
                if (!IsPublishingWeb(web.ParentWeb) && !SharePointUtils.HasPublishingInfrastructure(web.Site) && !SharePointUtils.HasPublishingFeature(web))
                {
                    node = SharePointUtils.CreateNavigationNode(web, web.Title);
                    spNavigationNodeCollection.AddAsLast(node);
                    LogHelper.LogInfo("Added simple web node '{0}' to parent TopNavigationBar", new object[] { web.Title, web.ParentWeb.Title });
                    return;
                }
                // The publishing node is created as an Area node inside the parent's collection
                // and must be committed with Update before it persists.
                node = Navigation.SPNavigationSiteMapNode.CreateSPNavigationNode(web.Title, web.Url, NodeTypes.Area, spNavigationNodeCollection);
                node.Update();
                LogHelper.LogInfo("Added web node '{0}' to parent TopNavigationBar as weblink url='{1}', type='{2}', parent='{3}'", new object[] { node.Title, node.Url, NodeTypes.Area.ToString(), web.ParentWeb.Title });
            }
            catch (SPException ex)
            {
                LogHelper.LogInfo("Couldn't add web node '{0}' to parent TopNavigationBar. Navigation parent web='{1}', error='{2}'.", new object[] { web.Title, web.ParentWeb.Title, ex });
            }
            catch (FileNotFoundException ex2)
            {
                LogHelper.LogInfo("Navigation failure guid='{0}', SPNavigationNodeCollection type='{1}', error='{2}'.", new object[] { web.Title, web.ParentWeb.Title, ex2 });
                try
                {
                    SPNavigationNode node2 = SharePointUtils.CreateNavigationNode(web, web.Title);
                    spNavigationNodeCollection.AddAsLast(node2);
                    LogHelper.LogInfo("Added simple web node '{0}' to parent TopNavigationBar", new object[] { web.Title, web.ParentWeb.Title });
                }
                catch (SPException arg)
                {
                    LogHelper.LogInfo("Couldn't add web node '{0}' to parent TopNavigationBar. Navigation parent web='{1}', error='{2}'.", new object[] { web.Title, web.ParentWeb.Title, arg });
                }
            }
        }

        //
        // Summary:
        //     Retrieves page layout file URL by name from the site.
        //
        // Parameters:
        //   site:
        //     The site to retrieve layout from
        //
        //   pageLayoutName:
        //     The page layout name to retrieve URL for
        //
        //   pageLayoutUrl:
        //     An out parameter with page layout URL
        //
        // Returns:
        //     True if page layout was found and False otherwise
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RetrieveLayoutPageUrl(SPSite site, string pageLayoutName, out string pageLayoutUrl)
        {
            LogHelper.LogInfo("Retrieving URL for page layout '{0}' in site '{1}'", new object[] { pageLayoutName, site.Url });
            // Set before any work, so the out value is an empty string whenever false is returned.
            pageLayoutUrl = string.Empty;
            bool result = false;
            try
            {
                PublishingSite publishingSite = new PublishingSite(site);
                PageLayoutCollection pageLayouts = publishingSite.PageLayouts;
                // The first layout whose Name matches without regard to case wins; for example, a
                // request for "articleleft" matches a layout named "ArticleLeft", and later
                // matches are ignored.
                foreach (PageLayout row in pageLayouts)
                {
                    if (string.Compare(row.Name, pageLayoutName, ignoreCase: true, CultureInfo.InvariantCulture) == 0)
                    {
                        // The result joins three comma-separated parts: the absolute URL built
                        // from the layout's server-relative URL, a "~"-prefixed string-table
                        // value, and the layout title.
                        pageLayoutUrl = string.Format("{0},~{1},{2}", site.MakeFullUrl(row.ServerRelativeUrl), StringTable.zm(22377), row.Title);
                        result = true;
                        break;
                    }
                }
                if (!result)
                {
                    LogHelper.LogInfo("No match for page layout '{0}' was found in layout document library '{1}' at site '{2}'", new object[] { pageLayoutName, pageLayouts.LayoutsDocumentLibrary.RootFolder.Url, site.Url });
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to retrieve the url for page layout '{0}'. Site url='{1}'. Inner exception : {2}", new object[] { pageLayoutName, site.Url, ex });
                result = false;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetWelcomePage(SPWeb web)
        {
            SPFolder rootFolder = web.RootFolder;
            // The WelcomePage app setting overrides the current welcome page. With no setting and
            // an existing welcome page, nothing changes; with no setting and no current welcome
            // page, execution continues with the empty value.
            string text = ConfigurationManager.AppSettings["WelcomePage"];
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(rootFolder.WelcomePage))
            {
                return;
            }
            LogHelper.LogAtLevel(LogLevel.Verbose, "WelcomePage is defined in the TalnelioDeployModifiers.config. Modification Setting WelcomePage will apply setting {0} for web {1}", new object[] { text, web.Url });
            try
            {
                // Any exception in this block, including the missing-file exception thrown below,
                // leads to the default.aspx fallback in the catch.
                SPFile file = web.GetFile(text);
                if (!file.Exists)
                {
                    throw new TalnelioException("Welcome page file '{0}' doesn't exist. Modification Setting WelcomePage will not be applied", new object[] { text });
                }
                rootFolder.WelcomePage = text;
                // The root folder change takes effect only after Update.
                rootFolder.Update();
                LogHelper.LogAtLevel(LogLevel.Verbose, "WelcomePage in web {0} is set to {1}", new object[] { rootFolder.WelcomePage, web.Url });
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Verbose, StringTable.zm(40542), new object[] { rootFolder.WelcomePage, ex });
                try
                {
                    // Fallback: default.aspx is used only if it exists in the web; otherwise a
                    // warning is logged and the welcome page stays as it was.
                    SPFile file2 = web.GetFile("default.aspx");
                    if (!file2.Exists)
                    {
                        LogHelper.LogAtLevel(LogLevel.Warning, "No welcome page was set. In addition default page default.aspx doesn't exist. Page could not be created in web {0}", new object[] { web.Url });
                        return;
                    }
                    LogHelper.LogAtLevel(LogLevel.Verbose, "Welcome Page could not be set. Default page default.aspx will be used {0}", new object[] { web.Url });
                    rootFolder.WelcomePage = "default.aspx";
                    rootFolder.Update();
                }
                catch
                {
                    LogHelper.LogAtLevel(LogLevel.Warning, "WelcomePage in web '{0}' could not be set. no welcome page file '{1}' exists", new object[] { web.Url, ex });
                }
            }
        }

        private static readonly string[] defaultNames = new string[2]
        {
            "MOSS",
            "Talnelio"
        };

        /// <summary>
        /// Derives from MarshalByRefObject, so an instance can be called across an application
        /// domain boundary by reference.
        /// </summary>
        private class MembershipUserReader : MarshalByRefObject
        {
            /// <summary>
            /// Lists every user of the membership provider whose name exactly and case-sensitively
            /// equals the login argument. It returns an empty list when no provider matches and a
            /// partial list if a provider throws.
            /// </summary>
            public List<ADEntity> GetMatchingUsers(string login)
            {
                string name = null;
                ADEntity item = null;
                List<ADEntity> list = new List<ADEntity>();
                try
                {
                    LogHelper.LogInfo("SPSecurity.GetIdentityFromUser({0}) Urn: ", new object[] { login });
                    LogHelper.LogInfo("Membership provideres : {0}", new object[] { Membership.Providers.Count });
                    foreach (MembershipProvider provider in Membership.Providers)
                    {
                        if (string.Compare(provider.Name, login) != 0)
                        {
                            continue;
                        }
                        int pageIndex = 0;
                        while (true)
                        {
                            int total;
                            // Users are read in pages of 200; total is the provider's reported
                            // overall user count.
                            MembershipUserCollection allUsers = provider.GetAllUsers(pageIndex, 200, out total);
                            foreach (MembershipUser user in allUsers)
                            {
                                // Each entity's name has the form "provider:user" with the
                                // provider name lowercased; for example, provider "LdapMembership"
                                // and user "jdoe" give "ldapmembership:jdoe".
                                name = user.ProviderName.ToLower() + ":" + user.UserName;
                                item = new ADEntity(name, user.Email, name, user.UserName, user.Comment, isGroup: false);
                                list.Add(item);
                            }
                            pageIndex++;
                            // Paging stops once the accumulated list holds at least the reported
                            // total.
                            if (list.Count >= total)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("GetUserByLogin failed, login : {0}, inner exception : {1}", new object[] { login, ex });
                }
                return list;
            }
        }

        /// <summary>
        /// Holds static slots for an SPServer converter and regex MatchEvaluator delegates, plus a
        /// shared Instance whose methods fit those delegate types.
        /// </summary>
        [Serializable]
        private sealed class NameReplacerCache
        {
            public static Converter<SPServer, SPServerData> ServerConverter;

            public static MatchEvaluator LowerGroupEvaluator;

            public static MatchEvaluator LowerGroupEvaluatorAlt;

            public static MatchEvaluator LowerGroupEvaluatorSecond;

            public static MatchEvaluator UpperReplaceEvaluator;

            public static MatchEvaluator LowerMatchEvaluator;

            public static MatchEvaluator LowerMatchEvaluatorAlt;

            public static MatchEvaluator UpperReplaceEvaluatorAlt;

            public static readonly NameReplacerCache Instance = new NameReplacerCache();

            /// <summary>
            /// Copies the server's address and name, and turns Role and Version into strings so the
            /// data carries no SharePoint object types.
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

            /// <summary>
            /// Groups[0] is the whole match, so the three GroupValueToLower variants and the two
            /// MatchToLower variants all return the full matched text in lowercase.
            /// </summary>
            internal string GroupValueToLower(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            internal string GroupValueToLowerAlt(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            internal string GroupValueToLowerSecond(Match match)
            {
                return match.Groups[0].Value.ToLower();
            }

            /// <summary>
            /// Uppercases the whole match and then replaces one string-table value with another;
            /// the replacement runs after uppercasing, so it acts on uppercase text.
            /// </summary>
            internal string GroupValueToUpperReplaced(Match match)
            {
                return match.Groups[0].Value.ToUpper().Replace(StringTable.zm(27100), StringTable.zm(27097));
            }

            internal string MatchToLower(Match match)
            {
                return match.ToString().ToLower();
            }

            internal string MatchToLowerAlt(Match match)
            {
                return match.ToString().ToLower();
            }

            internal string GroupValueToUpperReplacedAlt(Match match)
            {
                return match.Groups[0].Value.ToUpper().Replace(StringTable.zm(27100), StringTable.zm(27097));
            }
        }

        /// <summary>
        /// Fields must be filled before LoadTemplates runs: SiteUrl and LocaleId select the site
        /// and language, and Templates must already be a non-null list that receives the results.
        /// </summary>
        private sealed class SiteTemplateState
        {
            public SPSite Site;

            public string SiteUrl;

            public uint LocaleId;

            public List<RSTemplate> Templates;

            /// <summary>
            /// Opens a new SPSite and keeps it in Site; this method does not dispose it.
            /// </summary>
            internal void LoadTemplates()
            {
                Site = new SPSite(SiteUrl);
                SPWebTemplateCollection webTemplates = Site.GetWebTemplates(LocaleId);
                SPWebTemplateCollection customWebTemplates = Site.GetCustomWebTemplates(LocaleId);
                // Standard web templates are appended first, then custom ones, all converted by
                // CreateRemoteTemplate; templates that appear in both collections are added twice.
                foreach (SPWebTemplate template in webTemplates)
                {
                    Templates.Add(RemoteDeployerService.CreateRemoteTemplate(template));
                }
                foreach (SPWebTemplate customTemplate in customWebTemplates)
                {
                    Templates.Add(RemoteDeployerService.CreateRemoteTemplate(customTemplate));
                }
            }
        }

        private sealed class AdminUrlCollector
        {
            /// <summary>
            /// Must be non-null before CollectAdminUrls is called; at most one URL is added per
            /// call.
            /// </summary>
            public List<string> Urls;

            internal void CollectAdminUrls()
            {
                LogHelper.LogInfo(StringTable.zm(40153), new object[0]);
                try
                {
                    // First tries the default-zone URL of the local Central Administration web
                    // application.
                    Uri responseUri = ((SPWebApplication)SPAdministrationWebApplication.Local).GetResponseUri(SPUrlZone.Default);
                    Urls.Add(responseUri.ToString());
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(39986), new object[] { ex });
                    LogHelper.LogInfo(StringTable.zm(40048), new object[0]);
                    try
                    {
                        // Fallback: reads the admin port URL from SPGlobalAdmin and disposes it
                        // afterwards; a null URL is turned into an exception so that it takes the
                        // same failure path.
                        using (SPGlobalAdmin globalAdmin = new SPGlobalAdmin())
                        {
                            if (globalAdmin.AdminPortUrl == null)
                            {
                                throw new NullReferenceException(StringTable.zm(40020));
                            }
                            Urls.Add(globalAdmin.AdminPortUrl.ToString());
                            LogHelper.LogInfo(StringTable.zm(40007), new object[] { globalAdmin.AdminPortUrl.ToString() });
                        }
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.LogInfo(StringTable.zm(33706), new object[] { ex2 });
                        // Rethrown, so a caller sees an exception only when both lookups fail.
                        throw;
                    }
                }
            }
        }

        private sealed partial class VirtualServerCollector
        {
            /// <summary>
            /// List of VirtualServer entries held by this collector.
            /// </summary>
            public List<VirtualServer> Servers;
        }
    }
}
