using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003.Security
{
	public class ManageSPS2007AccessControlListCommand : ManageAccessControlListCommand
	{
		#region Constructors

		public ManageSPS2007AccessControlListCommand() { }
		public ManageSPS2007AccessControlListCommand(InfoItem item)
			: base(item) { }
		public ManageSPS2007AccessControlListCommand(Dictionary<SecurityEntity, AceOptions> modifiedAcls, InfoItem item)
			: base(modifiedAcls, item) { }

		#endregion

		/// <summary>
		/// Applies each entity's role options to the item's own ACL: an entity added or changed in
		/// Edit Permissions gets the chosen set of roles; a removed one loses all its entries.
		/// </summary>
		protected override void ModifyAccessControlList()
		{
			_acl = _item.InfoStore.InfoStoreSecurity[_item];
			if (_acl == null)
			{
				// Only the item's own ACL is edited; an item without one fails here instead of
				// editing a parent's.
				throw new NullReferenceException("_acl");
			}
			//Iterate through security entities.
			foreach (KeyValuePair<SecurityEntity, AceOptions> kvp in _modifiedAclEntries)
			{
				SecurityEntity entity = kvp.Key;
				// Options must be AceRoleOptions; other option types give null and fail below.
				AceRoleOptions roleOptions = kvp.Value as AceRoleOptions;
				//Get entity's acl entries.
				List<AccessControlListEntry> entries = new List<AccessControlListEntry>(_acl[entity]);
				//Remove non match.
				if (roleOptions.Modification != ModificationType.Removed)
				{
					//Remove Roles that where removed.
					foreach (AccessControlListEntry entry in entries)
					{
						if (!roleOptions.Roles.Contains(entry.Role))
						{
							_acl.RemoveEntry(entry);
						}
					}
					//Add newly added.
					foreach (SecurityRole role in roleOptions.Roles)
					{
						// Roles the entity already holds are not added a second time.
						if (_acl.GetAccessControlEntry(entity, role) == null)
						{
							_item.InfoStore.InfoStoreSecurity.AddAclEntry(_item, entity, role).Role = role;
						}
					}
				}
				else //roleOptions.Modification == ModificationType.Removed
				{
					foreach (AccessControlListEntry entry in entries)
					{
						_acl.RemoveEntry(entry);
					}
				}
			}
		}
	}
}
