/*
 * Hosts the configured WCF services, either as a Windows service or, when launched interactively,
 * behind a hidden tray form. Main uses a global named mutex keyed on the assembly's location to
 * allow one process per install path, and then chooses the mode. OnStart calls WorkerThread, which
 * sets up logging and reads the unity and services configuration sections. It then opens one
 * ServiceHost per configured service, each on its own thread, and keeps every host in _allHosts.
 * OnStop closes or aborts each host in that list and disposes the log context; StartService and
 * StopService expose the same pair to callers outside the service control manager.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using Talnelio.Common.Branding;
    using Talnelio.Common.IoC;
    using Talnelio.Common.RemoteServiceHost.Configuration;

    public class DeployerRemoteService : ServiceBase
    {
        /// <summary>
        /// Host whose service type implements IDeployerRemoteService; set in WorkerThread and reset
        /// to null in OnStop.
        /// </summary>
        public ServiceHost _serviceHost = null;
        /// <summary>
        /// Host whose service type implements IDeployerRemoteServiceStreaming; set and cleared like
        /// _serviceHost.
        /// </summary>
        public ServiceHost _serviceHostStreaming = null;
        /// <summary>
        /// Every host built by WorkerThread, in configuration order; OnStop walks it and then
        /// empties it, so a later start begins with an empty list.
        /// </summary>
        private List<ServiceHost> _allHosts = new List<ServiceHost>();
        /// <summary>
        /// Application event log writer with source TalnelioRemoteServiceExe, used only to report a
        /// failure to initialize the file log.
        /// </summary>
        private EventLog eventLog1;
        /// <summary>
        /// Created at the start of WorkerThread and disposed in OnStop.
        /// </summary>
        private LogApplicationContext logContext = null;
        /// <summary>
        /// Static, so the handle stays open for the life of the process and any later launch from
        /// the same path sees createdNew false.
        /// </summary>
        private static Mutex mutex;

        public static void Main(string[] args)
        {
            bool createdNew = false;
            try
            {
                mutex = new Mutex(true, @"Global\TalnelioRemoteServiceExeMutex" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace('/', '_').Replace(':', '_'), out createdNew);
            }
            catch (Exception exception)
            {
                // Application.Exit does not end Main; execution goes on with createdNew still
                // false, so the check below takes the exit path.
                MessageBox.Show(exception.Message + ": " + exception.StackTrace + ": " + exception.Source, "Error starting remote service");
                Application.Exit();
            }
            bool flag2 = false;
            if (args.Length >= 1)
            {
                // /nologo is matched case-insensitively and only as the first argument; it only
                // suppresses the duplicate-instance message box.
                flag2 = string.Compare(args[0], "/nologo", true) == 0;
            }
            if (!createdNew)
            {
                // A second instance shows a message only when interactive; under the service
                // control manager it exits silently.
                if (Environment.UserInteractive)
                {
                    if (!flag2)
                    {
                        MessageBox.Show("Specified " + Branding.ProductName + " Remote service host already exist in memory and won't be loaded. Please unload all instances to reload.", "Error starting remote service");
                    }
                }
                Application.Exit();
                return;
            }
            GC.KeepAlive(mutex);
            // Ownership is released at once, but the open handle keeps the named mutex alive, so
            // the single-instance check still holds.
            mutex.ReleaseMutex();
            // An interactive launch runs a hidden tray form on the message loop instead of the
            // service dispatcher; Run below blocks until the service is stopped.
            if (Environment.UserInteractive)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new TrayForm { Visible = false });
                return;
            }
            Run(new DeployerRemoteService());
        }

        public DeployerRemoteService()
        {
            this.ServiceName = "TalnelioDeploymentServiceHost";
            // Only the thread that runs the constructor gets the invariant culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Reads a dotted version string as a day count since 1 January 2000, plus a count of
        /// two-second steps. The patterns are tried in order. For example, "31.100" fails the first
        /// two and matches the third, giving num=31 and hours=100, which doubles to 200 seconds.
        /// The result is "1 February, 00h03m", with the month name in the current culture. Input
        /// that matches nothing yields "1 January, 00h00m", and a group too large for int makes
        /// int.Parse throw.
        /// </summary>
        public string V2Date(string input)
        {
            string str = string.Empty;
            int num = 0;
            int hours = 0;
            Match matches = Regex.Match(input, "^190(\\d+).(\\d+)$");
            if (matches.Length > 0)
            {
                num = int.Parse(matches.Groups[1].Value);
                hours = int.Parse(matches.Groups[2].Value);
            }
            else
            {
                matches = Regex.Match(input, @"^19(\d+).(\d+)\.(\d+)$");
                if (matches.Length > 0)
                {
                    num = int.Parse(matches.Groups[1].Value);
                }
                else
                {
                    matches = Regex.Match(input, @"^(\d+)\.(\d+)$");
                    if (matches.Length > 0)
                    {
                        num = int.Parse(matches.Groups[1].Value);
                        hours = int.Parse(matches.Groups[2].Value);
                    }
                    else
                    {
                        matches = Regex.Match(input, @"^(\d+)\.$");
                        if (matches.Length > 0)
                        {
                            num = int.Parse(matches.Groups[1].Value);
                        }
                    }
                }
            }
            hours *= 2;
            if (num >= 0)
            {
                DateTime time = new DateTime(2000, 1, 1);
                str = str + time.AddDays((double) num).ToString("d MMMM") + ", ";
            }
            if (hours >= 0)
            {
                DateTime time2 = new DateTime(2000, 1, 1);
                str = str + time2.AddSeconds((double) hours).ToString("HH\\hmm'm'");
            }
            return str;
        }

        /// <summary>
        /// Both overloads write under the TalnelioRemoteServiceExe category, which WorkerThread
        /// maps to its own log file; this one takes an explicit level.
        /// </summary>
        internal static void Msg(LogLevel level, string msg, params object[] args)
        {
            Log.WriteLine(level, "TalnelioRemoteServiceExe", msg, args);
        }

        internal static void Msg(string msg, params object[] args)
        {
            Log.WriteLine("TalnelioRemoteServiceExe", msg, args);
        }

        /// <summary>
        /// A startup failure is logged and rethrown, so the service control manager sees the start
        /// fail; the inner try keeps a logging failure from replacing the original exception.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                this.WorkerThread(args);
            }
            catch (Exception exception)
            {
                try
                {
                    Msg("OnStart {0}", new object[] { exception });
                }
                catch
                {
                }
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                foreach (ServiceHost anyHost in this._allHosts)
                {
                    // A faulted host is aborted because Close on a faulted communication object
                    // throws; the others close normally.
                    if (anyHost.State == CommunicationState.Faulted) anyHost.Abort(); else anyHost.Close();
                }
                this._allHosts.Clear();
                // Both fields refer to hosts the loop above already handled; nulling them keeps
                // WorkerThread from closing them again on the next start.
                if (this._serviceHost != null)
                {
                    this._serviceHost.Close();
                    this._serviceHost = null;
                }
                if (this._serviceHostStreaming != null)
                {
                    this._serviceHostStreaming.Close();
                    this._serviceHostStreaming = null;
                }
                if (this.logContext != null)
                {
                    this.logContext.Dispose();
                }
                this.logContext = null;
            }
            catch (Exception exception)
            {
                try
                {
                    Msg("OnStop {0}", new object[] { exception });
                }
                catch
                {
                }
                // Rethrown so the stop is reported as failed after the exception is logged.
                throw;
            }
        }

        /// <summary>
        /// Lets code outside the service control manager run the same start path; the null args are
        /// never read by WorkerThread.
        /// </summary>
        public void StartService()
        {
            this.OnStart(null);
        }

        public void StopService()
        {
            this.OnStop();
        }

        private void WorkerThread(string[] args)
        {
            this.logContext = new LogApplicationContext(null);
            // The event log writer is set up before the file log, so a failure in that setup can
            // still be reported.
            this.eventLog1 = new EventLog();
            ((System.ComponentModel.ISupportInitialize) this.eventLog1).BeginInit();
            this.eventLog1.Log = "Application";
            this.eventLog1.Source = "TalnelioRemoteServiceExe";
            ((System.ComponentModel.ISupportInitialize) this.eventLog1).EndInit();
            // Logs go to a ServiceLog folder beside the assembly, which is created if absent.
            string path = new FileInfo(this.GetType().Assembly.Location).DirectoryName;
            path = Path.Combine(path, "ServiceLog");
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                Log.InitializeLog(path);
                // If the log level setting is missing or unknown, Enum.Parse throws; the method
                // then writes a warning and the start fails without hosting any service.
                Log.LoggingLevel = (LogLevel) Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["TalnelioRemoteLogLevel"], true);
                Log.SetSeparateLogFile("TalnelioRemoteServiceExe", "TalnelioRemoteServiceExe");
                Log.SetSeparateLogFile("HasReadBrokenViews", "HasReadBrokenViews");
                Log.WriteLine("TalnelioRemoteServiceExe", "-***-");
            }
            catch (Exception exception)
            {
                this.eventLog1.WriteEntry(string.Format("A problem has been encountered while initializing Log to '{0}' ({1})\n\nHint: Make sure log path exist and that the current user has full \"Write\" permissions", path, exception.Message), EventLogEntryType.Warning);
                // Rethrown, so OnStart logs it and the start fails before any host exists.
                throw;
            }
            // These diagnostics are best effort: an error here is logged and startup continues.
            try
            {
                Msg("Talnelio logging will be performed by " + typeof(TalnelioLogListener).AssemblyQualifiedName, new object[0]);
                Msg("CurrentUser: {0}", new object[] { Environment.UserName });
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                Msg("*** FileVersion {0} ({1})", new object[] { info.ToString(), this.V2Date(info.FileVersion) });
                Utils.LogInstalledDotNetFrameworks("TalnelioRemoteServiceExe");
                // Closes hosts left over from an earlier start; after OnStop both fields are null,
                // so nothing happens.
                if (this._serviceHost != null)
                {
                    this._serviceHost.Close();
                }
                if (this._serviceHostStreaming != null)
                {
                    this._serviceHostStreaming.Close();
                }
            }
            catch (Exception exception2)
            {
                Msg("Exception: {0}", new object[] { exception2 });
            }
            // The container is configured from the unity section before any host is built. The
            // services section is required, and each element names one service type to host.
            ConfigurationSection section = ConfigurationManager.GetSection("unity") as ConfigurationSection;
            Talnelio.Common.IoC.Container.Current.Configure(section);
            ServicesConfigurationSection section2 = ConfigurationManager.GetSection(ServicesConfigurationSection.SectionName) as ServicesConfigurationSection;
            if (section2 == null)
            {
                throw new ConfigurationErrorsException("Acceptable services/protocols not found");
            }
            foreach (ServiceConfigurationElement current in section2.Services)
            {
                // throwOnError and ignoreCase are both set, so an unknown or unloadable type name
                // throws here and ends the loop, while earlier hosts are already opening.
                Type serviceType = Type.GetType(current.ServiceType, true, true);
                if (serviceType == null)
                {
                    throw new TypeLoadException("Service instance does not exists - " + current.ServiceType + "\r\rPossible cause: In attempt to add new service, make sure it can be bootstrapped through TalnelioRemoteServiceExe.exe.config unity section definition first");
                }
                // With no base addresses, the endpoints come from the application configuration
                // entry for this service type.
                ServiceHost host = new ServiceHost(serviceType, new Uri[0]);
                this._allHosts.Add(host);
                // Each host opens on its own thread so that a slow endpoint does not hold up
                // OnStart. An error in Open on that thread is logged there.
                Thread thread = new Thread(delegate() { try { host.Open(); } catch (Exception openException) { Msg(LogLevel.Error, "Open {0}", new object[] { openException }); } });
                // The thread is not joined, so OnStart may return while hosts are still opening; a
                // host whose Open failed stays in _allHosts and is aborted in OnStop if faulted.
                thread.Start();
                try
                {
                    // Hosts implementing one of these two interfaces are also kept in these fields;
                    // every host is closed in OnStop through the host list.
                    if (serviceType.GetInterface("Talnelio.Common.DeployerRemoteService.IDeployerRemoteService") != null)
                    {
                        this._serviceHost = host;
                    }
                    else if (serviceType.GetInterface("Talnelio.Common.DeployerRemoteService.IDeployerRemoteServiceStreaming") != null)
                    {
                        this._serviceHostStreaming = host;
                    }
                }
                catch (Exception exception3)
                {
                    // GetInterface throws AmbiguousMatchException when more than one implemented
                    // interface has that name; the error is logged, and the host stays open and
                    // listed.
                    string msg = string.Format("Upon invokation of IDeployerRemoteService.Service in {0} an exception occured (Exception rethrown)", serviceType.ToString());
                    Log.WriteLine(LogLevel.Error, "TalnelioRemoteServiceExe", msg, new object[] { exception3 });
                }
            }
        }
    }
}
