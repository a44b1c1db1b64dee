/*
 * Runs the connection wizard for an SPS2003 info store. The constructor first seeds the wizard's
 * public fields through Setup, from the network configuration or from saved Options, and then
 * builds the steps, which work against those fields as shared state. On Next, the migration API
 * step must pass a connection check before the base navigation runs. When the wizard ends,
 * Terminating writes the reading choices back to Options only if it was not canceled. The server
 * address, the user name and, for a target store using the migration API, the Azure settings are
 * written either way.
 */
using System;
using System.Drawing;
using System.Reflection;
using Talnelio.Common;
using Talnelio.Common.ServiceClientManager;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.SPOMigrationPackage;
using Utils = Talnelio.SPOMigrationPackage.Utils;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizard : WizardManager
    {
        private readonly SPSReader _reader;
        private readonly SPS2003InfoStoreVisualManager _visualManager;
        
        /// <summary>
        /// This step is kept so that the Next handling and SetMigrationApiStepState can recognize
        /// it and enable or disable it.
        /// </summary>
        private readonly WizardStep _migrationApiStep;
        private String _userName;
        public String ListFilterText = String.Empty;

        public String Password;
        public String ServerAddress;
        public bool OtherUser;
        public bool CurrentUser;
        public bool ReadSubSites = true;
        public bool ReadImmediateSubSites = true;
        public ReadLists ReadLists = ReadLists.OnlyListsThatHaveFileTypeReference;
        public bool ReadWebParts = true;
        public bool ReadNavigation = true;

        public string SpsServerFQN;
        public string AdminSiteUrl;
        public string AdminSitePort;
        public string ConfigDBSQLServerInstance;
        
        public bool ReloadRootSites;
        public Talnelio.Common.SPS2003Handler.SiteCollection SelectedRootSites;
        
        public bool ReadAllDocumentVersions;
        public bool ReadHierarchyOnly;
        public bool ReadAllFolders;
        public bool ReadImmediateChildFolders;
        public bool ReadNoFolders;
        public int[] ListTemplateIds;
        public bool ReadAllSubSite;

        public bool ReadADUsersAndGroup;
        public bool DoNotReadDisabledUsers;
        public int CacheExpiryTime;
        public bool ImportADUsersAndGroups;
        public string UsersAndGroupsXMLFileLocation;
        public bool DoNotReadUsersAndGroups;

        public ConnectionWizard(SPSReader reader, SPS2003InfoStoreVisualManager visualManager)
            : base("Connection Wizard")
        {
            _reader = reader;
            _visualManager = visualManager;

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Talnelio.DE2.SPS2003.Wizards.ConnectionWizard.SideImage2.jpg"))
                SideImage = Image.FromStream(stream);

            // Setup runs before any step is built, so the steps constructed below already see the
            // seeded server, user and Azure fields.
            Setup();
            
             // Steps are constructed in the order shown. Only the introduction step and the
             // migration API step are kept in variables.
             var introductionStep = new ConnectionWizardStepIntroduction(this, _reader);
             new ConnectionWizardStepConnectToSPS(this, _reader);
            _migrationApiStep = new ConnectionWizardStepAzure(this, _reader);

            // The virtual servers step is added for any info store type other than SPS2003, and
            // for an SPS2003 store when IsOnPremiseAsOnline is set.
            if (_reader.InfoStore.InfoStoreType != InfoStoreType.SPS2003 || _reader.InfoStore.IsOnPremiseAsOnline)
            {
                new ConnectionWizardStepVirtualServers(this, _reader);
            }

            new ConnectionWizardStepChooseRoots(this, _reader, _visualManager);
            new ConnectionWizardStepReport(this);

            // The introduction panel's migration API checkbox is loaded only when the panel has
            // the expected type, and only after all steps exist.
            if (introductionStep.Panel is ConnectionWizardPanelIntroduction)
            {
                ((ConnectionWizardPanelIntroduction)introductionStep.Panel).LoadCheckBoxUsingMigrationApi();
            }

            FirstStep = introductionStep;
        }

        public void Setup()
        {
            // The cast requires the reader's info store to be an SPS2003InfoStore. When a network
            // configuration is present, it takes precedence over the saved per-location options
            // for the address and credentials.
            var networkConfiguration = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
            if (networkConfiguration != null)
            {
                ServerAddress = networkConfiguration.SPS2003ClusterAddress;
            }
            else
            {
                ServerAddress = _reader.InfoStore.Location == InfoStoreLocation.Source
                    ? Options.OptionSPS2003_SourceServerAddress
                    : Options.OptionSPS2003_TargetServerAddress;
            }

            // The global credentials are used only if their trimmed user name is non-empty.
            if (networkConfiguration != null && networkConfiguration.GlobalCredentials.UserName.Trim() != String.Empty)
            {
                String domain = networkConfiguration.GlobalCredentials.Domain;
                // Trailing backslashes are trimmed and exactly one is re-added, so a domain of
                // CORP or of CORP\ both give CORP\ before the user name. A blank domain is
                // prepended unchanged.
                if (domain.Trim().Length > 0)
                {
                    domain = domain.TrimEnd(StringSplits.BackSlash) + @"\";
                }

                Username = (domain + networkConfiguration.GlobalCredentials.UserName);
                Password = networkConfiguration.GlobalCredentials.Password;
            }
            else
            {
                // The Username setter ignores null or empty values, so an empty saved option
                // leaves any earlier user name in place.
                Username = _reader.InfoStore.Location == InfoStoreLocation.Source
                    ? Options.OptionSPS2003_SourceUsername
                    : Options.OptionSPS2003_TargetUsername;
            }

            // OtherUser is set whenever a user name exists. CurrentUser is set only when a server
            // address exists with no user name. If neither exists, both flags keep their prior
            // values.
            if (!String.IsNullOrEmpty(Username))
            {
                OtherUser = true;
            }

            if (!String.IsNullOrEmpty(ServerAddress))
            {
                if (!String.IsNullOrEmpty(Username))
                {
                    OtherUser = true;
                }
                else
                {
                    CurrentUser = true;
                }
            }

            // SpsServerFQN is copied before the remote evaluation override below, so it keeps the
            // configured address rather than the machine name.
            SpsServerFQN = ServerAddress;
            AzureAccountName = Options.OptionMigrationApi_AzureAccountName;
            AzurePackageEncryption = Options.OptionMigrationApi_PackageEncryption;
            AzureAccountKey = Options.OptionMigrationApi_AzureAccountKey;

            if (networkConfiguration == null)
                return;

            // Only the host and port of the validated central admin URL are kept. When the URL has
            // no explicit port, Uri supplies the scheme default, such as 80 for http.
            if (NetworkValidation.IsValidUrl(networkConfiguration.CentralAdminWebSite))
            {
                Uri tmp = new Uri(networkConfiguration.CentralAdminWebSite);
                AdminSiteUrl = tmp.Host;
                AdminSitePort = tmp.Port.ToString();
            }

            ConfigDBSQLServerInstance = networkConfiguration.ConfigDBSQLServerInstance;
            // Under the remote evaluation license, a notice is shown and ServerAddress is replaced
            // by this machine's name.
            if (LicenseHelper.IsRemoteEvalVersion)
            {
                MessageBoxManager.Instance.Show(_visualManager.VisualContainer.CurrentForm, "EvalVersion");
                ServerAddress = System.Environment.MachineName;
            }
        }

        public void SetMigrationApiStepState(bool state)
        {
            // Disabling the step is unconditional, while enabling it depends on a live test of the
            // saved Azure account.
            if (!state)
            {
                _migrationApiStep.Enabled = state;
                return;
            }

            try
            {
                string message;

                var verifyResult =
                    Utils.TestAzureConnection(
                        Utils.GetConnectionString(Options.OptionMigrationApi_AzureAccountName,
                            Options.OptionMigrationApi_AzureAccountKey), out message);

                // A successful test disables the step. A failed test, or any exception thrown
                // during it, enables the step.
                if (verifyResult)
                    _migrationApiStep.Enabled = false;
                else
                    _migrationApiStep.Enabled = true;

            }
            catch (Exception)
            {
                _migrationApiStep.Enabled = true;
            }
        }

        protected override void Terminating()
        {
            // Reading options are saved only on a normal finish. Web part and navigation options
            // are saved only for a source store.
            if (!Canceled)
            {
                Options.OptionReadAllVersions = ReadAllDocumentVersions;
                Options.OptionReadHierarchyOnly = ReadHierarchyOnly;
                Options.OptionReadSubSites = ReadSubSites;
                Options.OptionReadLists = ReadLists;
                Options.OptionReadNoFolders = ReadNoFolders;
                Options.OptionReadAllFolders = ReadAllFolders;
                Options.OptionReadImmediateChildFolders = ReadImmediateChildFolders;
                Options.OptionsListFilterText = ListFilterText;
                Options.OptionReadImmediateSubsite = ReadImmediateSubSites;
                Options.OptionReadAllSubsite = ReadAllSubSite;

                if (_reader.InfoStore.Location == InfoStoreLocation.Source)
                {
                    Options.OptionReadWebParts = ReadWebParts;
                    Options.OptionReadNavigation = ReadNavigation;
                }

                Options.OptionReadADUsersAndGroup = ReadADUsersAndGroup;
                Options.OptionDoNotReadDisabledUsers = DoNotReadDisabledUsers;
                
                Options.OptionImportADUsersAndGroups = ImportADUsersAndGroups;
                Options.OptionUsersAndGroupsXMLFileLocation = UsersAndGroupsXMLFileLocation;
                Options.OptionDoNotReadUsersAndGroups = DoNotReadUsersAndGroups;
                Options.OptionADCacheExpiryTime = CacheExpiryTime;


            }

            // The server address and user name are saved even when the wizard is canceled.
            // Choosing the current user saves an empty user name.
            if (_reader.InfoStore.Location == InfoStoreLocation.Source)
            {
                Options.OptionSPS2003_SourceServerAddress = ServerAddress;
                Options.OptionSPS2003_SourceUsername = CurrentUser ? String.Empty : Username;
            }
            else
            {
                Options.OptionSPS2003_TargetServerAddress = ServerAddress;
                Options.OptionSPS2003_TargetUsername = CurrentUser ? String.Empty : Username;
                
                // Azure settings are written back only for a target store, and only while the
                // migration API option is on.
                if (Options.OptionMigrationApi_IsUsing)
                {
                    Options.OptionMigrationApi_AzureAccountName = AzureAccountName;
                    Options.OptionMigrationApi_PackageEncryption = AzurePackageEncryption;
                    Options.OptionMigrationApi_AzureAccountKey = AzureAccountKey;
                }
            }
        }

        protected override void _form_NextButtonPressed(object sender, WizardNavigationEventArgs args)
        {
            string errorMassage = null;

            // On the migration API step, a failed VerifyConnection shows the error and returns
            // without calling the base handler, so the base navigation does not run.
            if (CurrentStep == _migrationApiStep && !((ConnectionWizardStepAzure) _migrationApiStep).VerifyConnection(out errorMassage))
            {
                MessageBoxManager.Instance.Show(_visualManager.VisualContainer.CurrentForm, "AzureConnectionTestFail", errorMassage );
                return;
            }
            
            base._form_NextButtonPressed(sender, args);
        }

        public String Username
        {
            get
            {
                if (!String.IsNullOrEmpty(_userName))
                {
                    int index = _userName.IndexOf('\\');
                    if (index > 0)
                    {
                        _userName = _userName.Replace("\\", "").Insert(index, "\\");
                    }
                }

                return _userName;
            }
            set
            {
                // Null, empty or identical values are ignored, so the user name cannot be cleared
                // through this setter.
                if (String.IsNullOrEmpty(value) || String.Compare(value, _userName) == 0)
                {
                    return;
                }

                _userName = value;
            }
        }

        public string AzureAccountName { get; set; }
        
        public string AzureAccountKey { get; set; }
        
        public bool AzurePackageEncryption { get; set; }
    }
}
