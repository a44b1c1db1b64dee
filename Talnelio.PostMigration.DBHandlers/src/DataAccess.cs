using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dapper;
using Talnelio.PostMigration.ServiceAndDataContract;
using Talnelio.PostMigration.Verification;

namespace Talnelio.PostMigration.DBHandlers
{
    /// <summary>
    /// The verification service's SQLite store: its tasks (ProjectStatus), the saved sign-in
    /// (LoginDetail) and the per-item results (ErrorDetail). The file is the "PostMigrationSQLite"
    /// connection string's, or PostMigrationVerification.db3 under the common application data
    /// folder's Talnelio\PostMigration.
    /// </summary>
    public class DataAccess
    {
        private readonly string _connectionString;

        public DataAccess()
        {
            var setting = ConfigurationManager.ConnectionStrings["PostMigrationSQLite"];
            if (setting != null)
            {
                _connectionString = setting.ConnectionString;
            }
            else
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "PostMigration");
                Directory.CreateDirectory(folder);
                _connectionString = "Data Source=" + Path.Combine(folder, "PostMigrationVerification.db3") + ";Version=3";
            }
            // Each call commits on its own: a connection enlisted in an ambient transaction (one the
            // WCF host leaves on its threads under Mono) would hold its lock until that transaction ends.
            _connectionString = new SQLiteConnectionStringBuilder(_connectionString) { Enlist = false }.ConnectionString;
            CreateMissingTables();
        }

        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(_connectionString);
        }

        private void CreateMissingTables()
        {
            using (var conn = GetConnection())
            {
                var tables = conn.Query<string>(Queries.SQLITE_GET_TABLES).ToList();
                if (!tables.Contains("ProjectStatus")) conn.Execute(Queries.CREATE_TABLE_PROJECT_STATUS);
                if (!tables.Contains("LoginDetail")) conn.Execute(Queries.CREATE_TABLE_LOGIN_DETAIL);
                if (!tables.Contains("ErrorDetail")) conn.Execute(Queries.CREATE_TABLE_ERROR_DETAIL);
            }
        }

        #region LoginDetail
        public LoginDetail GetLoginDetail()
        {
            using (var conn = GetConnection())
            {
                return conn.Query<LoginDetail>(Queries.LoginDetailGetLoginDetailQuery).FirstOrDefault();
            }
        }

        /// <summary>
        /// Saves the one sign-in the service works under, as connected.
        /// </summary>
        public bool InsertLoginDetail(string username, string targetUrl)
        {
            using (var conn = GetConnection())
            {
                var values = new { Username = username, TargetUrl = targetUrl, Status = LoginStatus.Connected.ToString(), Remarks = string.Empty };
                var query = conn.ExecuteScalar<long>(Queries.LoginDetailCountQuery) > 0 ? Queries.LoginDetailUpdateQuery : Queries.LoginDetailInsertQuery;
                return conn.Execute(query, values) > 0;
            }
        }

        public bool RemoveLoginDetail()
        {
            using (var conn = GetConnection())
            {
                conn.Execute(Queries.LoginDetailDeleteQuery);
                return true;
            }
        }
        #endregion

        #region ProjectStatus
        public int InsertVerificationTask(ProjectStatusItem item)
        {
            using (var conn = GetConnection())
            {
                return conn.Execute(Queries.ProjectStatusInsertQuery, item);
            }
        }

        public IEnumerable<ProjectStatusItem> GetAllTaskStatus()
        {
            using (var conn = GetConnection())
            {
                return conn.Query<ProjectStatusItem>(Queries.ProjectStatusSelectQuery).ToList();
            }
        }

        public string GetJobStatus(int id)
        {
            using (var conn = GetConnection())
            {
                return conn.ExecuteScalar<string>(Queries.ProjectStatusGetStatusById, new { Id = id });
            }
        }

        public int GetRunningTaskCount()
        {
            using (var conn = GetConnection())
            {
                return conn.ExecuteScalar<int>(Queries.CountQueryByJobStatus, new { JobStatus = VerificationJobStatus.Running.ToString() });
            }
        }

        /// <summary>
        /// The oldest task that is new, resumed or asked to retry its failed items.
        /// </summary>
        public ProjectStatusItem GetTaskToStart()
        {
            using (var conn = GetConnection())
            {
                return conn.Query<ProjectStatusItem>(Queries.ProjectStatusSelectFirstNew, new
                {
                    JobStatus1 = VerificationJobStatus.New.ToString(),
                    JobStatus2 = VerificationJobStatus.Resumed.ToString(),
                    JobStatus3 = VerificationJobStatus.Retrying.ToString()
                }).FirstOrDefault();
            }
        }

        /// <summary>
        /// New starts the task again from scratch (its counters, position and results cleared);
        /// Completed also stamps the end date and ends a verification still running as a success.
        /// </summary>
        public bool UpdateJobStatus(int id, VerificationJobStatus status)
        {
            using (var conn = GetConnection())
            {
                if (status == VerificationJobStatus.New)
                {
                    conn.Execute(Queries.ErroretailDeleteQuery, new { JobId = id });
                    return conn.Execute(Queries.ProjectStatusUpdateJobStatusNewById, new
                    {
                        Id = id, JobStatus = status.ToString(), StartDate = DateTime.Now, VerificationStatus = VerificationStatus.NotStarted.ToString()
                    }) > 0;
                }
                if (status == VerificationJobStatus.Completed)
                {
                    var done = conn.Execute(Queries.ProjectStatusUpdateJobStatusCompleteById, new { Id = id, JobStatus = status.ToString(), CompleteDate = DateTime.Now.ToString() }) > 0;
                    if (GetVerificationStatus(conn, id) == VerificationStatus.Running.ToString())
                    {
                        conn.Execute(Queries.ProjectStatusUpdateVerificationStatusById, new { Id = id, VerificationStatus = VerificationStatus.Success.ToString() });
                    }
                    return done;
                }
                return conn.Execute(Queries.ProjectStatusUpdateJobStatusById, new { Id = id, JobStatus = status.ToString() }) > 0;
            }
        }

        public bool UpdateJobAndVerificationStatus(int id, VerificationJobStatus jobStatus, VerificationStatus verificationStatus)
        {
            using (var conn = GetConnection())
            {
                return conn.Execute(Queries.ProjectStatusUpdateJobAndVerificationStatusById, new
                {
                    Id = id, JobStatus = jobStatus.ToString(), VerificationStatus = verificationStatus.ToString()
                }) > 0;
            }
        }

        public bool UpdateTotalCount(int id, int totalCount)
        {
            using (var conn = GetConnection())
            {
                return conn.Execute(Queries.ProjectStatusUpdateTotalCountById, new { Id = id, TotalItemNumber = totalCount }) > 0;
            }
        }

        /// <summary>
        /// The task ends in error with the message, and the saved sign-in is marked failed.
        /// </summary>
        public bool UpdatePermissonStatus(int id, string message)
        {
            using (var conn = GetConnection())
            {
                conn.Execute(Queries.LoginDetailUpdateStatusQuery, new { Status = LoginStatus.Failed.ToString(), Remarks = message });
                return conn.Execute(Queries.ProjectStatusUpdateJobStatusAndRemarksById, new { Id = id, JobStatus = VerificationJobStatus.Error.ToString(), Remarks = message }) > 0;
            }
        }

        /// <summary>
        /// Adds one finished batch and stores the position it reached.
        /// </summary>
        public bool UpdateProcess(List<UpdateItem> items)
        {
            var item = items.FirstOrDefault();
            using (var conn = GetConnection())
            {
                return conn.Execute(Queries.ProjectStatusUpdateProcessById, new
                {
                    Id = item.Id, BatchCount = item.BatchCount, CurrentFile = item.CurrentFile, CurrentLine = item.CurrentLine, CurrentReportFile = item.CurrentReportFile
                }) > 0;
            }
        }

        private static string GetVerificationStatus(SQLiteConnection conn, int id)
        {
            return conn.Query<ProjectStatusItem>(Queries.ProjectStatusSelectByIdQuery, new { Id = id }).Select(x => x.VerificationStatus).FirstOrDefault();
        }
        #endregion

        #region ErrorDetail
        public IEnumerable<ErrorDetail> GetErrorDetail(int jobId)
        {
            using (var conn = GetConnection())
            {
                return conn.Query<ErrorDetail>(Queries.ErrorDetailGetAllError, new { JobId = jobId }).ToList();
            }
        }

        public IEnumerable<ErrorDetail> GetErrorDetailGreaterThanID(int jobId, int id)
        {
            using (var conn = GetConnection())
            {
                return conn.Query<ErrorDetail>(Queries.ErrorDetailGetAllErrorGreaterThanID, new { JobId = jobId, ID = id }).ToList();
            }
        }

        public bool DeleteErrorDetailByFailedType(int jobId, string failedType)
        {
            using (var conn = GetConnection())
            {
                return conn.Execute(Queries.ErroretailDeleteByFailedTypeQuery, new { JobId = jobId, FailedType = failedType }) >= 0;
            }
        }

        /// <summary>
        /// Stores the items under the count type and adds their number to its counter. A failure
        /// marks the task's verification failed; a success leaves its status as it is.
        /// </summary>
        public bool AddErrorDetail(List<UpdateItem> items, int jobId, int count, CountType countType)
        {
            using (var conn = GetConnection())
            {
                conn.Open();
                var status = countType == CountType.ItemSucceed ? GetVerificationStatus(conn, jobId) : VerificationStatus.Failed.ToString();
                using (var transaction = conn.BeginTransaction())
                {
                    conn.Execute(Queries.ErrorDetailInsertQuery, items.Select(x => new
                    {
                        JobId = jobId, x.Name, x.SourceURL, x.TargetURL, FailedType = countType.ToString(), x.Message, File = x.CurrentFile, Line = x.CurrentLine
                    }), transaction);
                    string query;
                    switch (countType)
                    {
                        case CountType.ItemSucceed: query = Queries.ProjectStatusUpdateVerificationStatusAndIncrementSucceedCountById; break;
                        case CountType.ItemFailed: query = Queries.ProjectStatusUpdateVerificationStatusAndIncrementFailedCountById; break;
                        case CountType.PartiallyFailed: query = Queries.ProjectStatusUpdateVerificationStatusAndIncrementPartiallyFailedCountById; break;
                        case CountType.ACLFailed: query = Queries.ProjectStatusUpdateVerificationStatusAndIncrementACLFailedCountById; break;
                        default: query = Queries.ProjectStatusUpdateVerificationStatusAndIncrementMetadataFailedCountById; break;
                    }
                    conn.Execute(query, new { Id = jobId, VerificationStatus = status, Count = count }, transaction);
                    transaction.Commit();
                    return true;
                }
            }
        }
        #endregion
    }
}
