/*
 * Reads SharePoint site collections, webs, lists and web templates, and returns them to remote
 * callers as XML strings, data objects or out parameters. Each public operation opens a web or
 * site through SharePointUtils and builds its result. On error it logs the exception and rethrows
 * it as a FaultException<ExceptionDetail>, and it disposes what it opened in a finally block.
 * SiteData_GetWeb joins several helpers (metadata, child webs, lists, property bag) with role XML
 * and navigation data taken from an INavigationMigrator that DataUtils.GetIOC supplies.
 * CleanUpListViews deletes views from a list and writes a log of each deletion.
 */
#region

using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Talnelio.Common.SPS2007Handler.Navigation;

#endregion

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Deletes the visible, writable views of a list and logs each attempt in an XML-like
        /// string. Hidden and read-only views are always kept, and a discussion board keeps every
        /// view. An Events list keeps its default view unless bRemoveAll is true. The log is
        /// written in the finally block, so a partial log is still written when the method fails.
        /// </summary>
        static void CleanUpListViews(SPList newList, bool bRemoveAll)
        {
            // Built up across the whole method so that the finally block can log whatever was
            // recorded before a failure.
            var strXmlLog = new StringBuilder();
            try
            {
                strXmlLog.AppendFormat(@"<DeletedViews>");
                // The views are copied into a separate list first, so that deleting views does not
                // change the collection being enumerated.
                var subViews = new List<SPView>(newList.Views.Count);
                 foreach (SPView view in newList.Views)
                    subViews.Add(view);
                foreach (SPView viewProp in subViews)
                {
                    if (viewProp.Hidden)
                        continue;
                    if (viewProp.ReadOnlyView)
                        continue;

                    // For an Events list the default view survives a normal clean-up and is
                    // removed only when bRemoveAll asks for everything.
                    if (newList.BaseTemplate == SPListTemplateType.Events && viewProp.DefaultView)
                    {
                        if (!bRemoveAll)
                            continue;
                    }

                    // This check runs for each view, so no view of a discussion board is ever
                    // deleted or logged.
                    if (newList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                        continue;
                    strXmlLog.AppendFormat(@"<View viewName=""{0}"" baseViewId=""{1}"" />", viewProp.Title, viewProp.BaseViewID);
                    try
                    {
                        // The view count is taken before the delete and compared after it to tell
                        // whether a view was really removed. For example, 5 before and 4 after
                        // logs "Succeeded", and 5 after logs "Skipped".
                        int numviews = newList.Views.Count;

                        newList.Views.Delete(viewProp.ID);
                        var oldviews = numviews > newList.Views.Count ? "Succeeded" : "Skipped";
                        strXmlLog.AppendFormat(@"<View viewName=""{0}"" status="" {1}"" />", viewProp.Title, oldviews);
                    }
                    catch (Exception ex)
                    {
                        // The format is applied twice. The inner string.Format puts in the view
                        // title and turns "{{0}}" into "{0}", and the outer AppendFormat then puts
                        // the exception text into the CDATA section. A failed delete is logged,
                        // and the loop goes on to the next view.
                        strXmlLog.AppendFormat(string.Format(@"<View viewName=""{0}"" status=""Failed""><![CDATA[{{0}}]]></Error></View>", viewProp.Title),ex);
                    }
                }
                strXmlLog.AppendFormat(@"<Views /></DeletedViews>");
            }
            catch (Exception ex)
            {
                // A failure outside the per-view delete, such as a failure reading the view
                // collection, stops the clean-up and is passed to the caller as a WCF fault
                // carrying the exception detail.
                LogHelper.WriteInfoLog("Error in RemoteDeployer.RemoveViews {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                LogHelper.WriteInfoLog(strXmlLog.ToString(), new object[0]);
            }
        }

        #region IRemoteDeployer Members

        /// <summary>
        /// Uses site.AllWebs, which covers every web in the site collection at every depth, not
        /// only the direct children that GetWebCollection returns. The XML is built inside the
        /// using block, before the site is disposed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAllSubWebCollection(string siteUrl)
        {
            try
            {
                using (var site = SharePointUtils.OpenSite(siteUrl)) return BuildWebsXml(site.AllWebs);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in RemoteDeployer.GetAllSubWebCollection Site url = {0}, {1}", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebCollection(string siteUrl)
        {
            // This stays null if OpenWeb throws, and the finally block passes it to DisposeWeb
            // either way.
            SPWeb objWeb = null;
            try
            {
                objWeb = SharePointUtils.OpenWeb(siteUrl);
                // Only the direct child webs of the opened web (objWeb.Webs) go into the XML.
                return BuildWebsXml(objWeb.Webs);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in RemoteDeployer.GetWebCollection Site url = {0}, {1}", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(objWeb);
            }
        }

        /// <summary>
        /// Returns the XML of the opened web itself when webUrl is "", "." or matches its URL
        /// without regard to case. Otherwise it searches only the direct child webs, and it returns
        /// an empty string when none matches.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Webs_GetWeb(string siteUrl, string webUrl)
        {
            SPWeb objSiteWeb = null;
            try
            {
                objSiteWeb = SharePointUtils.OpenWeb(siteUrl);
                // if the web is blank or is "current" return the web collection's site
                if (webUrl == "" || webUrl == "." || AreEqualIgnoreCase(webUrl, objSiteWeb.Url))
                    return BuildWebXml(objSiteWeb);
                foreach (SPWeb w in objSiteWeb.Webs)
                {
                    // Each child web is disposed as the loop moves on. For the matching web, the
                    // XML is built inside the using block, before disposal.
                    using (w)
                    {
                        if (AreEqualIgnoreCase(w.Url, webUrl))
                        {
                            return BuildWebXml(w);
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in RemoteDeployer.Webs_GetWeb Site url = {0}, Web url = {1}, {2}", new object[] { siteUrl, webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(objSiteWeb);
            }
        }


        /// <summary>
        /// Lists the web templates of a site collection for one language and copies each one into
        /// an RSTemplate, so no SharePoint object is returned to the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSTemplate> GetSiteTemplates(string siteUrl, uint lcid)
        {
            SPSite site = null;
            try
            {
                List<RSTemplate> retVal = new List<RSTemplate>();

                // The SPSite is created inside the elevated delegate, so it opens under the
                // elevated identity. It is stored in the outer variable so that the finally block
                // can dispose it even when the enumeration throws.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        site = new SPSite(siteUrl);
                        // lcid chooses the language of the templates returned.
                        SPWebTemplateCollection coll = site.GetWebTemplates(lcid);
                        foreach (SPWebTemplate t in coll)
                        {
                            retVal.Add(new RSTemplate
                            {
                                Description = t.Description,
                                DisplayCategory=t.DisplayCategory,
                                ImageUrl=t.ImageUrl,
                                Hidden=t.Hidden,
                                ID = t.ID,
                                Name = t.Name,
                                Title = t.Title,
                                LocaleId=t.LocaleId
                            });
                            
                        }
                    }
                    );
                return retVal;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in RemoteDeployer.GetSiteTemplates Site url = {0}, {1}", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills the web metadata, child webs, lists and role data in one call, and adds navigation
        /// details when readNavigation is true. It returns 0 on success and reports failures as
        /// faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public UInt32 SiteData_GetWeb(
            string siteUrl,
            out RS_sWebMetadata sWebMetadata,
            out RS_sWebWithTime[] vWebs,
            out RS_sListWithTime[] vLists,
            out RS_sFPUrl[] vFPUrls,
            out string strRoles,
            out string[] vRolesUsers,
            out string[] vRolesGroups,bool readNavigation)
        {
            SPWeb objSiteWeb = null;
            try
            {
                objSiteWeb = SharePointUtils.OpenWeb(siteUrl);
                // The optional outputs start as null, so the role arrays stay null when the
                // security block below is skipped.
                vWebs = null;
                vLists = null;
                vFPUrls = null;
                strRoles = null;
                vRolesUsers = null;
                vRolesGroups = null;
                GetWebMetadata(objSiteWeb, out sWebMetadata);
                GetWebsWithTime(objSiteWeb, out vWebs, siteUrl);
                GetListsWithTime(objSiteWeb, out vLists);
                // The property bag is written into the metadata object that GetWebMetadata has
                // just created, so the order of these calls matters.
                FillPropertyBag(objSiteWeb, sWebMetadata);
                sWebMetadata.WebTemplateId = objSiteWeb.WebTemplateId;
                sWebMetadata.WebTemplateName = objSiteWeb.WebTemplate;
                sWebMetadata.ConfigurationId = objSiteWeb.Configuration;
                sWebMetadata.CurrentUser = WebMapper.ConvertUser(objSiteWeb.CurrentUser);
                // When no welcome page is set, Default.aspx is assumed. For a web at <web> with an
                // empty WelcomePage the result is "<web>/Default.aspx", and with "Pages/home.aspx"
                // it is "<web>/Pages/home.aspx".
                sWebMetadata.WelcomePageUrl = string.IsNullOrEmpty(objSiteWeb.RootFolder.WelcomePage)
                    ? objSiteWeb.Url + @"/" + @"Default.aspx"
                    : objSiteWeb.Url + @"/" + objSiteWeb.RootFolder.WelcomePage;

                // Role data is read only when the metadata reports native security (not external)
                // that could be read.
                if (!sWebMetadata.ExternalSecurity &&
                    sWebMetadata.ValidSecurityInfo)
                {
                    SPRoleCollection roleDefs = objSiteWeb.Roles;
                    strRoles = roleDefs.Xml;
                    // Both arrays are sized to the role count and filled in the same enumeration
                    // order, so index i of vRolesUsers and index i of vRolesGroups describe the
                    // same role.
                    vRolesUsers = new string[roleDefs.Count];
                    vRolesGroups = new string[roleDefs.Count];
                    int count = 0;
                    foreach (SPRole roleDef in roleDefs)
                    {
                        vRolesUsers[count] = roleDef.Users.Xml;
                        vRolesGroups[count] = roleDef.Groups.Xml;
                        count++;
                    }
                }
                // The navigation migrator comes from the container, and the flags for top link
                // bar, quick launch and inherited navigation are read whether or not
                // readNavigation is set.
                INavigationMigrator navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
                sWebMetadata.OnTopLinkBar = navigationMigrator.OnTopNavigationBar(objSiteWeb);
                sWebMetadata.OnQuickLaunchNav = navigationMigrator.OnQuickLaunchNav(objSiteWeb);
                sWebMetadata.InheritCurrentNavigation = TryGetInheritNavigation((objSiteWeb));
                // The full navigation structures and the excluded URLs are read only when the
                // caller asks for them.
                if (readNavigation)
                {
                    sWebMetadata.QuickLaunch = navigationMigrator.ReadQuickLaunch(objSiteWeb);
                    LogHelper.WriteLevelLog(LogLevel.Debug, @"{0}: Reading Quick Launch. {1}", new object[] { objSiteWeb.Title, sWebMetadata.QuickLaunch });
                    SPNavigationNodeCollection topLinkBar = objSiteWeb.Navigation.TopNavigationBar;
                    // A web can lack a top navigation bar. In that case TopNavigationBar is left
                    // unset, and the case is only logged.
                    if (topLinkBar != null)
                    {
                        sWebMetadata.TopNavigationBar = navigationMigrator.ReadTopNavigationBar(topLinkBar);
                        LogHelper.WriteLevelLog(LogLevel.Debug, @"{0}: Reading TopNavigaion Bar {1}", new object[] { objSiteWeb.Title,
                              sWebMetadata.TopNavigationBar });
                    }
                    else
                    {
                        LogHelper.WriteLevelLog(LogLevel.Debug, @"{0}: No TopNavigation bar found", new object[] { objSiteWeb.Title });
                    }
                    LogHelper.WriteLevelLog(LogLevel.Debug, @"{0}: Reading Navigation flags.", new object[] { objSiteWeb.Title });
                    sWebMetadata.ExcludedUrlsWithGuid = navigationMigrator.GetExcludedGlobalNavURLsWithGuid(objSiteWeb);
                    LogHelper.WriteLevelLog(LogLevel.Debug, @"Read Global Navigation Exclusion URLS Successfully", new object[0]);
                    LogHelper.WriteLevelLog(LogLevel.Debug, @"{0}: Reading CurrentNavigation Exclusion URLS", new object[] { objSiteWeb.Title });
                    sWebMetadata.ExcludedCurrentNavUrlsWithGuid=navigationMigrator.GetExcludedCurrentNavURLsWithGuid(objSiteWeb);
                    LogHelper.WriteLevelLog(LogLevel.Debug, @"Read CurrentNavigation Exclusion URLS Successfully", new object[0]);
                }
                
                // Failures while reading navigation flags or publishing state are logged at debug
                // level and swallowed, so the caller still gets the rest of the metadata. The
                // affected fields then keep the values they had before.
                try
                {
                    if (readNavigation)
                    {
                        var navigationFlags = DataUtils.GetIOC<IUtilities>().GetNavigationFlags(siteUrl);
                        // A dictionary of exactly four entries is read as separate Global and
                        // Current flags. Any other count is read as the two shared IncludeSubSites
                        // and IncludePages flags. A missing key leaves its field untouched.
                        if (navigationFlags.Count == 4)
                        {
                            bool globalIncSubsites;
                            if (navigationFlags.TryGetValue(@"GlobalIncludeSubSites", out globalIncSubsites))
                            {
                                sWebMetadata.GlobalIncludeSubSites = globalIncSubsites;
                            }
                            bool globalincpages;
                            if (navigationFlags.TryGetValue(@"GlobalIncludePageNavigation", out globalincpages))
                            {
                                sWebMetadata.GlobalIncludePages = globalincpages;
                            }
                            bool currentIncludeSubsites;
                            if (navigationFlags.TryGetValue(@"CurrentIncludeSubSites",
                                                            out currentIncludeSubsites))
                            {
                                sWebMetadata.CurrentIncludeSubsites = currentIncludeSubsites;
                            }
                            bool changentincludepages;
                            if (navigationFlags.TryGetValue(@"CurrentIncludePages",
                                                            out changentincludepages))
                            {
                                sWebMetadata.CurrentIncludePages =
                                    changentincludepages;
                            }
                            
                        }
                        else
                        {
                            bool thebool;
                            if (navigationFlags.TryGetValue(@"IncludeSubSites", out thebool))
                            {
                                sWebMetadata.IncludeSubSiteNavigation = thebool;
                            }
                            if (navigationFlags.TryGetValue(@"IncludePages", out thebool))
                            {
                                sWebMetadata.IncludePageNavigation = thebool;
                            }
                        }
                    }
                    // The publishing checks run even when readNavigation is false. They sit in
                    // this try, so a failure in the flag parsing above skips them.
                    sWebMetadata.IsPublishingActivated = SharePointUtils.HasPublishingFeature(objSiteWeb);
                    sWebMetadata.IsPublishingInfrastructureActivated =
                        SharePointUtils.HasPublishingInfrastructure(objSiteWeb.Site);
                }
                catch (Exception navFlagsException)
                {
                    LogHelper.WriteLevelLog(LogLevel.Debug, @"ParseFlags Error: {0}", new object[] { navFlagsException });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLevelLog(LogLevel.Debug, @"Error  in RemoteDep SiteData_GetWeb for {0}, Error:{1}", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The parent web, if there is one, is disposed together with the web itself.
                if (objSiteWeb != null && objSiteWeb.ParentWeb != null) objSiteWeb.ParentWeb.Dispose();
                SharePointUtils.DisposeWeb(objSiteWeb);
            }
            return 0;
        }


        /// <summary>
        /// Reads one list's metadata and security, and the internal name, title and type of each of
        /// its fields. Each phase has its own catch, so a failure is logged with a message that
        /// names the failing phase.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public UInt32 SiteData_GetList(string siteUrl, string strListName, out RS_sListMetadata sListMetadata, out RS_sProperty[] vProperties)
        {
            LogHelper.WriteInfoLog(@"SiteData_GetList {0}", new object[] { strListName });
            SPWeb objSiteWeb = null;
            SPList objList = null;
            try
            {
                try
                {
                    objSiteWeb = SharePointUtils.OpenWeb(siteUrl);
                    objList = ResolveWebList(objSiteWeb, strListName, true, true);
                    sListMetadata = new RS_sListMetadata();
                    sListMetadata.Title = objList.Title;
                    sListMetadata.Description = objList.Description;
                    sListMetadata.BaseType = objList.BaseType.ToString();
                    sListMetadata.BaseTemplate = objList.BaseTemplate.ToString();
                    sListMetadata.DefaultViewUrl = objList.DefaultViewUrl;
                    sListMetadata.LastModified = objList.LastItemModifiedDate;
                    // No forced recrawl time is tracked, so this is always DateTime.MinValue.
                    sListMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
                    sListMetadata.Author = GetListAuthorName(objList);
                    sListMetadata.ReadSecurity = objList.ReadSecurity;
                    // When security is external, the list is reported as inheriting security with
                    // valid security info. Only the anonymous state comes from the external
                    // provider.
                    if (HasExternalSecurity(objSiteWeb))
                    {
                        IExternalSecurityWeb isp = LoadExternalSecurity(objSiteWeb);
                        sListMetadata.InheritedSecurity = true;
                        sListMetadata.AllowAnonymousAccess = isp.GetAnonymousState();
                        sListMetadata.AnonymousViewListItems = true;
                        sListMetadata.ValidSecurityInfo = true;
                    }
                    else
                    {
                        // fetch native SharePoint security info
                        bool wasCatchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
                        // With this flag off, a denied permission read throws
                        // UnauthorizedAccessException, which the catch below turns into
                        // ValidSecurityInfo = false. The earlier value is restored after the try.
                        SPSecurity.CatchAccessDeniedException = false;
                        try
                        {
                            sListMetadata.InheritedSecurity = !objList.HasUniqueRoleAssignments;
                            // A mask with any bit set counts as anonymous access allowed. Viewing
                            // list items anonymously needs the ViewListItems bit in particular.
                            sListMetadata.AllowAnonymousAccess = objList.AnonymousPermMask64 != 0;
                            sListMetadata.AnonymousViewListItems = (objList.AnonymousPermMask64 &
                                                                    SPBasePermissions.ViewListItems) != 0;
                            // Permission XML is sent only for lists with their own role
                            // assignments. For a list that inherits, this is null.
                            sListMetadata.Permissions = objList.HasUniqueRoleAssignments ? objList.Permissions.Xml : null;
                            sListMetadata.ValidSecurityInfo = true;
                        }
                        catch (Exception ex)
                        {
                            // Only access-denied errors are tolerated here. Any other exception is
                            // rethrown to the outer catch and becomes a fault.
                            if (!(ex is UnauthorizedAccessException))
                            {
                                throw;
                            }
                            sListMetadata.ValidSecurityInfo = false;
                        }
                        SPSecurity.CatchAccessDeniedException = wasCatchAccessDeniedException;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Error in RemoteDeployer.SiteData_GetList Site url = {0}, {1}", new object[] { siteUrl, ex });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }

                try
                {
                    // The list is sized up front to the field count, and every field, including
                    // hidden ones, is copied with its type given as the enum name.
                    var fields = new List<RS_sProperty>(objList.Fields.Count);
                    foreach (SPField prop in objList.Fields)
                    {
                        RS_sProperty propertyField = new RS_sProperty
                                                         {
                                                             Name = prop.InternalName,
                                                             Title = prop.Title,

                                                             Type = prop.Type.ToString()
                                                         };
                        fields.Add(propertyField);
                    }
                    vProperties = fields.ToArray();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Error in RemoteDeployer.SetSListProperties for List = {0}, {1}", new object[] { objList.Title, ex });
                    // This fault also carries the code "Error", which sets it apart from the
                    // metadata-phase fault above.
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message,
                                                              new FaultCode("Error"));
                }
            }
            finally
            {
                SharePointUtils.DisposeWeb(objSiteWeb);
            }

            return 0;
        }

        /// <summary>
        /// Returns the site collection URL and the web URL of the web that OpenWeb resolves from
        /// strUrl. It returns 0 on success, and a failure reaches the caller as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint GetSiteAndWeb(string strUrl, out string strSite, out string strWeb)
        {
            SPWeb objSiteWeb = null;
            try
            {
                objSiteWeb = SharePointUtils.OpenWeb(strUrl);
                strSite = objSiteWeb.Site.Url;
                strWeb = objSiteWeb.Url;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in RemoteDeployer.GetSiteAndWeb Site url = {0}, {1}", new object[] { strUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(objSiteWeb);
            }
            return 0;
        }

        #endregion
    }
}
