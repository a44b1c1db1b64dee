/*
 * Shows a dialog that polls an IProgressStatusIndicator on a timer and copies its Status and
 * Progress into a label and a progress bar. The Cancel button asks for confirmation and then calls
 * SignalStop on the indicator.
 */
using System;
using System.Windows.Forms;

namespace Talnelio.Common
{
	public partial class ProgressStatusForm : Form
	{
		private readonly IProgressStatusIndicator mysi;
		private string oldStatus;
		/// <summary>
		/// The starting value of -1 makes sure that a first reading of 0 still updates the bar.
		/// </summary>
		private double oldProgress = -1d;

		public ProgressStatusForm(Form owner, IProgressStatusIndicator psi, string title, string staticText)
		{
			if (psi == null)
			{
				throw new ArgumentNullException("ODuDOCCCDOOAACODACODCDDCAAODAODD");
			}
			mysi = psi;
			InitializeComponent();
			if (owner != null)
			{
				Owner = owner;
			}
			if (!string.IsNullOrEmpty(title))
			{
				Text = title;
			}
			if (! string.IsNullOrEmpty(staticText))
			{
				uxStaticText.Text = staticText;
			}
			else
			{
				uxStaticText.Text = (string.Empty);
			}
			uxStatusText.Text = (string.Empty);
		}

		private void uxOnProgressUpdateTimer(object sender, EventArgs e)
		{
			string status = mysi.Status;
			// The label and the bar are only written when their values change, so timer ticks
			// without progress cause no redraw.
			if (status != oldStatus)
			{
				uxStatusText.Text = status;
				oldStatus = status;
			}
			double progress = mysi.Progress;
			if (progress == oldProgress)
			{
				return;
			}
			// The bar's Maximum is 1000, so progress is expected in the range 0..1. For example,
			// 0.25 becomes 250.
			uxProgressBar.Value = (int)(progress * 1000);
			oldProgress = progress;
		}

		private void uxCancelOperation(object sender, EventArgs e)
		{
			if (System.Windows.Forms.MessageBox.Show(this, ("acDACDAODAdOCDOOODu"), ("KAODu"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
			{
				return;
			}
			mysi.SignalStop();
		}
	}
}
