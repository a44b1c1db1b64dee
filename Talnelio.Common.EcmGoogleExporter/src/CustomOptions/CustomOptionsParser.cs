/*
 * Builds a CustomOptions from an XML node, reading each setting either as an attribute of the node
 * or as a child element of the same name, with a default for each setting when it is absent.
 * Boolean settings fall back to their default when the text cannot be parsed. The enum-typed
 * format and contact settings go through Enum.Parse, so their text must name a member of the enum.
 * Contact field settings are read only when contact export is enabled.
 */
using System;
using System.Xml;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    /// <summary>
    /// Parses a given node into an IcustomOptions
    /// </summary>
    class CustomOptionsParser : ICustomOptionsParser
    {
        public object GetCustomOptions(XmlNode node)
        {
            CustomOptions options = new CustomOptions();
            // Most boolean settings default to true when absent; DomainLevelExport is the only one
            // read here that defaults to false.
            options.ExportSecurity = GetBoolValue(node, "ExportSecurity", true);
            options.ExportVersion = GetBoolValue(node, "ExportVersion", true);
            options.ExportCalendarTask = GetBoolValue(node, "ExportCalendarTask", true);
            options.MaxVersions = GetStringValue(node, "MaxVersions", string.Empty);
            options.UseSSL = GetBoolValue(node, "UseSSL", true);
            options.DomainLevelExport = GetBoolValue(node, "DomainLevelExport", false);
            options.IsDedicated = GetBoolValue(node, "IsDedicated", true); 
            options.DedicatedDomain = GetStringValue(node, "DedicatedDomain", string.Empty); 

            options.ExportGoogleContacts = GetBoolValue(node, "ExportGoogleContacts", true);
            
            // An absent format setting yields an empty string, which Enum.Parse rejects with an
            // ArgumentException, so these four settings are in effect required.
            options.PresentationsFormat = (PresentationsFormat)Enum.Parse(typeof(PresentationsFormat), GetStringValue(node, "PresentationsFormat", string.Empty));
            options.DocumentsFormat = (DocumentsFormat)Enum.Parse(typeof(DocumentsFormat), GetStringValue(node, "DocumentsFormat", string.Empty));
            options.DrawingsFormat = (DrawingsFormat)Enum.Parse(typeof(DrawingsFormat), GetStringValue(node, "DrawingsFormat", string.Empty));
            options.SpreadsheetsFormat = (SpreadsheetsFormat)Enum.Parse(typeof(SpreadsheetsFormat), GetStringValue(node, "SpreadsheetsFormat", string.Empty));

            // When contact export is off, the four contact enums are not read and keep their
            // default value of zero.
            if (options.ExportGoogleContacts)
            {
                options.ContactsEmails = (EmailAddresses)Enum.Parse(typeof(EmailAddresses), GetStringValue(node, "ContactsEmails", string.Empty));
                options.ContactsIMs = (IMAddresses)Enum.Parse(typeof(IMAddresses), GetStringValue(node, "ContactsIMs", string.Empty));
                options.ContactsPhoneNumbers = (PhoneNumbers)Enum.Parse(typeof(PhoneNumbers), GetStringValue(node, "ContactsPhoneNumbers", string.Empty));
                options.ContactsPostalAddresses = (PostalAddresses)Enum.Parse(typeof(PostalAddresses), GetStringValue(node, "ContactsPostalAddresses", string.Empty));
            }          
            
            return options;
        }

        private static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
        {
            bool result;

            // try as attribute
            XmlAttribute attr = node.Attributes[name];
            // An attribute that is present but empty falls through to the element lookup. A
            // non-empty one that bool.TryParse rejects returns the default at once; for example,
            // UseSSL="yes" gives true.
            if (attr != null)
            {
                string val = attr.Value;
                if (!string.IsNullOrEmpty(val))
                {
                    if (bool.TryParse(val, out result))
                        return result;
                    else
                        return defaultVal;
                }
            }

            // try as element
            XmlNode n = node.SelectSingleNode(name);
            if (n != null)
            {
                if (bool.TryParse(n.InnerText, out result))
                    return result;
                else
                    return defaultVal;
            }

            return defaultVal;
        }

        /// <summary>
        /// Unlike GetBoolValue, an attribute that is present but empty wins here and returns an
        /// empty string without checking for an element.
        /// </summary>
        private static string GetStringValue(XmlNode node, string name, string defaultVal)
        {
            // try as attribute
            XmlAttribute attr = node.Attributes[name];
            if(attr!= null)
            {
                return attr.Value;
            }

            // try as element
            XmlNode n = node.SelectSingleNode(name);
            if(n!= null)
            {
                return n.InnerText;
            }

            return defaultVal;
        }
    }
}
