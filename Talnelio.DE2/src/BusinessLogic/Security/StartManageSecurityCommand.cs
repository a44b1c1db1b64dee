/*
 * Opens the access control dialog for the first selected item and applies the ACL entries changed
 * there through ManageAccessControlListCommand. The label reads "Edit Permissions" for stores
 * outside Source and "View Permissions" for Source stores.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.Security;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartManageSecurityCommand : InfoStoreVisualManagerCommandBase
    {
        #region Constructors

        public StartManageSecurityCommand()
        {
        }

        public StartManageSecurityCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }

        #endregion

        #region Public Properties

        public override string Description
        {
            get
            {
                if (FirstItem.InfoStore.Location != InfoStoreLocation.Source)
                {
                    return "Edit Permissions";
                }
                return "View Permissions";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // Disabled for a missing or broken item, a store or project that is not ready, or
                // missing security or security definitions.
                if (FirstItem == null || FirstItem.IsBroken || !FirstItem.InfoStore.IsReady || !FirstItem.InfoStore.InfoProject.IsReady)
                {
                    return false;
                }
                InfoStoreSecurity securityClone = FirstItem.InfoStore.InfoStoreSecurity;
                if (securityClone == null)
                {
                    return false;
                }
                if (!securityClone.HasSecurityDefinitions(FirstItem))
                {
                    return false;
                }
                // Walks up the parents until an ACL is found; for example, an item without an ACL
                // whose grandparent has one is enabled. The command is disabled only when no item
                // up to the root has an ACL.
                InfoItem parent = FirstItem;
                AccessControlList acl = securityClone[parent];
                while (parent.Parent != null && acl == null)
                {
                    parent = parent.Parent;
                    acl = securityClone[parent];
                }
                return acl != null;
            }
        }

        protected override bool ConcreteExecute()
        {
            Dictionary<SecurityEntity, AceOptions> aclEntries;
            using (var form = new AccessControlForm(InfoStore.InfoStoreSecurity, FirstItem))
            {
                // A cancelled dialog, or one with no modified entries, ends with success without
                // running the command.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return true;
                }
                aclEntries = form.ModifiedEntitiesAcls;
            }

            if (aclEntries.Count == 0)
            {
                return true;
            }

            var command = new ManageAccessControlListCommand(aclEntries, FirstItem);
            // Only this path returns the nested command's own result.
            return command.Execute();
        }
        #endregion
    }
}
