/*
 * Row returned by GetCommitDetails. It has the same members as CommitDetailItem, but StartAt and
 * EndAt are DateTime values rather than text; members keep their property names on the wire, so
 * renaming one breaks existing clients.
 */
namespace Talnelio.LinkResolver.Common.HelperClasses
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class CommitDetailsResponse
    {
        /// <summary>
        /// CommitId is an int, the only numeric identifier here; the counts that follow are strings
        /// and need parsing before arithmetic, since "7" plus "3" concatenates to "73".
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
    }
}
