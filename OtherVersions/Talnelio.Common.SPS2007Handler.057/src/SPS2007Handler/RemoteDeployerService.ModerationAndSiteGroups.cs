/*
 * Applies versioning and moderation state to a SharePoint list item and attaches site groups to a
 * web for the remote deployment service. UpdateItemWithModeration checks in any checked-out file
 * and reconciles the moderation status and comment, retrying the change on a web opened for the
 * editor if needed. It then saves the author and date fields, re-reads the item to restore its
 * content type, and returns the resulting version label. Each public group operation runs its
 * worker on a ThreadHelper thread, waits, rethrows any captured error and turns failures into WCF
 * faults; each worker opens its own web and disposes it with its site.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using System.Threading;

using Microsoft.SharePoint;

using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Xml;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns the item's version label after the update; the value from zm(22043) is returned
        /// only when a list without minor versions or moderation has no file. Passing null for
        /// modified or editor makes the method use the values read from the item, so the later save
        /// writes those back. Any exception is logged and rethrown after the finally block revokes
        /// a temporary site-admin grant and disposes the elevated web.
        /// </summary>
        private String UpdateItemWithModeration(SPListItem item, bool publishMajor, TSPModerationStatusType status, String comment, DateTime? modified, SPPrincipal editor) {
            // Captured up front so the logged URL stays the original even after item is replaced
            // by re-read copies.
            var url = item.Url;
            SPWeb elevatedWeb = null;
            // Set only when this call granted site-admin rights, so the finally block revokes
            // exactly what it granted.
            var madeSiteAdmin = false;
            try {
                var web = item.Web;
                var list = item.ParentList;
                var needsUpdate = false;
                var version = global::StringTable.zm(22043);
                // With neither minor versions nor moderation there is nothing to reconcile, so the
                // file's current label is returned without saving anything.
                if (!list.EnableMinorVersions && !list.EnableModeration) {
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(6416));
                    if (item.File != null) {
                        version = item.File.UIVersionLabel;
                    }
                    return version;
                }
                // Defaults come from the item itself, so the save below writes back its existing
                // values; the unboxing cast throws if that field is empty.
                if (!modified.HasValue) {
                    modified = (DateTime) item[global::StringTable.zm(21062)];
                }
                if (editor == null) {
                    editor = global::SharePointUtils.ResolveUserFromValue(web, item[global::StringTable.zm(21001)]);
                }
                if (item.File != null) {
                    // A checked-out file is checked in first under the editor, as major or minor
                    // following publishMajor; item is then re-read from the file because the
                    // check-in changes its state, and needsUpdate forces a later save.
                    if (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None) {
                        global::LogHelper.LogInfo(global::StringTable.zm(6467));
                        var checkinType = publishMajor ? SPCheckinType.MajorCheckIn : SPCheckinType.MinorCheckIn;
                        global::SharePointUtils.CheckInFile(item.File, item.File.CheckInComment ?? "", checkinType, true, editor);
                        item = item.File.Item;
                        needsUpdate = true;
                    }
                }
                if (list.EnableModeration) {
                    // A draft item is taken offline and re-read before its moderation fields are
                    // touched.
                    if (global::SharePointUtils.IsDraftItem(item)) {
                        global::LogHelper.LogInfo(global::StringTable.zm(6371));
                        item.File.TakeOffline();
                        item = item.File.Item;
                        needsUpdate = true;
                    }
                    // Only a change in status or comment triggers work; the comment compares
                    // case-insensitively, and a null comment orders before the empty stored value,
                    // so it always counts as a change. The two enums are compared and converted by
                    // numeric value, so their values must line up.
                    if ((int) status != (int) item.ModerationInformation.Status || String.Compare(comment, item.ModerationInformation.Comment ?? String.Empty, true, CultureInfo.InvariantCulture) != 0) {
                        // None is treated as Approved: for example, status None on an item with
                        // another stored status sets Approved and forces publishMajor to true, so
                        // the save below publishes a major version.
                        status = status == TSPModerationStatusType.None ? TSPModerationStatusType.Approved : status;
                        item.ModerationInformation.Status = (SPModerationStatusType) status;
                        item.ModerationInformation.Comment = comment;
                        needsUpdate = true;
                        if (status == TSPModerationStatusType.Approved) {
                            publishMajor = true;
                        }
                        // Draft is saved at once and the item re-read, from its file if it has
                        // one, else by ID; when maxDeployments is positive the thread first sleeps
                        // that many milliseconds.
                        if (status == TSPModerationStatusType.Draft) {
                            global::SharePointUtils.SaveItem(item);
                            if (maxDeployments > 0) {
                                Thread.Sleep(maxDeployments);
                            }
                            item = item.File != null ? item.File.Item : list.GetItemById(item.ID);
                        } else if (status != TSPModerationStatusType.Approved) {
                            if (editor is SPUser) {
                                var user = editor as SPUser;
                                var originalItem = item;
                                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(6176));
                                try {
                                    // If the user does not hold both ApproveItems and
                                    // EditListItems and is not already a site admin, the user is
                                    // made site admin for the rest of the call; madeSiteAdmin lets
                                    // the finally block undo it.
                                    if (!web.DoesUserHavePermissions(user.LoginName, SPBasePermissions.ApproveItems | SPBasePermissions.EditListItems)) {
                                        if (!user.IsSiteAdmin) {
                                            global::LogHelper.LogInfo(global::StringTable.zm(6230));
                                            user.IsSiteAdmin = true;
                                            user.Update();
                                            madeSiteAdmin = true;
                                        }
                                    }
                                    // The opened web is kept in elevatedWeb so the finally block
                                    // can dispose it and its site; status and comment are set on
                                    // the copy read through it, and that copy is what the save
                                    // below uses.
                                    elevatedWeb = global::SharePointUtils.OpenWebElevated(web.Url, user);
                                    item = elevatedWeb.Lists.GetList(list.ID, false).GetItemById(item.ID);
                                    item.ModerationInformation.Status = (SPModerationStatusType) status;
                                    item.ModerationInformation.Comment = comment;
                                }
                                catch (Exception elevationError) {
                                    global::LogHelper.LogInfo(global::StringTable.zm(8169), elevationError);
                                    item = originalItem;
                                }
                            }
                        }
                    }
                }
                else {
                    // Without moderation a draft item is still taken offline and re-read, which
                    // forces a save.
                    if (global::SharePointUtils.IsDraftItem(item)) {
                        global::LogHelper.LogInfo(global::StringTable.zm(7975));
                        item.File.TakeOffline();
                        item = item.File.Item;
                        needsUpdate = true;
                    }
                }
                // A requested major publish on an item not yet at the Published level forces a
                // save even when nothing else changed.
                if (publishMajor && item.Level != SPFileLevel.Published) {
                    needsUpdate = true;
                }
                // Captured before saving so it can be compared with the content type of the
                // re-read item.
                var contentType = item.ContentType;
                if (needsUpdate) {
                    // The login name stays empty for principals that are neither users nor groups;
                    // for a group it is the group's name.
                    var loginName = String.Empty;
                    if (editor is SPUser) {
                        loginName = ((SPUser) editor).LoginName;
                    }
                    else if (editor is SPGroup) {
                        loginName = editor.Name;
                    }
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7966), url, publishMajor, status, modified ?? DateTime.MinValue, loginName);
                    // DateTime.MinValue is treated like no date and leaves the stored value alone.
                    if (modified.HasValue && modified.Value != DateTime.MinValue) {
                        item[global::StringTable.zm(21062)] = modified;
                    }
                    item[global::StringTable.zm(21001)] = editor;
                    if (item.Fields.ContainsField(global::StringTable.zm(9077))) {
                        item[global::StringTable.zm(9077)] = loginName;
                    }
                    // On moderated lists without minor versions the status is applied again just
                    // before saving.
                    if (!list.EnableMinorVersions) {
                        if (list.EnableModeration) {
                            item.ModerationInformation.Status = (SPModerationStatusType) status;
                        }
                    }
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7839), item[global::StringTable.zm(21069)], item[global::StringTable.zm(21062)], item[global::StringTable.zm(21001)], item[global::StringTable.zm(21320)]);
                    global::SharePointUtils.UpdateInternal(item, false, true, Guid.Empty, true, publishMajor, true, false, false, false, false);
                    // The item is re-read after saving, from its file when it has one or else by
                    // ID from the list, to see the content type actually stored.
                    item = item.File != null ? item.File.Item : list.GetItemById(item.ID);
                    if (contentType != null) {
                        if (item.ContentType != null) {
                            // If the stored content type differs from the one captured before the
                            // save, a second save writes back the content type and its ID along
                            // with the editor, login name and date.
                            if (contentType.Id != item.ContentType.Id) {
                                item[global::StringTable.zm(21320)] = contentType;
                                item[global::StringTable.zm(21180)] = contentType.Id;
                                item[global::StringTable.zm(21001)] = editor;
                                if (item.Fields.ContainsField(global::StringTable.zm(9077))) {
                                    item[global::StringTable.zm(9077)] = loginName;
                                }
                                if (modified.HasValue && modified.Value != DateTime.MinValue) {
                                    item[global::StringTable.zm(21062)] = modified;
                                }
                                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7876), item[global::StringTable.zm(21069)], item[global::StringTable.zm(21062)], item[global::StringTable.zm(21001)], item[global::StringTable.zm(21320)]);
                                global::SharePointUtils.UpdateInternal(item, false, true, Guid.Empty, true, publishMajor, true, false, false, false, false);
                            }
                        }
                    }
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7786), item[global::StringTable.zm(21062)], item[global::StringTable.zm(21001)], item.Level);
                }
                // Items without a file take their label from the field named by zm(7645); the
                // as-cast yields null when that value is not a string.
                if (item.File == null) {
                    version = item[global::StringTable.zm(7645)] as string;
                }
                else {
                    version = item.File.UIVersionLabel;
                }
                return version;
            }
            catch (Exception ex) {
                global::LogHelper.LogInfo(global::StringTable.zm(6456), ex);
                throw;
            }
            finally {
                // The nested finally makes sure the elevated web and its site are disposed even if
                // revoking site admin throws.
                try {
                    if (madeSiteAdmin) {
                        if (editor is SPUser) {
                            var elevatedUser = editor as SPUser;
                            global::LogHelper.LogInfo(global::StringTable.zm(7582), elevatedUser.LoginName);
                            elevatedUser.IsSiteAdmin = false;
                            elevatedUser.Update();
                        }
                    }
                }
                finally {
                    if (elevatedWeb != null) {
                        elevatedWeb.Site.Dispose();
                        elevatedWeb.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the worker on a ThreadHelper thread and blocks until it ends; ThrowException
        /// rethrows any error the worker captured. Every failure is logged and reaches the WCF
        /// client as a FaultException&lt;ExceptionDetail&gt; carrying the exception message.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteGroupAssociation(String siteUrl, Int32 groupId, Int32 groupAssociation) {
            try {
                var thread = new ThreadHelper(new ApplyGroupAssociationDelegate(ApplySiteGroupAssociation), siteUrl, groupId, groupAssociation);
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
            }
            catch (Exception ex) {
                global::LogHelper.LogInfo(global::StringTable.zm(7624), groupId, groupAssociation, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        /// <summary>
        /// groupAssociation 0, 1 and 2 select the member, owner and visitor association; any other
        /// value changes none of them but still adds the group to AssociatedGroups and saves the
        /// web.
        /// </summary>
        private static void ApplySiteGroupAssociation(String siteUrl, Int32 groupId, Int32 groupAssociation) {
            SPWeb web = null;
            try {
                web = global::SharePointUtils.OpenWebByUrl(siteUrl);
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7431), web.Url);
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7549), groupId);
                var group = web.SiteGroups.GetByID(groupId);
                // A null lookup result is reported as a DeploymentException, which the public
                // wrapper turns into a fault.
                if (group == null) {
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7505), groupId);
                    throw new global::DeploymentException(global::StringTable.zm(7505), groupId);
                }
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7348), group.Name, group.ID);
                SPGroup previousGroup = null;
                if (groupAssociation == 0) {
                    previousGroup = web.AssociatedMemberGroup;
                    web.AssociatedMemberGroup = group;
                }
                else if (groupAssociation == 1) {
                    previousGroup = web.AssociatedOwnerGroup;
                    web.AssociatedOwnerGroup = group;
                }
                else if (groupAssociation == 2) {
                    previousGroup = web.AssociatedVisitorGroup;
                    web.AssociatedVisitorGroup = group;
                }
                // The replaced group is dropped from AssociatedGroups so the web does not keep
                // listing it alongside the new one.
                if (previousGroup != null && previousGroup != group) {
                    if (web.AssociatedGroups.Contains(previousGroup)) {
                        global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7323), group.Name);
                        web.AssociatedGroups.Remove(previousGroup);
                    }
                }
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7394), groupId);
                // Adding only when absent keeps repeated calls from creating duplicate entries.
                if (!web.AssociatedGroups.Contains(group)) {
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7220), group.Name);
                    web.AssociatedGroups.Add(group);
                }
                web.Update();
            }
            finally {
                // Runs even on failure so the web and its site are always released.
                global::SharePointUtils.DisposeWebAndSite(web);
            }
        }
        /// <summary>
        /// Same threading, logging and fault wrapping as SetSiteGroupAssociation, here around
        /// ApplySiteGroupCreation.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteGroupCreation(String siteUrl, Int32 groupId) {
            try {
                var thread = new ThreadHelper(new ApplyGroupCreationDelegate(ApplySiteGroupCreation), siteUrl, groupId);
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
            }
            catch (Exception ex) {
                global::LogHelper.LogInfo(global::StringTable.zm(7197), groupId, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        /// <summary>
        /// Records groupId in a web property holding a semicolon-separated list of IDs; the
        /// property is written and the web saved only when the ID is missing, so repeating the call
        /// changes nothing.
        /// </summary>
        private static void ApplySiteGroupCreation(String siteUrl, Int32 groupId) {
            SPWeb web = null;
            try {
                global::LogHelper.LogInfo(global::StringTable.zm(7273), siteUrl, groupId);
                web = global::SharePointUtils.OpenWebByUrl(siteUrl);
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7431), web.Url);
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7549), groupId);
                var group = web.SiteGroups.GetByID(groupId);
                if (group == null) {
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7505), groupId);
                    throw new global::DeploymentException(global::StringTable.zm(7505), groupId);
                }
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(7348), group.Name, group.ID);
                object storedValue = web.AllProperties[global::StringTable.zm(931)];
                // A missing property counts as an empty list.
                string groupIds = storedValue == null ? string.Empty : storedValue.ToString();
                global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(920), groupIds);
                Boolean found = false;
                String[] ids = groupIds.Split(StringSplits.SemiColon);
                for (Int32 index = 0; index < ids.Length; index++) {
                    Int32 parsedId;
                    // Entries that do not parse as integers, such as empty ones left by leading or
                    // trailing semicolons, are skipped.
                    if (Int32.TryParse(ids[index], out parsedId) && parsedId == group.ID) {
                        global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(996), group.Name, group.ID);
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(830));
                    // Trimming the ends first avoids doubled separators: for example, stored
                    // "3;7;" for group 9 becomes "3;7" followed by the zm(798) string and "9". An
                    // empty list yields just that string and the ID.
                    groupIds = groupIds.Trim(StringSplits.SemiColon);
                    groupIds += global::StringTable.zm(798) + group.ID.ToString();
                    web.AllProperties[global::StringTable.zm(931)] = groupIds;
                    global::LogHelper.LogAtLevel(LogLevel.Debug, global::StringTable.zm(796), groupIds);
                    web.Update();
                }
            }
            finally {
                global::SharePointUtils.DisposeWebAndSite(web);
            }
        }
    }
}
