/*
 * Builds the first page of a connection wizard for an information store. It titles the page from
 * the store's type and title, and sets two connection-mode radio buttons and a Migration API check
 * box from saved options. The constructor picks an online or on-premise layout and calls
 * LoadConnectionOptions, whose control changes raise the event handlers below. Those handlers keep
 * the shared Options flags, the store's IsOnPremiseAsOnline flag and the wizard's Migration API
 * step matched to the controls.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.ServiceClientManager;

#endregion

namespace Talnelio.DE2.SPS2003.Wizards
{
	public class ConnectionWizardPanelIntroduction : WizardPanel
	{
        /// <summary>
        /// Cast to ConnectionWizard whenever the Migration API step must be toggled; for any other
        /// manager type that update is skipped.
        /// </summary>
        private readonly WizardManager _manager;
        private readonly InfoStore _store;

        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
        private CheckBox _checkBoxUsingMigrationApi;
        private RadioButton _radioButtonOffice365;
        private RadioButton _radioButtonOnPremiseAsOnline;
        private Container components = null;

        public ConnectionWizardPanelIntroduction(InfoStore store, WizardManager manager)
        {
            _manager = manager;
            _store = store;
            InitializeComponent();
            // Checking the radio raises its CheckedChanged handler, which also writes the Options
            // flag for the store's location, but only when the value actually changes.
            if (store.IsOnPremiseAsOnline)
            {
                _radioButtonOnPremiseAsOnline.Checked = true;
                _store.IsOnPremiseAsOnline = true;
            }

            // The split words are only read by the on-premise branch below.
            var words = store.Title.Split(StringSplits.Space);
            if (store.Location == InfoStoreLocation.Source && store.InfoStoreType == InfoStoreType.SPS2013)
                Options.OptionIsSourceOnPremiseAsOnline = true;

            string storeType;

            Type storeTypeobj = store.GetType();

            // Exact type comparison, so subclasses of these stores fall through to the later
            // branches.
            if (storeTypeobj == typeof(SPSOneDriveInfoStore) ||
                storeTypeobj == typeof(SPSMicrosoftTeamsInfoStore))                 
            {
                storeType = store.Title;
                label2.Text = string.Format("Welcome to the {0} Connection Wizard. " +
                    "This wizard will guide you through the process of connecting to {0} and loading items into the current project.", store.Title);
                LoadConnectionOptions(true, store.Location);
            }
            else if (store.InfoStoreType == InfoStoreType.SPS2013Online)
            {
                storeType = store.Title;
                label2.Text = string.Format("Welcome to the SharePoint Server Connection Wizard. " +
                    "This wizard will guide you through the process of connecting to " + storeType + " and loading items into the current project.", store.Title);
                LoadConnectionOptions(true, store.Location);
            }
            else 
            {
                // Keeps the second and third space-separated words of the title, so the title must
                // have at least three words; a four-word title "A B C D" gives "B C".
                storeType = words[1] + " " + words[2];
                label2.Text = string.Format("Welcome to the {0} Connection Wizard. " +
                    "This wizard will guide you through the process of connecting to {0} server and loading items into the current project.", storeType);
                LoadConnectionOptions(false, store.Location);

            }

            label1.Text = string.Format("{0}\nConnection Wizard", storeType);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        public override void Start()
        {
            // Enables the Migration API step only when the box is checked and the saved Azure
            // storage type equals the enum name "Private".
            var wizardManager = _manager as ConnectionWizard;
            if (wizardManager != null)
                wizardManager.SetMigrationApiStepState(_checkBoxUsingMigrationApi.Checked && Options.OptionMigrationApi_AzureStorageType == (MigrationAPIStorageType.Private).ToString());
        }

        public override bool IsValid()
        {
            // Returns true unconditionally, so the guard in the check box handler never returns
            // early.
            return true;
        }

        /// <summary>
        /// Runs for user clicks and for code that sets Checked, such as the Office 365 handler and
        /// LoadCheckBoxUsingMigrationApi, so those writes also replace the saved preference.
        /// </summary>
        private void checkBoxUsingMigrationApi_CheckStateChanged(object sender, EventArgs e)
        {
            if (!IsValid())
                return;

            var wizardManager = _manager as ConnectionWizard;
            if (wizardManager != null)
                wizardManager.SetMigrationApiStepState(_checkBoxUsingMigrationApi.Checked && Options.OptionMigrationApi_AzureStorageType == (MigrationAPIStorageType.Private).ToString());
            Options.OptionMigrationApi_IsUsing = _checkBoxUsingMigrationApi.Checked;
        }

        private void _radioButtonOffice365_CheckedChanged(object sender, EventArgs e)
        {
            if (_radioButtonOffice365.Checked)
            {
                // Exact type check: for this store the box is hidden but its Enabled state is left
                // as it was.
                if (_store.GetType() == typeof(SPSOnPremiseServerInfoStore))
                {
                    _checkBoxUsingMigrationApi.Visible = false;
                }
                else
                {
                    _checkBoxUsingMigrationApi.Enabled = true;
                    _checkBoxUsingMigrationApi.Visible = true;
                }
            }
            else
            {
                // Clearing Checked raises the check box handler, which turns off the Migration API
                // step and sets OptionMigrationApi_IsUsing to false.
                _checkBoxUsingMigrationApi.Checked = false;
                _checkBoxUsingMigrationApi.Enabled = false;
                _checkBoxUsingMigrationApi.Visible = false;
            }
        }

        private void _radioButtonOnPremiseAsOnline_CheckedChanged(object sender, EventArgs e)
        {
            // Only the flag for the store's own location changes; stores at neither location
            // update only their own flag.
            if (_store.Location == InfoStoreLocation.Source)
                Options.OptionIsSourceOnPremiseAsOnline = _radioButtonOnPremiseAsOnline.Checked;
            else if (_store.Location == InfoStoreLocation.Target)
                Options.OptionIsTargetOnPremiseAsOnline = _radioButtonOnPremiseAsOnline.Checked;
            _store.IsOnPremiseAsOnline = _radioButtonOnPremiseAsOnline.Checked;          
        }

        void HideOnlineConnectionOption()
        {
            _checkBoxUsingMigrationApi.Visible = false;
        }

        /// <summary>
        /// Sets the radios and the check box from saved options; assigning Checked here raises the
        /// handlers above, so the order of assignments decides the final state.
        /// </summary>
        void LoadConnectionOptions(bool isOnline, InfoStoreLocation location)
        {
            //radio buttons + checkbox
            if (isOnline)
            {
                if (location == InfoStoreLocation.Target)
                {
                    // OneDrive hides both radios, yet their Checked values are still set below and
                    // still drive the store flag.
                    if (_store.GetType() == typeof(SPSOneDriveInfoStore))
                    {
                        _radioButtonOnPremiseAsOnline.Visible = false;
                        _radioButtonOffice365.Text = _store.Title;
                        _radioButtonOffice365.Visible = false;
                    }
                    
                    _radioButtonOnPremiseAsOnline.Checked = Options.OptionIsTargetOnPremiseAsOnline;
                    _radioButtonOffice365.Checked = !_radioButtonOnPremiseAsOnline.Checked;
                    _store.IsOnPremiseAsOnline = _radioButtonOnPremiseAsOnline.Checked;

                    if (!_radioButtonOffice365.Checked)
                    {
                        _checkBoxUsingMigrationApi.Checked = false;
                        _checkBoxUsingMigrationApi.Enabled = false;
                    }
                    else
                    {
                        // Runs after the radio assignment, whose handler has just enabled and
                        // shown the box, so a missing license overrides that.
                        if (LicenseHelper.IsMigrationAPIEnabled)
                        {
                            _checkBoxUsingMigrationApi.Enabled = true;
                        }
                        else
                        {
                            _checkBoxUsingMigrationApi.Text = "Migration API" + "(License Unavailable)";
                            _checkBoxUsingMigrationApi.Checked = false;
                            _checkBoxUsingMigrationApi.Enabled = false;
                        }
                    }
                }
                else
                {
                    // Online sources never offer the Migration API, so the box is disabled and
                    // hidden whichever radio is checked.
                    _radioButtonOnPremiseAsOnline.Checked = Options.OptionIsSourceOnPremiseAsOnline;
                    _radioButtonOffice365.Checked = !_radioButtonOnPremiseAsOnline.Checked;
                    _store.IsOnPremiseAsOnline = _radioButtonOnPremiseAsOnline.Checked;
                    _checkBoxUsingMigrationApi.Enabled = false;
                    _checkBoxUsingMigrationApi.Hide();
                }
            }
            else
            {
                // On-premise targets clear both location flags; on-premise sources keep theirs,
                // including the one the constructor sets for an SPS2013 source.
                if (location == InfoStoreLocation.Target)
                {
                    _checkBoxUsingMigrationApi.Enabled = false;
                    _radioButtonOffice365.Checked = false;
                    _radioButtonOnPremiseAsOnline.Checked = false;
                    Options.OptionIsTargetOnPremiseAsOnline = false;
                    Options.OptionIsSourceOnPremiseAsOnline = false;
                }

                HideOnlineConnectionOption();
            }
        }

        public void LoadCheckBoxUsingMigrationApi()
        {
            // Restores the saved choice only in Office 365 mode; setting Checked raises the check
            // box handler, which refreshes the Migration API step.
            if (_radioButtonOffice365.Checked)
                _checkBoxUsingMigrationApi.Checked = Options.OptionMigrationApi_IsUsing;
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._checkBoxUsingMigrationApi = new System.Windows.Forms.CheckBox();
            this._radioButtonOnPremiseAsOnline = new System.Windows.Forms.RadioButton();
            this._radioButtonOffice365 = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(286, 48);
            this.label1.TabIndex = 0;
            this.label1.Text = "SharePoint Portal Server 2003\nConnection Wizard";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(350, 96);
            this.label2.TabIndex = 1;
            this.label2.Text = "Welcome to the SharePoint 2003 Connection wizard. This wizard will guide you thro" +
    "ugh the process of connecting to a SharePoint 2003 server and loading items into" +
    " the current project.";
            // 
            // _checkBoxUsingMigrationApi
            // 
            this._checkBoxUsingMigrationApi.AutoSize = true;
            this._checkBoxUsingMigrationApi.Location = new System.Drawing.Point(11, 250);
            this._checkBoxUsingMigrationApi.Name = "_checkBoxUsingMigrationApi";
            this._checkBoxUsingMigrationApi.Size = new System.Drawing.Size(157, 17);
            this._checkBoxUsingMigrationApi.TabIndex = 2;
            this._checkBoxUsingMigrationApi.Text = "Migration API";
            this._checkBoxUsingMigrationApi.UseVisualStyleBackColor = true;
            this._checkBoxUsingMigrationApi.CheckStateChanged += new System.EventHandler(this.checkBoxUsingMigrationApi_CheckStateChanged);
            // 
            // _radioButtonOnPremiseAsOnline
            // 
            this._radioButtonOnPremiseAsOnline.AutoSize = true;
            this._radioButtonOnPremiseAsOnline.Location = new System.Drawing.Point(6, 21);
            this._radioButtonOnPremiseAsOnline.Name = "_radioButtonOnPremiseAsOnline";
            this._radioButtonOnPremiseAsOnline.Size = new System.Drawing.Size(126, 17);
            this._radioButtonOnPremiseAsOnline.TabIndex = 4;
            this._radioButtonOnPremiseAsOnline.Text = "On-Premise";
            this._radioButtonOnPremiseAsOnline.UseVisualStyleBackColor = true;
            this._radioButtonOnPremiseAsOnline.CheckedChanged += new System.EventHandler(this._radioButtonOnPremiseAsOnline_CheckedChanged);
            // 
            // _radioButtonOffice365
            // 
            this._radioButtonOffice365.AutoSize = true;
            this._radioButtonOffice365.Location = new System.Drawing.Point(11, 195);
            this._radioButtonOffice365.Name = "_radioButtonOffice365";
            this._radioButtonOffice365.Size = new System.Drawing.Size(74, 17);
            this._radioButtonOffice365.TabIndex = 3;
            this._radioButtonOffice365.Text = "SharePoint Online";
            this._radioButtonOffice365.UseVisualStyleBackColor = true;
            this._radioButtonOffice365.CheckedChanged += new System.EventHandler(this._radioButtonOffice365_CheckedChanged);
            // 
            // ConnectionWizardPanelIntroduction
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(312, 307);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._checkBoxUsingMigrationApi);
            this.Controls.Add(this.label1);
            this.Name = "ConnectionWizardPanelIntroduction";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
