/*
 * Opens the SharePoint permissions dialog for an item and applies the entity changes it returns
 * through ManageSPS2007AccessControlListCommand. The command is enabled only when the item, its
 * store and its project are ready, and an ACL can be found on the item or on one of its ancestors.
 * The description switches between viewing and editing depending on whether the store is at the
 * source location.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003.Security
{
	public class StartManageSPS2007SecurityCommand : InfoStoreVisualManagerCommandBase
	{
		#region Constructors

		public StartManageSPS2007SecurityCommand()
		{ }

		public StartManageSPS2007SecurityCommand(InfoStoreVisualManager manager, InfoItem item)
			: base(manager, item)
		{ }

		#endregion

		#region StartManageSecurityAceCommand members

		public override string Description
		{
			get
			{
				// Source stores are labelled as viewing; every other location is labelled as
				// editing.
				if (FirstItem.InfoStore.Location == InfoStoreLocation.Source)
				{
					return "View Permissions";
				}
				else
				{
					return "Edit Permissions";
				}
			}
		}

		#endregion
		#region Members

		protected override bool ConcreteEnabled
		{
			get
			{
				if (!base.ConcreteEnabled)
				{
					return false;
				}
				if (FirstItem == null || FirstItem.IsBroken || !FirstItem.InfoStore.IsReady || !FirstItem.InfoStore.InfoProject.IsReady)
				{
					return false;
				}
				InfoStoreSecurity manager = FirstItem.InfoStore.InfoStoreSecurity;
				if (manager == null)
				{
					return false;
				}
				//infoStoreSecurity cannot be called if not HasSecurity defined 
				//(otherwise splitted miraculously into 2 functions below), however HasSecurityDefinitions
				//method uses the exception consumption to check and return false so we double call to
				//HasSecurityDefinitions and GetSecurityDefinitions methods, first checking and second getting the
				//real administration.
				if( !manager.HasSecurityDefinitions(FirstItem))
				{
					return false;
				}
				InfoItem item = FirstItem;
				AccessControlList acl = manager[item];
				// Climbs parents until one has an ACL. For example, an inheriting list under an
				// inheriting site under a root with its own ACL checks list, site, then root, and
				// the command is enabled. Reaching the top with no ACL disables it.
				while (item.Parent != null && acl == null)
				{
					item = item.Parent;
					acl = manager[item];
				}
				return (acl != null);
			}
		}
		#endregion

		#region Methods

		protected override bool ConcreteExecute()
		{
			Dictionary<SecurityEntity, AceOptions> modifiedAcls;
			using (SPS2007AccessControlForm dlg = new SPS2007AccessControlForm(InfoStore.InfoStoreSecurity, FirstItem))
			{
				IWin32Window owner = null;
				// The dialog gets the manager's current form as owner only when the whole chain
				// exists; otherwise it is shown without an owner.
				if (_manager != null && _manager.VisualContainer != null && _manager.VisualContainer.CurrentForm != null)
				{
					owner = _manager.VisualContainer.CurrentForm;
				}

				// The item is refreshed after the dialog closes whichever button was pressed, and
				// before any ACL change is applied.
				if (dlg.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
				{
					if (_manager != null) _manager.RefreshItem(FirstItem, true);
					return true;
				}
				if (_manager != null) _manager.RefreshItem(FirstItem, true);
				modifiedAcls = dlg.ModifiedEntitiesAcls;
			}
			// With no modified entities there is nothing to apply, so success is reported without
			// running the ACL command.
			if (modifiedAcls.Count == 0)
			{
				return true;
			}
			return (new ManageSPS2007AccessControlListCommand(modifiedAcls, FirstItem)).Execute();
		}
		#endregion
	}
}
