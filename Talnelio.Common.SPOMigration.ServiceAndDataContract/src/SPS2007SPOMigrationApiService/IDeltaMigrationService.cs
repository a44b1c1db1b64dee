/*
 * Declares the WCF contract for delta migration plans. It follows the shape of the auto-migration
 * plan operations but carries DeltaPlanItem records and has no per-stage status updates. Every
 * member is a remote operation, and ISPOMigrationApiService inherits the contract.
 */
namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;

    [ServiceContract(Namespace = "http://Talnelio.Common.DeltaMigrationService", SessionMode = SessionMode.Allowed)]
    public interface IDeltaMigrationService
    {
        #region Delta Migration
        [OperationContract]
        int RegisterDeltaMigrationPlan(IEnumerable<DeltaPlanItem> items);

        [OperationContract]
        bool UpdateDeltaMigrationPlanStatusById(int id, MigrationPlanStatus status);

        /// <summary>
        /// Unlike the path-based update in the auto-migration contract, this one takes no remarks
        /// parameter.
        /// </summary>
        [OperationContract]
        bool UpdateDeltaMigrationPlanStatus(string projectPath, MigrationPlanStatus status);

        [OperationContract]
        int GetRunningDeltaMigrationPlanCount();

        [OperationContract]
        int GetDeltaMigrationPlanCountByProjectPath(string projectPath);

        [OperationContract]
        IEnumerable<DeltaPlanItem> GetPendingDeltaMigrationPlan();

        [OperationContract]
        IEnumerable<DeltaPlanItem> GetAllDeltaMigrationPlan();

        /// <summary>
        /// Reuses the Filter type of the auto-migration query, so one filter shape serves both plan
        /// kinds.
        /// </summary>
        [OperationContract]
        IEnumerable<DeltaPlanItem> GetFilterdDeltaMigrationPlan(Filter filter);

        [OperationContract]
        bool UpdateDeltaMigrationPlanStatusandSchedule(DeltaPlanItem item);

        [OperationContract]
        bool DeleteDeltaMigrationPlanItem(int id);
        #endregion
    }
}
