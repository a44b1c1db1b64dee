/*
 * Implements part of a remote deployment service over the SharePoint server object model: it reads
 * site collections, webs, lists, fields, roles and navigation settings and returns them as XML
 * strings or as metadata objects through out parameters, and it also deletes list views. Each
 * public operation opens its web or site from a URL, reads what it needs, and disposes what it
 * opened in a finally block. Any failure is logged and rethrown to the caller as a
 * FaultException<ExceptionDetail>. Successful operations that return uint always return 0, so
 * callers learn of errors only from the fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing.Navigation;
using System.DirectoryServices;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2007Handler.Navigation;
using System.Security.Principal;
using System.Security.AccessControl;
using Newtonsoft.Json;
using srcXMLzator;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint.Taxonomy;
namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Private Functions

        /// <summary>
        /// Deletes the visible, writable views of a list. Hidden views and read-only views are left
        /// alone, and nothing is deleted from Survey lists. For Events lists the default view is
        /// kept unless clearNonDefaults is true. Progress is gathered in a StringBuilder and
        /// written out in one log entry at the end.
        /// </summary>
        private static void DeleteViews(SPList list, bool clearNonDefaults)
        {
            StringBuilder log = new StringBuilder();
            try
            {
                log.AppendFormat("Clearing existing views:\r\n");

                // The views are copied into a separate list first, so the deletions below don't
                // change the collection while it is being enumerated.
                List<SPView> Dlist = new List<SPView>(list.Views.Count);

                foreach (SPView view in list.Views)
                {
                    Dlist.Add(view);
                }
                foreach (SPView view in Dlist)
                {
                    if (view.Hidden == false)
                    {
                        if (view.ReadOnlyView == false)
                        {
                            // Skipping here keeps the calendar's default view. With
                            // clearNonDefaults true it is deleted like any other view.
                            if (list.BaseTemplate == SPListTemplateType.Events && view.DefaultView && !clearNonDefaults)
                            {
                                continue;
                            }
                            switch (list.BaseTemplate)
                            {
                                case SPListTemplateType.Survey:
                                    break;

                                default:
                                    {
                                        log.AppendFormat("deleting:{0} (baseView:{1})\r\n", view.Title, view.BaseViewID);
                                        // The view count is compared before and after the delete
                                        // to report the result. For example, 5 before and 4 after
                                        // logs "Deleted", while 5 and 5 logs "Not Deleted".
                                        int count_before = list.Views.Count;

                                        // A failure on one view is only logged, so the loop goes
                                        // on with the remaining views.
                                        try
                                        {
                                            list.Views.Delete(view.ID);
                                            int count_after = list.Views.Count;
                                            log.AppendFormat("Before ({0})    After ({1})", view.Title, (count_after < count_before) ? "Deleted" : "Not Deleted");
                                        }
                                        catch (Exception ex)
                                        {
                                            
                                            log.AppendFormat(string.Format("Exception While delete the list view ... {0}",view.Title),ex);
                                        }

                                    }
                                    break;
                            }
                        }
                    }
                }

                log.AppendFormat("Finished clearing views.\r\n");
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error in executing ClearList Function.", new object[] { e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                // Runs on success and on failure, so the partial log of deleted views is still
                // written when an exception escapes.
                LogHelper.LogInfo(log.ToString(), new object[0]);
            }
        }

        #endregion

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAllSubWebCollection(string siteUrl)
        {
            try
            {
                // The site is opened by URL and its AllWebs collection is serialized to XML; the
                // opened site is disposed afterwards.
                using (var site = SharePointUtils.OpenSite(siteUrl)) return GetWebsXml(site.AllWebs);
            }
            catch (Exception e)
            {
                // The argument array carries both the URL and the exception, although the format
                // string has only one placeholder.
                LogHelper.LogInfo("Error in executing GetAllSubWebCollection. Parameter siteUrl: {0}", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Returns XML for the direct child webs of the web at siteUrl only, unlike
        /// GetAllSubWebCollection, which uses every web in the site collection.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebCollection(string siteUrl)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                return GetWebsXml(web.Webs);
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error in executing GetWebCollection. Parameter siteUrl: {0}", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                // Runs on every path. It releases the web opened above together with the site it
                // belongs to.
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns XML for one web, chosen by URL. It can be the web at siteUrl itself or one of
        /// that web's direct children. Deeper descendants are never searched, and an empty string
        /// means no match was found.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Webs_GetWeb(string siteUrl, string webUrl)
        {
            SPWeb site = null;

            try
            {
                site = SharePointUtils.OpenWebByUrl(siteUrl);

                // An empty webUrl, "/" or the web's own URL, compared without regard to case, all
                // select the opened web itself instead of a child.
                if ((webUrl == "") || (webUrl == @"/") || EqualsIgnoreCase(webUrl, site.Url))
                    return BuildWebXml(site);

                foreach (SPWeb web in site.Webs)
                {
                    try
                    {
                        // The XML string is built before the finally block disposes the child web,
                        // so returning from inside the loop is fine.
                        if (EqualsIgnoreCase(web.Url, webUrl)) return BuildWebXml(web);
                    }
                    finally
                    {
                        // Every child web produced by enumerating Webs is disposed, whether or not
                        // it matched.
                        web.Dispose();
                    }
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error in executing Webs_GetWeb. Parameter siteUrl: {0}, webUrl: {1}", new object[] { siteUrl, webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(site);
            }
        }


        /// <summary>
        /// Collects the available site templates for a locale. A SiteTemplateState object carries
        /// the inputs into its LoadTemplates delegate and carries the result list back out.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSTemplate> GetSiteTemplates(string siteUrl, uint lcid)
        {
            List<RSTemplate> retval = null;
            SiteTemplateState state = new SiteTemplateState();
            state.SiteUrl = siteUrl;
            state.LocaleId = lcid;
            state.Site = null;
            try
            {
                state.Templates = new List<RSTemplate>();
                // LoadTemplates runs under the application pool identity, not the caller's. It
                // fills state.Templates, which was created just before the call.
                SPSecurity.RunWithElevatedPrivileges(state.LoadTemplates);
                retval = state.Templates;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error in executing GetSiteTemplates. Parameter siteUrl: {0}", new object[] { state.SiteUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally 
            {
                // If the delegate left an opened site in state.Site, it is disposed here, even
                // when loading failed.
                if(state.Site != null)
                {
                    state.Site.Dispose();
                }
            }

            return retval;
        }

        #region SiteData Service actions

        /// <summary>
        /// Builds the full metadata for one web. This covers subwebs and lists with timestamps, the
        /// property bag, template, current user, welcome page, role XML and navigation settings.
        /// Navigation is read in full only when readNavigation is true.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetWeb(
            string siteUrl,
            out RS_sWebMetadata sWebMetadata,
            out RS_sWebWithTime[] vWebs,
            out RS_sListWithTime[] vLists,
            out RS_sFPUrl[] vFPUrls,
            out string strRoles,
            out string[] vRolesUsers,
            out string[] vRolesGroups,
            bool readNavigation)
        {
            uint retVal = 0;

            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);

                // These are reached only after the web opened successfully. If opening fails, the
                // catch throws, so the out parameters need no value on that path.
                vWebs = null;
                vLists = null;
                vFPUrls = null;
                strRoles = null;
                vRolesUsers = null;
                vRolesGroups = null;

                // This must come first, because it creates sWebMetadata and sets the
                // ExternalSecurity and ValidSecurityInfo flags that the later steps read.
                FillWebMetadata(web, out sWebMetadata);

                GetSubwebsWithTime(web, out vWebs, siteUrl);

                GetListsWithTime(web, out vLists);

                CopyPropertyBag(web, sWebMetadata);

                sWebMetadata.WebTemplateId = web.WebTemplateId;
                sWebMetadata.WebTemplateName = web.WebTemplate;
                sWebMetadata.ConfigurationId = web.Configuration;
                sWebMetadata.CurrentUser = UserConverter.GetUserMetadata(web.CurrentUser);
                // The welcome page is joined to the web URL. For a web at U, "Pages/default.aspx"
                // gives "U/Pages/default.aspx", and an empty WelcomePage gives "U/".
                sWebMetadata.WelcomePageUrl = (string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? web.Url + @"/" : web.Url + @"/" + web.RootFolder.WelcomePage);

                // Role data is read only for webs whose own security was read successfully.
                // Otherwise strRoles and both role arrays stay null.
                if (!sWebMetadata.ExternalSecurity && sWebMetadata.ValidSecurityInfo)
                {
                    SPRoleCollection roles = web.Roles;
                    strRoles = roles.Xml;
                    vRolesUsers = new string[roles.Count];
                    vRolesGroups = new string[roles.Count];

                    // vRolesUsers and vRolesGroups are parallel arrays: index ar in each holds the
                    // users XML and the groups XML of the same role, in enumeration order.
                    int ar = 0;
                    foreach (SPRole role in roles)
                    {
                        vRolesUsers[ar] = role.Users.Xml;
                        vRolesGroups[ar] = role.Groups.Xml;
                        ar++;
                    }
                }
                // The navigation reader is resolved from the container. The top-bar and
                // quick-launch flags and the inheritance flag are set whatever the value of
                // readNavigation.
                INavigationMigrator navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
                sWebMetadata.OnTopLinkBar = navigationMigrator.OnTopNavigationBar(web);
                sWebMetadata.OnQuickLaunchNav = navigationMigrator.OnQuickLaunchNav(web);
                sWebMetadata.InheritCurrentNavigation = SafeGetInheritNavigation(web);

                if (readNavigation)
                {
                    sWebMetadata.QuickLaunch = navigationMigrator.ReadQuickLaunch(web);
                    LogHelper.LogAtLevel(LogLevel.Info, "QuickLaunch for site {0} is not null: {1}", new object[] { web.Title, sWebMetadata.QuickLaunch });

                    SPNavigationNodeCollection nodes = web.Navigation.TopNavigationBar;
                    // A null TopNavigationBar collection is only logged, and TopNavigationBar in
                    // the metadata is left unset.
                    if (nodes != null)
                    {
                        sWebMetadata.TopNavigationBar = navigationMigrator.ReadTopNavigationBar(nodes);
                        LogHelper.LogAtLevel(LogLevel.Info, "TopNavigationBar for site {0} is not null: {1}", new object[] { web.Title, sWebMetadata.TopNavigationBar });
                    }
                    else
                    {
                        LogHelper.LogAtLevel(LogLevel.Info, "TopNavigationBar for site {0} is null", new object[] { web.Title });
                    }

                    LogHelper.LogAtLevel(LogLevel.Info, "Getting GetExcludedGlobalNavURLsWithGuid for site {0}", new object[] { web.Title });
                    sWebMetadata.ExcludedUrlsWithGuid = navigationMigrator.GetExcludedGlobalNavURLsWithGuid(web);
                    LogHelper.LogAtLevel(LogLevel.Info, "Finished getting GetExcludedGlobalNavURLsWithGuid", new object[0]);

                    LogHelper.LogAtLevel(LogLevel.Info, "Getting GetExcludedCurrentNavURLsWithGuid for site {0}", new object[] { web.Title });
                    sWebMetadata.ExcludedCurrentNavUrlsWithGuid = navigationMigrator.GetExcludedCurrentNavURLsWithGuid(web);

                    LogHelper.LogAtLevel(LogLevel.Info, "Finished reading navigation", new object[0]);
                }

                // Failures while reading navigation flags or publishing state are logged and
                // swallowed, so the web metadata is still returned. Because the publishing checks
                // come after the flags in this block, they stay unset when reading the flags
                // fails.
                try
                {
                    if (readNavigation)
                    {
                        // Start reading the global settings array for navigation
                        Dictionary<string, bool> navFlags = DataUtils.GetIOC<IUtilities>().GetNavigationFlags(siteUrl);

                        // Exactly four flags means global and current navigation are configured
                        // separately, so each maps to its own property. Any other count maps only
                        // the two global keys, onto the combined IncludeSubSiteNavigation and
                        // IncludePageNavigation properties.
                        if (navFlags.Count == 4)
                        {
                            if (navFlags.TryGetValue(Constants.MatadataPropertyNames.GlobalNavigationIncludeSubSites, out bool includeSubSitesGlobal))
                                sWebMetadata.GlobalIncludeSubSites = includeSubSitesGlobal;
                            if (navFlags.TryGetValue(Constants.MatadataPropertyNames.GlobalNavigationIncludePages, out bool includePagesGlobal))
                                sWebMetadata.GlobalIncludePages = includePagesGlobal;
                            if (navFlags.TryGetValue(Constants.MatadataPropertyNames.CurrentNavigationIncludeSubSites, out bool includeSubSitesCurrent))
                                sWebMetadata.CurrentIncludeSubsites = includeSubSitesCurrent;
                            if (navFlags.TryGetValue(Constants.MatadataPropertyNames.CurrentNavigationIncludePages, out bool includePagesCurrent))
                                sWebMetadata.CurrentIncludePages = includePagesCurrent;
                        }
                        else
                        {
                            if (navFlags.TryGetValue(Constants.MatadataPropertyNames.GlobalNavigationIncludeSubSites, out bool includeSubSites))
                                sWebMetadata.IncludeSubSiteNavigation = includeSubSites;
                            if (navFlags.TryGetValue(Constants.MatadataPropertyNames.GlobalNavigationIncludePages, out bool includePages))
                                sWebMetadata.IncludePageNavigation = includePages;
                        }
                    }

                    sWebMetadata.IsPublishingActivated = SharePointUtils.HasPublishingFeature(web);
                    sWebMetadata.IsPublishingInfrastructureActivated = SharePointUtils.HasPublishingInfrastructure(web.Site);
                }
                catch (Exception ex)
                {
                    LogHelper.LogAtLevel(LogLevel.Info, "Navigation properties exceptions- ", new object[] { ex });
                }

                retVal = 0;
            }
            catch (Exception e)
            {
                LogHelper.LogAtLevel(LogLevel.Info, "Error in executing SiteData_GetWeb. Parameter siteUrl: {0}", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                // The parent web is disposed here, along with the web and its site below.
                if(web != null && web.ParentWeb != null)
                {
                    web.ParentWeb.Dispose();
                }

                SharePointUtils.DisposeWebAndSite(web);
            }

            return retVal;
        }

        /// <summary>
        /// Returns list metadata, security details and a name, title and type entry for each field
        /// of one list in the web at siteUrl. The metadata and the fields are read in separate try
        /// blocks so that their failures produce different faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetList(string siteUrl, string strListName, out RS_sListMetadata sListMetadata, out RS_sProperty[] vProperties)
        {
            SPList list = null;
            LogHelper.LogInfo("About to call SiteData_GetList soruceSiteUrl:{0}", new object[] { strListName });
            SPWeb web = null;
            try
            {
                try
                {
                    web = SharePointUtils.OpenWebByUrl(siteUrl);

                    sListMetadata = new RS_sListMetadata();
                    list = ResolveList(web, strListName, true, true);

                    sListMetadata.Title = list.Title;
                    sListMetadata.Description = list.Description;
                    sListMetadata.BaseType = list.BaseType.ToString();
                    sListMetadata.BaseTemplate = list.BaseTemplate.ToString();
                    sListMetadata.DefaultViewUrl = list.DefaultViewUrl;
                    sListMetadata.LastModified = list.LastItemModifiedDate;
                    sListMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
                    sListMetadata.Author = GetListAuthorName(list);
                    sListMetadata.ReadSecurity = list.ReadSecurity;

                    // With external security, fixed values are reported: inherited security,
                    // anonymous item viewing, and valid security info. Only anonymous access comes
                    // from the external provider.
                    if (HasExternalSecurity(web))
                    {
                        IExternalSecurityWeb externalSecurity = CreateExternalSecurity(web);
                        sListMetadata.InheritedSecurity = true;
                        sListMetadata.AllowAnonymousAccess = externalSecurity.GetAnonymousState();
                        sListMetadata.AnonymousViewListItems = true;
                        sListMetadata.ValidSecurityInfo = true;
                    }
                    else
                    {
                        // Access-denied handling is turned off for the duration of the reads, so
                        // that a permission failure appears here as UnauthorizedAccessException.
                        // The saved value is restored afterwards.
                        bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
                        SPSecurity.CatchAccessDeniedException = false;
                        try
                        {
                            sListMetadata.InheritedSecurity = !list.HasUniqueRoleAssignments;
                            // The anonymous mask decides two flags. A mask that includes
                            // ViewListItems sets both to true, a non-empty mask without it sets
                            // only AllowAnonymousAccess, and EmptyMask sets both to false.
                            sListMetadata.AllowAnonymousAccess = list.AnonymousPermMask64 != SPBasePermissions.EmptyMask;
                            sListMetadata.AnonymousViewListItems = (list.AnonymousPermMask64 & SPBasePermissions.ViewListItems) != SPBasePermissions.EmptyMask;
                            // Permission XML is sent only for lists with their own role
                            // assignments. Lists that inherit security return null here.
                            sListMetadata.Permissions = list.HasUniqueRoleAssignments ? list.Permissions.Xml : null;
                            sListMetadata.ValidSecurityInfo = true;
                        }
                        catch (Exception ex)
                        {
                            // Only access-denied errors are tolerated, and they just mark the
                            // security data as invalid. Any other exception goes on to the outer
                            // catch and becomes a fault.
                            if (!(ex is UnauthorizedAccessException))
                            {
                                throw;
                            }
                            sListMetadata.ValidSecurityInfo = false;
                        }
                        SPSecurity.CatchAccessDeniedException = catchAccessDenied;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.LogInfo("Error in executing SiteData_GetList. Parameter siteUrl: {0}", new object[] { siteUrl, e });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
                }

                // Field failures carry the "GetListFieldsError" fault code, so callers can tell
                // them apart from failures to open the web or read the list.
                try
                {
                    List<RS_sProperty> properties = new List<RS_sProperty>(list.Fields.Count);
                    foreach (SPField field in list.Fields)
                    {
                        RS_sProperty property = new RS_sProperty() { Name = field.InternalName, Title = field.Title };
                        // The type is the SPFieldType enum name, for example "Text" or "Lookup".
                        property.Type = field.Type.ToString();
                        properties.Add(property);
                    }
                    vProperties = properties.ToArray();
                }
                catch (Exception e)
                {
                    LogHelper.LogInfo("Error in reading the fields of list {0}", new object[] { list.Title, e });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message, new FaultCode("GetListFieldsError"));
                }
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }

            return 0;
        }

        /// <summary>
        /// Splits a URL into the URL of its site collection and the URL of the web it resolves to.
        /// For the root web the two values are the same, and for a subweb they differ.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint GetSiteAndWeb(string strUrl, out string strSite, out string strWeb)
        {
            uint retVal = 0;

            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(strUrl);

                strSite = web.Site.Url;
                strWeb = web.Url;
                retVal = 0;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error in executing GetSiteAndWeb. Parameter siteUrl: {0}", new object[] { strUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }

            return retVal;
        }

        #endregion
    }
}
