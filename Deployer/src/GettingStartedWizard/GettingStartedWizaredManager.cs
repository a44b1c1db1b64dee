using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.GettingStartedWizard
{
	/// <summary>
	/// Runs the Getting Started wizard: a window that walks a new user through the first steps
	/// (create or open a project, set the options, read the requirements) and starts the chosen
	/// step. Its check box is the "show at startup" option (Options.ShowGettingStartedWizard).
	/// </summary>
	public class GettingStartedWizaredManager
	{
		private Form _wizard;

		/// <summary>
		/// Shows the wizard and returns when it closes; a chosen step runs after that.
		/// </summary>
		public void RunWizard()
		{
			System.Func<bool> chosenStep = null;
			_wizard = new Form
			{
				Text = "Getting Started - " + Branding.ProductName,
				Icon = Branding.WindowsIcon,
				StartPosition = FormStartPosition.CenterParent,
				FormBorderStyle = FormBorderStyle.FixedDialog,
				MinimizeBox = false,
				MaximizeBox = false,
				ShowInTaskbar = false,
				AutoSize = true,
				AutoSizeMode = AutoSizeMode.GrowAndShrink
			};

			var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10), WrapContents = false };
			layout.Controls.Add(new Label { Text = "Welcome to " + Branding.FullProductName + ". Choose a step to begin:", AutoSize = true });
			AddStep(layout, "1. Create a new project (choose its source and target)", () => new StartNewProjectCommand().Execute(), s => chosenStep = s);
			AddStep(layout, "2. Open an existing project", () => new StartOpenProjectCommand().Execute(), s => chosenStep = s);
			AddStep(layout, "3. Review the options", () => new ShowOptionsFormCommand().Execute(), s => chosenStep = s);
			AddStep(layout, "4. Read the requirements", () => new ShowRequirementsCommand().Execute(), s => chosenStep = s);

			var showAtStartup = new CheckBox { Text = "Show this wizard at startup", AutoSize = true, Checked = Options.ShowGettingStartedWizard };
			layout.Controls.Add(showAtStartup);
			var closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
			layout.Controls.Add(closeButton);
			_wizard.CancelButton = closeButton;
			_wizard.Controls.Add(layout);

			_wizard.ShowDialog(MainForm.Instance);

			if (showAtStartup.Checked != Options.ShowGettingStartedWizard)
				Options.ShowGettingStartedWizard = showAtStartup.Checked;
			if (chosenStep != null)
				chosenStep();
		}

		private void AddStep(Control layout, string text, System.Func<bool> step, System.Action<System.Func<bool>> choose)
		{
			var link = new LinkLabel { Text = text, AutoSize = true, Margin = new Padding(3, 6, 3, 6) };
			link.LinkClicked += (sender, e) =>
			{
				choose(step);
				_wizard.Close();
			};
			layout.Controls.Add(link);
		}

		/// <summary>
		/// Releases the wizard's window.
		/// </summary>
		public void Terminate()
		{
			if (_wizard != null)
			{
				_wizard.Dispose();
				_wizard = null;
			}
		}
	}
}
