/*
 * Declares the WCF service contract for auto-migration plans. Callers register batches of
 * MigrationPlanItem records, read them back (all, pending, filtered or as counts), and change
 * their MigrationPlanStatus. Every member carries OperationContract, so each one can be called
 * remotely. SessionMode.Allowed leaves it to the binding whether a session exists.
 * ISPOMigrationApiService inherits this contract, so an endpoint for that interface also exposes
 * these operations.
 */
namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;

    [ServiceContract(Namespace = "http://Talnelio.Common.AutoMigrationService", SessionMode = SessionMode.Allowed)]
    public interface IAutoMigrationService
    {
        #region Auto Migration
        [OperationContract]
        int RegisterMigrationPlan(IEnumerable<MigrationPlanItem> items);

        [OperationContract]
        bool UpdateMigrationPlanStatusById(int id, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateMigrationPlanStatus(string projectPath, MigrationPlanStatus status, string remarks = "");

        [OperationContract]
        int GetRunningMigrationPlanCount();

        [OperationContract]
        int GetMigrationPlanCountByProjectPath(string projectPath);

        [OperationContract]
        IEnumerable<MigrationPlanItem> GetPendingMigrationPlan();

        [OperationContract]
        IEnumerable<MigrationPlanItem> GetAllMigrationPlan();

        /// <summary>
        /// Filter is the same type the delta-migration contract takes for its filtered query.
        /// </summary>
        [OperationContract]
        IEnumerable<MigrationPlanItem> GetFilterdMigrationPlan(Filter filter);

        /// <summary>
        /// Takes a MigrationPlanUpdateItem rather than a full MigrationPlanItem, unlike the delta
        /// counterpart, which takes a DeltaPlanItem.
        /// </summary>
        [OperationContract]
        bool UpdateMigrationPlanStatusandSchedule(MigrationPlanUpdateItem item);

        [OperationContract]
        bool DeleteMigrationPlanItem(int id);

        /// <summary>
        /// The next eight operations each set one stage status (export, reading, deployment or
        /// migration) in two forms: keyed by the int id or by the project path string.
        /// </summary>
        [OperationContract]
        bool UpdateExportStatusById(int id, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateReadingStatusById(int id, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateDeploymentStatusById(int id, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateMigrationStatusById(int id, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateExportStatusByPath(string projectPath, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateReadingStatusByPath(string projectPath, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateDeploymentStatusByPath(string projectPath, MigrationPlanStatus status);

        [OperationContract]
        bool UpdateMigrationStatusByPath(string projectPath, MigrationPlanStatus status);
        #endregion
    }
}
