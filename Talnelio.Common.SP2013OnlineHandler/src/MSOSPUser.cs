/*
 * Represents a SharePoint user or domain group that is read from web-service XML and written back
 * as XML. BuildSPUserFormXml reads eight attributes of a node, fills in a missing Sid and passes
 * the values to the full constructor. Xml writes those same eight attribute names, while XmlBrief
 * writes only four descriptive ones.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

namespace Talnelio.Common.SP2013OnlineHandler
{
    [Serializable]
    public class MSOSPUser : MSOSPSecurityEntity
    {
        //A parameterless constructor is required for WCF serialization
        public MSOSPUser() { }

        /// <summary>
        /// The base receives spsId and loginName, while the name argument is stored in this class's
        /// own Name property. SpsId here is its own auto-property and is set separately.
        /// </summary>
        public MSOSPUser(string spsId, string sid, string name, string loginName, string email, string notes, bool isSiteCollectionAdmin, bool isDomainGroup)
            : base(spsId, loginName)
        {
            SpsId = spsId;
            Sid = sid;
            Notes = notes;
            Name = name;
            LoginName = loginName;
            Email = email;
            IsSiteCollectionAdmin = isSiteCollectionAdmin;
            IsDomainGroup = isDomainGroup;
        }

        /// <summary>
        /// Returns the same value as IsDomainGroup; there is no separate group flag.
        /// </summary>
        public bool IsGroup
        {
            get { return IsDomainGroup; }
        }

        /// <summary>
        /// Parses the string as a whole XML document and builds the user from its root element.
        /// </summary>
        public static MSOSPUser BuildSPUserFormXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            return BuildSPUserFormXml(xmlDoc.DocumentElement);
        }

        public static MSOSPUser BuildSPUserFormXml(XmlNode xmlNode)
        {
            string spsId = SPSRemoteUtils.GetNodeAttr(xmlNode, "ID");
            string sid = SPSRemoteUtils.GetNodeAttr(xmlNode, "Sid");
            string name = SPSRemoteUtils.GetNodeAttr(xmlNode, "Name");
            string loginName = SPSRemoteUtils.GetNodeAttr(xmlNode, "LoginName");
            string email = SPSRemoteUtils.GetNodeAttr(xmlNode, "Email");
            string notes = SPSRemoteUtils.GetNodeAttr(xmlNode, "Notes");
            bool isSiteAdmin = SPSRemoteUtils.GetNodeAttrBool(xmlNode, "IsSiteAdmin");
            bool isDomainGroup = SPSRemoteUtils.GetNodeAttrBool(xmlNode, "IsDomainGroup");

            if (string.IsNullOrEmpty(sid))
            {
                sid = loginName ?? name;
            }

            return new MSOSPUser(spsId, sid, name, loginName, email, notes, isSiteAdmin, isDomainGroup);
        }

        [XmlIgnore]
        public string Xml
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Without WriteStartDocument the output is one User element with no XML
                // declaration; bool.ToString writes the two flags as "True" or "False".
                using (StringWriter sw = new StringWriter(stringBuilder))
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(sw))
                    {
                        xmlWriter.WriteStartElement("User");
                        xmlWriter.WriteAttributeString("ID", SpsId);
                        xmlWriter.WriteAttributeString("Sid", Sid);
                        xmlWriter.WriteAttributeString("Name", Name);
                        xmlWriter.WriteAttributeString("LoginName", LoginName);
                        xmlWriter.WriteAttributeString("Email", Email);
                        xmlWriter.WriteAttributeString("Notes", Notes);
                        xmlWriter.WriteAttributeString("IsSiteAdmin", IsSiteCollectionAdmin.ToString());
                        xmlWriter.WriteAttributeString("IsDomainGroup", IsDomainGroup.ToString());
                        xmlWriter.WriteEndElement();
                        xmlWriter.Close();
                    }
                return stringBuilder.ToString();
            }
        }

        [XmlIgnore]
        public string XmlBrief
        {
            get
            {
                // Writes only the four descriptive attributes, leaving out ID, Sid and both flags.
                StringBuilder stringBuilder = new StringBuilder();
                using (StringWriter sw = new StringWriter(stringBuilder))
                using (XmlTextWriter xmlWriter = new XmlTextWriter(sw))
                {
                    xmlWriter.WriteStartElement("User");
                    xmlWriter.WriteAttributeString("Name", Name);
                    xmlWriter.WriteAttributeString("LoginName", LoginName);
                    xmlWriter.WriteAttributeString("Email", Email);
                    xmlWriter.WriteAttributeString("Notes", Notes);
                    xmlWriter.WriteEndElement();
                    xmlWriter.Close();
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Returns LoginName, which may be null, so formatting a user shows its login name rather
        /// than its display name.
        /// </summary>
        public override string ToString()
        {
            return LoginName;
        }

        public string SpsId { get; set; }
        public string Sid { get; set; }
        public string Notes { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string LoginName { get; set; }
        public bool IsSiteCollectionAdmin { get; set; }
        public bool IsDomainGroup { get; set; }
    }
}
