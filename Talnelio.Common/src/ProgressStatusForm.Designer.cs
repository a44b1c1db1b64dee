using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talnelio.Common
{
	partial class ProgressStatusForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button uxOKButton;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label uxStatusText;
		private System.Windows.Forms.Label uxStaticText;
		private System.Windows.Forms.ProgressBar uxProgressBar;
		private System.Windows.Forms.Timer uxProgressUpdateTimer;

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			uxOKButton = new System.Windows.Forms.Button();
			uxStatusText = new System.Windows.Forms.Label();
			uxStaticText = new System.Windows.Forms.Label();
			uxProgressBar = new System.Windows.Forms.ProgressBar();
			uxProgressUpdateTimer = new System.Windows.Forms.Timer(components);
			SuspendLayout();
			// 
			// uxOKButton
			// 
			uxOKButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			uxOKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			uxOKButton.Location = new System.Drawing.Point(136, 152);
			uxOKButton.Name = ("ucDDDDOCuDOCAACODeODCDDCAAuDyDDD");
			uxOKButton.Size = new System.Drawing.Size(72, 24);
			uxOKButton.TabIndex = 1;
			uxOKButton.Text = ("OCuDyO");
			uxOKButton.Click += (new System.EventHandler(uxCancelOperation));
			// 
			// uxStatusText
			// 
			uxStatusText.Location = new System.Drawing.Point(5, 88);
			uxStatusText.Name = ("ucDDDDOyACOODuAOCAACODeODCDDCAAuDyDDD");
			uxStatusText.Size = new System.Drawing.Size(352, 48);
			uxStatusText.TabIndex = 4;
			uxStatusText.Text = ("OCAOCuyCwuOCC");
			uxProgressUpdateTimer.Enabled = (true);
			// 
			// uxStaticText
			// 
			uxStaticText.Location = new System.Drawing.Point(8, 8);
			uxStaticText.Name = ("ucDDDDOCuDOCACOODeODCDDCAAuDyDDD");
			uxStaticText.Size = new System.Drawing.Size(352, 56);
			uxStaticText.TabIndex = 0;
			uxStaticText.Text = "";
			// 
			// uxProgressBar
			// 
			uxProgressBar.Location = new System.Drawing.Point(45, 64);
			uxProgressBar.Maximum = (1000);
			uxProgressBar.Name = ("ucDDDDOCDuCACAODeODCDDCAAuDyDDD");
			uxProgressBar.Size = new System.Drawing.Size(272, 16);
			uxProgressBar.TabIndex = 3;
			// 
			// uxProgressUpdateTimer
			// 
			uxProgressUpdateTimer.Interval = (250);
			uxProgressUpdateTimer.Tick += (new System.EventHandler(uxOnProgressUpdateTimer));
			// 
			// ProgressStatusForm
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(362, 184);
			ControlBox = (false);
			Controls.Add(uxProgressBar);
			Controls.Add(uxOKButton);
			Controls.Add(uxStatusText);
			Controls.Add(uxStaticText);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = (false);
			MinimizeBox = (false);
			Name = ("ucDDDCAAuDyDDD");
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = ("ucD");
			ResumeLayout(false);
		}
		#endregion
	}
}
