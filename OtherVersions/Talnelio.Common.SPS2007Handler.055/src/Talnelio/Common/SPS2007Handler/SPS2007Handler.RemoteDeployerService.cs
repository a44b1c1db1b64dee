/*
 * Applies SharePoint publishing state to list items and maintains site group settings for a remote
 * deployment service. ApplyModerationStatus checks the item in, takes it offline when needed, sets
 * its moderation status, rewrites author and created values, and returns the resulting version
 * label. It may make the author site admin for a while, and its finally block reverts that. Each
 * public group operation runs a static worker on a ThreadHelper and waits for it. It then calls
 * ThrowException and turns any failure into a FaultException<ExceptionDetail> for the caller. Each
 * worker opens its own web and disposes it in finally.
 */
namespace Talnelio.Common.SPS2007Handler {
  using System;
  using System.Globalization;
  using System.ServiceModel;
  using System.Threading;
  using Microsoft.SharePoint;
  using Talnelio.Common;
  using Talnelio.Common.Threading;

  public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable {

    /// <summary>
    /// The item variable is reassigned after each check-in, TakeOffline or update, so later steps
    /// read the refreshed item instead of the object that was changed. The result is
    /// item.File.UIVersionLabel, or a field value for items with no file.
    /// </summary>
    private string ApplyModerationStatus(SPListItem item, bool forceCheckIn, TSPModerationStatusType status, string comment, DateTime? createdDate, SPPrincipal createdBy) {
      SPWeb childWeb = null;
      string url = item.Url;
      bool restoreSiteAdmin = false;
      try {

        SPWeb web = item.Web;
        SPList parentList = item.ParentList;
        bool updated = false;
        String toReturn;

        // When the list has neither minor versions nor moderation, nothing is changed, and the
        // current label is returned; a file-less item gets an empty string.
        if ((!parentList.EnableMinorVersions) && (!parentList.EnableModeration)) {
          LogHelper.WriteLevelLog(LogLevel.Debug, "List does not enforce either versions or content approval -> will not perform any publishing");
          toReturn = item.File != null ? item.File.UIVersionLabel : string.Empty;
        } else {
          // Missing values default to the item's own Created and Author, so the later field writes
          // restore the original values instead of clearing them.
          if (createdDate == null)
            createdDate = (DateTime)item[BuiltInInternalFieldNames.Created];

          if (createdBy == null)
            createdBy = SharePointUtils.GetUserFromLookupValue(web, item[BuiltInInternalFieldNames.Author]);

          //if file is checked out, check it back in
          if (item.File != null && item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None) {
            LogHelper.WriteInfoLog("Item is checked out, checking it in...");
            // forceCheckIn selects a major check-in, otherwise a minor one; a null check-in
            // comment is passed as an empty string.
            SPCheckinType checkinType = forceCheckIn ? SPCheckinType.MajorCheckIn : SPCheckinType.MinorCheckIn;
            SharePointUtils.CheckInFile(item.File, item.File.CheckInComment ?? "", checkinType, true, createdBy);
            //update the item
            item = item.File.Item;
            updated = true;
          }

          if (parentList.EnableModeration) {
            // When SharePointUtils.NeedsModerationApproval returns true, the file is taken offline
            // and the item reloaded before its status is compared.
            if (SharePointUtils.NeedsModerationApproval(item)) {
              LogHelper.WriteInfoLog("Item is Moderated, taking offline...");
              item.File.TakeOffline();
              //update the item
              item = item.File.Item;
              updated = true;
            }

            //If the request matches the item's current moderation status and comment,
            // there is no need to change the publishing status
            bool alreadyInRequestedState = (int)status == (int)item.ModerationInformation.Status && string.Compare(comment, item.ModerationInformation.Comment ?? String.Empty, true, CultureInfo.InvariantCulture) == 0;

            // Both enums are compared as int, so TSPModerationStatusType must share
            // SPModerationStatusType's numbering. The comment match ignores case and treats a null
            // current comment as empty: a request of Approved with "ok" against a current Approved
            // with "OK" changes nothing.
            if (!alreadyInRequestedState) {
              // A request of None is treated as Approved.
              if (status == TSPModerationStatusType.None)
                status = TSPModerationStatusType.Approved;

              item.ModerationInformation.Status = (SPModerationStatusType)status;
              item.ModerationInformation.Comment = comment;
              updated = true;

              // Approval forces a check-in, so the item is marked for update later whenever it
              // isn't Published yet, and UpdateInternal gets forceCheckIn set to true.
              if (status == TSPModerationStatusType.Approved)
                forceCheckIn = true;

              // Draft is saved right away with a system update, then the optional pause in
              // sleepMilliseconds runs, then the item is reloaded so its Level reflects the draft.
              if (status == TSPModerationStatusType.Draft) {
                SharePointUtils.SystemUpdateItem(item);
                if (sleepMilliseconds > 0) {
                  Thread.Sleep(sleepMilliseconds);
                }

                if (item.File != null) {
                  item = item.File.Item;
                } else {
                  item = parentList.GetItemById(item.ID); //here we must return object with Level = Draft (do not use ref)
                }
              } else if (status != TSPModerationStatusType.Approved) {
                // Other statuses, such as Pending or Denied, are set through a web opened as the
                // original author, so the change is recorded under that user. If the user lacks
                // edit and approve rights, they are made site admin for now and restoreSiteAdmin
                // reverts it in the finally block.
                if (createdBy is SPUser) {
                  SPUser createdByUser = createdBy as SPUser;
                  // itemNonUser keeps the item as it was, so a failed attempt under the author's
                  // identity can fall back to it.
                  SPListItem itemNonUser = item;
                  LogHelper.WriteLevelLog(LogLevel.Debug, "Moderating as SiteAdmin or as some different user (when createdBy !=web.CurrentUser)");
                  try {
                    // The user is promoted only when the combined edit and approve rights are
                    // missing and they aren't already site admin. An existing admin therefore
                    // never has the flag cleared in the finally block.
                    if (!web.DoesUserHavePermissions(createdByUser.LoginName, SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems)) {
                      if (!createdByUser.IsSiteAdmin) {
                        LogHelper.WriteInfoLog("Temporary setting user as Site Admin");
                        createdByUser.IsSiteAdmin = true;
                        createdByUser.Update();
                        restoreSiteAdmin = true;
                      }
                    }

                    // childWeb is held in the outer variable so the finally block disposes it. The
                    // item is re-read through this web, so the status change is made in that
                    // user's context.
                    childWeb = SharePointUtils.OpenWebElevated(web.Url, createdByUser);
                    item = childWeb.Lists.GetList(parentList.ID, false).GetItemById(item.ID);
                    item.ModerationInformation.Status = (SPModerationStatusType)status;
                    item.ModerationInformation.Comment = comment;
                  } catch (Exception ex) {
                    // On failure the original item, which already carries the new status and
                    // comment, is used, and the later update applies them.
                    LogHelper.WriteInfoLog("An error occured when trying to moderate as user : {0}", ex);
                    item = itemNonUser; //start all over again... as the item has been changed
                  }
                }
              }
            }
          } else {
            // A list without moderation still takes an online file offline when
            // NeedsModerationApproval returns true.
            if (SharePointUtils.NeedsModerationApproval(item)) {
              LogHelper.WriteInfoLog("Item is not moderated but is online, taking offline...");
              item.File.TakeOffline();
              //update the item
              item = item.File.Item;
              updated = true;
            }
          }

          // Forcing a check-in on an item that isn't Published requires an update even if nothing
          // else changed.
          if (forceCheckIn && item.Level != SPFileLevel.Published) {
            updated = true;
          }
          // The content type is captured before the update, so a change caused by the update can
          // be detected and undone afterward.
          SPContentType itemContentType = item.ContentType;                                   //Bz11865: COM23:Currect Version Comment&File's CreatedBy dont updated

          if (updated) {
            // The login name comes from a user, or the name from a group; any other principal
            // leaves it empty.
            string createdByLoginName = "";
            if (createdBy is SPUser) {
              createdByLoginName = ((SPUser)createdBy).LoginName;
            } else if (createdBy is SPGroup) {
              createdByLoginName = createdBy.Name;
            }

            LogHelper.WriteLevelLog(LogLevel.Debug, "Preparing to update item properties on [{0}] with forceModified = [{1}] status = [{2}] , createDate = [{3}] and createdBy = [{4}]", url, forceCheckIn, status, createdDate.HasValue ? createdDate.Value : DateTime.MinValue, createdByLoginName);
            // Created is written only for a real date; a null or DateTime.MinValue leaves the
            // server value.
            if ((createdDate != null) && (createdDate != DateTime.MinValue))
              item[BuiltInInternalFieldNames.Created] = createdDate; //Created/Modified time is taken from server and not input
            item[BuiltInInternalFieldNames.Author] = createdBy;
            if (item.Fields.ContainsField(StringResolver.GetString(26088)))
              item[StringResolver.GetString(26088)] = createdByLoginName;
            // In lists with moderation but no minor versions, the requested status is set again
            // just before the update.
            if (!parentList.EnableMinorVersions && parentList.EnableModeration)
              item.ModerationInformation.Status = (SPModerationStatusType)status;

            LogHelper.WriteLevelLog(LogLevel.Debug, "Updating item with Created=[{0}], Editor=[{1}], Author=[{2}] forceModified=[{3}]",
                        item[BuiltInInternalFieldNames.FileLeafRef],
                        item[BuiltInInternalFieldNames.Created],
                        item[BuiltInInternalFieldNames.Author],
                        item[BuiltInInternalFieldNames.ContentType]);
            SharePointUtils.UpdateInternal(item,
                false, true, Guid.Empty, true /*systemUpdate*/, forceCheckIn,
                /*bumpMajorVersionOnly*/ true, /*incrementNumbering*/ false, false, false, false);


            // The item is reloaded after the update so the returned label and Level come from the
            // saved state.
            if (item.File != null) {
              item = item.File.Item;
            } else {
              item = parentList.GetItemById(item.ID);//item.File was 'null' when SharePoint ParentList Created by CopySharePointCommand (here we must return the SPItem with Level=Draft - dont use ref)
            }

            #region Bz11865: COM23:Currect Version Comment&File's CreatedBy dont updated
            // If the update swapped the item's content type, the captured type, its Id, the author
            // and the created date are written back, and a second update saves them with the same
            // flags.
            if (itemContentType != null) {
              if (item.ContentType != null && itemContentType.Id != item.ContentType.Id) {
                item[BuiltInInternalFieldNames.ContentType] = itemContentType;
                item[BuiltInInternalFieldNames.ContentTypeId] = itemContentType.Id;
                item[BuiltInInternalFieldNames.Author] = createdBy;
                if (item.Fields.ContainsField(StringResolver.GetString(26088)))
                  item[StringResolver.GetString(26088)] = createdByLoginName;
                if (createdDate != DateTime.MinValue)
                  item[BuiltInInternalFieldNames.Created] = createdDate; //Created/Modified time is taken from server and not input

                LogHelper.WriteLevelLog(LogLevel.Debug, "Updating item with Created=[{0}], Editor=[{1}], Author=[{2}] forceModified=[{3}]",
                            item[BuiltInInternalFieldNames.FileLeafRef],
                            item[BuiltInInternalFieldNames.Created],
                            item[BuiltInInternalFieldNames.Author],
                            item[BuiltInInternalFieldNames.ContentType]);
                SharePointUtils.UpdateInternal(item,
                    false, true, Guid.Empty, true /*systemUpdate*/, forceCheckIn,
                    /*bumpMajorVersionOnly*/ true, /*incrementNumbering*/ false, false, false, false);
              }
            }
            #endregion

            LogHelper.WriteLevelLog(LogLevel.Debug, "Done publishing item created on [{0}] by [{1}] level : {2}", item[BuiltInInternalFieldNames.Created], item[BuiltInInternalFieldNames.Author], item.Level);
          }

          if (item.File != null) {
            toReturn = item.File.UIVersionLabel;
          } else {
            // For file-less items the label is read from a field; a value that isn't a string
            // gives null.
            toReturn = item[StringResolver.GetString(18256)] as string;
          }
        }
        return toReturn;
      } catch (Exception ex) {
        LogHelper.WriteInfoLog(".PublishFile Error : {0}", ex);
        // The exception is rethrown with its original stack after logging, and the finally block
        // still runs.
        throw;
      } finally {
        if (childWeb != null) {
          // The site behind the opened web is disposed along with the web itself.
          childWeb.Site.Dispose();
          childWeb.Dispose();
        }
        // The admin flag is reverted on every path, also when an exception was thrown.
        if (restoreSiteAdmin) {
          if (createdBy is SPUser) {
            SPUser user = createdBy as SPUser;
            LogHelper.WriteInfoLog("Revert back Site Admin to false in User:{0}", user.LoginName);
            user.IsSiteAdmin = false;
            user.Update();
          }
        }
      }
    }

    /// <summary>
    /// Blocks until the worker thread finishes. ThrowException is called after the wait, so worker
    /// failures can reach the catch, where they become a service fault.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void SetSiteGroupAssociation(string siteUrl, int groupId, int groupAssociation) {
      try {
        ThreadHelper thrCreatePortalsInternal = new ThreadHelper(new ReportProgressHandler(SiteGroupAssociationWorker), siteUrl, groupId, groupAssociation);
        thrCreatePortalsInternal.Start();
        thrCreatePortalsInternal.WaitForThread();
        thrCreatePortalsInternal.ThrowException();
      } catch (Exception e) {
        LogHelper.WriteInfoLog("Failed to set associated site group to [{0}] on [{1}] as association , error was [{2}]",
            groupId, groupAssociation, siteUrl, e);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
      }
    }

