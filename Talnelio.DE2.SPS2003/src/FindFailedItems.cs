/*
 * A command that, once the info store is ready and has an open project, passes that project's
 * folder to FIndFailedItemForm and has the form read the failed-items report.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Command to read the report of failed items.
    /// </summary>
    internal class FindFailedItems : InfoStoreVisualManagerCommandBase
    {
        #region CTOR
        public FindFailedItems()
        {
        }

        public FindFailedItems(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }
        #endregion

        #region InfoStoreVisualManagerCommandBase members

        protected override  bool ConcreteEnabled
        {
            get
            {
                InfoStore infoStore = _manager.InfoStore;
                // The checks run in this order so that InfoProject is read only on a non-null
                // store. ConcreteExecute depends on the same project being present.
                return infoStore != null && infoStore.InfoProject != null && infoStore.IsReady;
            }
        }

        public override string Description
        {
            get { return "Find Failed Items"; }
        }

        protected override bool ConcreteExecute()
        {            
            using (FIndFailedItemForm dialog = new FIndFailedItemForm(this.InfoStoreVisualManager.InfoStore.InfoProject.ProjectFolder))
            {
                // The form is disposed as soon as ReadReport returns, and the command reports
                // success whatever the report holds.
                dialog.ReadReport();
            }
            return true;
        }
        #endregion
    }
}
