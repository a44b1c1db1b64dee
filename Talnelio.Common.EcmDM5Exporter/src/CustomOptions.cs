/*
 * Holds the export settings for this exporter and produces copies of them with the password
 * removed, encrypted or decrypted. Each of the three methods serializes the current instance
 * through Utils.SerializeToXml and edits the CustomOptions/Password element with XPath. It then
 * either returns the XML or deserializes it into a fresh object. None of the methods assigns this
 * instance's fields.
 */
using System.Xml;
using System.Xml.XPath;

using System.Xml.Serialization;

using Talnelio.Common.EcmExporter;


namespace Talnelio.Common.EcmDM5Exporter
{
    public class CustomOptions : ICustomOptions
    {
        public string Username;
        /// <summary>
        /// The XPath in the methods below expects this field as a Password element under a
        /// CustomOptions root, so renaming it stops the password handling.
        /// </summary>
        public string Password;
        public string LibraryName;
        public bool ExportDuplicateItemsOneTime;
        public bool ExportVersions;
        public bool RememberPassword;
        public bool ExportSecurity;
        public string ServerStandardTimeZone;
        

        /// <summary>
        /// Returns the inner XML of the root, which is the child elements without the CustomOptions
        /// wrapper, with Password deleted. When no Password element was serialized, nothing is
        /// removed.
        /// </summary>
        public string GetPasswordFreeCustomOptions()
        {
            string xmlStrippedOptions = Utils.SerializeToXml(this);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStrippedOptions);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator passNav = nav.SelectSingleNode("CustomOptions/Password");
            if (passNav != null)
            {
                passNav.DeleteSelf();
            }

            return nav.SelectSingleNode("CustomOptions").InnerXml;
        }

        /// <summary>
        /// Replaces the password text with the Utils.EncryptString result and rebuilds a
        /// CustomOptions from the edited root element's outer XML.
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            string xmlScrambledOptions = Utils.SerializeToXml(this);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlScrambledOptions);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator passNav = nav.SelectSingleNode("CustomOptions/Password");
            if (passNav != null)
            {
                passNav.SetValue(Utils.EncryptString(passNav.Value));
            }
            return Utils.DeserializeFromXml(nav.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }

        /// <summary>
        /// Mirrors the encrypted variant, but applies Utils.DecryptString to the stored password
        /// text.
        /// </summary>
        public object GetPasswordDecryptedCustomOptions()
        {
            string xmlScrambledOptions = Utils.SerializeToXml(this);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlScrambledOptions);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator passNav = nav.SelectSingleNode("CustomOptions/Password");
            if (passNav != null)
            {
                passNav.SetValue(Utils.DecryptString(passNav.Value));
            }
            return Utils.DeserializeFromXml(nav.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }


    }
}
