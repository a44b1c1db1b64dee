/*
 * Combines the delta, auto-migration and delta-migration contracts into one WCF contract. It adds
 * operations that track migration packages, their sub-packages, job details and completed
 * packages. A single endpoint bound to this interface therefore exposes every operation of the
 * three base contracts as well as its own.
 */
namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(Namespace = "http://Talnelio.Common.SPS2007SPOMigrationApiService", SessionMode = SessionMode.Allowed)]
    public interface ISPOMigrationApiService : IDeltaService, IAutoMigrationService, IDeltaMigrationService
    {
        #region MigrationPackage
        [OperationContract]
        bool RegisterMigrationPackage(MigrationPackage package);

        [OperationContract]
        void DeleteMigrationPackage(string packageId);

        [OperationContract]
        bool WriteMigrationSubPackage(MigrationSubPackage package);

        /// <summary>
        /// Has no OperationContract attribute, so WCF leaves it out of the service contract and
        /// remote clients cannot call it; only callers holding the interface in-process reach it.
        /// </summary>
        bool UpdateMigrationPackageStatus(string packageId, string status);

        [OperationContract]
        bool WriteJobDetails(string jobId, MigrationPackage migrationPackage);

        /// <summary>
        /// One existence check serves several record kinds, with the DataType argument telling
        /// which kind the id belongs to.
        /// </summary>
        [OperationContract]
        bool IsExist(string id, DataType dataType);

        [OperationContract]
        IEnumerable<MigrationPackage> GetMigrationPackages(string status);

        /// <summary>
        /// Completed packages are read, set and removed through this and the next two operations.
        /// </summary>
        [OperationContract]
        LinkedList<MigrationPackage> GetCompletedMigrationPackage();

        [OperationContract]
        bool RemoveCompletedMigrationPackage(MigrationPackage package);

        [OperationContract]
        void SetCompletedMigrationPackage(MigrationPackage package);

        [OperationContract]
        IEnumerable<MigrationPackage> GetMigrationPackagesByDeployerId(string deployerId);

        [OperationContract]
        MigrationPackage GetMigrationPackageByPackageId(string packageId);

        [OperationContract]
        MigrationPackage GetMigrationPackageByJobId(string jobId);

        [OperationContract]
        bool IsMigrationJobEndedByProject(string project);
        #endregion
    }
}
