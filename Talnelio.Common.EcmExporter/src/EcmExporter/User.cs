using System;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Represents a user (security principal) of the source system.
    /// </summary>
    [Serializable]
    public class User : SecurityEntity
    {
        /// <summary>
        /// Xml name of a user in the export file; the attributes are the ones the XmlStore reads.
        /// </summary>
        public const string ExportRoot = "user";

        /// <summary>
        /// Default ctor. For serialization.
        /// </summary>
        public User()
        {
        }

        public User(string id, string loginName, string fullName, string email)
            : base(id)
        {
            LoginName = loginName;
            FullName = fullName;
            Email = email;
        }

        public string LoginName { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(ExportRoot);
            writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("loginName", LoginName);
            writer.WriteAttributeString("fullName", FullName);
            writer.WriteAttributeString("eMail", Email);
            writer.WriteEndElement();
        }
    }
}
