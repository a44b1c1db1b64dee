/*
 * Defines four XML-serializable containers, for entities, groups, roles and values, plus plain
 * records for security roles and security entities. Each container keeps a list of MappingPair
 * objects written as repeated Pair elements with Source and Target attributes. Each container
 * saves itself to a file, and loads a new instance from one, through XmlSerializer. The root
 * element takes the class name, so a file saved by one container type can't be read by another.
 * SecurityMapping groups one of each container.
 */
using System.IO;
using System.Xml.Serialization;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporter.Mapping
{
    /// <summary>
    /// Has no constructor, so each of the four containers stays null until assigned.
    /// </summary>
    public class SecurityMapping
    {
        public EntityMapping EntityMapping { get; set; }
        public GroupMapping GroupMapping { get; set; }
        public RoleMapping RoleMapping { get; set; }
        public ValueMapping ValueMapping { get; set; }
    }
    public class SecurityRole
    {
        public string Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// Read-only and returns Name unchanged, unlike MappingSecurityEntity.FullName, which adds
        /// the Sid.
        /// </summary>
        public string FullName => Name;
        public bool IsVisible
        {
            get;
            set;
        }
    }
    public class MappingSecurityEntity
    {
        public string Email
        {
            get;
            set;
        }
        public string Sid
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string DisplayName
        {
            get;
            set;
        }
        public bool IsGroup
        {
            get;
            set;
        }
        public string FullName
        {
            // For DisplayName "Sales" and Sid "S-1" this gives "Sales (S-1)"; a null part
            // concatenates as empty text.
            get { return DisplayName + " (" + Sid + ")"; }
        }
        public bool IsVisible
        {
            get;
            set;
        }
    }

    public class EntityMapping
    {
        public EntityMapping()
        {
            // Starting with an empty list keeps Pair non-null for new instances and gives the
            // deserializer a list to fill.
            Pair = new System.Collections.Generic.List<MappingPair>();
        }

        /// <summary>
        /// XmlElement on a list writes each item as a Pair element directly under the root, with no
        /// wrapping element.
        /// </summary>
        [XmlElement]
        public System.Collections.Generic.List<MappingPair> Pair
        {
            get;
            set;
        }

        /// <summary>
        /// Write a map to a given filename
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            // StreamWriter replaces any existing file and writes UTF-8.
            XmlSerializer serializer = new XmlSerializer(typeof(EntityMapping));
            using (StreamWriter sw = new StreamWriter(filename))
            {
                serializer.Serialize(sw, this);
            }
        }

        /// <summary>
        /// Load a new security mapping from a given filename
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static EntityMapping ReadFromFile(string filename)
        {
            // Deserialize throws InvalidOperationException for malformed XML or a root other than
            // EntityMapping; a missing file fails earlier in StreamReader.
            XmlSerializer serializer = new XmlSerializer(typeof(EntityMapping));

            using (var sr = new StreamReader(filename))
            {
                return (EntityMapping)serializer.Deserialize(sr);
            }
        }
    }

    /// <summary>
    /// Its XML layout, a ValueMapping root holding Pair elements with Source and Target attributes,
    /// is the same layout ValuePair.Save writes.
    /// </summary>
    public class ValueMapping
    {
        public ValueMapping()
        {
            Pair = new System.Collections.Generic.List<MappingPair>();
        }
        [XmlElement]
        public System.Collections.Generic.List<MappingPair> Pair
        {
            get;
            set;
        }
        /// <summary>
        /// Write a map to a given filename
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ValueMapping));
            using (StreamWriter sw = new StreamWriter(filename))
            {
                serializer.Serialize(sw, this);
            }
        }
        /// <summary>
        /// Load a new security mapping from a given filename
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ValueMapping ReadFromFile(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ValueMapping));

            using (var sr = new StreamReader(filename))
            {
                return (ValueMapping)serializer.Deserialize(sr);
            }
        }
    }

    /// <summary>
    /// Same structure and file handling as EntityMapping, with GroupMapping as the root element.
    /// </summary>
    public class GroupMapping
    {
        public GroupMapping()
        {
            Pair = new System.Collections.Generic.List<MappingPair>();
        }

        [XmlElement]
        public System.Collections.Generic.List<MappingPair> Pair
        {
            get;
            set;
        }

        /// <summary>
        /// Write a map to a given filename
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GroupMapping));
            using (StreamWriter sw = new StreamWriter(filename))
            {
                serializer.Serialize(sw, this);
            }
        }

        /// <summary>
        /// Load a new security mapping from a given filename
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static GroupMapping ReadFromFile(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GroupMapping));

            using (var sr = new StreamReader(filename))
            {
                return (GroupMapping)serializer.Deserialize(sr);
            }
        }
    }

    /// <summary>
    /// Same structure and file handling as EntityMapping, with RoleMapping as the root element.
    /// </summary>
    public class RoleMapping
    {
        public RoleMapping()
        {
            Pair = new System.Collections.Generic.List<MappingPair>();
        }

        [XmlElement]
        public System.Collections.Generic.List<MappingPair> Pair
        {
            get;
            set;
        }

        /// <summary>
        /// Write a map to a given filename
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(RoleMapping));
            using (StreamWriter sw = new StreamWriter(filename))
            {
                serializer.Serialize(sw, this);
            }
        }

        /// <summary>
        /// Load a new security mapping from a given filename
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static RoleMapping ReadFromFile(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(RoleMapping));

            // Read the roles
            using (var sr = new StreamReader(filename))
            {
                return (RoleMapping)serializer.Deserialize(sr);
            }
        }
    }

    /// <summary>
    /// Holds a value pair
    /// </summary>
    public class MappingPair
    {
        /// <summary>
        /// Written as an attribute of Pair; a null value leaves the attribute out, and reading back
        /// such a file gives null again.
        /// </summary>
        [XmlAttribute]
        public string Source { get; set; }
        [XmlAttribute]
        public string Target { get; set; }
    }
}
