/*
 * Settable, serializable implementation of IListInfoItem, holding the list-level subset (ListID,
 * WebUrl, UniqueProp) of the IncrementalItem fields without item ID, list URL or value.
 */
namespace Talnelio.Common.LinkResolverService.Models
{
    using System.Runtime.Serialization;
    using Talnelio.Common.LinkResolverService.Interfaces;

    [DataContract]
    public class ListInfoItem : IListInfoItem
    {
        [DataMember]
        public string ListID { get; set; }
        
        [DataMember]
        public string WebUrl { get; set; }
        
        [DataMember]
        public string UniqueProp { get; set; }
    }
}
