/*
 * Holds the SQL texts for the migration data store as compile-time string constants, with one
 * nested class per table and named @ parameters that callers bind at run time. Longer queries are
 * built by joining a base SELECT or DELETE with a WHERE clause and an ORDER BY suffix, so each
 * piece carries its own leading space. deployment_list stores its parent url as the id of a urls
 * row, so the Urls queries look up or add that id, and deployment selects join back to urls to
 * return the text.
 */
namespace Talnelio.Common.SPOMigration.DataStore.DatabaseConstants
{
    internal static class Queries
    {
        /// <summary>
        /// Queries for delta_migration_plan, which holds a project path, schedule and status; its
        /// select and update texts mirror those of MigrationPlan but have no remarks or progress
        /// columns.
        /// </summary>
        internal static class DeltaMigrationPlan
        {
            #region > General ..

            /// <summary>
            /// These suffixes start with a space so they can be appended to a query text as is.
            /// </summary>
            internal const string OrderByScheduleDesc = " ORDER BY schedule DESC";

            internal const string OrderBySchedule = " ORDER BY schedule ASC";
            #endregion

            #region > Insert ..
            internal const string InsertQuery = @"INSERT INTO delta_migration_plan(project_path,schedule,created_date, status) VALUES (@ProjectPath, @Schedule, @CreatedDate, @Status)";
            #endregion

            #region > Get ..
            /// <summary>
            /// Returns rows with the given status, earliest schedule first.
            /// </summary>
            internal const string SelectQueryByPendingStatus = @"Select * from delta_migration_plan WHERE status =@Status ORDER BY schedule ASC";
            
            internal const string SelectQueryByStatusAndDate = @"Select * from delta_migration_plan WHERE (CASE WHEN @Status ='All' THEN schedule >= Date(@Date) ELSE status =@Status and schedule >= Date(@Date) END) ORDER BY schedule ASC";

            internal const string SelectQueryAll = @"Select * from delta_migration_plan";

            internal const string CountQueryByRunningStatus = @"Select Count(id) from delta_migration_plan WHERE status =@Status";

            internal const string CountQueryByProjectPath = @"Select Count(id) from delta_migration_plan WHERE project_path =@ProjectPath";
            #endregion

            #region >Update ..
            /// <summary>
            /// COLLATE NOCASE makes the path match ignore letter case, so rows whose path differs
            /// only in case are updated too.
            /// </summary>
            internal const string UpdateStatusQueryByProjectPath = @"UPDATE delta_migration_plan set status = @Status where project_path =@ProjectPath COLLATE NOCASE";

            internal const string UpdateStatusById = @"UPDATE delta_migration_plan set status = @Status where id =@Id COLLATE NOCASE";

            /// <summary>
            /// Reschedules a row and sets its status in one statement.
            /// </summary>
            internal const string UpdateStatusAndScheduleQueryById = @"UPDATE delta_migration_plan set schedule = @Schedule, status = @Status where id =@Id COLLATE NOCASE";

            internal const string DeletetQueryById = @"Delete from delta_migration_plan WHERE id =@Id";
            #endregion
        }

        /// <summary>
        /// Queries for deployment_list, whose parent_url column holds the id of a urls row rather
        /// than url text.
        /// </summary>
        internal static class DeploymentList
        {
            #region > General ..

            internal const string OrderByDateDesc = " ORDER BY created_date DESC";
            #endregion

            #region > Get ..

            /// <summary>
            /// The inner join swaps the stored id for its url text, which is returned as
            /// parent_url; rows whose id has no urls row are left out.
            /// </summary>
            internal const string SelectQuery = @"SELECT list_id, source_url, target_url, u.url as parent_url, is_leaf, item_id, item_guid, item_name, item_value FROM deployment_list d INNER JOIN urls u ON d.parent_url=u.id";

            internal const string SelectQueryByListId = SelectQuery + @" WHERE list_id=@ListId" + OrderByDateDesc;

            internal const string SelectQueryByListIdAndParentUrl = SelectQuery + @" WHERE list_id=@ListId AND u.url=@ParentUrl" + OrderByDateDesc;

            internal const string SelectQueryBySourceUrlAndParentUrl = SelectQuery + @" WHERE source_url=@SourceUrl AND u.url=@ParentUrl" + OrderByDateDesc;

            internal const string SelectCountByListId = @"SELECT COUNT(*) FROM deployment_list WHERE list_id=@ListId";
            #endregion

