/*
 * Holds the SQL text for a SQLite store of three tables. ProjectStatus keeps one row per job with
 * its item counters, job and verification status, and resume position; LoginDetail keeps login
 * records; ErrorDetail logs failed items under a JobId. Values enter through @-prefixed named
 * parameters, apart from literal empty strings and zeros in the reset statement. The ProjectStatus
 * statements take a row from insert, through selection of the next queued row, progress and
 * counter updates, to completion or a reset. None of the CREATE TABLE statements uses IF NOT
 * EXISTS, so the table list query is the way to see which tables already exist.
 */
namespace Talnelio.PostMigration.DBHandlers
{
    /// <summary>
    /// Static holder of constant strings only; it keeps no state and opens no connection.
    /// </summary>
    internal static class Queries
    {
        /// <summary>
        /// Reads the sqlite_master catalog, returning one name per table in the database file
        /// (including SQLite's own sqlite_sequence once an AUTOINCREMENT table exists).
        /// </summary>
        internal const string SQLITE_GET_TABLES = "SELECT name FROM sqlite_master WHERE type='table'";

        /// <summary>
        /// Fails if ProjectStatus already exists. AUTOINCREMENT means IDs are never reused after a
        /// delete, so ascending ID order matches insertion order. Every counter defaults to 0, so a
        /// row inserted without a counter starts at 0 rather than NULL.
        /// </summary>
        internal const string CREATE_TABLE_PROJECT_STATUS = "CREATE TABLE ProjectStatus (" +
                                                                        "ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                                                        "ProjectPath TEXT," +
                                                                        "IsMigrationAPI TEXT, " +
                                                                        "TotalItemNumber INTEGER DEFAULT (0)," +
                                                                        "ProcessedItemNumber INTEGER DEFAULT (0)," +
                                                                        "SucceedItemNumber INTEGER DEFAULT (0)," +
                                                                        "PartiallyFailedItemNumber INTEGER DEFAULT (0)," +
                                                                        "FailedItemNumber INTEGER DEFAULT (0)," +
                                                                        "ACLFailedItemNumber INTEGER DEFAULT (0)," +
                                                                        "MetadataFailedItemNumber INTEGER DEFAULT (0)," +
                                                                        "StartDate TEXT," +
                                                                        "CompleteDate TEXT," +
                                                                        "VerificationStatus TEXT," +
                                                                        "JobStatus TEXT," +
                                                                        "CurrentFile TEXT," +
                                                                        "CurrentLine INTEGER DEFAULT (0)," +
                                                                        "Remarks TEXT," +
                                                                        "CurrentReportFile TEXT " +
                                                                        ")";

        /// <summary>
        /// Sets every counter explicitly, but leaves out CompleteDate, CurrentFile,
        /// CurrentReportFile and CurrentLine. The first three start as NULL and CurrentLine takes
        /// its default of 0. The column list and VALUES list are matched by position, and both
        /// place FailedItemNumber before PartiallyFailedItemNumber.
        /// </summary>
        internal const string ProjectStatusInsertQuery = "INSERT INTO ProjectStatus(" +
                                                                            "ProjectPath," +
                                                                            "IsMigrationAPI, " +
                                                                            "TotalItemNumber, " +
                                                                            "ProcessedItemNumber, " +
                                                                            "SucceedItemNumber," +
                                                                            "FailedItemNumber, " +
                                                                            "PartiallyFailedItemNumber," +
                                                                            "ACLFailedItemNumber," +
                                                                            "MetadataFailedItemNumber, " +
                                                                            "StartDate, " +
                                                                            "VerificationStatus, " +
                                                                            "JobStatus, " +
                                                                            "Remarks" +
                                                                            ") " +
                                                                        "VALUES (" +
                                                                            "@ProjectPath," +
                                                                            "@IsMigrationAPI, " +
                                                                            "@TotalItemNumber, " +
                                                                            "@ProcessedItemNumber, " +
                                                                            "@SucceedItemNumber, " +
                                                                            "@FailedItemNumber," +
                                                                            "@PartiallyFailedItemNumber, " +
                                                                            "@ACLFailedItemNumber," +
                                                                            "@MetadataFailedItemNumber," +
                                                                            "@StartDate, " +
                                                                            "@VerificationStatus, " +
                                                                            "@JobStatus, " +
                                                                            "@Remarks" +
                                                                            ")";

