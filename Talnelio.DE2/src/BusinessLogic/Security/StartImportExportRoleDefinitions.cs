/*
 * Opens the dialog for importing and exporting role definitions of the command's store. The
 * command is enabled for a ready Source store whose project is missing or ready, and it accepts
 * any number of selected items.
 */
using System.ComponentModel;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartImportExportRoleDefinitions : InfoStoreVisualManagerCommandBase
    {
        #region Constructors

        public StartImportExportRoleDefinitions()
        {
        }

        public StartImportExportRoleDefinitions(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        #endregion

        #region Public Properties

        [Browsable(false)]
        public override string Description
        {
            get { return "Import/Export Role Definition"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                // A store without a project passes the project check; a store with a project needs
                // that project to be ready.
                return InfoStore.IsReady &&
                    ((InfoStore.InfoProject == null) || (InfoStore.InfoProject.IsReady)) &&
                       (InfoStore.Location == InfoStoreLocation.Source);
            }
        }

        /// <summary>
        /// Returning true accepts every selection size, including none.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        protected override bool ConcreteExecute()
        {
            using (var form = new ImportExportRoleDefinitionsForm(InfoStore))
            {
                // The dialog result is ignored; execution always reports success.
                form.ShowDialog();
            }
            return true;
        }

        #endregion
    }
}
