/*
 * Describes a site by its Guid, its URL and a web Guid, and decides whether two site descriptors
 * refer to the same site. A match needs the same runtime type, the base store-type check, an equal
 * Uid and an equal URL. WebId is stored and serialized but never compared.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace CalneNia
{
    [DataContract]
    [Serializable()]
    public class SiteSourceXmlGenerator : SourceXmlGenerator
    {
        private Guid _uid;
        private Guid _webId;
        private string _url;


        public SiteSourceXmlGenerator()
        {
        }


        public SiteSourceXmlGenerator(string storeType, Guid uid, string url, Guid webId)
        {
            _sourceInfoStoreType = storeType;
            _uid = uid;
            _url = url;
            _webId = webId;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            SiteSourceXmlGenerator siteSourceXmlGenerator = sourceXmlGenerator as SiteSourceXmlGenerator;
            if (siteSourceXmlGenerator == null)
                return false;

            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            // Repeats the cast done above; the result is the same non-null object, so s needs no
            // null check.
            SiteSourceXmlGenerator s = sourceXmlGenerator as SiteSourceXmlGenerator;

            if (s.Uid != _uid)
                return false;

            // The comparison counts case, so URLs differing only in letter case give false, while
            // two null URLs give true.
            return string.Compare(s.Url, _url) == 0;
        }


        /// <summary>
        /// Site's Id
        /// </summary>
        [DataMember]
        public Guid Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }


        /// <summary>
        /// Web's Id
        /// </summary>
        [DataMember]
        public Guid WebId
        {
            get { return _webId; }
            set { _webId = value; }
        }


        /// <summary>
        /// Site's Url
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