            #region > Insert ..

            internal const string InsertQuery = @"INSERT INTO deployment_list(list_id, source_url, target_url, parent_url, is_leaf, item_id, item_guid, item_name, item_value) VALUES (@ListId, @SourceUrl, @TargetUrl, @ParentUrl, @IsLeaf, @ItemId, @ItemGuid, @ItemName, @ItemValue)";
            #endregion

            #region > Delete ..

            internal const string DeleteQuery = @"DELETE FROM deployment_list";

            internal const string DeleteQueryByListId = DeleteQuery + @" WHERE list_id=@ListId";

            /// <summary>
            /// Extends the list delete with an AND clause, so it removes only the rows of that list
            /// whose parent id maps to the given url text.
            /// </summary>
            internal const string DeleteQueryByListIdAndParentUrl = DeleteQueryByListId + @" AND parent_url IN (SELECT id FROM urls WHERE url=@ParentUrl)";

            /// <summary>
            /// LIKE lets the caller pass a pattern; a value ending in % removes the rows under
            /// every parent url that starts with that prefix.
            /// </summary>
            internal const string DeleteQueryByUrl = DeleteQuery + @" WHERE parent_url IN (SELECT id FROM urls WHERE url LIKE @ParentUrl)";
            /// <summary>
            /// A leaf is removed by its exact target url under one parent.
            /// </summary>
            internal const string DeleteQueryByLeafItem = DeleteQuery + @" WHERE target_url=@TargetUrl AND parent_url IN (SELECT id FROM urls WHERE url=@ParentUrl)";

            /// <summary>
            /// Non-leaf removal matches target_url with LIKE, so a pattern can remove many targets
            /// at once.
            /// </summary>
            internal const string DeleteQueryByNonLeafItem = DeleteQuery + @" WHERE target_url LIKE @TargetUrl";

            internal const string DeleteQueryByParentUrl = DeleteQuery + @" WHERE parent_url=@ParentUrl";
            #endregion
        }

        /// <summary>
        /// Queries for incremental, which ties an item id to a list, a web url and a value of a
        /// unique property.
        /// </summary>
        internal static class Incremental
        {
            #region > Get ..

            internal const string SelectQuery = @"SELECT * FROM incremental";

            /// <summary>
            /// Finds the item_id stored for one value of the unique property within one list and
            /// web url.
            /// </summary>
            internal const string SelectItemIdQuery = @"SELECT item_id FROM incremental WHERE unique_prop=@UniqueProp AND unique_value=@UniqueValue AND list_id=@ListId AND web_url=@WebUrl";
            #endregion

            #region > Insert ..

            internal const string InsertQuery = @"INSERT INTO incremental(list_id, web_url, list_url, item_id, unique_prop, unique_value) VALUES (@ListId, @WebUrl, @ListUrl, @ItemId, @UniqueProp, @UniqueValue)";
            #endregion

            #region > Delete ..

            /// <summary>
            /// Private base text, used only to build the delete below.
            /// </summary>
            private const string DeleteQuery = @"DELETE FROM incremental";

            internal const string DeleteQueryByListIdAndItemId = DeleteQuery + @" WHERE list_id = @ListId AND item_id=@ItemId";
            #endregion


        }

        /// <summary>
        /// Queries for list_info, which records the unique property chosen for a list at a web url.
        /// </summary>
        internal static class ListInfo
        {
            #region > Get ..

            internal const string SelectQuery = @"SELECT * FROM list_info";

            /// <summary>
            /// A count above zero means the list already has that unique property recorded.
            /// </summary>
            internal const string SelectCountByListIdAndUniqueProp = @"SELECT COUNT(list_id) FROM list_info WHERE list_id=@ListId AND unique_prop=@UniqueProp";
            #endregion

            #region > Insert ..

            internal const string InsertQuery = @"INSERT INTO list_info(list_id, web_url, unique_prop) VALUES (@ListId, @WebUrl, @UniqueProp)";
            #endregion

            #region > Delete ..

            private const string DeleteQuery = @"DELETE FROM list_info";

            internal const string DeleteQueryByListId = DeleteQuery + @" WHERE list_id=@ListId";
            #endregion
        }

        /// <summary>
        /// Queries for migration_plan, which tracks status and remarks plus four progress columns:
        /// export, reading, deployment and migration.
        /// </summary>
        internal static class MigrationPlan
        {
            #region > General ..

            internal const string OrderByScheduleDesc = " ORDER BY schedule DESC";

