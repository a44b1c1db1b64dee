/*
 * Records the deletion of a property from a list's property set as a commit command; execution
 * itself does nothing and returns true. The constructor commits against the list only when some
 * composite uses the property's set as its children property set. `GetProperties` stores five
 * strings. `SetProperties` rebuilds a new property from the stored name and display name, finds
 * the set and the list through the container, and wraps them in a `PropertyItem` as the command's
 * item.
 */
using Talnelio.DE2.BusinessLogic;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.Common.Commands;
using System;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
    public class RemovePropertyCommand : CommitPropertyCommand
    {
        private SPS2003BaseList _list;
        private InfoItemProperty _property;
        private InfoItemPropertySet _propertySet;
        /// <summary>
        /// Holds the array last built by `GetProperties` or received by `SetProperties`.
        /// </summary>
        private ArrayList _cmdProperties = new ArrayList();

        public RemovePropertyCommand(PropertyItem property, SPS2003BaseList list)
            : base(property)
        {
            // These are read from the property before the list argument is checked.
            _property = property.InfoItemProperty;
            _propertySet = property.InfoItemPropertySet;

            if (list == null)
            {
                throw new System.NullReferenceException("list");
            }
            this._list = list;
            // Only when the property's set is in use as a children property set do the list and
            // the property get registered for commit.
            if (
                ((PropertiesInfoStore)InfoStore).BaseInfoStore.GetCompositesUsingChildrenPropertySet(
                    property.InfoItemPropertySet).Any())
            {
                CommitInfoItem = (InfoItem)this._list;
                CommitProperties.Add(property.InfoItemProperty);
            }
        }

        public override string Description => "Delete Property";
    
        public override CommitCommandType CommandType => CommitCommandType.RemoveProperty;
     
        public override bool CanExecuteAsync => false;
        
        protected override bool ConcreteEnabled => true;
        
        public InfoItemProperty Property => this._property;

        public SPS2003BaseList List => this._list;
      
 
        protected override bool ConcreteExecute()
        {
            return true;
        }

        /// <summary>
        /// The order is property id, name, display name, set id, list id. `SetProperties` reads
        /// indexes 1 to 4 and does not use index 0.
        /// </summary>
        public override ArrayList GetProperties()
        {
            PropertyItem propertyItem = (PropertyItem)_infoItem;
            _cmdProperties = new ArrayList(5);
            _cmdProperties.Add(propertyItem.InfoItemProperty.Id.ToString());
            _cmdProperties.Add(propertyItem.InfoItemProperty.Name);
            _cmdProperties.Add(propertyItem.InfoItemProperty.DisplayName);
            _cmdProperties.Add(propertyItem.InfoItemProperty.InfoItemPropertySet.Id.ToString());
            _cmdProperties.Add(_list.Id);

            return _cmdProperties;
        }

        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            _cmdProperties = properties;

            string pName = _cmdProperties[1].ToString();
            string pDispName = _cmdProperties[2].ToString();
            // A new property object is built from name and display name alone, so the stored id is
            // not reused.
            InfoItemProperty p = new SPS2003InfoItemProperty(pName, pDispName, "",
                                                             BusinessLogic.PropertyType.SPS2003);


            int pSetId = int.Parse(_cmdProperties[3].ToString());
            _propertySet = (InfoItemPropertySet)
                container.GetInfoItemByDbId(pSetId, typeof(InfoItemPropertySet));
            _property = p;
            // When restored, the property is always added to `CommitProperties`, unlike in the
            // constructor.
            CommitProperties.Add(_property);

            // The set is wrapped in a new `PropertiesInfoStore` over the set's own store to
            // rebuild the item hierarchy.
            PropertySetItem ps = new PropertySetItem(new PropertiesInfoStore(_propertySet.InfoStore),
                                                     _propertySet);
            PropertyItem pi = new PropertyItem(_property, ps);
            _infoItem = pi;

            int listId = int.Parse(_cmdProperties[4].ToString());
            _list = (SPS2003BaseList)container.GetInfoItemByDbId(listId, typeof(SPS2003BaseList));
            _commitInfoItem = _list;
        }

        /// <summary>
        /// Yields store type, location and URL when an item is set, plus the list name when a list
        /// is set; anywhere from 0 to 4 entries.
        /// </summary>
        public override ArrayList GetParameters()
        {
            ArrayList props = new ArrayList(4);
            if (_infoItem != null)
            {
                props.Add(this.FirstItem.InfoStore.GetType().ToString());
                props.Add(this.FirstItem.InfoStore.Location.ToString());
                props.Add(_infoItem.Url);
            }
            if (_list != null)
            {
                props.Add(this.List.Name);
            }
            return props;
        }
    }
}
