/*
 * Commits changes to a site's permission levels. It adds roles to and removes roles from the site
 * returned by GetNonInheritingAncestorSite, and it overwrites the fields of modified roles in
 * place. When roles are added to a composite item, they are also added to descendant sites whose
 * security is unique on the target but inherited on their deploy source. The constructors check
 * the mix of arguments. Only the site's Id passes through GetProperties and SetProperties, so the
 * role lists are not part of the saved properties.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003.Security
{
	public class UpdateSPS2007SecurityRolesCommand : CommitItemCommand
	{
		#region Member Variables

		private readonly List<SecurityRole> _addedRoles; 
		private readonly List<SecurityRole> _removedRoles;
		private readonly List<SecurityRole> _modifiedRoles;
		private readonly Dictionary<SecurityRole, SecurityRole> _modifications; 

		#endregion

		#region Constructors

		/// <summary>
		/// Passes a null site and an empty added list, which gets through every check in the main
		/// constructor because the other lists are null.
		/// </summary>
		public UpdateSPS2007SecurityRolesCommand()
			: this(null, new List<SecurityRole>(0))
		{ }

		public UpdateSPS2007SecurityRolesCommand(SPS2003Site site, List<SecurityRole> addedRoles) :
			this(site, addedRoles, null, null, null)
		{ }

		public UpdateSPS2007SecurityRolesCommand(SPS2003Site site, List<SecurityRole> addedRoles, List<SecurityRole> removedRoles) :
			this(site, addedRoles, removedRoles, null, null)
		{ }

		public UpdateSPS2007SecurityRolesCommand(SPS2003Site site, List<SecurityRole> modifiedRoles, Dictionary<SecurityRole, SecurityRole> modifications) :
			this(site, null, null, modifiedRoles, modifications)
		{ }

		public UpdateSPS2007SecurityRolesCommand(SPS2003Site site, List<SecurityRole> addedRoles, List<SecurityRole> removedRoles, List<SecurityRole> modifiedRoles, Dictionary<SecurityRole, SecurityRole> modifications) :
			base(site)
		{
			// Modified roles and modifications must be both null or both set with equal counts, so
			// two modified roles with a one-entry dictionary throw.
			if(modifiedRoles != null && modifications == null)
				throw new System.ArgumentException("Modified roles don't match modifications");


			if(modifiedRoles == null && modifications != null)
				throw new System.ArgumentException("Modified roles don't match modifications");

			
			if(modifiedRoles != null && modifications != null && modifiedRoles.Count != modifications.Count)
				throw new System.ArgumentException("Modified roles don't match modifications");


			// At least one of the three role lists must be non-null.
			if(addedRoles == null && removedRoles == null && modifiedRoles == null)
				throw new System.ArgumentException("Must specify added, removed or modified roles");


			// This fires only when all three lists are non-null and empty; an empty added list
			// with null removed and modified lists passes.
			if (addedRoles != null && addedRoles.Count == 0
				&& removedRoles != null && removedRoles.Count == 0
				&& modifiedRoles != null && modifiedRoles.Count == 0)
				throw new System.ArgumentException("Must specify at least one modification");

			_addedRoles = addedRoles;
			_removedRoles = removedRoles;

			_modifiedRoles = modifiedRoles;
			_modifications = modifications;

			CommitInfoItem = _infoItem;
		}

		#endregion

		#region InfoItemCommand Members

		protected override bool ConcreteExecute()
		{
			SPSInfoStoreSecurity infoStoreSecurity = (SPSInfoStoreSecurity)FirstItem.InfoStore.InfoStoreSecurity;
			// Additions and removals target the site returned for FirstItem, not FirstItem itself.
			SPS2003Site site = infoStoreSecurity.GetNonInheritingAncestorSite(FirstItem); 

			if (_addedRoles != null && _addedRoles.Count > 0)
			{
				infoStoreSecurity.AddItemSecurityRole(site, _addedRoles);
				// Only added roles are pushed to the extra descendant sites; removals and
				// modifications affect the chosen site alone.
				if(FirstItem is CompositeInfoItem)
				{
					List<SPS2003Site> uniqSites = new List<SPS2003Site>();
					GetSitesWhichAreUniqueAtTargetButInheritAtSource(FirstItem as CompositeInfoItem, ref uniqSites);
					foreach(SPS2003Site uniqSite in uniqSites)
						infoStoreSecurity.AddItemSecurityRole(uniqSite, _addedRoles);
				}
			}
			if (_removedRoles != null && _removedRoles.Count > 0)
			{
				infoStoreSecurity.RemoveItemSecurityRole(site, _removedRoles);
			}
			if(_modifiedRoles != null && _modifiedRoles.Count > 0)
			{
				foreach(SecurityRole role in _modifiedRoles)
				{
					// Every modified role needs a key in _modifications, or KeyNotFoundException
					// is thrown. The role object keeps its identity and takes its replacement's
					// name, display name, description and permissions.
					SecurityRole modifications = _modifications[role];

					role.Name = modifications.Name;
					role.DisplayName = modifications.DisplayName;
					role.Description = modifications.Description;
					role.Permissions = modifications.Permissions;
				}
			}
			return true; 
		}

		private void GetSitesWhichAreUniqueAtTargetButInheritAtSource( CompositeInfoItem parentSite, ref List<SPS2003Site> listOfUniqSites)
		{
			// Only direct children that are SPS2003Site are looked at; other children are neither
			// collected nor searched.
			var sltSites = from child in parentSite.Children.OfType<SPS2003Site>() select child;
			if (!sltSites.Any())
				return;
			foreach (SPS2003Site child in sltSites)
			{
				// A child with no deploy source is skipped along with its whole subtree.
				if (child.DeploySource == null)
				{
					continue;
				}

				//If one of deploy sites has unique security do nothing and do not
				//continue to go down the tree
				if (!child.InheritSecurity)
				{
					// Reached only when the target child has unique security. If its deploy source
					// is unique too, the child and its subtree are skipped; otherwise the child is
					// collected and the search goes on below it. Children that inherit on the
					// target are not collected but are still searched.
					if (!child.DeploySource.InheritSecurity)
					{
						continue;
					}
					listOfUniqSites.Add(child);
				}
				//If target site shares security with parent but on source site the item
				//has a unique security and this item is a part of the deploy and should be
				//upadted with added roles, we cannot rely on infostore security manager as 
				//it uses actual security parent of the item.
				GetSitesWhichAreUniqueAtTargetButInheritAtSource(child, ref listOfUniqSites);

			}
		}


		protected override bool ConcreteEnabled
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Command Members

		public override string Description
		{
			get { return "Updating Site Permissions Level"; }
		}

		public override CommitCommandType CommandType
		{
			get { return CommitCommandType.AddSecurityRoleToSite; }
		}

		#endregion

		#region CommitCommand Members

		public override ArrayList GetProperties()
		{
			// Only the site's Id is saved; SetProperties reads it back from index 0.
			return new ArrayList(1)
									 {
										 FirstItem.Id
									 };
		}

		public override void SetProperties(ArrayList properties, IItemContainer db)
		{
			int siteId = int.Parse(properties[0].ToString());
			// The found item becomes both the command item and the commit item, and both are null
			// if the lookup finds nothing; the role lists stay as constructed.
			InfoItem item = (InfoItem)db.GetInfoItemByDbId(siteId, typeof(SPS2003Site));
			_infoItem = item;
			CommitInfoItem = _infoItem;
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			if (_infoItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			return parameters;
		}

		public SPS2003Site Site
		{
			get
			{
				return (SPS2003Site) FirstItem;
			}
		}
		#endregion
	}
}
