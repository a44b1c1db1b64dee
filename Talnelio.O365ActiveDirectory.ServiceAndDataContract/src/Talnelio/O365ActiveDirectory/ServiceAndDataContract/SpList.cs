/*
 * A list node in the tree, tagged with its list type.
 */
using System.Runtime.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [DataContract]
    public class SpList : SpItem
    {
        [DataMember]
        public SpListType ItemType { get; set; }
    }
}
