/*
 * Serves WCF operations that read SharePoint site collections, webs, lists and templates and
 * return them as XML strings or filled metadata structures, plus a helper that deletes a list's
 * views. Most operations open a web or site through SharePointHelper, read what they need, and
 * dispose what they opened in a finally block or using statement. Any failure is logged with the
 * input URL and rethrown as FaultException<ExceptionDetail>, so the client receives a SOAP fault
 * rather than a nonzero return code. SiteData_GetWeb combines several helpers and an
 * INavigationMigrator resolved through DataUtils.GetIOC to fill one RS_sWebMetadata object.
 * Template loading runs elevated through a TemplateFetchState object, and the caller disposes the
 * site that state opened.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Text;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Navigation;
    using Talnelio.Common;
    using Talnelio.Common.SPS2007Handler.Navigation;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Deletes each visible, editable view of the list, with two exceptions: the default view
        /// of an Events list is kept unless deleteEventsDefaultView is true, and views of a
        /// DiscussionBoard list are never deleted. Progress is collected in one StringBuilder and
        /// written out in the finally block, so the log is emitted whether or not an exception
        /// escapes.
        /// </summary>
        private static void DeleteNonDefaultViews(SPList list, bool deleteEventsDefaultView)
        {
            StringBuilder log = new StringBuilder();
            try
            {
                log.AppendFormat(StringTable.GetString(46508), new object[0]);
                // Views are first copied into a separate list so that the deletions in the second
                // loop do not change the collection being enumerated.
                List<SPView> views = new List<SPView>(list.Views.Count);
                IEnumerator viewEnumerator = list.Views.GetEnumerator();
                try
                {
                    while (viewEnumerator.MoveNext())
                    {
                        SPView currentView = (SPView)viewEnumerator.Current;
                        views.Add(currentView);
                    }
                }
                finally
                {
                    // The non-generic enumerator is disposed by hand when it implements
                    // IDisposable, which is the same cleanup foreach would perform.
                    IDisposable disposable = viewEnumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                using (List<SPView>.Enumerator enumerator = views.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        SPView view = enumerator.Current;
                        if (!view.Hidden)
                        {
                            if (!view.ReadOnlyView)
                            {
                                // Example: a calendar list's default view with
                                // deleteEventsDefaultView false is skipped, but the same view is
                                // deleted when the flag is true.
                                if ((list.BaseTemplate == SPListTemplateType.Events) && view.DefaultView && !deleteEventsDefaultView)
                                {
                                    continue;
                                }

                                // This check runs for every view, so a discussion board keeps all
                                // its views regardless of the flag.
                                if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                                {
                                    continue;
                                }

                                log.AppendFormat(StringTable.GetString(46513), view.Title, view.BaseViewID);
                                // The view count is read before and after Delete to report whether
                                // a view was really removed: a lower count after the call selects
                                // one message string, an equal or higher count selects the other.
                                int countBefore = list.Views.Count;
                                try
                                {
                                    list.Views.Delete(view.ID);
                                    int countAfter = list.Views.Count;
                                    log.AppendFormat(StringTable.GetString(46579), new object[] { view.Title, (countAfter < countBefore) ? StringTable.GetString(46382) : StringTable.GetString(46551) });
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    log.AppendFormat(string.Format(StringTable.GetString(46392), view.Title), ex);
                                    continue;
                                }
                            }
                        }
                    }
                }

                log.AppendFormat(StringTable.GetString(46367), new object[0]);
            }
            catch (Exception ex)
            {
                // Reached only for errors outside the per-view handler, such as reading
                // list.Views; the accumulated log is still written by the finally block.
                LogHelper.LogInfo(StringTable.GetString(46436), new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                LogHelper.LogInfo(log.ToString(), new object[0]);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAllSubWebCollection(string siteUrl)
        {
            try
            {
                // AllWebs covers every web in the site collection, unlike GetWebCollection, which
                // lists only the direct children of one web; the site is disposed after the XML
                // string is built.
                using (var site = SharePointHelper.OpenSite(siteUrl)) return BuildWebTreeXml(site.AllWebs);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(46427), new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebCollection(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                // Only the immediate subwebs of the web at siteUrl are serialized.
                web = SharePointHelper.OpenWeb(siteUrl);
                return BuildWebTreeXml(web.Webs);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(43663), new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Webs_GetWeb(string siteUrl, string webUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // The opened web itself is returned when webUrl is empty, equals a fixed string
                // from the table, or matches the web's URL ignoring case.
                if ((webUrl == string.Empty) || (webUrl == StringTable.GetString(5737)) || EqualsIgnoreCase(webUrl, web.Url))
                {
                    return SerializeWebXml(web);
                }

                // Only direct children are searched, so a web two levels down is not found and the
                // method falls through to an empty string, which is a normal result, not a fault.
                foreach (SPWeb subWeb in web.Webs)
                {
                    try
                    {
                        if (EqualsIgnoreCase(subWeb.Url, webUrl))
                        {
                            return SerializeWebXml(subWeb);
                        }
                    }
                    finally
                    {
                        // Each subweb is disposed after its check; for the match, the return value
                        // is already computed before the finally runs, so serialization is
                        // complete by the time it is disposed.
                        subWeb.Dispose();
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(43773), new object[] { siteUrl, webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSTemplate> GetSiteTemplates(string siteUrl, uint lcid)
        {
            List<RSTemplate> templates;
            // The state object carries the URL and locale into the elevated delegate and carries
            // the templates and any opened site back out; TargetSite starts as null so the finally
            // block can tell whether anything needs disposing.
            TemplateFetchState state = new TemplateFetchState();
            state.SiteUrl = siteUrl;
            state.Lcid = lcid;
            state.TargetSite = null;
            try
            {
                state.Templates = new List<RSTemplate>();
                // The delegate runs synchronously under elevated privileges, so Templates is
                // filled when the call returns and any exception it throws reaches the catch
                // below.
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(state.LoadTemplates));
                templates = state.Templates;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(43566), new object[] { state.SiteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The site opened inside the elevated delegate is disposed here, on success and on
                // failure alike.
                if (state.TargetSite != null)
                {
                    state.TargetSite.Dispose();
                }
            }

            return templates;
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetWeb(string siteUrl, out RS_sWebMetadata sWebMetadata, out RS_sWebWithTime[] vWebs, out RS_sListWithTime[] vLists, out RS_sFPUrl[] vFPUrls, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation)
        {
            SPNavigationNodeCollection navigationBar = null;
            SPWeb web = null;
            try
            {
                SPRole role;
                web = SharePointHelper.OpenWeb(siteUrl);
                // Out parameters are cleared up front; when the role block below is skipped, the
                // three role outputs reach the caller as null.
                vWebs = null;
                vLists = null;
                vFPUrls = null;
                strRoles = null;
                vRolesUsers = null;
                vRolesGroups = null;
                GetWebMetadata(web, out sWebMetadata);
                GetWebsWithTime(web, out vWebs, siteUrl);
                GetListsWithTime(web, out vLists);
                CopyPropertyBag(web, sWebMetadata);
                sWebMetadata.WebTemplateId = web.WebTemplateId;
                sWebMetadata.WebTemplateName = web.WebTemplate;
                sWebMetadata.ConfigurationId = web.Configuration;
                sWebMetadata.CurrentUser = WebMapper.MapUser(web.CurrentUser);
                // Example: with no welcome page set, the URL becomes web.Url plus one fixed suffix
                // from the table; with a welcome page, it becomes web.Url, a separator string and
                // the page's relative path.
                sWebMetadata.WelcomePageUrl = string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? (web.Url + StringTable.GetString(43546)) : (web.Url + StringTable.GetString(10127) + web.RootFolder.WelcomePage);
                // Role data is read only when security is not external and the metadata marks it
                // as valid; otherwise strRoles, vRolesUsers and vRolesGroups stay null.
                if (!sWebMetadata.ExternalSecurity && sWebMetadata.ValidSecurityInfo)
                {
                    SPRoleCollection roles = web.Roles;
                    strRoles = roles.Xml;
                    // Both arrays are sized to the role count and filled by one shared index, so
                    // entry i of vRolesUsers and entry i of vRolesGroups describe the same role.
                    vRolesUsers = new string[roles.Count];
                    vRolesGroups = new string[roles.Count];
                    int index = 0;
                    IEnumerator enumerator = roles.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            role = (SPRole)enumerator.Current;
                            vRolesUsers[index] = role.Users.Xml;
                            vRolesGroups[index] = role.Groups.Xml;
                            index++;
                        }
                    }
                    finally
                    {
                        IDisposable disposable = enumerator as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
                var navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();

                // These three navigation settings are read on every call, whether or not
                // readNavigation is set.
                sWebMetadata.OnTopLinkBar = navigationMigrator.OnTopNavigationBar(web);
                sWebMetadata.OnQuickLaunchNav = navigationMigrator.OnQuickLaunchNav(web);
                sWebMetadata.InheritCurrentNavigation = TryGetInheritNavigation(web);
                if (readNavigation)
                {
                    sWebMetadata.QuickLaunch = navigationMigrator.ReadQuickLaunch(web);
                    LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43624), new object[] { web.Title, sWebMetadata.QuickLaunch });
                    // The top navigation bar can be null; it is read only when present, and
                    // otherwise only a log entry records its absence.
                    navigationBar = web.Navigation.TopNavigationBar;
                    if (navigationBar != null)
                    {
                        sWebMetadata.TopNavigationBar = navigationMigrator.ReadTopNavigationBar(navigationBar);
                        LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43608), new object[] { web.Title, sWebMetadata.TopNavigationBar });
                    }
                    else
                    {
                        LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43914), new object[] { web.Title });
                    }

                    LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(44018), new object[] { web.Title });
                    sWebMetadata.ExcludedUrlsWithGuid = navigationMigrator.GetExcludedGlobalNavURLsWithGuid(web);
                    LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43868), new object[0]);
                    LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43790), new object[] { web.Title });
                    sWebMetadata.ExcludedCurrentNavUrlsWithGuid = navigationMigrator.GetExcludedCurrentNavURLsWithGuid(web);
                    LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43161), new object[0]);
                }


                // Failures in the navigation-flag and publishing checks are only logged, so the
                // method still returns 0 with the metadata gathered so far, and any fields not yet
                // set keep their earlier values.
                try
                {
                    if (readNavigation)
                    {
                        Dictionary<string, bool> flags = DataUtils.GetIOC<IUtilities>().GetNavigationFlags(siteUrl);
                        // A dictionary with exactly four entries is read as separate global and
                        // current flags; any other count is read as the two combined flags.
                        // Example: a two-entry dictionary sets IncludeSubSiteNavigation and
                        // IncludePageNavigation. In both branches a missing key leaves the
                        // matching field unchanged.
                        if (flags.Count == 4)
                        {
                            bool globalIncludeSubSites;
                            bool globalIncludePages;
                            bool currentIncludeSubsites;
                            bool currentIncludePages;
                            if (flags.TryGetValue(StringTable.GetString(12647), out globalIncludeSubSites))
                            {
                                sWebMetadata.GlobalIncludeSubSites = globalIncludeSubSites;
                            }

                            if (flags.TryGetValue(StringTable.GetString(12621), out globalIncludePages))
                            {
                                sWebMetadata.GlobalIncludePages = globalIncludePages;
                            }

                            if (flags.TryGetValue(StringTable.GetString(12560), out currentIncludeSubsites))
                            {
                                sWebMetadata.CurrentIncludeSubsites = currentIncludeSubsites;
                            }

                            if (flags.TryGetValue(StringTable.GetString(12624), out currentIncludePages))
                            {
                                sWebMetadata.CurrentIncludePages = currentIncludePages;
                            }
                        }
                        else
                        {
                            bool includeSubSiteNavigation;
                            bool includePageNavigation;
                            if (flags.TryGetValue(StringTable.GetString(43207), out includeSubSiteNavigation))
                            {
                                sWebMetadata.IncludeSubSiteNavigation = includeSubSiteNavigation;
                            }

                            if (flags.TryGetValue(StringTable.GetString(43223), out includePageNavigation))
                            {
                                sWebMetadata.IncludePageNavigation = includePageNavigation;
                            }
                        }
                    }

                    sWebMetadata.IsPublishingActivated = SharePointHelper.HasPublishingFeature(web);
                    sWebMetadata.IsPublishingInfrastructureActivated = SharePointHelper.HasPublishingInfrastructure(web.Site);
                }
                catch (Exception exception)
                {
                    LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43044), new object[] { exception });
                }

                // Success is always reported as 0; errors surface only as faults.
                return 0;
            }
            catch (Exception exception2)
            {
                LogHelper.LogWithLevel(LogLevel.Information, StringTable.GetString(43112), new object[] { siteUrl, exception2 });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception2), exception2.Message);
            }
            finally
            {
                // When the web has a parent web, that parent is disposed before the web and its
                // site are released.
                if (web != null && web.ParentWeb != null)
                {
                    web.ParentWeb.Dispose();
                }

                SharePointHelper.DisposeWebAndSite(web);
            }
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint SiteData_GetList(string siteUrl, string strListName, out RS_sListMetadata sListMetadata, out RS_sProperty[] vProperties)
        {
            SPList list = null;
            LogHelper.LogInfo(StringTable.GetString(43081), new object[] { strListName });
            SPWeb web = null;
            try
            {
                // The nested tries separate two fault paths: errors while opening the web,
                // resolving the list or reading security become plain faults, while errors while
                // reading fields also carry a fault code. The outer finally disposes the web in
                // both cases.
                try
                {
                    web = SharePointHelper.OpenWeb(siteUrl);
                    sListMetadata = new RS_sListMetadata();
                    // The resolved list is used without a null check; if resolution fails, the
                    // exception turns into a fault through the catch below.
                    list = ResolveList(web, strListName, true, true);
                    sListMetadata.Title = list.Title;
                    sListMetadata.Description = list.Description;
                    sListMetadata.BaseType = list.BaseType.ToString();
                    sListMetadata.BaseTemplate = list.BaseTemplate.ToString();
                    sListMetadata.DefaultViewUrl = list.DefaultViewUrl;
                    sListMetadata.LastModified = list.LastItemModifiedDate;
                    // This is always reported as DateTime.MinValue.
                    sListMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
                    sListMetadata.Author = GetListAuthorName(list);
                    sListMetadata.ReadSecurity = list.ReadSecurity;
                    // With an external security provider, the list is reported as inheriting
                    // security, allowing anonymous item viewing and holding valid security info;
                    // only the anonymous state comes from the provider, and Permissions is left
                    // unset.
                    if (HasExternalSecurityProvider(web))
                    {
                        IExternalSecurityWeb externalSecurity = CreateExternalSecurityProvider(web);
                        sListMetadata.InheritedSecurity = true;
                        sListMetadata.AllowAnonymousAccess = externalSecurity.GetAnonymousState();
                        sListMetadata.AnonymousViewListItems = true;
                        sListMetadata.ValidSecurityInfo = true;
                    }
                    else
                    {
                        // Access-denied handling is switched off so that missing rights raise
                        // UnauthorizedAccessException here, where it can be caught; the saved
                        // setting is put back once the block finishes.
                        bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
                        SPSecurity.CatchAccessDeniedException = false;
                        try
                        {
                            sListMetadata.InheritedSecurity = !list.HasUniqueRoleAssignments;
                            // Any bit in the anonymous mask means anonymous access is allowed,
                            // while the ViewListItems bit alone decides item viewing. Example: a
                            // mask holding only ViewListItems sets both to true, and EmptyMask
                            // sets both to false.
                            sListMetadata.AllowAnonymousAccess = list.AnonymousPermMask64 != SPBasePermissions.EmptyMask;
                            sListMetadata.AnonymousViewListItems = (list.AnonymousPermMask64 & SPBasePermissions.ViewListItems) > SPBasePermissions.EmptyMask;
                            // Permission XML is returned only for lists with their own role
                            // assignments; a list that inherits security gets null.
                            sListMetadata.Permissions = list.HasUniqueRoleAssignments ? list.Permissions.Xml : null;
                            sListMetadata.ValidSecurityInfo = true;
                        }
                        catch (Exception ex)
                        {
                            // Only an access-denied error is absorbed, and it marks the security
                            // info as invalid; values already assigned before the error keep them.
                            // Any other exception is rethrown and becomes a fault in the outer
                            // catch.
                            if (!(ex is UnauthorizedAccessException))
                            {
                                throw;
                            }
                            sListMetadata.ValidSecurityInfo = false;
                        }
                        SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.LogInfo(StringTable.GetString(43439), new object[] { siteUrl, exception });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
                }

                try
                {
                    // Every field in the collection is mapped, hidden or not, in enumeration
                    // order, to its internal name, display title and type name.
                    List<RS_sProperty> properties = new List<RS_sProperty>(list.Fields.Count);
                    IEnumerator enumerator = list.Fields.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            SPField field = (SPField)enumerator.Current;
                            RS_sProperty item = new RS_sProperty();
                            item.Name = field.InternalName;
                            item.Title = field.Title;
                            item.Type = field.Type.ToString();
                            properties.Add(item);
                        }
                    }
                    finally
                    {
                        IDisposable disposable = enumerator as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }

                    vProperties = properties.ToArray();
                }
                catch (Exception exception2)
                {
                    // The list is known to be non-null here, because a failure to resolve it
                    // already ended the method in the first catch.
                    LogHelper.LogInfo(StringTable.GetString(43393), new object[] { list.Title, exception2 });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception2), exception2.Message, new FaultCode(StringTable.GetString(43492)));
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            return 0;
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public uint GetSiteAndWeb(string strUrl, out string strSite, out string strWeb)
        {
            SPWeb web = null;
            uint num;
            try
            {
                web = SharePointHelper.OpenWeb(strUrl);
                // Both URLs are read from the opened web: strSite from its site collection and
                // strWeb from the web itself.
                strSite = web.Site.Url;
                strWeb = web.Url;
                num = 0;
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo(StringTable.GetString(43514), new object[] { strUrl, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            return num;
        }
    }
}
