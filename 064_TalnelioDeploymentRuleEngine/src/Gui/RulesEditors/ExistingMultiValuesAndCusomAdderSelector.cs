using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that checks several values in a list made of the known values and the values kept
    /// from earlier edits; a typed custom value is added to the list checked. On OK the caller reads
    /// SelectedValues (the checked values) and Values (every value listed).
    /// </summary>
    public class ExistingMultiValuesAndCusomAdderSelector : Form
    {
        public ExistingMultiValuesAndCusomAdderSelector(IEnumerable<object> allValues, IEnumerable<object> existing, IEnumerable<object> selected)
        {
            InitializeComponent();
            var selectedNames = new List<string>();
            if (selected != null)
            {
                foreach (object value in selected)
                    selectedNames.Add(value.ToString());
            }
            foreach (IEnumerable<object> values in new[] { allValues, existing })
            {
                if (values == null)
                    continue;
                foreach (object value in values)
                    AddValue(value.ToString(), selectedNames.Contains(value.ToString()));
            }
        }

        /// <summary>
        /// The checked values, in list order.
        /// </summary>
        public List<object> SelectedValues
        {
            get
            {
                var values = new List<object>(checkedListBoxValues.CheckedItems.Count);
                foreach (object value in checkedListBoxValues.CheckedItems)
                    values.Add(value);
                return values;
            }
        }

        /// <summary>
        /// Every value listed, the known ones and the added ones.
        /// </summary>
        public List<object> Values
        {
            get
            {
                var values = new List<object>(checkedListBoxValues.Items.Count);
                foreach (object value in checkedListBoxValues.Items)
                    values.Add(value);
                return values;
            }
        }

        /// <summary>
        /// A value already listed is not listed twice; it is checked when asked.
        /// </summary>
        private void AddValue(string value, bool isChecked)
        {
            int index = checkedListBoxValues.Items.IndexOf(value);
            if (index < 0)
                index = checkedListBoxValues.Items.Add(value);
            if (isChecked)
                checkedListBoxValues.SetItemChecked(index, true);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            string value = textBoxCustomValue.Text.Trim();
            if (value.Length == 0)
                return;
            AddValue(value, true);
            textBoxCustomValue.Clear();
            textBoxCustomValue.Focus();
        }

        private void textBoxCustomValue_TextChanged(object sender, EventArgs e)
        {
            buttonAdd.Enabled = textBoxCustomValue.Text.Trim().Length > 0;
        }

        private void Selector_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && checkedListBoxValues.CheckedItems.Count == 0)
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
            this.checkedListBoxValues = new System.Windows.Forms.CheckedListBox();
            this.labelCustomValue = new System.Windows.Forms.Label();
            this.textBoxCustomValue = new System.Windows.Forms.TextBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkedListBoxValues
            // 
            this.checkedListBoxValues.CheckOnClick = true;
            this.checkedListBoxValues.Location = new System.Drawing.Point(12, 12);
            this.checkedListBoxValues.Name = "checkedListBoxValues";
            this.checkedListBoxValues.Size = new System.Drawing.Size(341, 184);
            this.checkedListBoxValues.TabIndex = 0;
            // 
            // labelCustomValue
            // 
            this.labelCustomValue.AutoSize = true;
            this.labelCustomValue.Location = new System.Drawing.Point(12, 208);
            this.labelCustomValue.Name = "labelCustomValue";
            this.labelCustomValue.TabIndex = 1;
            this.labelCustomValue.Text = "Custom value:";
            // 
            // textBoxCustomValue
            // 
            this.textBoxCustomValue.Location = new System.Drawing.Point(95, 205);
            this.textBoxCustomValue.Name = "textBoxCustomValue";
            this.textBoxCustomValue.Size = new System.Drawing.Size(177, 20);
            this.textBoxCustomValue.TabIndex = 2;
            this.textBoxCustomValue.TextChanged += new System.EventHandler(this.textBoxCustomValue_TextChanged);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(278, 203);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 3;
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(197, 240);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(278, 240);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // ExistingMultiValuesAndCusomAdderSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(365, 275);
            this.Controls.Add(this.checkedListBoxValues);
            this.Controls.Add(this.labelCustomValue);
            this.Controls.Add(this.textBoxCustomValue);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExistingMultiValuesAndCusomAdderSelector";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Values Selector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Selector_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button buttonCancel;
        private Button buttonOK;
        private CheckedListBox checkedListBoxValues;
        private Label labelCustomValue;
        private TextBox textBoxCustomValue;
        private Button buttonAdd;
    }
}
