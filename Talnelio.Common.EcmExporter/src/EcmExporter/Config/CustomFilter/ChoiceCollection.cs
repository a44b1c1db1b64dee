/*
 * Defines a configuration section whose "choices" element holds a list of <choice> child tags,
 * each with a required "value" attribute. When the section is read, the configuration system calls
 * CreateNewElement for each tag that IsElementName accepts. The integer indexer then returns the
 * parsed entries in order.
 */
using System;
using System.Configuration;


namespace Talnelio.Common.EcmExporter.Config.CustomFilter
{

    #region Choice

    public class ChoiceElement : ConfigurationElement
    {
        [ConfigurationProperty("value", IsRequired = true)]
        public string choice
        {
            get { return (string)this["value"]; }
        }
    }

    [ConfigurationCollection(typeof(ChoiceElement))]
    public class ChoiceElementCollection : ConfigurationElementCollection
    {
        internal const string PropertyName = "choice";

        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMapAlternate means entries are written as plain <choice> tags, not as
            // add/remove/clear tags.
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        protected override string ElementName
        {
            get { return PropertyName; }
        }

        protected override bool IsElementName(string elementName)
        {
            // Tag names match without regard to case, so both "Choice" and "choice" are taken as
            // entries.
            return elementName.Equals(PropertyName, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ChoiceElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((ChoiceElement)element);
        }

        /// <summary>
        /// Reads an entry by its position in the list; 0 is the first &lt;choice&gt; that was
        /// parsed.
        /// </summary>
        public ChoiceElement this[int index]
        {
            get { return (ChoiceElement)BaseGet(index); }
        }
    }

    #endregion


    #region Section

    public class ChoiceSection : ConfigurationSection
    {
        [ConfigurationProperty("choices")]
        public ChoiceElementCollection Choices
        {
            get { return (ChoiceElementCollection)this["choices"]; }
            set { this["choices"] = value; }
        }
    }

    #endregion

}
