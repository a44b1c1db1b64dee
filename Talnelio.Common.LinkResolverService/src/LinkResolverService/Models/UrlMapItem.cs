/*
 * Settable, serializable implementation of IUrlMapItem and one of the two concrete types
 * ILinkResolverServiceV2 registers as known, which lets RegisterUrlItem and RegisterUrlItems
 * accept it behind the interface.
 */
namespace Talnelio.Common.LinkResolverService.Models
{
    using System.Runtime.Serialization;
    using Talnelio.Common.LinkResolverService.Interfaces;

    [DataContract]
    public class UrlMapItem : IUrlMapItem
    {
        [DataMember]
        public string EcmType { get; set; }

        [DataMember]
        public string SourceItemId { get; set; }

        [DataMember]
        public string TargetUrl { get; set; }

        [DataMember]
        public string ExtraData { get; set; }

        [DataMember]
        public string TargetParentId { get; set; }

        [DataMember]
        public bool IsLeafItem { get; set; }

        /// <summary>
        /// Column1 to Column8 are opaque string slots; each is serialized under its own property
        /// name, so renaming one changes the wire contract.
        /// </summary>
        [DataMember]
        public string Column1 { get; set; }

        [DataMember]
        public string Column2 { get; set; }

        [DataMember]
        public string Column3 { get; set; }

        [DataMember]
        public string Column4 { get; set; }

        [DataMember]
        public string Column5 { get; set; }

        [DataMember]
        public string Column6 { get; set; }

        [DataMember]
        public string Column7 { get; set; }

        [DataMember]
        public string Column8 { get; set; }
    }
}
