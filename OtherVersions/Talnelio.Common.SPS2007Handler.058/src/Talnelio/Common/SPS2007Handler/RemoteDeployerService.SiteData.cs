/*
 * Serves SharePoint site and web data to remote callers of a WCF deployer service, and also holds
 * a helper that deletes list views. Each public operation opens an SPSite or SPWeb through
 * DeployerHelpers and reads from it into an XML string, template records or out-parameter
 * structures. Any exception it does not swallow is logged and rethrown as a
 * FaultException<ExceptionDetail>, and whatever it opened is disposed in a finally block.
 * SiteData_GetWeb combines metadata, subweb, list and property-bag helpers with navigation data
 * from an INavigationMigrator and IUtilities, both resolved through DataUtils.GetIOC. The uint
 * operations return 0 when they finish.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using Microsoft.SharePoint;
using System.Diagnostics;
using System.Text;
using System.Web;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.SPS2007Handler.Navigation;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// Deletes a list's visible, editable views and builds a progress log in a StringBuilder.
        /// The log is written in the finally block, so partial progress is recorded even when the
        /// method fails. A failure on one view is logged and the loop goes on to the next view. A
        /// failure outside the loop becomes a fault.
        /// </summary>
        private static void ProcessListViews(Microsoft.SharePoint.SPList list, bool forceDeletion)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendFormat("Deleting unused default views of list:");
                // The views are copied into a separate list first because deleting from list.Views
                // while enumerating it would break the enumeration.
                List<Microsoft.SharePoint.SPView> lstViews = new List<SPView>(list.Views.Count);
                foreach (Microsoft.SharePoint.SPView v in list.Views)
                    lstViews.Add(v);

                foreach (Microsoft.SharePoint.SPView v in lstViews)
                {
                    if (v.Hidden)
                        continue;
                    if (v.ReadOnlyView)
                        continue;
                    // The default view of an events list is kept unless forceDeletion is true. The
                    // other views of that list are still deleted.
                    if ((list.BaseTemplate == SPListTemplateType.Events) && v.DefaultView && !forceDeletion)
                        continue;
                    // This test depends only on the list, so a discussion board loses none of its
                    // views.
                    if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                        continue;

                    sb.AppendFormat("\r\nDeleting view {0} (base view {1}).", v.Title, v.BaseViewID);
                    // Success is judged by the view count going down. For example, 5 before and 4
                    // after logs "removed successfully", while 5 before and 5 after logs "not
                    // removed".
                    int countBeforeDeleteOperation = list.Views.Count;
                    try
                    {
                        list.Views.Delete(v.ID);

                        int countAfterDeleteOperation = list.Views.Count;
                        sb.AppendFormat("\r\nView {0} of {1}.", v.Title, countAfterDeleteOperation < countBeforeDeleteOperation ? "removed successfully" : "not removed");
                    }
                    catch (Exception ex)
                    {
                        // The inner Format fills in the title and turns the escaped {{0}} into
                        // {0}. AppendFormat then fills that {0} with the exception. For a view
                        // titled "Tasks", the line ends with "Exception: " followed by the
                        // exception text.
                        sb.AppendFormat(string.Format("\r\nView {0} not removed. Exception: {{0}}", v.Title), ex);
                    }
                }
                sb.AppendFormat("\r\nDeleting default list views: finished successfully.");
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo("", new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                // Runs on success and on failure, so the log always holds every step reached.
                LogHelper.LogInfo(sb.ToString(), new object[0]);
            }
        }
        

        #region IRemoteDeployer Members
        /// <summary>
        /// Builds the XML from site.AllWebs, which covers every web in the site collection.
        /// GetWebCollection below covers only the direct children of one web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAllSubWebCollection(string siteUrl)
        {
            try
            {
                // The SPSite returned by OpenSite is disposed once the XML has been built.
                using (var site = DeployerHelpers.OpenSite(siteUrl)) return BuildWebsXml(site.AllWebs);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetAllSubWebCollection(siteUrl=\"{0}\")", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebCollection(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                // web.Webs holds only the immediate subwebs of the web opened from siteUrl, not
                // deeper descendants.
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                return BuildWebsXml(web.Webs);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetWebCollection(siteUrl=\"{0}\")", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }
        /// <summary>
        /// Returns the XML for one web. If webUrl is empty, "/" or equal (ignoring case) to the
        /// opened web's URL, the opened web itself is serialized. Otherwise only its direct
        /// children are searched. When nothing matches, the result is an empty string and no fault
        /// is raised.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Webs_GetWeb(string siteUrl, string webUrl)
        {
            string result;
            SPWeb sWeb = null;
            try
            {
                sWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                if ((webUrl == "") || (webUrl == "/") || EqualsIgnoreCase(webUrl, sWeb.Url))
                {
                    result = this.SerializeWebToXml(sWeb);
                }
                else
                {
                    foreach (SPWeb oSubWeb in sWeb.Webs)
                    {
                        // Every child enumerated here is disposed. When it matches, the return
                        // runs inside the using block, so the web is serialized before it is
                        // disposed.
                        using (oSubWeb)
                        {
                            if (EqualsIgnoreCase(oSubWeb.Url, webUrl))
                            {
                                result = SerializeWebToXml(oSubWeb);
                                return result;
                            }
                        }
                    }
                    result = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Webs_GetWeb(siteUrl=\"{0}\", webUrl=\"{1}\")", new object[] { siteUrl, webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(sWeb);
            }
            return result;
        }
        /// <summary>
        /// Lists the web templates of the site collection for one locale. The SPSite is opened
        /// inside RunWithElevatedPrivileges so that it carries the elevated identity. It is kept in
        /// a captured variable so the finally block can dispose it after the delegate ends.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSTemplate> GetSiteTemplates(string siteUrl, uint lcid)
        {
            List<RSTemplate> result = new List<RSTemplate>();
            SPSite spSite = null;
            try
            {
                result = new List<RSTemplate>();
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    spSite = DeployerHelpers.OpenSite(siteUrl);
                    foreach (SPWebTemplate spWebTemplate in spSite.GetWebTemplates(lcid))
                    {
                        RSTemplate rtStruct = new RSTemplate
                        {
                            sDisplayCategory = spWebTemplate.DisplayCategory,
                            bHidden = spWebTemplate.Hidden,
                            iID = Convert.ToInt32(spWebTemplate.ID),
                            bIsCustomTemplate = spWebTemplate.IsCustomTemplate,
                            sName = spWebTemplate.Name,
                            sTitle = spWebTemplate.Title,
                            iLCID = spWebTemplate.LocaleId
                        };
                        result.Add(rtStruct);
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetSiteTemplates(siteUrl={0}, lcid={1})", new object[]
                {
                    siteUrl,
                    ex
                });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // spSite is still null if OpenSite threw before assigning it.
                if (spSite != null)
                    spSite.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Fills a web's metadata, its subwebs and lists, its role data (under some conditions) and
        /// its navigation data. GetWebMetadata must run first because it creates sWebMetadata,
        /// which every later step writes into. The remaining out parameters are set to null up
        /// front, so the role arrays stay null unless the security branch below fills them.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetWeb(string siteUrl, out RS_sWebMetadata sWebMetadata, out RS_sWebWithTime[] vWebs, out RS_sListWithTime[] vLists, out RS_sFPUrl[] vFPUrls, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation)
        {
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                vWebs = null;
                vLists = null;
                vFPUrls = null;
                strRoles = null;
                vRolesUsers = null;
                vRolesGroups = null;
                this.GetWebMetadata(web, out sWebMetadata);
                GetSubWebsWithTime(web, out vWebs, siteUrl);
                GetListsWithTime(web, out vLists);
                LoadPropertyBag(web, sWebMetadata);
                sWebMetadata.WebTemplateId = web.WebTemplateId;
                sWebMetadata.WebTemplateName = web.WebTemplate;
                sWebMetadata.ConfigurationId = web.Configuration;
                sWebMetadata.CurrentUser = WebConverter.ConvertUser(web.CurrentUser);
                sWebMetadata.WelcomePageUrl = (string.IsNullOrEmpty(web.RootFolder.WelcomePage))
                    ? web.Url + "/Pages/default.aspx"
                    : web.Url + "/" + web.RootFolder.WelcomePage;


                // Role XML is read only when both ExternalSecurity and ValidSecurityInfo are true.
                // Both arrays are sized to the role count, and index i of each array holds the
                // users and the groups of the same role.
                if (sWebMetadata.ExternalSecurity && sWebMetadata.ValidSecurityInfo)
                {
                    SPRoleCollection spRoleCollection = web.Roles;
                    strRoles = spRoleCollection.Xml;
                    vRolesUsers = new string[spRoleCollection.Count];
                    vRolesGroups = new string[spRoleCollection.Count];
                    int num = 0;
                    foreach (SPRole sPRole in spRoleCollection)
                    {
                        vRolesUsers[num] = sPRole.Users.Xml;
                        vRolesGroups[num] = sPRole.Groups.Xml;
                        num++;
                    }
                }
                INavigationMigrator iMigrator = DataUtils.GetIOC<INavigationMigrator>();

                // These three navigation values are read even when readNavigation is false. The
                // block below reads the full navigation only when it is true.
                sWebMetadata.OnTopLinkBar = iMigrator.OnTopNavigationBar(web);
                sWebMetadata.OnQuickLaunchNav = iMigrator.OnQuickLaunchNav(web);

                sWebMetadata.InheritCurrentNavigation = this.TryGetInheritNavigation(web);

                if (readNavigation)
                {
                    //Main Navigation Setting. 
                    sWebMetadata.QuickLaunch = iMigrator.ReadQuickLaunch(web);
                    LogHelper.LogWithLevel(LogLevel.Debug, "*/* {0} ReadQuickLaunch: {1}", new object[] { web.Title, sWebMetadata.QuickLaunch });
                    SPNavigationNodeCollection node;
                    // If TopNavigationBar is null, sWebMetadata.TopNavigationBar is left
                    // unassigned and only a debug line is written.
                    if ((node = web.Navigation.TopNavigationBar) != null)
                    {
                        sWebMetadata.TopNavigationBar = iMigrator.ReadTopNavigationBar(node);
                        LogHelper.LogWithLevel(LogLevel.Debug, "*/* {0} ReadTopNavigationBar: {1}", new object[] { web.Title, sWebMetadata.TopNavigationBar });
                    }
                    else
                        LogHelper.LogWithLevel(LogLevel.Debug, "*/* {0} Found Empty Main After ReadTopNavigationBar.", new object[] { web.Title });
                    
                    LogHelper.LogWithLevel(LogLevel.Debug, "*/* {0} Before GetMainExcludedUrlsWithGuid", new object[] { web.Title });
                    sWebMetadata.ExcludedUrlsWithGuid = iMigrator.GetExcludedGlobalNavURLsWithGuid(web);
                    LogHelper.LogWithLevel(LogLevel.Debug, "*/* After GetMainExcludedUrlsWithGuid", new object[0]);
                    LogHelper.LogWithLevel(LogLevel.Debug, "*/* {0} Before GetCurrentExcludedUrlsWithGuid", new object[] { web.Title });
                    sWebMetadata.ExcludedCurrentNavUrlsWithGuid = iMigrator.GetExcludedCurrentNavURLsWithGuid(web);
                    LogHelper.LogWithLevel(LogLevel.Debug, "***********READING NAVIGATION AFTER ENUMING GLOBAL AND CURRENT*****************", new object[0]);
                }
                
                // Failures in this inner block are logged at debug level and swallowed. The call
                // still returns 0, and the navigation flags and publishing fields keep whatever
                // values they already had. Because the publishing checks are inside the same
                // block, an error while reading the flags also skips them.
                try
                {
                    if (readNavigation)
                    {
                        var navFlags = DataUtils.GetIOC<IUtilities>().GetNavigationFlags(siteUrl);
                        // Four flags are read as separate global and current settings. Any other
                        // count is read as the single two-flag form. Each key that TryGetValue
                        // does not find leaves its field unchanged.
                        if (navFlags.Count == 4)
                        {
                            bool gisub, gIncludePages, csub, cIncludePages;
                            if (navFlags.TryGetValue(NavigationFlags.GLOBAL_SUB_NAV, out gisub))
                                sWebMetadata.GlobalIncludeSubSites = gisub;
                            if (navFlags.TryGetValue(NavigationFlags.GLOBAL_INCLUDE_PAGES, out gIncludePages))
                                sWebMetadata.GlobalIncludePages = gIncludePages;
                            if (navFlags.TryGetValue(NavigationFlags.CURRENT_SUB_NAV, out csub))
                                sWebMetadata.CurrentIncludeSubsites = csub;
                            if (navFlags.TryGetValue(NavigationFlags.CURRENT_INCLUDE_PAGES, out cIncludePages))
                                sWebMetadata.CurrentIncludePages = cIncludePages;
                        }
                        else
                        {
                            bool NavSub, IncludePages;
                            if (navFlags.TryGetValue(NavigationFlags.IS_INCLUDE_SUBSITE_NAV, out NavSub))
                                sWebMetadata.IncludeSubSiteNavigation = NavSub;
                            if (navFlags.TryGetValue(NavigationFlags.IS_INCLUDE_PAGES, out IncludePages))
                                sWebMetadata.IncludePageNavigation = IncludePages;
                        }
                    }

                    sWebMetadata.IsPublishingActivated = DeployerHelpers.HasPublishingFeature(web);
                    sWebMetadata.IsPublishingInfrastructureActivated = DeployerHelpers.HasPublishingInfrastructure(web.Site);
                }
                catch (Exception exc)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "***********SPHierarchyMigrator logic right navigaton exception***************** {0}", new object[] { exc });
                }
                return 0u;
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Debug, "SiteData_GetWeb(siteUrl={0})", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The parent web is disposed when one exists, then the web itself. For a root web
                // ParentWeb is null, so only the web is disposed.
                if (web != null && web.ParentWeb != null) web.ParentWeb.Dispose();
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Reads one list's metadata and field definitions. The two inner try blocks raise separate
        /// faults, and only the one for the field-reading step carries the "SiteData_GetList" fault
        /// code. ResolveList is relied on to return a list, because its properties are read
        /// straight away.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetList(string siteUrl, string strListName, out RS_sListMetadata sListMetadata, out RS_sProperty[] vProperties)
        {
            LogHelper.LogInfo("GetListInformation: {0}", new object[] { strListName });
            SPWeb web = null;
            SPList list = null;
            try
            {
                try
                {
                    web = DeployerHelpers.OpenWebByUrl(siteUrl);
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

                    // With external security, the security fields come from the external security
                    // object and are marked valid, and Permissions is left null.
                    if (HasExternalSecurity(web))
                    {
                        IExternalSecurityWeb externalSecurity = LoadExternalSecurity(web);
                        sListMetadata.InheritedSecurity = true;
                        sListMetadata.AllowAnonymousAccess = externalSecurity.GetAnonymousState();
                        sListMetadata.AnonymousViewListItems = true;
                        sListMetadata.ValidSecurityInfo = true;
                    }
                    else
                    {
                        // CatchAccessDeniedException is set to false so that a permission failure
                        // reaches the catch below as an UnauthorizedAccessException. The previous
                        // value is then put back.
                        bool bCatchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
                        SPSecurity.CatchAccessDeniedException = false;
                        try
                        {
                            sListMetadata.InheritedSecurity = !list.HasUniqueRoleAssignments;
                            // An EmptyMask makes both anonymous flags false. A mask that includes
                            // ViewListItems makes both true. A mask with other bits but not
                            // ViewListItems makes only AllowAnonymousAccess true.
                            sListMetadata.AllowAnonymousAccess = list.AnonymousPermMask64 != SPBasePermissions.EmptyMask;
                            sListMetadata.AnonymousViewListItems = (list.AnonymousPermMask64 & SPBasePermissions.ViewListItems) != SPBasePermissions.EmptyMask;
                            // Permission XML is sent only for lists with unique role assignments.
                            // Lists that inherit their permissions get null.
                            sListMetadata.Permissions = list.HasUniqueRoleAssignments ? list.Permissions.Xml : null;
                            sListMetadata.ValidSecurityInfo = true;
                        }
                        catch (System.UnauthorizedAccessException)
                        {
                            // On access denied, the security fields set before the failure are
                            // kept, and ValidSecurityInfo = false tells the caller not to rely on
                            // them.
                            sListMetadata.ValidSecurityInfo = false;
                        }
                        SPSecurity.CatchAccessDeniedException = bCatchAccessDeniedException;
                    }
                }
                catch (Exception ex2)
                {
                    LogHelper.LogInfo("SiteData_GetList(siteUrl={0})", new object[]
                    {
                        siteUrl, 
                        ex2
                    });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex2), ex2.Message);
                }
                try
                {
                    // There is one entry for every field in list.Fields, with no filtering, in the
                    // collection's order.
                    List<RS_sProperty> list2 = new List<RS_sProperty>(list.Fields.Count);
                    foreach (SPField sPField in list.Fields)
                    {
                        RS_sProperty item = new RS_sProperty
                        {
                            Name = sPField.InternalName,
                            Title = sPField.Title,
                            Type = sPField.Type.ToString()
                        };
                        list2.Add(item);
                    }
                    vProperties = list2.ToArray();
                }
                catch (Exception exc)
                {
                    LogHelper.LogInfo("SiteData_GetList: reading the fields of list {0} failed", new object[] { list.Title, exc });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message, new FaultCode("SiteData_GetList"));
                }
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return 0u;
        }

        /// <summary>
        /// Opens the web at strUrl and returns its site collection URL and its own URL. It returns
        /// 0 on success, and any failure becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint GetSiteAndWeb(string strUrl, out string strSite, out string strWeb)
        {
            uint result = default(uint);
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(strUrl);
                strSite = web.Site.Url;
                strWeb = web.Url;
                result = 0u;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetSiteAndWeb(strUrl={0})", new object[] { strUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return result;
        }
        #endregion 
    }
}
