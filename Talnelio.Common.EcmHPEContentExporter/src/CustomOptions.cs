/*
 * Holds the exporter's connection and export settings, and produces copies of them with the
 * password removed, encrypted or decrypted. Each of the three methods serializes this instance to
 * XML through Utils and uses XPath to find the Password element under a CustomOptions root. It
 * then edits that element and either returns the remaining inner XML or deserializes the edited
 * XML back into a CustomOptions.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;
using System.Xml;
using System.Xml.XPath;

namespace Talnelio.Common.EcmHPEContentExporter
{
    [Serializable]
    public class CustomOptions : ICustomOptions
    {
        public string ServerName;

        public string Port;

        public string DatasetID;

        public string Username;

        public string Password;

        public bool RememberPassword;

        public bool ExportVersions;
        public string TimeZoneInfoId;
        public bool ExportSecurity;
        public bool ExportLocation;
        public bool ExportCustomRecords;
        public bool ExportCustomProperties;

        public bool ExportOrpanRootDocument;

        public List<string> AdditionalRootFolders;

        /// <summary>
        /// Returns only the root's child elements without the CustomOptions wrapper, so the result
        /// is an XML fragment rather than a whole document.
        /// </summary>
        public string GetPasswordFreeCustomOptions()
        {
            var strOpions = Utils.SerializeToXml(this);
            var doc = new XmlDocument();
            doc.LoadXml(strOpions);
            var ne = doc.CreateNavigator();
            var n = ne.SelectSingleNode("CustomOptions/Password");
            if (n != null)
            {
                n.DeleteSelf();
            }
            return ne.SelectSingleNode("CustomOptions").InnerXml;
        }

        /// <summary>
        /// Only the serialized copy is edited, so this instance keeps its plain password; without a
        /// Password element the options are round-tripped unchanged.
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            var strOptions = Utils.SerializeToXml(this);
            var doc = new XmlDocument();
            doc.LoadXml(strOptions);
            var ne = doc.CreateNavigator();
            var n = ne.SelectSingleNode("CustomOptions/Password");
            if (n != null)
            {
                n.SetValue(Utils.EncryptString(n.Value));
            }
            var ss = ne.SelectSingleNode("CustomOptions").OuterXml;
            return Utils.DeserializeFromXml(ss, typeof(CustomOptions));
        }

        /// <summary>
        /// Same steps as the encrypting method, but passes the stored value through DecryptString.
        /// </summary>
        public object GetPasswordDecryptedCustomOptions()
        {
            var strOptions = Utils.SerializeToXml(this);
            var doc = new XmlDocument();
            doc.LoadXml(strOptions);
            var ne = doc.CreateNavigator();
            var n = ne.SelectSingleNode("CustomOptions/Password");
            if (n != null)
            {
                n.SetValue(Utils.DecryptString(n.Value));
            }
            var ss = ne.SelectSingleNode("CustomOptions").OuterXml;
            return Utils.DeserializeFromXml(ss, typeof(CustomOptions));
        }
    }
}
