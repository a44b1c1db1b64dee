/*
 * Describes a file-system source by a single path string and decides whether two such descriptors
 * refer to the same file. Two descriptors are similar only when the other is the same runtime
 * type, passes the base store-type check, and has a path equal to this one when case is ignored.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace CalneNia
{
    [DataContract]
    [Serializable()]
    public class FileSystemFileSourceXmlGenerator : SourceXmlGenerator
    {
        private string _url;


        public FileSystemFileSourceXmlGenerator()
        {
        }


        public FileSystemFileSourceXmlGenerator(string storeType, string url)
        {
            this.SourceInfoStoreType = storeType;
            _url = url;
        }


        /// <summary>
        /// check if the two source xml generators are similar.
        /// </summary>
        /// <param name="sourceXmlGenerator"></param>
        /// <returns></returns>
        public override bool IsSimilar(SourceXmlGenerator sourceXmlGenerator)
        {
            FileSystemFileSourceXmlGenerator fileSystemFileSourceXmlGenerator = sourceXmlGenerator as FileSystemFileSourceXmlGenerator;
            if (fileSystemFileSourceXmlGenerator == null)
                return false;

            if (!base.IsSimilar(sourceXmlGenerator))
                return false;

            // The third argument makes the comparison ignore case, so "Docs\A.txt" and
            // "docs\a.txt" match; two null paths also compare equal and count as similar.
            if (string.Compare(_url, ((FileSystemFileSourceXmlGenerator)sourceXmlGenerator).Url, true) != 0)
                return false;

            return true;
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
    }
}
