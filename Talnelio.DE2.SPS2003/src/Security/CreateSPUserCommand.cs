/*
 * Creates SharePoint users for one or more security entities on a site, adds each new user to
 * every given site group, and registers the whole batch with the root site's security. It then
 * runs a ModifyItemGroupCommand for each site group on the item. All three constructors end in the
 * dictionary form, so the single-entity forms become a one-entry map. The created users collect in
 * SPUsers, where callers can read them after execution.
 */
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.SPS2003.Security
{
	public class CreateSPUserCommand : InfoItemCommand
	{
		#region Member variables.
		private readonly SPRoleCollection _siteGroups;
		private readonly Dictionary<SecurityEntity, SPUserDetails> _newSPUsersToDetails;
		/// <summary>
		/// Filled only by ConcreteExecute and exposed through SPUsers; the field itself is never
		/// replaced.
		/// </summary>
		private readonly SPUserCollection _spUsers = new SPUserCollection(0);
		#endregion

		#region Constructors

		/// <summary>
		/// Builds default details from the entity, passing an empty string and the entity's display
		/// name.
		/// </summary>
		public CreateSPUserCommand(InfoItem item, SPRoleCollection siteGroups, SecurityEntity entity)
			: this(item, siteGroups, entity, new SPUserDetails(entity, "", entity.DisplayName))
		{}

		public CreateSPUserCommand(InfoItem item, SPRoleCollection siteGroups, SecurityEntity entity, SPUserDetails details)
			: this(item, siteGroups, new Dictionary<SecurityEntity, SPUserDetails>())
		{
			_newSPUsersToDetails[entity] = details;
		}

		public CreateSPUserCommand(InfoItem item, SPRoleCollection siteGroups, Dictionary<SecurityEntity, SPUserDetails> newSPUsersToDetails)
			: base(item)
		{
			_siteGroups = siteGroups;
			_newSPUsersToDetails = newSPUsersToDetails;
		}

		#endregion

		protected override bool ConcreteEnabled
		{
			get
			{
				return true;
			}
		}

		protected override bool ConcreteExecute()
		{
			foreach (KeyValuePair<SecurityEntity, SPUserDetails> kvp in _newSPUsersToDetails)
			{
				SecurityEntity entity = kvp.Key;
				SPUserDetails details = kvp.Value;
				// Each key must be an IADSecurityEntity, or the cast throws InvalidCastException;
				// only the details' display name and email are used.
				SPUser user = new SPUser((IADSecurityEntity) entity, null, details.DisplayName, details.Email, null, false);
				_spUsers.Add(user);
				// A null site group collection means users only reach the root user list, with no
				// group membership and no group commands.
				if (_siteGroups != null)
				{
					foreach (SPRole siteGroup in _siteGroups)
					{
						siteGroup.AddEntity(user);
					}
				}
			}

			//find root
			ISPS2003RootSite rootSite = ((SPS2003Site) FirstItem).GetRootSite();
			//add users to root user list
			FirstItem.InfoStore.InfoStoreSecurity.AddItemSecurityEntity((InfoItem) rootSite, _spUsers);

			// These run after the users were added to the groups in memory and to the root list,
			// so each group command carries the new members.
			if (_siteGroups != null)
			{
				foreach (SPRole siteGroup in _siteGroups)
				{
					(new ModifyItemGroupCommand(this.FirstItem, siteGroup)).Execute();
				}
			}
			return true;
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			// The order is store type, location and URL when an item is present, then every site
			// group name, then every new entity name.
			if (_infoItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			if (_siteGroups != null)
			{
				foreach (SPRole siteGroup in _siteGroups)
				{
					parameters.Add(siteGroup.Name);
				}
			}
			if (_newSPUsersToDetails != null)
			{
				foreach (SecurityEntity newRoleGroup in _newSPUsersToDetails.Keys)
				{
					parameters.Add(newRoleGroup.Name);
				}
			}
			return parameters;
		}

		public SPUserCollection SPUsers
		{
			get { return _spUsers; }
		}
	}
}
