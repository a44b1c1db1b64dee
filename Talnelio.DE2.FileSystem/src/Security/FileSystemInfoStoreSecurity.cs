/*
 * Keeps security for file-system items as Win32 file access bits, and builds each item's ACL from
 * the NTFS DACL on disk. The permission fields are the building blocks.
 * InitializeSecurityPermissions registers them all for InfoItem, and InitializeSecurityRoles
 * combines them into four roles. SetSecurityInfo reads one item's DACL and merges its entries per
 * security entity into allow and deny masks. It then stores the result through the base class
 * indexer, which acts as the per-item ACL table shared with the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common;
using Talnelio.Common.Win32Security;
using Talnelio.Common.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.FileSystem.Security
{
	/// <summary>
	/// Security for plain file shares: each item's ACL is read from the NTFS DACL, and permission
	/// values are the Win32 file access bits.
	/// </summary>
	public class FileSystemInfoStoreSecurity : InfoStoreSecurity
	{
		/// <summary>
		/// The meaning of the three base flags is defined by InfoStoreSecurity.
		/// </summary>
		public FileSystemInfoStoreSecurity(FileSystemInfoStore infoStore) : base(infoStore,true,false,true)
		{
		}

		#region permissions
		/// <summary>
		/// Each permission's name is the enum member's name, and its value is that single access
		/// bit widened to ulong. C# runs field initializers before the base constructor, so these
		/// instances already exist when any code in the base constructor runs.
		/// </summary>
		public readonly SecurityPermission PermissionReadData = new SecurityPermission(
			FileAccessType.FILE_READ_DATA.ToString(),
			"Read Data", (ulong) FileAccessType.FILE_READ_DATA);

		public readonly SecurityPermission PermissionWriteData = new SecurityPermission(
			FileAccessType.FILE_WRITE_DATA.ToString(),
			"Write Data", (ulong) FileAccessType.FILE_WRITE_DATA);

		public readonly SecurityPermission PermissionAppendData = new SecurityPermission(
			FileAccessType.FILE_APPEND_DATA.ToString(),
			"Append Data", (ulong) FileAccessType.FILE_APPEND_DATA);

		public readonly SecurityPermission PermissionReadEx = new SecurityPermission(
			FileAccessType.FILE_READ_EA.ToString(),
			"Read Extended Attributes", (ulong) FileAccessType.FILE_READ_EA);

		public readonly SecurityPermission PermissionWriteEx = new SecurityPermission(
			FileAccessType.FILE_WRITE_EA.ToString(),
			"Write Extended Attributes", (ulong) FileAccessType.FILE_WRITE_EA);

		public readonly SecurityPermission PermissionExecute = new SecurityPermission(
			FileAccessType.FILE_EXECUTE.ToString(),
			"Execute File", (ulong) FileAccessType.FILE_EXECUTE);

		public readonly SecurityPermission PermissionTraverse = new SecurityPermission(
			FileAccessType.FILE_TRAVERSE.ToString(),
			"Traverse File", (ulong) FileAccessType.FILE_TRAVERSE);

		public readonly SecurityPermission PermissionReadAttributes = new SecurityPermission(
			FileAccessType.FILE_READ_ATTRIBUTES.ToString(),
			"Read File Attributes", (ulong) FileAccessType.FILE_READ_ATTRIBUTES);

		public readonly SecurityPermission PermissionWriteAttributes = new SecurityPermission(
			FileAccessType.FILE_WRITE_ATTRIBUTES.ToString(),
			"Write File Attributes", (ulong) FileAccessType.FILE_WRITE_ATTRIBUTES);

		public readonly SecurityPermission PermissionDelete = new SecurityPermission(
			FileAccessType.DELETE.ToString(),
			"Delete", (ulong) FileAccessType.DELETE);

		public readonly SecurityPermission PermissionReadControl = new SecurityPermission(
			FileAccessType.READ_CONTROL.ToString(),
			"Read Control", (ulong) FileAccessType.READ_CONTROL);

		public readonly SecurityPermission PermissionChangePermissions = new SecurityPermission(
			FileAccessType.WRITE_DAC.ToString(),
			"Change Permissions", (ulong) FileAccessType.WRITE_DAC);

		public readonly SecurityPermission PermissionTakeOwnership = new SecurityPermission(
			FileAccessType.WRITE_OWNER.ToString(),
			"Take Ownership", (ulong) FileAccessType.WRITE_OWNER);

		public readonly SecurityPermission PermissionSynchronize = new SecurityPermission(
			FileAccessType.SYNCHRONIZE.ToString(),
			"Synchronize", (ulong) FileAccessType.SYNCHRONIZE);

		public readonly SecurityPermission PermissionAccessSystemSecurity = new SecurityPermission(
			FileAccessType.ACCESS_SYSTEM_SECURITY.ToString(),
			"Access System Security", (ulong) FileAccessType.ACCESS_SYSTEM_SECURITY);

		public readonly SecurityPermission PermissionMaximumAllowed = new SecurityPermission(
			FileAccessType.MAXIMUM_ALLOWED.ToString(),
			"Maximum Allowed", (ulong) FileAccessType.MAXIMUM_ALLOWED);
		#endregion

		/// <summary>
		/// Runs only during base initialization; called at any other time it throws.
		/// </summary>
		protected override void InitializeSecurityPermissions()
		{
			// _isInitializing is base class state. The guard keeps the InfoItem permission table
			// from being rebuilt after setup.
			if (!_isInitializing)
			{
				throw new DEUnexpectedException("initializing");
			}

			// InfoItem
			SecurityPermissionCollection fileSecurityPermissions = new SecurityPermissionCollection();
			// This list holds all sixteen permission fields, so the InfoItem set covers every
			// Win32 access bit defined above.
			fileSecurityPermissions.AddRange(new SecurityPermission[]
				{
					PermissionReadData,
					PermissionWriteData,
					PermissionAppendData,
					PermissionReadEx,
					PermissionWriteEx,
					PermissionExecute,
					PermissionTraverse,
					PermissionReadAttributes,
					PermissionWriteAttributes,
					PermissionDelete,
					PermissionReadControl,
					PermissionChangePermissions,
					PermissionTakeOwnership,
					PermissionSynchronize,
					PermissionAccessSystemSecurity,
					PermissionMaximumAllowed,
				});
			// Assigning by key replaces any collection already stored for typeof(InfoItem) rather
			// than adding to it.
			_itemTypeToPermissions[typeof(InfoItem)] = fileSecurityPermissions;
		}

		/// <summary>
		/// These roles are not inheritable, unlike the roles for the legacy server.
		/// </summary>
		protected override void InitializeSecurityRoles()
		{
			SecurityPermissionCollection spc = new SecurityPermissionCollection();

			// InfoItem
			SecurityRole reader = new SecurityRole("Reader", "Has read-only access to the Website.", false,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAttributes,
						PermissionReadData,
						PermissionReadEx,
						PermissionSynchronize
					});
			// Contributor is Reader plus append, delete, execute, read control, traverse, write
			// attributes, write data and write extended attributes.
			SecurityRole contributor = new SecurityRole("Contributor", "Can add content to existing document libraries and lists.", false,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAttributes,
						PermissionReadData,
						PermissionReadEx,
						PermissionAppendData,
						PermissionDelete,
						PermissionExecute,
						PermissionReadControl,
						PermissionTraverse,
						PermissionWriteAttributes,
						PermissionWriteData,
						PermissionWriteEx,
						PermissionSynchronize
					});
			// Web Designer is Contributor plus Change Permissions, so it can edit an item's DACL
			// but cannot take ownership.
			SecurityRole designer = new SecurityRole("Web Designer", "Can create lists and document libraries and customize pages in the Website.", false,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAttributes,
						PermissionReadData,
						PermissionReadEx,
						PermissionAppendData,
						PermissionDelete,
						PermissionExecute,
						PermissionReadControl,
						PermissionTraverse,
						PermissionWriteAttributes,
						PermissionWriteData,
						PermissionWriteEx,
						PermissionChangePermissions,
						PermissionSynchronize
					});
			// Administrator adds Access System Security, Maximum Allowed and Take Ownership to Web
			// Designer, so it holds all sixteen permissions.
			SecurityRole owner = new SecurityRole("Administrator", "Has full control of the Website.", false,	// inheritable
				new SecurityPermission[]
					{
						PermissionReadAttributes,
						PermissionReadData,
						PermissionReadEx,
						PermissionAppendData,
						PermissionDelete,
						PermissionExecute,
						PermissionReadControl,
						PermissionTraverse,
						PermissionWriteAttributes,
						PermissionWriteData,
						PermissionWriteEx,
						PermissionChangePermissions,
						PermissionSynchronize,
						PermissionAccessSystemSecurity,
						PermissionMaximumAllowed,
						PermissionTakeOwnership
					});
			// SecurityRole objects fit in a SecurityPermission array, so the collection serves
			// only to iterate them in this order. AddRole receives Reader first and Administrator
			// last.
			spc.AddRange(new SecurityPermission[] { reader, contributor, designer, owner });
			foreach (SecurityRole r in spc)
			{
				AddRole(typeof(InfoItem), r);
			}
		}

		#region AcEntry class

		/// <summary>
		/// Collects every DACL entry for one entity. Each mask array has a single element, which
		/// later entries for the same entity OR into.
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

		/// <summary>
		/// The visual manager is built around this instance, so it works on the same permissions,
		/// roles and ACL table.
		/// </summary>
		public override InfoStoreSecurityVisualManager CreateVisualManager()
		{
			return new FileSystemInfoStoreSecurityVisualManager(this);
		}


		/// <summary>
		/// Copies the item's DACL into an ACL. Explicit entries become entries, and any inherited
		/// entry only sets InheritFromParent. It throws if the item already has an ACL, and read
		/// failures are only logged.
		/// </summary>
		internal void SetSecurityInfo(InfoItem item)
		{
			// The base indexer returns the item's stored ACL, and a non-null value means the item
			// was already processed.
			if (base[item] != null)
			{
				throw new DEUnexpectedException();
			}

			try
			{
				AccessControlList acl = new AccessControlList(item);
				Hashtable entityToAce = new Hashtable();
				bool inheritFromParent = false, anyChanges = false;

				// Only the DACL is requested, since owner and audit data are not used. The using
				// block disposes the descriptor even when an entry fails to process.
				using (SecurityDescriptor sd = SecurityDescriptor.GetFileSecurity(item.Url.Trim(), SECURITY_INFORMATION.DACL_SECURITY_INFORMATION))
				{
					foreach (Ace ace in sd.Dacl)
					{
						// Root items have no parent to inherit from, so their inherited entries
						// are kept as explicit ones.
						if (!(item is IRootCompositeInfoItem) && (ace is AceAccess) && ((AceAccess) ace).IsInherited)
						{
							inheritFromParent = true;
						}
						else
						{
							// Marks that at least one explicit entry was seen, so the ACL is
							// stored even if no entity ends up with a merged entry.
							anyChanges = true;
							string sid = ace.Sid.SidString.Trim();
							// Entities are looked up by SID string, so repeated entries for one
							// account resolve to the same entity and merge into one AcEntry.
							SecurityEntity entity = GetEntityByUid(sid);
							if (entity == null)
							{
								string name = ace.Sid.CanonicalName;
								string uid = ace.Sid.SidString;
								Sid sidobject = ace.Sid;
								// Only group SID types become groups. Any other type, including an
								// unresolved one, becomes a user.
								switch (sidobject.NameUse)
								{
									case SID_NAME_USE.SidTypeDomainGroup:
									case SID_NAME_USE.SidTypeGroup:
									case SID_NAME_USE.SidTypeWellKnownGroup:
										entity = new ADGroup(name, name, "", uid, "");
										break;
									default:
										entity = new ADUser(name, name, uid, "");
										break;
								}
								// The instance that AddEntity returns is used from here on, so it
								// also becomes the Hashtable key below.
								entity = AddEntity(entity);
							}
							// Any type other than access-denied is treated as allow.
							bool isDeny = (ace.Type == AceType.ACCESS_DENIED_ACE_TYPE);

							// allow or deny
							AcEntry entry = (AcEntry) entityToAce[entity];
							// The first entry for an entity creates both masks, with 0 on the
							// unused side. Later entries OR into the matching side. For example,
							// allow 0x1, then allow 0x2, then deny 0x10000 give AllowMask 3 and
							// DenyMask 0x10000.
							if (entry == null)
							{
								entry = new AcEntry(entity);
								entityToAce.Add(entity, entry);

								if (isDeny)
								{
									entry.AllowMask = new ulong[] { 0 };
									// The (uint) cast keeps the 32-bit access mask from being
									// sign-extended when it is widened to ulong.
									entry.DenyMask = new ulong[] { (uint) ace.AccessType };
								}
								else
								{
									entry.AllowMask = new ulong[] { (uint) ace.AccessType };
									entry.DenyMask = new ulong[] { 0 };
								}
							}
							else
							{
								if (isDeny)
								{
									entry.DenyMask[0] |= (uint) ace.AccessType;
								}
								else
								{
									entry.AllowMask[0] |= (uint) ace.AccessType;
								}
							}
						}
					}
				}

				acl.InheritFromParent = inheritFromParent;

				// Hashtable enumeration order is not defined, so entries reach the ACL in no fixed
				// order.
				foreach (DictionaryEntry kvp in entityToAce)
				{
					AcEntry entry = (AcEntry) kvp.Value;
					acl.AddEntry(entry.Entity, entry.AllowMask, entry.DenyMask);
				}

				// A DACL with no entries still produces no ACL, because both flags stay false.
				if ((anyChanges) || (acl.Count > 0))
				{
					// Assignment is the last step, so any exception before it leaves the item with
					// no ACL.
					base[item] = acl;
				}
			}
			catch (Exception x)
			{
				// Catching here lets a caller that walks many items go on past one unreadable
				// path. The failure is visible only in the log.
				Log.WriteLine(LogLevel.ERROR, this, "Failed to set security for item {0}", item.Url, x);
			}
		}

		public override User CreateUser(string name, string displayName, string uid, string email, ArrayList additionalData)
		{
			// Null or empty extra data is accepted, and any content throws.
			if (additionalData != null && additionalData.Count > 0)
			{
				throw new DEUnexpectedException("additionalData");
			}
			// The display name goes first to the ADUser constructor, which is the reverse of this
			// method's parameter order.
			return new ADUser(displayName, name, uid);
		}

		public override Group CreateGroup(string name, string displayName, string description, string uid, ArrayList additionalData)
		{
			if (additionalData != null && additionalData.Count > 0)
			{
				throw new DEUnexpectedException("additionalData");
			}
			// As with users, displayName comes before name. The description is passed through
			// unchanged.
			return new ADGroup(displayName, name, description, uid);
		}

		public override bool HasSecurityDefinitions(InfoItem item)
		{
			// Reports true for every item, whether or not it has a stored ACL.
			return true;
		}
	}
}
