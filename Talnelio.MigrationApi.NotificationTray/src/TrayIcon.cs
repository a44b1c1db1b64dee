/*
 * Runs a tray icon that polls on a timer and starts migration work. On each tick it reports
 * completed migration packages from the SPO migration API service with a balloon tip and adds a
 * row to an HTML report. It then works through the auto and delta migration queues, writing plan
 * files and launching Deployer.exe, up to a configured number of concurrent runs. The context menu
 * opens the two manager consoles, and their Imported events start a queue check at once. Display
 * must be called after construction to show the icon, build the menu and start the timer.
 */
namespace Talnelio.MigrationApi.NotificationTray
{
    using HtmlAgilityPack;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;
    using Timer = System.Timers.Timer;
    using Talnelio.Common;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using Talnelio.Common.SPS2007SPOMigrationApiService;

    internal class TrayIcon : IDisposable
    {
        /// <summary>
        /// _errorfilepath and _summary are set by ShowNotification just before it calls
        /// CreateOrEditLog, which reads them. _logfilepath is set in Display and read by the report
        /// writer and the balloon click handler.
        /// </summary>
        private static string _errorfilepath = string.Empty;
        private static string _logfilepath = string.Empty;
        private static string _summary = string.Empty;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the checks started from
        /// TimerEvent run off the UI thread.
        /// </summary>
        private readonly Timer _timer = new Timer();

        private NotifyIcon _trayIcon;
        private string _deployerLocation;
        private int _maxDeployerInstance;
        private AutoMigrationManagerConsole _migrationConsole;
        private DeltaMigrationManagerConsole _deltaConsole;
        private const string LogName = "AutoMigration";

        /// <summary>
        /// Full path of Deployer.exe, built from the first DeployerLocation value in the
        /// InstalledLocations config section. The result is cached only once it is non-empty, so a
        /// missing section leaves it null and the lookup repeats on each access.
        /// </summary>
        private string DeployerLocation
        {
            get
            {
                if( string.IsNullOrEmpty( this._deployerLocation ) )
                {
                    NameValueCollection sections = ConfigurationManager.GetSection( "InstalledLocations" ) as NameValueCollection;
                    if( sections != null )
                    {
                        this._deployerLocation = Path.Combine( sections.GetValues( "DeployerLocation" ).FirstOrDefault(), "Deployer.exe" );
                    }
                }

                return this._deployerLocation;
            }
        }

        /// <summary>
        /// Concurrency limit read from the NumberOfDeployerInstance app setting. A missing or
        /// unparsable value leaves 0, and 0 is also the not-yet-read marker, so in that case the
        /// setting is re-read and logged on every access.
        /// </summary>
        private int MaxDeployerInstance
        {
            get
            {
                if( this._maxDeployerInstance == 0 )
                {
                    int.TryParse( ConfigurationManager.AppSettings["NumberOfDeployerInstance"], out this._maxDeployerInstance );
                    Log.WriteLine( LogLevel.DEBUG, LogName, "Maximum number of Deployer instance : '{0}'", this._maxDeployerInstance );
                }

                return this._maxDeployerInstance;
            }
        }
        /// <summary>
        /// Creates the NotifyIcon without showing it and prepares logging in a Log folder beside
        /// the assembly. It also calls Log.SetSeparateLogFile for the AutoMigration and
        /// SPOMigrationApiService log names. A failure while preparing logging is logged as a
        /// warning and construction still succeeds.
        /// </summary>
        public TrayIcon()
        {
            this._trayIcon = new System.Windows.Forms.NotifyIcon();
            this._trayIcon.BalloonTipClicked += trayIcon_BalloonTipClicked;
            var application = new LogApplicationContext( new ApplicationContext( this._migrationConsole ) );
            string folder = new FileInfo( this.GetType().Assembly.Location ).DirectoryName;
            folder = Path.Combine( folder, "Log" );

            try
            {
                if( !Directory.Exists( folder ) )
                {
                    Directory.CreateDirectory( folder );
                }
                
               Log.InitializeLog( folder );
               Log.LoggingLevel = LogLevel.INFO;
                
               Log.SetSeparateLogFile( LogName, LogName );
               Log.SetSeparateLogFile( "SPOMigrationApiService", "SPOMigrationApiService" );
                
            }
            catch( Exception ex )
            {
                Log.WriteLine( LogLevel.ERROR, LogName, string.Format( "Error initializing Log file \"{0}\":\r\n{1}", folder, ex.Message ), EventLogEntryType.Warning );
            }
        }

