using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that edits a list of values: typed values are added to the list and selected ones
    /// removed. On OK the caller reads SelectedValues; an empty list closes only when the dialog
    /// was opened with allowEmpty.
    /// </summary>
    public class MultiValuesSelector : Form
    {
        private readonly bool _allowEmpty;

        public MultiValuesSelector(IEnumerable<object> values, bool allowEmpty)
        {
            InitializeComponent();
            _allowEmpty = allowEmpty;
            if (values != null)
            {
                foreach (object value in values)
                    listBoxValues.Items.Add(value);
            }
        }

        /// <summary>
        /// The values in the list, in the order shown.
        /// </summary>
        public List<object> SelectedValues
        {
            get
            {
                var values = new List<object>(listBoxValues.Items.Count);
                foreach (object value in listBoxValues.Items)
                    values.Add(value);
                return values;
            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            string value = textBoxValue.Text.Trim();
            if (value.Length == 0)
                return;
            if (listBoxValues.Items.Contains(value))
            {
                MessageBoxManager.Instance.Show(this, "RuleEngine.MappingHasSimilarEntry");
                return;
            }
            listBoxValues.Items.Add(value);
            textBoxValue.Clear();
            textBoxValue.Focus();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            var selected = new List<object>();
            foreach (object value in listBoxValues.SelectedItems)
                selected.Add(value);
            foreach (object value in selected)
                listBoxValues.Items.Remove(value);
        }

        private void textBoxValue_TextChanged(object sender, EventArgs e)
        {
            buttonAdd.Enabled = textBoxValue.Text.Trim().Length > 0;
        }

        private void listBoxValues_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonRemove.Enabled = listBoxValues.SelectedItems.Count > 0;
        }

        private void MultiValuesSelector_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && !_allowEmpty && listBoxValues.Items.Count == 0)
            {
                MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");
                e.Cancel = true;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelValue = new System.Windows.Forms.Label();
            this.textBoxValue = new System.Windows.Forms.TextBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.listBoxValues = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // labelValue
            // 
            this.labelValue.AutoSize = true;
            this.labelValue.Location = new System.Drawing.Point(12, 9);
            this.labelValue.Name = "labelValue";
            this.labelValue.TabIndex = 0;
            this.labelValue.Text = "Add values:";
            // 
            // textBoxValue
            // 
            this.textBoxValue.Location = new System.Drawing.Point(12, 25);
            this.textBoxValue.Name = "textBoxValue";
            this.textBoxValue.Size = new System.Drawing.Size(260, 20);
            this.textBoxValue.TabIndex = 1;
            this.textBoxValue.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(278, 23);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // listBoxValues
            // 
            this.listBoxValues.Location = new System.Drawing.Point(12, 52);
            this.listBoxValues.Name = "listBoxValues";
            this.listBoxValues.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxValues.Size = new System.Drawing.Size(260, 108);
            this.listBoxValues.TabIndex = 3;
            this.listBoxValues.SelectedIndexChanged += new System.EventHandler(this.listBoxValues_SelectedIndexChanged);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(278, 52);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 4;
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(197, 170);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(278, 170);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // MultiValuesSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(365, 205);
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.textBoxValue);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.listBoxValues);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MultiValuesSelector";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Values Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MultiValuesSelector_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button buttonCancel;
        private Button buttonOK;
        private Label labelValue;
        private TextBox textBoxValue;
        private Button buttonAdd;
        private Button buttonRemove;
        private ListBox listBoxValues;
    }
}
