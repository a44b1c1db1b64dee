/*
 * Models the filter property list that CustomFilterSection reads from configuration. Each
 * <property> tag has required "id", "title" and "type" attributes, and may contain a nested
 * choices list. That nested list reuses ChoiceElementCollection, so a property's allowed values
 * are written as <choice> tags inside it. The collection keys entries by their id, and callers
 * read them back by position through the integer indexer.
 */
using System;
using System.Configuration;


namespace Talnelio.Common.EcmExporter.Config.CustomFilter
{

    #region Element

    public class FilterPropertyElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
        public string Id
        {
            get { return (string)this["id"]; }
        }

        /// <summary>
        /// Name returns the "title" attribute, not an attribute called "name".
        /// </summary>
        [ConfigurationProperty("title", IsRequired = true)]
        public string Name
        {
            get { return (string)this["title"]; }
        }
        
        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return (string)this["type"]; }
        }

        /// <summary>
        /// The choices element is optional. As an element-typed configuration property, it is still
        /// created as an empty collection when the tag is absent.
        /// </summary>
        [ConfigurationProperty("choices", IsRequired = false)]
        public ChoiceElementCollection Choices
        {
            get { return (ChoiceElementCollection)this["choices"]; }
        }
    }

    #endregion


    #region Collection

    [ConfigurationCollection(typeof(FilterPropertyElement))]
    public class FilterPropertyElementCollection : ConfigurationElementCollection
    {
        internal const string PropertyName = "property";

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        protected override string ElementName
        {
            get { return PropertyName; }
        }

        protected override bool IsElementName(string elementName)
        {
            return elementName.Equals(PropertyName, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new FilterPropertyElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Keys by Id, which matches the IsKey flag on the "id" attribute.
            return ((FilterPropertyElement)element).Id;
        }

        public FilterPropertyElement this[int index]
        {
            get { return (FilterPropertyElement)BaseGet(index); }
        }
    }

    #endregion

}
