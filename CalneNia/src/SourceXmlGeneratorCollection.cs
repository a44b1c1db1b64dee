/*
 * Dictionary of source descriptors keyed by Guid. Its KnownType list lets DataContractSerializer
 * rebuild each concrete descriptor type stored as a value. Calling Add with a Guid already present
 * throws, while the indexer replaces the existing entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace CalneNia
{
    [KnownType(typeof(SourceXmlGeneratorCollection))]
    [KnownType(typeof(SourceXmlGenerator))]
    [KnownType(typeof(FileSystemFileSourceXmlGenerator))]
    [KnownType(typeof(SiteSourceXmlGenerator))]
    [KnownType(typeof(SPS2003BaseListSourceXmlGenerator))]
    [KnownType(typeof(SPS2003FileSourceXmlGenerator))]
    [KnownType(typeof(SPS2003FolderSourceXmlGenerator))]
    [KnownType(typeof(XmlFolderSourceXmlGenerator))]
    [KnownType(typeof(XmlFileSourceXmlGenerator))]
    [KnownType(typeof(XmlItemSourceXmlGenerator))]
    public class SourceXmlGeneratorCollection : Dictionary<Guid, SourceXmlGenerator>
    {
        public SourceXmlGeneratorCollection()
            : base()
        {
        }
    }
}
