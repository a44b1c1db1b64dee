/*
 * Exposes SharePoint permission, list-item, site-property and farm-inventory operations as service
 * operations for a remote caller. Methods that act on one site open its web by URL through
 * SharePointUtils, change or read it, and dispose it in a finally block. Most operations log
 * failures and rethrow them as FaultException<ExceptionDetail>, so the message reaches the caller
 * across the service boundary. The title update runs on a separate thread through ThreadHelper.
 * The enumeration methods run under RunWithElevatedPrivileges and dispose each SPSite or SPWeb as
 * they go.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members

        /// <summary>
        /// Makes the list inherit permissions from its parent web again. The result is always true:
        /// every failure, including an unknown list id, reaches the caller as a fault rather than
        /// as false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListRoleInheritance(string siteUrl, Guid listId)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWeb(siteUrl);
                SPList spList = spWeb.Lists[listId];
                // A null list is turned into an exception carrying the list id and site URL, so
                // the catch below logs and faults it like any other error.
                if (spList == null)
                {
                    throw new NullReferenceException(string.Format(StringResolver.GetString(7468), listId, siteUrl));
                }
                spList.ResetRoleInheritance();

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(26511), listId, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // spWeb starts as null and stays null if OpenWeb failed, so the disposal helper is
                // reached on every path, including the failure path.
                SharePointUtils.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// Gives the web its own permissions only while it still inherits them. A web that already
        /// has unique assignments is left unchanged and only its name is logged, so repeated calls
        /// still return true.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments)
        {
            SPWeb spWeb = null;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(26574), siteUrl);
                spWeb = SharePointUtils.OpenWeb(siteUrl);

                if (!spWeb.HasUniqueRoleAssignments)
                {
                    // The first argument copies the parent's role definitions. copyRoleAssignments
                    // decides whether the parent's role assignments are kept on the newly
                    // independent web.
                    spWeb.RoleDefinitions.BreakInheritance(true, copyRoleAssignments);
                }
                else
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(25648), spWeb.Name);
                }
                LogHelper.WriteInfoLog(StringResolver.GetString(25705), siteUrl);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(25693), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// The catch always throws, so the return after the try is reached only on success and the
        /// method yields true or a fault, never false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetSiteRoleInheritance(string siteUrl)
        {
            var result = false;
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWeb(siteUrl);
                spWeb.ResetRoleInheritance();
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(25741), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }

            return result;
        }

        /// <summary>
        /// Overwrites an item's system metadata: author, editor, created and modified dates, and
        /// for discussion boards the last-updated date. The list must exist and itemId must be
        /// positive. Author and editor are written only for ids above zero. Both dates are always
        /// written, so a default DateTime passed by the caller is stored as it is.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SiteListItemSystemProperties(string siteUrl, Guid listId, int itemId, DateTime createdDate,
                                                 DateTime lastModified, DateTime discussionLastUpdated, int authorUserId,
                                                 int editorUserId)
        {
            SPList spList;
            SPWeb spWeb = null;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(25853), siteUrl, listId, itemId);
                spWeb = SharePointUtils.OpenWeb(siteUrl);
                spList = spWeb.Lists[listId];

                if (spList == null)
                {
                    throw new FormattedException(StringResolver.GetString(25870), listId);
                }

                // This check runs after the list lookup, so a missing list is reported before a
                // bad id. For example, itemId 0 with a valid list raises the item-id error and
                // becomes a fault.
                if (itemId <= 0)
                {
                    throw new FormattedException(StringResolver.GetString(25952), itemId);
                }

                var listItem = SharePointUtils.GetItemElevated(spList, itemId);
                if (listItem.File != null)
                {
                    // A checked-out file is checked in as a minor version before any field is
                    // changed. A null check-in comment becomes an empty string. listItem is then
                    // reloaded from the file, so the writes below go to the item as it stands
                    // after check-in.
                    if (listItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(25978));
                        SharePointUtils.CheckInFile(listItem.File, listItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn,
                                                true, spWeb.CurrentUser);

                        listItem = listItem.File.Item;
                    }
                }

                // The numeric user id goes into one field. The user's login name goes into a
                // second field only when the list defines that field. The user is looked up before
                // anything is written.
                if (authorUserId > 0)
                {
                    var user = spWeb.SiteUsers.GetByID(authorUserId);

                    listItem[StringResolver.GetString(15078)] = authorUserId;
                    if (listItem.Fields.ContainsField(StringResolver.GetString(26009)))
                    {
                        listItem[StringResolver.GetString(26009)] = user.LoginName;
                    }
                }

                if (editorUserId > 0)
                {
                    var user = spWeb.SiteUsers.GetByID(editorUserId);

                    listItem[StringResolver.GetString(15005)] = editorUserId;
                    if (listItem.Fields.ContainsField(StringResolver.GetString(26088)))
                    {
                        listItem[StringResolver.GetString(26088)] = user.LoginName;
                    }
                }

                LogHelper.WriteInfoLog(StringResolver.GetString(26054), createdDate);
                listItem[StringResolver.GetString(15057)] = createdDate;
                LogHelper.WriteInfoLog(StringResolver.GetString(26072),
                                         lastModified);
                listItem[StringResolver.GetString(15050)] = lastModified;

                // discussionLastUpdated is used only on discussion-board lists that actually carry
                // the field. For every other list the argument is ignored.
                if (listItem.ParentList.BaseTemplate == SPListTemplateType.DiscussionBoard &&
                    listItem.ParentList.Fields.GetFieldByInternalName(StringResolver.GetString(27140)) != null)
                {
                    listItem[StringResolver.GetString(27140)] = discussionLastUpdated;
                }

                // The save method depends on the list type. Issue lists use SystemUpdate(false),
                // which adds no new version. Other lists use UpdateOverwriteVersion, which
                // replaces the current version in place. Either way, the dates written above are
                // the ones kept.
                if (listItem.ParentList is SPIssueList)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(27166));
                    listItem.SystemUpdate(false);
                }
                else
                {
                    listItem.UpdateOverwriteVersion();
                }

                LogHelper.WriteLevelLog(LogLevel.Verbose, StringResolver.GetString(27255), itemId);

            }
            catch (Exception exc)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27298), itemId, listId, siteUrl, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }

            return true;
        }

        /// <summary>
        /// Runs ApplySiteProperties on a helper thread and waits for it. The object array must
        /// match the delegate's parameter order: URL, title, description, navigation flag. The
        /// helper is called in the order Start, WaitForThread, ThrowException, and only then is
        /// Output read. If Output is not a bool, the method returns false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation)
        {
            try
            {
                var threadHelper = 
                    new ThreadHelper(new SiteTitleUpdater(ApplySiteProperties),
                                     new object[] { siteUrl, title, description, inheritNavigation });

                threadHelper.Start();
                threadHelper.WaitForThread();

                threadHelper.ThrowException();

                if (threadHelper.Output is bool)
                    return (bool)threadHelper.Output;
                return false;
            }
            catch (Exception exc)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27380), siteUrl, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
        }

        /// <summary>
        /// Has no catch of its own, so any exception leaves through the thread helper. The fault
        /// wrapping happens in SetSiteTitleAndDescription.
        /// </summary>
        private bool ApplySiteProperties(string siteUrl, string title, string description,
                                                       bool inheritNavigation)
        {
            SPWeb spWeb = null;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27425), title, description, siteUrl);
                spWeb = SharePointUtils.OpenWeb(siteUrl);
                spWeb.Title = title;
                spWeb.Description = description;
                // Only subwebs get the shared-navigation flag; a root web has no parent whose
                // navigation it could share. The single Update call then saves title, description
                // and flag together.
                if (!spWeb.IsRootWeb)
                    spWeb.Navigation.UseShared = inheritNavigation;
                spWeb.Update();
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }

            return true;
        }

        /// <summary>
        /// Returns the URL of every site collection in each Central Administration web application.
        /// The list is filled inside the elevated delegate, and each SPSite is disposed as soon as
        /// its Url has been read.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetAdminWebSites()
        {
            try
            {
                var sites = new List<string>();

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    foreach (SPWebApplication webApp in SPWebService.AdministrationService.WebApplications)
                    {
                        if (webApp.IsAdministrationWebApplication)
                        {
                            foreach (SPSite spsite in webApp.Sites)
                            {
                                sites.Add(spsite.Url);
                                spsite.Dispose();
                            }
                        }
                    }
                });
                return sites.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27419), exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        /// <summary>
        /// Returns one entry per distinct host name across the alternate URLs of every web
        /// application in the local farm. The first web application that yields a host owns it, and
        /// later duplicates are skipped.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public VirtualServer[] GetVirtualServers()
        {
            try
            {
                var virtualServers = new List<VirtualServer>();

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    foreach (SPWebApplication webApp in SPFarm.Local.Services.GetValue<SPWebService>().WebApplications)
                    {
                        foreach (SPAlternateUrl alternateUrl in webApp.AlternateUrls)
                        {
                            var incomingUrl = alternateUrl.IncomingUrl;
                            if (!(incomingUrl.StartsWith("http://") ||
                                incomingUrl.StartsWith("https://")))
                                incomingUrl = string.Format("http://{0}", incomingUrl);

                            var url = new Uri(incomingUrl);
                            if (!virtualServers.Exists(x => x.Url == url.Host))
                                virtualServers.Add(new VirtualServer(url.Host, webApp.Name, webApp.Id, webApp.IsAdministrationWebApplication));
                        }
                    }
                });

                return virtualServers.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27518), exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        /// <summary>
        /// Lists the root web of each site collection in the web application with the given id.
        /// Every web is enumerated, but only root webs are kept, and RootSite receives null as its
        /// second argument.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RootSite[] GetRootSitesLite(Guid virtualServerId)
        {
            try
            {
                var sites = new List<RootSite>();

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    var webApp = SPWebApplication.Lookup(virtualServerId);
                    foreach (SPSite site in webApp.Sites)
                    {
                        try
                        {
                            foreach (SPWeb root in site.AllWebs)
                            {
                                try
                                {
                                    // continue still passes through the finally below, so skipped
                                    // subwebs are disposed as well.
                                    if (!root.IsRootWeb)
                                        continue;
                                    sites.Add(new RootSite(root.Url, null, root.ID, root.Title, root.Description));
                                }
                                finally
                                {
                                    root.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            site.Dispose();
                        }
                    }
                });

                return sites.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27472), virtualServerId, exception);
                // The second log entry records the Windows identity the thread runs under when the
                // failure reaches this point, outside the elevated block.
                LogHelper.WriteInfoLog(StringResolver.GetString(27534), System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetUserId(string siteUrl, string loginName)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWeb(siteUrl);
                // The return value is computed before the finally runs, so the web is disposed
                // only after the id has been obtained.
                return SharePointUtils.GetUserId(spWeb, loginName);
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27639), loginName, siteUrl, exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// Returns the SharePoint setup root from SPUtility when possible. If that call throws, it
        /// builds a fallback path instead: an environment variable combined with a relative folder,
        /// or a fixed default when the variable is empty.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebServerExtensionLocation()
        {
            string spVersionLocation = null;
            string programFiles = null;
            string webServerExtensionLocaltion = null;

            try
            {
                spVersionLocation = SPUtility.GetGenericSetupPath("");
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(27609), exception);

                programFiles = Environment.GetEnvironmentVariable(StringResolver.GetString(26709));
                webServerExtensionLocaltion = StringResolver.GetString(26638);

                if (!string.IsNullOrEmpty(programFiles))
                    webServerExtensionLocaltion = Path.Combine(programFiles, StringResolver.GetString(26786));

                LogHelper.WriteInfoLog(StringResolver.GetString(26775), webServerExtensionLocaltion);

                // The fallback is returned only if that directory exists. Otherwise the original
                // SPUtility exception is raised as a fault, so the caller sees the first failure
                // rather than the missing directory.
                if (!Directory.Exists(webServerExtensionLocaltion))
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(26923));
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
                }

                LogHelper.WriteInfoLog(StringResolver.GetString(26821));
                spVersionLocation = webServerExtensionLocaltion;
            }

            return spVersionLocation;
        }

        /// <summary>
        /// Copies the local farm's servers into SPServerData records: name, role, id, address and
        /// the runtime type name of each server object. Exceptions leave this method without being
        /// logged or wrapped in a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPServerData[] GetServers()
        {
            var spServerDatas =
                new List<SPServer>(
                    SPFarm.Local.Servers);
            return spServerDatas.ConvertAll(x => new SPServerData(x.Name, x.Role, x.ID, x.Address, x.GetType().Name))
                                  .ToArray();
        }
        #endregion
    }
}
