/*
 * A modal dialog that collects a server address, a connect-as choice and, for SPS2003 stores, farm
 * and administration settings, then writes them to the reader's info store and to remembered
 * options. The constructor fills the boxes from the store's NetworkConfiguration wrapper, or from
 * the options when there is no wrapper, and UpdateControls then sets which boxes are enabled and
 * loads the advanced fields. buttonOK_Click only validates the input. ConnectToSPSForm_Closing
 * does the saving through UpdateNetworkConfiguration unless the result is Cancel. Every wrapper
 * access casts InfoStore to SPS2003InfoStore, so the store must be of that class.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.ServiceClientManager;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003
{
	public class ChangeCredentialsForm : Form
	{
		private Button buttonOK;
		private Button buttonCancel;
		private TabPage tabPageAdvanced;
		private Label labelSQL;
		private TextBox textBoxAdminSitePort;
		private Label label4;
		private TextBox textBoxAdminSiteUrl;
		private Label labelAdmin;
		private TextBox textBoxSpsServerFqn;
		private Label labelFQN;
		private GroupBox groupBoxFarm;
		private RadioButton radioButtonMediumFarm;
		private RadioButton radioButtonSmallFarm;
		private RadioButton radioButtonSingleServer;
		private TabControl tabControl1;
		private GroupBox groupBoxConnectAs;
		private Label labelPassword;
		private TextBox textBoxPassword;
		private TextBox textBoxUserName;
		private RadioButton radioButtonOtherUser;
		private RadioButton radioButtonCurrentUser;
		private TextBox textBoxServerAddress;
		private TabPage tabPageGeneral;
		private Label labelServerAddress;
		private TextBox textBoxConfigDBSQLServerInstance;
		private Timer timer1;
		private IContainer components;
		/// <summary>
		/// Captured once in the constructor; UpdateControls loads the advanced fields only when
		/// this is SPS2003.
		/// </summary>
		private readonly InfoStoreType _infoStoretype;
		private readonly IReader _reader;

		public ChangeCredentialsForm(IReader reader, SPS2003InfoStoreVisualManager manager)
		{
			// This constructor dereferences the reader several times, so a null reader is rejected
			// straight away.
			if (reader == null) throw new NullReferenceException("reader");
			_reader = reader;

			// _reader must be assigned before this call, because InitializeComponent reads the
			// store title to build the window caption.
			InitializeComponent();

			_infoStoretype = reader.InfoStore.InfoStoreType;
			if (_infoStoretype != InfoStoreType.SPS2003)
			{
				// The advanced settings only apply to single-server stores, so the tab is removed
				// for every other type.
				tabControl1.TabPages.Remove(tabPageAdvanced);
			}

			this.groupBoxFarm.Text = string.Format("Select {0} farm", _reader.InfoStore.Title);
			if (manager != null)
				this.Owner = manager.VisualContainer as Form;

			// The cast assumes every reader passed here has an SPS2003InfoStore. A null wrapper
			// falls back to the remembered options.
			SPS2003NetworkConfigurationWrapper wrapper = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
			if (wrapper != null)
			{
				this.textBoxServerAddress.Text = wrapper.SPSServerDomainName;
			}
			else if (_reader.InfoStore.Location == InfoStoreLocation.Source)
			{
				this.textBoxServerAddress.Text = Talnelio.Common.Options.OptionSPS2003_SourceServerAddress;
			}
			else
			{
				this.textBoxServerAddress.Text = Talnelio.Common.Options.OptionSPS2003_TargetServerAddress;
			}

			// A stored credential with a non-blank user name is shown joined with its domain.
			// Otherwise the name comes from the remembered option for this store's location, and
			// the password box stays empty.
			if (wrapper != null && wrapper.GlobalCredentials.UserName.Trim() != "")
			{
				string domain = wrapper.GlobalCredentials.Domain;

				if (_reader.InfoStore.InfoStoreType == InfoStoreType.O365ExchangeOnline)
				{
					if (domain.Trim().Length > 0)
					{
						// This builds "user@domain" from the stored pair, with any trailing
						// backslash removed first. For example, user "jo" with domain "corp\"
						// gives "jo@corp".
						domain = "@" + domain.TrimEnd(StringSplits.BackSlash);
					}
					this.textBoxUserName.Text = wrapper.GlobalCredentials.UserName + domain;
				}
				else
				{
					if (domain.Trim().Length > 0)
					{
						// Trailing backslashes are reduced to exactly one, so domain "corp\\" with
						// user "jo" shows as "corp\jo".
						domain = domain.TrimEnd(StringSplits.BackSlash) + @"\";
					}
					this.textBoxUserName.Text = domain + wrapper.GlobalCredentials.UserName;
				}
				this.textBoxPassword.Text = wrapper.GlobalCredentials.Password;
			}
			else
			{
				if (_reader.InfoStore.Location == InfoStoreLocation.Source)
					this.textBoxUserName.Text = Talnelio.Common.Options.OptionSPS2003_SourceUsername;
				else
					this.textBoxUserName.Text = Talnelio.Common.Options.OptionSPS2003_TargetUsername;
			}
			// A remembered or stored user name selects the other-user option. That raises
			// CheckedChanged, which runs UpdateControls before the explicit call below.
			if (this.textBoxUserName.Text.Length > 0)
			{
				this.radioButtonOtherUser.Checked = true;
			}

			if (_reader.InfoStore.InfoStoreType == InfoStoreType.O365ExchangeOnline
				|| _reader.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
			{
				// These store types cannot use the Windows logon user, so the other-user option
				// has to stay selected.
				this.radioButtonOtherUser.Checked = true;
				this.radioButtonCurrentUser.Enabled = false;
			}

			UpdateControls();

			if (LicenseHelper.IsRemoteEvalVersion)
			{
				MessageBoxManager.Instance.Show(this, "EvalVersion");
				// This overwrites the address loaded above. The timer keeps both server boxes
				// disabled for as long as the form is shown.
				textBoxServerAddress.Text = System.Environment.MachineName;
			}
		}

		/// <summary>
		/// Builds the controls. The two server boxes share OnServerAddressTextChanged, and both
		/// user radio buttons share radioButtonOtherUser_CheckedChanged. timer1 starts enabled and
		/// is owned by components, so it ticks until Dispose.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeCredentialsForm));
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.tabPageAdvanced = new TabPage();
			this.textBoxConfigDBSQLServerInstance = new TextBox();
			this.labelSQL = new Label();
			this.textBoxAdminSitePort = new TextBox();
			this.label4 = new Label();
			this.textBoxAdminSiteUrl = new TextBox();
			this.labelAdmin = new Label();
			this.textBoxSpsServerFqn = new TextBox();
			this.labelFQN = new Label();
			this.groupBoxFarm = new GroupBox();
			this.radioButtonMediumFarm = new RadioButton();
			this.radioButtonSmallFarm = new RadioButton();
			this.radioButtonSingleServer = new RadioButton();
			this.tabControl1 = new TabControl();
			this.tabPageGeneral = new TabPage();
			this.groupBoxConnectAs = new GroupBox();
			this.labelPassword = new Label();
			this.textBoxPassword = new TextBox();
			this.textBoxUserName = new TextBox();
			this.radioButtonOtherUser = new RadioButton();
			this.radioButtonCurrentUser = new RadioButton();
			this.labelServerAddress = new Label();
			this.textBoxServerAddress = new TextBox();
			this.timer1 = new Timer(this.components);
			this.tabPageAdvanced.SuspendLayout();
			this.groupBoxFarm.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPageGeneral.SuspendLayout();
			this.groupBoxConnectAs.SuspendLayout();
			this.SuspendLayout();
			this.buttonOK.Anchor = AnchorStyles.Bottom;
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.FlatStyle = FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(85, 246);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(88, 24);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.Anchor = AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.FlatStyle = FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(189, 246);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(88, 24);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.tabPageAdvanced.Controls.Add((Control)this.textBoxConfigDBSQLServerInstance);
			this.tabPageAdvanced.Controls.Add((Control)this.labelSQL);
			this.tabPageAdvanced.Controls.Add((Control)this.textBoxAdminSitePort);
			this.tabPageAdvanced.Controls.Add((Control)this.label4);
			this.tabPageAdvanced.Controls.Add((Control)this.textBoxAdminSiteUrl);
			this.tabPageAdvanced.Controls.Add((Control)this.labelAdmin);
			this.tabPageAdvanced.Controls.Add((Control)this.textBoxSpsServerFqn);
			this.tabPageAdvanced.Controls.Add((Control)this.labelFQN);
			this.tabPageAdvanced.Controls.Add((Control)this.groupBoxFarm);
			this.tabPageAdvanced.Location = new System.Drawing.Point(4, 22);
			this.tabPageAdvanced.Name = "tabPageAdvanced";
			this.tabPageAdvanced.Size = new System.Drawing.Size(333, 196);
			this.tabPageAdvanced.TabIndex = 1;
			this.tabPageAdvanced.Text = "Advanced Settings";
			this.textBoxConfigDBSQLServerInstance.Location = new System.Drawing.Point(157, 166);
			this.textBoxConfigDBSQLServerInstance.Name = "textBoxConfigDBSQLServerInstance";
			this.textBoxConfigDBSQLServerInstance.Size = new System.Drawing.Size(168, 20);
			this.textBoxConfigDBSQLServerInstance.TabIndex = 7;
			this.labelSQL.AutoSize = true;
			this.labelSQL.Location = new System.Drawing.Point(11, 169);
			this.labelSQL.Name = "labelSQL";
			this.labelSQL.Size = new System.Drawing.Size(109, 13);
			this.labelSQL.TabIndex = 6;
			this.labelSQL.Text = "SQL Server &Instance:";
			this.textBoxAdminSitePort.Location = new System.Drawing.Point(277, 114);
			this.textBoxAdminSitePort.Name = "textBoxAdminSitePort";
			this.textBoxAdminSitePort.Size = new System.Drawing.Size(48, 20);
			this.textBoxAdminSitePort.TabIndex = 5;
			this.label4.Location = new System.Drawing.Point(263, 117);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(8, 16);
			this.label4.TabIndex = 16;
			this.label4.Text = ":";
			this.textBoxAdminSiteUrl.Location = new System.Drawing.Point(157, 140);
			this.textBoxAdminSiteUrl.Name = "textBoxAdminSiteUrl";
			this.textBoxAdminSiteUrl.Size = new System.Drawing.Size(168, 20);
			this.textBoxAdminSiteUrl.TabIndex = 4;
			this.labelAdmin.AutoSize = true;
			this.labelAdmin.Location = new System.Drawing.Point(11, 117);
			this.labelAdmin.Name = "labelAdmin";
			this.labelAdmin.Size = new System.Drawing.Size(139, 13);
			this.labelAdmin.TabIndex = 3;
			this.labelAdmin.Text = "&Administration Site and Port:";
			this.textBoxSpsServerFqn.Location = new System.Drawing.Point(157, 114);
			this.textBoxSpsServerFqn.Name = "textBoxSpsServerFqn";
			this.textBoxSpsServerFqn.Size = new System.Drawing.Size(100, 20);
			this.textBoxSpsServerFqn.TabIndex = 2;
			this.textBoxSpsServerFqn.TextChanged += new EventHandler(this.OnServerAddressTextChanged);
			this.labelFQN.AutoSize = true;
			this.labelFQN.Location = new System.Drawing.Point(11, 143);
			this.labelFQN.Name = "labelFQN";
			this.labelFQN.Size = new System.Drawing.Size(140, 13);
			this.labelFQN.TabIndex = 1;
			this.labelFQN.Text = "Server Fully &Qualified Name:";
			this.groupBoxFarm.Controls.Add((Control)this.radioButtonMediumFarm);
			this.groupBoxFarm.Controls.Add((Control)this.radioButtonSmallFarm);
			this.groupBoxFarm.Controls.Add((Control)this.radioButtonSingleServer);
			this.groupBoxFarm.Location = new System.Drawing.Point(8, 8);
			this.groupBoxFarm.Margin = new System.Windows.Forms.Padding(8, 8, 3, 3);
			this.groupBoxFarm.Name = "groupBoxFarm";
			this.groupBoxFarm.Size = new System.Drawing.Size(317, 93);
			this.groupBoxFarm.TabIndex = 0;
			this.groupBoxFarm.TabStop = false;
			this.groupBoxFarm.Text = "Select SharePoint 2003 farm";
			this.radioButtonMediumFarm.AutoSize = true;
			this.radioButtonMediumFarm.FlatStyle = FlatStyle.System;
			this.radioButtonMediumFarm.Location = new System.Drawing.Point(6, 67);
			this.radioButtonMediumFarm.Name = "radioButtonMediumFarm";
			this.radioButtonMediumFarm.Size = new System.Drawing.Size(129, 18);
			this.radioButtonMediumFarm.TabIndex = 2;
			this.radioButtonMediumFarm.Text = "&Medium / Large farm";
			this.radioButtonSmallFarm.AutoSize = true;
			this.radioButtonSmallFarm.FlatStyle = FlatStyle.System;
			this.radioButtonSmallFarm.Location = new System.Drawing.Point(6, 43);
			this.radioButtonSmallFarm.Name = "radioButtonSmallFarm";
			this.radioButtonSmallFarm.Size = new System.Drawing.Size(79, 18);
			this.radioButtonSmallFarm.TabIndex = 1;
			this.radioButtonSmallFarm.Text = "Small &farm";
			this.radioButtonSingleServer.AutoSize = true;
			this.radioButtonSingleServer.Checked = true;
			this.radioButtonSingleServer.FlatStyle = FlatStyle.System;
			this.radioButtonSingleServer.Location = new System.Drawing.Point(6, 19);
			this.radioButtonSingleServer.Name = "radioButtonSingleServer";
			this.radioButtonSingleServer.Size = new System.Drawing.Size(92, 18);
			this.radioButtonSingleServer.TabIndex = 0;
			this.radioButtonSingleServer.TabStop = true;
			this.radioButtonSingleServer.Text = "&Single server";
			this.tabControl1.Controls.Add((Control)this.tabPageGeneral);
			this.tabControl1.Controls.Add((Control)this.tabPageAdvanced);
			this.tabControl1.ItemSize = new System.Drawing.Size(52, 18);
			this.tabControl1.Location = new System.Drawing.Point(12, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.Padding = new System.Drawing.Point(3, 3);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(341, 222);
			this.tabControl1.TabIndex = 10;
			this.tabPageGeneral.Controls.Add((Control)this.groupBoxConnectAs);
			this.tabPageGeneral.Controls.Add((Control)this.labelServerAddress);
			this.tabPageGeneral.Controls.Add((Control)this.textBoxServerAddress);
			this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
			this.tabPageGeneral.Name = "tabPageGeneral";
			this.tabPageGeneral.Size = new System.Drawing.Size(333, 196);
			this.tabPageGeneral.TabIndex = 0;
			this.tabPageGeneral.Text = "General";
			this.groupBoxConnectAs.Anchor = AnchorStyles.None;
			this.groupBoxConnectAs.Controls.Add((Control)this.labelPassword);
			this.groupBoxConnectAs.Controls.Add((Control)this.textBoxPassword);
			this.groupBoxConnectAs.Controls.Add((Control)this.textBoxUserName);
			this.groupBoxConnectAs.Controls.Add((Control)this.radioButtonOtherUser);
			this.groupBoxConnectAs.Controls.Add((Control)this.radioButtonCurrentUser);
			this.groupBoxConnectAs.FlatStyle = FlatStyle.System;
			this.groupBoxConnectAs.Location = new System.Drawing.Point(6, 32);
			this.groupBoxConnectAs.Name = "groupBoxConnectAs";
			this.groupBoxConnectAs.Size = new System.Drawing.Size(324, 98);
			this.groupBoxConnectAs.TabIndex = 2;
			this.groupBoxConnectAs.TabStop = false;
			this.groupBoxConnectAs.Text = "Connect &As:";
			this.labelPassword.AutoSize = true;
			this.labelPassword.FlatStyle = FlatStyle.System;
			this.labelPassword.Location = new System.Drawing.Point(23, 71);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(56, 13);
			this.labelPassword.TabIndex = 6;
			this.labelPassword.Text = "Password:";
			this.textBoxPassword.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textBoxPassword.Enabled = false;
			this.textBoxPassword.Location = new System.Drawing.Point(138, 68);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(180, 20);
			this.textBoxPassword.TabIndex = 3;
			this.textBoxUserName.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textBoxUserName.Enabled = false;
			this.textBoxUserName.Location = new System.Drawing.Point(138, 41);
			this.textBoxUserName.Name = "textBoxUserName";
			this.textBoxUserName.Size = new System.Drawing.Size(180, 20);
			this.textBoxUserName.TabIndex = 2;
			this.radioButtonOtherUser.AutoSize = true;
			this.radioButtonOtherUser.FlatStyle = FlatStyle.System;
			this.radioButtonOtherUser.Location = new System.Drawing.Point(6, 43);
			this.radioButtonOtherUser.Name = "radioButtonOtherUser";
			this.radioButtonOtherUser.Size = new System.Drawing.Size(126, 18);
			this.radioButtonOtherUser.TabIndex = 1;
			this.radioButtonOtherUser.Text = "Different &user name:";
			this.radioButtonOtherUser.CheckedChanged += new EventHandler(this.radioButtonOtherUser_CheckedChanged);
			this.radioButtonCurrentUser.AutoSize = true;
			this.radioButtonCurrentUser.Checked = true;
			this.radioButtonCurrentUser.FlatStyle = FlatStyle.System;
			this.radioButtonCurrentUser.Location = new System.Drawing.Point(6, 19);
			this.radioButtonCurrentUser.Name = "radioButtonCurrentUser";
			this.radioButtonCurrentUser.Size = new System.Drawing.Size(127, 18);
			this.radioButtonCurrentUser.TabIndex = 0;
			this.radioButtonCurrentUser.TabStop = true;
			this.radioButtonCurrentUser.Text = "Windows &logon user";
			this.radioButtonCurrentUser.CheckedChanged += new EventHandler(this.radioButtonOtherUser_CheckedChanged);
			this.labelServerAddress.AutoSize = true;
			this.labelServerAddress.FlatStyle = FlatStyle.System;
			this.labelServerAddress.Location = new System.Drawing.Point(9, 9);
			this.labelServerAddress.Name = "labelServerAddress";
			this.labelServerAddress.Size = new System.Drawing.Size(82, 13);
			this.labelServerAddress.TabIndex = 0;
			this.labelServerAddress.Text = "Server A&ddress:";
			this.textBoxServerAddress.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textBoxServerAddress.Location = new System.Drawing.Point(97, 6);
			this.textBoxServerAddress.Name = "textBoxServerAddress";
			this.textBoxServerAddress.Size = new System.Drawing.Size(227, 20);
			this.textBoxServerAddress.TabIndex = 1;
			this.textBoxServerAddress.Enabled = true;
			this.textBoxServerAddress.TextChanged += new EventHandler(this.OnServerAddressTextChanged);
			this.timer1.Enabled = true;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(362, 278);
			this.Controls.Add((Control)this.tabControl1);
			this.Controls.Add((Control)this.buttonOK);
			this.Controls.Add((Control)this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeCredentialsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = string.Format("Change {0} Login Details", _reader.InfoStore.Title);
			this.Closing += new CancelEventHandler(this.ConnectToSPSForm_Closing);
			this.tabPageAdvanced.ResumeLayout(false);
			this.tabPageAdvanced.PerformLayout();
			this.groupBoxFarm.ResumeLayout(false);
			this.groupBoxFarm.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPageGeneral.ResumeLayout(false);
			this.tabPageGeneral.PerformLayout();
			this.groupBoxConnectAs.ResumeLayout(false);
			this.groupBoxConnectAs.PerformLayout();
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			// components owns timer1, so disposing it here also stops the tick that disables the
			// server boxes.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Checks run in order: server address, then user name and password for the other-user
			// option, then the domain. The first failure shows its message and returns.
			if (string.IsNullOrEmpty(ServerAddress))
			{
				if (_reader.InfoStore.InfoStoreType ==  InfoStoreType.SPS2003)
					MessageBoxManager.Instance.Show(this, "Connection.ProvideSiteCollection");
				else
					MessageBoxManager.Instance.Show(this, "Connection.ProvideServer");
				// Resetting DialogResult to None keeps the form open even though buttonOK has
				// DialogResult.OK.
				this.DialogResult = DialogResult.None;
				return;
			}
			if (radioButtonOtherUser.Checked)
			{
				// UserName and Password return null unless the other-user option is checked, so
				// this check only means something inside this branch.
				if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
				{
					MessageBoxManager.Instance.Show(this, "Connection.ProvideCredentials");
					this.DialogResult = DialogResult.None;
					return;
				}
				// A name without a domain is refused here, so the credential saved on close always
				// carries a domain.
				if (string.IsNullOrEmpty(UserImpersonation.CreateCredential(UserName, Password).Domain))
				{
					MessageBoxManager.Instance.Show(this, "Connection.CredentialsNoDomain");
					this.DialogResult = DialogResult.None;
					return;
				}
			}
			Close();
		}

		private void radioButtonOtherUser_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// Copies the dialog's fields into the store's wrapper and does nothing when there is no
		/// wrapper. It is called only from the Closing handler, so nothing is written while the
		/// dialog is being edited.
		/// </summary>
		private void UpdateNetworkConfiguration()
		{
			SPS2003NetworkConfigurationWrapper wrapper = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
			if (wrapper == null)
			{
				return;
			}
			wrapper.SPS2003ClusterAddress = textBoxSpsServerFqn.Text.Trim();
			// With the logon user selected, both values passed here are null.
			wrapper.SetGlobalCredentials(this.UserName, this.Password);
			if (textBoxAdminSiteUrl.Text.Trim().Length > 0)
			{
				string port = textBoxAdminSitePort.Text.Trim();
				string url = textBoxAdminSiteUrl.Text.Trim();
				if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				{
					url = "http://" + url;
				}
				wrapper.CentralAdminWebSite = url + (port.Length > 0 ? ":" + port : "");
			}
			else
			{
				wrapper.CentralAdminWebSite = null;
			}
			// An empty SQL instance box keeps the stored value rather than clearing it.
			if (!string.IsNullOrEmpty(textBoxConfigDBSQLServerInstance.Text))
			{
				wrapper.ConfigDBSQLServerInstance = textBoxConfigDBSQLServerInstance.Text.Trim();
			}
			if (this.radioButtonSingleServer.Checked)
			{
				wrapper.SPS2003FarmType = FarmType.SingleComputer;
				return;
			}
			if (this.radioButtonSmallFarm.Checked)
			{
				wrapper.SPS2003FarmType = FarmType.SmallFarm;
				return;
			}
			// When neither of the first two options is checked, the farm type falls back to medium
			// or large.
			wrapper.SPS2003FarmType = FarmType.MediumLargeFarm;
		}

		/// <summary>
		/// Runs from the constructor and on every CheckedChanged of either user radio button. Each
		/// run reloads the advanced fields from the wrapper before setting the enabled state.
		/// </summary>
		private void UpdateControls()
		{
			// Every call returns to the General tab, including the ones raised by the user radio
			// buttons.
			this.tabControl1.SelectedIndex = 0;
			SPS2003NetworkConfigurationWrapper wrapper = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
			if (wrapper == null)
			{
				return;
			}
			if (_infoStoretype == InfoStoreType.SPS2003)
			{
				this.textBoxSpsServerFqn.Text = wrapper.SPS2003ClusterAddress;
				if (Talnelio.Common.NetworkValidation.IsValidUrl(wrapper.CentralAdminWebSite))
				{
					Uri uri = new Uri(wrapper.CentralAdminWebSite);
					this.textBoxAdminSiteUrl.Text = uri.Host;
					this.textBoxAdminSitePort.Text = uri.Port.ToString();
				}
				this.textBoxConfigDBSQLServerInstance.Text = wrapper.ConfigDBSQLServerInstance;
				if (wrapper.SPS2003FarmType == FarmType.SingleComputer)
				{
					this.radioButtonSingleServer.Checked = true;
				}
				else
				{
					if (wrapper.SPS2003FarmType == FarmType.SmallFarm)
					{
						this.radioButtonSmallFarm.Checked = true;
					}
					else
					{
						this.radioButtonMediumFarm.Checked = true;
					}
				}
			}
			// The user name and password boxes are enabled only while the other-user option is
			// checked.
			this.textBoxUserName.Enabled = (this.textBoxPassword.Enabled = this.radioButtonOtherUser.Checked);
			if (this.radioButtonCurrentUser.Checked)
			{
				// Switching to the logon user clears the typed password but keeps the user name.
				this.textBoxPassword.Text = null;
				return;
			}
			// An empty name box is filled from the remembered option for this store's location.
			if (this.textBoxUserName.Text.Length == 0)
			{
				if (_reader.InfoStore.Location == InfoStoreLocation.Source)
				{
					this.textBoxUserName.Text = Talnelio.Common.Options.OptionSPS2003_SourceUsername;
					return;
				}
				this.textBoxUserName.Text = Talnelio.Common.Options.OptionSPS2003_TargetUsername;
			}
		}

		private void OnServerAddressTextChanged(object sender, EventArgs e)
		{
			// Both server boxes share this handler, so a change in either copies the text to the
			// other. Assigning the same text again does not raise TextChanged, so the two handlers
			// stop calling each other once the boxes match.
			this.textBoxServerAddress.Text = this.textBoxSpsServerFqn.Text = ((TextBox)sender).Text;
		}

		private void ConnectToSPSForm_Closing(object sender, CancelEventArgs e)
		{
			if (this.DialogResult == DialogResult.Cancel)
			{
				return;
			}
			// Closing runs for OK and for closing by other means too. Only an explicit Cancel
			// result skips saving, and any other close is turned into OK after the network
			// configuration is written.
			this.UpdateNetworkConfiguration();
			this.DialogResult = DialogResult.OK;
			// The server address and user name are remembered separately for source and target
			// stores, and the constructor and UpdateControls read them back the same way.
			if (_reader.InfoStore.Location == InfoStoreLocation.Source)
			{
				Talnelio.Common.Options.OptionSPS2003_SourceServerAddress = this.ServerAddress;
				if (this.radioButtonCurrentUser.Checked)
				{
					// An empty saved name means the next time this dialog opens, it starts on the
					// logon user.
					Talnelio.Common.Options.OptionSPS2003_SourceUsername = string.Empty;
					return;
				}
				// The typed text is saved as shown, before the backslash normalisation that
				// UserName applies.
				Talnelio.Common.Options.OptionSPS2003_SourceUsername = this.textBoxUserName.Text.Trim();
				return;
			}
			Talnelio.Common.Options.OptionSPS2003_TargetServerAddress = this.ServerAddress;
			if (this.radioButtonCurrentUser.Checked)
			{
				Talnelio.Common.Options.OptionSPS2003_TargetUsername = string.Empty;
				return;
			}
			Talnelio.Common.Options.OptionSPS2003_TargetUsername = this.textBoxUserName.Text.Trim();
		}

		/// <summary>
		/// Keeps the first backslash where it is and removes any others. For example, "corp\jo\x"
		/// has its first backslash at index 4, becomes "corpjox" with the backslashes removed, then
		/// "corp\jox" after one is put back at index 4. A leading backslash (index 0) leaves the
		/// text unchanged.
		/// </summary>
		public string UserName
		{
			get
			{
				string userName = this.textBoxUserName.Text.Trim();
				if (!string.IsNullOrEmpty(userName))
				{
					int pos = userName.IndexOf('\\');
					if (pos > 0)
					{
						userName = userName.Replace("\\", "").Insert(pos, "\\");
					}
				}

				// Returns null whenever the logon user is chosen, and the rest of the dialog
				// treats null as meaning no explicit credential.
				if (!this.radioButtonOtherUser.Checked)
				{
					return null;
				}
				
				return userName;
			}
		}

		/// <summary>
		/// Surrounding spaces are trimmed from the password as well. It is null when the logon user
		/// is chosen.
		/// </summary>
		public string Password
		{
			get
			{
				if (!this.radioButtonOtherUser.Checked)
				{
					return null;
				}
				return this.textBoxPassword.Text.Trim();
			}
		}

		/// <summary>
		/// Trimmed text of the General box. The Advanced server box is kept in sync with it by
		/// OnServerAddressTextChanged.
		/// </summary>
		public string ServerAddress
		{
			get
			{
				return this.textBoxServerAddress.Text.Trim();
			}
		}


		/// <summary>
		/// No interval is set, so the Windows Forms timer ticks at its default rate. In remote
		/// evaluation mode it keeps turning both server boxes off, even if other code enables them
		/// again.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			if (LicenseHelper.IsRemoteEvalVersion)
			{
				textBoxServerAddress.Enabled = false;
				textBoxSpsServerFqn.Enabled = false;
			}
		}
	}
}
