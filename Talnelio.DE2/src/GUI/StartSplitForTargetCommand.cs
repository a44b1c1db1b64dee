/*
 * A command decides whether a list threshold split may run on the current selection and, when run,
 * asks for a deployment target and passes the items and target to a split executor resolved from
 * the IoC container. The enabled check is a chain of guards that can each return false. The guards
 * cover the project's target store types, the selected store's type, the selection count, the base
 * checks, the state of the source and target stores, and the kind of the first item. The result of
 * execution is the executor's result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.IoC;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Interfaces;

namespace Talnelio.DE2.GUI
{
    public class StartSplitForTargetCommand : InfoStoreVisualManagerCommand
    {
        #region Constructors

        public StartSplitForTargetCommand()
        {
        }

        public StartSplitForTargetCommand(InfoStoreVisualManager manager, InfoItemCollection activeItem)
            :base(manager, activeItem)
        {
        }
        #endregion
        /// <summary>
        /// Returns true for any count, so the single-item limit is enforced in ConcreteEnabled
        /// through SupportsMultipleItems instead.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }
        #region Properties
        public override bool SupportsMultipleItems
        {
            get
            {
                return false; 
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // Checking for null first keeps the later loops, counts and InfoItems[0] from
                // dereferencing null.
                if (InfoStore == null || InfoItems == null)
                {
                    return false;
                }
               //load target infostore 
                if (InfoStore != null)
                {

                    // If any target store in the project is of type SPS2019 or SPS2016, the
                    // command is disabled no matter which store is selected.
                    foreach (var infoStore in InfoStore.InfoProject.InfoStores)
                    {
                        if (infoStore.Location == InfoStoreLocation.Target)
                        {
                            if (infoStore.InfoStoreType.Equals(InfoStoreType.SPS2019))
                            {
                                return false;
                            }
                            else if (infoStore.InfoStoreType.Equals(InfoStoreType.SPS2016))
                            {
                                return false;
                            }
                        }
                    }
                }
                // The selected store's own type must not be one of these listed systems.
                if (new List<InfoStoreType>
                    {
                        InfoStoreType.AquaLogic, InfoStoreType.Confluence, InfoStoreType.ContentServer,
                        InfoStoreType.Documentum, InfoStoreType.DocumentumCloud,
                        InfoStoreType.DocuShare, InfoStoreType.eRoom, InfoStoreType.Exchange, InfoStoreType.FileNet,
                        InfoStoreType.Google, InfoStoreType.HCP, InfoStoreType.HPEContent, InfoStoreType.HummingbirdDM,
                        InfoStoreType.HyperWave, InfoStoreType.LiveLink, InfoStoreType.LotusNotes,InfoStoreType.OracleWCI
                    }.Any(x => x == InfoStore.InfoStoreType))
                {
                    return false;
                }
                
                if (!SupportsMultipleItems && (InfoItems.Count > 1))
                {
                    // The message box opens every time this property is read with more than one
                    // item selected, because SupportsMultipleItems is always false.
                    MessageBox.Show("Split feature is available for a single item only. Multiple selection is not available",
                        "Feature not supported", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                // Both source and target stores must exist and be idle, and a store that is
                // loading or reading disables the command.
                var sourceInfoStore = _manager.GetSourceInfoStore();
                if ((sourceInfoStore == null) || sourceInfoStore.IsLoading || sourceInfoStore.IsReading)
                {
                    return false;
                }
                if (!InfoStore.CanCopyItems(InfoItems))
                {
                    return false;
                }

                var targetInfoStore = _manager.GetTargetInfoStore();

                // A target store with no roots has nowhere to place the split items.
                if ((targetInfoStore == null) || targetInfoStore.Roots.Count == 0)
                {
                    return false;
                }

 
                if (targetInfoStore.IsLoading || targetInfoStore.IsReading) return false;

                // This check runs before InfoItems[0] is indexed, so an empty selection never
                // reaches the type tests.
                if (InfoItems.Count == 0)
                {
                    return false;
                }

                if (InfoItems[0] is PropertySetItem)
                {
                    return false;
                }

                // Property items also require the project's target store to have the metadata
                // editor enabled, while property sets are always rejected.
                if (InfoItems[0] is PropertyItem)
                {
                    if ((targetInfoStore.InfoProject == null) || (targetInfoStore.InfoProject.GetTargetInfoStore() == null) || (targetInfoStore.InfoProject.GetTargetInfoStore().EnableMetaDataEditor == false))
                        return false;
                }

                return true;

            }
        }

        public override string Description
        {
            get { return "List threshold split"; }
        }
        #endregion

        #region Methods

        protected override bool ConcreteExecute()
        {

            // A null result stops execution and returns false before any executor is resolved.
            var targetItemCollection = _manager.VisualContainer.ShowDeploymentTarget(InfoItems, ActionType.Copy);
            if (targetItemCollection == null)
            {
                return false;
            }

            // The executor is resolved again on each run and receives this command's progress
            // indicator.
            return Talnelio.Common.IoC.Container.Current.Resolve<ISplitForTargetExecutor>().Execute(InfoItems, targetItemCollection, this._progressStatusIndicator);
        }

        #endregion
    }
}
