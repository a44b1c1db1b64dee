/*
 * Builds the SQL text and bound parameters for the dashboard's recent-project list in the
 * RecentProjects table and its commit history in the CommitDetails table. A caller picks a
 * DashboardOperationType, then gets the statement from GetSpecificQueryString and the Parameter
 * array from GetSpecificParameterList. The @names in each array match the placeholders of the
 * query for the same type. Every value comes from one DashboardDetailsInfo and is bound as
 * DbType.String, including timestamps and counts. The builder keeps no state besides the
 * EcmType.Dashboard it passes to its base.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using System;
    using Talnelio.Common.SPS2007LinkResolver;
    using System.Data;
    using Talnelio.LinkResolver.Common;


    public class DashboardOperationsQueryBuilder : QueryBuilderBase
    {
        #region Fields
        private const string ProjectId = "ProjectId";
        private const string ProjectName = "ProjectName";
        private const string ProjectPath = "ProjectPath";
        private const string OpenedAt = "OpenedAt";
        private const string ToolUsed = "ToolUsed";
        private const string SourceECM = "SourceECM";
        private const string TargetECM = "TargetECM";
        private const string StartAt = "StartAt";
        private const string EndAt = "EndAt";
        private const string Size = "Size";
        private const string CommitedUser = "CommitedUser";
        private const string AverageMetadata = "AverageMetadata";  
        private const string SuccessItem = "SuccessItem";
        private const string FailedItemCount = "FailedItem";
        private const string ItemCount = "ItemCount";
        private const string FolderCount = "FolderCount";
        private const string FailedFolderCount = "FailedFolderCount";
        private const string ItemCountWithUniquePermission = "ItemCountWithUniquePermission";
        private const string ItemCountWithInheritedPermission = "ItemCountWithInheritedPermission";
        private const string CreatedPropertyCount = "CreatedPropertyCount";
        private const string UpdatedPropertyCount = "UpdatedPropertyCount";
        private const string MachineName = "MachineName";
        #endregion
        #region Constructors
        /// <summary>
        /// Fixes the base builder's ECM type to EcmType.Dashboard; no other state is set.
        /// </summary>
        public DashboardOperationsQueryBuilder()
            : base(EcmType.Dashboard)
        {
        }
        #endregion

        #region Methods

        public string GetSpecificQueryString(DashboardOperationType operationType)
        {
            var query = string.Empty;
            switch (operationType)
            {
                // Counts the rows with this path on every machine, because MachineName is not part
                // of the filter; zero means the path is not stored yet.
                case DashboardOperationType.ValidatingCount:
                    query = "SELECT COUNT(ProjectPath) FROM RecentProjects WHERE ProjectPath=@ProjectPath "; 
                    break;
                // Only the OpenedAt value changes. The row must match both path and machine, so
                // the same path recorded for another machine is left alone.
                case DashboardOperationType.UpdatingProject:
                    query = "UPDATE RecentProjects SET OpenedAt = @OpenedAt WHERE  ProjectPath=@ProjectPath AND MachineName=@MachineName ";
                    break;
                case DashboardOperationType.GetProject:
                    // Lists every recent project of one machine with the highest OpenedAt first;
                    // because OpenedAt is bound as a string, the order follows text comparison of
                    // the stored values.
                    query = "SELECT * FROM RecentProjects WHERE MachineName=@MachineName ORDER BY OpenedAt DESC ";
                    break;
                case DashboardOperationType.InsertingProject:
                    query = "INSERT INTO RecentProjects (ProjectId,ProjectName,ProjectPath,OpenedAt,MachineName) VALUES (@ProjectId, @ProjectName,@ProjectPath,@OpenedAt,@MachineName)";
                    break;
                case DashboardOperationType.DeletingProject:
                    // Removes the path for every machine, unlike the update, which is limited by
                    // MachineName.
                    query = "DELETE FROM RecentProjects WHERE ProjectPath=@ProjectPath";
                    break;
                case DashboardOperationType.GetCommitedProject:
                    // Reads the whole commit history with no filter and the latest EndAt first, so
                    // it needs no parameters.
                    query = "SELECT * FROM CommitDetails ORDER BY EndAt DESC";
                    break;
                case DashboardOperationType.InsertCommitedProject:
                    // Writes one commit record of 18 columns; each column has a same-named
                    // @placeholder, which the InsertCommitedProject branch of
                    // GetSpecificParameterList fills.
                    query = "INSERT INTO CommitDetails(ProjectName ,ToolUsed ,SourceECM ,TargetECM ,StartAt ,EndAt , Size , CommitedUser ,AverageMetadata , SuccessItem , FailedItemCount , ItemCount , FolderCount, FailedFolderCount,ItemCountWithUniquePermission, ItemCountWithInheritedPermission, CreatedPropertyCount, UpdatedPropertyCount ) VALUES(@ProjectName ,@ToolUsed ,@SourceECM ,@TargetECM ,@StartAt ,@EndAt ,@Size ,@CommitedUser ,@AverageMetadata ,@SuccessItem ,@FailedItemCount ,@ItemCount ,@FolderCount,@FailedFolderCount,@ItemCountWithUniquePermission,@ItemCountWithInheritedPermission,@CreatedPropertyCount, @UpdatedPropertyCount )";
                    break;
            }
            return query;
        }


        /// <summary>
        /// Returns the parameters for the statement of the same operation type, with values read
        /// from DashboardInfo. It returns null for GetCommitedProject, whose query has no
        /// placeholders, and for any unlisted type. Every other branch dereferences DashboardInfo,
        /// so a null info object throws there.
        /// </summary>
        public Parameter[] GetSpecificParameterList(DashboardOperationType operationType, DashboardDetailsInfo DashboardInfo)
        {
            switch (operationType)
            {
                // Both statements filter on the path alone, so they share one @ProjectPath
                // parameter.
                case DashboardOperationType.DeletingProject:
                case DashboardOperationType.ValidatingCount:
                    return new Parameter[] 
                        {
                            new Parameter(ProjectPath, "@ProjectPath", DashboardInfo.ProjectPath, DbType.String)
                        };
                // Three parameters: the new OpenedAt value plus the path and machine that pick out
                // the row.
                case DashboardOperationType.UpdatingProject:
                    return new Parameter[] 
                        {
                            new Parameter(ProjectPath, "@ProjectPath", DashboardInfo.ProjectPath, DbType.String), 
                            new Parameter(OpenedAt, "@OpenedAt", DashboardInfo.OpenedAt, DbType.String), 
                            new Parameter(MachineName, "@MachineName", DashboardInfo.MachineName, DbType.String)
                        };

                case DashboardOperationType.GetProject:
                    return new Parameter[] 
                        {
                            new Parameter(MachineName, "@MachineName", DashboardInfo.MachineName, DbType.String)
                        };
                // Five parameters, one for each column of the RecentProjects insert.
                case DashboardOperationType.InsertingProject:
                    return new Parameter[]
                        {
                            new Parameter(ProjectId, "@ProjectId", DashboardInfo.ProjectId, DbType.String), 
                            new Parameter(ProjectName, "@ProjectName", DashboardInfo.ProjectName, DbType.String), 
                            new Parameter(ProjectPath, "@ProjectPath", DashboardInfo.ProjectPath, DbType.String), 
                            new Parameter(OpenedAt, "@OpenedAt", DashboardInfo.OpenedAt, DbType.String),
                            new Parameter(MachineName, "@MachineName", DashboardInfo.MachineName, DbType.String)  
                        };
                // Breaks out to the final return null, which is how a caller learns that this
                // query takes no parameters.
                case DashboardOperationType.GetCommitedProject:
                    break;
                case DashboardOperationType.InsertCommitedProject:
                    // One parameter for each column of the CommitDetails insert, 18 in all, every
                    // one typed as a string.
                    return new Parameter[]
                        {
                            new Parameter(ProjectName, "@ProjectName", DashboardInfo.ProjectName, DbType.String), 
                            new Parameter(ToolUsed, "@ToolUsed", DashboardInfo.ToolUsed, DbType.String), 
                            new Parameter(SourceECM, "@SourceECM", DashboardInfo.SourceECM, DbType.String), 
                            new Parameter(TargetECM, "@TargetECM", DashboardInfo.TargetECM, DbType.String), 
                            new Parameter(StartAt, "@StartAt", DashboardInfo.StartAt, DbType.String), 
                            new Parameter(EndAt, "@EndAt", DashboardInfo.EndAt, DbType.String), 
                            new Parameter(Size, "@Size", DashboardInfo.Size, DbType.String), 
                            new Parameter(CommitedUser, "@CommitedUser", DashboardInfo.CommitedUser, DbType.String), 
                            new Parameter(AverageMetadata, "@AverageMetadata", DashboardInfo.AverageMetadata, DbType.String), 
                            new Parameter(SuccessItem, "@SuccessItem", DashboardInfo.SuccessItem, DbType.String), 
                            new Parameter(FailedItemCount, "@FailedItemCount", DashboardInfo.FailedItemCount, DbType.String), 
                            new Parameter(ItemCount, "@ItemCount", DashboardInfo.ItemCount, DbType.String), 
                            new Parameter(FolderCount, "@FolderCount", DashboardInfo.FolderCount, DbType.String),
                            new Parameter(FailedFolderCount, "@FailedFolderCount", DashboardInfo.FailedFolderCount, DbType.String),
                            new Parameter(ItemCountWithUniquePermission, "@ItemCountWithUniquePermission", DashboardInfo.ItemCountWithUniquePermission, DbType.String), 
                            new Parameter(ItemCountWithInheritedPermission, "@ItemCountWithInheritedPermission", DashboardInfo.ItemCountWithInheritedPermission, DbType.String), 
                            new Parameter(CreatedPropertyCount, "@CreatedPropertyCount", DashboardInfo.CreatedPropertyCount, DbType.String), 
                            new Parameter(UpdatedPropertyCount, "@UpdatedPropertyCount", DashboardInfo.UpdatedPropertyCount, DbType.String)
                        };   
                default:
                    break;
            }
            return null;
        }
        #endregion
    }
}
