/*
 * Opens the executable's configuration at a given user level and loads the
 * "reportGroup/mainSection" section, creating and registering it if it is missing. The opened
 * Configuration is kept on the section, so Save writes the changes back to that same file.
 * GetSection is the only way to get an instance, because the constructor is private and only
 * GetSection sets the stored configuration. The section holds an add/remove/clear map of report
 * properties, each pairing a "name" key with an "attribute" value.
 */
using System;
using System.Configuration;

namespace Talnelio.Common.EcmExporter.Config
{
    public sealed class ReportConfigurationSection : ConfigurationSection
    {
        private Configuration _config;

        [ConfigurationProperty("additionalProperties")]
        [ConfigurationCollection(typeof(ReportPropertiesConfigurationElement), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
        public ReportPropertiesConfigurationElementCollection AdditionalProperties
        {
           get { return (ReportPropertiesConfigurationElementCollection)this["additionalProperties"]; }
        }

       private ReportConfigurationSection()
        {
            // This lets the section be defined in roaming and local user files as well as machine
            // and application files, so GetSection can be called with a per-user level.
            SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
        }

        public void Save()
        {
            _config.Save();
        }

        public static ReportConfigurationSection GetSection(ConfigurationUserLevel configLevel)
        {
            var config = ConfigurationManager.OpenExeConfiguration(configLevel);

            var configSection = (ReportConfigurationSection)config.GetSection("reportGroup/mainSection");

            // A missing section is added to the opened configuration, so a later Save writes it
            // into the file.
            if (configSection == null)
            {
                // Create the configuration section
                configSection = new ReportConfigurationSection();

                config.Sections.Add("reportGroup/mainSection", configSection);
            }

            // Save depends on this assignment, which links the section to the file it came from.
            configSection._config = config;
            return configSection;
        }
    }


   public sealed class ReportPropertiesConfigurationElement : ConfigurationElement
   {
       [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
       public string Name
       {
           get { return (string) this["name"]; }
           set { this["name"] = value; }
       }
       [ConfigurationProperty("attribute", IsRequired = true)]
       public string Attribute
       {
           get { return (string) this["attribute"]; }
           set { this["attribute"] = value; }
       }
   }
   
   public class ReportPropertiesConfigurationElementCollection : ConfigurationElementCollection
    {
        public ReportPropertiesConfigurationElementCollection()
        {
            Add(new ReportPropertiesConfigurationElement());
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // Entries are read from and written as add, remove and clear tags, using the item
            // names given on AdditionalProperties.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        protected sealed override ConfigurationElement CreateNewElement()
        {
           return new ReportPropertiesConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ReportPropertiesConfigurationElement)element).Name;
        }

        new public ReportPropertiesConfigurationElement this[string name]
        {
            get { return (ReportPropertiesConfigurationElement) BaseGet(name); }
        }

        public int IndexOf(ReportPropertiesConfigurationElement template)
        {
            return BaseIndexOf(template);
        }

        /// <summary>
        /// The setter removes any entry at the index, then inserts the new element at that same
        /// position, so the order of the list is kept.
        /// </summary>
        new public ReportPropertiesConfigurationElement this[int index]
        {
            get { return (ReportPropertiesConfigurationElement) BaseGet(index); }
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);

                BaseAdd(index, value);
            }
        }

        public void Add(ReportPropertiesConfigurationElement template)
        {
            BaseAdd(template);
        }

        /// <summary>
        /// Passing false means an element whose name already exists does not cause an exception
        /// when it is added.
        /// </summary>
        protected override void BaseAdd(ConfigurationElement element)
        {
            BaseAdd(element, false);
        }

        /// <summary>
        /// Nothing happens unless the element is found; when it is found, it is removed by its Name
        /// key, not by its position.
        /// </summary>
        public void Remove(ReportPropertiesConfigurationElement template)
        {
            if (BaseIndexOf(template) >= 0)
                BaseRemove(template.Name);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        new public void Remove(string name)
        {
            BaseRemove(name);
        }

        public void Clear()
        {
            BaseClear();
        }
    }

}
