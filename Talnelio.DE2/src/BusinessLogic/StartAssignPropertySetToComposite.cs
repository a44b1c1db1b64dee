#region

using System.Linq;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command of the assignment of a PropertySet to a composite. 
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// </summary>
    public class StartAssignPropertySetToComposite : InfoStoreVisualManagerCommandBase
    {
        #region Constructors

        /// <summary>
        /// Just instances a <see cref="StartAssignPropertySetToComposite"/>.
        /// </summary>
        public StartAssignPropertySetToComposite()
        {
        }

        /// <summary>
        /// Just instances a <see cref="StartAssignPropertySetToComposite"/>.
        /// </summary>
        /// <param name="manager"><see cref="InfoStoreVisualManager"/>
        /// of the item (<see cref="_manager"/>)</param>
        /// <param name="infoItem"> <see cref="InfoItem"/> holding the
        /// property set to assign (<see cref="_infoItem"/>)</param>
        public StartAssignPropertySetToComposite(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem)
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// Short description of the results of the 
        /// command ( Assign PropertySet to... )
        /// </summary>
        public override string Description
        {
            get
            {
                return "Assign PropertySet to...";   
            }
        }

        /// <summary>
        /// <seealso cref="InfoStoreVisualManagerCommandBase.ConcreteEnabled"/>
        /// (the selected item must be a property set that no composite
        /// uses yet, and the store must have roots)
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                // Both stay null unless the item is a property set. The && chain below checks the
                // item type before either one is dereferenced.
                PropertySetItem propertySetItem = null;
                InfoStore infoStore = null;
                if (_infoItem is PropertySetItem)
                {
                    propertySetItem = (PropertySetItem)_infoItem;
                    infoStore = propertySetItem.BaseInfoStore;
                }

                // A set already used by a composite cannot be assigned again, and a store with no
                // roots offers no composite to assign to.
                return _manager.InfoStore.AllowsModifications
                    && _infoItem is PropertySetItem
                    && infoStore.Roots.Count > 0
                    && !infoStore.GetCompositesUsingChildrenPropertySet(propertySetItem.BaseInfoItemPropertySet).Any();

            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Prepares the assignment of the PropertySet with
        /// the <see cref="AssignPropertySetForm"/>, and links the
        /// selected item to the chosen target composite.
        /// </summary>
        /// <returns>True if no problems, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            InfoItemPropertySet propertySetToAssign = ((PropertySetItem)_infoItem).BaseInfoItemPropertySet;
            InfoStore baseInfoStore = ((PropertiesInfoStore)_infoItem.InfoStore).BaseInfoStore;

            using (AssignPropertySetForm form = new AssignPropertySetForm(baseInfoStore, propertySetToAssign))
            {
                // Cancelling the dialog returns false and leaves the store unchanged.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                // The link is made while the form is still alive, because TargetComposite is read
                // from it before disposal.
                baseInfoStore.ConcreteLinkItemsToTarget(_infoItem, form.TargetComposite);
            }
            return true;
        }
        #endregion
    }
}
