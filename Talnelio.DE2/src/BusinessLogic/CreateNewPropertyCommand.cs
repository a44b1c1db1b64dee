/*
 * Adds one property to a property set as an undoable-style command object. The constructor rejects
 * a null set or property. The command is enabled only while the set's info store allows
 * modifications. Executing it first appends the property to the set, then asks the info store to
 * update that set in all composites, passing a one-element list that holds only the new property.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Commands;


namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Responsible for creating a new property in a propertyset.
    /// </summary>
    public class CreateNewPropertyCommand : Command
    {
        private readonly InfoItemProperty _property;
        private readonly InfoItemPropertySet _propertySet;

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="propertySet"></param>
        /// <param name="property"></param>
        public CreateNewPropertyCommand(InfoItemPropertySet propertySet, InfoItemProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            if (propertySet == null)
                throw new ArgumentNullException("propertySet");
            _propertySet = propertySet;
            _property = property;
        }


        public override bool CanExecuteAsync
        {
            get { return true; }
        }


        protected override bool ConcreteEnabled
        {
            get { return _propertySet.InfoStore.AllowsModifications; }
        }

        protected override bool ConcreteExecute()
        {
            _propertySet.Add(_property);
            var properties = new List<InfoItemProperty>() {_property};
            // Runs after Add, so the store updates a set that already contains the property; the
            // list names just this one property as the changed entry.
            _propertySet.InfoStore.UpdatePropertySetInAllComposites(_propertySet, properties);
            return true;
        }
    }
}