        /// <summary>
        /// Returns every job row with all columns, in no order that the SQL guarantees.
        /// </summary>
        internal const string ProjectStatusSelectQuery = "SELECT * FROM ProjectStatus";

        /// <summary>
        /// Yields at most one row, because Id is the primary key; an unknown Id yields no rows.
        /// </summary>
        internal const string ProjectStatusGetStatusById = "SELECT JobStatus FROM ProjectStatus Where Id = @Id";

        /// <summary>
        /// Acts as a queue pick. Among rows whose JobStatus equals any of the three bound values,
        /// it returns only the one with the smallest ID, which is the oldest. For example, with
        /// rows 3 and 7 matching, only row 3 comes back. No match gives an empty result. If the
        /// same value is bound twice, fewer distinct statuses are matched.
        /// </summary>
        internal const string ProjectStatusSelectFirstNew = "SELECT * FROM ProjectStatus WHERE JobStatus = @JobStatus1 OR JobStatus = @JobStatus2 OR JobStatus = @JobStatus3 ORDER BY ID ASC LIMIT 1";

        /// <summary>
        /// Count(id) counts rows whose id is not null; since id is the primary key, that is every
        /// row with the given JobStatus.
        /// </summary>
        internal const string CountQueryByJobStatus = "Select Count(id) from ProjectStatus WHERE JobStatus =@JobStatus";

        /// <summary>
        /// Matches both the path and the status exactly. It can return several rows when the same
        /// path was inserted more than once with that status.
        /// </summary>
        internal const string ProjectStatusSelectQueryByProjectAndJobStatus = "SELECT * FROM ProjectStatus WHERE ProjectPath = @ProjectPath AND JobStatus = @JobStatus";

        /// <summary>
        /// The NOCASE collation only changes comparisons of text values; with an integer Id it has
        /// no effect on which row matches.
        /// </summary>
        internal const string ProjectStatusUpdateJobStatusById = "UPDATE ProjectStatus set JobStatus = @JobStatus where Id =@Id COLLATE NOCASE";

        internal const string ProjectStatusUpdateProcessById = "UPDATE ProjectStatus set ProcessedItemNumber = ProcessedItemNumber + @BatchCount , CurrentFile = @CurrentFile, CurrentLine = @CurrentLine, CurrentReportFile = @CurrentReportFile where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Replaces the total outright rather than adding to it. The reset statement never touches
        /// this column, so it survives a restart.
        /// </summary>
        internal const string ProjectStatusUpdateTotalCountById = "UPDATE ProjectStatus set TotalItemNumber = @TotalItemNumber where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Sets status and Remarks together, so a status change can carry its explanation in the
        /// same write.
        /// </summary>
        internal const string ProjectStatusUpdateJobStatusAndRemarksById = "UPDATE ProjectStatus set JobStatus = @JobStatus, Remarks = @Remarks where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Pairs the final status with CompleteDate. CompleteDate is stored as TEXT, so the format
        /// is whatever string the caller binds.
        /// </summary>
        internal const string ProjectStatusUpdateJobStatusCompleteById = "UPDATE ProjectStatus set JobStatus = @JobStatus, CompleteDate = @CompleteDate where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Restarts a job row in place. It writes a new StartDate and VerificationStatus, clears
        /// CompleteDate, zeroes the processed, succeeded and all three failed-kind counters, and
        /// blanks the resume fields. TotalItemNumber, ProjectPath, IsMigrationAPI and Remarks are
        /// kept. CurrentLine is set to an empty string rather than 0, so a read of it can return
        /// empty text instead of a number.
        /// </summary>
        internal const string ProjectStatusUpdateJobStatusNewById = "UPDATE ProjectStatus set JobStatus = @JobStatus,StartDate = @StartDate, CompleteDate = '', " +
                                                                            "VerificationStatus =@VerificationStatus, SucceedItemNumber = 0," +
                                                                            "PartiallyFailedItemNumber = 0, FailedItemNumber = 0," +
                                                                            "ACLFailedItemNumber = 0, MetadataFailedItemNumber = 0, ProcessedItemNumber = 0," +
                                                                            "CurrentFile='', CurrentLine='', CurrentReportFile='' where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Writes JobStatus and VerificationStatus together, with no counter change.
        /// </summary>
        internal const string ProjectStatusUpdateJobAndVerificationStatusById = "UPDATE ProjectStatus set JobStatus = @JobStatus, VerificationStatus = @VerificationStatus where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Changes only VerificationStatus; all counters and the job status stay as they are.
        /// </summary>
        internal const string ProjectStatusUpdateVerificationStatusById = "UPDATE ProjectStatus set VerificationStatus = @VerificationStatus where Id =@Id COLLATE NOCASE";

