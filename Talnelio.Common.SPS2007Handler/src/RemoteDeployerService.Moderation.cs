/*
 * Sets moderation state on SharePoint list items and changes how site groups relate to a web, for
 * a service class split across several files. SetItemModeration checks in or takes offline an item
 * as needed, sets the moderation status and comment, writes back the author and modified date, and
 * saves through SharePointHelper.UpdateInternal. The two public group operations run their worker
 * on a ThreadHelper thread and wait for it. Any error from that thread is rethrown and sent to the
 * client as a FaultException<ExceptionDetail>. Each worker opens its own SPWeb and disposes it,
 * with its site, in a finally block.
 */
using System;

using System.Globalization;

using System.ServiceModel;

using System.Threading;

using Talnelio.Common;


using Talnelio.Common.Net3;

using Talnelio.Common.Threading;

using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{

	public partial class RemoteDeployerService : IDisposable, IRemoteDeployer, IRedirectorServiceProxy
	{

		#region SetItemModeration

		/// <summary>
		/// Returns the file's UIVersionLabel, or the MetaInfo field for items without a file. A
		/// null modified or author falls back to the item's current Modified and Author values. Any
		/// exception is logged and rethrown.
		/// </summary>
		private string SetItemModeration(SPListItem item, Boolean isReAprove, TSPModerationStatusType status, string approvalInfo, DateTime? modified, SPPrincipal author)
		{
			// Set only when the item is reopened in a web opened as the author; the finally block
			// disposes it together with its site.
			SPWeb web = null;
			string Url = item.Url;
			string ModerationInfo = string.Empty;
			// Lets the finally block take back temporary site admin rights even when a later step
			// throws.
			var userMadeAdmin = false;
			try
			{
				SPWeb webGroup = item.Web;
				var parentList = item.ParentList;
				// Once true, the field update and UpdateInternal save at the end are run; it stays
				// false if nothing was changed.
				var fileStatusEnabled = false;
				// With neither minor versions nor moderation, nothing is changed: the current
				// label is returned, or an empty string if there is no file.
				if (!parentList.EnableMinorVersions && !parentList.EnableModeration)
				{
					LogHelper.LogLevelMessage(LogLevel.Debug, "Using File Level property to update both Level and Moderation Information for the item bounced.");
					if (item.File != null)
						ModerationInfo = item.File.UIVersionLabel;
					return ModerationInfo;
				}

				if (modified == null)
					modified = (DateTime)item[SPBuiltInFieldId.Modified];

				if (author == null)
					author = SharePointHelper.GetUserFromIdString(webGroup, item[SPBuiltInFieldId.Author]);

				// A checked-out file is checked in first, as the author: major when isReAprove is
				// set, otherwise minor. The item is then re-read from the file so later steps use
				// its state after the check-in.
				if (item.File != null && item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
				{
					LogHelper.LogMessage("Check in item");

					SPCheckinType sptype = isReAprove ? SPCheckinType.MajorCheckIn : SPCheckinType.MinorCheckIn;
					SharePointHelper.CheckInFile(item.File, item.File.CheckInComment ?? "", sptype, true, author);
					item = item.File.Item;
					fileStatusEnabled = true;
				}

				if (parentList.EnableModeration)
				{
					// An item still pending approval is taken offline before its status is set,
					// then re-read.
					if (SharePointHelper.IsPendingModeration(item))
					{
						LogHelper.LogMessage("Take it offline");
						item.File.TakeOffline();
						item = item.File.Item;
						fileStatusEnabled = true;
					}

					// Acts only if the status differs by numeric value, or the comment differs
					// ignoring case, with a null comment counting as empty. Both this test and the
					// cast below depend on the two enums sharing numeric values.
					if ((int)status != (int)item.ModerationInformation.Status ||
						string.Compare(approvalInfo, item.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) != 0)
					{
						// Unknown is stored as Pending.
						if (status == TSPModerationStatusType.Unknown)
						{ status = TSPModerationStatusType.Pending; }
						if (status == TSPModerationStatusType.Unknown)
						{ status = TSPModerationStatusType.Pending; }
						item.ModerationInformation.Status = (SPModerationStatusType)status;
						item.ModerationInformation.Comment = approvalInfo;
						fileStatusEnabled = true;

						// A Pending status forces isReAprove. That makes the final save run
						// whenever the item is not published, and the flag is passed on to
						// UpdateInternal.
						if (status == TSPModerationStatusType.Pending)
							isReAprove = true;

						// Approved is saved at once with SystemUpdateItem, then the code waits
						// ConfiguredLimit milliseconds if that value is positive. Afterwards it
						// re-reads the item from its file, or by ID from the list.
						if (status == TSPModerationStatusType.Approved)
						{
							SharePointHelper.SystemUpdateItem(item);
							if (ConfiguredLimit > 0)
							{
								Thread.Sleep(ConfiguredLimit);
							}
							item = item.File != null ? item.File.Item : parentList.GetItemById(item.ID);
						}
						else if (status != TSPModerationStatusType.Pending)
						{
							// Any status other than Pending or Approved is applied again on a copy
							// of the item opened in a web as the author. An author without
							// EditListItems and ApproveItems who is not already site admin is made
							// one for the duration.
							if (author is SPUser)
							{
								// as the user who added the file.
								SPUser authorUser = author as SPUser;
								// If anything in this block fails, the error is only logged and
								// the code goes back to this object, which already carries the new
								// status and comment.
								SPListItem originalItem = item;
								LogHelper.LogLevelMessage(LogLevel.Debug, "going to set user(item.File.Author) to be an Admin for later rejection action");
								try
								{
									if (!webGroup.DoesUserHavePermissions(authorUser.LoginName, SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems) &&
										!authorUser.IsSiteAdmin)
									{
										LogHelper.LogMessage("User is not an admin. making him one");
										authorUser.IsSiteAdmin = true;
										authorUser.Update();
										userMadeAdmin = true;
									}
									web = SharePointHelper.OpenWebAsUser(webGroup.Url, authorUser);
									// get a new item from this web
									item = web.Lists.GetList(parentList.ID, false).GetItemById(item.ID);
									if (status == TSPModerationStatusType.Unknown)
									{
										status = TSPModerationStatusType.Pending;
									}
									item.ModerationInformation.Status = (SPModerationStatusType)status;
									item.ModerationInformation.Comment = approvalInfo;
								}
								catch (Exception ex)
								{
									LogHelper.LogMessage("processSetFileAttributesFromTSPItem: failed to update file status to(item.File.Author) - {0} [this exception can be ignored].", ex);
									item = originalItem;
								}
							}
						}
					}
				}
				else
				{
					// Even without moderation, an item pending approval is taken offline.
					if (SharePointHelper.IsPendingModeration(item))
					{
						LogHelper.LogMessage("Take it offline");
						item.File.TakeOffline();
						item = item.File.Item;
						fileStatusEnabled = true;
					}
				}

				if (isReAprove && item.Level != SPFileLevel.Published)
				{ fileStatusEnabled = true; }

				// Captured before saving so it can be put back if the save changes the content
				// type.
				SPContentType contentType = item.ContentType;

				if (fileStatusEnabled)
				{
					// Login name for a user, group name for a group, otherwise empty; it is
					// written to the ModifiedBy field when that field exists.
					string userName = string.Empty;
					if (author is SPUser)
					{ userName = ((SPUser)author).LoginName; }
					else if (author is SPGroup)
					{ userName = author.Name; }

					LogHelper.LogLevelMessage(LogLevel.Debug, "updating is=>{0} mod:{1} with {2} {3} type:{4}",
						Url, isReAprove, status, ((modified == null) ? DateTime.MinValue : modified).Value, userName);

					// DateTime.MinValue counts as no date, so Modified is left alone in that case.
					if (modified != null && modified != DateTime.MinValue)
					{ item[SPBuiltInFieldId.Modified] = modified; }
					item[SPBuiltInFieldId.Author] = author;
					if (item.Fields.ContainsField(FieldNames.ModifiedBy))
					{ item[FieldNames.ModifiedBy] = userName; }
					// On a moderated list without minor versions, the status is set again on the
					// exact object being saved, which may have been re-read since the first
					// assignment.
					if (!parentList.EnableMinorVersions)
					{
						if (parentList.EnableModeration)
						{ item.ModerationInformation.Status = (SPModerationStatusType)status; }
					}

					LogHelper.LogLevelMessage(LogLevel.Debug, "-->BEFORE GUARD.UPDATE:SetItemVeriosnModeration: {0} {1} {2} {3}", item[FieldNames.ContentTypeId], item[SPBuiltInFieldId.Modified], item[SPBuiltInFieldId.Author], item[FieldNames.ContentType]);

					// After the save, the item is re-read from its file, or by ID from the list,
					// so the content type test compares against the stored values.
					SharePointHelper.UpdateInternal(item, false, true, Guid.Empty, true, isReAprove, true, false, false, false, false);
					if (item.File != null)
					{
						item = item.File.Item;
					}
					else
					{
						item = parentList.GetItemById(item.ID);
					}

					// If the saved item's content type differs from the one captured earlier, it
					// is set back along with author, ModifiedBy and Modified, and saved a second
					// time. Nothing is done when either content type is null.
					if (contentType != null)
					{ // set again the content type as the system must have
						if (item.ContentType != null)
							if (contentType.Id != item.ContentType.Id)
							{
								item[FieldNames.ContentType] = contentType;
								item[SPBuiltInFieldId.ContentTypeId] = contentType.Id;
								item[SPBuiltInFieldId.Author] = author;
								if (item.Fields.ContainsField(FieldNames.ModifiedBy))
								{ item[FieldNames.ModifiedBy] = userName; }

								if (modified != null && modified != DateTime.MinValue)
								{ item[SPBuiltInFieldId.Modified] = modified; }

								LogHelper.LogLevelMessage(LogLevel.Debug, "-->BEFORE GUARD.UPDATE@#2: SetItemVeriosnModeration: {0} {1} {2} {3}", item[FieldNames.ContentTypeId], item[SPBuiltInFieldId.Modified], item[SPBuiltInFieldId.Author], item[FieldNames.ContentType]);

								SharePointHelper.UpdateInternal(item, false, true, Guid.Empty, true, isReAprove, true, false, false, false, false);
							}
					}

					LogHelper.LogLevelMessage(LogLevel.Debug, "->set file:{0}@{1}  to {2}", item[SPBuiltInFieldId.Modified], item[SPBuiltInFieldId.Author], item.Level);
				}

				if (item.File != null)
				{ ModerationInfo = item.File.UIVersionLabel; }
				else
				{ ModerationInfo = item[SPBuiltInFieldId.MetaInfo] as string; }
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("processSetFileAttributesFromTSPItem: failed to set author or modified date for file Exception:{0}", ex);
				throw;
			}
			finally
			{
				// The web's site is disposed as well as the web itself.
				if (web != null)
				{
					web.Site.Dispose();
					web.Dispose();
				}
				// Takes back the site admin rights given above, whether the method succeeded or
				// threw.
				if (userMadeAdmin)
				{
					SPUser authorUser = author as SPUser;
					if (authorUser != null)
					{
						LogHelper.LogMessage("Removing site admin rights of user {0}", authorUser.LoginName);
						authorUser.IsSiteAdmin = false;
						authorUser.Update();
					}
				}
			}
			return ModerationInfo;
		}

		#endregion

		#region SetSiteGroupAssociation

		#region Members group = 0, Owner group = 1, Visitor group = 2

		/// <summary>
		/// The groupAssociation value picks the role: 0 for member, 1 for owner, 2 for visitor.
		/// ThrowException re-raises inside this method any error raised on the worker thread, so it
		/// gets logged and wrapped here.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void SetSiteGroupAssociation(string siteUrl, int groupId, int groupAssociation)
		{
			try
			{
				var staThread = new ThreadHelper(new AssociateGroupDelegate(AssociateSiteGroup), siteUrl, groupId, groupAssociation);
				staThread.Start();
				staThread.WaitForThread();
				staThread.ThrowException();
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Failed Associate group {0} To {1} in site {2}.Error: {3}", groupId, groupAssociation, siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// Any groupAssociation value other than 0, 1 or 2 changes no role, but the group is still
		/// added to AssociatedGroups and the web is updated.
		/// </summary>
		private static void AssociateSiteGroup(string siteUrl, int groupId, int groupAssociation)
		{
			SPGroup group = null;
			SPWeb web = null;
			try
			{
				web = SharePointHelper.OpenWeb(siteUrl);

				LogHelper.LogLevelMessage(LogLevel.Debug, "Was spweb:{0}", web.Url);
				LogHelper.LogLevelMessage(LogLevel.Debug, "Looking for ID={0}", groupId);
				group = web.SiteGroups.GetByID(groupId);
				if (group == null)
				{
					LogHelper.LogLevelMessage(LogLevel.Debug, "Could not find Group with Id {0}.", groupId);
					throw new DeployerException("Could not find Group with Id {0}.", groupId);
				}

				LogHelper.LogLevelMessage(LogLevel.Debug, "Found group {0} with Id {1}.", group.Name, group.ID);

				SPGroup temp = null;
				if (groupAssociation == 0)
				{
					temp = web.AssociatedMemberGroup;
					web.AssociatedMemberGroup = group;
				}
				else if (groupAssociation == 1)
				{
					temp = web.AssociatedOwnerGroup;
					web.AssociatedOwnerGroup = group;
				}
				else if (groupAssociation == 2)
				{
					temp = web.AssociatedVisitorGroup;
					web.AssociatedVisitorGroup = group;
				}
				// The group that held the role before is removed from AssociatedGroups unless it
				// is the same group. Example: if owner group 5 is replaced by group 7, group 5 is
				// removed and group 7 is added below.
				if (temp != null && temp != group)
				{
					if (web.AssociatedGroups.Contains(temp))
					{
						LogHelper.LogLevelMessage(LogLevel.Debug, "Removing group (befor group association):{0}", group.Name);
						web.AssociatedGroups.Remove(temp);
					}
				}
				LogHelper.LogLevelMessage(LogLevel.Debug, "Groupd is:{0}", groupId);
				// The Contains check keeps the group from being added twice to AssociatedGroups.
				if (!web.AssociatedGroups.Contains(group))
				{
					LogHelper.LogLevelMessage(LogLevel.Debug, "Groupd is not assciated:{0}, so adding group.", group.Name);
					web.AssociatedGroups.Add(group);
				}

				web.Update();
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(web);
			}
		}

		#endregion

		#region SetSiteGroupCreation

		/// <summary>
		/// Follows the same thread, wait, rethrow and fault pattern as SetSiteGroupAssociation.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void SetSiteGroupCreation(string siteUrl, int groupId)
		{
			try
			{
				var staThread = new ThreadHelper(new CreateGroupDelegate(RegisterSiteGroupMember), siteUrl, groupId);
				staThread.Start();
				staThread.WaitForThread();
				staThread.ThrowException();
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Failed Creation group {0} on site {1}.Error:{2}", groupId, siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// Records the group ID in the web's "__groupcreation" property, a list of IDs split on
		/// StringSplits.SemiColon. An ID that is already listed leaves the property and the web
		/// untouched.
		/// </summary>
		private static void RegisterSiteGroupMember(string siteUrl, int groupId)
		{
			SPGroup group = null;
			Boolean groupFound = false;
			string[] groups;
			SPWeb web = null;
			try
			{
				LogHelper.LogMessage("Trying to allow group {1} to create new subsite on site {0}.", siteUrl, groupId);
				web = SharePointHelper.OpenWeb(siteUrl);

				LogHelper.LogLevelMessage(LogLevel.Debug, "Was spweb:{0}", web.Url);
				LogHelper.LogLevelMessage(LogLevel.Debug, "Looking for ID={0}", groupId);
				group = web.SiteGroups.GetByID(groupId);

				if (group == null)
				{
					LogHelper.LogLevelMessage(LogLevel.Debug, "Could not find Group with Id {0}.", groupId);
					throw new DeployerException("Could not find Group with Id {0}.", groupId);
				}

				LogHelper.LogLevelMessage(LogLevel.Debug, "Found group {0} with Id {1}.", group.Name, group.ID);
				var value = web.AllProperties["__groupcreation"];
				var stringGroupList = (value == null) ? string.Empty : value.ToString();
				LogHelper.LogLevelMessage(LogLevel.Debug, "Current __groupcreation value: {0}", stringGroupList);
				// Entries that do not parse as integers, such as empty pieces, are skipped in the
				// search.
				groups = stringGroupList.Split(StringSplits.SemiColon);
				for (int i = 0; i < groups.Length; i++)
				{
					int intGp;
					if (int.TryParse(groups[i], out intGp) && intGp == group.ID)
					{
						LogHelper.LogLevelMessage(LogLevel.Debug, "Found Group: {0} with Id: {1}", group.Name, group.ID);
						groupFound = true;
						break;
					}
				}
				if (!groupFound)
				{
					LogHelper.LogLevelMessage(LogLevel.Debug, "Adding new Group.");
					// Separators at both ends are trimmed before a ";" and the ID are added. For
					// example "3;5" becomes "3;5;9", while an empty value becomes ";9".
					stringGroupList = stringGroupList.Trim(StringSplits.SemiColon);
					stringGroupList += ";" + group.ID;

					web.AllProperties["__groupcreation"] = stringGroupList;

					LogHelper.LogLevelMessage(LogLevel.Debug, "Setting __groupcreation value: {0}", stringGroupList);

					// The web is updated only when a new ID was added.
					web.Update();
				}
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(web);
			}
		}

		#endregion

		#endregion

	}
}
