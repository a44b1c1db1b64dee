/*
 * Applies check-in, publishing and moderation state to a SharePoint list item while keeping its
 * Modified time, Editor and content type, and maintains a web's associated groups for WCF callers.
 * ApplyItemModeration checks the item in, takes it offline or sets its moderation status as
 * needed, may promote the modifier to site admin for the change and demotes them in finally, then
 * rewrites metadata through SharePointHelper.UpdateInternal and returns the resulting version
 * label. The two public operations each run a static worker on a ThreadHelper thread, wait for it,
 * rethrow its exception and wrap any failure in a FaultException<ExceptionDetail>. One worker sets
 * the web's member, owner or visitor group; the other appends a group id to a semicolon-separated
 * web property.
 */
using Microsoft.SharePoint;
using System;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns the file's UIVersionLabel, or the OriginatorId field as a string for items
        /// without a file. If the list has neither minor versions nor moderation it returns at
        /// once, with null for a file-less item. A null modifiedTime or modifier is filled from the
        /// item's current Modified and Editor values, so the later metadata write keeps them
        /// unchanged.
        /// </summary>
        private string ApplyItemModeration(SPListItem targetItem, bool checkIn, TSPModerationStatusType moderationStatusToMark, string moderationCommentToMark,
            DateTime? modifiedTime, SPPrincipal modifier)
        {
            // Set only on the elevation path; finally disposes it together with its Site.
            SPWeb elevatedWeb = null;
            string version = null;
            string targetWebUrl = targetItem.Url;
            // True only when this call made the user a site admin, so finally reverts just that
            // promotion.
            var siteAdminGranted = false;

            try
            {
                var targetWeb = targetItem.Web;
                var targetList = targetItem.ParentList;

                var updateMetaDataOnly = false;

                // With both settings off there is no check-in or approval state to manage, so only
                // the version label is read.
                if (!targetList.EnableMinorVersions && !targetList.EnableModeration)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "list.EnableMinorVersions || list.EnableModeration - filtering");

                    if (targetItem.File != null)
                        version = targetItem.File.UIVersionLabel;
                    return version;
                }

                // The cast assumes the Modified field holds a DateTime.
                if (!modifiedTime.HasValue) modifiedTime = (DateTime)targetItem[SPBuiltInFieldId.Modified];
                if (modifier == null) modifier = SharePointHelper.GetUserByLookupValue(targetWeb, targetItem[SPBuiltInFieldId.Editor]);

                // Check-In the item first
                if (targetItem.File != null && targetItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    LogHelper.LogInfo("Forced file checking-out");

                    // A requested check-in becomes a major check-in; otherwise the pending
                    // checkout is checked in as a minor version.
                    var ct = checkIn ? SPCheckinType.MajorCheckIn : SPCheckinType.MinorCheckIn;

                    SharePointHelper.CheckInFile(targetItem.File, targetItem.File.CheckInComment ?? "", ct, true, modifier);

                    // The item is re-read from the file after check-in, and updateMetaDataOnly
                    // makes the block below write Modified and Editor back.
                    targetItem = targetItem.File.Item;
                    updateMetaDataOnly = true;
                }

                if (targetList.EnableModeration)
                {
                    // When the helper reports a version needing publishing, the file is taken
                    // offline and re-read before moderation is compared.
                    if (SharePointHelper.RequiresVersionPublish(targetItem))
                    {
                        LogHelper.LogInfo("Forced TakeOffline");
                        targetItem.File.TakeOffline();
                        targetItem = targetItem.File.Item;

                        updateMetaDataOnly = true;
                    }

                    // Unchanged means the same status and a case-insensitive equal comment, with a
                    // null stored comment read as empty. Example: stored "OK" against "ok" is
                    // unchanged; a null comment to mark against an empty stored one counts as
                    // changed.
                    var moderationUnchanged = (SPModerationStatusType)moderationStatusToMark == targetItem.ModerationInformation.Status
                        && string.Compare(moderationCommentToMark, targetItem.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) == 0;

                    if (!moderationUnchanged)
                    {
                        // A Null status is written as Approved.
                        if (moderationStatusToMark == TSPModerationStatusType.Null)
                            moderationStatusToMark = TSPModerationStatusType.Approved;

                        targetItem.ModerationInformation.Status = (SPModerationStatusType)moderationStatusToMark;
                        targetItem.ModerationInformation.Comment = moderationCommentToMark;
                        updateMetaDataOnly = true;

                        // approval cannot be applied without the file being checked in as a major version
                        if (moderationStatusToMark == TSPModerationStatusType.Approved)
                            checkIn = true;

                        // A Draft status is saved at once with UpdateItem, then the method pauses
                        // pauseMilliseconds if positive and re-reads the item so later steps see
                        // the saved state.
                        if (moderationStatusToMark == TSPModerationStatusType.Draft)
                        {
                            SharePointHelper.UpdateItem(targetItem);

                            if (pauseMilliseconds > 0)
                                Thread.Sleep(pauseMilliseconds);

                            if (targetItem.File != null)
                                targetItem = targetItem.File.Item;
                            else
                                targetItem = targetList.GetItemById(targetItem.ID);
                        }
                        else if (moderationStatusToMark != TSPModerationStatusType.Approved)
                        {
                            // Any status other than Approved and Draft is reapplied through a web
                            // opened as the modifier, and only when the modifier is an SPUser; for
                            // a group the values set above wait for the metadata update.
                            if (modifier as SPUser != null)
                            {
                                var user = modifier as SPUser;

                                // Kept so the item can fall back to the original object if
                                // elevation fails.
                                SPListItem item = targetItem;

                                // elevate priviledges as if adding item as site system account user
                                LogHelper.LogWithLevel(LogLevel.Debug, "Elevating privileges to apply the moderation status");

                                try
                                {
                                    // Promotion happens only when the user lacks edit and approve
                                    // rights and is not already a site admin.
                                    if (!targetWeb.DoesUserHavePermissions(user.LoginName, SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems))
                                    {
                                        if (!user.IsSiteAdmin)
                                        {
                                            LogHelper.LogInfo("Ensuring the user is SiteAdmin");

                                            user.IsSiteAdmin = true;
                                            user.Update();
                                            // Set after Update succeeds, so finally demotes only a
                                            // promotion that was saved.
                                            siteAdminGranted = true;
                                        }
                                    }

                                    // The item is fetched again by list ID and item ID in the web
                                    // opened as the user, and the status and comment are set on
                                    // that copy.
                                    elevatedWeb = SharePointHelper.OpenWebAs(targetWeb.Url, user);
                                    targetItem = elevatedWeb.Lists.GetList(targetList.ID, false).GetItemById(targetItem.ID);

                                    targetItem.ModerationInformation.Status = (SPModerationStatusType)moderationStatusToMark;
                                    targetItem.ModerationInformation.Comment = moderationCommentToMark;
                                }
                                catch (Exception ex)
                                {
                                    // On failure the original item, which still carries the status
                                    // and comment set above, goes on to the metadata update.
                                    LogHelper.LogInfo("Failed to activate SiteAdmin to edit, delayed update, ex = {0}", ex);
                                    targetItem = item;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Unmoderated lists reach here only with minor versions on; a version needing
                    // publishing is taken offline the same way.
                    if (SharePointHelper.RequiresVersionPublish(targetItem))
                    {
                        LogHelper.LogInfo("Forced TakeOffline on unmoderated list");
                        targetItem.File.TakeOffline();
                        targetItem = targetItem.File.Item;

                        updateMetaDataOnly = true;
                    }
                }

                // A requested check-in of an item not at Published level forces the update, which
                // receives checkIn.
                if (checkIn && targetItem.Level != SPFileLevel.Published)
                {
                    updateMetaDataOnly = true;
                }

                // Captured before the update so a content type changed by it can be restored
                // below.
                var cType = targetItem.ContentType;

                if (updateMetaDataOnly)
                {
                    // Login name for a user, the name for a group, empty for any other principal.
                    string orgUser = string.Empty;

                    if (modifier is SPUser)
                    {
                        orgUser = ((SPUser)modifier).LoginName;
                    }
                    else if (modifier is SPGroup)
                    {
                        orgUser = modifier.Name;
                    }
                    LogHelper.LogWithLevel(LogLevel.Debug, "CheckIn {0}, checkIn: {1}, moderation: {2}, modified: {3}, modifier : {4}", targetWebUrl, checkIn,
                    moderationStatusToMark, modifiedTime ?? DateTime.MinValue, orgUser);

                    // DateTime.MinValue is treated like no time and leaves Modified as it is.
                    if (modifiedTime != null && modifiedTime != DateTime.MinValue) targetItem[SPBuiltInFieldId.Modified] = modifiedTime;
                    targetItem[SPBuiltInFieldId.Editor] = modifier;

                    // A field titled "Modified By", when present, gets the same login or group
                    // name as text.
                    if (targetItem.Fields.ContainsField("Modified By"))
                        targetItem["Modified By"] = orgUser;

                    // On moderated lists without minor versions the status is set again just
                    // before the update.
                    if (!targetList.EnableMinorVersions && targetList.EnableModeration)
                        targetItem.ModerationInformation.Status = (SPModerationStatusType)moderationStatusToMark;


                    LogHelper.LogWithLevel(LogLevel.Debug, "Update with Editor {0}, Modified {1}, Modifier {2}, {3}", targetItem[SPBuiltInFieldId.Editor], targetItem[SPBuiltInFieldId.Modified], targetItem[SPBuiltInFieldId.Editor], targetItem[SPBuiltInFieldId.ContentType]);

                    // Writes the metadata, passing checkIn so the update can check the file in.
                    SharePointHelper.UpdateInternal(targetItem, false, true, Guid.Empty, true, checkIn, true, false, false, false, false);

                    // Re-read after the update so the content type and level reflect stored
                    // values.
                    if (targetItem.File != null)
                        targetItem = targetItem.File.Item;
                    else
                        targetItem = targetList.GetItemById(targetItem.ID);

                    // If the update changed the content type, the captured one is restored and
                    // Editor, Modified By and Modified are written again in a second update.
                    if (cType != null && targetItem.ContentType != null)
                    {
                        if (cType.Id != targetItem.ContentType.Id)
                        {
                            targetItem[SPBuiltInFieldId.ContentType] = cType;
                            targetItem[SPBuiltInFieldId.ContentTypeId] = cType.Id;

                            targetItem[SPBuiltInFieldId.Editor] = modifier;
                            if (targetItem.Fields.ContainsField("Modified By"))
                                targetItem["Modified By"] = orgUser;

                            if (modifiedTime != null && modifiedTime != DateTime.MinValue) targetItem[SPBuiltInFieldId.Modified] = modifiedTime;

                            LogHelper.LogWithLevel(LogLevel.Debug, "Update with Editor {0}, Modified {1}, Modifier {2}, {3}", targetItem[SPBuiltInFieldId.Editor], targetItem[SPBuiltInFieldId.Modified], targetItem[SPBuiltInFieldId.Editor], targetItem[SPBuiltInFieldId.ContentType]);


                            SharePointHelper.UpdateInternal(targetItem, false, true, Guid.Empty, true, checkIn, true, false, false, false, false);
                        }
                    }

                    LogHelper.LogWithLevel(LogLevel.Debug, "Modified: {0}, Modifier: {1}, updated to: {2}", targetItem[SPBuiltInFieldId.Modified], targetItem[SPBuiltInFieldId.Editor],
                        targetItem.Level);
                }

                // The returned version comes from the re-read item, so it reflects every check-in
                // and update above.
                if (targetItem.File != null)
                    version = targetItem.File.UIVersionLabel;
                else
                    version = targetItem[SPBuiltInFieldId.OriginatorId] as string;
            }
            catch (Exception ex)
            {
                // Logged and rethrown with its stack; finally still disposes and demotes.
                LogHelper.LogInfo("UpdateVerionAndModeration failed with ex = {0}", ex);
                throw;
            }
            finally
            {
                // The elevated web's SPSite is disposed as well as the web.
                if (elevatedWeb != null)
                {
                    elevatedWeb.Site.Dispose();
                    elevatedWeb.Dispose();
                }

                // The site admin right granted above is taken back on every path, also when an
                // exception was thrown.
                if (siteAdminGranted)
                {
                    // Demotion writes IsSiteAdmin back to false and saves it, even after an
                    // exception above.
                    if (modifier as SPUser != null)
                    {
                        var user = modifier as SPUser;

                        LogHelper.LogInfo("Demoted SiteAdmin back to regular user '{0}'", user.LoginName);
                        user.IsSiteAdmin = false;

                        user.Update();
                    }
                }
            }

            return version;
        }

        #region Groups Sync


        /// <summary>
        /// Runs ApplySiteGroupAssociation on a separate thread and blocks until it ends. Any
        /// exception, from the thread or from starting it, is logged and returned to the WCF caller
        /// as a FaultException&lt;ExceptionDetail&gt; carrying its message.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteGroupAssociation(string siteUrl, int groupId, int groupAssociation)
        {
            try
            {
                // The argument array matches the worker's parameters in order: URL, group id,
                // association kind.
                var staThreadHelper = new Talnelio.Common.Threading.ThreadHelper(new IntRangeHandler(ApplySiteGroupAssociation), new object[] { siteUrl, groupId, groupAssociation });

                staThreadHelper.Start();

                staThreadHelper.WaitForThread();

                // throws exception thrown in the thread rather than this.
                staThreadHelper.ThrowException();
            }
            catch (Exception e)
            {
                // Placeholders are filled out of order: {0} group id, {1} association, {2} site
                // URL, {3} exception.
                LogHelper.LogInfo("Failed to Associate GROUP {0} ({2}) with Association type {1} ex = {3}", groupId, groupAssociation, siteUrl, e);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Makes an existing site group the web's member (0), owner (1) or visitor (2) group. Any
        /// other value changes no role but still adds the group to AssociatedGroups and saves the
        /// web.
        /// </summary>
        private static void ApplySiteGroupAssociation(string siteUrl, int groupId, int groupAssociation)
        {
            SPGroup spGroup = null;
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                LogHelper.LogWithLevel(LogLevel.Debug, "Editing Site Collection service {0}", spWeb.Url);

                LogHelper.LogWithLevel(LogLevel.Debug, "Target source group found for update, id = {0}", groupId);
                // A group the lookup returns as null stops the method with a DeployerException.
                spGroup = spWeb.SiteGroups.GetByID(groupId);

                if (spGroup == null)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Target group not getting created for group id = {0}", groupId);
                    throw new DeployerException("Target group not getting created for group id = {0}", new object[] { groupId });
                }

                LogHelper.LogWithLevel(LogLevel.Debug, "Will associate group {0} ({1})", spGroup.Name, spGroup.ID);

                SPGroup oldTargetGroup = null;

                switch (groupAssociation)
                {
                    case 0:
                        oldTargetGroup = spWeb.AssociatedMemberGroup;
                        spWeb.AssociatedMemberGroup = spGroup;
                        break;

                    case 1:
                        oldTargetGroup = spWeb.AssociatedOwnerGroup;
                        spWeb.AssociatedOwnerGroup = spGroup;
                        break;

                    case 2:
                        oldTargetGroup = spWeb.AssociatedVisitorGroup;
                        spWeb.AssociatedVisitorGroup = spGroup;
                        break;
                }

                // The group previously holding the role is dropped from AssociatedGroups unless it
                // is the same group being assigned.
                if (oldTargetGroup != null && oldTargetGroup != spGroup)
                {
                    if (spWeb.AssociatedGroups.Contains(oldTargetGroup))
                    {
                        LogHelper.LogWithLevel(LogLevel.Debug, "Removing old target group {0} association", spGroup.Name);
                        spWeb.AssociatedGroups.Remove(oldTargetGroup);
                    }

                }

                LogHelper.LogWithLevel(LogLevel.Debug, "Searching if Source Group '{0}' is already associated", groupId);

                // Checking first keeps a group from being added to AssociatedGroups twice.
                if (!spWeb.AssociatedGroups.Contains(spGroup))
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Source Group '{0}' is not yet associated; associating now", spGroup.Name);
                    spWeb.AssociatedGroups.Add(spGroup);
                }

                // One Update saves the role change and the AssociatedGroups changes together.
                spWeb.Update();
            }
            finally
            {
                // Runs on success or failure; the helper receives null if OpenWeb threw.
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Runs SyncSiteGroupMembers on a separate thread with the same wait, rethrow and fault
        /// wrapping as SetSiteGroupAssociation. The group must already exist; it records the
        /// group's id in a web property.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteGroupCreation(string siteUrl, int groupId)
        {
            try
            {
                var staThreadHelper = new Talnelio.Common.Threading.ThreadHelper(new ProgressHandler(SyncSiteGroupMembers), new object[] { siteUrl, groupId });

                staThreadHelper.Start();

                staThreadHelper.WaitForThread();

                // throws exception thrown in the thread rather than this.
                staThreadHelper.ThrowException();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Failed to Create GROUP {0} ({1}) ex = {2}", groupId, siteUrl, e);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Appends the group's id to the web property "WellKnownMigrateGroupProperty" unless the id
        /// is already listed, and saves the web only when it adds one.
        /// </summary>
        private static void SyncSiteGroupMembers(string siteUrl, int groupId)
        {
            SPGroup targetSpGroup = null;
            SPWeb spWeb = null;

            try
            {
                LogHelper.LogInfo("Will add  {1} SPGroup to site collection {0}.", siteUrl, groupId);

                spWeb = SharePointHelper.OpenWeb(siteUrl);
                LogHelper.LogWithLevel(LogLevel.Debug, "Editing Site Collection service {0}", spWeb.Url);

                LogHelper.LogWithLevel(LogLevel.Debug, "Target source group found for update, id = {0}", groupId);
                targetSpGroup = spWeb.SiteGroups.GetByID(groupId);

                if (targetSpGroup == null)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Target group not getting created for group id = {0}", groupId);
                    throw new DeployerException("Target group not getting created for group id = {0}", new object[] { groupId });
                }

                LogHelper.LogWithLevel(LogLevel.Debug, "Will update group {0} ({1})", targetSpGroup.Name, targetSpGroup.ID);

                // A missing property is read as an empty string.
                var assosGroup = spWeb.AllProperties["WellKnownMigrateGroupProperty"];

                var strMyValue = assosGroup == null ? string.Empty : assosGroup.ToString();
                LogHelper.LogWithLevel(LogLevel.Debug, "Will add  {0}", strMyValue);

                bool exists = false;

                // Entries are split on StringSplits.SemiColon; entries that do not parse as
                // integers, including empty ones, are skipped by TryParse.
                string[] strMemberIDs = strMyValue.Split(StringSplits.SemiColon);

                for (int i = 0; i < strMemberIDs.Length; i++)
                {
                    int val;

                    if (int.TryParse(strMemberIDs[i], out val))
                    {
                        if (val == targetSpGroup.ID)
                        {
                            LogHelper.LogWithLevel(LogLevel.Debug, "{0} is already associated with {1}", targetSpGroup.Name, targetSpGroup.ID);
                            exists = true;
                            break;
                        }
                    }
                }

                if (!exists)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Adding new associating.");
                    // Outer separators are trimmed before appending. Example: ";5;7;" becomes
                    // "5;7" and then "5;7;9" for group 9; an empty value becomes ";9", whose empty
                    // first entry the check above skips.
                    strMyValue = strMyValue.Trim(StringSplits.SemiColon);
                    strMyValue = strMyValue + ";" + targetSpGroup.ID.ToString();
                    spWeb.AllProperties["WellKnownMigrateGroupProperty"] = strMyValue;
                    LogHelper.LogWithLevel(LogLevel.Debug, "Associated groups set to {0}", strMyValue);

                    // The web is saved only when the property changed.
                    spWeb.Update();
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion


    }
}
