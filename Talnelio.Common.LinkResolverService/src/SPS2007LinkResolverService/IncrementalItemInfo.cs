/*
 * Wire shape for the incremental list and item operations of ILinkResolverService, identifying a
 * list or item by web, list and item IDs plus a unique property pair.
 */
namespace Talnelio.Common.SPS2007LinkResolverService
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class IncrementalItemInfo
    {
        [DataMember]
        public string ListID { get; set; }

        [DataMember]
        public string WebUrl { get; set; }

        [DataMember]
        public string ListUrl { get; set; }

        [DataMember]
        public string ItemID { get; set; }

        [DataMember]
        public string UniqueProp { get; set; }

        [DataMember]
        public string UniquePropVal { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }
    }
}
