#region

using System.Linq;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command that shows the composites using a property set. 
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// </summary>
    public class StartShowAllCompositesUsingPropertySetCommand : InfoStoreVisualManagerCommandBase
    {
        #region Constructors
        /// <summary>
        /// Just instances a <see cref="StartShowAllCompositesUsingPropertySetCommand"/>.
        /// </summary>
        public StartShowAllCompositesUsingPropertySetCommand()
        {
        }

        /// <summary>
        /// Just instances a <see cref="StartShowAllCompositesUsingPropertySetCommand"/>.
        /// </summary>
        /// <param name="manager"><see cref="InfoStoreVisualManager"/>
        /// of the item (<see cref="_manager"/>)</param>
        /// <param name="infoItem">InfoItem from where the store is
        /// extracted (<see cref="_infoItem"/>)</param>
        public StartShowAllCompositesUsingPropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// Short description of the results of the 
        /// command ( Show Usage ).
        /// </summary>
        public override string Description
        {
            get
            {
                return "Show Usage";
            }
        }

        /// <summary>
        /// Ensures that there are composites that use the property
        /// and if the kind of item selected is valid
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                if (_infoItem != null)
                {
                    if (_infoItem is PropertyItem || _infoItem is PropertySetItem)
                    {
                        // The usage lookup starts from the root property set of the selected item,
                        // so a property resolves to its owning set.
                        return ((PropertiesInfoStore) _infoItem.InfoStore).BaseInfoStore.GetCompositesUsingChildrenPropertySet(((PropertySetItem) _infoItem.RootItem).
                                       BaseInfoItemPropertySet).Any();
                    }

                }
                return false;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Creates and shows a new instance of <see cref="CompositesUsingPropertySetForm"/> with the items that
        /// use the property set owner of the selected item.
        /// </summary>
        /// <returns>True if ok, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            InfoStore infoStore = ((PropertiesInfoStore)FirstItem.InfoStore).BaseInfoStore;
            // For a property, the usage shown is that of its owning set.
            InfoItemPropertySet infoItemPropertySet = (FirstItem is PropertySetItem) ? ((PropertySetItem)FirstItem).BaseInfoItemPropertySet : ((PropertyItem)FirstItem).PropertySetItem.BaseInfoItemPropertySet;

            CompositesUsingPropertySetForm form = new CompositesUsingPropertySetForm(infoStore,
                                                                                    infoItemPropertySet,
                                                                                    _manager);
            // The form is shown modeless and is not disposed here; it lives on after the command
            // returns.
            form.Show();
            return true;
        }
        #endregion
    }
}
