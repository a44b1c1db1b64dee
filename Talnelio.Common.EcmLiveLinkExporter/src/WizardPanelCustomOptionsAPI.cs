using System;
using System.Windows.Forms;
using Talnelio.Common.EcmExporterWizard;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// The LiveLink exporter's custom options page: the LiveLink server (LAPI) connection, HTTP
    /// tunneling, what to export, and the LiveLink database (shown only when LiveLinkUseDB is set).
    /// The options it is given are kept and the other fields of them pass through unchanged.
    /// </summary>
    public class WizardPanelCustomOptionsAPI : CustomOptionsWizardPanel
    {
        private readonly TableLayoutPanel _layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        private readonly TextBox _server = new TextBox();
        private readonly NumericUpDown _port = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 2099 };
        private readonly TextBox _userName = new TextBox();
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _cgiUrl = new TextBox();
        private readonly CheckBox _useTunneling = new CheckBox { Text = "Use HTTP tunneling" };
        private readonly TextBox _httpUserName = new TextBox();
        private readonly TextBox _httpPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox _exportVersions = new CheckBox { Text = "Export versions" };
        private readonly CheckBox _exportSecurity = new CheckBox { Text = "Export security" };
        private readonly CheckBox _exportCategories = new CheckBox { Text = "Export categories and attributes" };
        private readonly TextBox _dbServerInstance = new TextBox();
        private readonly TextBox _dbDatabaseName = new TextBox();
        private readonly TextBox _dbUserName = new TextBox();
        private readonly TextBox _dbPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _dbSchema = new TextBox();
        private readonly Control[] _dbControls;
        private CustomOptions _options;

        public WizardPanelCustomOptionsAPI(object options)
        {
            AddRow("Server:", _server);
            AddRow("Port:", _port);
            AddRow("User name:", _userName);
            AddRow("Password:", _password);
            AddRow("LiveLink CGI URL:", _cgiUrl);
            AddRow(string.Empty, _useTunneling);
            AddRow("HTTP user name:", _httpUserName);
            AddRow("HTTP password:", _httpPassword);
            AddRow(string.Empty, _exportVersions);
            AddRow(string.Empty, _exportSecurity);
            AddRow(string.Empty, _exportCategories);
            _dbControls = new Control[]
            {
                AddRow("Database server:", _dbServerInstance), _dbServerInstance,
                AddRow("Database name:", _dbDatabaseName), _dbDatabaseName,
                AddRow("Database user:", _dbUserName), _dbUserName,
                AddRow("Database password:", _dbPassword), _dbPassword,
                AddRow("Database schema:", _dbSchema), _dbSchema
            };
            Controls.Add(_layout);
            SetExportParams(options as CustomOptions ?? new CustomOptions { WebPort = 2099 });
        }

        private Label AddRow(string caption, Control control)
        {
            var label = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left };
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _layout.Controls.Add(label);
            _layout.Controls.Add(control);
            return label;
        }

        /// <summary>
        /// Hides the database fields (the exporter calls it when LiveLinkUseDB is off).
        /// </summary>
        public void HideDbControls()
        {
            foreach (Control control in _dbControls)
            {
                control.Visible = false;
            }
        }

        public override void Start()
        {
        }

        public override bool IsValid()
        {
            return true;
        }

        public override object GetExportParams()
        {
            _options.WebServer = _server.Text.Trim();
            _options.WebPort = (int)_port.Value;
            _options.WebUsername = _userName.Text;
            _options.WebPassword = _password.Text;
            _options.WebFullCGIUrl = _cgiUrl.Text.Trim();
            _options.UseHTTPTunneling = _useTunneling.Checked;
            _options.HTTPUsername = _httpUserName.Text;
            _options.HTTPPassword = _httpPassword.Text;
            _options.ExportVersions = _exportVersions.Checked;
            _options.ExportSecurity = _exportSecurity.Checked;
            _options.ExportCategories = _exportCategories.Checked;
            _options.DBServerInstance = _dbServerInstance.Text;
            _options.DBDatabaseName = _dbDatabaseName.Text;
            _options.DBUsername = _dbUserName.Text;
            _options.DBPassword = _dbPassword.Text;
            _options.DBSchema = _dbSchema.Text;
            return _options;
        }

        public override void SetExportParams(object options)
        {
            // No options (the exporter has none yet) leave the page as it is, as the other exporters' pages do.
            if (!(options is CustomOptions))
                return;
            _options = (CustomOptions)options;
            _server.Text = _options.WebServer ?? string.Empty;
            _port.Value = Math.Max(_port.Minimum, Math.Min(_port.Maximum, _options.WebPort));
            _userName.Text = _options.WebUsername ?? string.Empty;
            _password.Text = _options.WebPassword ?? string.Empty;
            _cgiUrl.Text = _options.WebFullCGIUrl ?? string.Empty;
            _useTunneling.Checked = _options.UseHTTPTunneling;
            _httpUserName.Text = _options.HTTPUsername ?? string.Empty;
            _httpPassword.Text = _options.HTTPPassword ?? string.Empty;
            _exportVersions.Checked = _options.ExportVersions;
            _exportSecurity.Checked = _options.ExportSecurity;
            _exportCategories.Checked = _options.ExportCategories;
            _dbServerInstance.Text = _options.DBServerInstance ?? string.Empty;
            _dbDatabaseName.Text = _options.DBDatabaseName ?? string.Empty;
            _dbUserName.Text = _options.DBUsername ?? string.Empty;
            _dbPassword.Text = _options.DBPassword ?? string.Empty;
            _dbSchema.Text = _options.DBSchema ?? string.Empty;
        }
    }
}
