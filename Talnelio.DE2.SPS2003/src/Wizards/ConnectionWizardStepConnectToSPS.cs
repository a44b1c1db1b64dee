/*
 * Collects the server address and credentials for connecting to the info store. The constructor
 * picks the title and description by store type and wires the panel's advanced-options event.
 * Loading fills the panel from values saved on the ConnectionWizard, sets the store's
 * IsOnPremiseAsOnline flag from its class, and chooses which credential inputs stay on the panel.
 * The advanced dialog edits admin site, server and database settings and writes them back to the
 * wizard only when the user confirms.
 */
using System;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.Common.ServiceClientManager;


namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizardStepConnectToSPS : WizardStep
    {
        private readonly SPSReader _reader;
        /// <summary>
        /// Set only in the constructor, true through the two-argument overload, and exposed
        /// read-only through Connect.
        /// </summary>
        private readonly bool _connect;
        /// <summary>
        /// Created on first use and reused on later openings.
        /// </summary>
        private AdvancedConnection _advancedForm;
        private readonly ConnectionWizardPanelConnectToSPS _panel;

        public ConnectionWizardStepConnectToSPS(WizardManager manager, SPSReader reader)
            : this(manager, reader, true)
        {
        }

        public ConnectionWizardStepConnectToSPS (WizardManager manager, SPSReader reader, bool connect) : base (manager)
        {
            if (reader == null)
            {
                throw new NullReferenceException("reader");
            }

            _reader = reader;

            _panel = new ConnectionWizardPanelConnectToSPS(reader, manager);
            Panel = _panel;
            // The panel raises AdvancedOptions, which opens the AdvancedConnection dialog through
            // ShowAdvancedOptions.
            _panel.AdvancedOptions += OnAdvancedOptions;

            // The title is the same in all three branches; only the description varies by store
            // type.
            if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
            {
                
                    Title = "Access " + _reader.InfoStore.Title;
                    Description = "Please enter server host name or IP address and set the user credentials as needed";
            }
            else if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPO_Local || _reader.InfoStore.InfoStoreType == InfoStoreType.SPO_CSOM)
            {
                Title = "Access " + _reader.InfoStore.Title;
                Description = "Please enter URL of the Site Collection and set the user credentials";
            }
            else
            {
                Title = "Access " + _reader.InfoStore.Title;
                Description = "Please enter server host name or IP address where the Remote Service is installed and set the user credentials as needed";
            }
            Type = PageType.Standard;
            // Next starts disabled while Back and Cancel are enabled; the last argument asks for
            // button events to be raised.
            SetButtonValues(false, true, true, false, RaiseButtonEvent.Raise);
            _connect = connect;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void Loading()
        {
            //if server is local and selected infostore is SPS2003
            if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2003 && _reader.InfoStore.Location == InfoStoreLocation.FileSystem)
            {
                _panel.ServerAddress = ((ConnectionWizard)_manager).ServerAddress;
            }
            else
            {
                // With a remote evaluation license, SharePoint Online stores get an empty editable
                // address field; other stores are fixed to this machine's name with the field
                // disabled.
                if (LicenseHelper.IsRemoteEvalVersion)
                {
                    if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPO_Local || _reader.InfoStore.InfoStoreType == InfoStoreType.SPO_CSOM)
                    {
                        _panel.ServerAddressEnabled = true;
                        _panel.ServerAddress = string.Empty;
                    }
                    else
                    {
                        _panel.ServerAddress = Environment.MachineName;
                        _panel.ServerAddressEnabled = false;
                    }
                }
                else
                {
                    _panel.ServerAddress = ((ConnectionWizard)_manager).ServerAddress;
                }
            }

            _panel.UserName = ((ConnectionWizard)_manager).Username;
            _panel.Password = ((ConnectionWizard)_manager).Password;
            _panel.CurrentUser = ((ConnectionWizard)_manager).CurrentUser;
            _panel.OtherUser = ((ConnectionWizard)_manager).OtherUser;

            // Defaults to the current user when neither credential option was saved.
            if (!_panel.CurrentUser && !_panel.OtherUser)
            {
                _panel.CurrentUser = true;
            }

            // Set on every load, from the store's class alone; the choose-roots and
            // virtual-servers steps read this flag.
            if (_reader.InfoStore is SPSOnPremiseServerInfoStore)
            {
                _reader.InfoStore.IsOnPremiseAsOnline = true;
            }
            else
            {
                _reader.InfoStore.IsOnPremiseAsOnline = false;
            }
            // Stores that support the migration API and are not on-premise-as-online lose the user
            // name and password inputs; all others lose the web credential input instead.
            if (_reader.InfoStore.IsSpoMigrationApiSupported && !(_reader.InfoStore.IsOnPremiseAsOnline))
            {
                _panel.removeUserNameAndPassword();
            }
            else
            {
                _panel.removeWebUserCredential();
            }

            _panel.ConnectButtonFocus();
            _manager.isNextButtonAlreadyClicked = true;
        }

        #region WizardStep Members

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            
            return true;

        }
            
        public override bool AllowMovingDone()
        {
            return false;
        }

        #endregion

        public bool Connect
        {
            get
            {
                return _connect;
            }
        }

        private void OnAdvancedOptions(object sender, EventArgs e)
        {
            ShowAdvancedOptions();
        }

        private void ShowAdvancedOptions()
        {
            // The event may arrive off the UI thread, so the method re-runs itself through Invoke
            // before it shows the dialog.
            if (_panel.InvokeRequired)
            {
                _panel.Invoke(new MethodInvoker(ShowAdvancedOptions));
                return;
            }

            // A reused form is refreshed from the wizard each time, so edits from an earlier
            // cancelled dialog don't carry over.
            if (_advancedForm == null)
            {
                _advancedForm = new AdvancedConnection(
                ((ConnectionWizard)this._manager).AdminSiteUrl,
                ((ConnectionWizard)this._manager).AdminSitePort,
                ((ConnectionWizard)this._manager).SpsServerFQN,
                ((ConnectionWizard)this._manager).ConfigDBSQLServerInstance
                    );
            }
            else
            {
                _advancedForm.AdminSitePort = ((ConnectionWizard)this._manager).AdminSitePort;
                _advancedForm.AdminSiteUrl = ((ConnectionWizard)this._manager).AdminSiteUrl;
                _advancedForm.ConfigDBSQLServerInstance = ((ConnectionWizard)this._manager).ConfigDBSQLServerInstance;
                _advancedForm.SpsServerFQN = ((ConnectionWizard)this._manager).SpsServerFQN;
            }
            // Only OK writes back; the server FQN also goes into the panel's address field.
            if (_advancedForm.ShowDialog(_panel) == DialogResult.OK)
            {
                _panel.ServerAddress = _advancedForm.SpsServerFQN;
                ((ConnectionWizard)_manager).AdminSitePort = _advancedForm.AdminSitePort;
                ((ConnectionWizard)_manager).AdminSiteUrl = _advancedForm.AdminSiteUrl;
                ((ConnectionWizard)_manager).ConfigDBSQLServerInstance = _advancedForm.ConfigDBSQLServerInstance;
                ((ConnectionWizard)_manager).SpsServerFQN = _advancedForm.SpsServerFQN;
            }
        }
    }
}
