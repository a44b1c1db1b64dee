/*
 * Abstract base for source descriptors, holding a store type and a property-mapping string shared
 * by every subtype. The XmlInclude and KnownType lists name the concrete subtypes, so
 * XmlSerializer and DataContractSerializer can write and read a subtype held through a base-typed
 * reference. A new subtype has to be added to both lists and to the collection's KnownType list.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace CalneNia
{
    [DataContract]
    [Serializable()]
    [XmlInclude(typeof(FileSystemFileSourceXmlGenerator))]
    [XmlInclude(typeof(SiteSourceXmlGenerator))]
    [XmlInclude(typeof(SPS2003BaseListSourceXmlGenerator))]
    [XmlInclude(typeof(SPS2003FileSourceXmlGenerator))]
    [XmlInclude(typeof(SPS2003FolderSourceXmlGenerator))]
    [XmlInclude(typeof(XmlFolderSourceXmlGenerator))]
    [XmlInclude(typeof(XmlFileSourceXmlGenerator))]
    [XmlInclude(typeof(XmlItemSourceXmlGenerator))]
    [KnownType(typeof(SourceXmlGenerator))]
    [KnownType(typeof(FileSystemFileSourceXmlGenerator))]
    [KnownType(typeof(SiteSourceXmlGenerator))]
    [KnownType(typeof(SPS2003BaseListSourceXmlGenerator))]
    [KnownType(typeof(SPS2003FileSourceXmlGenerator))]
    [KnownType(typeof(SPS2003FolderSourceXmlGenerator))]
    [KnownType(typeof(XmlFolderSourceXmlGenerator))]
    [KnownType(typeof(XmlFileSourceXmlGenerator))]
    [KnownType(typeof(XmlItemSourceXmlGenerator))]
    public abstract class SourceXmlGenerator
    {
        /// <summary>
        /// Protected so that subtype constructors can set the store type directly.
        /// </summary>
        protected string _sourceInfoStoreType;
        private String _relatedPropertyMapping;


        /// <summary>
        /// check if the two source xml generators are similar
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public virtual bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            // Store types are compared ignoring case, so "Sps" and "SPS" match and two nulls
            // match. The argument is dereferenced without a check, and every override shown
            // rejects null before calling here.
            return string.Compare(this.SourceInfoStoreType, sourceXmlGenerator.SourceInfoStoreType, true) == 0;
        }


        [DataMember]
        public string SourceInfoStoreType
        {
            get { return _sourceInfoStoreType; }
            set { _sourceInfoStoreType = value; }
        }

        /// <summary>
        /// Serialized with the descriptor but not compared by IsSimilar and not set by any
        /// constructor shown.
        /// </summary>
        [DataMember]
        public String RelatedPropertyMapping
        {
            get { return _relatedPropertyMapping; }
            set { _relatedPropertyMapping = value; }
        }
    }
}
