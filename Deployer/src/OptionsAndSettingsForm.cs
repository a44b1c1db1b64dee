using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.DE2.OptionPanels;

namespace Talnelio.DE2
{
	/// <summary>
	/// The Tools > Options dialog: one page per option panel, chosen from the list on the left.
	/// OK saves every page and closes only when all of them saved; Reset puts the shown page back
	/// to its defaults; Cancel leaves the stored options as they were.
	/// </summary>
	public class OptionsAndSettingsForm : Form
	{
		private readonly ListBox _pageList;
		private readonly Panel _pageHost;
		private readonly List<KeyValuePair<string, Control>> _pages = new List<KeyValuePair<string, Control>>();

		public OptionsAndSettingsForm()
		{
			Text = "Options";
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(860, 600);

			_pageList = new ListBox { Dock = DockStyle.Left, Width = 170, IntegralHeight = false };
			_pageHost = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 36 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var okButton = new Button { Text = "OK" };
			var resetButton = new Button { Text = "Reset" };
			okButton.Click += OnOkClick;
			resetButton.Click += OnResetClick;
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			buttons.Controls.Add(resetButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;

			Controls.Add(_pageHost);
			Controls.Add(_pageList);
			Controls.Add(buttons);

			AddPage("General", new GeneralPanel());
			AddPage("Reading", new ReadingPanel());
			AddPage("Deployment", new DeploymentPanel());
			AddPage("Delta", new DeltaPanel());
			AddPage("Mappings", new MappingsPanel());
			AddPage("Security", new SecurityPanel());
			AddPage("Active Directory", new ActiveDirectoryPanel());
			AddPage("Membership Provider", new MemberShipProvider());
			AddPage("Rule Engine", new RuleEnginePanel());
			AddPage("Auto Fixes", new AutoFixesPanel());
			AddPage("Link Registration", new LinkRegistrationPanel());
			AddPage("Migration API", new MigrationAPIPanel());
			AddPage("Auto Retry and Pause", new AutoRetryAndPausePanel());
			AddPage("Connectivity", new ConnectivityPanel());
			AddPage("Notification", new NotificationPanel());
			AddPage("Logging", new LoggingPanel());
			AddPage("Others", new OthersPanel());

			_pageList.SelectedIndexChanged += (sender, e) => ShowPage(_pageList.SelectedIndex);
			_pageList.SelectedIndex = 0;
		}

		private void AddPage(string title, Control panel)
		{
			_pages.Add(new KeyValuePair<string, Control>(title, panel));
			_pageList.Items.Add(title);
		}

		private void ShowPage(int index)
		{
			if (index < 0 || index >= _pages.Count)
				return;
			_pageHost.Controls.Clear();
			Control panel = _pages[index].Value;
			panel.Location = new Point(0, 0);
			_pageHost.Controls.Add(panel);
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// A page that does not save (its own check failed) is shown, and the dialog stays open.
			for (int i = 0; i < _pages.Count; i++)
			{
				var optionPanel = _pages[i].Value as IOptionPanel;
				if (optionPanel != null && !optionPanel.SaveSettings())
				{
					_pageList.SelectedIndex = i;
					return;
				}
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		private void OnResetClick(object sender, EventArgs e)
		{
			int index = _pageList.SelectedIndex;
			if (index < 0)
				return;
			var optionPanel = _pages[index].Value as IOptionPanel;
			if (optionPanel != null)
				optionPanel.ResetSettings();
		}
	}
}
