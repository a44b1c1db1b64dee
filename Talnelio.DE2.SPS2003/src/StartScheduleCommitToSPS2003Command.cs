/*
 * Opens the schedule-migration dialog for the current project's file path. The command is enabled
 * when the manager's store exists, belongs to a project and is ready. The base enabled checks are
 * not consulted.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// This command commit scheduled deployment item
    /// </summary>
    public class StartScheduleCommitToSPS2003Command : InfoStoreVisualManagerCommandBase
    {
        #region constructors

        public StartScheduleCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }

        public StartScheduleCommitToSPS2003Command()
        {
        }

        #endregion

        #region public properties

        protected override bool ConcreteEnabled
        {
            get
            {
                // The store comes from the manager, not from the item, and it is null-checked
                // before its project and ready state are read.
                InfoStore infoStore = _manager.InfoStore;

                return (infoStore != null) && (infoStore.InfoProject != null) && (infoStore.IsReady);
            }
        }

        public override string Description
        {
            get
            {
                return "Schedule Migration";
            }
        }

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            // The dialog gets only the project file path. It is shown modally and disposed when it
            // closes.
            using (ScheduleCommitCommandsForm frmScheduleCommit = new ScheduleCommitCommandsForm(_manager.InfoStore.InfoProject.ProjectFilePath))
            {
                frmScheduleCommit.ShowDialog();
            }

            return true;
        }

        #endregion
    }
}