        /// <summary>
        /// Opens the HTML report at _logfilepath with Process.Start when a balloon tip is clicked.
        /// A failure is shown in a message box rather than thrown.
        /// </summary>
        private void trayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start( _logfilepath );
            }
            catch( Exception ex )
            {
                MessageBox.Show( ex.Message );
            }
            
        }


        /// <summary>
        /// display the icon and instantiate the context menues
        /// </summary>
        public void Display()
        {
            this._trayIcon.Icon = Properties.Resources.Deployer;
            this._trayIcon.Text = "Talnelio Migration";
            this._trayIcon.Visible = true;

            // Building the menu here lets the Find below rely on the ViewMigrationAPILogs item
            // existing. That item starts hidden and is shown only when a report file is already
            // present.
            this._trayIcon.ContextMenuStrip = this.CreateDefault();

            // When LogFolder returns an empty string, Path.Combine yields the bare file name,
            // which resolves against the current directory.
            _logfilepath = Path.Combine( LogFolder, "PackageLogsReports.html" );
            if( File.Exists( _logfilepath ) )
            {
                this._trayIcon.ContextMenuStrip.Items.Find( "ViewMigrationAPILogs", false )[0].Visible = true;
            }
            // The timer starts last, after _logfilepath is set, because the first tick may write
            // the report.
            this.ConfigureTimer();
        }

        private static string LogFolder
        {
            get
            {
                try
                {
                    // The report folder is <CommonApplicationData>\Talnelio\Talnelio SPO
                    // Migration\Reports and is created on demand. Any failure here yields an empty
                    // string.
                    string clDataFolder = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );

                    // If the common application data path is unavailable, the assembly's own
                    // directory is returned and no folder is created.
                    if( string.IsNullOrEmpty( clDataFolder ) )
                    {
                        return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
                    }
                    string talnelioFolder = Path.Combine( clDataFolder
                , "Talnelio" );

                    if( !Directory.Exists( talnelioFolder ) )
                    {
                        Directory.CreateDirectory( talnelioFolder );
                    }


                    string talnelioManifestFolder = Path.Combine( talnelioFolder, @"Talnelio SPO Migration\Reports" );

                    if( !Directory.Exists( talnelioManifestFolder ) )
                    {
                        Directory.CreateDirectory( talnelioManifestFolder );
                    }

                    return talnelioManifestFolder;
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Starts polling. The ConnectionRetryIntervalInMiliSeconds setting is used only when it is
        /// above 20,000 ms, otherwise the interval is one minute. For example, "5000" gives 60,000
        /// ms and "30000" gives 30,000 ms. A non-numeric value makes Convert throw; that is
        /// ignored, leaving 0 and so 60,000 ms. Each call adds another Elapsed handler, so a second
        /// call would make every tick run TimerEvent twice.
        /// </summary>
        public void ConfigureTimer()
        {


            long defaultInterval = (1 * 1000 * 60);
            long intervalInMilliseconds = 0;
            long undefinedMinRetryTime = (20 * 1000);
            try
            {
                string value = ConfigurationManager.AppSettings["ConnectionRetryIntervalInMiliSeconds"];

                if( !string.IsNullOrEmpty( value ) )
                {
                    intervalInMilliseconds = Convert.ToInt64( value );
                }

            }
            catch( Exception )
            {

            }
            this._timer.Interval = intervalInMilliseconds > undefinedMinRetryTime ? intervalInMilliseconds : defaultInterval;
            this._timer.Enabled = true;
            this._timer.Elapsed += new System.Timers.ElapsedEventHandler( this.TimerEvent );
            this._timer.Start();
        }

        /// <summary>
        /// Stops the timer for the whole tick, so a slow tick cannot overlap the next one; each
        /// Deployer launch alone sleeps 3 seconds. The restart at the end begins a full new
        /// interval. Each check has its own catch, so a failure in one still lets the following
        /// checks run, and the exceptions are discarded.
        /// </summary>
        private void TimerEvent( object sender, System.Timers.ElapsedEventArgs e )
        {

            this._timer.Stop();
            try
            {
                CheckAndShowMigrationApiNotification();
            }
            catch( Exception )
            {
            }

            try
            {
                CheckAutoMigrationQueueAndUpdateStatus();
            }
            catch( Exception )
            {
            }

            try
            {
                CheckDeltaMigrationQueueAndUpdateStatus();
            }
            catch( Exception )
            {
            }

            this._timer.Start();
        }


        /// <summary>
        /// This method will look for completed migrations and shows the notifications
        /// </summary>
        public void CheckAndShowMigrationApiNotification()
        {
            var migrationPackages = SPOMigrationApiServiceClient.GetCompletedMigrationPackage();
            // A null or empty result means there is nothing to report on this tick.
            if( migrationPackages != null && migrationPackages.Count > 0 )
            {
                foreach( MigrationPackage package in migrationPackages )
                {
                    try
                    {
                        // The folder is resolved before the package is removed, and this creates
                        // the package log folders whether or not a notification follows.
                        string logPath = GetPackageFolder( package.ProjectLocation, package.PackageId );

                        // A balloon is shown only when removing the package returns true. The
                        // per-package catch keeps one failing package from stopping the rest.
                        bool isNotificationToBeShown = SPOMigrationApiServiceClient.RemoveCompletedMigrationPackage( package );

                        if( isNotificationToBeShown )
                        {
                            //Show the notification from here
                            ShowNotification( logPath );
                        }
                    }
                    catch( System.Exception ) { }
                }
            }
        }

        /// <summary>
        /// Returns "&lt;location&gt;\SPOPackages\&lt;packageId&gt;\Package Logs" and creates it if
        /// needed. When the project location does not exist, the shared program data folder under
        /// Talnelio is used as the base instead.
        /// </summary>
        private static string GetPackageFolder( string projectLocation, string packageId )
        {
            string location = projectLocation;
            string talnelioFolder;

            if( !Directory.Exists( location ) )
            {
                string clDataFolder = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );

                // In this case the assembly directory is returned as is, without the SPOPackages,
                // package id and Package Logs parts.
                if( string.IsNullOrEmpty( clDataFolder ) )
                {
                    return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
                }
                talnelioFolder = Path.Combine( clDataFolder
                , "Talnelio" );

                if( !Directory.Exists( talnelioFolder ) )
                {
                    Directory.CreateDirectory( talnelioFolder );
                }

                location = Path.Combine( talnelioFolder, "Talnelio SPO Migration" );

                if( !Directory.Exists( location ) )
                {
                    Directory.CreateDirectory( location );
                }
            }

            // Example: project location C:\Proj with package id P1 gives
            // C:\Proj\SPOPackages\P1\Package Logs.
            string sitelogDir = Path.Combine( location, "SPOPackages", packageId, "Package Logs" );

            if( !Directory.Exists( sitelogDir ) )
            {
                Directory.CreateDirectory( sitelogDir );
            }

            return sitelogDir;
        }

        /// <summary>
        /// Shows a balloon for one completed package and records it in the HTML report. The package
        /// id is the second-to-last path segment, matching the layout from GetPackageFolder:
        /// C:\Proj\SPOPackages\P1\Package Logs yields P1.
        /// </summary>
        public void ShowNotification( string logPath )
        {
            if( !string.IsNullOrEmpty( logPath ) )
            {
                var folders = logPath.Split( '\\', Path.DirectorySeparatorChar );
                var packageId = folders[folders.Length - 2];
                string decryptedLogDir = Path.Combine( logPath, "decrypted" );
                // When a decrypted subfolder exists, it is searched for .err files instead of
                // the folder itself, and its path is what gets written to the report.
                if( Directory.Exists( decryptedLogDir ) )
                {
                    logPath = decryptedLogDir;
                }
                // Any .err file switches the balloon to the error variant, but only the first file
                // found is copied into the report.
                var errors = Directory.GetFiles( logPath, "*.err" );
                if( errors.Length != 0 )
                {
                    _errorfilepath = errors[0];
                    _trayIcon.BalloonTipIcon = ToolTipIcon.Error;
                    _trayIcon.BalloonTipTitle = "Talnelio Deployer";
                    _trayIcon.BalloonTipText = "Package:" + packageId + " migration completed with some errors." + Environment.NewLine + "Click here for more details.";
                }
                else
                {
                    _errorfilepath = string.Empty;
                    _trayIcon.BalloonTipIcon = ToolTipIcon.Info;
                    _trayIcon.BalloonTipTitle = "Talnelio Deployer";
                    _trayIcon.BalloonTipText = "Package:" + packageId + " migration completed." + Environment.NewLine + "Click here for more details.";

                }
                // The balloon is requested for 6000 ms.
                _trayIcon.ShowBalloonTip( 6000 );
                // The summary is the balloon text up to the last "Click". For package P1 it is
                // "Package:P1 migration completed." followed by the newline. It must be set before
                // CreateOrEditLog reads it.
                _summary = _trayIcon.BalloonTipText.Substring( 0, _trayIcon.BalloonTipText.LastIndexOf( "Click" ) );
                CreateOrEditLog( logPath, packageId );
            }
        }

        /// <summary>
        /// Adds one row for the package to the HTML report at _logfilepath. If the file is absent,
        /// it first creates it with a header-only table. It reads _summary and _errorfilepath, so
        /// it depends on ShowNotification setting them first. The whole file is loaded, changed and
        /// rewritten on each call.
        /// </summary>
        private void CreateOrEditLog( String path, String packageId )
        {

            //Create Log if not exist
            if( !File.Exists( _logfilepath ) )
            {
                string fileContent = "<html><style> table, th, td {border: 1px solid black;} .innertable{border:none;} </style><body><table><tr><th> Package Name </th><th> Package Location </th> <th> Date Time</th><th> Summary </th><th> Exceptions </th></tr></table></body></html>";

                // CreateNew throws if the file appeared after the existence check, and the
                // exception propagates to the caller.
                using( FileStream fs = new FileStream( _logfilepath, FileMode.CreateNew ) )
                {
                    using( StreamWriter writer = new StreamWriter( fs, Encoding.UTF8 ) )
                    {
                        writer.WriteLine( fileContent ); // here you can write html to file                        
                    }

                }

            }
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.Load( _logfilepath );
            // The first table in document order is always the outer report table, because nested
            // error tables are only ever added inside its rows.
            HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode( "//table" );

            // Every value is HTML-encoded, so paths, summaries and error lines containing <, > or
            // & cannot break the markup. The fifth cell is left open here and closed after the
            // optional error table.
            string item = string.Format( "<tr><td> {0} </td><td> {1} </td><td> {2} </td><td> {3} </td><td>", WebUtility.HtmlEncode( packageId ), WebUtility.HtmlEncode( path ), WebUtility.HtmlEncode( DateTime.Now.ToString() ), WebUtility.HtmlEncode( _summary ) );

            if( !string.IsNullOrEmpty( _errorfilepath ) )
            {

                // Each line of the error file becomes its own row in a borderless nested table
                // inside the Exceptions cell.
                item += "<table class='innertable'>";
                foreach( String line in File.ReadLines( _errorfilepath ) )
                {
                    item += string.Format( "<tr><td>{0}</td></tr>", WebUtility.HtmlEncode( line ) ); // process line
                }
                item += "</table>";
            }

            // The new row is appended after all existing rows of the outer table.
            body.InnerHtml = body.InnerHtml + item + "</td></tr>";


            // FileMode.Create truncates the existing report before the full updated document is
            // written.
            using( FileStream fs = new FileStream( _logfilepath, FileMode.Create ) )
            {
                using( StreamWriter writer = new StreamWriter( fs, Encoding.UTF8 ) )
                {
                    writer.Write( htmlDoc.DocumentNode.InnerHtml );
                    // here you can write html to file
                }
            }

        }

        /// <summary>
        /// Starts due auto migration plans while the running count is below MaxDeployerInstance.
        /// For example, with a limit of 3 and 1 plan running, at most 2 pending plans start in this
        /// call. Nothing starts if Deployer.exe is not found at DeployerLocation.
        /// </summary>
        private void CheckAutoMigrationQueueAndUpdateStatus()
        {
            if( !File.Exists( this.DeployerLocation ) )
            {
                Log.WriteLine(LogLevel.DEBUG, LogName, "Deployer not available on '{0}'", DeployerLocation );
                return;
            }

            var runningCount = AutoMigrationServiceClient.Fetch(x => x.GetRunningMigrationPlanCount(), true);
            if( runningCount >= MaxDeployerInstance )
                return;

            foreach( MigrationPlanItem pending in AutoMigrationServiceClient.Fetch(x => x.GetPendingMigrationPlan(), true) )
            {
                // The loop ends at the first plan whose Schedule is still in the future, so plans
                // listed after it wait for a later call even if they are due.
                if( runningCount >= MaxDeployerInstance || !( pending.Schedule <= DateTime.Now ) ) //break the loop
                    return;

                // Only a successful start counts toward the limit.
                if( this.ExecuteAutoMigrationPlan( pending ) )
                    ++runningCount;
            }
        }

        /// <summary>
        /// Creates a MigrationPlan folder under the project directory and writes three files in
        /// this order: RootDeploySourceTargetInfo.xml, ExportSpecFile.xml (unless the plan is
        /// already exported) and MigrationPlan.xml. It then marks the plan IN_PROCESS in the
        /// service and launches Deployer.exe. It returns false if the folders cannot be created or
        /// if any later step throws. When a later step throws, the project directory is deleted
        /// recursively.
        /// </summary>
        private bool ExecuteAutoMigrationPlan( MigrationPlanItem pending )
        {
            Log.WriteLine(LogLevel.DEBUG, LogName, "Starting executing migration plan of SourceId : '{0}', SourcePath : '{1}'", pending.SourceID, pending.SourcePath ) ;

            //Create project directory
            string projectPath = pending.ProjectPath;
            String projectDir = Path.GetDirectoryName( projectPath );

            String migrationDir = String.Empty;
            try
            {
                try
                {
                    if( !Directory.Exists( projectDir ) )
                    {
                        Directory.CreateDirectory( projectDir );
                    }

                    migrationDir = Path.Combine( projectDir, "MigrationPlan" );

                    if( !Directory.Exists( migrationDir ) )
                    {
                        Directory.CreateDirectory( migrationDir );
                    }
                }
                catch( Exception ex )
                {
                    // A failure to create the folders returns false without deleting anything.
                    Log.WriteLine( LogLevel.ERROR, LogName, "Failed to create project directories : '{0}', '{1}'", projectDir, migrationDir, ex );
                    return false;
                }

                //Create RootDeploySourceTargetInfo.xml file
                try
                {
                    List<RootDeploySourceTargetInfo> listRootDeploySourceTargetInfo = new List<RootDeploySourceTargetInfo>();
                    RootDeploySourceTargetInfo rootSourceTargetInfo = new RootDeploySourceTargetInfo()
                    {
                        SourceUrl = pending.SourceID,
                        TargetParentUrl = pending.TargetUrl
                    };
                    listRootDeploySourceTargetInfo.Add( rootSourceTargetInfo );

                    this.CreatesRootDeploySourceTargetInfoXml( listRootDeploySourceTargetInfo, migrationDir );

                }
                catch( Exception ex )
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed to create RootDeploySourceTargetInfo in '{0}'", migrationDir, ex ) ;
                    throw;
                }

                bool isAleradyExported = false;
                // IsAlreadyExported is a string. Anything that does not parse as a boolean counts
                // as false, so the spec file is generated.
                bool.TryParse( pending.IsAlreadyExported, out isAleradyExported );
                try
                {
                    //Create ExportSpecFile.xml file                    
                    if( !isAleradyExported )
                    {
                        this.CreatesSpecFile( pending.SourceID, pending.SourcePath, pending.SpecificationTemplate, pending.ExportLocation, migrationDir );
                    }
                }
                catch( Exception ex )
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed to create specfile form template '{0}', SourceId '{1}', sourcePath '{2}', exportLocation '{3}', migrationDir '{4}'", pending.SpecificationTemplate, pending.SourceID, pending.SourcePath, pending.ExportLocation, migrationDir, ex ) ;
                    throw;
                }

                try
                {
                    //Create MigrationPlan.xml file                                  
                    this.CreatesMigrationPlanFile(pending.ECM, migrationDir, pending.SiteCollectionUrl, isAleradyExported, pending.ExportLocation, pending.UsingMigrationAPI, pending.Verification);
                }
                catch( Exception ex )
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed to create migrationplan xml in '{0}'", migrationDir, ex ) ;
                    throw;
                }

                // Deployer receives /automigration, then the quoted project path and the quoted
                // MigrationPlan.xml path.
                string args = string.Format("/automigration \"{0}\" \"{1}\"", projectPath, Path.Combine(migrationDir, "MigrationPlan.xml"));

                try
                {
                    // The plan is marked IN_PROCESS before Deployer starts. If the launch throws,
                    // the status is reset to PENDING and the error is rethrown to the outer
                    // handler, which deletes the project directory.
                    if ( AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatusById(pending.Id, MigrationPlanStatus.IN_PROCESS), true) )
                    {
                        try
                        {
                            var startInfo = new ProcessStartInfo(DeployerLocation, args);
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = false;
                            // Deployer.exe runs directly, not through the shell, with its own
                            // folder as the working directory.
                            startInfo.WorkingDirectory = Path.GetDirectoryName(DeployerLocation);
                            Process.Start(startInfo);
                            // Blocks this thread for 3 seconds after each launch, so launches
                            // within one queue pass are at least that far apart.
                            System.Threading.Thread.Sleep( 3000 );
                        }
                        catch(Exception ex)
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName, "Failed to open deployer from service, undoing status and path update", ex);
                            AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatusById(pending.Id, MigrationPlanStatus.PENDING), true);
                            throw;
                        }
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Failed to update migration plan projectpath and status on db");
                        // When the service rejects the status change, the prepared project
                        // directory is removed.
                        if( Directory.Exists( projectDir ) ) Directory.Delete( projectDir, true );
                    }

                }
                catch( Exception ex )
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed to update status and run deployer", ex);
                    throw;
                }
            }
            catch( Exception ex )
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Failed to prepare and start auto migration from service", ex );
                if( Directory.Exists( projectDir ) ) Directory.Delete( projectDir, true );
                return false;
            }
            Log.WriteLine(LogLevel.DEBUG, LogName, "Finished executing migration plan");

            return true;
        }


        /// <summary>
        /// Fills the MigrationPlan.xml template found beside Deployer.exe and saves the result into
        /// the plan folder. If the template is missing, no file is written. XmlResolver is null, so
        /// the loaded document does not resolve external resources.
        /// </summary>
        private void CreatesMigrationPlanFile( String ecmSystem, String migrationPlanDir, string siteCollectionUrl, bool isalreadyExported, string exportLocation, string usingMigrationAPI,string verification )
        {
            string migrationPlanPath = Path.Combine( migrationPlanDir, "MigrationPlan.xml" );
            string rootDeploySourceTargetInfoFile = Path.Combine( migrationPlanDir, "RootDeploySourceTargetInfo.xml" );
            string deployerPath = Path.GetDirectoryName( this.DeployerLocation );
            string migrationPlanTemplatePath = Path.Combine( deployerPath, "MigrationPlan.xml" );

            XmlDocument migrationPlanXml = new XmlDocument();
            migrationPlanXml.XmlResolver = null;

            if( File.Exists( migrationPlanTemplatePath ) )
            {


                migrationPlanXml.Load( migrationPlanTemplatePath );

                migrationPlanXml.SelectSingleNode( "/MigrationPlan/Sources/Source/ECM" ).InnerText = ecmSystem;
                migrationPlanXml.SelectSingleNode( "/MigrationPlan/Sources/Source/IsAlreadyExported" ).InnerText = isalreadyExported.ToString();
                migrationPlanXml.SelectSingleNode("/MigrationPlan/Sources/Source/Verification").InnerText = verification;

                var tdxPath = "";
                if( isalreadyExported )
                {
                    // Example: export location D:\Exp and ECM system X give D:\Exp\X
                    // Data\exportData.tdx. When the plan is not already exported, TDXLocation is
                    // set to an empty string.
                    tdxPath = Path.Combine( exportLocation, ecmSystem + " Data", "exportData.tdx" );
                }
                migrationPlanXml.SelectSingleNode( "/MigrationPlan/Sources/Source/TDXLocation" ).InnerText = tdxPath;

                if( !isalreadyExported )
                {
                    // When the plan is already exported, ExportSpecFile keeps whatever the
                    // template holds, and no spec file was generated.
                    migrationPlanXml.SelectSingleNode( "/MigrationPlan/Sources/Source/ExportSpecFile" ).InnerText = Path.Combine( migrationPlanDir, "ExportSpecFile.xml" );
                }

                migrationPlanXml.SelectSingleNode( "/MigrationPlan/Target/SiteCollectionURL" ).InnerText = siteCollectionUrl;
                migrationPlanXml.SelectSingleNode("/MigrationPlan/Target/UsingMigrationAPI").InnerText = usingMigrationAPI;
                migrationPlanXml.SelectSingleNode( "/MigrationPlan/RootOfDeployment" ).InnerText = rootDeploySourceTargetInfoFile;
                migrationPlanXml.Save( migrationPlanPath );
            }
        }

        /// <summary>
        /// Builds ExportSpecFile.xml from the plan's specification template. The template is parsed
        /// with LoadXml, so the value must be the XML text itself. An empty template writes
        /// nothing. The template's Item entries are replaced with one Item per source path.
        /// </summary>
        private void CreatesSpecFile( string folderId, string sourcePath, string specificationTemplatePath, string exportLocation, String migrationPlanDir )
        {
            var exportSpecfilePath = Path.Combine( migrationPlanDir, "ExportSpecFile.xml" );

            XmlDocument exportSpecFileXml = new XmlDocument();
            exportSpecFileXml.XmlResolver = null;

            if( string.IsNullOrEmpty( specificationTemplatePath ) )
            {
                return;
            }
            {
                exportSpecFileXml.LoadXml( specificationTemplatePath );

                exportSpecFileXml.SelectSingleNode( "/Settings/DestinationFolder" ).InnerText = exportLocation;

                XmlNodeList xnList = exportSpecFileXml.SelectNodes( "/Settings/ItemsToExport/Item" );
                if( xnList.Count > 0 )
                {
                    for( int i = 0; i < xnList.Count; i++ )
                    {
                        xnList[i].ParentNode.RemoveChild( xnList[i] );
                    }
                }

                // Both values are pipe-separated lists with empty segments dropped; for example,
                // "/a|/b|" gives two sources.
                var sources = sourcePath.Split( '|' ).Where( x => !string.IsNullOrEmpty( x ) ).ToList();
                var folderIds = folderId.Split( '|' ).Where( x => !string.IsNullOrEmpty( x ) ).ToList();

                for( int i = 0; i < sources.Count(); i++ )
                {
                    XmlNode parentnode = exportSpecFileXml.SelectSingleNode( "/Settings/ItemsToExport" );
                    XmlNode node = exportSpecFileXml.CreateElement( "Item" );

                    node.InnerText = sources[i];
                    // folderId attributes are added only when the id count and source count match,
                    // pairing them by position. Otherwise no Item gets one.
                    if( folderIds.Count == sources.Count )
                    {
                        var id = folderIds[i];
                        if( !string.IsNullOrEmpty( id ) )
                        {
                            XmlAttribute folderIdAttribute = exportSpecFileXml.CreateAttribute( "folderId" );
                            folderIdAttribute.Value = id;
                            node.Attributes.Append( folderIdAttribute );
                        }
                    }

                    XmlAttribute attr = exportSpecFileXml.CreateAttribute( "recursive" );
                    // bool.ToString gives "True", so every Item carries recursive="True".
                    attr.Value = true.ToString();
                    node.Attributes.Append( attr );
                    parentnode.AppendChild( node );
                }

                // Export logs go to a Log folder under the export location.
                exportSpecFileXml.SelectSingleNode( "/Settings/LogFolder" ).InnerText = Path.Combine( exportLocation, "Log" );
                exportSpecFileXml.Save( exportSpecfilePath );
            }
        }


        /// <summary>
        /// Serializes the one-entry list with XmlSerializer into RootDeploySourceTargetInfo.xml,
        /// overwriting any existing file. MigrationPlan.xml names this file in RootOfDeployment.
        /// </summary>
        private void CreatesRootDeploySourceTargetInfoXml(List<RootDeploySourceTargetInfo> listRootDeploySourceTargetInfo, string migrationPlanDir)
        {
            string rootDeploySourceTargetInfoFile = Path.Combine(migrationPlanDir, "RootDeploySourceTargetInfo.xml");
            var xmlSerializer = new XmlSerializer(typeof(List<RootDeploySourceTargetInfo>));
            var file = File.Create(rootDeploySourceTargetInfoFile);
            xmlSerializer.Serialize(file, listRootDeploySourceTargetInfo);
            file.Close();
        }

        /// <summary>
        /// Applies the same selection rules as the auto queue to delta plans. Nothing starts if
        /// Deployer.exe is missing or the running count is at the limit. The loop stops at the
        /// first plan not yet due, and only successful starts are counted.
        /// </summary>
        private void CheckDeltaMigrationQueueAndUpdateStatus()
        {
            if( !File.Exists( this.DeployerLocation ) )
            {
                Log.WriteLine(LogLevel.DEBUG, LogName, "Deployer not available on '{0}'", DeployerLocation);
                return;
            }

            var runningCount = DeltaMigrationServiceClient.Fetch(x => x.GetRunningDeltaMigrationPlanCount(), true);
            if (runningCount >= MaxDeployerInstance)
                return;

            foreach( DeltaPlanItem pending in DeltaMigrationServiceClient.Fetch(x => x.GetPendingDeltaMigrationPlan(), true) )
            {
                if( runningCount >= MaxDeployerInstance || !( pending.Schedule <= DateTime.Now ) ) //break the loop
                    return;

                if( this.ExecuteDeltaMigrationPlan( pending ) )
                    ++runningCount;
            }
        }

        /// <summary>
        /// Starts a delta run for an existing project. Both the project file and
        /// SpecificationFiles\ExportSpecFile.xml beside it must exist; otherwise it logs and
        /// returns false without changing the plan's status. Example: project C:\P\project uses
        /// C:\P\SpecificationFiles\ExportSpecFile.xml.
        /// </summary>
        private bool ExecuteDeltaMigrationPlan( DeltaPlanItem plan )
        {
            Log.WriteLine(LogLevel.DEBUG, LogName, "Starting executing delta migraton plan of project : '{0}'", plan.ProjectPath);

            string projectDir = Path.GetDirectoryName(plan.ProjectPath);
            string specPath = Path.Combine( projectDir, "SpecificationFiles", "ExportSpecFile.xml" );

            if( !File.Exists( plan.ProjectPath ) )
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Failed to start delta migration from service,Project file does not exist '{0}'", plan.ProjectPath);
                return false;
            }

            if( !File.Exists( specPath ) )
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Failed to start delta migration from service,Specification file does not exist '{0}'", specPath);
                return false;
            }

            // Deployer receives the quoted project path, then /delta /schedule, then the quoted
            // spec path.
            string args = string.Format("\"{0}\" /delta /schedule \"{1}\"", plan.ProjectPath, specPath);

            try
            {
                // The plan is marked IN_PROCESS first. A failed launch resets it to PENDING and
                // returns false instead of rethrowing.
                if (DeltaMigrationServiceClient.Fetch(x => x.UpdateDeltaMigrationPlanStatusById(plan.Id, MigrationPlanStatus.IN_PROCESS), true))
                {
                    try
                    {
                        var startInfo = new ProcessStartInfo(DeployerLocation, args);
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = false;
                        startInfo.WorkingDirectory = Path.GetDirectoryName(DeployerLocation);
                        Process.Start(startInfo);
                        System.Threading.Thread.Sleep( 3000 );
                    }
                    catch( Exception ex )
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Failed to open deployer from service, undoing status and path update", ex);
                        DeltaMigrationServiceClient.Fetch(x => x.UpdateDeltaMigrationPlanStatusById(plan.Id, MigrationPlanStatus.PENDING), true);
                        return false;
                    }
                }
                else
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed to update migration plan projectpath and status on db");
                }
            }
            catch( Exception ex )
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Failed to update status and run deployer", ex);
                return false;
            }

            return true;
        }


        public void Dispose()
        {
            // Disposing the NotifyIcon removes it from the notification area.
            this._trayIcon.Dispose();
        }

        /// <summary>
        /// Instantiates and Creates the Context Menu with the defined settings
        /// </summary>
        /// <returns></returns>
        public  ContextMenuStrip CreateDefault()
        {
            ContextMenuStrip result;
            ToolStripMenuItem menutItem;
            result = new System.Windows.Forms.ContextMenuStrip();
            
            menutItem = new System.Windows.Forms.ToolStripMenuItem();
            menutItem.Name = "OpenAutoMigrationManager";
            menutItem.Text = "Open Talnelio Auto Migration Manager";
            menutItem.Click += new System.EventHandler(this.OpenAutoMigration_Click);
            result.Items.Add(menutItem);

            menutItem = new System.Windows.Forms.ToolStripMenuItem();
            menutItem.Name = "OpenDeltaMigrationManager";
            menutItem.Text = "Open Talnelio Delta Migration Manager";
            menutItem.Click += new System.EventHandler(this.OpenDeltaMigration_Click);
            result.Items.Add(menutItem);

            menutItem = new System.Windows.Forms.ToolStripMenuItem();
            menutItem.Name = "ViewMigrationAPILogs";
            menutItem.Text = "View Migration API Logs";
            // This item stays hidden until Display finds an existing report file.
            menutItem.Visible = false;
            menutItem.Click += new System.EventHandler(this.ViewMigrationAPILog_Click);
            result.Items.Add(menutItem);

            menutItem = new System.Windows.Forms.ToolStripMenuItem();
            menutItem.Name = "Exit";
            menutItem.Text = "Exit";
            menutItem.Click += new System.EventHandler(this.Exit_Click);
            result.Items.Add(menutItem);


            return result;
        }

        /// <summary>
        /// Opens the auto migration manager console and
        /// subscribes to its import event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenAutoMigration_Click(object sender, EventArgs e)
        {
            // The console is created once and reused on later clicks. Its Imported event runs the
            // auto queue check at once instead of waiting for the next tick.
            if( _migrationConsole == null )
            {
                _migrationConsole = new AutoMigrationManagerConsole();
                _migrationConsole.Imported += this.OnAutoMigrationPlanImported;
            }

            _migrationConsole.Show();
        }

        private void OpenDeltaMigration_Click( object sender, EventArgs e )
        {
            // Created once and reused; its Imported event runs the delta queue check at once.
            if( _deltaConsole == null )
            {
                _deltaConsole = new DeltaMigrationManagerConsole();
                _deltaConsole.Imported += this.OnDeltaMigrationPlanImported;
            }

            _deltaConsole.Show();
        }

        /// <summary>
        /// Checks the auto queue as soon as the console reports an import.
        /// </summary>
        private void OnAutoMigrationPlanImported( object sender, EventArgs e )
        {
            this.CheckAutoMigrationQueueAndUpdateStatus();
        }

        /// <summary>
        /// Checks the delta queue as soon as the console reports an import.
        /// </summary>
        private void OnDeltaMigrationPlanImported( object sender, EventArgs e )
        {
            this.CheckDeltaMigrationQueueAndUpdateStatus();
        }

        private void ViewMigrationAPILog_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///   Exit the Tray application
        /// 	and Cleanup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, EventArgs e)
        {
            // Ends the message loop started in Program.Main, whose using block then disposes the
            // tray icon.
            Application.Exit();
        }
    }
}
