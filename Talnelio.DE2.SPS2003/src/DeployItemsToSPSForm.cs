/*
 * Dialog shown when the deploy target already holds items with matching names. It offers three
 * radio buttons, and HandleExisting turns the checked one into an ExistingItemsHandling value. OK
 * and Cancel close it through their DialogResult values and are also bound to Enter and Escape.
 */
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
	public class DeployItemsToSPSForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioButtonExistingSuffix;
		private System.Windows.Forms.RadioButton radioButtonExistingOverwrite;
		private System.Windows.Forms.Button buttonCacnel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.RadioButton radioButtonExistingSkip;
		private System.Windows.Forms.Label labelDeploy;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DeployItemsToSPSForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}
		/// <summary>
		/// Skip wins if checked; otherwise Suffix gives AddExtensionToNew, and anything else falls
		/// through to Overwrite. Suffix starts checked, so an untouched dialog yields
		/// AddExtensionToNew.
		/// </summary>
		internal DeployItemsOptions.ExistingItemsHandling HandleExisting
		{
			get
			{
			
				if(radioButtonExistingSkip.Checked)
						return DeployItemsOptions.ExistingItemsHandling.Skip;
				else
				{

					if(radioButtonExistingSuffix.Checked)
						return DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew;
					else
						return DeployItemsOptions.ExistingItemsHandling.Overwrite;
				}
			}
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButtonExistingSuffix = new System.Windows.Forms.RadioButton();
			this.radioButtonExistingOverwrite = new System.Windows.Forms.RadioButton();
			this.radioButtonExistingSkip = new System.Windows.Forms.RadioButton();
			this.buttonCacnel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelDeploy = new System.Windows.Forms.Label();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.radioButtonExistingSuffix,
																				   this.radioButtonExistingOverwrite,
																				   this.radioButtonExistingSkip});
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(8, 48);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(240, 96);
			this.groupBox2.TabIndex = 23;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Would you like to:";
			// 
			// radioButtonExistingSuffix
			// 
			this.radioButtonExistingSuffix.Checked = true;
			this.radioButtonExistingSuffix.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingSuffix.Location = new System.Drawing.Point(8, 24);
			this.radioButtonExistingSuffix.Name = "radioButtonExistingSuffix";
			this.radioButtonExistingSuffix.Size = new System.Drawing.Size(216, 16);
			this.radioButtonExistingSuffix.TabIndex = 2;
			this.radioButtonExistingSuffix.TabStop = true;
			this.radioButtonExistingSuffix.Text = "&Add a numeric suffix to new items";
			// 
			// radioButtonExistingOverwrite
			// 
			this.radioButtonExistingOverwrite.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingOverwrite.Location = new System.Drawing.Point(8, 72);
			this.radioButtonExistingOverwrite.Name = "radioButtonExistingOverwrite";
			this.radioButtonExistingOverwrite.Size = new System.Drawing.Size(216, 16);
			this.radioButtonExistingOverwrite.TabIndex = 1;
			this.radioButtonExistingOverwrite.Text = "&Overwrite matching items";
			// 
			// radioButtonExistingSkip
			// 
			this.radioButtonExistingSkip.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingSkip.Location = new System.Drawing.Point(8, 48);
			this.radioButtonExistingSkip.Name = "radioButtonExistingSkip";
			this.radioButtonExistingSkip.Size = new System.Drawing.Size(216, 16);
			this.radioButtonExistingSkip.TabIndex = 0;
			this.radioButtonExistingSkip.Text = "&Skip items with matches";
			// 
			// buttonCacnel
			// 
			this.buttonCacnel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCacnel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCacnel.Location = new System.Drawing.Point(142, 160);
			this.buttonCacnel.Name = "buttonCacnel";
			this.buttonCacnel.Size = new System.Drawing.Size(84, 24);
			this.buttonCacnel.TabIndex = 26;
			this.buttonCacnel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(38, 160);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(84, 24);
			this.buttonOK.TabIndex = 25;
			this.buttonOK.Text = "OK";
			// 
			// labelDeploy
			// 
			this.labelDeploy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelDeploy.Location = new System.Drawing.Point(8, 8);
			this.labelDeploy.Name = "labelDeploy";
			this.labelDeploy.Size = new System.Drawing.Size(248, 40);
			this.labelDeploy.TabIndex = 24;
			this.labelDeploy.Text = "The target already contains one or more items with matching names.";
			// 
			// DeployItemsToSPSForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCacnel;
			this.ClientSize = new System.Drawing.Size(258, 191);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonCacnel,
																		  this.buttonOK,
																		  this.labelDeploy,
																		  this.groupBox2});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeployItemsToSPSForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Deploy To SharePoint";
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		

	}
}
