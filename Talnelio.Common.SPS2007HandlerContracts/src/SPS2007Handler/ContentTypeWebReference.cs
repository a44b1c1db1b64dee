/*
 * Holds two strings for serialization: a content type id and a web URL.
 */
using System;

using System.ServiceModel;
using Talnelio.Common.Collection;
using System.Runtime.Serialization;



namespace Talnelio.Common.SPS2007Handler
{
    [Serializable]
    public class ContentTypeWebReference
    {
        public ContentTypeWebReference() { }

        [DataMember]
        public string ContentTypeId { get; set; }

        [DataMember]
        public String ContentTypePresentWebUrl { get; set; }
    }
}
