/*
 * Settable, serializable implementation of IDeploymentListItem, and one of the concrete types
 * ILinkResolverServiceV2 registers as known, so that its IDeploymentListItem parameters and
 * results can be serialized.
 */
namespace Talnelio.Common.LinkResolverService.Models
{
    using System.Runtime.Serialization;
    using Talnelio.Common.LinkResolverService.Interfaces;
    
    [DataContract]
    public class DeploymentListItem : IDeploymentListItem
    {
        [DataMember]
        public string TargetParentGuid { get; set; }
        
        [DataMember]
        public string EcmType { get; set; }
        
        [DataMember]
        public string SourceUrl { get; set; }
        
        [DataMember]
        public string TargetUrl { get; set; }
        
        [DataMember]
        public string TargetParentUrl { get; set; }
        
        /// <summary>
        /// IsLeafItem is a bool and defaults to false when a sender omits it, so a missing value
        /// reads as a non-leaf item.
        /// </summary>
        [DataMember]
        public bool IsLeafItem { get; set; }
        
        [DataMember]
        public string TargetItemID { get; set; }

        [DataMember]
        public string TargetItemUniqueID { get; set; }

        [DataMember]
        public string TargetItemName { get; set; }

        [DataMember]
        public string TargetItemPropertyValue { get; set; }

        [DataMember]
        public string CreatedDate { get; set; }
    }
}
