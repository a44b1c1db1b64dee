using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that checks several values in a list made of the known values and the values kept
    /// from earlier edits; a typed custom value is added to the list checked. On OK the caller reads
    /// SelectedValues (the checked values) and Values (every value listed).
    /// </summary>
    public class ExistingMultiValuesAndCusomAdderSelector : SelectorDialog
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
            get { return checkedListBoxValues.CheckedItems.Cast<object>().ToList(); }
        }

        /// <summary>
        /// Every value listed, the known ones and the added ones.
        /// </summary>
        public List<object> Values
        {
            get { return checkedListBoxValues.Items.Cast<object>().ToList(); }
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

        protected override bool IsComplete()
        {
            return HasEntries(checkedListBoxValues.CheckedItems.Count);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.checkedListBoxValues = new System.Windows.Forms.CheckedListBox();
            this.labelCustomValue = CreateLabel("labelCustomValue", "Custom value:", 12, 208, 1);
            this.textBoxCustomValue = new System.Windows.Forms.TextBox();
            this.buttonAdd = CreateButton("buttonAdd", "&Add", 278, 203, 3, this.buttonAdd_Click);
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
            // textBoxCustomValue
            // 
            this.textBoxCustomValue.Location = new System.Drawing.Point(95, 205);
            this.textBoxCustomValue.Name = "textBoxCustomValue";
            this.textBoxCustomValue.Size = new System.Drawing.Size(177, 20);
            this.textBoxCustomValue.TabIndex = 2;
            this.textBoxCustomValue.TextChanged += new System.EventHandler(this.textBoxCustomValue_TextChanged);
            this.buttonAdd.Enabled = false;
            // 
            // ExistingMultiValuesAndCusomAdderSelector
            // 
            this.Controls.Add(this.checkedListBoxValues);
            this.Controls.Add(this.labelCustomValue);
            this.Controls.Add(this.textBoxCustomValue);
            this.Controls.Add(this.buttonAdd);
            this.InitializeDialog("ExistingMultiValuesAndCusomAdderSelector", "Values Selector", 365, 275, 4, false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private CheckedListBox checkedListBoxValues;
        private Label labelCustomValue;
        private TextBox textBoxCustomValue;
        private Button buttonAdd;
    }
}
