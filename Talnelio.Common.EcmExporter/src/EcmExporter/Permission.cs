/*
 * Describes one permission by a required id, a name, a description and a 64-bit mask, fixed at
 * construction, and writes it as one XML element carrying those four values as attributes.
 */
namespace Talnelio.Common.EcmExporter
{
    using System;
    using System.Xml;

 
    public class Permission : IXmlWritable
    {
        private string id;
        private string name;
        private string description;
        private ulong mask;

        #region Constructor

        /// <summary>
        /// Only the id is checked; name and description may be null.
        /// </summary>
        public Permission(string id, string name, string description, ulong mask)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            //Set properties
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Mask = mask;
        }

        #endregion

        #region Properties

        public string Id
        {
            get { return id; }
            private set { id = value; }
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public string Description
        {
            get { return description; }
            private set { description = value; }
        }

        public ulong Mask
        {
            get { return mask; }
            private set { mask = value; }
        }

        #endregion

        #region IXmlWritable Members

        /// <summary>
        /// No content is written between start and end, so the element has attributes only.
        /// </summary>
        public virtual void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(TzTdxElement.RolePermission);
            writer.WriteAttributeString("id", this.Id);
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString(TzTdxAttribute.Description, this.Description);
            // The mask is written as its decimal number text.
            writer.WriteAttributeString(TzTdxAttribute.Mask, this.Mask.ToString());
            writer.WriteEndElement();
        }

        #endregion
    }
}
