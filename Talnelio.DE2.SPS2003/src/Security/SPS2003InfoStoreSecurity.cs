using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003.Security
{
	public class SPS2003InfoStoreSecurity : SPSInfoStoreSecurity
	{
		#region data members

		GroupCollection _dummyAreaGroups;

		#endregion

		#region constructors

		public SPS2003InfoStoreSecurity(SPS2003InfoStore infoStore, bool supportDeny) : base(infoStore, supportDeny)
		{
		}

		#endregion

		#region public methods

		#region Initialize

		protected override void InitializeSecurityPermissionCollection()
		{
			if(!_isInitializing)
				throw new DEUnexpectedException("initializing");

			_itemTypeToPermissions[typeof (SPS2003Wss)] = SPS2003WSSPermissionRepository.PermissionCollection;
			_itemTypeToPermissions[typeof (SPS2003Area)] = SPS2003PortalPermissionRepository.PermissionCollection;
		}

		protected override void InitializeSecurityRoleCollection()
		{
			if (!_isInitializing)
				throw new DEUnexpectedException("initializing");

			#region create permission collections default site

			WSS defaultWss = WSS.DefaultSite(false, "", "", new SPUser(new ADUser(), ""), 1033, true, null, false);

			ulong[] guestMask = new[] { defaultWss.Permissions.GetRightsMask(defaultWss.GetRoleById(SPS2003WSSPermissionRepository.SiteGuest.SpsId)) };
			ulong[] readerMask = new[] { defaultWss.Permissions.GetRightsMask(defaultWss.GetRoleById(SPS2003WSSPermissionRepository.SiteReader.SpsId)) };
			ulong[] contributorMask = new[] { defaultWss.Permissions.GetRightsMask(defaultWss.GetRoleById(SPS2003WSSPermissionRepository.SiteContributor.SpsId)) };
			ulong[] webDesignerMask = new[] { defaultWss.Permissions.GetRightsMask(defaultWss.GetRoleById(SPS2003WSSPermissionRepository.SiteWebDesigner.SpsId)) };
			ulong[] administratorMask = new[] { defaultWss.Permissions.GetRightsMask(defaultWss.GetRoleById(SPS2003WSSPermissionRepository.SiteAdministrator.SpsId)) };

			SecurityPermissionCollection permissionCollection = SPS2003WSSPermissionRepository.PermissionCollection;
			SecurityPermissionCollection permissionCollectionDefaultWss = new SecurityPermissionCollection();

			SecurityRole guest = new SecurityRole("Guest", "Can view specific lists or document libraries when given permissions.", true, permissionCollection.GetPermissionsByMask(guestMask).ToArray());
			SecurityRole reader = new SecurityRole("Reader", "Has read-only access to the Website.", true, permissionCollection.GetPermissionsByMask(readerMask).ToArray());
			SecurityRole contributor = new SecurityRole("Contributor", "Can add content to existing document libraries and lists.", true, permissionCollection.GetPermissionsByMask(contributorMask).ToArray());
			SecurityRole webDesigner = new SecurityRole("Web Designer", "Can create lists and document libraries and customize pages in the Website.", true, permissionCollection.GetPermissionsByMask(webDesignerMask).ToArray());
			SecurityRole administrator = new SecurityRole("Administrator", "Has full control of the Website.", true, permissionCollection.GetPermissionsByMask(administratorMask).ToArray());

			permissionCollectionDefaultWss.AddRange(new[] { guest, reader, contributor, webDesigner, administrator });

			#endregion

			foreach (SecurityRole securityRole in permissionCollectionDefaultWss)
			{
				AddRole(typeof(SPS2003Wss), securityRole);
			}
		}

		#endregion

		#region BreakInheritance

		public override void BreakInheritance(InfoItem item)
		{
			if (this[item] != null)
				throw new DEUnexpectedException("item does not inherit its parent");

			// get the permissions from the parent
			InfoItem p = item;

			AccessControlList acl;

			do
			{
				// Walk up the ancestors to the nearest item that owns an ACL. If no ancestor owns
				// one, p becomes null and the loop stops, and the check below throws.
				p = p.Parent;
				acl = this[p];
			} while (p != null && acl == null);

			if (acl == null)
				throw new DEUnexpectedException();

			// copy the parent's security

			// in SharePoint's implementation it default to have AT LEAST 
			// the following roles and role user groups. so we need to copy
			//  all the roles & role user group and their permissions too.
			var roleToCloneRole = new Dictionary<SPRole, SPRole>();

			// A site that breaks inheritance gets its own copy of every role on the ancestor site.
			// These copies then stand in for the originals in the new ACL and in the site's own
			// security entities.
			if (item is SPS2003Wss)
			{
				// The cast holds because the loop above only stops on an ancestor that owns an
				// ACL. Here that ancestor is assumed to be a site.
				var roleCollection = GetSiteSPRoles((SPS2003Site)p);

				foreach (var srcRole in (List<SPRole>)roleCollection)
				{
					// Each source role maps to exactly one clone. Add throws if GetSiteSPRoles
					// returns the same role twice.
					var destRole = (SPRole)srcRole.Clone();
					roleToCloneRole.Add(srcRole, destRole);
				}

				// also create the SPS2003Lists which need to have their own aces in their acl
				foreach (InfoItem child in (SPS2003Site)item)
				{
					// Only child lists with their own ACL are touched. Inheriting lists have no
					// ACL and follow the site automatically.
					if ((child is SPS2003BaseList) && !child.InheritSecurity)
					{
						AccessControlList secondaryAcl = this[child];
						foreach (KeyValuePair<SPRole, SPRole> rolesKeyValuePair in roleToCloneRole)
						{
							SecurityEntity entity = rolesKeyValuePair.Key;
							SecurityEntity clonedEntity = rolesKeyValuePair.Value;

							AccessControlListEntry entry = secondaryAcl.GetAccessControlEntry(entity);
							if (entry != null)
							{
								// An entry's entity cannot be replaced in place, so a new entry
								// with the same allow and deny masks goes in for the cloned role.
								// The old entry is then removed.
								var entryToModify = new AccessControlListEntry(clonedEntity, entry.AllowMask, entry.DenyMask);
								secondaryAcl.RemoveEntry(entry);
								secondaryAcl.AddEntry(entryToModify);
							}
						}
					}
				}
			}

			var newAcl = CreateAccessControlList(item);
			foreach (AccessControlListEntry entry in acl)
			{
				SecurityEntity srcEntity = entry.Entity;
				SecurityEntity cloneEntity;
				if (item is SPS2003Wss)
				{
					// The dictionary lookup throws if the parent ACL holds a role that
					// GetSiteSPRoles did not return for that ancestor. Entities other than roles,
					// such as users and cross site groups, are shared as they are.
					cloneEntity = (srcEntity is SPRole)
						? roleToCloneRole[(SPRole)srcEntity]
						: srcEntity;
				}
				else
				{
					cloneEntity = srcEntity;
				}
				// Only the first element of each mask array is copied, so every entry keeps a
				// single 64-bit allow and deny mask.
				newAcl.AddEntry(cloneEntity, entry.AllowMask[0], entry.DenyMask[0]);
			}

			// The new ACL has to be assigned before the cloned roles are added.
			// AddItemSecurityEntity calls CreateMatchingSecurityRole, which reads this[item] and
			// the entry for the role.
			this[item] = newAcl;

			// add all the new cloned roles as our items' security entities.
			foreach (var sPRole in roleToCloneRole.Values)
			{
				AddItemSecurityEntity(item, sPRole);
			}

			// The command only runs after the ACL and the entities are both in place.
			new ManageAccessControlListCommand(item).Execute();
		}

		/// <summary>
		/// This overload does nothing. Callers that pass copyParentAcl get no change to the item.
		/// </summary>
		public override void BreakInheritance(InfoItem item, bool copyParentAcl)
		{
			// no-op
		}

		#endregion

		#region CreateInheritance

		public override void CreateInheritance(InfoItem item)
		{
			if (this[item] == null)
				throw new DEUnexpectedException("item already inherits parent's permissions");

			// The flag is read before the ACL is removed, because removing it may change what
			// InheritSecurity reports.
			bool itemInheritSecurity = item.InheritSecurity;
			RemoveAccessControlList(item);

			// remove the security of all non-inheriting items
			if (item is SPS2003Site)
			{
				foreach (InfoItem child in (SPS2003Site)item)
				{
					// Lists with their own ACL lose it along with the site, so the whole subtree
					// inherits again.
					if (child is SPS2003BaseList && !child.InheritSecurity) RemoveAccessControlList(child);
				}
			}

			// The entities are removed last, so the cloned roles created when inheritance was
			// broken go away as well.
			RemoveAllItemSecurityEntities(item, itemInheritSecurity, true);
		}

		#endregion

		#region GetAclAvailableEntities

		public override IEnumerable<SecurityEntity> GetAclAvailableEntities(InfoItem item)
		{
			// A virtual server offers every known entity without filtering.
			if (item is SPS2003VirtualServer)
			{
				foreach (var entity in Entities)
				{
					yield return entity;
				}
			}
			else
			{
				if (item is SPS2003Wss || item is SPS2003BaseList || item is SPS2003Folder)
				{
					// The map starts with all store-wide entities, keyed by Uid. Site entities
					// with the same Uid then override the global ones, so the site's own copy is
					// the one returned. ToDictionary throws if two store entities share a Uid.
					var entityUidToSecurityEntityMap = _uidToEntity.Values.ToDictionary(e => e.Uid);

					SPS2003Site site = GetNonInheritingAncestorSite(item);
					var siteSecurityEntities = GetItemSecurityEntities(site);

					var newEntities = new SecurityEntityCollection();

					for (int i = 0; i < siteSecurityEntities.Count; i++)
					{
						var entity = siteSecurityEntities[i];
						// Entities that have not been saved yet have no Uid. They cannot be keyed,
						// so they are collected apart and returned after the keyed ones.
						if (entity.Uid != null)
						{
							entityUidToSecurityEntityMap[entity.Uid] = entity;
						}
						else
						{
							newEntities.Add(entity);
						}
					}

					// Deleted and dummy users are never offered, whether they come from the store
					// or from the site.
					var citedEntities = entityUidToSecurityEntityMap.Values.ToList().
						FindAll(x => !DeletedUsers.Contains(x.Name) && !DummyUsers.Contains(x.Name));
					foreach (SecurityEntity entity in citedEntities)
					{
						yield return entity;
					}
					foreach (SecurityEntity entity in newEntities)
					{
						yield return entity;
					}
				}
				else if (item is SPS2003Area)
				{
					var entityUidToSecurityEntityMap = _uidToEntity.Values.ToDictionary(e => e.Uid);

					// Areas take their entities from the home area, the root of the portal tree.
					// The cast throws if that root is not an SPS2003HomeArea.
					var homeArea = (SPS2003HomeArea)((SPS2003Area)item).GetRootSite();
					var homeAreaSecurityEntities = GetItemSecurityEntities(homeArea);

					for (int i = 0; i < homeAreaSecurityEntities.Count; i++)
					{
						var entity = homeAreaSecurityEntities[i];
						// Unlike the site branch, there is no Uid check here. A home-area entity
						// with a null Uid makes the indexer throw.
						entityUidToSecurityEntityMap[entity.Uid] = entity;
					}

					var citedEntities = entityUidToSecurityEntityMap.Values.ToList().
						FindAll(x => !DeletedUsers.Contains(x.Name) && !DummyUsers.Contains(x.Name));
					foreach (SecurityEntity entity in citedEntities)
					{
						yield return entity;
					}
				}
			}
		}

		#endregion

		#region CanModifyItemSecurityEntities

		public override bool CanModifyItemSecurityEntities(InfoItem item)
		{
			// Lists, and areas other than the home area, never change their own entity set.
			// Everything else defers to the base rules.
			if (!(item is SPS2003BaseList) && !((item is SPS2003Area) && !(item is SPS2003HomeArea)))
				return base.CanModifyItemSecurityEntities(item);

			return false;
		}

		#endregion

		#region CanBeEmpty

		public override bool CanBeEmpty(Group group)
		{
			// A site group role of type Group must have members. Other role types and any
			// non-SPGroup group may be empty.
			if (group is SPRole)
				return (((SPRole)group).Type != SPRoleType.Group);

			return !(group is SPGroup);
		}

		#endregion

		#region CanEntityTypeBeEmpty

		public override bool CanEntityTypeBeEmpty(Type entityType)
		{
			return (entityType != typeof(SPGroup));
		}

		#endregion

		#region AddItemSecurityEntity

		public override void AddItemSecurityEntity(InfoItem item, SecurityEntity entity)
		{
			// Users and cross site groups live only at the root of a site collection. Site groups
			// (SPRole) live only on sites.
			if (!(item is ISPS2003RootSite))
			{
				if (entity is SPUser || entity is SPGroup)
					throw new DEUnexpectedException("Users and Cross Site Groups can only be added to site collection");
			}

			if (!(item is SPS2003Site) && entity is SPRole)
				throw new DEUnexpectedException("Site groups can only be added to sites");

			// This call must come before the base add, so the role's permissions are taken from
			// its ACL entry while the item already has an ACL.
			if (item is SPS2003Site && entity is SPRole)
				CreateMatchingSecurityRole(item, entity as SPRole);

			base.AddItemSecurityEntity(item, entity);

			if (entity is SPUser)
			{
				// The AD account is registered at the store level. If the store already held an
				// equivalent entity, the user is relinked to that one instance so each AD account
				// has only one object.
				SecurityEntity adEntity = base.AddEntity((Talnelio.Common.Security.SecurityEntity)((SPUser)entity).AdEntity);

				if (adEntity != ((SPUser)entity).AdEntity)
					((SPUser)entity).AdEntity = (IADSecurityEntity)adEntity;
			}
		}

		private void CreateMatchingSecurityRole(InfoItem item, SPRole role)
		{
			// An inheriting item has no ACL, so no matching role is created for it.
			if (this[item] != null)
			{
				var aclEntry = GetACLEntry(item, role);
				if (aclEntry != null)
				{
					// Only the first element of the allow mask is used. The deny mask is not used
					// to build the role.
					var allowedPermissions = GetAllowedPermissions(item, aclEntry.AllowMask[0]);

					SecurityRole securityRole = new SecurityRole(role.Name, role.Description, true, allowedPermissions);

					AddItemSecurityRole(item, securityRole);
				}
			}
		}

		#endregion

		#region AddAclEntry

		protected override AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity, bool replaceExisting)
		{
			bool isNew = false;
			AccessControlListEntry entry = null;

			// AD entities are turned into SPUser objects on the root site before any ACL work. A
			// user account is created there the first time it is seen.
			if (entity is IADSecurityEntity || entity is SPUser)
			{
				SPS2003Site aclSite;

				if (item is SPS2003Wss)
				{
					aclSite = (SPS2003Site)item;
				}
				else if (item is SPS2003Area)
				{
					// This cast assumes an SPS2003Area is always an SPS2003Site.
					aclSite = (SPS2003Site)((SPS2003Site)item).GetRootSite();
				}
				else
				{
					aclSite = GetNonInheritingAncestorSite(item);
				}

				SPS2003Site rootSite = (SPS2003Site)aclSite.GetRootSite();

				SPUser user;
				if (entity is IADSecurityEntity && !(entity is SPUser))
				{
					user = GetSPUserByADEntity(rootSite, entity);
					if (user == null)
					{
						isNew = true;
						user = (SPUser)CreateItemUser(rootSite, entity.Name);
					}
				}
				else
				{
					user = (SPUser)entity;
				}

				// Only new users are registered as root-site entities. A user found by
				// GetSPUserByADEntity is already there.
				if (isNew)
					AddItemSecurityEntity(rootSite, user);

				if (item is SPS2003BaseList)
				{
					// setting permissions directly on a list
					AccessControlList acl = this[item];

					if (acl == null)
						throw new DEUnexpectedException();

					if (acl.Contains(user))
					{
						// if we are not replacing the permissions, simply return the existing entry
						if (!replaceExisting)
							return acl[user].First();

						// if the user is already in the acl remove the specific entry to re-add it
						acl.RemoveEntry(acl.GetAccessControlEntry(user));
					}

					// The new entry starts with a single zeroed mask, which grants nothing until
					// the caller sets bits.
					entry = acl.AddEntry(user, new ulong[1]);

					// in SharePoint is does happen that a user is added directly to the ACL list without
					// being a member of any role, and this cause a total mess to SharePoint.
					// think of it as a structural corrupted list/aclentry/user.

					// to solve this situation, we must remember to add this user (unless if he is a member of 
					// any role) to at least the reader role upon linking him in the alist's acl.
					foreach (var role in (List<SPRole>)(GetSiteSPRoles(aclSite)))
					{
						if (role.Type == SPRoleType.Reader)
						{
							if (role.Contains(user))
								break;

							role.AddEntity(user);
							break;
						}
					}

				}
			}
			else if (entity is SPRole)
			{
				//setting permissions to mem site roles (force Web only)
				AccessControlList acl = this[item];

				if (acl == null)
					throw new NullReferenceException("acl");

				// A site's permissions come from its roles, so the role must already be in the
				// site ACL. Adding it here is not allowed and throws.
				if (item is SPS2003Site)
				{
					// On Web permissios are calculated from role, no need to add the site role to the acl (forbidden)
					if (!acl.Contains(entity))
						throw new DEUnexpectedException();
				}
				else if (item is SPS2003BaseList)
				{
					if (!acl.Contains(entity))
						acl.AddEntry(entity, new ulong[1]);
				}

				// For a site that is neither a Site nor a BaseList, First throws if the role has
				// no entry.
				entry = acl[entity].First();
			}
			else if (entity is SPGroup)
			{
				//setting permissions to cross site group
				AccessControlList acl = this[item];

				if (acl == null)
					throw new NullReferenceException("acl");

				// Cross site groups can only get permissions on lists, never directly on sites.
				if (!(item is SPS2003BaseList))
					throw new DEUnexpectedException("cross site group can be added to a list's ACL only");

				// can show multiple role bindings to user and the user groups, but not cross site groups (not on sp server)
				if (!acl.Contains(entity))
				{
					entry = acl.AddEntry(entity, new ulong[1]);
				}
				else
				{
					entry = acl[entity].First();
				}
			}

			return entry;
		}

		#endregion

		#region HasSecurityDefinitions

		public override bool HasSecurityDefinitions(InfoItem item)
		{
			// no permissions on portal (security on web only)

			bool result;

			// Areas (the portal) and workspace lists under an area have no definitions of their
			// own. List templates never have any.
			if (item is SPS2003Area)
			{
				result = false;
			}
			else if (item is SPS2003Site)
			{
				result = true;
			}
			else if (item is SPS2003BaseList)
			{
				if (item is SPS2003ListTemplate)
					result = false;
				else
					result = ((SPS2003Site)item.Parent is SPS2003Area) ? false : true; // workspaces do not have permissions
			}
			else
			{
				result = false;
			}

			return result;
		}

		#endregion

		#region GetSecurityDeployOptions

		public override SecurityDeployOptions GetSecurityDeployOptions(InfoItem targetItem)
		{
			if (!HasSecurityDefinitions(targetItem))
				return SecurityDeployOptions.None;

			// Only sites hold security here: a site takes the security of the whole source
			// hierarchy deployed into its scope. Lists with definitions get no deploy options.
			if (targetItem is SPS2003Site)
				return SecurityDeployOptions.CompositeHierarchy;

			return SecurityDeployOptions.None;
		}

		#endregion

		#region AssignSecurityOptions

		protected override void AssignSecurityOptions(InfoItem targetItem, InfoItemCollection sourceItems, 
			AceOptionsCollection acesColl, PermissionMapping mapping, bool reportMode, Report report, bool isFirst)
		{
			if (targetItem == null) 
				throw new ArgumentNullException("targetItem");

			if (acesColl == null) 
				throw new ArgumentNullException("targetItem");

			if (!HasSecurityDefinitions(targetItem))
				throw new DEUnexpectedException();

			if (targetItem is SPS2003Site)
			{
				foreach (AceDeployOptions ace in acesColl)
				{
					// Each ACE is applied on its own, so one target can pick up several mapped
					// source entries in turn.
					AssignSecurityToSite((SPS2003Site)(targetItem), sourceItems, ace, mapping, reportMode, report, isFirst);
				}
			}
			else if (targetItem is SPS2003BaseList)
			{
				foreach (AceDeployOptions ace in acesColl)
				{
					AssignSecurityToList((SPS2003BaseList)(targetItem), sourceItems, ace, mapping, reportMode, report, isFirst);
				}
			}
		}

		private void AssignSecurityToSite(SPS2003Site site, InfoItemCollection sourceItems, AceDeployOptions ace,
			PermissionMapping mapping, bool reportMode, Report report, bool isFirst)
		{
			SPS2003Site orgSite = site;
			// In report mode inheritance is not broken. The check instead reads the ancestor that
			// would be used, so nothing changes during a preview.
			if (this[site] == null && mapping.BreakInheritance)
			{
				if (!reportMode)
				{
					new BreakSecurityInheritanceCommand(site).Execute();
				}
				else
				{
					// site's inheriting (unless c&p of folder)
					site = GetNonInheritingAncestorSite(site);
				}
			}
			else
			{
				site = GetNonInheritingAncestorSite(site);
			}

			SPUser spUser = null;

			Type permissionItemType = GetPermissionsItemType(site);

			if (!reportMode)
			{
				// Adding the ACL entry also makes sure a SharePoint user exists on the root site,
				// so the lookup that follows finds it.
				AddAclEntry(site, ace.Entity, true);

				SecurityEntity entity = null;
				if (ace.Entity is SPUser)
					entity = ((SPUser)(ace.Entity)).AdEntity as SecurityEntity;
				else if (ace.Entity is IADSecurityEntity)
					entity = ace.Entity as SecurityEntity;

				// If ace.Entity is neither an SPUser nor an AD entity, entity stays null and the
				// lookup is expected to fail and throw.
				spUser = GetSPUserByADEntity((SPS2003Site)site.GetRootSite(), entity);
				if (spUser == null)
					throw new DEUnexpectedException();

				// if site does not have permissions
				if (this[site] == null)
					throw new DEUnexpectedException();
			}

			// add user to required groups
			bool hasDummyGroup = false;
			foreach (Group group in ace.Groups)
			{
				Group targetGroup = group;

				// portal uses default roles
				if (targetGroup is SPRole)
				{
					var spRole = (SPRole)(group);


					// [API] SPWeb.SiteGroups does not return the roles defined in SPWeb.Roles (reader, contributor..)
					// also these roles do not appear in the site permissions administration page (also on MOSS)
					// adding them to sg on SharePoint causes a structural exception that makes the site dead
					if ((spRole.Type == SPRoleType.Reader))
					{
						continue;
					}
				}
				else if (targetGroup is SPGroup && spUser != null && spUser.AdEntity is ADGroup)
				{
					// Address exception: 
					// SPException: The user you are attempting to add does not exist as an authenticated user in this Web application. 
					// User accounts are added to the site by the act of granting permissions on Web pages to the user. 
					// To add a user to the site, grant the user permissions on the Permissions page.
					continue;
				}

				// try to match the group by name
				if (IsDummyGroup(targetGroup, permissionItemType))
				{
					hasDummyGroup = true;
					targetGroup = DummyGroupToGroup(targetGroup, site);
				}
				else
				{
					targetGroup = (Group)GetItemSecurityEntityByName(site, targetGroup.Name);
				}


				// modify the group only if the user is not in it
				if (!targetGroup.Contains(spUser))
				{
					if (reportMode)
					{
						if (report != null)
						{
							var srcRoles = GetBestMatchRoles(ace.SourceAllowMask, mapping.SourceSecurity.InfoStore, sourceItems);
							((SecurityDeployReport)report).AddEntityToGroup(orgSite, targetGroup, ace.Entity,
								(srcRoles == null || srcRoles.Count == 0) ? null : GetCorrectBestRole(srcRoles, ace.RoleName));

						}
					}
					else
					{
						// The member list is copied and extended, not changed in place. The
						// command then replaces the membership as a whole.
						var members = new SecurityEntityCollection(targetGroup.Members);
						members.Add(spUser);
						new ModifyItemGroupCommand(site, targetGroup, members).Execute();
					}
				}

			}

			// if there is a dummy group, map it to actual (just in case the 
			// others were set in a situation that an actual group exists)
			if (hasDummyGroup && !reportMode)
			{
				var entriesToAdd = new List<PermissionMappingEntry>();
				var entriesToRemove = new List<PermissionMappingEntry>();

				// create a dictionary of the source security roles and the double mapping
				// of range and source group(s).
				var roleToGroup = new Dictionary<SecurityRole, GroupCollection>();
				foreach (PermissionMappingEntry entry in mapping)
				{
					if (entry is RoleToGroupEntry)
					{
						if (!IsDummyGroup(((RoleToGroupEntry)entry).Group, permissionItemType))
						{
							GroupCollection grps;
							if (!roleToGroup.TryGetValue(entry.SourceRole, out grps))
							{
								grps = new GroupCollection();
								roleToGroup.Add(entry.SourceRole, grps);
							}
							grps.Add(((RoleToGroupEntry)entry).Group);
						}
					}
				}

				foreach (PermissionMappingEntry entry in mapping)
				{
					if (entry is RoleToPermissionsEntry)
						continue;

					if (entry.Type != permissionItemType)
						continue;

					if (!(entry is RoleToGroupEntry) || !(IsDummyGroup(((RoleToGroupEntry)entry).Group, permissionItemType)))
						continue;

					RoleToGroupEntry roleToGroupEntry = entry as RoleToGroupEntry;
					Group group = DummyGroupToGroup(roleToGroupEntry.Group, site);
					if (roleToGroup.ContainsKey(roleToGroupEntry.SourceRole) && roleToGroup[roleToGroupEntry.SourceRole].Contains(group))
						continue;
					entriesToAdd.Add(new RoleToGroupEntry(entry.SourceItemUrl, roleToGroupEntry.SourceRole, group, permissionItemType));
					entriesToRemove.Add(entry);
				}

				// Entries are removed and added after the loop. Changing the mapping while it is
				// being enumerated would break the foreach.
				foreach (PermissionMappingEntry entry in entriesToRemove)
				{
					mapping.Remove(entry);
				}

				mapping.AddRange(entriesToAdd);
			}
		}

		private void AssignSecurityToList(SPS2003BaseList list, InfoItemCollection sourceItems, AceDeployOptions ace,
			PermissionMapping mapping, bool reportMode, Report report, bool isFirst)
		{
			Type permissionItemType = GetPermissionsItemType(list);

			SPS2003Site site = list.GetParentSite();

			SPS2003Site orgSite = site;
			SPS2003Site rootSite = (SPS2003Site)site.GetRootSite();

			// Inheritance is checked on the list's parent site, not on the list itself.
			if (this[site] == null && mapping.BreakInheritance)
			{
				if (!reportMode)
				{
					new BreakSecurityInheritanceCommand(site).Execute();
				}
				else
				{
					// site's inheriting
					site = GetNonInheritingAncestorSite(list);
				}
			}
			else
			{
				site = GetNonInheritingAncestorSite(list);
			}

			SPUser spUser;
			if (ace.Entity is SPUser)
			{
				spUser = ace.Entity as SPUser;
			}
			else
			{
				// An AD entity without a site user gets one through an ACL entry on the site. In
				// report mode it stays null.
				spUser = GetSPUserByADEntity(rootSite, ace.Entity);
				if (spUser == null && !reportMode)
				{
					AddAclEntry(site, ace.Entity, true);
					spUser = GetSPUserByADEntity(rootSite, ace.Entity);
				}
			}

			// add user to required groups
			bool hasDummyGroup = false;
			foreach (Group group in ace.Groups)
			{
				Group targetGroup = group;

				// portal uses default roles
				if (targetGroup is SPRole)
				{
					var spRole = (SPRole)group;

					// [API] SPWeb.SiteGroups does not return the roles defined in SPWeb.Roles (reader, contributor..)
					// also these roles do not appear in the site permissions administration page (also on MOSS)
					// adding them to sg on SharePoint causes a structural exception that makes the site dead
					if (spRole.Type == SPRoleType.Reader)
					{
						continue;
					}
				}
				else if (targetGroup is SPGroup && spUser != null && spUser.AdEntity is ADGroup)
				{
					// Address exception: 
					// SPException: The user you are attempting to add does not exist as an authenticated user in this Web application. 
					// User accounts are added to the site by the act of granting permissions on Web pages to the user. 
					// To add a user to the site, grant the user permissions on the Permissions page.
					continue;
				}

				// try to match the group by name
				if (IsDummyGroup(targetGroup, permissionItemType))
				{
					hasDummyGroup = true;
					targetGroup = DummyGroupToGroup(targetGroup, site);
				}
				else
				{
					targetGroup = (Group)GetItemSecurityEntityByName(site, targetGroup.Name);
				}

				// The resolved group has to be registered on the site that actually owns the
				// security.
				if (GetItemSecurityEntity(site, targetGroup) == null)
					throw new DEUnexpectedException("Target group does not belong to the site");

				// modify the group only if the user is not in it
				if (!targetGroup.Contains(spUser))
				{
					if (reportMode)
					{
						if (report != null)
						{
							var srcRoles = GetBestMatchRoles(ace.SourceAllowMask, mapping.SourceSecurity.InfoStore, sourceItems);
							((SecurityDeployReport)report).AddEntityToGroup(orgSite, targetGroup, ace.Entity,
								(srcRoles == null || srcRoles.Count == 0) ? null : GetCorrectBestRole(srcRoles, ace.RoleName));

						}
					}
					else
					{
						var members = new SecurityEntityCollection(targetGroup.Members);
						members.Add(spUser);
						new ModifyItemGroupCommand(site, targetGroup, members).Execute();
					}
				}
			}

			// if there is a dummy group, map it to actual (just in case the 
			// others were set in a situation that an actual group exists)
			if (hasDummyGroup && !reportMode)
			{
				var entriesToAdd = new List<PermissionMappingEntry>();
				var entriesToRemove = new List<PermissionMappingEntry>();

				// Unlike the site variant, this branch does not check for existing real mappings,
				// so duplicate role-to-group entries are possible.
				foreach (PermissionMappingEntry entry in mapping)
				{
					if (entry is RoleToPermissionsEntry)
						continue;

					if (entry.Type != permissionItemType)
						continue;

					if (!(entry is RoleToGroupEntry) || !(IsDummyGroup(((RoleToGroupEntry)entry).Group, permissionItemType)))
						continue;

					RoleToGroupEntry roleToGroupEntry = entry as RoleToGroupEntry;
					entriesToRemove.Add(entry);
					entriesToAdd.Add(new RoleToGroupEntry(entry.SourceItemUrl, roleToGroupEntry.SourceRole,
						DummyGroupToGroup(roleToGroupEntry.Group, site), permissionItemType));
				}

				foreach (PermissionMappingEntry entry in entriesToRemove)
				{
					mapping.Remove(entry);
				}

				mapping.AddRange(entriesToAdd);
			}
		}

		#endregion

		#region GetSPRoleID

		public override int GetSPRoleID(Type context, SPRole role)
		{
			// Default roles get fixed negative ids by context. Any other role keeps its own Id.
			if (context == typeof(SPS2003Wss))
			{
				if (role == SPS2003WSSPermissionRepository.SiteAdministrator) return -1;
				if (role == SPS2003WSSPermissionRepository.SiteWebDesigner) return -2;
				if (role == SPS2003WSSPermissionRepository.SiteContributor) return -3;
				if (role == SPS2003WSSPermissionRepository.SiteReader) return -4;
				if (role == SPS2003WSSPermissionRepository.SiteGuest) return -5;
			}
			else if (context == typeof(SPS2003Area))
			{
				if (role == SPS2003PortalPermissionRepository.AreaAdministrator) return -1;
				if (role == SPS2003PortalPermissionRepository.AreaWebDesigner) return -2;
				if (role == SPS2003PortalPermissionRepository.AreaContributor) return -3;
				if (role == SPS2003PortalPermissionRepository.AreaReader) return -4;
				if (role == SPS2003PortalPermissionRepository.AreaGuest) return -5;
				if (role == SPS2003PortalPermissionRepository.AreaContentManager) return -6;
				if (role == SPS2003PortalPermissionRepository.AreaMember) return -7;
			}

			return role.Id;
		}

		#endregion

		#region GetDummyGroups

		public override GroupCollection GetDummyGroups(Type context)
		{
			if (context == typeof(SPS2003Wss))
			{
				// The collections are built lazily once and cached for each context.
				if (_dummyWssGroups == null)
				{
					_dummyWssGroups = new GroupCollection(5);
					_dummyWssGroups.Add(SPS2003WSSPermissionRepository.SiteAdministrator);
					_dummyWssGroups.Add(SPS2003WSSPermissionRepository.SiteWebDesigner);
					_dummyWssGroups.Add(SPS2003WSSPermissionRepository.SiteContributor);
					_dummyWssGroups.Add(SPS2003WSSPermissionRepository.SiteReader);
					_dummyWssGroups.Add(SPS2003WSSPermissionRepository.SiteGuest);
				}
				return _dummyWssGroups;
			}

			if (context == typeof(SPS2003Area))
			{
				if (_dummyAreaGroups == null)
				{
					_dummyAreaGroups = new GroupCollection(7);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaAdministrator);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaWebDesigner);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaContributor);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaReader);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaGuest);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaContentManager);
					_dummyAreaGroups.Add(SPS2003PortalPermissionRepository.AreaMember);
				}
				return _dummyAreaGroups;
			}

			// Only site and area contexts have dummy groups. Any other type throws.
			throw new DEUnexpectedException("dummyGroups");
		}

		#endregion

		#region RemoveOldOwnerFromSiteGroups

		public override void RemoveOldOwnerFromSiteGroups(InfoItem item, SecurityEntity entity)
		{
			if (entity == null || !(item is SPS2003RootWss))
				return;

			// internal use only (calling removeSecurityEntities after move.
			SecurityEntityCollection siteEntities;
			if (!_itemToSecurityEntities.TryGetValue(item, out siteEntities))
				return;

			// Iterating a copy lets role membership change while the loop runs. The entity is
			// dropped from the site entities once for each group role that contained it.
			foreach (SPRole role in new SPRoleCollection(siteEntities.GetOfType<SPRole>()))
			{
				if (role.Type == SPRoleType.Group)
				{
					if (((List<SecurityEntity>)role.Members).Contains(entity))
					{
						role.RemoveEntity(entity);
						siteEntities.Remove(entity);
					}
				}
			}
		}

		#endregion

		#region AddNewOwnerToSiteGroups

		public override void AddNewOwnerToSiteGroups(InfoItem item, SecurityEntity entity)
		{
			if (entity == null || !(item is SPS2003RootWss))
				return;

			// internal use only (calling removeSecurityEntities after move.
			SecurityEntityCollection siteEntities;
			if (!_itemToSecurityEntities.TryGetValue(item, out siteEntities))
				return;

			foreach (SPRole role in new SPRoleCollection(siteEntities.GetOfType<SPRole>()))
			{
				if (role.Type == SPRoleType.Group)
				{
					if (!((List<SecurityEntity>)role.Members).Contains(entity))
					{
						role.AddEntity(entity);
					}
				}
			}
		}

		#endregion

		#region GetSupportedEntityTypes

		public override Type[] GetSupportedEntityTypes(InfoItem item, bool forAcl)
		{
			// Root sites accept only roles on their ACLs, but they also hold users and cross site
			// groups as entities. Subsites hold only roles.
			if (item is SPS2003RootWss || item is SPS2003HomeArea)
				return forAcl
					? new[] { typeof(SPRole) }
					: new[] { typeof(SPUser), typeof(SPRole), typeof(SPGroup) };

			if (item is SPS2003Site)
				return new[] { typeof(SPRole) };

			return Talnelio.Common.Collection.EmptyArray<Type>.Instance;
		}

		#endregion

		#region GetGroupPotentialOwners

		public override SecurityEntityCollection GetGroupPotentialOwners(InfoItem item, Type groupType)
		{
			if (!IsEntityTypeSupportOwner(groupType))
			{
				throw new DEUnexpectedException("groupType");
			}

			if (groupType == typeof(SPGroup))
			{
				var rootItem = item;
				// The root-site requirement is waived for MOSS portal stores. The entities are
				// always read from the item that is passed in.
				if (InfoStore.InfoStoreType != InfoStoreType.SPS2007 && !(item is SPS2003RootWss))
					throw new DEUnexpectedException("item");

				var siteSecurityEntities = GetItemSecurityEntities(rootItem);
				var result = new SecurityEntityCollection(siteSecurityEntities.Count);
				foreach (var entity in siteSecurityEntities)
				{
					if (entity is SPUser || entity is SPGroup)
					{
						result.Add(entity);
					}
				}

				return result;
			}

			// Group types that support owners but are not SPGroup return null, not an empty
			// collection.
			return null;
		}

		#endregion

		#endregion
	}
}
