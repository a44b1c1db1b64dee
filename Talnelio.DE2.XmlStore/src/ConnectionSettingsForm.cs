/*
 * A dialog that edits an exporter's connection string, credentials and custom options. Both tab
 * pages are created detached from the TabControl. The constructor adds the General tab only when
 * the exporter supports remote access or requires authentication, and adds the Custom Options tab
 * for the panels the exporter builds from its current options. When the dialog closes with OK, the
 * Closing handler validates every panel and copies the first custom panel's parameters back into
 * the exporter. Callers read Connection, Username, Password and CustomOptionsData after the dialog
 * has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporterWizard;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    ///     Summary description for ConnectionSettingsForm.
    /// </summary>
    public class ConnectionSettingsForm : Form
    {
        private TabControl tabControl1;
        private Button buttonCancel;
        private Button buttonOK;
        private TabPage tabPageGeneral;
        private TabPage tabPageCustom;

        private Container components;
        /// <summary>
        /// Stays null unless the exporter supports remote access or requires authentication; the
        /// getters below test those same flags, not null.
        /// </summary>
        private readonly WizardPanelConnection _panelConnection;
        private readonly IEcmXmlStoreExporter _exporter;
        /// <summary>
        /// Holds one entry per panel returned by GetCustomOptionsPanels, and stays empty when the
        /// exporter has no custom options.
        /// </summary>
        private readonly List<CustomOptionsWizardPanel> _panelCustomOptions = new List<CustomOptionsWizardPanel>();

        public ConnectionSettingsForm(IEcmXmlStoreExporter exporter, String customOptionsData, String connection, String username, String password)
        {
            InitializeComponent();

            // Keep exporter
            _exporter = exporter;

            if (_exporter.SupportsRemoteAccess || _exporter.RequiresAuthentication)
            {
                tabControl1.TabPages.Add(tabPageGeneral);

                // Add connection panel
                _panelConnection = new WizardPanelConnection(_exporter, connection, username, password);
                _panelConnection.Name = "panelConnection";
                _panelConnection.Dock = DockStyle.Fill;
                tabPageGeneral.Controls.Add(_panelConnection);
            }

            if (_exporter.SupportsCustomOptions)
            {
                // Set custom options data
                _exporter.CustomOptionsData = customOptionsData;

                // Add custom options panels
                var optionsWizardPanels = _exporter.GetCustomOptionsPanels(_exporter.CustomOptions);
                // Each panel is kept for validation and docked into the one Custom Options page;
                // the options data is assigned just before so the panels are built from it.
                foreach (CustomOptionsWizardPanel customOptionsWizardPanel in optionsWizardPanels)
                {
                    tabControl1.TabPages.Add(tabPageCustom);
                    _panelCustomOptions.Add(customOptionsWizardPanel);
                    customOptionsWizardPanel.Dock = DockStyle.Fill;
                    tabPageCustom.Controls.Add(customOptionsWizardPanel);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConnectionSettingsForm));
            tabControl1 = new System.Windows.Forms.TabControl();
            buttonCancel = new System.Windows.Forms.Button();
            buttonOK = new System.Windows.Forms.Button();

            tabPageGeneral = new TabPage();
            tabPageCustom = new TabPage();

            SuspendLayout();

            // tabControl1
            tabControl1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
            tabControl1.Location = new System.Drawing.Point(8, 8);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(508, 296);
            tabControl1.TabIndex = 0;

            // buttonCancel
            buttonCancel.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.FlatStyle = FlatStyle.System;
            buttonCancel.Location = new System.Drawing.Point(441, 315);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "&Cancel";
            // buttonOK
            buttonOK.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.FlatStyle = FlatStyle.System;
            buttonOK.Location = new System.Drawing.Point(360, 315);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "&OK";

            // tabPageGeneral
            tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            tabPageGeneral.Name = "tabPageGeneral";
            tabPageGeneral.Size = new System.Drawing.Size(648, 302);
            tabPageGeneral.TabIndex = 0;
            tabPageGeneral.Text = "General";

            tabPageCustom.Location = new System.Drawing.Point(4, 22);
            tabPageCustom.Name = "tabPageCustom";
            tabPageCustom.Size = new System.Drawing.Size(648, 302);
            tabPageCustom.TabIndex = 1;
            tabPageCustom.Text = "Custom Options";

            // ConnectionSettingsForm
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(524, 350);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(tabControl1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = Branding.WindowsIcon;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConnectionSettingsForm";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "Connection Settings";
            Closing += new CancelEventHandler(ConnectionSettingsForm_Closing);
            ResumeLayout(false);
        }

        #endregion

        public String Connection
        {
            get
            {
                // Returns an empty string, not null, when the exporter has no remote access;
                // otherwise the value comes from the connection panel.
                if (_exporter.SupportsRemoteAccess == false)
                {
                    return "";
                }

                return _panelConnection.Connection;
            }
        }

        public String Username
        {
            get
            {
                // This check uses only RequiresAuthentication, so an exporter with remote access
                // but no authentication gives an empty user name even though the panel exists.
                if (_exporter.RequiresAuthentication == false)
                {
                    return "";
                }

                return _panelConnection.UserName;
            }
        }

        public String Password
        {
            get
            {
                if (_exporter.RequiresAuthentication == false)
                {
                    return "";
                }

                return _panelConnection.Password;
            }
        }

        public String CustomOptionsData
        {
            get
            {
                // Returns null rather than an empty string when custom options are unsupported,
                // unlike the string getters above.
                if (_exporter.SupportsCustomOptions == false)
                {
                    return null;
                }

                return _exporter.CustomOptionsData;
            }

            set
            {
                // The new data replaces the exporter's options first, then each panel reloads from
                // the exporter's CustomOptions so the UI shows the new values.
                _exporter.CustomOptionsData = value;
                foreach (CustomOptionsWizardPanel customOptionsWizardPanel in _panelCustomOptions)
                {
                    customOptionsWizardPanel.SetExportParams(_exporter.CustomOptions);
                }
            }
        }

        private void ConnectionSettingsForm_Closing(object sender, CancelEventArgs e)
        {
            // Checks run only when the dialog closes with OK; Cancel closes it with no validation
            // and no copying of options.
            if (DialogResult == DialogResult.OK)
            {
                // Validate that panel is valid
                if (_panelConnection != null)
                {
                    if (_panelConnection.IsValid() == false)
                    {
                        // Cancelling the Closing event keeps the dialog open so the user can
                        // correct the invalid panel.
                        e.Cancel = true;
                        return;
                    }
                }

                foreach (CustomOptionsWizardPanel customOptionsWizardPanel in _panelCustomOptions)
                {
                    if (customOptionsWizardPanel != null)
                    {
                        if (customOptionsWizardPanel.IsValid() == false)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                // Only the first panel's parameters are written back to the exporter, and only
                // after every panel has passed validation.
                if (_panelCustomOptions.Count > 0)
                {
                    _exporter.CustomOptions = _panelCustomOptions[0].GetExportParams();
                }
            }
        }
    }
}
