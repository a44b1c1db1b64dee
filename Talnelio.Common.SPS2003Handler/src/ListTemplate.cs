/*
 * Models a list template as an SPList that carries descriptive settings plus a group of flags
 * marked with the nested ListTemplateXmlAttribute. FillPropertiesFromXml finds every property
 * carrying that marker through TypeDescriptor. It reads each one from the XML attribute of the
 * same name on the given node, using ResourceReader. Any exception is logged and swallowed, so the
 * object keeps whatever values were assigned before the failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    [DebuggerDisplayAttribute("Title: {Title} - Properties: {Properties.Count}")]
    public class ListTemplate : SPList
    {
        public ListTemplate()
        {
            // The parameterless and name-based constructors both start with folder creation
            // allowed for the server template.
            ServerTemplateCanCreateFolders = true;
        }

        public ListTemplate(string name, Site parentSite)
            : base(name, null, parentSite, Guid.Empty, false, false)
        {
            ServerTemplateCanCreateFolders = true;
        }

        /// <summary>
        /// Unlike the other two constructors, this one never sets ServerTemplateCanCreateFolders,
        /// so that flag stays false here.
        /// </summary>
        public ListTemplate(string title, string listUrl, int type, bool rootWebOnly, bool requireCheckOut,
                    PropertyCollection properties)
        {
            Title = title;
            Url = listUrl;
            ServerTemplate = type;
            RootWebOnly = rootWebOnly;
            Properties = properties;
            RequireCheckout = requireCheckOut;
        }

        public string DisplayName { get; set; }
        public string Title { get; set; }
        public int Language { get; set; }
        public bool IsHidden { get; set; }
        public bool IsHiddenList { get; set; }
        public bool IsUnique { get; set; }
        public bool RootWebOnly { get; set; }
        public bool ServerTemplateCanCreateFolders { get; set; }

        /// <summary>
        /// This override is its own auto-property, separate from ServerTemplateCanCreateFolders,
        /// and no constructor sets it.
        /// </summary>
        public override bool SupportFolderCreation { get; set; }
        public bool IsCatalog { get; set; }

        #region ListTemplate void XML Attributes

        [ListTemplateXmlAttribute]
        public bool AllowEveryoneViewItems { get; set; }

        [ListTemplateXmlAttribute]
        public bool AlwaysIncludeContent { get; set; }

        [ListTemplateXmlAttribute]
        public bool CacheSchema { get; set; }

        [ListTemplateXmlAttribute]
        public bool Default { get; set; }

        [ListTemplateXmlAttribute]
        public bool DisableAttachments { get; set; }

        [ListTemplateXmlAttribute]
        public bool DisallowContentTypes { get; set; }

        [ListTemplateXmlAttribute]
        public bool DontSaveInTemplate { get; set; }

        [ListTemplateXmlAttribute]
        public bool MustSaveRootFiles { get; set; }

        [ListTemplateXmlAttribute]
        public bool NoCrawl { get; set; }

        [ListTemplateXmlAttribute]
        public bool OnQuickLaunch { get; set; }

        [ListTemplateXmlAttribute]
        public bool UseRootFolderForNavigation { get; set; }

        [ListTemplateXmlAttribute]
        public bool VersioningEnabled { get; set; }

        #endregion  //void Attribute

        #region ListTemplateXMLAttribute Class
        /// <summary>
        /// A marker with no members: only its presence matters, since it is the filter
        /// FillPropertiesFromXml uses, so any property given it is read from XML.
        /// </summary>
        internal sealed class ListTemplateXmlAttribute : Attribute
        { }
        #endregion

        /// <summary>
        ///   This method Fills property objects (other then 
        ///  Title, DisplayName, Url, Metadata, WebURL, Language, Type and ServerTemplate) with values
        /// 
        /// </summary>
        public void FillPropertiesFromXml(XmlNode node)
        {
            try
            {
                // The attribute filter keeps only the marked properties, so Title, Url and the
                // other unmarked members are never touched here.
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, new Attribute[] { new ListTemplateXmlAttribute() });
                foreach (PropertyDescriptor pd in pdc)
                {
                    Object val = null;
                    if (pd.PropertyType == typeof(bool))
                    {
                        // The property name is used as the XML attribute name, with false passed
                        // as the default; for example, NoCrawl is read from a NoCrawl attribute.
                        val = ResourceReader.GetNodeAttrBool(node, pd.Name, false);
                    }
                    else if (pd.PropertyType == typeof(string))
                    {
                        val = ResourceReader.GetNodeAttr(node, pd.Name);
                    }
                    else if (pd.PropertyType == typeof(int))
                    {
                        val = ResourceReader.GetNodeAttrInt(node, pd.Name, 0);
                    }
                    // For a property that is not bool, string or int, val is still null when it is
                    // assigned.
                    pd.SetValue(this, val);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so the properties that come after the failing one
                // keep their earlier values.
                Log.WriteLine("ListTemplateObject", "Failed setting extra properties for list template object.", ex);
            }
        }
    }
}
