/*
 * Single request shape for both RegisterRecentlyOpenedProject and RegisterCommitDetails, joining
 * the recent-project fields (project ID, path, open time, machine name) with the commit summary
 * fields. Its times are typed DateTime, unlike the string times of the model classes, so
 * converting from those requires parsing.
 */
namespace Talnelio.Common.SPS2007LinkResolver
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class DashboardDetailsInfo
    {
        [DataMember]
        public string ProjectId { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string ProjectPath { get; set; }

        /// <summary>
        /// OpenedAt, StartAt and EndAt are non-nullable DateTime values, so any left unset are sent
        /// as DateTime.MinValue rather than as null.
        /// </summary>
        [DataMember]
        public DateTime OpenedAt { get; set; }

        [DataMember]
        public string ToolUsed { get; set; }

        [DataMember]
        public string SourceECM { get; set; }

        [DataMember]
        public string TargetECM { get; set; }

        [DataMember]
        public DateTime StartAt { get; set; }

        [DataMember]
        public DateTime EndAt { get; set; }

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
        public string CreatedPropertyCount { get; set; }

        [DataMember]
        public string UpdatedPropertyCount { get; set; }

        [DataMember]
        public string MachineName { get; set; }
    }
}
