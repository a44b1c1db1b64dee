using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A ContentType element of a feature's element manifest, as the 2010 template manager reads it.
    /// Sealed, ReadOnly and Version keep the attribute text (null when absent).
    /// </summary>
    public class ContentTypeCT
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public string FeatureId { get; set; }
        public string Sealed { get; set; }
        public string ReadOnly { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Empty until the element's Folder child is read.
        /// </summary>
        public List<FolderCT> Folder { get; set; } = new List<FolderCT>();
        public List<FieldRefCT> FieldRefs { get; set; } = new List<FieldRefCT>();
        public List<XmlDocuments> XmlDocument { get; set; }
    }

    /// <summary>
    /// A FieldRef of a content type element.
    /// </summary>
    public class FieldRefCT
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The Folder of a content type element.
    /// </summary>
    public class FolderCT
    {
        public string TargetName { get; set; }
    }

    /// <summary>
    /// An XmlDocument of a content type element's XmlDocuments.
    /// </summary>
    public class XmlDocuments
    {
        public string NamespaceURI { get; set; }
    }
}
