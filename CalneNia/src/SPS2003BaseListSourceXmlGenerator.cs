using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalneNia
{
    /// <summary>
    /// Describes a legacy portal list, identified by the pair of its Guid Uid and its integer Id.
    /// </summary>
    [DataContract]
    [Serializable()]
    public class SPS2003BaseListSourceXmlGenerator : SourceXmlGenerator
    {
        private Guid _uid;
        private int _id;
        private string _listUrl;
        private string _relativeUrl;


        public SPS2003BaseListSourceXmlGenerator()
        {
        }


        /// <summary>
        /// listUrl and relativeUrl are stored only for serialization. Similarity never reads them.
        /// </summary>
        public SPS2003BaseListSourceXmlGenerator(string storeType, Guid uid, int id, string listUrl, string relativeUrl)
        {
            _sourceInfoStoreType = storeType;
            _uid = uid;
            _id = id;
            _listUrl = listUrl;
            _relativeUrl = relativeUrl;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            // Null or a different descriptor type gives false, so the cast result used below is never null.
            SPS2003BaseListSourceXmlGenerator spsListSourceXmlGenerator = sourceXmlGenerator as SPS2003BaseListSourceXmlGenerator;
            if (spsListSourceXmlGenerator == null)
                return false;

            // The store type must match, ignoring case, before the identifiers are checked.
            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            // Id is checked first, then Uid. Both must be equal. ListUrl and RelativeUrl are
            // ignored, so two lists with the same Id and Uid but different URLs count as similar.
            if (spsListSourceXmlGenerator.Id == _id)
                return spsListSourceXmlGenerator.Uid == _uid;
            
            else
                return false;
        }


        /// <summary>
        /// file's uid
        /// </summary>
        [DataMember]
        public Guid Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }


        /// <summary>
        /// file's id
        /// </summary>
        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }


        /// <summary>
        /// list's Url where the file belongs to
        /// </summary>
        [DataMember]
        public string ListUrl
        {
            get { return _listUrl; }
            set { _listUrl = value; }
        }


        /// <summary>
        /// relative url where the file belongs to
        /// </summary>
        [DataMember]
        public string RelativeUrl
        {
            get { return _relativeUrl; }
            set { _relativeUrl = value; }
        }
    }
}
