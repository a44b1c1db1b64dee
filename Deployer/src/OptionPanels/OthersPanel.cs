/*
 * Lets the user edit options kept in the static Talnelio.Common.Options and clear remembered
 * message-box answers. The constructor builds the controls and then copies the stored values into
 * them. SaveSettings writes the control values back, and ResetSettings only changes the controls.
 * The prefix text box sits in a group that is hidden at design time, yet ReadSettings and
 * SaveSettings still read and write its value.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.OptionPanels
{
    /// <summary>
    /// Options panel for message box restore, property prefix and hyperlink handling; all values
    /// live in Talnelio.Common.Options.
    /// </summary>
    public class OthersPanel : UserControl, IOptionPanel
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Button buttonResetMessageBoxes;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxRemovePropertiesPrefix;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox propertiesMap;
        private System.Windows.Forms.CheckBox checkBoxHyperlinkAsNote;

		public OthersPanel()
		{
			InitializeComponent();

            // This ToolTip is separate from toolTip1, so label3's hint is attached here rather
            // than in InitializeComponent.
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(this.label3, "The language prefix to remove from any property value.\n This prefix will be used in case the HW_language property was not provided by HyperWave");

            // This must come after InitializeComponent, because the controls it fills are created
            // there.
            ReadSettings();
		}

        #region IOptionPanel Members

        public void ReadSettings()
        {
            textBoxRemovePropertiesPrefix.Text = Talnelio.Common.Options.OptionRemovePropertiesPrefix;
            checkBoxHyperlinkAsNote.Checked = Talnelio.Common.Options.OptionHyperLinkToNoteType;
        }

        public bool SaveSettings()
        {
            Talnelio.Common.Options.OptionRemovePropertiesPrefix = textBoxRemovePropertiesPrefix.Text;
            Talnelio.Common.Options.OptionHyperLinkToNoteType = checkBoxHyperlinkAsNote.Checked;
            // No value is checked, so saving always succeeds.
            return true;
        }

        /// <summary>
        /// Only the controls change here; Options keeps its old values until SaveSettings runs.
        /// </summary>
        public void ResetSettings()
        {
            textBoxRemovePropertiesPrefix.Text = "en:";
            checkBoxHyperlinkAsNote.Checked = false;
        }

        #endregion

        private void buttonResetMessageBoxes_Click(object sender, EventArgs e)
		{
            // This takes effect at once, whether or not the panel is later saved or cancelled.
            Talnelio.Common.Options.ResetMessageBoxResults();
            Talnelio.DE2.MessageBoxes.MessageBoxManager.Instance.Show(this, "Reset Successfully.", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
        
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.label12 = new System.Windows.Forms.Label();
            this.buttonResetMessageBoxes = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxRemovePropertiesPrefix = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.propertiesMap = new System.Windows.Forms.GroupBox();
            this.checkBoxHyperlinkAsNote = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.propertiesMap.SuspendLayout();
            this.SuspendLayout();
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(3, 16);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(336, 32);
            this.label12.TabIndex = 0;
            this.label12.Text = "Enable display of message boxes hidden by the \"Don\'t show me again\" checkbox";
            this.toolTip1.SetToolTip(this.label12, " This will result in all message boxes being displayed to the user. ");
            // 
            // buttonResetMessageBoxes
            // 
            this.buttonResetMessageBoxes.Location = new System.Drawing.Point(345, 16);
            this.buttonResetMessageBoxes.Name = "buttonResetMessageBoxes";
            this.buttonResetMessageBoxes.Size = new System.Drawing.Size(75, 23);
            this.buttonResetMessageBoxes.TabIndex = 1;
            this.buttonResetMessageBoxes.Text = "&Reset";
            this.buttonResetMessageBoxes.UseVisualStyleBackColor = true;
            this.buttonResetMessageBoxes.Click += new System.EventHandler(this.buttonResetMessageBoxes_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.textBoxRemovePropertiesPrefix);
            this.groupBox1.Location = new System.Drawing.Point(6, 251);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(431, 50);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Exporters";
            this.groupBox1.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(337, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Specify the property prefix to remove when exporting from Hyperwave:";
            // 
            // textBoxRemovePropertiesPrefix
            // 
            this.textBoxRemovePropertiesPrefix.Location = new System.Drawing.Point(351, 15);
            this.textBoxRemovePropertiesPrefix.Name = "textBoxRemovePropertiesPrefix";
            this.textBoxRemovePropertiesPrefix.Size = new System.Drawing.Size(69, 20);
            this.textBoxRemovePropertiesPrefix.TabIndex = 1;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.buttonResetMessageBoxes);
            this.groupBox2.Location = new System.Drawing.Point(6, -1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(431, 57);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Restore MessageBoxes";
            // 
            // propertiesMap
            // 
            this.propertiesMap.Controls.Add(this.checkBoxHyperlinkAsNote);
            this.propertiesMap.Location = new System.Drawing.Point(6, 63);
            this.propertiesMap.Name = "propertiesMap";
            this.propertiesMap.Size = new System.Drawing.Size(431, 51);
            this.propertiesMap.TabIndex = 2;
            this.propertiesMap.TabStop = false;
            this.propertiesMap.Text = "Properties";
            // 
            // checkBoxHyperlinkAsNote
            // 
            this.checkBoxHyperlinkAsNote.AutoSize = true;
            this.checkBoxHyperlinkAsNote.Location = new System.Drawing.Point(6, 19);
            this.checkBoxHyperlinkAsNote.Name = "checkBoxHyperlinkAsNote";
            this.checkBoxHyperlinkAsNote.Size = new System.Drawing.Size(217, 17);
            this.checkBoxHyperlinkAsNote.TabIndex = 0;
            this.checkBoxHyperlinkAsNote.Text = "Migrate Hyperlink Property as Note Type";
            this.checkBoxHyperlinkAsNote.UseVisualStyleBackColor = true;
            // 
            // OthersPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.propertiesMap);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "OthersPanel";
            this.Size = new System.Drawing.Size(480, 342);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.propertiesMap.ResumeLayout(false);
            this.propertiesMap.PerformLayout();
            this.ResumeLayout(false);

		}
	}
}
