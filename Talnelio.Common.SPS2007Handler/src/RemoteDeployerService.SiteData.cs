/*
 * Reads SharePoint 2007 site data for remote callers: XML listings of webs, a single web, the
 * available site templates, detailed web and list metadata, and the site and web URLs behind an
 * address. Each public operation opens an SPWeb or SPSite, builds its answer from it, and releases
 * the objects in a finally or using block, so nothing opened here outlives the call. Failures are
 * logged through LogHelper and rethrown as FaultException<ExceptionDetail>, so the client receives
 * the exception message. The exception is SiteData_GetWeb, which logs and swallows failures in its
 * navigation-flag and publishing checks. PruneListViews is a private helper that deletes visible,
 * editable views from a list and logs a trace of what it did.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler.Navigation;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Deletes every view of oSPList that is neither hidden nor read-only, and never touches a
        /// discussion board. includeDefaultView is consulted only for Events lists, where the
        /// default view is kept unless it is true; on other list types the default view is deleted
        /// like any other visible view. Progress goes into sbuilder, and the finally block writes
        /// it to the log however the method ends.
        /// </summary>
        private static void PruneListViews(SPList oSPList, bool includeDefaultView)
        {
            StringBuilder sbuilder = new StringBuilder();
            try
            {
                sbuilder.AppendFormat("Welcome to RSDeleteAllCustomViews method.");

                // The views are copied into a separate list first, so the deletions below do not
                // change the collection being enumerated.
                List<SPView> _spList = new List<SPView>(oSPList.Views.Count);
                foreach (SPView vie in oSPList.Views)
                    _spList.Add(vie);

                foreach (SPView view in _spList)
                {
                    if (view.Hidden || view.ReadOnlyView)
                        continue;

                    if (oSPList.BaseTemplate == SPListTemplateType.Events && view.DefaultView && !includeDefaultView)
                        continue;

                    if (oSPList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                        continue;

                    sbuilder.AppendFormat("View {0} (BaseID {1}) is a custom view.", view.Title, view.BaseViewID);
                    // The count is taken before and after the delete to record whether the
                    // collection actually shrank. For example, 5 then 4 logs "D", and 5 then 5
                    // logs "NotD".
                    int currCount = oSPList.Views.Count;
                    try
                    {
                        oSPList.Views.Delete(view.ID);
                        int newCount = oSPList.Views.Count;
                        sbuilder.AppendFormat("View {0} DELETED ({1}).", view.Title, (newCount < currCount ? "D" : "NotD"));
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is recorded in the trace and the loop moves on to the
                        // next view instead of aborting.
                        sbuilder.AppendFormat(string.Format("Could not delete view {0}.", view.Title), ex);
                    }
                }
                sbuilder.AppendFormat("Out of RSDeleteAllCustomViews method.");
            }
            catch (Exception ex)
            {
                // Only failures outside the per-view try, such as reading the view collection,
                // reach this handler and become a fault.
                LogHelper.LogMessage("RSDeleteAllCustomViews", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the trace is logged even when a fault is
                // thrown.
                LogHelper.LogMessage(sbuilder.ToString());
            }

        }
        /// <summary>
        /// Returns XML for site.AllWebs, every web in the site collection at siteUrl.
        /// GetWebCollection, by contrast, returns only the direct children of one web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAllSubWebCollection(string siteUrl)
        {
            try
            {
                // The SPSite returned by OpenSite is disposed once the XML has been built.
                using (var site = SharePointHelper.OpenSite(siteUrl))
                    return BuildWebsXml(site.AllWebs);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("RemoteDeployerService.GetAllSubWebCollection({0}) -> Error:{1}", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns XML for the direct child webs (web.Webs) of the web opened from siteUrl.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebCollection(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                return BuildWebsXml(web.Webs);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("RemoteDeployerService.GetWebCollection({0}) -> Error:{1}", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs even when OpenWeb threw, in which case web is still null.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Webs_GetWeb(string siteUrl, string webUrl)
        {
            SPWeb wb = null;
            try
            {
                wb = SharePointHelper.OpenWeb(siteUrl);
                if (webUrl == "" || webUrl == "/" || EqualsIgnoreCase(webUrl, wb.Url))
                    return BuildWebXml(wb);

                // Each child SPWeb is disposed by the using, including the matching one, because
                // BuildWebXml has already produced its string before return leaves the using
                // block.
                foreach (SPWeb web in wb.Webs)
                    using (web)
                        if (EqualsIgnoreCase(web.Url, webUrl))
                            return BuildWebXml(web);

                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("WebsService.Webs_GetWeb (siteUrl:'{0}', swebURL:'{1}') -> Error:{2}", siteUrl, webUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(wb);
            }
        }
        /// <summary>
        /// Lists the web templates available in the site collection for lcid. The SPSite is created
        /// inside the elevated delegate so it carries the elevated identity. It is assigned to the
        /// outer variable so the finally block can dispose it. The four count fields are always 0,
        /// and every template gets the same ImageUrl, taken from the root web's root folder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSTemplate> GetSiteTemplates(string siteUrl, uint lcid)
        {
            SPSite site = null;
            try
            {
                List<RSTemplate> templateLs = new List<RSTemplate>();

                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    site = new SPSite(siteUrl);
                    var oWeb = site.RootWeb;
                    foreach (SPWebTemplate webTemplate in site.GetWebTemplates(lcid))
                    {
                        RSTemplate template = new RSTemplate();
                        template.Id = webTemplate.Id;
                        template.Title = webTemplate.Title;
                        template.Name = webTemplate.Name;
                        template.IsCustom = webTemplate.IsCustomTemplate;
                        template.DocumentLibraryCount = 0;
                        template.ListTemplateCount = 0;
                        template.Configuration = (int)webTemplate.Configuration;
                        template.ImageUrl = oWeb.RootFolder.SiteImageUrl;
                        template.WebPartCount = 0;
                        template.WebPartGalleryCount = 0;
                        templateLs.Add(template);
                    }
                });
                return templateLs;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetSiteTemplates({0}) -> Error:{1}", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (site != null)
                    site.Dispose();
            }
        }

        /// <summary>
        /// Fills sWebMetadata and the out arrays for the web at siteUrl and returns 0 on success.
        /// Sub-webs and lists come first, followed by template, user and welcome-page data. Role
        /// XML is added only when security is valid and not external. Navigation details are
        /// included only when readNavigation is true. The publishing checks run in every case.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetWeb(string siteUrl, out RS_sWebMetadata sWebMetadata, out RS_sWebWithTime[] vWebs, out RS_sListWithTime[] vLists, out RS_sFPUrl[] vFPUrls, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // The out parameters start as null so that any the later steps don't fill, such as
                // the role arrays when the security section is skipped, still have a defined
                // value.
                vWebs = null;
                vLists = null;
                vFPUrls = null;
                strRoles = null;
                vRolesUsers = null;
                vRolesGroups = null;

                // BuildWebMetadata assigns sWebMetadata, so it must run before any line below that
                // writes to it.
                BuildWebMetadata(web, out sWebMetadata);
                GetSubWebsWithTime(web, out vWebs, siteUrl);
                GetListsWithTime(web, out vLists);
                CopyWebProperties(web, sWebMetadata);
                sWebMetadata.WebTemplateId = web.WebTemplateId;
                sWebMetadata.WebTemplateName = web.WebTemplate;
                sWebMetadata.ConfigurationId = web.Configuration;
                sWebMetadata.CurrentUser = UserHelper.GetUserInfo(web.CurrentUser);

                sWebMetadata.WelcomePageUrl = string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? string.Concat(web.Url, "/Home.aspx") : string.Concat(web.Url, "/", web.RootFolder.WelcomePage);
                //security section
                if (!sWebMetadata.ExternalSecurity &&
                    sWebMetadata.ValidSecurityInfo)
                {
                    SPRoleCollection roleCollection = web.Roles;
                    strRoles = roleCollection.Xml;

                    // Both arrays are sized to the role count and filled with the same index i in
                    // enumeration order. As a result, vRolesUsers[i] and vRolesGroups[i] always
                    // describe the same role.
                    vRolesUsers = new string[roleCollection.Count];
                    vRolesGroups = new string[roleCollection.Count];

                    int i = 0;
                    foreach (SPRole role in roleCollection)
                    {
                        vRolesUsers[i] = role.Users.Xml;
                        vRolesGroups[i] = role.Groups.Xml;
                        ++i;
                    }
                }

                // The navigation migrator is resolved through DataUtils.GetIOC. It supplies the
                // two top and quick-launch values below regardless of readNavigation, and the full
                // navigation data only when readNavigation is true.
                var iNavMig = DataUtils.GetIOC<INavigationMigrator>();
                sWebMetadata.OnTopLinkBar = iNavMig.OnTopNavigationBar(web);
                sWebMetadata.OnQuickLaunchNav = iNavMig.OnQuickLaunchNav(web);
                sWebMetadata.InheritCurrentNavigation = TryGetInheritNavigation(web);

                #region V211

                if (readNavigation == true)
                {
                    sWebMetadata.QuickLaunch = iNavMig.ReadQuickLaunch(web);
                    LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb[{0}], Quicklaunch is =>{1}", web.Title, sWebMetadata.QuickLaunch);

                    // When the top navigation bar is null, TopNavigationBar is left unset and only
                    // a log line records it.
                    var parentNav = web.Navigation.TopNavigationBar;
                    if (parentNav != null)
                    {
                        sWebMetadata.TopNavigationBar = iNavMig.ReadTopNavigationBar(parentNav);
                        LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb[{0}], TopLinks is =>{1}", web.Title, sWebMetadata.TopNavigationBar);
                    }
                    else
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb[{0}], TopLinks is null.", web.Title);
                    }


                    LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb[{0}], GetExcludedGlobalNavURLsWithGuid started.", web.Title);
                    sWebMetadata.ExcludedUrlsWithGuid = iNavMig.GetExcludedGlobalNavURLsWithGuid(web);
                    LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb, GetExcludedGlobalNavURLsWithGuid ended.");

                    LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb[{0}], GetExcludedCurrentNavURLsWithGuid started.", web.Title);
                    sWebMetadata.ExcludedCurrentNavUrlsWithGuid = iNavMig.GetExcludedCurrentNavURLsWithGuid(web);
                    LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb, GetExcludedCurrentNavURLsWithGuid ended.");
                }

                // Failures in the flag lookup or the publishing checks are logged and swallowed.
                // The method still returns 0, and the affected fields keep whatever values they
                // already had.
                try
                {
                    if (readNavigation == true)
                    {
                        var flags = DataUtils.GetIOC<IUtilities>().GetNavigationFlags(siteUrl);
                        // Exactly four flags are read as separate global and current settings for
                        // sub-sites and pages. Any other count falls back to the two combined
                        // IncludeSubSiteNavigation and IncludePageNavigation flags. In either
                        // case, a missing key leaves its field unchanged.
                        if (flags.Count == 4)
                        {
                            bool include;
                            if (flags.TryGetValue("GlobalIncludeSubSites", out include))
                                sWebMetadata.GlobalIncludeSubSites = include;

                            if (flags.TryGetValue("GlobalIncludePages", out include))
                                sWebMetadata.GlobalIncludePages = include;

                            if (flags.TryGetValue("CurrentIncludeSubsites", out include))
                                sWebMetadata.CurrentIncludeSubsites = include;

                            if (flags.TryGetValue("CurrentIncludePages", out include))
                                sWebMetadata.CurrentIncludePages = include;
                        }
                        else
                        {
                            bool subSiteFlag;
                            if (flags.TryGetValue("IncludeSubSiteNavigation", out subSiteFlag))
                                sWebMetadata.IncludeSubSiteNavigation = subSiteFlag;

                            bool pagesFlag;
                            if (flags.TryGetValue("IncludePageNavigation", out pagesFlag))
                                sWebMetadata.IncludePageNavigation = pagesFlag;
                        }
                    }
                    sWebMetadata.IsPublishingActivated = SharePointHelper.HasPublishingFeature(web);
                    sWebMetadata.IsPublishingInfrastructureActivated = SharePointHelper.HasPublishingInfrastructureFeature(web.Site);
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb, Calling MetadataSerializer ended with error: {0}", ex);
                }
                return (uint)0;
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.LogLevelMessage(LogLevel.High, "SiteData_GetWeb(siteUrl:{0}) -> Error:{1}", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The parent web, when present, is disposed explicitly before DisposeWebAndSite
                // releases the web itself.
                if (web != null && web.ParentWeb != null)
                    web.ParentWeb.Dispose();

                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Works in two phases, each with its own handler. The first reads list metadata and
        /// security and faults with the default code. The second maps each field to an RS_sProperty
        /// and faults with code "Err" + 40, i.e. "Err40". Both out parameters are assigned only on
        /// the success path. Returns 0 on success.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetList(string siteUrl, string strListName, out RS_sListMetadata sListMetadata, out RS_sProperty[] vProperties)
        {
            LogHelper.LogMessage("RemoteDeployerService.SiteData_GetList, listName is {0}", strListName);

            SPList sp = null;
            SPWeb web = null;
            try
            {
                try
                {
                    web = SharePointHelper.OpenWeb(siteUrl);
                    sListMetadata = new RS_sListMetadata();
                    sp = ResolveList(web, strListName, true, true);

                    sListMetadata.Title = sp.Title;
                    sListMetadata.Description = sp.Description;
                    sListMetadata.BaseType = sp.BaseType.ToString();
                    sListMetadata.BaseTemplate = sp.BaseTemplate.ToString();
                    sListMetadata.DefaultViewUrl = sp.DefaultViewUrl;
                    sListMetadata.LastModified = sp.LastItemModifiedDate;
                    // LastModifiedForceRecrawl is always DateTime.MinValue.
                    sListMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
                    sListMetadata.Author = GetListAuthorName(sp);
                    sListMetadata.ReadSecurity = sp.ReadSecurity;

                    // Under external security the list values are fixed: inherited security,
                    // anonymous viewing of items allowed, and valid security info. Only
                    // AllowAnonymousAccess comes from the external provider.
                    if (HasExternalSecurity(web))
                    {
                        IExternalSecurityWeb externalSecurity = LoadExternalSecurityWeb(web);
                        sListMetadata.InheritedSecurity = true;
                        sListMetadata.AllowAnonymousAccess = externalSecurity.GetAnonymousState();
                        sListMetadata.AnonymousViewListItems = true;
                        sListMetadata.ValidSecurityInfo = true;
                    }
                    else
                    {
                        // Turning off CatchAccessDeniedException makes a permission-read failure
                        // surface as an UnauthorizedAccessException. The catch below turns that
                        // into ValidSecurityInfo = false. The previous setting is restored
                        // afterwards.
                        bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
                        SPSecurity.CatchAccessDeniedException = false;
                        try
                        {
                            sListMetadata.InheritedSecurity = !sp.HasUniqueRoleAssignments;
                            // A mask that includes ViewListItems sets both flags true. EmptyMask
                            // sets both false.
                            sListMetadata.AllowAnonymousAccess = sp.AnonymousPermMask64 != SPBasePermissions.EmptyMask;
                            sListMetadata.AnonymousViewListItems = (sp.AnonymousPermMask64 & SPBasePermissions.ViewListItems) != 0;
                            // Permission XML is sent only for lists with unique role assignments.
                            // For inheriting lists it is null.
                            sListMetadata.Permissions = sp.HasUniqueRoleAssignments ? sp.Permissions.Xml : null;
                            sListMetadata.ValidSecurityInfo = true;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            sListMetadata.ValidSecurityInfo = false;
                        }
                        SPSecurity.CatchAccessDeniedException = catchAccessDenied;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("RemoteDeployerService.SiteData_GetList(siteUrl:{0}) -> Error:{1}", siteUrl, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }

                try
                {
                    // One property per field, in the order sp.Fields yields them, carrying the
                    // internal name, the display title and the field type's name.
                    List<RS_sProperty> propertyLs = new List<RS_sProperty>(sp.Fields.Count);
                    foreach (SPField sPField in sp.Fields)
                    {
                        RS_sProperty sproperty = new RS_sProperty { Name = sPField.InternalName, Title = sPField.Title, Type = sPField.Type.ToString() };
                        propertyLs.Add(sproperty);
                    }
                    vProperties = propertyLs.ToArray();
                    return (uint)0;
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("RemoteDeployerService.SiteData_GetList({0}) -> Error:{1}", sp.Title, ex);
                    int ax = 20 + 20;
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message, new FaultCode("Err" + ax));
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Resolves strUrl to the URL of its site collection and the URL of the web it opens to,
        /// returning both through the out parameters and 0 on success.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint GetSiteAndWeb(string strUrl, out string strSite, out string strWeb)
        {
            SPWeb sPWeb = null;
            try
            {
                sPWeb = SharePointHelper.OpenWeb(strUrl);
                strSite = sPWeb.Site.Url;
                strWeb = sPWeb.Url;
                return (uint)0;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("RemoteDeployerService.GetSiteAndWeb(strUrl:{0}) -> Error:{1}", strUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(sPWeb);
            }
        }
    }
}
