/*
 * Opens the dialog for editing users and groups of the first selected item's store. The command is
 * enabled only for a ready Target store with a ready project, where the item exists, is not
 * broken, has security definitions and allows its security entities to be modified.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartManageSecurityEntitiesCommand : InfoStoreVisualManagerCommandBase
    {
        #region Private Fields

        /// <summary>
        /// Passed to the dialog and added to GetParameters; the two-argument constructor sets it to
        /// false.
        /// </summary>
        private readonly bool _forAcl;

        #endregion

        #region Constructors

        public StartManageSecurityEntitiesCommand()
        {
        }

        public StartManageSecurityEntitiesCommand(InfoStoreVisualManager manager, InfoItem item)
            : this(manager, item, false)
        {
        }

        public StartManageSecurityEntitiesCommand(InfoStoreVisualManager manager, InfoItem item, bool forAcl)
            : base(manager, item)
        {
            _forAcl = forAcl;
        }

        #endregion

        #region Public Properties

        [Browsable(false)]
        public override string Description
        {
            get { return "Edit Users & Groups"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                InfoStoreSecurity smanager = _manager.InfoStore.InfoStoreSecurity;
                // Computed first so that HasSecurityDefinitions and CanModifyItemSecurityEntities
                // are never called for a missing or broken item.
                bool isNotNullAndIsNotBroken = !(FirstItem == null || FirstItem.IsBroken);
                bool hasSecurityDefinitions = isNotNullAndIsNotBroken && smanager.HasSecurityDefinitions(FirstItem);
                bool canModifyItemSecurityEntities = isNotNullAndIsNotBroken && smanager.CanModifyItemSecurityEntities(FirstItem);

                return _manager.InfoStore.Location == InfoStoreLocation.Target &&
                       _manager.InfoStore.IsReady &&
                       _manager.InfoStore.InfoProject.IsReady &&
                       isNotNullAndIsNotBroken &&
                       hasSecurityDefinitions &&
                       canModifyItemSecurityEntities;
            }
        }

        protected override bool ConcreteExecute()
        {
            using (var form = new ManageSecurityEntitiesForm(FirstItem.InfoStore.InfoStoreSecurity, FirstItem, _forAcl))
            {
                // Both outcomes of the dialog return true; the dialog result does not change what
                // the command reports.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// The base parameters come first, with the ForAcl flag appended last.
        /// </summary>
        public override System.Collections.ArrayList GetParameters()
        {
            var args = new System.Collections.ArrayList();
            args.AddRange(base.GetParameters());
            args.Add(_forAcl);
            return args;
        }

        #endregion
    }
}
