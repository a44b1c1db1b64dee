/*
 * A serializable data contract that carries just an Id and Name string pair.
 */
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2003Handler
{
    [DataContract]
    public class ListContentTypeRef
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
