/*
 * Describes an XML file source by a URL, a URL for opening it and two id strings, and decides
 * whether two such descriptors match. A match needs the same runtime type, the base store-type
 * check, and both URLs equal with case counted. Uid and SourceUid are never compared.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace CalneNia
{
    [DataContract]
    [Serializable()]
    public class XmlFileSourceXmlGenerator : SourceXmlGenerator
    {
        private string _url;
        private string _urlForOpen;
        private string _uid;
        private string _sourceuid;


        public XmlFileSourceXmlGenerator()
        {
        }


        /// <summary>
        /// Uid and SourceUid stay null here and get values only through their property setters,
        /// which a deserializer also uses.
        /// </summary>
        public XmlFileSourceXmlGenerator(string storeType, string url, string urlForOpen)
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
            XmlFileSourceXmlGenerator fileGenerator = sourceXmlGenerator as XmlFileSourceXmlGenerator;
            if (fileGenerator == null)
                return false;

            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            // This is the same object as fileGenerator, and the earlier null check means the cast
            // is not null.
            XmlFileSourceXmlGenerator other = sourceXmlGenerator as XmlFileSourceXmlGenerator;
            if (string.Compare(other.Url, _url) != 0)
                return false;

            // Reached only when Url matched, so the result rests on UrlForOpen alone; "a.xml"
            // against "A.xml" gives false.
            return string.Compare(other.UrlForOpen, _urlForOpen) == 0;
        }


        /// <summary>
        /// file's Path
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }


        /// <summary>
        /// file's Path
        /// </summary>
        [DataMember]
        public string UrlForOpen
        {
            get { return _urlForOpen; }
            set { _urlForOpen = value; }
        }


        [DataMember]
        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }


        [DataMember]
        public string SourceUid
        {
            get { return _sourceuid; }
            set { _sourceuid = value; }
        }
    }
}
