/*
 * Defines the shapes the post-verification contract exchanges: a login record, a per-project
 * progress row, a per-item error row and an enum of item-count kinds. Inside this namespace,
 * [DataContract] binds to the namespace's own internal DataContractAttribute, not the
 * System.Runtime.Serialization one, because types in the enclosing namespace take precedence over
 * using directives. Each member instead carries the fully qualified
 * System.Runtime.Serialization.DataMember.
 */
using System.Runtime.Serialization;

namespace Talnelio.PostMigration.ServiceAndDataContract
{
    [DataContract]
    public class LoginDetail
    {
        [System.Runtime.Serialization.DataMember]
        public string Username { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string TargetUrl { get; set; }

        [System.Runtime.Serialization.DataMember]
        public LoginStatus Status { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Remarks { get; set; }
    }

    [DataContract]
    public class ProjectStatusItem
    {
        [System.Runtime.Serialization.DataMember]
        public int ID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ProjectPath { get; set; }

        /// <summary>
        /// Carried as a string, while AddVerificationTask takes the similarly named flag as a bool.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string IsMigrationAPI { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TotalItemNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ProcessedItemNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SucceedItemNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int FailedItemNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int PartiallyFailedItemNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ACLFailedItemNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int MetadataFailedItemNumber { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue when unset, while CompleteDate below is a free-form
        /// string.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime StartDate { get; set; }

        /// <summary>
        /// Held as a string rather than the VerificationStatus enum, so its text is not limited to
        /// that enum's names.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string VerificationStatus { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string JobStatus { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Remarks { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CompleteDate { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CurrentFile { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int CurrentLine { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CurrentReportFile { get; set; }
    }

    [DataContract]
    public class ErrorDetail
    {
        [System.Runtime.Serialization.DataMember]
        public int ID { get; set; }

        /// <summary>
        /// The job id that GetErrorDetailByJobId and GetErrorDetailByJobIdAndGreaterThanID take
        /// first; ID is the value the latter takes second.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int JobId { get; set; }
        
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string SourceURL { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string TargetURL { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Message { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string File { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Line { get; set; }
        
        [System.Runtime.Serialization.DataMember]
        public string FailedType { get; set; }
    }

    /// <summary>
    /// Values run from ItemSucceed = 0 through MetadataFailed = 4 in declaration order. The five
    /// names parallel the outcome counters of ProjectStatusItem.
    /// </summary>
    [DataContract]
    public enum CountType
    {
        ItemSucceed,

        ItemFailed,

        PartiallyFailed,

        ACLFailed,

        MetadataFailed
    };
}
