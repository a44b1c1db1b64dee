/*
 * Exposes SharePoint 2007 operations as WCF service methods: breaking or resetting a web's
 * permission inheritance, overwriting an item's author, editor and timestamps, renaming a web, and
 * listing admin sites, web applications, root sites, user ids, the setup path and farm servers.
 * Most operations open a web through SharePointHelper.OpenWeb, release it in a finally block
 * through DisposeWebAndSite, and rethrow failures as FaultException<ExceptionDetail> so the client
 * sees them. The listing operations create a collector object holding an empty list, let its
 * callback fill that list inside RunWithElevatedPrivileges, and copy the list to an array
 * afterwards. Renaming a web runs UpdateSiteSettings on a separate thread through ThreadHelper and
 * rethrows any exception that thread captured.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2007Handler;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Publishing;
using Newtonsoft.Json;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region General

        /// <summary>
        /// Breaks inheritance only when the web still inherits from its parent; the first argument
        /// to BreakInheritance copies the parent's role definitions, and copyRoleAssignments
        /// decides whether existing assignments are kept. The method returns true both when it
        /// broke inheritance and when the web was already unique.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments)
        {

            // Declared outside the try so the finally block can reach it even when OpenWeb fails.
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("BreakSiteRoleInheritance - Entering (siteUrl = {0})", siteUrl);
                web = SharePointHelper.OpenWeb(siteUrl);

                // Checking first keeps a second call from breaking inheritance on a web that
                // already has its own assignments.
                if (!web.HasUniqueRoleAssignments)
                {
                    web.RoleDefinitions.BreakInheritance(true, copyRoleAssignments);
                }
                else
                {
                    LogHelper.LogInfo("BreakSiteRoleInheritance - site already has unique role assignment. site:({0}) ", web.Name);
                }
                LogHelper.LogInfo("BreakSiteRoleInheritance - Exiting (siteUrl = {0})", siteUrl);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("BreakSiteRoleInheritance failed.\n(siteUrl = {0}). ******* exception => ", siteUrl, ex);

                // All exceptions from your contract methods should be wrapped within
                // a FaultException<T> in order to be seen in the client application.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Makes the web inherit permissions from its parent again.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetSiteRoleInheritance(string siteUrl)
        {
            bool res = false;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                web.ResetRoleInheritance();
                res = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("ResetSiteRoleInheritance failed.\n(siteUrl = {0}). ******* exception => ", siteUrl, ex);

                // All exceptions from your contract methods should be wrapped within
                // a FaultException<T> in order to be seen in the client application.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            // res only becomes true after ResetRoleInheritance returns, and every failure throws,
            // so any value that reaches this line is true.
            return res;
        }

        /// <summary>
        /// Overwrites an existing item's author, editor, created and modified values, plus the
        /// last-reply time on discussion boards, without adding a new version.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SiteListItemSystemProperties(string siteUrl, Guid listId, int itemId, DateTime createdDate,
                                                 DateTime lastModified, DateTime discussionLastUpdated, int authorUserId, int editorUserId)
        {
            SPList list = null;
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("RemoteDeployerService.SiteListItemSystemProperties - Entering (siteUrl = {0}, listId = {1}, itemId = {2})", siteUrl, listId, itemId);
                web = SharePointHelper.OpenWeb(siteUrl);
                // The list is resolved by id before the item id is checked, so a bad list id is
                // reported first.
                list = web.Lists[listId];
                if (null == list)
                    throw new DeployerException("Standard Setting failed, no List with id={0}", listId);
                // Item ids of 0 or below are rejected before any lookup; for example itemId = 0
                // throws here.
                if (itemId <= 0)
                    throw new DeployerException("Standard Setting failed, then item id={0} is not valid", itemId);
                // The item is read through the helper's elevated lookup rather than through the
                // list directly.
                SPListItem item = SharePointHelper.GetItemElevated(list, itemId);

                //CheckIn item if it is checked out---------------------------------------------
                if (item.File != null && item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    // A checked-out file is checked in first as a minor version, and the item is
                    // re-read from the file so the writes below go onto the checked-in item.
                    LogHelper.LogInfo("Checking in item before we change it...");
                    string checkInComment = item.File.CheckInComment;
                    // A null check-in comment is replaced by an empty string before it is passed
                    // to CheckInFile.
                    if (null == checkInComment)
                    {
                        checkInComment = "";
                    }

                    SharePointHelper.CheckInFile(item.File, checkInComment, SPCheckinType.MinorCheckIn, true, web.CurrentUser);
                    item = item.File.Item;
                }

                //AuthorId && EditorId must change BEFORE we update the "Created" and "Modified", or they will be overriden by the current user time!
                if (authorUserId > 0)
                {
                    // Only positive ids change the author; 0 or a negative id leaves it as it is.
                    // The user is looked up in the site users, and its LoginName is also written
                    // to the field named "Author" when the item has one.
                    SPUser author = web.SiteUsers.GetByID(authorUserId);
                    item[SPBuiltInFieldId.Author] = authorUserId;
                    if (item.Fields.ContainsField("Author"))
                    {
                        item["Author"] = author.LoginName;
                    }
                }

                // The editor follows the same rule as the author: only a positive id is applied.
                if (editorUserId > 0)
                {
                    SPUser editor = web.SiteUsers.GetByID(editorUserId);
                    item[SPBuiltInFieldId.Editor] = editorUserId;
                    if (item.Fields.ContainsField("Editor"))
                    {
                        item["Editor"] = editor.LoginName;
                    }
                }

                LogHelper.LogInfo("Setting Created to '{0}'...", createdDate);
                item[SPBuiltInFieldId.Created] = createdDate;

                LogHelper.LogInfo("Setting Modified to '{0}'...", lastModified);
                item[SPBuiltInFieldId.Modified] = lastModified;


                // discussionLastUpdated is used only for discussion boards, and only when the list
                // has the _NewReplyLastModifiedTime field; on other lists it is ignored.
                if (item.ParentList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    if (item.ParentList.Fields.GetFieldByInternalName("_NewReplyLastModifiedTime") != null)
                        item["_NewReplyLastModifiedTime"] = discussionLastUpdated;
                }

                // Issue lists are saved with SystemUpdate(false), which writes the values without
                // adding a version. All other lists use UpdateOverwriteVersion, which rewrites the
                // current version in place.
                if (item.ParentList is SPIssueList)
                {
                    LogHelper.LogInfo("Using SystemUpdate to update low level details of the item");
                    item.SystemUpdate(false);
                }
                else
                {
                    item.UpdateOverwriteVersion();
                }

                LogHelper.LogWithLevel(LogLevel.Debug, "Success to update item#{0} Overwrite Version, Saving", itemId);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("SiteListItemSystemProperties failed.\n(itemId = '{0}', listId = '{1}', siteUrl = '{2}').\n Exception => ", itemId, listId, siteUrl, ex);

                // All exceptions from your contract methods should be wrapped within
                // a FaultException<T> in order to be seen in the client application.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Runs UpdateSiteSettings on a worker thread and blocks until it ends. ThrowException
        /// raises any exception the thread captured here, where it is wrapped as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation)
        {
            try
            {
                ThreadHelper t = new ThreadHelper(new SiteCheckHandler(UpdateSiteSettings), new object[] { siteUrl, title, description, inheritNavigation });
                t.Start();
                t.WaitForThread();
                t.ThrowException();
                bool res;
                // The result is true only when the thread's output is a boxed true; a null or
                // non-bool output gives false.
                res = t.Output is bool && (bool)t.Output;
                return res;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("SetSiteTitleAndDescription failed.\n (siteUrl = '{0}'). ******* exception => ", siteUrl, ex);
                // All exceptions from your contract methods should be wrapped within
                // a FaultException<T> in order to be seen in the client application.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Has no catch block, so a failure reaches ThreadHelper, which hands it back to
        /// SetSiteTitleAndDescription. The web is still disposed on the way out.
        /// </summary>
        private bool UpdateSiteSettings(string siteUrl, string title, string description, bool inheritNavigation)
        {
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("SetSiteTitleAndDescription - Entering , Title='{0}', Description='{1}',  siteUrl = '{2}')", title, description, siteUrl);
                web = SharePointHelper.OpenWeb(siteUrl);
                web.Title = title;
                web.Description = description;
                // The root web has no parent navigation to share, so inheritNavigation applies
                // only to subsites and is ignored for the root.
                if (!web.IsRootWeb)
                    web.Navigation.UseShared = inheritNavigation;

                // One Update call saves the title, the description and the navigation flag
                // together.
                web.Update();
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            return true;
        }

        /// <summary>
        /// The collector's list is created before the elevated call because CollectAdminUrls adds
        /// to it. The list is read after RunWithElevatedPrivileges returns.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetAdminWebSites()
        {
            try
            {
                AdminSiteCollector collector = new AdminSiteCollector() { AdminUrls = new List<string>() };

                SPSecurity.RunWithElevatedPrivileges(collector.CollectAdminUrls);

                return collector.AdminUrls.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetAdminWebSites. ******* exception => ", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

        }

        /// <summary>
        /// Uses the same collector pattern: LoadVirtualServers fills Servers under elevated
        /// privileges, and the list is copied to an array afterwards.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public VirtualServer[] GetVirtualServers()
        {
            try
            {
                VirtualServerCollector collector = new VirtualServerCollector() { Servers = new List<VirtualServer>() };

                SPSecurity.RunWithElevatedPrivileges(collector.LoadVirtualServers);

                return collector.Servers.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetVirtualServers. ******* exception => ", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RootSite[] GetRootSitesLite(Guid virtualServerId)
        {
            // Created outside the try so the catch block can log the requested WebApplicationId.
            RootSiteCollector collector = new RootSiteCollector();
            collector.WebApplicationId = virtualServerId;
            try
            {
                collector.RootSites = new List<RootSite>();

                SPSecurity.RunWithElevatedPrivileges(collector.LoadRootSites);

                return collector.RootSites.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRootSitesLite(virtualServerId = {0}) ******* exception => {1}", collector.WebApplicationId, ex);
                // Logs the current Windows identity at this point, outside the elevated block, to
                // show which account made the failed call.
                LogHelper.LogInfo("GetRootSitesLite by user: {0}", WindowsIdentity.GetCurrent().Name);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetUserId(string siteUrl, string loginName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // The user id is computed before the finally block runs, so the web is disposed
                // only after the result is ready.
                return SharePointHelper.GetUserId(web, loginName);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetUserId(loginName = {0}, siteUrl = {1}) ******* exception => ", loginName, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns SharePoint's setup root. If the SharePoint API throws, it falls back to a path
        /// built from the CommonProgramFiles environment variable.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebServerExtensionLocation()
        {
            string retVal = "";
            try
            {
                retVal = SPUtility.GetGenericSetupPath("");
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetWebServerExtensionLocation2 ************* exception => ", ex);

                string webgenericsetuplocationsEnvar = "";

                string sSharePointroot = "";
                // For example, a CommonProgramFiles value of C:\Program Files\Common Files gives
                // C:\Program Files\Common Files\Microsoft shared\Web Server Extensions.
                webgenericsetuplocationsEnvar = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
                if (!string.IsNullOrEmpty(webgenericsetuplocationsEnvar))
                {
                    sSharePointroot = Path.Combine(webgenericsetuplocationsEnvar, @"Microsoft shared\Web Server Extensions");
                }

                LogHelper.LogInfo("sSharePointroot (2007) {0}", sSharePointroot);

                // If the variable is unset, sSharePointroot stays empty, Directory.Exists returns
                // false, and the original exception is rethrown as a fault.
                if (!Directory.Exists(sSharePointroot))
                {
                    LogHelper.LogInfo("Unable to find '/12/'-(SharePoint) installation (reg-key/env-var checks)");
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
                LogHelper.LogInfo("GetWebServerExtensionLocation() - using the fallback location");
                retVal = sSharePointroot;
            }

            return retVal;
        }

        /// <summary>
        /// Maps each server in the local farm to an SPServerData and casts its role enum to int.
        /// This method has no try block, so its exceptions reach the caller without the
        /// FaultException wrapping used elsewhere.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPServerData[] GetServers()
        {
            return SPFarm.Local.Servers.ToList().ConvertAll<SPServerData>(new Converter<SPServer, SPServerData>(delegate(SPServer obj)
            {
                return new SPServerData
                {
                    Id = obj.Id,
                    Name = obj.Name,
                    DisplayName = obj.DisplayName,
                    Address = obj.Address,
                    Role = (int)obj.Role
                };
            })).ToArray();
        }


        #endregion
    }
}
