/*
 * Small fixed-size progress window for one migration run. It is driven by the presenter passed to
 * its constructor, which it calls back on cancel and on close. The presenter pushes the project
 * name, status text and progress through the public methods. Each of those methods re-invokes
 * itself on the UI thread when called from another thread. A one-second timer redraws the elapsed
 * time and, once progress is above zero, an estimated time left. Minimizing hides the window
 * behind a tray icon, and double-clicking the icon restores it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.MiniDeployer
{
	public class MiniDeployer : Form, IMiniDeployer
	{
		#region Construction and Destruction

		public MiniDeployer(MiniDeployerPresenter presenter)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
			notifyIcon1.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
			// Elapsed time and the time-left estimate are measured from form construction, not
			// from when the window first appears.
			_startTime = DateTime.Now;
			_presenter = presenter;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		private IContainer components;
		private Button buttonCancel;
		private Label labelProject;
		private ProgressBar progressBar;
		private GroupBox groupBox1;
		private Label labelPercentage;
		private Label labelStatus;
		private TableLayoutPanel tableLayoutPanel1;
		private NotifyIcon notifyIcon1;
		private Button buttonBackground;
		private GroupBox groupBox2;
		private TableLayoutPanel tableLayoutPanel2;
		private Label labelTimeLeftText;
		private Label labelTimeElapsed;
		private Label labelTimeLeft;
		private Label labelTimeElapsedText;
		private Timer timer1;

		private void InitializeComponent()
		{
			components = new Container();
			buttonCancel = new Button();
			labelProject = new Label();
			progressBar = new ProgressBar();
			groupBox1 = new GroupBox();
			tableLayoutPanel1 = new TableLayoutPanel();
			labelPercentage = new Label();
			labelStatus = new Label();
			notifyIcon1 = new NotifyIcon(components);
			buttonBackground = new Button();
			groupBox2 = new GroupBox();
			tableLayoutPanel2 = new TableLayoutPanel();
			labelTimeElapsedText = new Label();
			labelTimeElapsed = new Label();
			labelTimeLeft = new Label();
			labelTimeLeftText = new Label();
			timer1 = new Timer(components);
			groupBox1.SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			groupBox2.SuspendLayout();
			tableLayoutPanel2.SuspendLayout();
			SuspendLayout();
			//
			// buttonCancel
			//
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(12, 172);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(137, 23);
			buttonCancel.TabIndex = 2;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += buttonCancel_Click;
			//
			// labelProject
			//
			labelProject.Anchor = AnchorStyles.Left;
			tableLayoutPanel1.SetColumnSpan(labelProject, 2);
			labelProject.Location = new Point(3, 0);
			labelProject.Name = "labelProject";
			labelProject.Padding = new Padding(0, 3, 0, 3);
			labelProject.Size = new Size(239, 19);
			labelProject.TabIndex = 0;
			labelProject.Text = "Migrating project: ";
			//
			// progressBar
			//
			progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tableLayoutPanel1.SetColumnSpan(progressBar, 2);
			progressBar.Location = new Point(3, 51);
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(274, 12);
			progressBar.TabIndex = 3;
			//
			// groupBox1
			//
			groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			groupBox1.Controls.Add(tableLayoutPanel1);
			groupBox1.Location = new Point(9, 9);
			groupBox1.Margin = new Padding(0);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new Size(286, 85);
			groupBox1.TabIndex = 0;
			groupBox1.TabStop = false;
			//
			// tableLayoutPanel1
			//
			tableLayoutPanel1.ColumnCount = 2;
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.Controls.Add(progressBar, 0, 2);
			tableLayoutPanel1.Controls.Add(labelPercentage, 1, 1);
			tableLayoutPanel1.Controls.Add(labelProject, 0, 0);
			tableLayoutPanel1.Controls.Add(labelStatus, 0, 1);
			tableLayoutPanel1.Dock = DockStyle.Fill;
			tableLayoutPanel1.Location = new Point(3, 16);
			tableLayoutPanel1.Margin = new Padding(0);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.RowCount = 3;
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 12F));
			tableLayoutPanel1.Size = new Size(280, 66);
			tableLayoutPanel1.TabIndex = 0;
			//
			// labelPercentage
			//
			labelPercentage.Anchor = AnchorStyles.Right;
			labelPercentage.AutoSize = true;
			labelPercentage.Location = new Point(248, 23);
			labelPercentage.Name = "labelPercentage";
			labelPercentage.Size = new Size(29, 13);
			labelPercentage.TabIndex = 2;
			labelPercentage.Text = "XX%";
			//
			// labelStatus
			//
			labelStatus.Anchor = AnchorStyles.Left;
			labelStatus.Location = new Point(3, 20);
			labelStatus.Name = "labelStatus";
			labelStatus.Padding = new Padding(0, 3, 0, 3);
			labelStatus.Size = new Size(239, 19);
			labelStatus.TabIndex = 1;
			labelStatus.Text = "Migration progress...";
			//
			// notifyIcon1
			//
			notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
			notifyIcon1.Visible = true;
			notifyIcon1.MouseDoubleClick += notifyIcon1_MouseDoubleClick;
			//
			// buttonBackground
			//
			buttonBackground.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonBackground.DialogResult = DialogResult.Cancel;
			buttonBackground.Location = new Point(155, 172);
			buttonBackground.Name = "buttonBackground";
			buttonBackground.Size = new Size(137, 23);
			buttonBackground.TabIndex = 3;
			buttonBackground.Text = "Background";
			buttonBackground.UseVisualStyleBackColor = true;
			buttonBackground.Click += buttonBackground_Click;
			//
			// groupBox2
			//
			groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			groupBox2.Controls.Add(tableLayoutPanel2);
			groupBox2.Location = new Point(9, 94);
			groupBox2.Margin = new Padding(0);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new Size(286, 66);
			groupBox2.TabIndex = 1;
			groupBox2.TabStop = false;
			//
			// tableLayoutPanel2
			//
			tableLayoutPanel2.ColumnCount = 2;
			tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			tableLayoutPanel2.Controls.Add(labelTimeElapsedText, 1, 0);
			tableLayoutPanel2.Controls.Add(labelTimeElapsed, 0, 0);
			tableLayoutPanel2.Controls.Add(labelTimeLeft, 0, 1);
			tableLayoutPanel2.Controls.Add(labelTimeLeftText, 1, 1);
			tableLayoutPanel2.Dock = DockStyle.Fill;
			tableLayoutPanel2.Location = new Point(3, 16);
			tableLayoutPanel2.Margin = new Padding(0);
			tableLayoutPanel2.Name = "tableLayoutPanel2";
			tableLayoutPanel2.RowCount = 2;
			tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			tableLayoutPanel2.Size = new Size(280, 47);
			tableLayoutPanel2.TabIndex = 0;
			//
			// labelTimeElapsedText
			//
			labelTimeElapsedText.Anchor = AnchorStyles.Right;
			labelTimeElapsedText.AutoSize = true;
			labelTimeElapsedText.Location = new Point(228, 5);
			labelTimeElapsedText.Name = "labelTimeElapsedText";
			labelTimeElapsedText.Size = new Size(49, 13);
			labelTimeElapsedText.TabIndex = 1;
			labelTimeElapsedText.Text = "00:00:00";
			//
			// labelTimeElapsed
			//
			labelTimeElapsed.Anchor = AnchorStyles.Left;
			labelTimeElapsed.AutoSize = true;
			labelTimeElapsed.Location = new Point(3, 2);
			labelTimeElapsed.Name = "labelTimeElapsed";
			labelTimeElapsed.Padding = new Padding(0, 3, 0, 3);
			labelTimeElapsed.Size = new Size(70, 19);
			labelTimeElapsed.TabIndex = 0;
			labelTimeElapsed.Text = "Elapsed time:";
			//
			// labelTimeLeft
			//
			labelTimeLeft.Anchor = AnchorStyles.Left;
			labelTimeLeft.AutoSize = true;
			labelTimeLeft.Location = new Point(3, 25);
			labelTimeLeft.Name = "labelTimeLeft";
			labelTimeLeft.Padding = new Padding(0, 3, 0, 3);
			labelTimeLeft.Size = new Size(106, 19);
			labelTimeLeft.TabIndex = 2;
			labelTimeLeft.Text = "Time left (estimation):";
			//
			// labelTimeLeftText
			//
			labelTimeLeftText.Anchor = AnchorStyles.Right;
			labelTimeLeftText.AutoSize = true;
			labelTimeLeftText.Location = new Point(213, 28);
			labelTimeLeftText.Name = "labelTimeLeftText";
			labelTimeLeftText.Size = new Size(64, 13);
			labelTimeLeftText.TabIndex = 3;
			labelTimeLeftText.Text = "Estimating...";
			//
			// timer1
			//
			timer1.Enabled = true;
			timer1.Interval = 1000;
			timer1.Tick += timer1_Tick;
			//
			// MiniDeployer
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new Size(304, 207);
			Controls.Add(groupBox2);
			Controls.Add(groupBox1);
			Controls.Add(buttonBackground);
			Controls.Add(buttonCancel);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MaximumSize = new Size(310, 235);
			MinimumSize = new Size(310, 235);
			Name = "MiniDeployer";
			StartPosition = FormStartPosition.CenterScreen;
			Text = " Mini Deployer";
			FormClosed += MiniDeployer_FormClosed;
			Resize += MiniDeployer_Resize;
			groupBox1.ResumeLayout(false);
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			groupBox2.ResumeLayout(false);
			tableLayoutPanel2.ResumeLayout(false);
			tableLayoutPanel2.PerformLayout();
			ResumeLayout(false);
		}

		#endregion

		#region IMiniDeployer Members

		public delegate void SetProjectNameDelegate(string projectName);

		/// <summary>
		/// Sets the name of the project to be displayed in the window.
		/// </summary>
		/// <param name="projectName">The name to be displayed.</param>
		public void SetProjectName(string projectName)
		{
			// When called from a worker thread, Invoke re-enters this method on the UI thread and
			// blocks the caller until the labels are updated.
			if (InvokeRequired) Invoke(new SetProjectNameDelegate(SetProjectName), projectName);
			else
			{
				labelProject.Text = @"Migrating project: " + projectName;
				notifyIcon1.BalloonTipTitle = @"Mini Deployer";
				notifyIcon1.BalloonTipText = @"Migrating: " + projectName;
			}
		}


		public delegate void ShowProgressDelegate(string status, double? progress);

		private double _progress;
		private readonly DateTime _startTime;
		private readonly MiniDeployerPresenter _presenter;

		/// <summary>
		/// Shows the progress.
		/// </summary>
		/// <param name="status">The displayed status text. Specify <c>null</c> if the value should not be changed.</param>
		/// <param name="progress">The progress to be displayed. A value from 0.0 to 1.0.
		/// Specify <c>null</c> if the value should not be changed.</param>
		public void ShowProgress(string status, double? progress)
		{
			// The same thread marshalling as SetProjectName applies; a null argument leaves its
			// display unchanged.
			if (InvokeRequired) Invoke(new ShowProgressDelegate(ShowProgress), status, progress);
			else
			{
				if (status != null) labelStatus.Text = status;
				if (progress != null)
				{
					// Example: 0.4567 shows as 45.67% and sets the bar to 45 because the cast
					// truncates. The bar keeps its default 0–100 range, so progress must stay
					// within 0.0 to 1.0.
					labelPercentage.Text = $@"{(progress.Value*100):00.00}%";
					progressBar.Value = (int)(progress.Value * 100);
					// Stored so that timer1_Tick can base its time-left estimate on the latest
					// progress.
					_progress = progress.Value;
				}
			}
		}

		public void CloseView()
		{
			if (InvokeRequired) Invoke(new MethodInvoker(CloseView));
			else Close();
		}

		#endregion

		/// <summary>
		/// Both buttons are disabled so that cancel cannot be requested twice. The presenter then
		/// signals the running command to stop, and the window is closed by the presenter through
		/// CloseView.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			buttonCancel.Enabled = false;
			buttonBackground.Enabled = false;
			DialogResult = DialogResult.Cancel;
			_presenter.CancelCommit();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			var elapsedTime = DateTime.Now - _startTime;
			// Only the hours, minutes and seconds parts are shown, so 25 hours displays as
			// 01:00:00.
			labelTimeElapsedText.Text = $@"{elapsedTime.Hours:D2}:{elapsedTime.Minutes:D2}:{elapsedTime.Seconds:D2}";
			// With no reported progress there is nothing to extrapolate from, so the label keeps
			// its previous text.
			if (_progress > 0)
			{
				var estimatedTimeLeft = Talnelio.Common.Utils.EstimateTimeLeft(_startTime, _progress);
				labelTimeLeftText.Text = $@"{estimatedTimeLeft.Hours:D2}:{estimatedTimeLeft.Minutes:D2}:{estimatedTimeLeft.Seconds:D2}";
			}
		}

		/// <summary>
		/// Minimizing moves the window to the tray and shows a two-second balloon with the project
		/// text. Returning to Normal removes the tray icon again.
		/// </summary>
		private void MiniDeployer_Resize(object sender, EventArgs e)
		{
			if (FormWindowState.Minimized == WindowState)
			{
				notifyIcon1.Visible = true;
				notifyIcon1.ShowBalloonTip(2000);
				Hide();
			}
			else if (FormWindowState.Normal == WindowState)
			{
				notifyIcon1.Visible = false;
			}
		}

		private void buttonBackground_Click(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// Show must come first, because the minimize path in MiniDeployer_Resize hid the form.
		/// </summary>
		private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			Show();
			WindowState = FormWindowState.Normal;
		}

		/// <summary>
		/// Closing before the commit completes sets the presenter's Cancelled flag, which its
		/// callbacks check before starting the next step.
		/// </summary>
		private void MiniDeployer_FormClosed(object sender, FormClosedEventArgs e)
		{
			//If we click on the x (top right of window) cancel migration
			if (!_presenter.CommitCompleted)
			{
				_presenter.Cancelled = true;
			}
		}
	}
}
