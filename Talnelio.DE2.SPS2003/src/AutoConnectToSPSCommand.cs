/*
 * Connects a SharePoint info store to the server at a given site URL without user input, and
 * reports any failure to the automation service. ConcreteExecute creates the reader that every
 * helper uses. It then validates the URL and the server version, writes an app setting, rebuilds
 * the network configuration and checks permissions. It can also apply migration API storage
 * options. Last, it configures the reader for a shallow, hierarchy-only read and starts
 * ConnectToSPSCommand asynchronously while an execution report form is shown. When that command
 * finishes, ConnectCommand_Executed cleans up, saves the project and raises ConnectToSPSExecuted.
 * If a pre-connect check fails, the plan is marked FAILED and the application is asked to exit.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using System.Configuration;
using System.Threading.Tasks;

namespace Talnelio.DE2.SPS2003
{
  public class AutoConnectToSPSCommand : Command
  {
        /// <summary>
        /// Site URL used for validation, permission checks, the network configuration and every
        /// failure message.
        /// </summary>
        string _serverAddress;
        bool _usingMigrationAPI;
        InfoStore _infoStore;
        /// <summary>
        /// Created in ConcreteExecute. IsUrlValid, IsValid and the private helpers all dereference
        /// it, so none of them can run before ConcreteExecute has set it.
        /// </summary>
        SPSReader _reader;
        ConnectToSPSCommand _connectCommand;
        /// <summary>
        /// Created only on the first execution and reused afterwards, because ConcreteExecute
        /// builds it only while it is null.
        /// </summary>
        ShowExecutionReportFormCommand _executionReportForm;

        public AutoConnectToSPSCommand(
          InfoStore infostore,
          string serverAddress,
          bool usingMigrationAPI)
        {
            _infoStore = infostore;
            _serverAddress = serverAddress;
            _usingMigrationAPI = usingMigrationAPI;
        }

    /// <summary>
    /// The message that describes this command
    /// </summary>
    public override string Description
    {
      get { return "Connect to " + _infoStore.Title; }
    }

    /// <summary>
    /// This command can be executed asynchronously
    /// </summary>
    public override bool CanExecuteAsync { get { return true; } }

    /// <summary>
    /// Enabled when the target InfoStore is in 'Empty' mode, and there isn't another instance already
    /// connected to the source (or target)
    /// </summary>
    protected override bool ConcreteEnabled
    {
      get
      {
        // Works out the opposite location, then looks there for an SPS2003 store, falling back to
        // an SPS2007 store.
        InfoStoreLocation otherLocation =
          _infoStore.Location == InfoStoreLocation.Source ? InfoStoreLocation.Target : InfoStoreLocation.Source;
        InfoStore otherInfoStore = _infoStore.InfoProject.GetInfoStoreByType(
          typeof(SPS2003InfoStore).Name, otherLocation);
        if (otherInfoStore == null)
          otherInfoStore = _infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2007InfoStore).Name, otherLocation);
        // Enabled only when project and store are ready, no disconnect or project load is in
        // progress, the other store is not reading, and this store has no roots yet.
        bool result = _infoStore.InfoProject.IsReady &&
               !_infoStore.InfoProject.IsLoading &&
               !_infoStore.IsDisconnecting &&
               (otherInfoStore == null || !otherInfoStore.IsReading) &&
               _infoStore.IsReady &&
               _infoStore.Roots.Count == 0;
        return result;
      }
    }

    /// <summary>
    /// Asynchronous command (MUST NOT be called from the UI thread!)
    /// </summary>
    protected override bool ConcreteExecute()
    {
            // Must come first, because every check below reads _reader.
            _reader =_infoStore.CreateReader() as SPSReader;
            #region Check URL valid
            // The URL shape is checked before any network request is made. A rejected URL marks
            // the plan FAILED, requests exit and aborts.
            if(!IsUrlValid())
            {
                string unableToConnectMsg = string.Format("Failed connecting to the site due to invalid Site Collection URL : '{0}'.", _serverAddress);
                Log.WriteLine(LogLevel.Error, this, unableToConnectMsg);
                // Sends FAILED with the message, keyed by the project file path, before requesting
                // the exit.
                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_infoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.FAILED, unableToConnectMsg), true);
                Application.Exit();
                return false;
            }
            if (!IsValid())
            {

                string unableToConnectMsg = string.Format("Failed connecting to the site URL '{0}'", _serverAddress);
                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_infoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.FAILED, unableToConnectMsg), true);
                Application.Exit();
                return false;
            }
            #endregion

            // Runs before UpdateNetworkConfiguration, which relies on ServerVersionNumber as
            // already set by IsValid.
            UpdateDefaultCredentialType();

            //Save destination
            UpdateNetworkConfiguration();

            // CheckPermissions may show the authentication prompt. If the user declines, Prompt
            // itself reports failure and exits.
            if (!CheckPermissions())
            {
                string unableToConnectMsg = string.Format("Failed connecting to the site due to permission failed URL '{0}'", _serverAddress);
                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_infoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.FAILED, unableToConnectMsg), true);
                Application.Exit();
                return false;
            }

            // Migration API options are applied only after permissions pass, and they overwrite
            // the Azure holder copied by UpdateNetworkConfiguration.
            if (_usingMigrationAPI)
            {
                CheckMigrationAPI();
            }
            // Only the first configured virtual server is read, and root sites are taken from that
            // same server.
            SPS2003NetworkConfigurationWrapper network = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
            _reader.VirtualServers = new VirtualServerCollection();
            _reader.VirtualServers.Add(network.VirtualServers.FirstOrDefault());
            var sites = _reader.GetRootSitesOfVirtualServer(network.VirtualServers.FirstOrDefault());
            _reader.RootSites = sites;
            // Limits the load to the site hierarchy: no folders, subsites, web parts, navigation
            // or version history, with subsite depth set to 2.
            _reader.ReadAllDocumentVersions = false;
            _reader.ListFilterText = "";
            _reader.ListTemplateIds = null;
            _reader.ReadHierarchyOnly = true;
            _reader.ReadAllFolders = false;
            _reader.ReadImmediateChildFolders = false;
            _reader.ReadNoFolder = true;
            _reader.ReadSubSites = false;
            _reader.TotalDepthToGoForReadingSubsite = 2;
            _reader.ReadWebParts = false;
            _reader.ReadNavigation = false;
            _connectCommand = new ConnectToSPSCommand(_reader);
            // Subscribed before ExecuteAsync so that completion cannot be missed.
            _connectCommand.Executed += ConnectCommand_Executed;
            _connectCommand.ExecuteAsync();
            if (_executionReportForm == null)
            {
                // Shows the reader's execution report titled "Loading <store title>" on the
                // current form.
                _executionReportForm = new ShowExecutionReportFormCommand(_infoStore.InfoProject.VisualContainer.CurrentForm,
                                _reader.ExecutionReport, "Loading " + _infoStore.Title, "",
                                _infoStore.InfoProject.VisualContainer.CurrentForm.Icon, true);
                _executionReportForm.Execute();
            }
            // True only means the connect was started. The final outcome arrives through
            // ConnectToSPSExecuted.
            return true;
        }

        /// <summary>
        /// Turns on the global migration API option, then copies the Azure account name, key,
        /// encryption flag and storage type into the target credentials holder. IsSPOProvidedAzure
        /// is true when the stored type string equals the SPOProvided enum name. Does nothing
        /// further if the store has no network configuration.
        /// </summary>
        private void CheckMigrationAPI()
        {
            Options.OptionMigrationApi_IsUsing = true;
            SPS2003NetworkConfigurationWrapper sps2003Network = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
            if (sps2003Network != null)
            {
                sps2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsMigrationAPI = Options.OptionMigrationApi_IsUsing;
                sps2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.AccountName = Options.OptionMigrationApi_AzureAccountName;
                sps2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.AccountKey = Options.OptionMigrationApi_AzureAccountKey;
                sps2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsSPOProvidedAzure = (Options.OptionMigrationApi_AzureStorageType == MigrationAPIStorageType.SPOProvided.ToString());
                sps2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.UseEncryption = Options.OptionMigrationApi_PackageEncryption;
                ((SPS2003InfoStore)_reader.InfoStore).SetNetworkConfiguration(sps2003Network);
            }
        }

        /// <summary>
        /// Runs when ConnectToSPSCommand finishes. It disposes the reader, detaches itself, and
        /// signals the report form to finish and close before checking for load errors.
        /// </summary>
        private void ConnectCommand_Executed(object sender, CommandExecutedEventArgs e)
        {
            if (_reader != null)
            {
                _reader.Dispose();
            }
            // Detaching prevents a later connect from triggering this handler twice.
            _connectCommand.Executed -= ConnectCommand_Executed;
            _executionReportForm.RaiseProcessFinishedEvent();
            _executionReportForm.PerformCloseButtonClick();

            #region Check failed loading
            // A load error marks the plan FAILED and requests exit. The method carries on
            // afterwards, so the save and the event below still run.
            if (AutoMigration.ErrorType != null)
            {
                string unableToConnectMsg = string.Format("Failed loading items on site collection URL '{0}'", _serverAddress);
                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_infoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.FAILED, unableToConnectMsg), true);
                Application.Exit();
            }
            #endregion
            if (_infoStore != null && _infoStore.InfoProject != null)
            {
                SaveProjectCommand saveProject = new SaveProjectCommand(_infoStore.InfoProject);
                // The project is saved only when SaveProjectCommand reports itself enabled.
                if (saveProject.Enabled)
                {
                    saveProject.Execute();
                }
            }

            if (ConnectToSPSExecuted != null)
            {
                // Forwards the connect command's success flag, with this command as the source.
                ConnectToSPSExecuted(this, new CommandExecutedEventArgs(this, e.Succeeded));
            }
        }

        public bool IsUrlValid()
        {
            bool IsCurrentVersion =
                _reader.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online
                || _reader.InfoStore.InfoStoreType == InfoStoreType.SPS2016;
            bool isOnPremiseAsOnline = Options.OptionIsTargetOnPremiseAsOnline;
            bool isValidSiteURL = true;
            string url = _serverAddress.ToString().ToLower().TrimEnd(StringSplits.Slash);
            if (IsCurrentVersion)
            {
                if (url.Contains("http:") || url.Contains("https:"))
                {
                    string[] URLParts = url.Split('/');
                    if (IsCurrentVersion && (URLParts.Length > 5 || URLParts.Length == 3))
                        isValidSiteURL = false;
                }
                else
                    isValidSiteURL = false;
            }
            return isValidSiteURL;
        }
        /// <summary>
        /// Fails on a blank address. It then sets ServerVersionNumber from the store type. For
        /// SPS2013Online and SPS2016 it probes the server, reading the real version from the
        /// response headers of a failed request.
        /// </summary>
        public bool IsValid()
        {
            bool IsCurrentVersion =
                _reader.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online
                || _reader.InfoStore.InfoStoreType == InfoStoreType.SPS2016;

            if (_serverAddress.Trim().Length == 0)
            {
                Log.WriteLine(LogLevel.Error, this, "Server address is empty, Failed to connect target");
                return false;
            }

            // Default version for the store type. For SPS2016 it is overwritten below if the probe
            // yields a header.
            _reader.InfoStore.ServerVersionNumber = Int32.Parse(InfoStoreUtility.GetSPInfoStoreVersion(_reader.InfoStore.InfoStoreType));

            System.Net.NetworkCredential credentials = null;

            if (IsCurrentVersion)
            {

                bool wrongVersion = false;
                try
                {
                    try
                    {
                        using (System.Net.WebClient client = new System.Net.WebClient())
                        {
                            if (credentials != null)
                            {
                                client.Credentials = credentials;
                            }
                            // If the download succeeds, no exception occurs, so the version is
                            // neither read nor checked and validation passes.
                            client.DownloadString(_serverAddress.Trim());
                        }
                    }
                    catch (System.Net.WebException e)
                    {
                        //Get Version here

                        String[] versions = e.Response.Headers["MicrosoftSharepointTeamServices"].Split(StringSplits.Period);
                        // The header value is split on '.': part 0 is the major version, and part
                        // 3, cut at ':', is the minor version. For example, "16.0.0.4327" gives
                        // major 16 and minor 4327.
                        int minorVersion = Int32.Parse(versions[3].Split(new char[] { ':' })[0]);
                        int majorVersion = Int32.Parse(versions[0]);

                        // SPS2013Online accepts major version 14 or later.
                        if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online)
                        {
                            // SPS2013Online accepts major version 14 or later.
                            if (majorVersion < 14)
                                wrongVersion = true;
                        }
                        // For SPS2016 the detected versions are stored on the info store. Its
                        // extra data is then written as UTF-8 XML into the InfoStores row whose
                        // Location is 'Target'. This write happens before the major-version-15
                        // check, so it persists even when the version is rejected.
                        if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2016)
                        {
                            // Reset the Version based o URL response
                            _reader.InfoStore.ServerVersionNumber = majorVersion;
                            _reader.InfoStore.ServerMinorVersionNumber = minorVersion;
                            Talnelio.DE2.SPS2003.DataAccess.InfoStoreExtraData extraData = new Talnelio.DE2.SPS2003.DataAccess.InfoStoreExtraData(_reader.InfoStore);
                            byte[] extraDataByteArray = Encoding.UTF8.GetBytes(Utils.SerializeToXml(extraData));
                            using (var insertCommand = _reader.InfoStore.InfoProject.DbBoundary.CreateDataCommand(
                              "UPDATE InfoStores SET ExtraData = @extraData WHERE Location = 'Target'"))
                            {
                              insertCommand.Parameters.Add(
                                _reader.InfoStore.InfoProject.DbBoundary.CreateDataParameter("@extraData", extraDataByteArray));
                              insertCommand.ExecuteNonQuery();
                            }
                            if (majorVersion < 15)
                                wrongVersion = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a missing header or a parse error, makes validation
                    // fail.
                    Log.WriteLine(LogLevel.Error, this, "Could not find your in {0}", _serverAddress, e);
                    return false;
                }
                if (wrongVersion)
                {
                    Log.WriteLine(LogLevel.Error, this, "mismatch SharePointVersion: {0}", _serverAddress);
                    return false;
                }
            }
            return true;
        }

        private void UpdateDefaultCredentialType()
        {
            int defaultCredentialType = 2;

            AddOrUpdateAppSettings("DefaultCredentialType", defaultCredentialType.ToString());
        }

        /// <summary>
        /// Opens the executable's configuration, adds the key or overwrites its value, and saves
        /// only modified sections. Refreshing the section makes ConfigurationManager.AppSettings
        /// return the new value. Configuration errors are written to the console and swallowed.
        /// </summary>
        public static void AddOrUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                  settings.Add(key, value);
                }
                else
                {
                  settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error writing app settings");
            }

        }

        /// <summary>
        /// Replaces the store's network configuration with one built from the server address and
        /// empty strings. It keeps the existing Azure credentials holder. The separator is "//"
        /// only when ServerVersionNumber is 15, and "@" otherwise. Returns early if no
        /// configuration exists yet.
        /// </summary>
        private void UpdateNetworkConfiguration()
        {
          SPS2003NetworkConfigurationWrapper currentSPS2003Network = ((SPS2003InfoStore) _reader.InfoStore).NetworkConfiguration;
          if (currentSPS2003Network == null) return;

          SPS2003NetworkConfigurationWrapper sps2003Network = ((SPS2003InfoStore)_reader.InfoStore).CreateNetworkConfiguration(_serverAddress, string.Empty, string.Empty);
          sps2003Network._sps2003NetworkConfiguration.DomainNameSeparator = _reader.InfoStore.ServerVersionNumber != 15 ? "@" : "//";
          sps2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder =
            currentSPS2003Network._sps2003NetworkConfiguration.TargetAzureCredentialsHolder;
          ((SPS2003InfoStore)_reader.InfoStore).SetNetworkConfiguration(sps2003Network);

        }

        private bool CheckPermissions()
        {
            // Normalised the same way as in IsUrlValid: trimmed, lowercased, no trailing slash.
            _reader.ServerName = _serverAddress.Trim().ToLower().TrimEnd(StringSplits.Slash);
            _reader.ResetContentManager();
            // Cookies are cached per site, and loaded before the check so an earlier sign-in can
            // be reused.
            var authenticator = Container.Current.Resolve<Talnelio.Common.Contracts.ICookieAuthenticator>();
            authenticator.UseCache = true;
            authenticator.CacheLocation = Utils.GetTalnelioSiteCookie(_serverAddress);
            authenticator.LoadCookies();

            bool result = false;
            // The prompt is attached only for this check, and the finally block always detaches
            // it.
            authenticator.Prompt = Prompt;
            try
            {
                // Runs the check on a task and blocks on Result. Exceptions surface wrapped, are
                // logged and give false.
                result = Task.Factory.StartNew(() => _reader.CheckPermissions(_reader.ServerName, "", "", null, null, null)).Result;
                return result;
            }
            catch (Exception e)
            {
                Log.DebugWrite("AutoConnectToSPSCommand", e, "Check permission failed");
                return false;
            }
            finally
            {
                authenticator.Prompt = null;
            }
        }

        /// <summary>
        /// Yes lets authentication proceed and returns true. No marks the plan FAILED, requests
        /// exit and returns false, and errors while reporting are ignored.
        /// </summary>
        private Boolean Prompt()
        {
            if (MessageBox.Show("The application needs to be authenticated. Do you " +
                                "want Deployer to open the web browser for authentication " +
                                "or exit?", "Prompt for Authentication or Exit",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                return true;
            }
            try
            {
                string unableToConnectMsg = string.Format("Failed connecting to the site due to permission failed URL '{0}'", _serverAddress);
                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_infoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.FAILED, unableToConnectMsg), true);
                Application.Exit();
            }
            catch (Exception) { }
            return false;
        }

    /// <summary>
    /// The event handler that should be invoked when the connect command is finished
    /// </summary>
    public event EventHandler<CommandExecutedEventArgs> ConnectToSPSExecuted;
  }
}
