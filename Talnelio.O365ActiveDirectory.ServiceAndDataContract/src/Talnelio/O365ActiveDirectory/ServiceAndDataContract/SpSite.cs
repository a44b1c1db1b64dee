/*
 * A site node in the tree, carrying its type and a root-site flag.
 */
using System.Runtime.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [DataContract]
    public class SpSite : SpItem
    {
        [DataMember]
        public SpSiteType ItemType { get; set; }
        [DataMember]
        public bool IsRootSite { get; set; }
    }
}
