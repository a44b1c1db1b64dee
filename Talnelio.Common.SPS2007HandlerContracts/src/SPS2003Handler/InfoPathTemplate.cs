/*
 * Holds five string members of a serializable template record, all set to empty by the
 * constructor; ExistInSP treats a non-empty ContentTypeId as the sign that the template exists.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2003Handler
{
    [DataContract]
    public class InfoPathTemplate
    {
        [DataMember]
        public string Id { get; set; }
      
        [DataMember]
        public string ContentTypeId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string PhysicalPath { get; set; }
        public InfoPathTemplate()
        {
            Id = string.Empty;
            ContentTypeId = string.Empty;
            Title = string.Empty;
            Description = string.Empty;
            PhysicalPath = string.Empty;
        }
        /// <summary>
        /// IsNullOrEmpty also covers null, which a deserialized instance can hold because
        /// DataContractSerializer does not run the constructor.
        /// </summary>
        public bool ExistInSP()
        {
            return (!String.IsNullOrEmpty(this.ContentTypeId));
        }

    }
}
