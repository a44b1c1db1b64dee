/*
 * Decides, for SharePoint items, what the security dialogs show and allow. It covers which
 * permissions are visible, whether an ACL can be edited, and which entity types can be created and
 * with which command. It also sets how entities, entity types, roles and icons are labelled. Most
 * decisions branch on item type and on whether the store type is SPS2010, and unmatched cases fall
 * back to the base visual manager. The InfoStoreSecurity given to the constructor supplies the
 * ACLs, role context types and owning items used throughout.
 */
using System;
using System.Collections.Specialized;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003.Security
{
	public class SPS2003InfoStoreSecurityVisualManager : InfoStoreSecurityVisualManager
	{
		public SPS2003InfoStoreSecurityVisualManager(InfoStoreSecurity infoStoreSecurity) : base(infoStoreSecurity)
		{
		}

		/// <summary>
		/// Role definitions are always shown, and any other permission must be an SPPermission or
		/// DEUnexpectedException is thrown. Visibility None hides the permission everywhere, List
		/// shows it only on lists, Site only on sites, and any other value shows it on every item.
		/// </summary>
		public override bool IsPermissionVisible(InfoItem item, SecurityPermission permission)
		{
			//if the permission is a role definition we consider it visible.
			if (permission is SPRoleDefinition)
			{
				return true;
			}
			//if not a SP security permission something is wrong.
			if (!(permission is SPPermission))
			{
				throw new DEUnexpectedException();
			}
			//choose the visible setting.
			switch (((SPPermission) permission).Visible)
			{
				case PermissionVisibility.None:
					return false;

				case PermissionVisibility.List:
					return item is SPS2003BaseList;

				case PermissionVisibility.Site:
					return item is SPS2003Site;

				default:
					return true;
			}
		}

		public override bool EnableAclVisualModifications(InfoItem item)
		{
			//Home areas don't have AclForm, not sure what's the reason but it's
			//been visual in the past so we turn it off.
			if (_infoStoreSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010)
			{
				// For SPS2010, editing depends only on item type: lists and areas other than home
				// areas are editable whatever their inheritance, and all other items, sites
				// included, are not. Other store types allow edits only when the item does not
				// inherit security.
				return (item is SPS2003BaseList) || (item is SPS2003Area && !(item is SPS2003HomeArea));
			}
			//Acl is always visual, however when ideitical to parent it's disabled for modifications.
			return (!item.InheritSecurity);
		}


		public override ManageSecurityEntitiesDlgButtons GetManageSecurityEntitiesDlgButtonCommands(InfoItem item)
		{
			if (item is SPS2003Site)
			{
				// If the item has no ACL this dictionary stays empty, so the dialog offers no
				// create command for any entity type but still gets the remove and modify
				// commands.
				ListDictionary entityTypeCommandDictionary = new ListDictionary();
				//Items with empty Acl shoud not be able to add security entities.
				if (_infoStoreSecurity[item] != null)
				{
					//Site User and Site Group command types have to be defined slightly differently 
					//then regular types, command has to know the complete command context.
					if (_infoStoreSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010)
					{
						// On SPS2010, users get the dedicated StartCreateSPUsersCommand, site
						// groups the generic create command, and cross-site groups are added only
						// on the root web; other store types can create only groups.
						entityTypeCommandDictionary.Add(typeof(SPUser), typeof(StartCreateSPUsersCommand));
						entityTypeCommandDictionary.Add(typeof(SPRole), typeof(StartCreateItemSecurityEntityCommand));
						//For Root web, add Groups too
						if( item is SPS2003RootWss )
							entityTypeCommandDictionary.Add(typeof(SPGroup), typeof(StartCreateItemSecurityEntityCommand));
					}
					else
					{
						entityTypeCommandDictionary.Add(typeof(SPGroup), typeof(StartCreateItemSecurityEntityCommand));
					}
				}
				return new ManageSecurityEntitiesDlgButtons(
					entityTypeCommandDictionary,
					"&Create",	//button text
					"&Delete",	//button text
					"&Update",	//button text
					typeof(StartRemoveItemSecurityEntityCommand),
					typeof(StartModifyItemSecurityEntityCommand));
			}
			return base.GetManageSecurityEntitiesDlgButtonCommands(item);
		}

		public override ManageAclDlgButtons GetManageAclDlgBottonCommands(InfoItem item)
		{
			// All three item branches return the same Add/Remove/Update labels with no commands;
			// anything else gets the base buttons.
			if (item is SPS2003RootWss || item is SPS2003HomeArea)
			{
				return new ManageAclDlgButtons("&Add", "&Remove", "&Update", null, null, null);
			}
			if (item is SPS2003Site)
			{
				return new ManageAclDlgButtons("&Add", "&Remove", "&Update", null, null, null);
			}
			if (item is SPS2003BaseList)
			{
				return new ManageAclDlgButtons("&Add", "&Remove", "&Update", null, null, null);
			}
			return base.GetManageAclDlgBottonCommands(item);
		}

		public override string GetEntityTypeDisplayName(Type type)
		{
			// Only SecurityEntity types are accepted. SPS2010 maps SPUser, SPGroup and SPRole to
			// User, Cross Site Group and Site Group. Other stores know only User and Group and
			// throw for SPRole or any other type.
			if (!Utils.TypeIsOrDerivedFrom(type, typeof (SecurityEntity)))
			{
				throw new DEUnexpectedException("type");
			}

			if (_infoStoreSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010)
			{
				if (type == typeof (SPUser))
				{
					return "User";
				}
				if (type == typeof (SPGroup))
				{
					return "Cross Site Group";
				}
				if (type == typeof (SPRole))
				{
					return "Site Group";
				}
				throw new DEUnexpectedException("type");
			}
			else
			{
				if (type == typeof (SPUser))
				{
					return "User";
				}
				if (type == typeof (SPGroup))
				{
					return "Group";
				}
				throw new DEUnexpectedException("type");
			}
		}

		public override string GetGroupMappingEntityDisplayName(SecurityEntity entity)
		{
			// A site group is shown with the URL of the item that owns it, so an SPRole whose
			// ToString is Readers, owned by an item at /sites/a, becomes "Readers (/sites/a)".
			// With no owning item, or for a non-SPRole, plain ToString is used.
			if (entity is SPRole)
			{
				InfoItem item = _infoStoreSecurity.GetSecurityEntityItem(entity);
				if (item == null)
				{
					return entity.ToString();
				}
				return string.Format("{0} ({1})", entity, item.Url);
			}
			return entity.ToString();
		}

		public override string GetEntityMappingEntityDisplayName(SecurityEntity entity)
		{
			// Uses the same rule as GetGroupMappingEntityDisplayName.
			if (entity is SPRole)
			{
				InfoItem item = _infoStoreSecurity.GetSecurityEntityItem(entity);
				if (item == null)
				{
					return entity.ToString();
				}
				return string.Format("{0} ({1})", entity, item.Url);
			}
			return entity.ToString();
		}

		public override int GetImageListIconIndex(SecurityEntity entity)
		{
			// On SPS2010, an SPUser is drawn with the group icon when its AD entity is a Group and
			// with the user icon otherwise, while SPGroup and SPRole fall to the base. Other
			// stores give users, groups and roles their own icons.
			if (_infoStoreSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010)
			{
				if (entity is SPUser)
				{
					if (((SPUser) entity).AdEntity is Group)
					{
						return _groupIconIndex;
					}
					return _userIconIndex;
				}
				return base.GetImageListIconIndex(entity);
			}
			else
			{
				if (entity is SPUser)
				{
					return _userIconIndex;
				}
				if (entity is SPGroup)
				{
					return _groupIconIndex;
				}
				if (entity is SPRole)
				{
					return _roleIconIndex;
				}
				return base.GetImageListIconIndex(entity);
			}
		}

		public override string GetSecurityRoleDisplayName(SecurityRole role)
		{
			// The role's context type picks the label: a Wss role keeps its display name, and an
			// Area role gets " (Portal Role)" appended. The comparison is exact, so subclasses of
			// either type go to the base.
			Type contextType = _infoStoreSecurity.GetRoleContextType(role);
			if (typeof (SPS2003Wss) == contextType)
			{
				return role.DisplayName;
			}
			if (typeof (SPS2003Area) == contextType)
			{
				return role.DisplayName + " (Portal Role)";
			}
			return base.GetSecurityRoleDisplayName(role);
		}
	}
}