            internal const string OrderBySchedule = " ORDER BY schedule ASC";
            #endregion

            #region > Insert ..
            /// <summary>
            /// Columns and parameters pair by position, 19 of each; the four progress values use
            /// lower-case parameter names.
            /// </summary>
            internal const string InsertQuery = @"INSERT INTO migration_plan(ecm, is_already_exported,using_migration_api, source_path, source_id, specification_template, export_location, sitecollection_url, target_url,verification, schedule, project_path, created_date, status,remarks, export, reading, deployment,migration) VALUES (@ECM, @IsAlreadyExported,@UsingMigrationAPI, @SourcePath, @SourceID, @SpecificationTemplate, @ExportLocation, @SiteCollectionUrl, @TargetUrl,@Verification, @Schedule, @ProjectPath, @CreatedDate, @Status, @Remarks, @export ,@reading ,@deployment, @migration)";
            #endregion

            #region > Get ..
            internal const string SelectQueryByPendingStatus = @"Select * from migration_plan WHERE status =@Status ORDER BY schedule ASC";
            
            internal const string SelectQueryByStatusAndDate = @"Select * from migration_plan WHERE (CASE WHEN @Status ='All' THEN schedule >= Date(@Date) ELSE status =@Status and schedule >= Date(@Date) END) ORDER BY schedule ASC";

            internal const string SelectQueryAll = @"Select * from migration_plan";

            internal const string CountQueryByRunningStatus = @"Select Count(id) from migration_plan WHERE status =@Status";

            internal const string CountQueryByProjectPath = @"Select Count(id) from migration_plan WHERE project_path =@ProjectPath";
            #endregion

            #region >Update ..
            internal const string UpdateStatusQueryByProjectPath = @"UPDATE migration_plan set status = @Status, remarks = @Remarks where project_path =@ProjectPath COLLATE NOCASE";

            internal const string UpdateStatusById = @"UPDATE migration_plan set status = @Status where id =@Id COLLATE NOCASE";

            internal const string UpdateStatusAndScheduleQueryById = @"UPDATE migration_plan set schedule = @Schedule, status = @Status where id =@Id COLLATE NOCASE";

            internal const string DeletetQueryById = @"Delete from migration_plan WHERE id =@Id";

            internal const string UpdateExportProgressStatusById = @"UPDATE migration_plan set export = @Status where id =@Id COLLATE NOCASE";

            internal const string UpdateReadingProgressStatusById = @"UPDATE migration_plan set reading = @Status where id =@Id COLLATE NOCASE";

            internal const string UpdateDeploymentProgressStatusById = @"UPDATE migration_plan set deployment = @Status where id =@Id COLLATE NOCASE";

            internal const string UpdateMigrationProgressStatusById = @"UPDATE migration_plan set migration = @Status where id =@Id COLLATE NOCASE";

            internal const string UpdateExportProgressStatusByPath = @"UPDATE migration_plan set export = @Status  where project_path =@ProjectPath COLLATE NOCASE";

            internal const string UpdateReadingProgressStatusByPath = @"UPDATE migration_plan set reading = @Status  where project_path =@ProjectPath COLLATE NOCASE";

            internal const string UpdateDeploymentProgressStatusByPath = @"UPDATE migration_plan set deployment = @Status  where project_path =@ProjectPath COLLATE NOCASE";

            internal const string UpdateMigrationProgressStatusByPath = @"UPDATE migration_plan set migration = @Status where project_path =@ProjectPath COLLATE NOCASE";

           
            #endregion

            
        }

        /// <summary>
        /// Queries for urls, which maps url text to the id stored in deployment_list.parent_url.
        /// </summary>
        internal static class Urls
        {
            #region > Get ..

            internal const string SelectQuery = @"SELECT id FROM urls";

            internal const string SelectQueryByUrl = SelectQuery + @" WHERE url=@ParentUrl";

            /// <summary>
            /// The LIKE form returns the ids of every url that matches a pattern, such as a prefix
            /// followed by %.
            /// </summary>
            internal const string SelectQueryByLikeUrl = SelectQuery + @" WHERE url LIKE @ParentUrl";
            #endregion

            #region > Insert ..

            /// <summary>
            /// Adds a url row; its id is what deployment_list rows point to through parent_url.
            /// </summary>
            internal const string InsertQuery = @"INSERT INTO urls (url) VALUES (@ParentUrl)";
            #endregion
        }
    }
}