        internal const string ProjectStatusUpdateVerificationStatusAndIncrementSucceedCountById = "UPDATE ProjectStatus set VerificationStatus = @VerificationStatus, SucceedItemNumber = SucceedItemNumber +@Count  where Id =@Id COLLATE NOCASE";

        internal const string ProjectStatusUpdateVerificationStatusAndIncrementFailedCountById = "UPDATE ProjectStatus set VerificationStatus = @VerificationStatus, FailedItemNumber = FailedItemNumber +@Count  where Id =@Id COLLATE NOCASE";

        internal const string ProjectStatusUpdateVerificationStatusAndIncrementPartiallyFailedCountById = "UPDATE ProjectStatus set VerificationStatus = @VerificationStatus, PartiallyFailedItemNumber = PartiallyFailedItemNumber +@Count  where Id =@Id COLLATE NOCASE";

        internal const string ProjectStatusUpdateVerificationStatusAndIncrementACLFailedCountById = "UPDATE ProjectStatus set VerificationStatus = @VerificationStatus, ACLFailedItemNumber = ACLFailedItemNumber +@Count  where Id =@Id COLLATE NOCASE";

        internal const string ProjectStatusUpdateVerificationStatusAndIncrementMetadataFailedCountById = "UPDATE ProjectStatus set VerificationStatus = @VerificationStatus, MetadataFailedItemNumber = MetadataFailedItemNumber +@Count  where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Updates CurrentFile alone, leaving CurrentLine and ProcessedItemNumber as they are,
        /// unlike the progress statement.
        /// </summary>
        internal const string ProjectStatusUpdateCurrentFileById = "UPDATE ProjectStatus set CurrentFile =@CurrentFile where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Returns the full row for one Id, or no row if the Id is absent.
        /// </summary>
        internal const string ProjectStatusSelectByIdQuery = "SELECT * FROM ProjectStatus where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// Reads back the resume line written by the progress statement. It gives 0 for a row never
        /// advanced, and an empty string after a reset.
        /// </summary>
        internal const string ProjectStatusGetCurrentLineById = "SELECT CurrentLine FROM ProjectStatus where Id =@Id COLLATE NOCASE";

        /// <summary>
        /// LoginDetail has no key column, so nothing stops duplicate rows.
        /// </summary>
        internal const string CREATE_TABLE_LOGIN_DETAIL = "CREATE TABLE LoginDetail (" +
                                                                        "Username TEXT," +
                                                                        "TargetUrl TEXT, " +
                                                                        "Status TEXT," +
                                                                        "Remarks TEXT " +
                                                                        ")";

        /// <summary>
        /// Gives the number of rows; 0 means no login record is stored.
        /// </summary>
        internal const string LoginDetailCountQuery = "SELECT Count(*) FROM LoginDetail";

        /// <summary>
        /// Returns every stored login row, with no filter and no order.
        /// </summary>
        internal const string LoginDetailGetLoginDetailQuery = "SELECT * FROM LoginDetail";

