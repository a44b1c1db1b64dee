using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    /// <summary>
    /// Base of the site, list and folder tree. Parent links upward; a site, list or folder can be a
    /// parent. The known types let a site, list or folder travel where an item is declared (Mono's
    /// WCF does not apply the operations' ServiceKnownType).
    /// </summary>
    [DataContract]
    [KnownType(typeof(SpSite))]
    [KnownType(typeof(SpList))]
    [KnownType(typeof(SpFolder))]
    public class SpItem
    {
        [DataMember]
        public Guid GUID { get; set; }
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string SiteUrl { get; set; }
        /// <summary>
        /// Serializing the parent chain sends every ancestor along with the item.
        /// </summary>
        [DataMember]
        public SpItem Parent { get; set; }
    }
}
