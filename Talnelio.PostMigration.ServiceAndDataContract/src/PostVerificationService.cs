/*
 * Declares the session-bound WCF contract and the status enums its calls speak of. Through this
 * contract a client registers its login, queues projects for verification, polls their status and
 * errors, and pauses, resumes or retries work.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Talnelio.PostMigration.ServiceAndDataContract
{
    /// <summary>
    /// SessionMode.Required makes opening the service host fail unless the endpoint binding
    /// supports sessions, such as net.tcp or wsHttp with reliable session.
    /// </summary>
    [System.ServiceModel.ServiceContract(SessionMode = System.ServiceModel.SessionMode.Required,
                Namespace = "http://Talnelio.PostMigration.ServiceAndDataContract")]
    public interface IPostVerificationService
    {

        [System.ServiceModel.OperationContract]
        bool RegisterLoginDetail(string username, string targetUrl);

        [System.ServiceModel.OperationContract]
        bool UnRegisterLoginDetail();

        [System.ServiceModel.OperationContract]
        LoginDetail GetLoginDetail();

        /// <summary>
        /// The false default exists only for C# callers compiling against this interface. It is not
        /// carried in the WSDL, so generated proxies must pass the flag.
        /// </summary>
        [System.ServiceModel.OperationContract]
        bool AddVerificationTask(string project, bool isMigrationApi = false);

        [System.ServiceModel.OperationContract]
        IEnumerable<ProjectStatusItem> GetAllTaskStatus();

        [System.ServiceModel.OperationContract]
        bool UpdateTaskStatus(int id);

        [System.ServiceModel.OperationContract]
        IEnumerable<ErrorDetail> GetErrorDetailByJobId(int jobid);

        [System.ServiceModel.OperationContract]
        string GetJobStatus(int jobid);

        [System.ServiceModel.OperationContract]
        IEnumerable<ErrorDetail> GetErrorDetailByJobIdAndGreaterThanID(int jobid, int ID);

        [System.ServiceModel.OperationContract]
        bool PauseWork(int workId);

        [System.ServiceModel.OperationContract]
        bool ResumeWork(int workId);

        [System.ServiceModel.OperationContract]
        bool RetryFailed(int workId);
    }
    [DataContract]
    public enum LoginStatus
    {
        Connected,

        Failed,

        Error
    }

    [DataContract]
    public enum VerificationJobStatus
    {
        New,

        Running,

        Completed,

        Error,

        Paused,

        Resumed,

        Waiting,

        Retrying
    }

    /// <summary>
    /// The explicit values make Failed = 0 the default, so an unset VerificationStatus reads as
    /// Failed rather than NotStarted.
    /// </summary>
    [DataContract]
    public enum VerificationStatus
    {
        Failed = 0,

        Success = 1,

        NotStarted = 2,

        Running = 3
    }
}
