using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Modal progress window for work running on another thread: the worker calls StartProgress,
	/// UpdateProgress and FinishProgress (marshalled to the window's thread) and closes it with
	/// PerformOkButtonClick; Cancel raises Canceled so the owner can stop the worker.
	/// </summary>
	public class ProgressForm : Form
	{
		private readonly Label _labelAction;
		private readonly Label _labelItem;
		private readonly ProgressBar _progressBar;
		private readonly Button _buttonOk;
		private readonly Button _buttonCancel;
		private bool _closeWhenShown;

		public event EventHandler Canceled;

		public ProgressForm()
		{
			Text = "Progress";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 130);

			_labelAction = new Label { Location = new Point(12, 12), Size = new Size(396, 18) };
			_labelItem = new Label { Location = new Point(12, 34), Size = new Size(396, 18), AutoEllipsis = true };
			_progressBar = new ProgressBar { Location = new Point(12, 58), Size = new Size(396, 20), Minimum = 0 };
			_buttonOk = new Button { Text = "OK", Location = new Point(252, 94), Size = new Size(75, 23), Enabled = false, DialogResult = DialogResult.OK };
			_buttonCancel = new Button { Text = "Cancel", Location = new Point(333, 94), Size = new Size(75, 23) };
			_buttonCancel.Click += OnCancelClick;
			Controls.AddRange(new Control[] { _labelAction, _labelItem, _progressBar, _buttonOk, _buttonCancel });
			AcceptButton = _buttonOk;
		}

		public void StartProgress(string action, int total)
		{
			RunOnUi(() =>
			{
				_labelAction.Text = action;
				_labelItem.Text = "";
				_progressBar.Maximum = Math.Max(total, 0);
				_progressBar.Value = 0;
			});
		}

		public void UpdateProgress(string itemName, int done)
		{
			RunOnUi(() =>
			{
				_labelItem.Text = itemName;
				_progressBar.Value = Math.Max(_progressBar.Minimum, Math.Min(done, _progressBar.Maximum));
			});
		}

		public void FinishProgress()
		{
			RunOnUi(() =>
			{
				_progressBar.Value = _progressBar.Maximum;
				_labelItem.Text = "Finished";
				_buttonOk.Enabled = true;
				_buttonCancel.Enabled = false;
			});
		}

		public void PerformOkButtonClick()
		{
			RunOnUi(() =>
			{
				if (Visible)
					_buttonOk.PerformClick();
				else
					_closeWhenShown = true;
			});
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (_closeWhenShown)
				_buttonOk.PerformClick();
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			_buttonCancel.Enabled = false;
			EventHandler handler = Canceled;
			if (handler != null)
				handler(this, EventArgs.Empty);
			DialogResult = DialogResult.Cancel;
		}

		private void RunOnUi(Action action)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
				Invoke(action);
			else
				action();
		}
	}
}
