/*
 * Holds the eRoom export switches and reads them from XML. CustomOptionsParser.GetCustomOptions
 * builds a CustomOptions from a node, taking each value from an attribute or a child element of
 * the same name and falling back to a default. The resulting object is turned into XML by
 * GetPasswordFreeCustomOptions and returned as is by the two password methods.
 */
#region

using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporter;

#endregion

namespace Talnelio.Common.EcmERoomExporter
{
    /// <summary>
    /// Every option is a public field, and every boolean starts as false.
    /// </summary>
    [Serializable]
    public class CustomOptions : ICustomOptions
    {
        public bool ExportVersions = false;
        public bool ExportAttachmentsVersions = false;
        public bool ExportAttachmentsAsItems = false;
        public bool ExportAnnouncements = false;
        public bool ExportContainerFiles = false;
        public bool ExportFiles = false;
        public bool ExportDiscussions = false;
        public bool ExportCalender = false;
        public bool ExportNote = false;
        public bool ExportMails = false;
        public bool ExportLinks = false;
        public bool ExportPoll = false;
        public bool ExportDatabase = false;
        public bool ExportProjectPlan = false;
        public bool ExportAsAspxOrHtml = false;
        public bool ExportLinksAsLink = false;
        public string ExportLinkAsAspxOrHtmlFile;
        /// <summary>
        /// Not read as a flag: the parser maps a true ExportDashboard value to AsEntityFile, and a
        /// false or missing value to AsSnapshot.
        /// </summary>
        public ExportDashboardBehavior ExportDashboard;
        public bool ExportVersionsCommentsAsComments = false;
        public bool ExportVersionsCommentsAsMetadata = false;
        public bool ExportCommentsAsText = false;
        public bool ExportCommentsAsHtml = false;
        public bool ExportSecurity = false; 
        
        public string GetPasswordFreeCustomOptions()
        {
            return Utils.SerializeToXml(this);
        }

        /// <summary>
        /// None of the fields is treated as a password, so the same instance is returned unchanged
        /// for both the encrypted and the decrypted form.
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            return this;
        }

        public object GetPasswordDecryptedCustomOptions()
        {
            return this;
        }
    }

    public class CustomOptionsParser : ICustomOptionsParser
    {
        public object GetCustomOptions(XmlNode node)
        {
            // Every boolean defaults to false when it is absent or cannot be parsed;
            // ExportLinkAsAspxOrHtmlFile defaults to the string HTML.
            return new CustomOptions
                       {
                           ExportVersions = GetBoolValue(node, "ExportVersions", false),
                           ExportAttachmentsAsItems = GetBoolValue(node, "ExportAttachmentsAsItems", false),
                           ExportAttachmentsVersions = GetBoolValue(node, "ExportAttachmentsVersions", false),
                           ExportDashboard = GetBoolValue(node, "ExportDashboard", false)? ExportDashboardBehavior.AsEntityFile: ExportDashboardBehavior.AsSnapshot,
                           ExportLinksAsLink = GetBoolValue(node, "ExportLinksAsLink", false),
                           ExportSecurity = GetBoolValue(node, "ExportSecurity", false),
                           ExportAnnouncements = GetBoolValue(node, "ExportAnnouncements", false),
                           ExportFiles = GetBoolValue(node, "ExportFiles", false),
                           ExportDiscussions = GetBoolValue(node, "ExportDiscussions", false),
                           ExportCalender = GetBoolValue(node, "ExportCalender", false),
                           ExportNote = GetBoolValue(node, "ExportNote", false),
                           ExportMails = GetBoolValue(node, "ExportMails", false),
                           ExportLinks = GetBoolValue(node, "ExportLinks", false),
                           ExportPoll = GetBoolValue(node, "ExportPoll", false),
                           ExportDatabase = GetBoolValue(node, "ExportDatabase", false),
                           ExportProjectPlan = GetBoolValue(node, "ExportProjectPlan", false),
                           ExportVersionsCommentsAsComments  = GetBoolValue(node, "ExportVersionsCommentsAsComments", false),
                           ExportVersionsCommentsAsMetadata = GetBoolValue(node, "ExportVersionsCommentsAsMetadata", false),
                           ExportCommentsAsText = GetBoolValue(node, "ExportCommentsAsText", false),
                           ExportCommentsAsHtml = GetBoolValue(node, "ExportCommentsAsHtml", false),
                           ExportLinkAsAspxOrHtmlFile = GetStringValue(node, "ExportLinkAsAspxOrHtmlFile", "HTML"),
                           ExportAsAspxOrHtml = GetBoolValue(node, "ExportAsAspxOrHtml", false),
                           ExportContainerFiles = GetBoolValue(node, "ExportContainerFiles", false)
                       };
        }

        /// <summary>
        /// Looks for an attribute named name first, then a child element with that name, then falls
        /// back to the default. An attribute that is present is returned even when its value is
        /// empty, so the child element is not checked in that case.
        /// </summary>
        static string GetStringValue(XmlNode node, string name, string defaultVal)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr != null) return attr.Value;

            XmlNode n = node.SelectSingleNode(name);
            if (n != null) return n.InnerText;

            return defaultVal;
        }

        /// <summary>
        /// Uses the same lookup order as GetStringValue and parses with Boolean.TryParse, which
        /// accepts true or false in any letter case. A non-empty attribute decides the result on
        /// its own: ExportFiles="yes" gives the default false, and no child element is checked. An
        /// empty attribute is skipped, and the child element's text is tried instead.
        /// </summary>
        static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
        {
            bool val;
            // Attributes is null for node types that cannot carry attributes, so those nodes go
            // straight to the element lookup.
            if (node.Attributes != null)
            {
                XmlAttribute attr = node.Attributes[name];
                if (attr != null)
                {
                    String strVal = attr.Value;
                    if (!String.IsNullOrEmpty(strVal))
                    {
                        return Boolean.TryParse(strVal, out val) ? val : defaultVal;
                    }
                }
            }

            var n = node.SelectSingleNode(name);
            if (n != null)
                return Boolean.TryParse(n.InnerText, out val) ? val : defaultVal;

            return defaultVal;
        }
    }
}
