/*
 * Holds the switches for a Confluence export and produces copies of them with the password element
 * removed, encrypted or decrypted. Each of those three methods serializes the current object to
 * XML through GetListOfPassWordNode and edits the CustomOptions/Password element in that XML
 * document. It then either returns the edited XML text or deserializes it into a new
 * CustomOptions. The current instance is not changed by any of them.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;


namespace Talnelio.Common.EcmConfluenceExporter
{
    [Serializable()]
    public class CustomOptions : ICustomOptions
    {
        public bool ExportPage;
        public bool ExportComments;
        public bool ExportAttachments;
        public bool ExportBlog;
        public bool IsTargetOnpremise;
        public bool ExportBookMarks;
        public bool ExportVersions;
        public int MaxNosOfVersions;
        public bool ExportSecurity;
        public bool ExportPersonalSpaces;
        public bool ExportEmails;
        public bool ExportAttachmentsAsItems;
        public bool ExportCrossSpaceAttachments;
        public LibraryType ExportedWikiPageLibraryList;
        public bool ExportIncludeMacro;
        public IncludeMacroContentType ExportIncludeMacroContentType;

        [NonSerialized()]
        public string Type;

        public List<string> AdditionalRootFolders;

        /// <summary>
        /// Every export switch starts off except ExportEmails and ExportIncludeMacro, and
        /// MaxNosOfVersions starts at 0; CustomOptionsParser supplies its own defaults, most of
        /// them true.
        /// </summary>
        public CustomOptions()
        {
            ExportPage = false;
            ExportBlog = false;
            ExportComments = false;
            ExportBookMarks = false;
            ExportAttachments = false;
            ExportSecurity = false;
            ExportVersions = false;
            MaxNosOfVersions = 0;
            ExportAttachmentsAsItems = false;
            ExportPersonalSpaces = false;
            ExportCrossSpaceAttachments = false;
            ExportEmails = true;
            ExportIncludeMacro = true;
            ExportIncludeMacroContentType = IncludeMacroContentType.Content;
        }

        /// <summary>
        /// Return the customoptions as a string with xml data , with password removed
        /// </summary>
        public string GetPasswordFreeCustomOptions()
        {
            XPathNavigator xmlNav;
            // The Password node is deleted from the XML document, so the returned text has no
            // Password element at all rather than an empty one.
            foreach (XPathNavigator nav in GetListOfPassWordNode(out xmlNav))
            {
                if (nav != null)
                    nav.DeleteSelf();
            }
            return xmlNav.SelectSingleNode("CustomOptions").OuterXml;
        }

        /// <summary>
        /// change the password into encrypted and return the whole custom options object
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            XPathNavigator xmlNav;
            foreach (XPathNavigator nav in GetListOfPassWordNode(out xmlNav))
            {
                if (nav != null)
                    nav.InnerXml = Utils.EncryptString(nav.InnerXml);
            }
            // Deserializing the edited XML yields a separate object carrying the encrypted
            // password and leaves this instance unchanged.
            return Utils.DeserializeFromXml(xmlNav.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }

        /// <summary>
        /// make the custom options password into plain text and return the whole custom options object
        /// </summary>
        public object GetPasswordDecryptedCustomOptions()
        {
            XPathNavigator xmlNav;
            foreach (XPathNavigator nav in GetListOfPassWordNode(out xmlNav))
            {
                if (nav != null)
                    nav.InnerXml = Utils.DecryptString(nav.InnerXml);
            }
            return Utils.DeserializeFromXml(xmlNav.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }


        /// <summary>
        /// Serializes this object, loads the result into a new XmlDocument and returns a one-item
        /// list holding the Password element. That item is null when the XML has no such element,
        /// which is why each caller checks for null. xmlNav is handed back so callers can read the
        /// edited document afterwards.
        /// </summary>
        private List<XPathNavigator> GetListOfPassWordNode(out XPathNavigator xmlNav)
        {
            var innerXmlString = Utils.SerializeToXml(this);

            var xDoc = new XmlDocument();
            xDoc.LoadXml(innerXmlString);
            xmlNav = xDoc.CreateNavigator();
            return new List<XPathNavigator>() { xmlNav.SelectSingleNode("CustomOptions/Password") };
        }

    }

}
