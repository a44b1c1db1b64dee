#region

using System.Collections;
using System.Windows.Forms;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command of <see cref="ModifyPropertyCommand"/>. 
    /// The class launch the execution of the command, using the
    /// <see cref="EditPropertyForm"/> 
    /// will be visible so the user could type the desired configuration of the 
    /// new Property.
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// </summary>
    public class StartModifyPropertyCommand : InfoStoreVisualManagerCommandBase
    {
        #region Fields
        /// <summary>
        /// Null unless the selected item is a property item.
        /// </summary>
        private readonly InfoItemProperty _property;
        #endregion
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StartModifyPropertyCommand()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItemPropertySet"/> selected, the
        /// property set that will support the action of this command</param>
        public StartModifyPropertyCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {

            if (FirstItem is PropertyItem)
            {
                _property = ((PropertyItem)FirstItem).InfoItemProperty;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Short description of the results of the 
        /// command ( Edit property )
        /// </summary>
        public override string Description
        {
            get
            {
                return "Edit property";
            }
        }

        /// <summary>
        /// <seealso cref="InfoStoreVisualManagerCommandBase.ConcreteEnabled"/>
        /// of the item ( the selected item must be a property item ).
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                
                if (!(FirstItem is PropertyItem))
                {
                    return false;       
                }

                return true;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Ensures that the property could be modified.
        /// </summary>
        /// <returns>True if all conditions were approved, false otherwise</returns>
        private bool CanEditProperty()
        {
            if (!_manager.InfoStore.AllowsModifications)
            {
                return false;
            }
            if (!(FirstItem is PropertyItem))
            {
                return false;
            }

            InfoItemProperty property = ((PropertyItem)FirstItem).InfoItemProperty;
            // Modification-status properties, properties that cannot be modified and properties in
            // read-only sets are all rejected here.
            if (!property.CanBeModified || property.IsModStatProperty || (property.InfoItemPropertySet != null && property.InfoItemPropertySet.ReadOnly))
            {
                return false;
            }

            if(property.IsManagedMetadataProperty)
            {
                return false;
            }

            //no sea del un tipo no soportado para hacer updates
            ArrayList supportedTypes = new ArrayList(FirstItem.InfoStore.SupportedTypesForUpdate);
            if (supportedTypes.IndexOf(property.PropertyType) == -1)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// This action is executed throw the <see cref="EditPropertyForm"/>. This window will be visible
        /// and the user can type the name, data type etc and then apply the desired configuration
        /// to the new property. 
        /// </summary>
        /// <returns>True if there were not problems, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            InfoStore infoStore = ((PropertiesInfoStore)_infoItem.InfoStore).BaseInfoStore;

            InfoItemPropertySet propertySet = ((PropertyItem) _infoItem).InfoItemPropertySet;
            // The result only controls whether the form allows editing. The form still opens for
            // properties that fail these checks.
            bool canModifyPropertyName = CanEditProperty();
            using (EditPropertyForm form = new EditPropertyForm(_property, infoStore, propertySet, canModifyPropertyName))
            {
                bool result = (form.ShowDialog() == DialogResult.OK);

                if(result)
                {
                    // The tree is refreshed only after the user accepts, so changes made in the
                    // form become visible.
                    _manager.RefreshItems();
                }
                return result;
            }

        }

        /// <summary>
        /// See <see cref="InfoItemCommand.GetParameters"/>.
        /// </summary>
        /// <returns>A list of arguments of this command</returns>
        public override ArrayList GetParameters()
        {
            ArrayList result = new ArrayList();
            result.AddRange(base.GetParameters());
            if (_property != null)
            {
                // Recorded as "SetName\PropertyName". This assumes the property belongs to a set.
                result.Add(_property.InfoItemPropertySet.Name + "\\" + _property.Name);
            }
            return result;
        }
        #endregion
    }
}
