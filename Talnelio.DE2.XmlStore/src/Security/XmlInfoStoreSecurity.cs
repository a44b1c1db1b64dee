/*
 * Builds the security layer for an XML store, where permissions and roles start empty and access
 * control lists come from permission elements in the loaded XML. SetSecurityInfo reads each
 * permission's entity reference and mask, looks up the entity and adds an entry. When the optimize
 * option is on, an ACL similar to the nearest ancestor's ACL is dropped, so the item keeps
 * inheriting. The root folder reports no security definitions, and the visual manager adds nothing
 * to its base.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.XmlStore.Security
{
	public class XmlInfoStoreSecurity : InfoStoreSecurity
	{
        public XmlInfoStoreSecurity(XmlInfoStore infoStore) : base(infoStore, true, false, true) { }

		protected override void InitializeSecurityPermissions()
		{
			// Do nothing - we know nothing about where we will deploy to
		}

		protected override void InitializeSecurityRoles()
		{
			// Do nothing - we know nothing about where we will deploy to
		}

		public override InfoStoreSecurityVisualManager CreateVisualManager()
		{
			return new XmlInfoStoreSecurityVisualManager(this);
		}

		internal void SetSecurityInfo(InfoItem item, XPathNavigator navPermissions)
		{
			if (navPermissions == null)
				return;

			// An item gets its ACL only once; a second call for the same item throws.
			if (this[item] != null)
				throw new DEUnexpectedException();

			bool optimizeSecurity = false;
			// If reading the option throws, optimization stays off.
			try
			{
				optimizeSecurity = Options.OptionOptimizeSecurity;
			}
			catch { }

			AccessControlList acl = new AccessControlList(item);
			
			XPathNodeIterator nodePermissions = navPermissions.Select("permission");
			while (nodePermissions.MoveNext())
			{
				XPathNavigator nodePermission = nodePermissions.Current;
				
				string entityUid = nodePermission.GetAttribute("entityRef","");
				// ulong.Parse throws on a missing or non-numeric mask, which ends the whole call
				// before any ACL is stored for the item.
				ulong permission = ulong.Parse(nodePermission.GetAttribute("permissionMask",""));

				SecurityEntity entity = GetEntityByUid(entityUid);
                if (entity != null)
                {
                    try
                    {
                        // A failing entry is logged and skipped, so the remaining permissions
                        // still load.
                        acl.AddEntry(entity, permission, 0);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(this, "Failed adding ACE to ACL for Item '{0}'", item.DisplayName, e);
                    }
                }
                else
                {
                    Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.ERROR, this, "Failed adding ACE to ACL for item '{0}': Security entity (ID: {1}) was not found", item.DisplayName, entityUid);
                }
			}

			if (optimizeSecurity)
			{
				// Is this ACL similar to the Parent?

				// Find first parent with an ACL
				InfoItem parent = item.Parent;
				AccessControlList parentAcl = this[parent];
				// Walks up the parents until one has an ACL or the top is passed; parentAcl stays
				// null if no ancestor has one.
				while (parent != null && parentAcl == null)
				{
					parent = parent.Parent;
					if (parent != null)
						parentAcl = this[parent];
				}

				// Check for similar ACL
				if (parentAcl != null && parentAcl.IsSimilar(acl))
					return;
			}

			// Reached when optimization is off, no ancestor has an ACL, or the new ACL differs
			// from the inherited one.
			this[item] = acl;
		}


		public override bool HasSecurityDefinitions(InfoItem item)
		{
			return !(item is XmlRootFolder);
		}
	}

	public class XmlInfoStoreSecurityVisualManager : InfoStoreSecurityVisualManager
	{
		public XmlInfoStoreSecurityVisualManager(InfoStoreSecurity infoStoreSecurity)
			:base(infoStoreSecurity) {	}
	}
}