    /// <summary>
    /// groupAssociation selects the role: 0 member, 1 owner, 2 visitor. Any other value changes no
    /// role but still adds g to the associated groups and updates the web. Example: 1 with owner
    /// group 5 and g of 7 sets the owner to 7, removes 5 from the associated groups if it is
    /// listed, adds 7 and saves.
    /// </summary>
    private static void SiteGroupAssociationWorker(string siteUrl, int groupId, int groupAssociation) {
      SPGroup g = null;
      SPWeb web = null;
      try {
        web = SharePointUtils.OpenWeb(siteUrl);
        LogHelper.WriteLevelLog(LogLevel.Debug, "Opened Web [{0}]", web.Url);
        LogHelper.WriteLevelLog(LogLevel.Debug, StringResolver.GetString(18416), groupId);

        g = web.SiteGroups.GetByID(groupId);
        // A null lookup result is turned into a FormattedException, and the web is still disposed
        // in finally.
        if (g == null) {
          LogHelper.WriteLevelLog(LogLevel.Debug, "Group [{0}] is not Group ", groupId);

          throw new FormattedException("Group [{0}] is not Group ", groupId);
        }
        LogHelper.WriteLevelLog(LogLevel.Debug, "retrived Group [{0}] with Id [{1}]", g.Name, g.ID);

        SPGroup currentGroup = null;
        if (groupAssociation == 0) {
          currentGroup = web.AssociatedMemberGroup;
          web.AssociatedMemberGroup = g;
        } else if (groupAssociation == 1) {
          currentGroup = web.AssociatedOwnerGroup;
          web.AssociatedOwnerGroup = g;
        } else if (groupAssociation == 2) {
          currentGroup = web.AssociatedVisitorGroup;
          web.AssociatedVisitorGroup = g;
        }

        // The replaced group is removed from the associated groups only when it differs from the
        // new one, so reassigning the same group doesn't drop it.
        if ((currentGroup != null) && (currentGroup != g)) {
          if (web.AssociatedGroups.Contains(currentGroup)) {
            LogHelper.WriteLevelLog(LogLevel.Debug, "removing  Group [{0}] from site's associated groups", g.Name);
            web.AssociatedGroups.Remove(currentGroup);
          }
        }

        LogHelper.WriteLevelLog(LogLevel.Debug, "associated group set to group {0}", groupId);
        if (!web.AssociatedGroups.Contains(g)) {
          LogHelper.WriteLevelLog(LogLevel.Debug, "Also adding group [{0}] to site's associated groups", g.Name);
          web.AssociatedGroups.Add(g);
        }
        // One Update persists the role change and the associated group list together.
        web.Update();
      } finally {
        SharePointUtils.DisposeWeb(web);
      }
    }

