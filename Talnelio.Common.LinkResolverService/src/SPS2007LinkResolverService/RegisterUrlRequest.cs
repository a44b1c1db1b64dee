/*
 * Request row for RegisterItem and UnRegisterItem, carrying the source-to-target mapping together
 * with committed item details and a flag for URL map registration.
 */
namespace Talnelio.Common.SPS2007LinkResolverService
{
    using System;
    using System.Runtime.Serialization;
    
    [DataContract]
    public class RegisterUrlRequest : ICloneable
    {
        [DataMember]
        public string EcmType { get; set; }

        [DataMember]
        public string SourceItemId { get; set; }

        [DataMember]
        public string TargetItemId { get; set; }

        [DataMember]
        public string TargetParentId { get; set; }
        
        [DataMember]
        public bool IsLeafItem { get; set; }

        [DataMember]
        public string ParentGuid { get; set; }

        [DataMember]
        public string CommittedItemID { get; set; }

        [DataMember]
        public string CommittedItemUniqueID { get; set; }

        [DataMember]
        public string ItemName { get; set; }

        [DataMember]
        public string ItemPropertyValue { get; set; }

        [DataMember]
        public bool IsURLMapRegisterRequired { get; set; }

        [DataMember]
        public string CreatedDate { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy; since every member is a string or bool, the copy
        /// can be changed without touching the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
