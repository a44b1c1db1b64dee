/*
 * Describes an XML folder source by a path, a URL for opening it and a source id string, and
 * decides whether two folder descriptors match. A match needs the same runtime type, the base
 * store-type check, and both URLs equal with case counted. SourceUid is carried through
 * serialization but not compared.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalneNia
{
    [DataContract]
    [Serializable()]
    public class XmlFolderSourceXmlGenerator : SourceXmlGenerator
    {
        private string _url;
        private string _urlForOpen;
        private string _sourceuid;


        public XmlFolderSourceXmlGenerator()
        {
        }


        /// <summary>
        /// SourceUid stays null after this constructor and is set only through its property.
        /// </summary>
        public XmlFolderSourceXmlGenerator(string storeType, string url, string urlForOpen)
        {
            _sourceInfoStoreType = storeType;
            _url = url;
            _urlForOpen = urlForOpen;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            XmlFolderSourceXmlGenerator folderGenerator = sourceXmlGenerator as XmlFolderSourceXmlGenerator;
            if (folderGenerator == null)
                return false;

            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            XmlFolderSourceXmlGenerator other = sourceXmlGenerator as XmlFolderSourceXmlGenerator;
            // other is the same object as folderGenerator; each URL comparison counts case, so any
            // difference in letter case fails the check.
            if (string.Compare(other.Url, _url) != 0)
                return false;

            // Reached only when Url matched, so the result rests on UrlForOpen alone.
            return string.Compare(other.UrlForOpen, _urlForOpen) == 0;
        }


        /// <summary>
        /// folder Path
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }


        /// <summary>
        /// folder Path
        /// </summary>
        [DataMember]
        public string UrlForOpen
        {
            get { return _urlForOpen; }
            set { _urlForOpen = value; }
        }


        [DataMember]
        public string SourceUid
        {
            get { return _sourceuid; }
            set { _sourceuid = value; }
        }
    }
}
