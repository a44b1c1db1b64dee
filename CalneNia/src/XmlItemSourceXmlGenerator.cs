/*
 * Describes an XML item source by its file URL, its display URL and two id strings, and decides
 * whether two item descriptors match. A match needs the same runtime type, the base store-type
 * check, and both URLs equal with case counted. Uid and SourceUid take no part in the match.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalneNia
{
    [DataContract]
    [Serializable()]
    public class XmlItemSourceXmlGenerator : SourceXmlGenerator
    {
        private string _url;
        private string _urlForOpen;
        private string _uid;
        private string _sourceuid;


        public XmlItemSourceXmlGenerator()
        {
        }


        /// <summary>
        /// Arguments are stored as given with no null or empty check; Uid and SourceUid remain null
        /// until they are assigned.
        /// </summary>
        public XmlItemSourceXmlGenerator(string storeType, string url, string urlForOpen)
        {
            _sourceInfoStoreType = storeType;
            _urlForOpen = urlForOpen;
            _url = url;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            XmlItemSourceXmlGenerator itemGenerator = sourceXmlGenerator as XmlItemSourceXmlGenerator;
            if (itemGenerator == null)
                return false;

            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            XmlItemSourceXmlGenerator other = sourceXmlGenerator as XmlItemSourceXmlGenerator;
            // other is the same object as itemGenerator and is already known not to be null; a
            // null Url on both sides compares equal and passes.
            if (string.Compare(other.Url, _url) != 0)
                return false;

            // Only UrlForOpen is left to decide; "Item.xml" against "item.xml" gives false.
            return string.Compare(other.UrlForOpen, _urlForOpen) == 0;
        }


        /// <summary>
        /// item file's url
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }


        /// <summary>
        /// item display url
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
