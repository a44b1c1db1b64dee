using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace CalneNia
{
    /// <summary>
    /// Describes a folder in a legacy portal list, located by its parent list Guid and its site
    /// Url.
    /// </summary>
    [DataContract]
    [Serializable()]
    public class SPS2003FolderSourceXmlGenerator : SourceXmlGenerator
    {
        private Guid _parentListUid;
        private string _siteUrl;
        private string _spsId;



        public SPS2003FolderSourceXmlGenerator()
        {
        }


        /// <summary>
        /// The id is stored in SpsId. Similarity never reads it.
        /// </summary>
        public SPS2003FolderSourceXmlGenerator(string storeType, Guid parentListUid, string parentSiteUrl, string id)
        {
            _sourceInfoStoreType = storeType;
            _parentListUid = parentListUid;
            _siteUrl = parentSiteUrl;
            _spsId = id;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            // A null argument, or a non-folder descriptor, gives false before the base comparison
            // runs.
            SPS2003FolderSourceXmlGenerator spsFolderSourceXmlGenerator = sourceXmlGenerator as SPS2003FolderSourceXmlGenerator;
            if (spsFolderSourceXmlGenerator == null)
                return false;

            // The store type is checked first, ignoring case.
            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            // Guids are compared through their string form. ToString always yields the same
            // lower-case format, so this matches Guid equality.
            if (string.Compare(_parentListUid.ToString(), spsFolderSourceXmlGenerator.ParentListUid.ToString()) != 0)
                return false;

            // The site Url comparison is case-sensitive. Because SpsId is not compared, any two
            // folders with the same store type, list and site are reported as similar.
            if (string.Compare(spsFolderSourceXmlGenerator.SiteUrl, _siteUrl) != 0)
                return false;

            return true;
        }


        /// <summary>
        /// id of the list where the folder belongs to
        /// </summary>
        [DataMember]
        public Guid ParentListUid
        {
            get { return _parentListUid; }
            set { _parentListUid = value; }
        }


        /// <summary>
        /// site Url where the folder belongs to
        /// </summary>
        [DataMember]
        public string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }


        /// <summary>
        /// folder unique id in SPS2003 sharerpoint.
        /// </summary>
        [DataMember]
        public string SpsId
        {
            get { return _spsId; }
            set { _spsId = value; }
        }
    }
}
