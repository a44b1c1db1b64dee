/*
 * Describes one appSettings entry by name, type, categories, description and default. It reads the
 * current value through ConfigurationManager and writes it by editing the running application's
 * .config XML directly. Setting Value saves the value's string form to the file and then refreshes
 * the appSettings section, so later reads in this process see it. ResetToDefault sends the default
 * through that same setter. A static check scans the same file and logs any key that is declared
 * more than once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Talnelio.Common
{
    public class AppSetting
    {
        #region Fields

        private string _name;
        private Type _type;
        private string _description;
        private string _mainCategory;
        private string _subCategory;
        private object _default;

        #endregion Fields

        #region Constructors

        public AppSetting(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        #endregion Constructors

        #region Properties

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public Type Type
        {
            get { return _type; }
            private set { _type = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string MainCategory
        {
            get { return _mainCategory; }
            set { _mainCategory = value; }
        }

        public string SubCategory
        {
            get { return _subCategory; }
            set { _subCategory = value; }
        }

        public object DefaultValue
        {
            get { return _default; }
            set { _default = value; }
        }

        /// <summary>
        /// Returns the raw string from appSettings, or null when the key is absent or the lookup
        /// throws; Type and DefaultValue play no part in the read.
        /// </summary>
        public object Value
        {
            get
            {
                try
                {
                    return ConfigurationManager.AppSettings[Name];
                }
                catch (Exception )
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    // A null value is stored as an empty string, and anything else is stored as
                    // its ToString form.
                    string s = String.Empty;
                    if (value != null)
                    {
                        s = value.ToString();
                    }


                    // store the setting into the file
                    Save(Name, s, true);

                    // Reloading the section lets readers in this process see the new value.
                    ConfigurationManager.RefreshSection("appSettings");
                }
                catch (Exception)
                {
                }
            }
        }

       
        #endregion Properties

        #region Methods

        /// <summary>
        /// The path is the base directory plus the AppDomain friendly name with .config appended,
        /// so an app named App.exe edits App.exe.config. Nothing is written if the root element or
        /// its direct appSettings child is missing.
        /// </summary>
        private static void Save(string key, string value, bool createIfNotExists)
        {
            String appConfigLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + @".config");

            XmlDocument doc = new XmlDocument();
            doc.Load(appConfigLocation);

            XmlElement root = doc.DocumentElement;
            if (root == null)
                return;

            XmlNode targetNode = root.SelectSingleNode("appSettings");
            if (targetNode == null)
                return;

            // A missing key gets a new add element only when createIfNotExists is true; otherwise
            // the document is saved back unchanged.
            XmlNode keyAttr = targetNode.SelectSingleNode("add[@key='" + key + "']");
            if ((null == keyAttr) && createIfNotExists)
            {
                XmlElement newAdd = doc.CreateElement("add");
                XmlAttribute keyAttribute = doc.CreateAttribute("key");
                keyAttribute.Value = key;
                newAdd.Attributes.Append(keyAttribute);
                keyAttr = targetNode.AppendChild(newAdd);
            }
            if(keyAttr != null)
            {
                // Appending a value attribute replaces any existing attribute of the same name on
                // that element.
                XmlAttribute valueAttr = doc.CreateAttribute("value");
                valueAttr.Value = value;
                keyAttr.Attributes.Append(valueAttr);
            }
            doc.Save(appConfigLocation);
        }

        public void ResetToDefault()
        {
            // Goes through the Value setter, so the default is written as its string form and any
            // failure is swallowed the same way.
            Value = DefaultValue;
        }

        /// <summary>
        /// Counts add elements under every appSettings node by their key attribute and logs each
        /// key seen more than once. With no config file it returns before logging anything.
        /// </summary>
        public static void CheckForDuplicateAppKey()
        {
            String appConfigLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + @".config");
            if (!File.Exists(appConfigLocation))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(appConfigLocation);

            XmlNodeList appSettings = doc.SelectNodes("//appSettings/add");

            Dictionary<String, int> inConfigFile = new Dictionary<string, int>();

            if (appSettings != null)
            {
                foreach (XmlNode node in appSettings)
                {
                    var element = node as XmlElement;
                    if (element == null)
                        continue;

                    string key = element.GetAttribute("key");
                    // The first sighting records 1 and each repeat increments it, so a key
                    // declared three times is logged with a count of 3.
                    if (!inConfigFile.ContainsKey(key))
                    {
                        inConfigFile[key] = 1;
                        continue;
                    }
                    inConfigFile[key]++;
                }
            }

            Log.WriteLine(LogLevel.High, typeof(AppSetting).Name, "Checking .config for duplicate keys");

            foreach (var kvp in inConfigFile)
            {
                if (kvp.Value > 1)
                {
                    Log.WriteLine(LogLevel.High, typeof(AppSetting).Name, "Key: [" + kvp.Key + "] was found in .config " + kvp.Value + " times");
                }
            }

            Log.WriteLine(LogLevel.High, typeof(AppSetting).Name, "Finished checking .config for duplicate keys");
        }

        #endregion Methods
    }
}
