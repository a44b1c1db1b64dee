/*
 * A command that opens the mapping editor dialog modally for the current project folder. It is
 * enabled only when the info store is loaded, has a project and reports ready.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.GUI;


namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Command to open the mapping editor.
    /// </summary>
    public class GlobalMapping : InfoStoreVisualManagerCommandBase
    {
        #region CTOR
        public GlobalMapping()
        {
        }

        public GlobalMapping(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }
        #endregion

        #region InfoStoreVisualManagerCommandBase members

        protected override bool ConcreteEnabled
        {
            get
            {
                InfoStore infoStore = _manager.InfoStore;
                // ConcreteExecute dereferences InfoStore.InfoProject.ProjectFolder, so the command
                // must stay disabled while either the store or its project is null.
                return infoStore != null && infoStore.InfoProject != null && infoStore.IsReady;
            }
        }

        public override string Description
        {
            get { return "Mapping Editor"; }
        }

        protected override bool ConcreteExecute()
        {
            // The dialog type is fully qualified because this command class has the same simple
            // name, GlobalMapping, which would resolve first inside this namespace. The dialog is
            // disposed after ShowDialog returns, and its result is ignored.
            using (Talnelio.DE2.BusinessLogic.GUI.GlobalMapping dlg = new Talnelio.DE2.BusinessLogic.GUI.GlobalMapping(this.InfoStoreVisualManager.InfoStore.InfoProject.ProjectFolder))
            {
                dlg.ShowDialog();
            }
            return true;
        }
        #endregion
    }
}
