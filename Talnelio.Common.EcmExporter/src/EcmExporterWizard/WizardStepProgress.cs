/*
 * Runs the export on a background thread while a progress panel shows its status, and handles
 * pause, resume, cancel and retry for it. The constructor takes the GenericExporter and the store
 * exporter from the ExporterWizard manager and hooks a pause/resume handler. Initialize may
 * schedule a timed pause and resume, then starts StartExport on either an STA thread or the thread
 * pool. StartExport subscribes to the exporter's events, runs Export, copies the report file name
 * and counts back to the manager, and enables Next. AllowMovingNext detaches the handlers,
 * terminates the exporter and clears both exporter references, after which OnCanceled, OnPause and
 * OnResume do nothing because they check for null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Configuration;
using System.Threading;
using System.Timers;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Windows.Wizard;
using Timer = System.Timers.Timer;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepProgress : WizardStep
    {
        /// <summary>
        /// Runs the export and raises the status, failed and finished events shown on the panel;
        /// set to null in AllowMovingNext.
        /// </summary>
        GenericExporter myExporter;
        bool myExporterSucceeded;
        /// <summary>
        /// Supplies the pause/resume event, the custom options and whether the export needs an STA
        /// thread; cleared together with myExporter.
        /// </summary>
        IEcmXmlStoreExporter _exporter;
        readonly WizardPanelProgress myPanel;

        public WizardStepProgress(WizardManager manager, bool evalVer, long numberOfItems)
            : base(manager)
        {
            myExporter = ((ExporterWizard)manager).GenericExporter;
            _exporter = ((ExporterWizard)manager).Exporter;

            // Each time pauseAndResumeEvent is raised, a one-shot timer presses Pause on the
            // wizard form after 1 ms. A second one-shot timer presses Resume after
            // ExportServiceInterval minutes, or after 1 ms when that setting is missing or empty.
            _exporter.pauseAndResumeEvent += delegate
            {
                double serviceInterval = 1;

                Timer timer = new Timer(1);
                timer.AutoReset = false;
                timer.Elapsed +=
                    new ElapsedEventHandler(((ExporterWizard)
                                             (_manager)).WizardForm.RaisePauseButtonPressed);
                timer.Enabled = true;

                string param = ConfigurationManager.AppSettings["ExportServiceInterval"];
                if (!string.IsNullOrEmpty(param))
                {
                    // Converts minutes to milliseconds, so "5" gives 1000 * 5 * 60 = 300000 ms;
                    // Convert.ToInt32 throws on non-numeric text.
                    serviceInterval = 1000 * Convert.ToInt32(param) * 60;
                }

                Timer timer_resume = new Timer(serviceInterval);
                timer_resume.AutoReset = false;
                timer_resume.Elapsed += new ElapsedEventHandler(((ExporterWizard)_manager).WizardForm.RaiseResumeButtonPressed);
                timer_resume.Enabled = true;
            };
            Panel = new WizardPanelProgress();

            Type = PageType.Progress;
            Title = GetResourceString("TitleProg");
            myPanel = (WizardPanelProgress)Panel;
            // The panel and the exporter share one execution report, which the ExecutionReport
            // property reads back.
            myPanel.ExecutionReport = myExporter.ExecutionReport;
            myPanel.RetryPressed += new EventHandler(OnRetry);
            SetButtonValues(false, false, true, false);
            Description = GetResourceString("TextProg");
        }
        /// <summary>
        /// Passes AutoDownloadItems to the exporter, optionally schedules the daily pause and
        /// resume, and then starts the export off the UI thread.
        /// </summary>
        protected override void Initialize()
        {
            myExporter.AutoDownloadItems = ((ExporterWizard)_manager).AutoDownloadItems;

            if (myExporter.SupportsPauseResume)
            {
                // Takes the exporter's custom options as XML text with passwords removed.
                string sourcePath = ((ICustomOptions)_exporter.CustomOptions).
                    GetPasswordFreeCustomOptions();
                // The check matches the text "clientContext" anywhere in the string, not just as
                // the root element name.
                if (!sourcePath.Contains("clientContext"))
                {
                    // The options' own XML declaration cannot stand inside the element.
                    sourcePath = "<clientContext>" + System.Text.RegularExpressions.Regex.Replace(sourcePath, @"^\s*<\?xml[^>]*\?>", "") + "</clientContext>";
                }
                XmlDocument poDoc = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTDs or entities; malformed XML
                // makes LoadXml throw.
                poDoc.XmlResolver = null;
                poDoc.LoadXml(sourcePath);
                // Timed pause and resume happen only when the option is on and both times are
                // non-empty.
                if (Options.OptionExportOptionUseAutoPauseAndResume && !string.IsNullOrEmpty(Options.OptionExporterOptionPause) && !string.IsNullOrEmpty(Options.OptionExporterOptionResume))
                {
                    string pauseTime = Options.OptionExporterOptionPause;
                    string resumeTime = Options.OptionExporterOptionResume;

                    // A time-only string parses to that time today.
                    DateTime timeToPause = Convert.ToDateTime(pauseTime);
                    DateTime timeNow = DateTime.Now;

                    DateTime timeToResume = Convert.ToDateTime(resumeTime);

                    // Times that have already passed move to the next day. For example, at 18:00 a
                    // pause of "17:00" becomes tomorrow 17:00 (23 h away), while a resume of
                    // "20:00" stays today (2 h away), so resume can fire before pause.
                    if (timeToPause < timeNow)
                        timeToPause = timeToPause.AddDays(1);

                    if (timeToResume < timeNow)
                        timeToResume = timeToResume.AddDays(1);

                    TimeSpan diffTimePauseResume = timeToPause - timeNow;
                    TimeSpan diffTimeNowResume = timeToResume - timeNow;

                    // Both values are milliseconds, which is the unit the Timer constructor
                    // expects.
                    double total_hours_for_pause = diffTimePauseResume.TotalMilliseconds;
                    double total_hours_for_resume = diffTimeNowResume.TotalMilliseconds;

                    // AutoReset false makes each timer fire only once.
                    Timer timer = new Timer(total_hours_for_pause);
                    timer.AutoReset = false;
                    timer.Elapsed +=
                        new ElapsedEventHandler(((ExporterWizard)
                                                 _manager).WizardForm.RaisePauseButtonPressed);
                    timer.Enabled = true;

                    Timer timer_resume = new Timer(total_hours_for_resume);
                    timer_resume.AutoReset = false;
                    timer_resume.Elapsed += new ElapsedEventHandler(((ExporterWizard)_manager).WizardForm.RaiseResumeButtonPressed);
                    timer_resume.Enabled = true;
                }
            }

            ManualResetEvent evt = new ManualResetEvent(false);
            // Thread-pool threads are MTA, so an exporter that needs STA gets its own thread set
            // to STA before it starts.
            if(_exporter.RequiresStaThreadModelExport)
            {
                Thread thread = new Thread(StartExport);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(evt);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(StartExport, evt);
            }
        }
        protected override void Closing()
        {
        }
        /// <summary>
        /// Runs on the worker thread. The handlers are attached before Export so that every status
        /// update during the run reaches the panel.
        /// </summary>
        void StartExport(object evt)
        {
            myExporter.ExporterFailed += myExporter_ExporterFailed;
            myExporter.ExporterFinished += new EventHandler(exporter_ExporterFinished);

            myExporter.StatusUpdated +=
                new EventHandler(myExporter_ExporterStatusUpdated);

            // Pause is available only while this method runs, and only if the exporter supports
            // it.
            PauseEnabled = myExporter.SupportsPauseResume;

            try
            {
                ExportParams parameters = ((ExporterWizard)base.Manager).Parameters;

                PrepareLogFolder(parameters);
                myExporter.Export(parameters);
                // Shows the items whose download or permission read failed, so the panel can offer
                // a retry.
                myPanel.UpdateFailedItem(myExporter._downloadfailedListItem, myExporter._permissionfailedListItem, myExporter);
            }
            catch{}

            if ((_manager != null))
            {
                ((ExporterWizard)
                 (_manager)).ReportFileName = myExporter.ReportFileName;
                ((ExporterWizard)
                 (_manager)).NumWarnings = myExporter.NumWarnings;
                ((ExporterWizard)
                 (_manager)).NumErrors = myExporter.NumErrors;
            }
            NextEnabled = true;

            PauseEnabled = false;
        }

        /// <summary>
        /// Creates a "Logging" folder under the destination and copies DownItemLostLog.txt there
        /// from the executable's folder. It then points Log.DefaultDir at that folder, so later log
        /// output goes beside the export. The Pri.LongPath calls handle paths longer than the
        /// classic limit.
        /// </summary>
        static void PrepareLogFolder(ExportParams parameters)
        {
            string logFolder = Pri.LongPath.Path.Combine(parameters.DestinationFolder, "Logging");
            if (!Pri.LongPath.Directory.Exists(logFolder))
            {
                Pri.LongPath.Directory.CreateDirectory(logFolder);
            }

            CopyFile(Pri.LongPath.Path.Combine(Utils.GetExeFilePath(), "DownItemLostLog.txt"),
                     Pri.LongPath.Path.Combine(logFolder, "DownItemLostLog.txt"));

            Log.DefaultDir = logFolder;
        }

        void myExporter_ExporterFailed(object sender, EventArgs e)
        {
            myPanel.UpdateStatus(myExporter.Status, myExporter.Progress);
        }
        public override bool AllowMovingBack()
        {
            return false;
        }

        /// <summary>
        /// Flushes the succeeded-item record and raises the finished event, then detaches the
        /// handlers and terminates the exporter. It always returns true. Removing a handler with a
        /// new delegate works because delegates compare equal by target and method.
        /// </summary>
        public override bool AllowMovingNext()
        {
            myExporter.WriteDownloadSucceedItem();

            myExporter.PerformRaiseExporterFinished();

            myExporter.ExporterFailed -= new EventHandler(myExporter_ExporterFailed);
            myExporter.ExporterFinished -= new EventHandler(exporter_ExporterFinished);
            myExporter.StatusUpdated -= new EventHandler(myExporter_ExporterStatusUpdated);

            myExporter.Terminate();

            _exporter = null;
            myExporter = null;

            myExporterSucceeded = true;

            return myExporterSucceeded;
        }
        public override bool AllowMovingDone()
        {
            return false;
        }
        /// <summary>
        /// Stops the exporter, then pumps UI messages with DoEvents until WaitForCompletion returns
        /// true, which keeps the form responsive during shutdown.
        /// </summary>
        public override void OnCanceled()
        {
            if (myExporter != null)
            {
                myExporter.Stop();
                while (!myExporter.WaitForCompletion())
                {
                    Application.DoEvents();
                }
            }
        }

        #region Pause/Resume Delegates
        public override void OnPause()
        {
            if (myExporter != null)
            {
                myExporter.Pause();
            }
        }

        public override void OnResume()
        {
            if (myExporter != null)
            {
                myExporter.Resume();
            }
        }
        #endregion

        /// <summary>
        /// The retry runs on its own thread so that the UI thread is not blocked.
        /// </summary>
        void OnRetry(object sender, EventArgs e)
        {
            new Thread(RetryFailed).Start();
        }

        void RetryFailed()
        {
            PauseEnabled = myExporter.SupportsPauseResume;

            NextEnabled = false;

             Boolean supportsPartialMigration = myExporter.SupportsPartialMigration;
            // Without partial migration, each failed download and each failed permission item is
            // tried again in place. The fresh lists passed to those calls then replace the
            // exporter's failed lists and are shown on the panel.
            if (!supportsPartialMigration)
            {
                myExporter.UpdateStatus(ExecutionReportEntryType.Normal, "Downloading Item Successful");

                List<Item> failItemList = new List<Item>();
                foreach (Item _item in myExporter._downloadfailedListItem)
                {
                    // Download/Write items.
                    myExporter.DownloadItem(_item, failItemList);
                }
                
                myExporter._downloadfailedListItem = failItemList;

                List<Item> failItemPermissions = new List<Item>();

                foreach (Item _item in myExporter._permissionfailedListItem)
                {
                    // Download/Write items.
                    myExporter.GetSecurityInformationAndWriteItem(_item , failItemPermissions );
                }

                myExporter._permissionfailedListItem = failItemPermissions;

                myPanel.UpdateFailedItem(failItemList, failItemPermissions,myExporter);

                myExporter.UpdateStatus(ExecutionReportEntryType.Success, "Downloading Items Completed");

                NextEnabled = true;

                PauseEnabled = false;
            }
            else
            {
                    // With partial migration, the parent of the export folder is saved as
                    // PreviousExportLocation, a new instance of this executable is launched, and
                    // the wizard is told to finish automatically.
                    myExporter.UpdateStatus(ExecutionReportEntryType.Normal, "");

                    // For example, an ExportFolder of C:\Exports\Run1 gives C:\Exports.
                    string previousExportLocation = new DirectoryInfo(myExporter.ExportFolder).Parent.FullName;
                    Talnelio.Common.EcmExporter.Options.Current.PreviousExportLocation = previousExportLocation;
                    Talnelio.Common.EcmExporter.Options.Current.Save();

                    Process.Start(new ProcessStartInfo
                    {
                        FileName = Application.ExecutablePath,
                        Arguments = ""
                    });

                    NextEnabled = true;

                    PauseEnabled = false;

                    _manager.WizardForm.AutoFinishExport(true);
            }
        }
        public ExecutionReport.IExecutionReport ExecutionReport
        {
            get
            {
                return myPanel.ExecutionReport;
            }
        }

        private void myExporter_ExporterStatusUpdated(object sender, EventArgs e)
        {
            myPanel.UpdateStatus(myExporter.Status, myExporter.Progress);
        }


        /// <summary>
        /// Refreshes the panel one last time and copies the exporter's success flag to the manager.
        /// </summary>
        private void exporter_ExporterFinished(object sender, EventArgs e)
        {
            if (myPanel != null)
            {
                myPanel.UpdateStatus(myExporter.Status, myExporter.Progress);
            }

            if ((_manager != null))
            {
                ((ExporterWizard)(_manager)).ExporterSucceeded = myExporter.ExporterSucceeded;
            }
        }

        /// <summary>
        /// Replaces the target with a copy of the source. A read-only target has its ReadOnly flag
        /// cleared first, because deleting a read-only file fails; the flag is cleared again on the
        /// copy. Every error is ignored, so a missing source leaves the old target deleted and no
        /// copy made.
        /// </summary>
        static void CopyFile(string copyfromFolder, string copytoFolder)
        {

            try
            {
                if (Pri.LongPath.File.Exists(copytoFolder))
                {
                    if ((Pri.LongPath.File.GetAttributes(copytoFolder) & FileAttributes.ReadOnly) != 0)
                        Pri.LongPath.File.SetAttributes(copytoFolder, Pri.LongPath.File.GetAttributes(copyfromFolder) & ~FileAttributes.ReadOnly);

                    Pri.LongPath.File.Delete(copytoFolder);
                }

                Pri.LongPath.File.Copy(copyfromFolder, copytoFolder);

                if ((Pri.LongPath.File.GetAttributes(copytoFolder) & FileAttributes.ReadOnly) != 0)
                    Pri.LongPath.File.SetAttributes(copytoFolder, Pri.LongPath.File.GetAttributes(copyfromFolder) & ~FileAttributes.ReadOnly);
            }
            catch
            {
                // Procceed if copy operation failed.
            }
        }
    }
}
