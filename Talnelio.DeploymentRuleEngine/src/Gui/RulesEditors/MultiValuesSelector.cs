using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that edits a list of values: typed values are added to the list and selected ones
    /// removed. On OK the caller reads SelectedValues; an empty list closes only when the dialog
    /// was opened with allowEmpty.
    /// </summary>
    public class MultiValuesSelector : SelectorDialog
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
            get { return listBoxValues.Items.Cast<object>().ToList(); }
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

        protected override bool IsComplete()
        {
            return _allowEmpty || HasEntries(listBoxValues.Items.Count);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelValue = CreateLabel("labelValue", "Add values:", 12, 9, 0);
            this.textBoxValue = new System.Windows.Forms.TextBox();
            this.buttonAdd = CreateButton("buttonAdd", "&Add", 278, 23, 2, this.buttonAdd_Click);
            this.buttonRemove = CreateButton("buttonRemove", "&Remove", 278, 52, 4, this.buttonRemove_Click);
            this.listBoxValues = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // textBoxValue
            // 
            this.textBoxValue.Location = new System.Drawing.Point(12, 25);
            this.textBoxValue.Name = "textBoxValue";
            this.textBoxValue.Size = new System.Drawing.Size(260, 20);
            this.textBoxValue.TabIndex = 1;
            this.textBoxValue.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
            this.buttonAdd.Enabled = false;
            this.buttonRemove.Enabled = false;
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
            // MultiValuesSelector
            // 
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.textBoxValue);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.listBoxValues);
            this.Controls.Add(this.buttonRemove);
            this.InitializeDialog("MultiValuesSelector", "Values Editor", 365, 205, 5, false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label labelValue;
        private TextBox textBoxValue;
        private Button buttonAdd;
        private Button buttonRemove;
        private ListBox listBoxValues;
    }
}
