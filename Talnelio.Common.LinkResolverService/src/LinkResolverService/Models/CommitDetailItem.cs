/*
 * Settable, serializable implementation of ICommitDetailItem. DataContract with DataMember on
 * every property lets DataContractSerializer carry it across a WCF boundary; a property added
 * later without DataMember is left out of the serialized data.
 */
namespace Talnelio.Common.LinkResolverService.Models
{
    using System.Runtime.Serialization;
    using Talnelio.Common.LinkResolverService.Interfaces;

    [DataContract]
    public class CommitDetailItem : ICommitDetailItem
    {
        /// <summary>
        /// CommitId is the only numeric member; every count below is a string, so a value such as
        /// "12" must be parsed by consumers, and nothing here rejects an empty or null string.
        /// </summary>
        [DataMember]
        public int CommitId { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string ToolUsed { get; set; }

        [DataMember]
        public string SourceECM { get; set; }

        [DataMember]
        public string TargetECM { get; set; }

        /// <summary>
        /// StartAt and EndAt are text here, while CommitDetailsResponse and DashboardDetailsInfo
        /// hold the same times as DateTime, so moving between them needs a parse or format step.
        /// </summary>
        [DataMember]
        public string StartAt { get; set; }

        [DataMember]
        public string EndAt { get; set; }

        [DataMember]
        public string Size { get; set; }

        [DataMember]
        public string CommitedUser { get; set; }

        [DataMember]
        public string AverageMetadata { get; set; }

        [DataMember]
        public string SuccessItem { get; set; }

        [DataMember]
        public string FailedItemCount { get; set; }

        [DataMember]
        public string ItemCount { get; set; }

        [DataMember]
        public string FolderCount { get; set; }

        [DataMember]
        public string FailedFolderCount { get; set; }

        [DataMember]
        public string ItemCountWithUniquePermission { get; set; }

        [DataMember]
        public string ItemCountWithInheritedPermission { get; set; }

        [DataMember]
        public string CreatedPropertyCount{ get; set; }

        [DataMember]
        public string UpdatedPropertyCount { get; set; }
    }
}
