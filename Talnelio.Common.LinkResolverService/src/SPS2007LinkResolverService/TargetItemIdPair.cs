/*
 * Result row of the two deployment lookups in ILinkResolverService, pairing a source item URL with
 * its target URL, ID, unique ID, parent, name and value.
 */
namespace Talnelio.Common.SPS2007LinkResolverService
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class TargetItemIdPair
    {
        [DataMember]
        public string SourceItemUrl { get; set; }

        [DataMember]
        public string TargetItemUrl { get; set; }

        [DataMember]
        public string ItemID { get; set; }

        [DataMember]
        public string ItemParent { get; set; }

        [DataMember]
        public string TargetItemUniqueID { get; set; }

        [DataMember]
        public string ItemName { get; set; }

        [DataMember]
        public string ItemValue { get; set; }
    }
}