        /// <summary>
        /// Appends a row on every call; an existing row is neither checked for nor replaced.
        /// </summary>
        internal const string LoginDetailInsertQuery = "INSERT INTO LoginDetail(" +
                                                                "Username," +
                                                                "TargetUrl, " +
                                                                "Status, " +
                                                                "Remarks" +
                                                                ") " +
                                                            "VALUES (" +
                                                                "@Username, " +
                                                                "@TargetUrl, " +
                                                                "@Status, " +
                                                                "@Remarks" +
                                                                ")";

        /// <summary>
        /// Has no WHERE clause, so it overwrites every row in LoginDetail with the same four
        /// values. On an empty table it changes nothing.
        /// </summary>
        internal const string LoginDetailUpdateQuery = "UPDATE LoginDetail SET Username = @Username, TargetUrl = @TargetUrl, Status = @Status , Remarks = @Remarks";

        /// <summary>
        /// Also has no WHERE clause, so it sets Status and Remarks on every row.
        /// </summary>
        internal const string LoginDetailUpdateStatusQuery = "UPDATE LoginDetail SET Status = @Status , Remarks = @Remarks";

        /// <summary>
        /// Removes every login row.
        /// </summary>
        internal const string LoginDetailDeleteQuery = "DELETE FROM LoginDetail";

        /// <summary>
        /// Stores JobId and Line as TEXT, so comparisons on them follow text rules.
        /// </summary>
        internal const string CREATE_TABLE_ERROR_DETAIL = "CREATE TABLE ErrorDetail (" +
                                                                        "ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                                                        "JobId TEXT," +
                                                                        "Name TEXT, " +
                                                                        "SourceURL TEXT," +
                                                                        "TargetURL TEXT," +
                                                                        "FailedType TEXT," +
                                                                        "Message TEXT, " +
                                                                        "File TEXT, " +
                                                                        "Line TEXT " +
                                                                        ")";

        /// <summary>
        /// Returns every error for one job, in no order that the SQL guarantees.
        /// </summary>
        internal const string ErrorDetailGetAllError = "SELECT * FROM ErrorDetail Where JobId = @JobId";

        /// <summary>
        /// Lets a reader fetch only errors newer than the last ID it has seen. For example, passing
        /// 40 returns rows with ID 41 and above for that job. It has no ORDER BY, so a caller that
        /// needs the highest ID should compute it from the rows rather than take the last row.
        /// </summary>
        internal const string ErrorDetailGetAllErrorGreaterThanID = "SELECT * FROM ErrorDetail Where JobId = @JobId AND ID > @ID";

        /// <summary>
        /// ID is filled by AUTOINCREMENT, so each insert gets an ID larger than any earlier one,
        /// which the greater-than query relies on.
        /// </summary>
        internal const string ErrorDetailInsertQuery = "INSERT INTO ErrorDetail(" +
                                                                        "JobId, " +
                                                                        "Name, " +
                                                                        "SourceURL, " +
                                                                        "TargetURL," +
                                                                        "FailedType, " +
                                                                        "Message, " +
                                                                        "File, " +
                                                                        "Line" +
                                                                    ") " +
                                                                "VALUES (" +
                                                                        "@JobId, " +
                                                                        "@Name, " +
                                                                        "@SourceURL, " +
                                                                        "@TargetURL, " +
                                                                        "@FailedType, " +
                                                                        "@Message, " +
                                                                        "@File, " +
                                                                        "@Line" +
                                                                    ")";

        /// <summary>
        /// Deletes every error row for the job; rows of other jobs are kept.
        /// </summary>
        internal const string ErroretailDeleteQuery = "DELETE FROM ErrorDetail Where JobId = @JobId";

        /// <summary>
        /// Deletes only one FailedType's rows for the job, leaving its other error kinds in place.
        /// </summary>
        internal const string ErroretailDeleteByFailedTypeQuery = "DELETE FROM ErrorDetail Where JobId = @JobId AND FailedType = @FailedType";
    }
}
