using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Talnelio.DE2.SPS2003.Models
{
    /// <summary>
    /// Represents a concreate "entity" (User or Group).
    /// </summary>
    [XmlRoot(ElementName = "Entity")]
    public class Entity
    {
        /// <summary>
        /// All attributes stay strings as read from the XML, IsGroup included, so no value is
        /// parsed or checked while the file is loaded.
        /// </summary>
        [XmlAttribute(AttributeName = "DisplayName")]
        public string DisplayName { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "Sid")]
        public string Sid { get; set; }
        [XmlAttribute(AttributeName = "Email")]
        public string Email { get; set; }
        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }
        [XmlAttribute(AttributeName = "IsGroup")]
        public string IsGroup { get; set; }
    }

    /// <summary>
    /// This class is a proxy for XML file which holds the user and group list.
    /// </summary>
    [XmlRoot(ElementName = "Entities")]
    public class Entities
    {
        [XmlElement(ElementName = "Entity")]
        public List<Entity> Entity { get; set; }

        /// <summary>
        /// Read Entities from TzOnlineUserandGroups.xml file.
        /// </summary>
        /// <returns></returns>
        public static Entities FromFile()
        {
            //if TzOnlineUserandGroups.xml does not exist then return nothing.
            if (!File.Exists(@"TzOnlineUserandGroups.xml"))
            {
                // A missing file gives null rather than an empty list, so callers must null-check
                // before using Entity.
                return null;
            }

            //Read TzOnlineUserandGroups.xml if exist.
            XmlSerializer reader = new XmlSerializer(typeof(Entities));
            // The relative path resolves against the process working directory, not the assembly
            // folder.
            using (StreamReader file = new StreamReader(@"TzOnlineUserandGroups.xml"))
            {
                Entities entities = (Entities) reader.Deserialize(file);
                if (entities.Entity == null)
                {
                    // An Entities root with no Entity children deserializes with a null list; an
                    // empty list lets callers enumerate without a null check.
                    entities.Entity = new List<Entity>(0);
                }
                return entities;
            }
        }
    }
}
