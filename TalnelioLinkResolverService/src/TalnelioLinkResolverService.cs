using System;
using System.Diagnostics;
using System.Globalization;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using Talnelio.Common.LinkResolver.DBHandlers.Utils;

namespace Talnelio.Common.SPS2007LinkResolverService
{
    public partial class TalnelioLinkResolverService : ServiceBase
    {
        private ServiceHost serviceHost;
        private EventLog eventLog;
        private static Mutex mutex;

        public TalnelioLinkResolverService()
        {
            this.InitializeComponent();            
			ServiceName = "Talnelio Link Resolver Service";
            //Setting culture inorder to be able to wrok with SPListItems on IFS
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// The main entry point for the service.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            bool ok = false;

            // The mutex name comes from the executable's location, with '/' and ':' replaced, so
            // each installed copy runs only once machine-wide.
            string appGUID = "Global\\" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace('/', '_').Replace(':', '_');

            try
            {
                mutex = new Mutex(true, appGUID, out ok);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message + "\n\n" + exp.StackTrace + "\n\nApplication Exiting...", "Exception thrown");
                System.Windows.Forms.Application.Exit();
            }

            bool silentstart = false;

            if (args.Length >= 1)
                silentstart = (String.Compare(args[0], "silent", true) == 0);

            if (!ok) //instance is already running
            {
                if (System.Environment.UserInteractive)
                    if (!silentstart)
                        MessageBox.Show("Another instance of Link Resolver Service Host is already running.", "Warning");
                System.Windows.Forms.Application.Exit();
		    }
            else
			{
				// The mutex is released right away, so the single-instance check holds only at
				// startup and not for the life of the process.
				GC.KeepAlive(mutex);
				mutex.ReleaseMutex();
				// An interactive session gets the tray host; under the Service Control Manager the
				// process runs as a service. Mono reports every process as non-interactive and runs
				// no ServiceBase outside mono-service, so under Mono the tray host is used.
				if (System.Environment.UserInteractive || Type.GetType("Mono.Runtime") != null)
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new LinkResolverTrayForm()
					{
						Visible = false
					});            
				}
				else
				{
					ServiceBase.Run(new TalnelioLinkResolverService());
				}
            }
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            try
            {
                var isSplitRequired = System.Configuration.ConfigurationManager.AppSettings["PerformSplitIfLargeDBFound"];
                if (!string.IsNullOrEmpty(isSplitRequired) && isSplitRequired.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    SqliteDBSplitter sqliteDBSplitter = new SqliteDBSplitter(ConnectionStringUtils.GetDatabaseFilePath());

                    // OnStart returns without waiting for the split; the WCF host opens in the
                    // continuation, even when the split fails. Errors there are reported by the
                    // continuation itself rather than by this handler.
                    sqliteDBSplitter.SplitDatabaseIfRequired()
                        .ContinueWith((t) => 
                            {
                                try
                                {
                                    if (t.IsFaulted)
                                        ReportStartError(t.Exception.GetBaseException());
                                    DoStart(args);
                                }
                                catch (Exception startEx)
                                {
                                    ReportStartError(startEx);
                                    if (!System.Environment.UserInteractive)
                                        this.Stop();
                                }
                            }
                        );                    
                }
                else
                {
                    DoStart(args);                    
                }
            }
            catch (Exception ex)
            {
                if (System.Environment.UserInteractive)
                {
                    MessageBox.Show(ex.Message, "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                throw;
            }
        }

        private void ReportStartError(Exception ex)
        {
            if (System.Environment.UserInteractive)
                MessageBox.Show(ex.Message, "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                this.EventLog.WriteEntry(ex.Message, EventLogEntryType.Error);
        }

        private void DoStart(string[] args)
        {
            this.eventLog = new EventLog();
            ((ISupportInitialize)(this.eventLog)).BeginInit();
            this.eventLog.Log = "Application";
            this.eventLog.Source = "TZ Link Resolver Service";
            ((ISupportInitialize)(this.eventLog)).EndInit();

            // A host left over from an earlier start is closed first so that its endpoints are
            // freed before a new one is created.
            if (this.serviceHost != null)
            {
                this.serviceHost.Close();
            }
            try
            {
                this.serviceHost = new ServiceHost(typeof(LinkResolverService));
            }
            catch (Exception ex)
            {
                Exception exceptionToDisplay = ex;
                if (ex.InnerException != null)
                    exceptionToDisplay = ex.InnerException;
                this.eventLog.WriteEntry(exceptionToDisplay.Message, EventLogEntryType.Error);
                if (System.Environment.UserInteractive)
                {
                    MessageBox.Show(exceptionToDisplay.Message, "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Application.Exit only affects the tray mode's message loop; as a service the
                // process keeps running without a host.
                System.Windows.Forms.Application.Exit();
                return;
                
            }
            this.serviceHost.Open();
        }
        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            try
            {

                if (this.serviceHost != null)
                {
                    this.serviceHost.Close();
                    this.serviceHost = null;
                }
            }
            catch (Exception ex)
            {
                if (System.Environment.UserInteractive)
                {
                    MessageBox.Show(ex.Message, "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
		
		public void StartService()
        {
            // OnStart is called with null args, which DoStart never reads.
            this.OnStart(null);
        }

        public void StopService()
        {
            this.OnStop();
        }
    }
}
