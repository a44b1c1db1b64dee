/*
 * Opens the permission levels dialog for a site that does not inherit security, and applies any
 * role changes through UpdateSPS2007SecurityRolesCommand. The info store is put into
 * security-managing mode around the dialog, and that mode is ended in a finally block. The command
 * is labelled View for a source store and Edit otherwise.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003.Properties;

namespace Talnelio.DE2.SPS2003.Security
{
    public class StartViewPermissionsLevelsCommand : InfoStoreVisualManagerCommandBase
    {
        public StartViewPermissionsLevelsCommand()
            : base()
        {
        }

        public StartViewPermissionsLevelsCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        #region Command Members

        public override string Description
        {
            get
            {
                if (InfoStore.Location == InfoStoreLocation.Source)
                {
                    return "View Permission Levels";
                }
                else
                {
                    return "Edit Permission Levels";
                }
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                InfoItem item = FirstItem;

                // Enabled only when the store is ready and the first selected item is an
                // SPS2003Site that has its own permissions rather than inherited ones.
                return InfoStore.IsReady && (item is SPS2003Site) && (!item.InheritSecurity);
            }
        }

        protected override bool ConcreteExecute()
        {
            try
            {
                // Re-checks enablement at run time; returning here still passes through the
                // finally block below.
                if (ConcreteEnabled == false)
                {
                    return false;
                }

                FirstItem.InfoStore.StartManagingSecurity();
                using (PermissionsLevelForm form = new PermissionsLevelForm((SPS2003Site)FirstItem))
                {
                    DialogResult result = form.ShowDialog();
                    // Cancel counts as success and applies nothing.
                    if (result == DialogResult.Cancel)
                    {
                        return true;
                    }
                    // There is nothing to apply when all three role lists exist and are empty; if
                    // any list is null, the update command still runs.
                    if (form.AddedRoles != null && form.AddedRoles.Count == 0 && form.RemovedRoles != null && form.RemovedRoles.Count == 0 && form.ModifiedRoles != null && form.ModifiedRoles.Count == 0)
                    {
                        return true;
                    }
                    UpdateSPS2007SecurityRolesCommand updateRole = new UpdateSPS2007SecurityRolesCommand((SPS2003Site)FirstItem, form.AddedRoles, form.RemovedRoles, form.ModifiedRoles, form.Modifications);
                    updateRole.Execute();
                }
            }
            catch
            {
                // Any exception from the dialog or the update is swallowed and reported as
                // failure; the finally block still ends security management.
                return false;
            }
            finally
            {
                FirstItem.InfoStore.EndManagingSecurity();
            }

            return true;
        }

        #endregion Command Members
    }

}
