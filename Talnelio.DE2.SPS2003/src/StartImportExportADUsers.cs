using System;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Import/Export the Active Directory Users
    /// </summary>
    public class StartImportExportADUsers : InfoStoreVisualManagerCommandBase
    {
        public StartImportExportADUsers()
        {
        }

        public StartImportExportADUsers(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        /// <summary>
        /// Inherited from Command, providing the actual behaviour
        /// </summary>
        public override String Description
        {
            get
            {
                return "Import/Export Active Directory Users";
            }
        }

        /// <summary>
        /// Overridden to check that the info store is ready
        /// </summary>
        protected override Boolean ConcreteEnabled
        {
            get
            {
                // Enabled only once the info store is ready; the selected item plays no part.
                return this.InfoStore.IsReady;
            }
        }

        protected override Boolean ConcreteExecute()
        {
            // Modal with no owner window; the command returns only after the dialog closes.
            using (var importExportUsersForm = new ImportExportUsersFrom(this.InfoStore))
            {
                importExportUsersForm.ShowDialog();
            }
            return true;
        }

    }
}
