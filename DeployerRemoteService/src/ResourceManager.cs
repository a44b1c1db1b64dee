namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Texts, setting names and formats of the remote deployer service host.
    /// </summary>
    internal static class ResourceManager
    {
        // Start-up and single instance
        internal const string WillNowQuit = "\nThe application will now quit.\nStackTrace:\n";
        internal const string QuitTheApplication = "\nSave and send the stack trace to support.";
        internal const string SPCrawlerCom = "Deployer Remote Service";
        internal const string _debug = "/debug";
        internal const string ServiceFailedToStart = "The ";
        internal const string ByMEssage = " remote service host is already running and will not be loaded again.";
        internal const string AlreadyRunningCaption = "Deployer Remote Service";
        internal const string appDomainname = "DeployerRemoteService";
        internal const string Failed_to_start_ = "Failed to start: {0}";

        // Logging
        internal const string AppEventLog = "Application";
        internal const string EventLogSource = "DeployerRemoteService";
        internal const string LogFolder = "ServiceLog";
        internal const string LoggingLevelKey = "LoggingLevel";
        internal const string DeployerRemoteService = "DeployerRemoteService";
        internal const string ServiceLogCategory = "RemoteDeployerService";
        internal const string ServiceStarting = "Deployer remote service is starting";
        internal const string FailedToInitializeLog = "Could not initialize the log in '{0}': {1}";
        internal const string LogListenerType = "Trace listener type: ";
        internal const string RunningAsUser = "Running as user: {0}";
        internal const string VersionInfo = "Version {0} ({1})";
        internal const string ErrorClosingServiceHosts = "Error while closing earlier service hosts: {0}";
        internal const string ErrorStoppingRemoteService = "Error while stopping the remote service: {0}";

        // Configuration and hosted services
        internal const string iocSection = "unity";
        internal const string ServicesConfigurationSection = "remoteServices";
        internal const string Remote_Services_Configuration_section_is_missing = "The remoteServices configuration section is missing.";
        internal const string IntlendedObjectIsnt = "The service type '";
        internal const string ServiceType = "' could not be loaded.";
        internal const string ISyncRemoteService = "IRemoteDeployer";
        internal const string ISyncRemoteStreamingService = "IRemoteDeployerStreaming";
        internal const string FailedToAssignServiceHost = "Could not keep the service host of {0}";

        // Version to build date: build is days since 1 January 2000, revision is seconds / 2.
        internal const string buildAndRevisionRegex = @"^\d+\.\d+\.(\d+)\.(\d+)$";
        internal const string buildRegex = @"^\d+\.\d+\.(\d+)$";
        internal const string shortBuildAndRevisionRegex = @"^(\d+)\.(\d+)$";
        internal const string shortBuildRegex = @"^(\d+)$";
        internal const string dateFormat = "d MMM yyyy";
        internal const string dateTimeSeparator = ", ";
        internal const string timeFormat = "HH:mm:ss";

        // Installer
        internal const string ServiceWasStopped = "The service was stopped.";
        internal const string ServiceWasStarted = "The service was started.";
        internal const string FailedToStop = "Failed to stop the service: {0}";
        internal const string FailedToStart = "Failed to start the service: {0}";
        internal const string Username = "username";
        internal const string Password = "password";
        internal const string Running_the_service_with_account_ = "No install user was given; the service runs with the LocalSystem account.";
        internal const string ServiceDescription = "Hosts the remote deployer service that writes migrated content into this SharePoint farm.";
        internal const string ServiceDisplayName = "DeployerRemoteService";
    }
}
