namespace Talnelio.Common.SPOMigration.ServiceAndDataContract
{
    /// <summary>
    /// Status of a migration plan row and of its stages; stored as the member's name
    /// (status.ToString()), so each name is a value of its own.
    /// </summary>
    public enum MigrationPlanStatus
    {
        Pending,
        Running,
        Completed,
        Error,
        PartiallyCompleted,
        InProgress,
        Inprogress,
        Processing,
        Paused,
        Failed,
        NotInitialized,
        PENDING,
        IN_PROCESS,
        FAILED
    }
}