    /// <summary>
    /// Runs SiteGroupCreationWorker on its own thread and waits for it, with the same fault
    /// handling as SetSiteGroupAssociation.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void SetSiteGroupCreation(string siteUrl, int groupId) {
      try {
        ThreadHelper thrCreatePortalsInternal = new ThreadHelper(new ReportStatusHandler(SiteGroupCreationWorker), siteUrl, groupId);
        thrCreatePortalsInternal.Start();
        thrCreatePortalsInternal.WaitForThread();
        thrCreatePortalsInternal.ThrowException();
      } catch (Exception e) {
        LogHelper.WriteInfoLog("Failed to set Creation of Groups to [{0}] on [{1}], the error was [{2}]",
         groupId, siteUrl, e);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
      }

    }

    /// <summary>
    /// Keeps a web property that holds a semicolon-separated list of group ids, and appends groupId
    /// when it is missing. Example: "3;5;" with g.ID 9 splits into "3", "5" and "", none of which
    /// match. It is trimmed to "3;5", then the resolved separator and "9" are appended.
    /// </summary>
    private static void SiteGroupCreationWorker(string siteUrl, int groupId) {
      SPGroup g = null;
      SPWeb web = null;
      bool foundGroup = false;
      string currentOwners = null;
      string[] groupList = null; int currentGid = 0, i = 0;

      try {
        LogHelper.WriteInfoLog("Opening Site {0} SetSiteGroupCreationInternal groupId : {1}", siteUrl, groupId);

        web = SharePointUtils.OpenWeb(siteUrl);
        LogHelper.WriteLevelLog(LogLevel.Debug, "Opened Web [{0}]", web.Url);
        LogHelper.WriteLevelLog(LogLevel.Debug, StringResolver.GetString(18416), groupId);

        g = web.SiteGroups.GetByID(groupId);
        if (g == null) {
          LogHelper.WriteLevelLog(LogLevel.Debug, "Group [{0}] is not Group ", groupId);

          throw new FormattedException("Group [{0}] is not Group ", groupId);
        }
        LogHelper.WriteLevelLog(LogLevel.Debug, "retrived Group [{0}] with Id [{1}]", g.Name, g.ID);
        object ownersValue = web.AllProperties[StringResolver.GetString(17670)];
        // A missing property is treated as an empty list, so Split returns a single empty entry
        // and the group is appended.
        currentOwners = ownersValue != null ? ownersValue.ToString() : string.Empty;
        LogHelper.WriteLevelLog(LogLevel.Debug, "Site's Current allow groups to create are {0}", currentOwners);
        groupList = currentOwners.Split(StringSplits.SemiColon);
        for (i = 0; i < groupList.Length; i++) {
          // Entries that aren't integers are skipped by TryParse and never match.
          if ((Int32.TryParse(groupList[i], out currentGid)) && (currentGid == g.ID)) {
            LogHelper.WriteLevelLog(LogLevel.Debug, "The group {0} id is {1} is already present, skipping update", g.Name, g.ID);
            foundGroup = true;
            break;
          }
        }
        if (!foundGroup) {
          LogHelper.WriteLevelLog(LogLevel.Debug, "Group is not found so adding it");
          // Trimming removes leading and trailing semicolons, so empty entries don't pile up at
          // the ends when the separator is appended.
          currentOwners = currentOwners.Trim(StringSplits.SemiColon);
          currentOwners = currentOwners + StringResolver.GetString(17809) + g.ID.ToString();
          web.AllProperties[StringResolver.GetString(17670)] = currentOwners;
          LogHelper.WriteLevelLog(LogLevel.Debug, "After adding  Site's Current allow groups to create are {0}", currentOwners);
          // The web is saved only when an id was added; an already listed group leaves the
          // property untouched.
          web.Update();
        }
      } finally {
        SharePointUtils.DisposeWeb(web);
      }
    }
  }
}
