/*
 * Commits queued migration commands to a SharePoint 2003 server through an SPS2003 contents
 * manager, which CreateContentsManager builds from the network configuration and the
 * trusted-domain AD entities. ConcreteCommitCommand prepares that manager and then routes each
 * command by its runtime type to a commit method. Those methods call the manager, update the local
 * item model and add a success or failure row to InfoStore.CommitReport. Exceptions are caught at
 * two levels: inside individual commit methods, which mostly record cmd.FailureMessage, and in the
 * dispatcher, which logs and returns false. Operations with no 2003 handling throw
 * NotSupportedException, and adding content types to a list is accepted as a no-op.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.Security;

namespace Talnelio.DE2.SPS2003
{
	public class SPS2003Committer : SPSCommitter
	{
		public SPS2003Committer(SPS2003InfoStore infoStore) : base(infoStore)
		{
		}
		/// <summary>
		/// Builds the SPS2003 form of the contents manager. The trusted-domain AD entities are cast
		/// to ADSecurityEntityCollection, so a collection of any other type fails here with
		/// InvalidCastException.
		/// </summary>
		protected override Talnelio.Common.SPS2003Handler.ISPSContentsManager CreateContentsManager(
			Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration networkConfiguration)
		{
			return new Talnelio.Common.SPS2003Handler.SPS2003ContentsManager(networkConfiguration,
				(Talnelio.Common.Security.ADSecurityEntityCollection)_trustedDomainAdEntities);
		}


		#region Concrete Commit functions (by type)

		protected override bool ConcreteCommitCommand(Talnelio.Common.Commands.Command cmd)
		{
			// Prepared before every command so that each dispatch target below can use
			// _contentManager.
			InitContentsManagerForCommit();

			// Clears failure text left by an earlier attempt, so any message read after this call
			// comes only from this commit.
			if (cmd is BusinessLogic.CommitItemCommand)
				((BusinessLogic.CommitItemCommand)cmd).FailureMessage = String.Empty;

			// The type checks below use exact equality, so a subclass of a listed command is not
			// routed. It reaches the DEUnexpectedException at the end, which the catch turns into
			// a false result.
			var cmdType = cmd.GetType();

			try
			{
				if (cmdType == typeof(BusinessLogic.DeleteItemCommand))
					return CommitDelete((BusinessLogic.DeleteItemCommand)cmd);

				if (cmdType == typeof(RenameSPS2003ItemCommand))
					return CommitRename((BusinessLogic.InfoItemCommand)cmd);

				if (cmdType == typeof(CreateSPS2003AreaCommand))
					return CommitCreateArea((CreateSPS2003AreaCommand)cmd);

				if (cmdType == typeof(CreateSPS2003WssCommand))
					return CommitCreateWss((CreateSPS2003WssCommand)cmd);

				// Document libraries, image libraries and generic lists share one creation path.
				if (cmdType == typeof(CreateSPS2003DocumentLibraryCommand))
					return CommitCreateList((BusinessLogic.CommitCommand)cmd);

				if (cmdType == typeof(CreateSPS2003ImageLibraryCommand))
					return CommitCreateList((BusinessLogic.CommitCommand)cmd);

				if (cmdType == typeof(CreateSPS2003ListCommand))
					return CommitCreateList((BusinessLogic.CommitCommand)cmd);
				if (cmdType == typeof(CreateSPS2003FolderCommand))
					return CommitCreateFolder((CreateSPS2003FolderCommand)cmd);
				if (cmdType == typeof(CreateSPS2003FileCommand))
					return CommitUploadFile((CreateSPS2003FileCommand)cmd);

				if (cmdType == typeof(ModifySPS2003PropertySetCommand))
					return CommitModifyPropertySet((ModifySPS2003PropertySetCommand)cmd);
				if (cmdType == typeof(ModifySPS2003PropertyCommand))
					return CommitModifyProperty((ModifySPS2003PropertyCommand)cmd);
				if (cmdType == typeof(RemovePropertyCommand))
					return CommitRemoveProperty((RemovePropertyCommand)cmd);
				if (cmdType == typeof(CreateLookupPropertyCommand))
					return CommitCreateLookupProperty((CreateLookupPropertyCommand)cmd);
				if (cmdType == typeof(AddViewsToListCommand))
					return CommitListViews((AddViewsToListCommand)cmd);

				// Both AssignNewPropertySetCommand and ModifyListPropertiesCommand are handled by
				// ModifyListProperties.
				if (cmdType == typeof(AssignNewPropertySetCommand))
					return ModifyListProperties((AssignNewPropertySetCommand)cmd);

				if (cmdType == typeof(UpdateSPS2003FilePropertiesCommand))
					return ModifyFileProperties((UpdateSPS2003FilePropertiesCommand)cmd);

				if (cmdType == typeof(ModifyListPropertiesCommand))
					return ModifyListProperties((ModifyListPropertiesCommand)cmd);
				if (cmdType == typeof(ModifyFolderPropertiesCommand))
					return ModifyFolderProperties((ModifyFolderPropertiesCommand)cmd);
				if (cmdType == typeof(ModifySitePropertiesCommand))
					return ModifySiteProperties((ModifySitePropertiesCommand)cmd);

				if (cmdType == typeof(ManageAccessControlListCommand))
					return CommitManageAccessControlList((ManageAccessControlListCommand)cmd);
				// Unlike the other checks, security-entity commands are matched through
				// TypeIsOrDerivedFrom rather than by exact type equality.
				if (Talnelio.Common.Utils.TypeIsOrDerivedFrom(cmdType, typeof(CommitItemSecurityEntityCommand)))
					return CommitItemSecurityEntityCmd((CommitItemSecurityEntityCommand)cmd);
				if (cmdType == typeof(BreakSecurityInheritanceCommand))
					return CommitBreakInheritance((BreakSecurityInheritanceCommand)cmd);
				if (cmdType == typeof(CreateSecurityInheritanceCommand))
					return CommitCreateInheritance((CreateSecurityInheritanceCommand)cmd);

				if (cmdType == typeof(UpdateSPS2007SecurityRolesCommand))
					return CommitUpdatePermissionsLevel((UpdateSPS2007SecurityRolesCommand)cmd);

				throw new DEUnexpectedException("command");
			}
			catch (Exception e)
			{
				// The log line names the command type, or the item URL when the command carries an
				// item. The exception is passed along to Log.WriteLine after the format arguments.
				var itemDetail = cmdType.Name;
				var targetItem = "Unknown item";
				if (cmd is BusinessLogic.CommitItemCommand)
				{
					BusinessLogic.CommitItemCommand commitCmd = (BusinessLogic.CommitItemCommand)cmd;
					if (commitCmd.Item != null)
						itemDetail = commitCmd.Item.Url;
				}
				Log.WriteLine(LogLevel.ERROR, LogName, "Failed migrating {0} for {1}", itemDetail, targetItem, e);
				return false;
			}
		}

		/// <summary>
		/// Creates the area on the server in one try block and syncs the local model in a second. A
		/// server failure and a failed local update are therefore reported separately, and both use
		/// the report action "Creating area".
		/// </summary>
		protected override bool CommitCreateArea(CreateSPS2003AreaCommand cmd)
		{
			Log.WriteLine("Commands", "SPS2003Committer.CommitCreateArea: {0}", cmd.NewArea);
			// Converts the local template to the manager's template type before the server call.
			Talnelio.Common.SPS2003Handler.SPWebTemplate mgrTemplate = SPS2003Converter.GetManagerTemplate(cmd.NewArea.Template);
			Talnelio.Common.SPS2003Handler.Area mgrArea;
			try
			{
				mgrArea = ((Talnelio.Common.SPS2003Handler.ISPS2003ContentsManager)_contentManager).CreateArea(
					SPS2003Converter.GetSiteManager((SPS2003Area)cmd.NewArea.Parent), cmd.NewArea.Title, String.Empty,
					String.Empty, mgrTemplate);
			}
			catch (Exception exc)
			{
				cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(exc);
				var areaDescriptor = cmd.NewArea != null ? cmd.NewArea.Url : "Unknown area";
				Log.WriteLine(LogLevel.ERROR, LogName, "Failed creating area '{0}'", areaDescriptor, exc);
				InfoStore.CommitReport.AddItem("Creating area", cmd.NewArea.DeploySource, cmd.NewArea, cmd.FailureMessage, false);
				return false;
			}


			try
			{
				// From here the new server area's identifiers replace the local ones. The server
				// area already exists, even if a later step throws.
				cmd.NewArea.SiteDbName = mgrArea.SiteDbName;

				// An area with no children is treated as an error. The catch then reports the
				// creation as failed, although the server area was created.
				if (cmd.NewArea.ChildCount <= 0)
					throw new NullReferenceException("No children");

				// Keeps the old URL for UpdateSubItemsUrl, because the area's Url is about to be
				// replaced by one built from the server name and the new area's Guid.
				var oldUrl = cmd.NewArea.Url;
				cmd.NewArea.Url = ((Talnelio.Common.SPS2003Handler.ISPS2003ContentsManager)_contentManager).GetAreaUrl(
					((SPS2003VirtualServer)cmd.NewArea.RootItem).ServerName, mgrArea.Guid);
				cmd.NewArea.Guid = mgrArea.Guid;
				cmd.NewArea.RootSiteId = mgrArea.RootSiteId;
				UpdateSubItemsUrl(cmd.NewArea, oldUrl);

				Talnelio.Common.SPS2003Handler.SPListCollection lists = _contentManager.GetLists(SPS2003Converter.GetSiteManager(cmd.NewArea),
					Talnelio.Common.Options.OptionReadHiddenList, String.Empty, false);
				// Indexes the server lists by URL, ignoring case. For example, "/Lists/Tasks" and
				// "/lists/tasks" count as duplicates and abort the update.
				Hashtable hash = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
				foreach (Talnelio.Common.SPS2003Handler.SPList list in lists)
				{
					if (hash.Contains(list.Url))
						throw new DEUnexpectedException("list.Url");
					hash.Add(list.Url, list);
				}

				// Only automatically created lists are matched, by their Url after the child URLs
				// above have been updated. The Hashtable returns null for a missing key, so a list
				// with no server counterpart aborts the update.
				foreach (BusinessLogic.InfoItem item in cmd.NewArea)
				{
					if (item is SPS2003BaseList && ((SPS2003BaseList)item).IsAutomaticallyCreated)
					{
						var list = (Talnelio.Common.SPS2003Handler.SPList)hash[item.Url];
						if (list == null)
							throw new DEUnexpectedException("list");
						((SPS2003BaseList)item).UpdateListData(list, false);
						UpdateSubItemsUrl((SPS2003BaseList)item, "");
					}
				}
			}
			catch (Exception exc)
			{
				cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(exc);
				var errorMessage =
					String.Format("Failed updating details of SPS2003Area '{0}'", cmd.NewArea.Url);
				Log.WriteLine(LogLevel.ERROR, LogName, errorMessage, exc);
				ExecutionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Info, errorMessage);
				InfoStore.CommitReport.AddItem("Creating area", cmd.NewArea.DeploySource, cmd.NewArea, cmd.FailureMessage, false);
				return false;
			}

			InfoStore.CommitReport.AddItem("Creating area", cmd.NewArea.DeploySource, cmd.NewArea, String.Empty, true);
			return true;
		}

		/// <summary>
		/// A false return from RenameArea is reported as a failed row without an exception, and
		/// cmd.FailureMessage is left unchanged in that case.
		/// </summary>
		protected override bool RenameSPS2003Area(RenameSPS2003ItemCommand cmd)
		{
			var area = (SPS2003Area)cmd.Item;
			Log.WriteLine("Commands", "SPSCommitter.RenameSPS2003Area: {0}, New Name: {1}", area, cmd.NewName);
			try
			{
				var result = ((Talnelio.Common.SPS2003Handler.ISPS2003ContentsManager)_contentManager).RenameArea(
					SPS2003Converter.GetSiteManager(area), cmd.NewName);
				if (result)
				{
					InfoStore.CommitReport.AddItem("Rename area", null, area, String.Empty, true);
				}
				else
				{
					InfoStore.CommitReport.AddItem("Rename area", null, area, "Failed renaming area", false);
				}
				return result;
			}
			catch (Exception exc)
			{
				cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(exc);
				var itemDescriptor = cmd.Item != null ? cmd.Item.Url : "Unknown item";
				Log.WriteLine(LogLevel.ERROR, LogName, "Failed renaming Area {0}", itemDescriptor, exc);
				InfoStore.CommitReport.AddItem("Rename area", null, area, cmd.FailureMessage, false);
				return false;
			}
		}

		/// <summary>
		/// Only sites and lists are handled here. Any other item type, or an ACL that is not an
		/// SPPermissionCollection, lands in the catch and is reported as a failure.
		/// </summary>
		protected bool CommitManageAccessControlList(ManageAccessControlListCommand cmd)
		{
			try
			{
				Talnelio.Common.SPS2003Handler.ISPSecurityElement mngr;
				if (cmd.InfoItem is SPS2003Site)
					mngr = SPS2003Converter.GetSiteManager((SPS2003Site)cmd.InfoItem);
				else if (cmd.InfoItem is SPS2003BaseList)
					mngr = SPS2003Converter.GetListManager((SPS2003BaseList)cmd.InfoItem);
				else
					throw new DEUnexpectedException();

				// The permissions are set on the manager object first, and UpdateACL then sends
				// them to the server.
				mngr.Permissions = (Talnelio.Common.SPS2003Handler.Security.SPPermissionCollection)cmd.ACL;
				_contentManager.UpdateACL(mngr);

				InfoStore.CommitReport.AddItem("Update ACL", null, cmd.InfoItem, String.Empty, true);
				return true;
			}
			catch (Exception exc)
			{
				cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(exc);
				var itemDescriptor = cmd.InfoItem != null ? cmd.InfoItem.Url : "Unknown item";
				Log.WriteLine(LogLevel.ERROR, LogName, "Failed updating ACL for {0}", itemDescriptor, exc);
				InfoStore.CommitReport.AddItem("Update ACL", null, cmd.InfoItem, cmd.FailureMessage, false);
				return false;
			}
		}

		/// <summary>
		/// When this command is dispatched it always throws here. ConcreteCommitCommand's catch
		/// logs the exception and returns false.
		/// </summary>
		protected override bool CommitUpdatePermissionsLevel(UpdateSPS2007SecurityRolesCommand cmd)
		{
			throw new NotSupportedException("Update permission level NOT implemented for SPS2003, please check!!!!");
		}

		/// <summary>
		/// Forwards the list and cmd.ErrorInfo to the contents manager and passes null for the
		/// three remaining arguments.
		/// </summary>
		protected override Talnelio.Common.SPS2003Handler.SPList ConcreteCreateList(Talnelio.Common.SPS2003Handler.SPList list,
			SPS2003ListTemplate listTemplate, BusinessLogic.CommitCommand cmd)
		{
			return _contentManager.CreateList(list, cmd.ErrorInfo, null, null, null);
		}



		/// <summary>
		/// Uses is checks, so an item goes to the first branch it matches, unlike the exact-type
		/// dispatch above. On failure, cmd.Item and cmd.CommitInfoItem are both set to the failed
		/// item, which here is always the command's own item.
		/// </summary>
		protected override bool CommitDelete(BusinessLogic.DeleteItemCommand cmd)
		{
			BusinessLogic.InfoItem failedItem = null;
			var item = cmd.Item;
			bool resultSuccess;
			try
			{
				if (item is SPS2003Area)
					resultSuccess = DeleteSPS2003Area(cmd, (SPS2003Area)item);
				else if (item is SPS2003Wss)
					resultSuccess = DeleteSPS2003Wss(cmd, (SPS2003Wss)item);
				else if (item is SPS2003DocumentLibrary)
					resultSuccess = DeleteSPS2003List(cmd, (SPS2003DocumentLibrary)item);
				else if (item is SPS2003ImageLibrary)
					resultSuccess = DeleteSPS2003List(cmd, (SPS2003ImageLibrary)item);
				else if (item is SPS2003List)
					resultSuccess = DeleteSPS2003List(cmd, (SPS2003List)item);
				else if (item is SPS2003Folder)
					resultSuccess = DeleteSPS2003Folder(cmd, (SPS2003Folder)item);
				else if (item is SPS2003File)
					resultSuccess = DeleteSPS2003File(cmd, (SPS2003File)item);
				else
					throw new DEUnexpectedException("item");
			}
			catch (Exception exc)
			{
				// This catch logs only the command type name and does not set cmd.FailureMessage.
				var itemDescriptor = cmd.GetType().Name;
				Log.WriteLine(LogLevel.ERROR, LogName, "Failed committing {0}", itemDescriptor, exc);
				resultSuccess = false;
			}


			if (!resultSuccess)
				failedItem = item;

			if (failedItem == null)
				return true;

			cmd.Item = failedItem;
			cmd.CommitInfoItem = cmd.Item;
			return false;
		}

		#endregion


		#region Concrete Commit Functions

		/// <summary>
		/// After a successful server delete, the area is unregistered from the link resolver and
		/// removed from the info store. A false result skips both and leaves the local model as it
		/// was.
		/// </summary>
		protected bool DeleteSPS2003Area(BusinessLogic.DeleteItemCommand cmd, SPS2003Area area)
		{
			Log.WriteLine("Commands", "SPSCommitter.DeleteSPS2003Area: {0}", area);
			try
			{
				var result = ((Talnelio.Common.SPS2003Handler.ISPS2003ContentsManager)_contentManager).DeleteArea(
					SPS2003Converter.GetSiteManager(area));
				if (result)
				{
					UnRegisterFromLinkResolverService(area);
					SPS2003InfoStore.RemoveDeletedItemAfterCommit(area);
					InfoStore.CommitReport.AddItem("Delete area", null, area, String.Empty, true);
				}
				else
				{
					InfoStore.CommitReport.AddItem("Delete area", null, area, "Failed deleting area", false);
				}
				return result;
			}
			catch (Exception exc)
			{
				cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(exc);
				var itemDescriptor = area != null ? area.Url : "Unknown area";
				Log.WriteLine(LogLevel.ERROR, LogName, "Failed deleting area {0}", itemDescriptor, exc);
				InfoStore.CommitReport.AddItem("Delete area", null, area, cmd.FailureMessage, false);
				return false;
			}
		}

		/// <summary>
		/// Web parts are not handled for SPS2003, so every call throws NotSupportedException to the
		/// caller, as do the quick launch and top navigation commits below.
		/// </summary>
		public override bool AddWebPartsToPage(AddWebPartsCommand cmd)
		{
			throw new NotSupportedException("AddWebPartsToPage");
		}

		public override bool AddWelcomePageWebPartsToPage(AddWelcomePageWebPartsCommand cmd)
		{
			throw new NotSupportedException("AddWelcomePageWebPartsToPage");
		}

		#endregion

		public override bool CommitUpdateQuickLaunch(Talnelio.DE2.SPS2003.Commands.AddQuickLaunchCommand addQuickLaunchCommand)
		{
			throw new NotSupportedException();
		}

		public override bool CommitUpdateTopNavigationBar(AddTopNavigationBarCommand addTopNavigationBarCommand)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns success without any server call, so the command counts as committed.
		/// </summary>
		protected override bool CommitAddContentTypesToList(AddContentTypesToListCommand cmd)
		{
			return true;
		}
	}
}
