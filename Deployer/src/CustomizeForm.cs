/*
 * Provides a small fixed dialog with two actions. The first is a checkbox that persists whether
 * the Getting Started wizard is shown. The second is a Reset Layout button that restores the
 * default locations in Options. It then reapplies the stored splitter position to the panel of
 * every info store in the open project and resets the main form's tool strip. Both buttons write
 * the checkbox value back to Options first, so a reset also saves that choice. Escape closes the
 * form because KeyPreview routes key presses to the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.Common;
using MessageBoxManager = Talnelio.DE2.BusinessLogic.MessageBoxes.MessageBoxManager;

namespace Talnelio.DE2
{
	public class CustomizeForm : Form
	{
        private System.ComponentModel.IContainer components;
        private Button buttonClose;
        private Button ResetButton;
        private CheckBox checkBoxShowGettingStartedWizard;

		public CustomizeForm()
		{
			InitializeComponent();
            Icon = Branding.WindowsIcon;
            
			// The designer leaves the checkbox unchecked, so only a true option needs to be copied
			// into it here.
			if (Options.ShowGettingStartedWizard)
			{
				checkBoxShowGettingStartedWizard.Checked = true;
			}
            
        }

        #region Event handling

		private void CustomizeForm_Load(object sender, EventArgs e)
		{
			// The title is built on Load rather than in the constructor, so it picks up the main
			// form's product name when the dialog is shown.
			Text = MainForm.Instance.ProductName + " - Customize";
		}

        private void buttonClose_Click(object sender, EventArgs e)
        {
			// Writes the option only when the user changed it, so an unchanged dialog does not
			// reassign the setting.
			if (checkBoxShowGettingStartedWizard.Checked != Options.ShowGettingStartedWizard)
			{
    			Options.ShowGettingStartedWizard = checkBoxShowGettingStartedWizard.Checked;
			}

            Close();
        }
        
        private void ResetButton_Click(object sender, EventArgs e)
        {
			if (checkBoxShowGettingStartedWizard.Checked != Options.ShowGettingStartedWizard)
			{
    			Options.ShowGettingStartedWizard = checkBoxShowGettingStartedWizard.Checked;
			}

            // Resets the stored locations first, so the splitter positions read below are the
            // freshly reset values and not the user's saved ones.
            Options.InitializeLocations();

           
            // Without an open project there are no panels to adjust, and the method goes straight
            // to the confirmation message.
            if (MainForm.Instance.CurrentProject != null)
            {
                foreach (var infoStore in MainForm.Instance.CurrentProject.InfoStores)
                {
                    // Source and target stores use separate sets of splitter settings. Inside each
                    // set, the store type selects among SharePoint, file system and XML positions.
                    if (infoStore.Location == InfoStoreLocation.Source)
                    {
                        InfoStorePanel panel = MainForm.Instance.GetPanelOfStore(infoStore);

                        // If a store has no panel, this returns from the whole handler. Any later
                        // stores, the tool strip reset and the confirmation message are then
                        // skipped.
                        if (panel == null)
                            return;

                        // The SharePoint test uses the generic type, so every SharePoint variant
                        // shares one position. Any type that is neither SharePoint nor FileSystem
                        // falls through to the XML position.
                        if (InfoStoreUtility.GetInfoStoreGenericType(infoStore.InfoStoreType) == InfoStoreGenericType.SharePoint)
                        {
                            Options.RestoreSplitterLocation(panel.Splitter, Options.OptionSourceSpsSplitterPosition);
                        }
                        else if (infoStore.InfoStoreType == InfoStoreType.FileSystem)
                        {
                            Options.RestoreSplitterLocation(panel.Splitter, Options.OptionSourceFsSplitterPosition);
                        }
                        else
                        {
                            Options.RestoreSplitterLocation(panel.Splitter, Options.OptionSourceXmlSplitterPosition);
                        }
                    }
                    else
                    {
                        // Same lookup and early return as on the source side, applied to
                        // target-located stores.
                        InfoStorePanel panel = MainForm.Instance.GetPanelOfStore(infoStore);
                        if (panel == null)
                            return;

                        if (InfoStoreUtility.GetInfoStoreGenericType(infoStore.InfoStoreType) == InfoStoreGenericType.SharePoint)
                        {
                            Options.RestoreSplitterLocation(panel.Splitter, Options.OptionTargetSpsSplitterPosition);
                        }
                        else if (infoStore.InfoStoreType == InfoStoreType.FileSystem)
                        {
                            Options.RestoreSplitterLocation(panel.Splitter, Options.OptionTargetFsSplitterPosition);
                        }
                        else
                        {
                            Options.RestoreSplitterLocation(panel.Splitter, Options.OptionTargetXmlSplitterPosition);
                        }
                    }

                }

                MainForm.Instance.ResetToolStripLocation();

            }


          MessageBoxManager.Instance.Show(this, "Reset layout was done successfully.", Branding.ProductName + " - Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

		/// <summary>
		/// Escape is compared against the KeyPress character, so it closes the dialog without any
		/// DialogResult being set.
		/// </summary>
		private void CustomizeForm_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)Keys.Escape)
				Close();
		}

		#endregion      

		#region Dispose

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

		#endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.ResetButton = new System.Windows.Forms.Button();
            this.checkBoxShowGettingStartedWizard = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(137, 103);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(95, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // ResetButton
            // 
            this.ResetButton.Location = new System.Drawing.Point(13, 103);
            this.ResetButton.Name = "ResetButton";
            this.ResetButton.Size = new System.Drawing.Size(95, 23);
            this.ResetButton.TabIndex = 1;
            this.ResetButton.Text = "Reset Layout";
            this.ResetButton.UseVisualStyleBackColor = true;
            this.ResetButton.Click += new System.EventHandler(this.ResetButton_Click);
            // 
            // checkBoxShowGettingStartedWizard
            // 
            this.checkBoxShowGettingStartedWizard.AutoSize = true;
            this.checkBoxShowGettingStartedWizard.Location = new System.Drawing.Point(13, 13);
            this.checkBoxShowGettingStartedWizard.Name = "checkBoxShowGettingStartedWizard";
            this.checkBoxShowGettingStartedWizard.Size = new System.Drawing.Size(170, 17);
            this.checkBoxShowGettingStartedWizard.TabIndex = 2;
            this.checkBoxShowGettingStartedWizard.Text = "Show \"Getting Started\" wizard";
            this.checkBoxShowGettingStartedWizard.UseVisualStyleBackColor = true;
            // 
            // CustomizeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(244, 138);
            this.Controls.Add(this.checkBoxShowGettingStartedWizard);
            this.Controls.Add(this.ResetButton);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomizeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Customize";
            this.Load += new System.EventHandler(this.CustomizeForm_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CustomizeForm_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
	}
}
