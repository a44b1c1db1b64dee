/*
 * SQL text for the entities table, run through Dapper, which binds each @-name to the same-named
 * property of each object passed. The insert and update statements take whole collections. The
 * reads either skip soft-deleted rows, fetch one row by id, or fetch rows changed since a sync
 * date.
 */
namespace Talnelio.O365ActiveDirectory.DatabaseHandler.Constants {
    public static class TableEntities {
        public const string TableName = "entities";

        public const string InsertEntitiesQuery = "INSERT INTO entities (id, sid, name, display_name, email, description, is_group) " +
                                                  "VALUES (@Id, @Sid, @Name, @DisplayName, @Email, @Description, @IsGroup)";

        public const string InsertDeltaEntitiesQuery =  "INSERT INTO entities (id, sid, name, display_name, email, description, is_group, is_deleted, is_added) " +
                                                        "VALUES (@Id, @Sid, @Name, @DisplayName, @Email, @Description, @IsGroup, @IsDeleted, @IsAdded)";

        /// <summary>
        /// Marks a row as added or deleted instead of removing it, and stamps last_updated so that
        /// SelectEntityDelta returns the row on the next delta read.
        /// </summary>
        public const string UpdateDeltaEntitiesQuery =  "UPDATE entities SET is_deleted=@IsDeleted, is_added=@IsAdded, last_updated=current_timestamp WHERE id=@Id";

        public const string DeleteQuery = "DELETE FROM entities";

        /// <summary>
        /// Rows flagged is_deleted are left out, so only live entities come back.
        /// </summary>
        public const string SelectEntitiesQuery = "SELECT * FROM entities WHERE is_deleted=0";
        public const string SelectEntityByIdQuery = "SELECT * FROM entities WHERE id=@Id";
        public const string SelectEntityDelta = "SELECT * FROM entities WHERE last_updated>=@LastSyncDate";
    }
}
