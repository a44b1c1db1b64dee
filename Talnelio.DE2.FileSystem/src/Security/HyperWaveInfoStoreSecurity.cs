/*
 * Builds access control lists for file system items from a Rights attribute held in a .hmi file
 * beside each item, using six permission bits and six cumulative roles. SetSecurityInfo splits
 * that attribute into pairs of a permission letter and an entity list, resolves user, group and
 * owner names to security entities, and ORs each letter's bit into a per-entity allow mask. The
 * resulting list is stored for the item unless it matches the parent's.
 * InitializeSecurityPermissions may run only while the base class is initializing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.FileSystem.Security
{
	public class HyperWaveInfoStoreSecurity : FileSystemInfoStoreSecurity
	{
		public HyperWaveInfoStoreSecurity(FileSystemInfoStore infoStore) : base(infoStore)
		{
		}

		#region permissions
		/// <summary>
		/// Each permission takes the HmiAccessType member name as its key and the flag bit as its
		/// value, so the six values 1 to 32 can be ORed into one mask.
		/// </summary>
		public readonly SecurityPermission PermissionReadAccess = new SecurityPermission(
			HmiAccessType.READ_ACCESS.ToString(),"Read Access", (ulong) HmiAccessType.READ_ACCESS);

		public readonly SecurityPermission PermissionWriteAccess = new SecurityPermission(
			 HmiAccessType.WRITE_ACCESS.ToString(),"Write Access", (ulong) HmiAccessType.WRITE_ACCESS);

		public readonly SecurityPermission PermissionUnlinkAccess = new SecurityPermission(
			 HmiAccessType.UNLINK_ACCESS.ToString(),"Unlink Access", (ulong) HmiAccessType.UNLINK_ACCESS);

		public readonly SecurityPermission PermissionAdministrateAccess = new SecurityPermission(
			 HmiAccessType.ADMINISTRATE_ACCESS.ToString(), "Administrate Access", (ulong) HmiAccessType.ADMINISTRATE_ACCESS);

		public readonly SecurityPermission PermissionTakeOwnershipAccess = new SecurityPermission(
			 HmiAccessType.TAKE_OWNERSHIP_ACCESS.ToString(), "Take Ownership Access", (ulong) HmiAccessType.TAKE_OWNERSHIP_ACCESS);

		public readonly SecurityPermission PermissionInheritanceAccess = new SecurityPermission(
			 HmiAccessType.INHERITANCE_ACCESS_RIGHTS_TO_THE_OBJECT_CHILDREN.ToString(), "Inheritance Access To The Object's Children", (ulong) HmiAccessType.INHERITANCE_ACCESS_RIGHTS_TO_THE_OBJECT_CHILDREN);
		#endregion

		protected override void InitializeSecurityPermissions()
		{
			// Permissions may only be registered while the base is initializing; a call at any
			// other time throws.
			if (!_isInitializing)
			{
				throw new DEUnexpectedException("initializing");
			}

			// InfoItem
			SecurityPermissionCollection spc = new SecurityPermissionCollection();
			spc.AddRange(new SecurityPermission[]
				{
					PermissionReadAccess,
					PermissionWriteAccess,
					PermissionUnlinkAccess,
					PermissionAdministrateAccess,
					PermissionTakeOwnershipAccess,
					PermissionInheritanceAccess,
				});
			_itemTypeToPermissions[typeof(InfoItem)] = spc;
		}

		protected override void InitializeSecurityRoles()
		{
			// Roles are cumulative, each adding one bit to the one before, from Read (mask 1) to
			// Inheritance (1+2+4+8+16+32 = 63), and all are marked inheritable. The collection is
			// typed for permissions, so roles go in as SecurityPermission and are read back as
			// SecurityRole.
			SecurityPermissionCollection spc = new SecurityPermissionCollection();

			// InfoItem
			SecurityRole reader = new SecurityRole("Read", "Has read-only access", true,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAccess
					});
			SecurityRole contributor = new SecurityRole("Write", "Has read/write access", true,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAccess,
						PermissionWriteAccess
					});
			SecurityRole designer = new SecurityRole("Unlink", "Has read/write/unlink access", true,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAccess,
						PermissionWriteAccess,
						PermissionUnlinkAccess
					});
			SecurityRole owner = new SecurityRole("Administrate", "Has read/write/unlink/administrate access", true,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAccess,
						PermissionWriteAccess,
						PermissionUnlinkAccess,
						PermissionAdministrateAccess
					});
			SecurityRole owner2 = new SecurityRole("Take Ownership", "Has read/write/unlink/administrate/take-ownership access", true,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAccess,
						PermissionWriteAccess,
						PermissionUnlinkAccess,
						PermissionAdministrateAccess,
						PermissionTakeOwnershipAccess
					});
			SecurityRole owner3 = new SecurityRole("Inheritance", "Has read/write/unlink/administrate/take-ownership/inheritance access", true,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAccess,
						PermissionWriteAccess,
						PermissionUnlinkAccess,
						PermissionAdministrateAccess,
						PermissionTakeOwnershipAccess,
						PermissionInheritanceAccess
					});

			spc.AddRange(new SecurityPermission[] { reader, contributor, designer, owner, owner2, owner3 });
			foreach (SecurityRole r in spc)
			{
				AddRole(typeof(InfoItem), r);
			}
		}

		public override InfoStoreSecurityVisualManager CreateVisualManager()
		{
			return new FileSystemInfoStoreSecurityVisualManager(this);
		}
		#region AcEntry class

		/// <summary>
		/// Gathers one entity's allow and deny bits while a Rights string is parsed; the masks are
		/// one-element arrays, the shape AddEntry takes.
		/// </summary>
		private class AcEntry
		{
			public readonly SecurityEntity Entity;

			public ulong[] AllowMask;
			public ulong[] DenyMask;

			public AcEntry(SecurityEntity entity)
			{
				Entity = entity;
			}
		}

		#endregion

		#region Entity class
		private enum EntityType
		{
			User, Group
		}
		#endregion


		/// <summary>
		/// Runs at most once per item, because an item that already has a list throws. Any failure
		/// inside, such as a pair with no part after the split or an unknown letter reaching
		/// CreateACEForEntity as null, is caught and logged, and the item then gets no list.
		/// </summary>
		internal void SetSecurityInfo(InfoItem item)
		{
			if (base[item] != null)
			{
				throw new DEUnexpectedException();
			}

			try
			{
				AccessControlList acl = new AccessControlList(item);
				Dictionary<SecurityEntity, AcEntry> entityToAce = new Dictionary<SecurityEntity, AcEntry>();

				var rights = GetItemRightsProperty(item.Url.Trim());

				// A missing .hmi file or Rights attribute leaves the item without a list of its
				// own.
				if(String.IsNullOrEmpty(rights))
					return;

				var permissions = rights.Split(StringSplits.SemiColon);

				foreach (var permissionpair in permissions)
				{
					var permAndGroup = permissionpair.Split(StringSplits.Colon);
					var permName = permAndGroup[0];
					var permWithGroups = permAndGroup[1];
					// Every name found for this letter gets the letter's bit, so a name listed
					// under R and W ends with 1 | 2 = 3.
					var allUsersNames = GetAllUsersNames(item, permWithGroups);
					var allGroupsNames = GetAllGroupsNames(permWithGroups);
					var foundpermission = GetPermissionByPermissionName(permName);
					foreach (string userName in allUsersNames)
					{
						CreateACEForEntity(userName, foundpermission, entityToAce, EntityType.User);
					}

					foreach (string groupName in allGroupsNames)
					{
						CreateACEForEntity(groupName, foundpermission, entityToAce, EntityType.Group);
					}
				}

				// Explicit entries replace inheritance unless the list turns out below to match
				// the parent's.
				acl.InheritFromParent = false;

				foreach (KeyValuePair<SecurityEntity, AcEntry> kvp in entityToAce)
				{
					AcEntry entry = kvp.Value;
					acl.AddEntry(entry.Entity, entry.AllowMask, entry.DenyMask);
				}

				if (acl.Count > 0)
				{
					if (item.Parent != null)
					{
						AccessControlList parentAcl = base[(InfoItem)item.Parent];
						// A list similar to the parent's is marked inherited and dropped instead
						// of stored; a root item, or one whose parent has no list, keeps its own.
						if (parentAcl != null && acl.IsSimilar(parentAcl))
						{
							acl.InheritFromParent = true;
							return;
						}
					}

					base[item] = acl;
				}
			}
			catch (Exception x)
			{
				Log.WriteLine(LogLevel.ERROR, this, "Failed to set security for item {0}", item.Url, x);
			}
		}

		/// <summary>
		/// Collects names from entries that start with g: the letter and the one character after it
		/// are skipped, the rest is split on spaces, and empty or repeated names are dropped.
		/// Entries that start with u, and all other entries, are ignored here.
		/// </summary>
		static IEnumerable<string> GetAllGroupsNames(string entitiesWithPermission)
		{
			var namesList = new List<string>();
			var strings = entitiesWithPermission.Split(StringSplits.Comma);
			foreach (var item in strings)
			{
				var trimmeditem = item.Trim();
				if (trimmeditem.StartsWith("u") || trimmeditem.StartsWith("g"))
				{
					if (trimmeditem.StartsWith("g") && trimmeditem.Length > 1)
					{
						trimmeditem = trimmeditem.Substring(2);

						foreach (var username in trimmeditem.Split(StringSplits.Space))
						{
							if (!String.IsNullOrEmpty(username) && !namesList.Contains(username))
								namesList.Add(username);
						}
					}
				}
			}
			return namesList;
		}

		/// <summary>
		/// Entries that start with u are parsed the same way as g entries in GetAllGroupsNames; any
		/// other entry, including an empty one left by a trailing comma, stands for the item's
		/// author, who is added when Author is set.
		/// </summary>
		IEnumerable<string> GetAllUsersNames(InfoItem item, string entitiesWithPermission)
		{
			var namesList = new List<string>();
			var strings = entitiesWithPermission.Split(StringSplits.Comma);
			foreach (var entry in strings)
			{
				var trimmeditem = entry.Trim();
				if (!trimmeditem.StartsWith("u") && !trimmeditem.StartsWith("g"))
				{
					trimmeditem = GetItemOwnerName(item);
					if(!String.IsNullOrEmpty(trimmeditem))
						namesList.Add(trimmeditem);
				}
				else if (trimmeditem.StartsWith("u") && trimmeditem.Length > 1)
				{
					trimmeditem = trimmeditem.Substring(2);

					foreach (var username in trimmeditem.Split(StringSplits.Space))
					{
						if (!String.IsNullOrEmpty(username) && !namesList.Contains(username))
							namesList.Add(username);
					}
				}
			}
			return namesList;
		}

		static string GetItemOwnerName(InfoItem item)
		{
			var owner = string.Empty;
			if (item.Properties["Author"] != null)
			{
				owner = item.Properties["Author"].ToString();
			}
			return owner;
		}

		/// <summary>
		/// Looks the name up as a uid and, if it is unknown, registers a new ADGroup or ADUser that
		/// uses the name as both name and uid; the entity AddEntity returns becomes the dictionary
		/// key.
		/// </summary>
		private void CreateACEForEntity(string securityEntityName, SecurityPermission realPermission, IDictionary<SecurityEntity, AcEntry> entityToAce, EntityType entityType)
		{
			var entity = GetEntityByUid(securityEntityName);
			if (entity == null)
			{
				string name = securityEntityName;

				string uid = securityEntityName;

				if (entityType == EntityType.Group)
				{
					entity = new ADGroup(name, name, "", uid, "");
				}
				else
				{
					entity = new ADUser(name, name, uid, "");
				}
				entity = AddEntity(entity);
			}

			AcEntry ace;
			if (!entityToAce.TryGetValue(entity, out ace) || ace == null)
			{
				ace = new AcEntry(entity);
				entityToAce.Add(entity, ace);

				// The first sighting starts the allow mask at this bit and the deny mask at zero;
				// later sightings only OR in more allow bits, so the deny mask stays zero.
				ace.AllowMask = new[] {realPermission.Value[0]};
				ace.DenyMask = new ulong[1];
			}
			else
			{
				ace.AllowMask[0] |= realPermission.Value[0];
			}
		}

		private SecurityPermission GetPermissionByPermissionName(string permissionName)
		{
			permissionName = permissionName.Trim();
			switch (permissionName)
			{
				case "R":
					return PermissionReadAccess;
				case "W":
					return PermissionWriteAccess;
				case "U":
					return PermissionUnlinkAccess;
				case "A":
					return PermissionAdministrateAccess;
				case "T":
					return PermissionTakeOwnershipAccess;
				case "I":
					return PermissionInheritanceAccess;
				default:
					return null;
			}
		}

		/// <summary>
		/// Reads Rights from the path plus .hmi, e.g. report.txt is read from report.txt.hmi; a
		/// missing file or key yields an empty string.
		/// </summary>
		private static string GetItemRightsProperty(string filename)
		{
			string rights = string.Empty;
			string hmifilename = filename + ".hmi";
			if (!System.IO.File.Exists(hmifilename))
			{
				return rights;
			}

			IDictionary metaInfo = HmiFileHandler.GetFileAttributes(hmifilename, false, false);
			if (!metaInfo.Contains("Rights"))
			{
				return rights;
			}
			rights = metaInfo["Rights"].ToString();
			return rights;
		}

		/// <summary>
		/// Non-empty additionalData throws; email is not passed on to the new ADUser.
		/// </summary>
		public override User CreateUser(string name, string displayName, string uid, string email, ArrayList additionalData)
		{
			if (additionalData != null && additionalData.Count > 0)
			{
				throw new DEUnexpectedException("additionalData");
			}
			return new ADUser(displayName, name, uid);
		}

		public override Group CreateGroup(string name, string displayName, string description, string uid, ArrayList additionalData)
		{
			if (additionalData != null && additionalData.Count > 0)
			{
				throw new DEUnexpectedException("additionalData");
			}
			return new ADGroup(displayName, name, description, uid);
		}

		/// <summary>
		/// Reports definitions for every item, whether or not it has a .hmi file.
		/// </summary>
		public override bool HasSecurityDefinitions(InfoItem item)
		{
			return true;
		}
	}
}
