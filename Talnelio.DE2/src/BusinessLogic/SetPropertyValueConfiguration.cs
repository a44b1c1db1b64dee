#region


#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents the configuration of <see cref="SetPropertyValueCommand"/>, that
    /// could be used to define and execute the command.
    /// </summary>
    public struct SetPropertyValueConfiguration
    {
        /// <summary>
        /// The store that contains the info items
        /// </summary>
        public InfoStore InfoStore;

        /// <summary>
        /// The items of the selection
        /// </summary>
        public InfoItemCollection Items;

        /// <summary>
        /// The property we want to set
        /// </summary>
        public InfoItemProperty Property;

        /// <summary>
        /// The new value of the property
        /// </summary>
        public object NewValue;

        /// <summary>
        /// Wraps a single item in a collection, so both constructors produce the same shape.
        /// </summary>
        public SetPropertyValueConfiguration(InfoStore infoStore, InfoItem item, InfoItemProperty property,
                                             object newValue)
            : this(infoStore, new InfoItemCollection(item), property, newValue)
        {
        }

        /// <summary>
        /// Default constructor. Just fills the struct attributes
        /// </summary>
        /// <param name="infoStore">The <see cref="InfoStore"/> that contains the info items</param>
        /// <param name="items">The items of the selection</param>
        /// <param name="property">The properties we want to set</param>
        /// <param name="newValue">The new value of the property</param>
        public SetPropertyValueConfiguration(InfoStore infoStore, InfoItemCollection items, InfoItemProperty property,
                                             object newValue)
        {
            InfoStore = infoStore;
            Items = items;
            Property = property;
            NewValue = newValue;
        }
    }
}
