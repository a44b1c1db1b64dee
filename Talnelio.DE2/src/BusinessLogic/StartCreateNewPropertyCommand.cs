#region

using System.Collections;
using System.Windows.Forms;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command of <see cref="CreateNewPropertyCommand"/>. 
    /// The class launch the execution of the command, preparing a
    /// <see cref="InfoItemProperty"/> and the <see cref="EditPropertyForm"/> 
    /// will be visible so the user could type the desired configuration of the 
    /// new Property.
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// </summary>
    public class StartCreateNewPropertyCommand : InfoStoreVisualManagerCommandBase
    {
        #region Fields
            /// <summary>
            /// Stays null when nothing is selected in the tree, and ConcreteEnabled then keeps the
            /// command disabled.
            /// </summary>
            private readonly InfoItemPropertySet _propertySet;
        #endregion
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StartCreateNewPropertyCommand()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItemPropertySet"/> selected, the
        /// property set that will support the action of this command</param>
        public StartCreateNewPropertyCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
            // Only a PropertySetItem selection supplies a property set; any other selection
            // leaves it null.
            PropertySetItem selectedSetItem = _manager.SelectedTreeItem as PropertySetItem;
            if (selectedSetItem != null)
            {
                _propertySet = selectedSetItem.BaseInfoItemPropertySet;
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Short description of the results of the 
        /// command ( Create New property )
        /// </summary>
        public override string Description
        {
        
            get
            {
                return "Create New Property";
            }
        }

        /// <summary>
        /// <seealso cref="InfoStoreVisualManagerCommandBase.ConcreteEnabled"/>
        /// of the item ( the <see cref="_propertySet"/> must be not ReadyOnly,
        /// and the <see cref="_manager"/> must support modifications )
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                // The null check comes first, so ReadOnly is never read on a missing set.
                return (_propertySet != null &&
                        _manager.InfoStore.AllowsModifications &&
                        !_propertySet.ReadOnly);
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// This action is executed throw the <see cref="EditPropertyForm"/>. This window will be visible
        /// and the user could type the name, data type etc and then apply the desired configuration
        /// to the new property. 
        /// </summary>
        /// <returns>True if there were not problems, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            // Default names are generated before the dialog opens so the form starts pre-filled.
            // The name depends on the store type, and the display name depends on the target set.
            string propertyName = PropertiesInfoStore.GenerateNewPropertyName(_propertySet.InfoStore.InfoStoreType);
            string displayName = PropertiesInfoStore.GenerateNewPropertyDisplayName(_propertySet);
            using (EditPropertyForm prop = new EditPropertyForm(propertyName, displayName, _propertySet.InfoStore, _propertySet))
            {
                if (prop.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                InfoItemProperty property = prop.Property;

                // The property is only added to the set through the command, after the user
                // confirms. A cancelled dialog adds nothing.
                return new CreateNewPropertyCommand(_propertySet, property).Execute();
            }
        }

        /// <summary>
        /// Gets the parameters of this command.
        /// <seealso cref="InfoItemCommand.GetParameters"/>
        /// </summary>
        /// <returns>A collection of arguments of this command</returns>
        public override ArrayList GetParameters()
        {
            ArrayList result = new ArrayList();
            result.AddRange(base.GetParameters());
            if (_propertySet != null)
            {
                result.Add(_propertySet.Name);
            }
            return result;
        }

        #endregion
    }
}
