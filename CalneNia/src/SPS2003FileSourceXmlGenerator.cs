/*
 * Describes a file in a list on a site by the list's Guid, the site URL, an id string and the file
 * URL, and carries them through data-contract and XML serialization. IsSimilar decides from the
 * store type, the parent list Guid and the site URL only. So two descriptors for different files
 * in the same list and site count as similar.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace CalneNia
{
    [DataContract]
    [Serializable()]
    public class SPS2003FileSourceXmlGenerator : SourceXmlGenerator
    {
        private Guid _parentListUid;
        private string _siteUrl;
        private string _spsId;
        private string _fileUrl;



        public SPS2003FileSourceXmlGenerator()
        {
        }


        /// <summary>
        /// The store type is written to the protected base field directly; the id and file URL are
        /// stored here but take no part in IsSimilar.
        /// </summary>
        public SPS2003FileSourceXmlGenerator(string storeType, Guid parentListUid, string parentSiteUrl, string id, string fileUrl)
        {
            _sourceInfoStoreType = storeType;
            _parentListUid = parentListUid;
            _siteUrl = parentSiteUrl;
            _spsId = id;
            _fileUrl = fileUrl;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            SPS2003FileSourceXmlGenerator spsFileSourceXmlGenerator = sourceXmlGenerator as SPS2003FileSourceXmlGenerator;
            if (spsFileSourceXmlGenerator == null)
                return false;

            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            // Both Guids are turned into text before comparing; equal Guids give identical text,
            // so this passes exactly when the Guid values are equal.
            if (string.Compare(_parentListUid.ToString(), spsFileSourceXmlGenerator.ParentListUid.ToString()) != 0)
                return false;

            // Unlike the base store-type check, this comparison counts case, so URLs that differ
            // only in letter case are not similar; two null URLs compare equal.
            if (string.Compare(spsFileSourceXmlGenerator.SiteUrl, _siteUrl) != 0)
                return false;


            return true;
        }


        /// <summary>
        /// id of the list where the file belongs to
        /// </summary>
        [DataMember]
        public Guid ParentListUid
        {
            get { return _parentListUid; }
            set { _parentListUid = value; }
        }


        /// <summary>
        /// site Url where the file belongs to
        /// </summary>
        [DataMember]
        public string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }


        /// <summary>
        /// file unique id in SPS2003 sharerpoint.
        /// </summary>
        [DataMember]
        public string SpsId
        {
            get { return _spsId; }
            set { _spsId = value; }
        }

        [DataMember]
        public string FileUrl
        {
            get { return _fileUrl; }
            set { _fileUrl = value; }
        }
    }
}
