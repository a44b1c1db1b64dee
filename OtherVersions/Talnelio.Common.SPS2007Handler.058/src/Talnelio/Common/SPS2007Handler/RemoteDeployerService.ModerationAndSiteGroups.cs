/*
 * Brings a SharePoint list item to a requested moderation status and publishing level while
 * keeping its author and creation date, and links site groups to a web. UpdateListItem checks in a
 * checked-out file, takes a pending publication offline, sets the moderation status and comment
 * (as the author when needed), saves through DeployerHelpers.UpdateInternal and returns the
 * resulting version label. The two public WCF operations each run a private static worker on a
 * ThreadHelper thread, wait for it, and turn failures into FaultException<ExceptionDetail>.
 * ApplySiteGroupAssociation makes a group the web's member, owner or visitor group and keeps
 * AssociatedGroups in step. ApplySiteGroupCreation adds a group ID to a delimited list in the
 * web's property bag.
 */
using System;
using System.Threading;
using System.ServiceModel;

using Talnelio.Common;

using CULTURE = System.Globalization.CultureInfo;

namespace Talnelio.Common.SPS2007Handler
{
    using Microsoft.SharePoint;
    using Talnelio.Common.Threading;

    public partial class RemoteDeployerService : IRemoteDeployer, 
        IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns the item's version label after the update, from the file's UIVersionLabel or,
        /// for items without a file, from a field of the item. A null createdDate or createdBy
        /// means the value is read from the item itself, so the current author and date are written
        /// back unchanged.
        /// </summary>
        private string UpdateListItem(SPListItem item, bool publish, TSPModerationStatusType status, string comment, DateTime? createdDate, SPPrincipal createdBy)
        {
            // Set only when the update is made through a web opened as the author; the finally
            // block disposes it and its site.
            SPWeb web = null;
            string url = item.Url;
            // True only while the author has been made site admin by this call; the finally block
            // reads it to take the right back.
            bool adminAjusted = false;
            try
            {
                SPWeb itemWeb = item.Web;
                SPList list = item.ParentList;
                bool update = false;
                // Default result, returned unchanged by the early exit when the item has no file.
                string newVersion = ResourceStrings.zm(6426);

                // With neither minor versions nor moderation there is no draft or approval state
                // to change, so the method only reports the current label.
                if (!list.EnableMinorVersions)
                {
                    if (!list.EnableModeration)
                    {
                        LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(22033));
                        if (item.File != null)
                            newVersion = item.File.UIVersionLabel;
                        return newVersion;
                    }
                }

                // Preservation de valeurs 
                if (createdDate == null)
                    createdDate = (DateTime)item[ResourceStrings.zm(7903)];

                // The author is read from the item's user lookup field and resolved against the
                // item's web.
                if (createdBy == null)
                    createdBy = DeployerHelpers.ResolveUserFromLookup(itemWeb, item[ResourceStrings.zm(7432)]);

                // A checked-out file is checked in before anything else, as a major version when
                // publishing and as a minor one otherwise, with createdBy as the user. The item is
                // then fetched again from the file so later steps see the checked-in state.
                if (item.File != null && item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    LogHelper.LogInfo(ResourceStrings.zm(22466));
                    SPCheckinType checkinType = publish ? SPCheckinType.MajorCheckIn : SPCheckinType.MinorCheckIn;
                    DeployerHelpers.CheckinFile(item.File, item.File.CheckInComment ?? "", checkinType, true, createdBy);
                    item = item.File.Item;
                    update = true;
                }

                // On a moderated list, a publication awaiting approval is taken offline first, so
                // the new status starts from a draft.
                if (list.EnableModeration)
                {
                    if (DeployerHelpers.IsPublishPending(item))
                    {
                        LogHelper.LogInfo(ResourceStrings.zm(22370));
                        item.File.TakeOffline();
                        item = item.File.Item;
                        update = true;
                    }
                    // Status and comment count as unchanged only if both match; the comment check
                    // ignores case and treats a null stored comment as empty, so a null comment
                    // argument never matches.
                    bool unchanged = (int)status == (int)item.ModerationInformation.Status
                         && string.Compare(comment, item.ModerationInformation.Comment ?? string.Empty, true, CULTURE.InvariantCulture) == 0;

                    if (!unchanged)
                    {
                        // UNKNOWN is stored as APPROVED, and an approved status forces publish to
                        // true so the item is also published below.
                        if (status == TSPModerationStatusType.UNKNOWN)
                            status = TSPModerationStatusType.APPROVED;

                        item.ModerationInformation.Status = (SPModerationStatusType)status;
                        item.ModerationInformation.Comment = comment;
                        update = true;

                        if (status == TSPModerationStatusType.APPROVED)
                            publish = true;

                        // A pending status is saved at once and the item is reloaded, waiting
                        // pauseMilliseconds first when that value is positive.
                        if (status == TSPModerationStatusType.PENDING)
                        {
                            DeployerHelpers.ApplyItemUpdate(item);

                            if (pauseMilliseconds > 0)
                                Thread.Sleep(pauseMilliseconds);

                            if (item.File != null)
                                item = item.File.Item;
                            else item = list.GetItemById(item.ID);
                        }
                        else if (status != TSPModerationStatusType.APPROVED)
                        {
                            // Any other status is set again on a copy of the item loaded through a
                            // web opened as the author, so that copy carries the change into the
                            // save below.
                            if (createdBy is SPUser)
                            {
                                SPUser author = createdBy as SPUser;
                                // Kept so that, on failure, the work goes on with the item already
                                // changed under the current identity.
                                SPListItem itemOnError = item;
                                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(22305));
                                try
                                {
                                    // An author who lacks edit and approve rights is made site
                                    // admin for the duration of the update; adminAjusted records
                                    // this so the right is withdrawn in the finally block.
                                    if (!itemWeb.DoesUserHavePermissions(author.LoginName, SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems))
                                    {
                                        // The site-admin right is granted only if the author lacks
                                        // EditListItems or ApproveItems and is not already site
                                        // admin; an author who already is admin is never changed
                                        // back in the finally block.
                                        if (!author.IsSiteAdmin)
                                        {
                                            LogHelper.LogInfo(ResourceStrings.zm(20719));
                                            author.IsSiteAdmin = true;
                                            author.Update();
                                            adminAjusted = true;
                                        }
                                    }

                                    web = DeployerHelpers.OpenWebAsUser(itemWeb.Url, author);
                                    // The list is looked up by ID in the author's web, so the item
                                    // is the same one but bound to that user's context.
                                    item = web.Lists.GetList(list.ID, false).GetItemById(item.ID);
                                    if (status == TSPModerationStatusType.UNKNOWN)
                                        status = TSPModerationStatusType.APPROVED;
                                    item.ModerationInformation.Status = (SPModerationStatusType)status;
                                    item.ModerationInformation.Comment = comment;
                                }
                                catch (Exception ex)
                                {
                                    // Failing to act as the author is logged but not rethrown; the
                                    // status set earlier on the original item is still saved.
                                    LogHelper.LogInfo(ResourceStrings.zm(20584), ex);
                                    item = itemOnError;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without moderation, a pending publication is still taken offline so the save
                    // below starts from a draft.
                    if (DeployerHelpers.IsPublishPending(item))
                    {
                        LogHelper.LogInfo(ResourceStrings.zm(20542));
                        item.File.TakeOffline();
                        item = item.File.Item;
                        update = true;
                    }
                }

                // Publishing an item that is not at the Published level forces a save even if
                // nothing else changed.
                if (publish && item.Level != SPFileLevel.Published)
                    update = true;

                // Captured before the save so that a content type change made by the save can be
                // undone afterwards.
                var contentType = item.ContentType;

                if (update)
                {
                    // The log and the extra author field take a user's login name or a group's
                    // name; any other principal gives an empty string.
                    String createdByString = string.Empty;
                    if (createdBy is SPUser) createdByString = ((SPUser)createdBy).LoginName;
                    else if (createdBy is SPGroup) createdByString = createdBy.Name;

                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(20503), url, publish, status, createdDate ?? DateTime.MinValue, createdByString);
                    // DateTime.MinValue is treated like null and leaves the stored creation date
                    // as it is.
                    if (createdDate != null && createdDate != DateTime.MinValue) item[ResourceStrings.zm(7903)] = createdDate;
                    item[ResourceStrings.zm(7432)] = createdBy;
                    if (item.Fields.ContainsField(ResourceStrings.zm(27660))) item[ResourceStrings.zm(27660)] = createdByString;
                    // On a moderated list without minor versions the status is set again right
                    // before the save.
                    if (!list.EnableMinorVersions && list.EnableModeration) item.ModerationInformation.Status = (SPModerationStatusType)status;
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(20886), item[ResourceStrings.zm(7876)], item[ResourceStrings.zm(7903)], item[ResourceStrings.zm(7432)], item[ResourceStrings.zm(7625)]);
                    // publish is handed to UpdateInternal, which decides whether this save
                    // publishes the item.
                    DeployerHelpers.UpdateInternal(item, false, true, Guid.Empty, true, publish, true, false, false, false, false);

                    // Reloaded after saving so the content type check compares against what was
                    // stored.
                    item = item.File != null ? item.File.Item : list.GetItemById(item.ID);

                    // If the save changed the content type, it is set back by object and by ID,
                    // the author and date are written again, and a second save is made. Example:
                    // content type A before and B after the first save leads to a second save with
                    // A, the author and the date.
                    if (contentType != null && item.ContentType != null && contentType.Id != item.ContentType.Id)
                    {
                        item[ResourceStrings.zm(7625)] = contentType;
                        item[ResourceStrings.zm(7605)] = contentType.Id;
                        item[ResourceStrings.zm(7432)] = createdBy;
                        if (item.Fields.ContainsField(ResourceStrings.zm(27660))) item[ResourceStrings.zm(27660)] = createdByString;
                        if (createdDate != null && createdDate != DateTime.MinValue) item[ResourceStrings.zm(7903)] = createdDate;
                        LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(20829), item[ResourceStrings.zm(7876)], item[ResourceStrings.zm(7903)], item[ResourceStrings.zm(7432)], item[ResourceStrings.zm(7625)]);
                        DeployerHelpers.UpdateInternal(item, false, true, Guid.Empty, true, publish, true, false, false, false, false);
                    }

                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21227), item[ResourceStrings.zm(7903)], item[ResourceStrings.zm(7432)], item.Level);
                }

                // Read from the item reloaded after any save, so the label reflects the new
                // version.
                if (item.File != null) return item.File.UIVersionLabel;
                else return item[ResourceStrings.zm(21076)] as string;
            }
            catch (Exception ex)
            {
                // Errors are logged with their context and rethrown unchanged; the finally block
                // still runs.
                LogHelper.LogInfo(ResourceStrings.zm(22073), ex);
                throw;
            }
            finally
            {
                // The web is disposed after its site; only a web opened here as the author is set
                // at this point.
                if (web != null) { web.Site.Dispose(); web.Dispose(); }

                // Removes the temporary site-admin right granted above, also when an exception
                // was thrown.
                if (adminAjusted && createdBy is SPUser)
                {
                    SPUser author = createdBy as SPUser;
                    LogHelper.LogInfo(ResourceStrings.zm(21143), author.LoginName);
                    author.IsSiteAdmin = false; author.Update();
                }
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteGroupAssociation(string siteUrl, int groupId, int groupAssociation)
        {
            try
            {
                // The group work runs on a ThreadHelper thread, and this call blocks until it
                // ends; ThrowException is called only after the wait.
                ThreadHelper workingThread = new ThreadHelper(new ProgressCallback(ApplySiteGroupAssociation), siteUrl, groupId, groupAssociation);

                workingThread.Start();
                workingThread.WaitForThread();

                workingThread.ThrowException();
            }
            catch (Exception err)
            {
                LogHelper.LogInfo(ResourceStrings.zm(21065), groupId, groupAssociation, siteUrl, err);
                // Every failure reaches the WCF client as a FaultException<ExceptionDetail> built
                // from the exception, after logging the group, association and URL.
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(err), err.Message);
            }
        }

        /// <summary>
        /// grpAssoc selects the role: 0 member, 1 owner, 2 visitor. Any other value changes no
        /// role, but the group is still added to AssociatedGroups and the web is saved.
        /// </summary>
        private static void ApplySiteGroupAssociation(string siteUrl, int grpId, int grpAssoc)
        {
            SPGroup foundGroup = default(SPGroup);
            SPWeb site = null;
            try
            {
                site = DeployerHelpers.OpenWebByUrl(siteUrl);

                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21022), site.Url);
                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21492), grpId);

                // A null result is logged and turned into a FormattedException carrying the ID.
                foundGroup = site.SiteGroups.GetByID(grpId);
                if (foundGroup == null)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21456), grpId);
                    throw new FormattedException(ResourceStrings.zm(21456), grpId);
                }
                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21453), foundGroup.Name, foundGroup.ID);

                SPGroup oldGroup = null;

                // The previous holder of the role is kept so it can be dropped from
                // AssociatedGroups.
                if (grpAssoc == 0) { oldGroup = site.AssociatedMemberGroup; site.AssociatedMemberGroup = foundGroup; }
                else if (grpAssoc == 1) { oldGroup = site.AssociatedOwnerGroup; site.AssociatedOwnerGroup = foundGroup; }
                else if (grpAssoc == 2) { oldGroup = site.AssociatedVisitorGroup; site.AssociatedVisitorGroup = foundGroup; }

                // The old group is removed only if it exists, differs from the new one and is
                // still listed; e.g. replacing member group 4 by 9 removes 4 and adds 9.
                if (oldGroup != null && oldGroup != foundGroup && site.AssociatedGroups.Contains(oldGroup))
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21402), foundGroup.Name);
                    site.AssociatedGroups.Remove(oldGroup);
                }

                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21347), grpId);
                // Adding only when absent keeps the group from being listed twice.
                if (!site.AssociatedGroups.Contains(foundGroup))
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21325), foundGroup.Name);
                    site.AssociatedGroups.Add(foundGroup);
                }
                // One Update persists the role change and the AssociatedGroups changes together.
                site.Update();
            }
            finally
            {
                // Runs on every exit, also when the group lookup fails.
                DeployerHelpers.DisposeWeb(site);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteGroupCreation(string siteUrl, int groupId)
        {
            try
            {
                // Same worker-thread and fault pattern as SetSiteGroupAssociation, here with a
                // two-argument callback.
                ThreadHelper workingThread = new ThreadHelper(new IndexedProgressCallback(ApplySiteGroupCreation), siteUrl, groupId);
                workingThread.Start();
                workingThread.WaitForThread();

                workingThread.ThrowException();
            }
            catch (Exception err)
            {
                LogHelper.LogInfo(ResourceStrings.zm(21268), groupId, siteUrl, err);
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(err), err.Message);
            }
        }

        private static void ApplySiteGroupCreation(string siteUrl, int groupId)
        {
            SPGroup group = default(SPGroup);
            SPWeb site = null;
            try
            {
                LogHelper.LogInfo(ResourceStrings.zm(19688), siteUrl, groupId);

                site = DeployerHelpers.OpenWebByUrl(siteUrl);

                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21022), site.Url);
                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21492), groupId);
                group = site.SiteGroups.GetByID(groupId);
                if (group == null)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21456), groupId);
                    throw new FormattedException(ResourceStrings.zm(21456), groupId);
                }
                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(21453), group.Name, group.ID);
                // A missing property is treated as an empty string, so the first ID is simply
                // appended.
                object propObject = site.AllProperties[ResourceStrings.zm(19618)];
                String propValue = propObject == null ? string.Empty : propObject.ToString();
                string[] existGroupIds = null;
                bool found = false;
                int val = 0, i = 0;

                // group not set or different than what's stored within the webs properties 
                LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(19609), propValue);
                // Entries are split on StringSplits.SemiColon; entries that do not parse as
                // integers are skipped, never matched. Example: stored entries 5 and 7 with group
                // 9 find no match, so found stays false.
                if (propValue.Length > 0)
                {
                    existGroupIds = propValue.Split(StringSplits.SemiColon);
                    for (i = 0; i < existGroupIds.Length; i++)
                    {
                        if (int.TryParse(existGroupIds[i], out val) && val == group.ID)
                        {
                            LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(19581), group.Name, group.ID);
                            found = true;
                            break;
                        }
                    }
                }

                // The ID is appended only when no entry matches, so calling again with the same
                // group changes nothing and does not save.
                if (!found)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(19511));
                    // Separator characters at both ends are trimmed first, then the resource
                    // separator string and the ID are added, keeping one separator between
                    // entries.
                    propValue = propValue.Trim(StringSplits.SemiColon);
                    propValue = propValue + ResourceStrings.zm(19479) + group.ID;
                    site.AllProperties[ResourceStrings.zm(19618)] = propValue;
                    LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(19477), propValue);
                    // The web is saved only on this path, after the property bag was changed.
                    site.Update();
                }
            }
            finally
            {
                DeployerHelpers.DisposeWeb(site);
            }
        }
    }
}
