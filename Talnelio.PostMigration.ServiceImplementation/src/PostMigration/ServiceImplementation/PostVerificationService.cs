/*
 * Hosts the WCF service that queues, schedules and tracks post-migration verification jobs,
 * keeping task and error state in the database through DataAccess. Client calls insert tasks or
 * change a task's stored job status. A 10-second timer, plus one pass from the constructor, calls
 * StartVerificationFromDB. Each pass starts at most one new PostMigrationVerification, and only
 * while fewer than four tasks run and the registered login is Connected. Started jobs report
 * through events whose handlers write totals, progress, per-item outcomes and final status to the
 * database and drop finished jobs from _runningJobs. For tasks flagged as migration-API tasks, the
 * scheduler first asks the SPO migration API service whether the project's migration job has
 * ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Talnelio.PostMigration.ServiceAndDataContract;
using System.Configuration;
using Microsoft.Win32;
using System.Security.Principal;
using System.Threading;
using Talnelio.PostMigration.Verification;
using System.IO;
using Talnelio.PostMigration.DBHandlers;
using Talnelio.Common.OnlineCommonUtils;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using AuthenticationWs = Talnelio.Common.OnlineCommonUtils.AuthenticationWs;

namespace Talnelio.PostMigration.ServiceImplementation
{
    /// <summary>
    /// A single instance serves all clients, so _runningJobs, _loginDetail and the timer are shared
    /// between WCF calls, timer threads and job threads; only _runningJobs is locked.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PostVerificationService : IPostVerificationService
    {
        /// <summary>
        /// Stopped at the start of each scheduling pass and restarted at its exits, so ticks do not
        /// pile up while a pass is working.
        /// </summary>
        System.Timers.Timer _VerificationTimer;
        DataAccess _dbAccess;
        /// <summary>
        /// Cached copy of the stored login; the scheduler reads only its Status, which
        /// RegisterLoginDetail refreshes and OnPermissionFailed sets to Failed.
        /// </summary>
        LoginDetail _loginDetail;
        /// <summary>
        /// Jobs started in this process, keyed by task ID; entries are removed on completion, pause
        /// or permission failure, and PauseWork can reach only jobs listed here.
        /// </summary>
        Dictionary<int, PostMigrationVerification> _runningJobs;
        /// <summary>
        /// Batch size given to every job through VerificationExtraData; it is 20 when the
        /// NoOfItemsToRequestInBatch setting is missing or not an integer.
        /// </summary>
        int _noOfItemsToRequestInBatch;
        public PostVerificationService()
        {
            // The database is set up before the first scheduling pass, because
            // StartVerificationFromDB reads _dbAccess and _loginDetail.
            InitializeDatabase();
            _VerificationTimer = new System.Timers.Timer();
            // 10000 ms, so the timer allows at most one new task start every ten seconds.
            this._VerificationTimer.Interval = 10000;
            this._VerificationTimer.Elapsed += new System.Timers.ElapsedEventHandler(_VerificationTimer_Elapsed);
            this._VerificationTimer.Enabled = true;
            this._VerificationTimer.Start();
            _runningJobs = new Dictionary<int, PostMigrationVerification>();

            if (!int.TryParse(ConfigurationManager.AppSettings["NoOfItemsToRequestInBatch"], out _noOfItemsToRequestInBatch))
            {
                _noOfItemsToRequestInBatch = 20;
            }
            // Runs one pass right away instead of waiting for the first tick; _runningJobs must
            // already exist, because this pass may add to it.
            StartVerificationFromDB();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterLoginDetail(string username, string targeturl)
        {
            try
            {
                // On success the cached _loginDetail is reloaded from the database, and this
                // reload is what replaces a Failed status set by OnPermissionFailed.
                var res = _dbAccess.InsertLoginDetail(username, targeturl);
                if (res)
                {
                    _loginDetail = _dbAccess.GetLoginDetail();
                }
                return res;
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to insert login detail", ex);
                return false;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterLoginDetail()
        {
            try
            {
                var res = _dbAccess.RemoveLoginDetail();
                if (res)
                {
                    // With no login detail, every scheduling pass returns at once, while jobs
                    // already running carry on.
                    _loginDetail = null;
                }
                return res;
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to delete login detail", ex);
                return false;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public LoginDetail GetLoginDetail()
        {
            try
            {
                // Reads the database, not the cached field, so the result can differ from what the
                // scheduler is using.
                return _dbAccess.GetLoginDetail();
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to get login detail", ex);
                return null;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddVerificationTask(string project, bool isMigrationApi = false)
        {
            try
            {
                // The row starts as NotStarted and New, and IsMigrationAPI is stored as
                // bool.ToString(), "True" or "False", which the scheduler compares with
                // bool.TrueString; true is returned only when the insert reports a positive value.
                return _dbAccess.InsertVerificationTask(new ProjectStatusItem()
                {
                    ProjectPath = project, IsMigrationAPI = isMigrationApi.ToString(),
                    StartDate = DateTime.Now, VerificationStatus = VerificationStatus.NotStarted.ToString(), JobStatus = VerificationJobStatus.New.ToString()
                }) > 0;
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to insert verification task", ex);
                return false;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<ProjectStatusItem> GetAllTaskStatus()
        {
            try
            {
                // As in the other read methods here, failures are logged and null is returned
                // instead of an exception, so a null result means the read failed.
                return _dbAccess.GetAllTaskStatus();
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to get all verification task", ex);
                return null;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateTaskStatus(int id)
        {
            // Puts the job back to New so the scheduler can pick it up again.
            return _dbAccess.UpdateJobStatus(id, VerificationJobStatus.New);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<ErrorDetail> GetErrorDetailByJobId(int jobid)
        {
            try
            {
                return _dbAccess.GetErrorDetail(jobid);
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to get all error detail", ex);
                return null;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetJobStatus(int jobid)
        {
            try
            {
                return _dbAccess.GetJobStatus(jobid);
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to get job status", ex);
                return null;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<ErrorDetail> GetErrorDetailByJobIdAndGreaterThanID(int jobid, int ID)
        {
            try
            {
                return _dbAccess.GetErrorDetailGreaterThanID(jobid, ID);
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to get all error detail by row", ex);
                return null;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool PauseWork(int workId)
        {
            lock (_runningJobs)
            {
                if (_runningJobs.ContainsKey(workId))
                {
                    var job = _runningJobs[workId];
                    // The database is updated first; only if that succeeds is the job paused and
                    // untracked, otherwise it keeps running and false is returned, as it is for a
                    // task not running in this process.
                    if (_dbAccess.UpdateJobStatus(workId, VerificationJobStatus.Paused))
                    {
                        job.PauseVerification();
                        _runningJobs.Remove(workId);
                        return true;
                    }
                }
            }
            return false;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResumeWork(int workId)
        {
            // Only the stored status changes; when GetTaskToStart later returns this task, the
            // scheduler sees Resumed and restarts from the saved file, line and report file.
            if (_dbAccess.UpdateJobStatus(workId, VerificationJobStatus.Resumed))
            {
                return true;
            }
            return false;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RetryFailed(int workId)
        {
            // Likewise, this only flags the task; the scheduler turns Retrying into a run over the
            // recorded error lines.
            if (_dbAccess.UpdateJobStatus(workId, VerificationJobStatus.Retrying))
            {
                return true;
            }
            return false;
        }

        private void InitializeDatabase()
        {
            LogWriteLine("Initializing database...");
            try
            {
                // A failure here is only logged, so construction carries on with whatever fields
                // were set.
                _dbAccess = new DataAccess();
                _loginDetail = _dbAccess.GetLoginDetail();
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to initialize the database...", ex);
            }
        }

        void _VerificationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StartVerificationFromDB();
        }

        private void StartVerificationFromDB()
        {
            try
            {
                // Each early return below restarts the timer before leaving.
                this._VerificationTimer.Stop();

                if (_loginDetail == null)
                {
                    this._VerificationTimer.Start();
                    return;
                }

                // Nothing starts until the login succeeds. A permission failure sets the status to
                // Failed, which stops all new starts until the login detail is registered again.
                if (_loginDetail.Status == LoginStatus.Connected)
                {
                    // Admits at most one new task per pass, and only while the database counts
                    // fewer than four running tasks; for example, with three running one more
                    // starts, and the next pass sees four and waits.
                    if (_dbAccess.GetRunningTaskCount() < 4)
                    {
                        var project = _dbAccess.GetTaskToStart();
                        if (project == null)
                        {
                            this._VerificationTimer.Start();
                            return;
                        }
                        // The task path's parent directory is the project key sent to the
                        // migration service, so C:\Jobs\P1\Run1 is checked as C:\Jobs\P1; until
                        // that job has ended, or if the call fails, the task is left as is and
                        // tried again on the next tick.
                        if (project.IsMigrationAPI == bool.TrueString)
                        {
                            try
                            {
                                var isMigrationJobEnded =
                                    Common.SPOMigrationApiServiceClient.IsMigrationJobEndedByProject(
                                        Path.GetDirectoryName(project.ProjectPath));
                                if (!isMigrationJobEnded)
                                {
                                    this._VerificationTimer.Start();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogWriteLine("Fail to get IsMigrationJobEndedByProject from migration service...", ex);
                                this._VerificationTimer.Start();
                                return;
                            }
                        }

                        var rootDir = project.ProjectPath;
                        // Only files inside subdirectories are listed, because
                        // EnumerateDirectories does not return rootDir itself: rootDir\a.txt is
                        // left out while rootDir\sub\b.txt is included.
                        var files =
                            Directory.EnumerateDirectories(rootDir, "*", SearchOption.AllDirectories)
                                .SelectMany(x => (new DirectoryInfo(x)).GetFiles().Select(y => y.FullName)).ToArray();

                        // With no files, no job is created and the task's stored status is not
                        // changed.
                        if (files.Length > 0)
                        {
                            var type = VerificationType.Normal;
                            var extradata = new VerificationExtraData(_noOfItemsToRequestInBatch);
                            var jobstatus = VerificationJobStatus.Running;
                            if (project.JobStatus == VerificationJobStatus.Resumed.ToString())
                            {
                                LogWriteLine("Resuming verification for '" + project.ProjectPath + "'");
                                type = VerificationType.Resume;
                                // Resume picks up at the file, line and report file last saved for
                                // the task.
                                extradata.ResumeFile = project.CurrentFile;
                                extradata.ResumeLine = project.CurrentLine;
                                extradata.ResumeReportFile = project.CurrentReportFile;
                            }
                            else if (project.JobStatus == VerificationJobStatus.Retrying.ToString())
                            {
                                // Error lines are grouped per file and sorted, so the job
                                // revisits only those lines.
                                LogWriteLine("Retrying verification for '" + project.ProjectPath + "'");
                                type = VerificationType.Retry;
                                var data = _dbAccess.GetErrorDetail(project.ID);
                                foreach (var groupItems in data.GroupBy(x => x.File))
                                {
                                    extradata.RetryFilesAndLines.Add(groupItems.Key, groupItems.OrderBy(x => x.Line).Select(x => x.Line).ToList());
                                }
                                // The old ItemFailed rows are deleted only after their lines are
                                // copied into extradata, so the retry's results replace them.
                                _dbAccess.DeleteErrorDetailByFailedType(project.ID, CountType.ItemFailed.ToString());
                            }
                            else
                            {
                                LogWriteLine("Starting verification for '" + project.ProjectPath + "'");
                            }

                            // All handlers are attached before StartVerification is called, so no
                            // event raised by the job is missed.
                            var job = new PostMigrationVerification(files, rootDir, project.ID, type, extradata);
                            job.Started += OnStarted;
                            job.Progressed += OnProgressed;
                            job.Completed += OnCompleted;
                            job.PermissionFailed += OnPermissionFailed;
                            job.TaskFailed += OnTaskFailed;
                            job.PartiallyFailed += OnPartiallyFailed;
                            job.AClFailed += OnACLFailed;
                            job.MetadataFailed += OnMetadataFailed;
                            job.Succeed += OnSucceed;
                            // The job is marked Running and tracked before it starts, so its
                            // Completed event, which can come at once, is the last word.
                            _dbAccess.UpdateJobAndVerificationStatus(project.ID, jobstatus, VerificationStatus.Running);
                            // The ContainsKey check keeps Add from throwing when the ID is already
                            // present.
                            lock (_runningJobs)
                            {
                                if (!_runningJobs.ContainsKey(project.ID))
                                    _runningJobs.Add(project.ID, job);
                            }
                            job.StartVerification();
                        }
                    }
                }
                // Reached after a start, and also when no start was allowed: login not Connected,
                // four or more tasks running, or no files found.
                this._VerificationTimer.Start();
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to start Verification from DB. Error:'" + ex.Message + "'");
            }

        }

        private void OnCompleted(object sender, VerificationEventArgs e)
        {
            // Each event carries its task ID on the first update item, and the handlers read Id,
            // TotalCount and Message from it.
            var job = e.UpdateItems.FirstOrDefault();
            _dbAccess.UpdateJobStatus(job.Id, VerificationJobStatus.Completed);
            // Success rows are dropped once the job completes, leaving the failure-type rows for
            // GetErrorDetail and a later retry.
            _dbAccess.DeleteErrorDetailByFailedType(job.Id, CountType.ItemSucceed.ToString());
            lock (_runningJobs)
            {
                // If PauseWork or OnPermissionFailed has already removed the job, only the
                // database updates above take effect.
                if (_runningJobs.ContainsKey(job.Id))
                {
                    LogWriteLine("Completed verification for '" + _runningJobs[job.Id].ProjectPath + "'");
                    _runningJobs.Remove(job.Id);
                }
            }
        }

        private void OnStarted(object sender, VerificationEventArgs e)
        {
            var job = e.UpdateItems.FirstOrDefault();
            // Records the item total the job reports when it starts.
            _dbAccess.UpdateTotalCount(job.Id, job.TotalCount);
        }

        private void OnPermissionFailed(object sender, VerificationEventArgs e)
        {
            var job = e.UpdateItems.FirstOrDefault();
            _dbAccess.UpdatePermissonStatus(job.Id, job.Message);
            _loginDetail.Status = LoginStatus.Failed;
            // Only this job is untracked; other running jobs are not touched here.
            lock (_runningJobs)
            {
                if (_runningJobs.ContainsKey(job.Id))
                {
                    _runningJobs.Remove(job.Id);
                }
            }
        }

        private void OnProgressed(object sender, VerificationEventArgs e)
        {
            _dbAccess.UpdateProcess(e.UpdateItems);
        }

        private void OnTaskFailed(object sender, VerificationEventArgs e)
        {
            // Each outcome handler writes its batch under the task ID from the first item, with
            // the batch size and a CountType that tells the outcomes apart; OnCompleted and the
            // retry path later delete rows by that type.
            _dbAccess.AddErrorDetail(e.UpdateItems, e.UpdateItems.FirstOrDefault().Id, e.UpdateItems.Count, CountType.ItemFailed);
        }

        private void OnPartiallyFailed(object sender, VerificationEventArgs e)
        {
            _dbAccess.AddErrorDetail(e.UpdateItems, e.UpdateItems.FirstOrDefault().Id, e.UpdateItems.Count, CountType.PartiallyFailed);
        }

        private void OnACLFailed(object sender, VerificationEventArgs e)
        {
            _dbAccess.AddErrorDetail(e.UpdateItems, e.UpdateItems.FirstOrDefault().Id, e.UpdateItems.Count, CountType.ACLFailed);
        }

        private void OnMetadataFailed(object sender, VerificationEventArgs e)
        {
            _dbAccess.AddErrorDetail(e.UpdateItems, e.UpdateItems.FirstOrDefault().Id, e.UpdateItems.Count, CountType.MetadataFailed);
        }

        private void OnSucceed(object sender, VerificationEventArgs e)
        {
            _dbAccess.AddErrorDetail(e.UpdateItems, e.UpdateItems.FirstOrDefault().Id, e.UpdateItems.Count, CountType.ItemSucceed);
        }

        private void AddUserToCache(string username, string targetUrl)
        {
            var cacheManager = CacheFactory.GetCacheManager();
            var uri = new Uri(targetUrl);
            var key = string.Format("CredentialCache-{0}", uri.Authority);
            if (cacheManager.Contains(key))
            {
                cacheManager.Remove(key);
            }
            cacheManager.Add(key, new CredentialCacheData()
            {
                Uri = uri,
                UserName = username,
                Password = "",
                Domain = uri.Authority,
                AuthMode = AuthenticationWs.SPAuthenticationMode.Token
            }, CacheItemPriority.NotRemovable, null, new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.NeverExpired());
        }

        private void RemoveUserFromCache(string targetUrl)
        {
            var cacheManager = CacheFactory.GetCacheManager();
            var uri = new Uri(targetUrl);
            var key = string.Format("CredentialCache-{0}", uri.Authority);
            if (cacheManager.Contains(key))
            {
                cacheManager.Remove(key);
            }
        }

        #region logging and notification

        internal static void LogWriteLine(string messageFormat, params object[] args)
        {
            // Every message from this service is written under the log name PMVS.
            Common.Log.WriteLine("PMVS", messageFormat, args);
        }

        #endregion
    }
}
