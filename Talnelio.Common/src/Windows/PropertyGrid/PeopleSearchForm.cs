namespace Talnelio.Common.Windows.PropertyGrid
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Picks one or more people from a list, narrowed by a search text; names that are not in the
    /// list can be typed in the search box and taken as they are.
    /// </summary>
    public class PeopleSearchForm : Form
    {
        private readonly List<string> people;
        private readonly bool allowMultiSelect;
        private readonly TextBox searchTextBox = new TextBox();
        private readonly ListBox peopleListBox = new ListBox();
        private readonly Button okButton = new Button();
        private readonly Button cancelButton = new Button();

        public PeopleSearchForm(IEnumerable<string> people, string[] existingValue, bool allowMultiSelect)
        {
            this.people = people == null ? new List<string>() : people.ToList();
            this.allowMultiSelect = allowMultiSelect;

            this.Text = "Select people";
            this.ClientSize = new System.Drawing.Size(320, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;

            this.searchTextBox.SetBounds(10, 10, 300, 20);
            this.searchTextBox.TextChanged += (sender, e) => this.FillList();
            this.peopleListBox.SetBounds(10, 40, 300, 210);
            this.peopleListBox.SelectionMode = allowMultiSelect ? SelectionMode.MultiExtended : SelectionMode.One;
            this.peopleListBox.DoubleClick += (sender, e) => this.okButton.PerformClick();
            this.okButton.SetBounds(154, 262, 75, 23);
            this.okButton.Text = "OK";
            this.okButton.DialogResult = DialogResult.OK;
            this.cancelButton.SetBounds(235, 262, 75, 23);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.Controls.AddRange(new Control[] { this.searchTextBox, this.peopleListBox, this.okButton, this.cancelButton });

            this.FillList();
            if (existingValue != null)
            {
                foreach (string name in existingValue)
                {
                    int index = this.peopleListBox.Items.IndexOf(name);
                    if (index >= 0)
                        this.peopleListBox.SetSelected(index, true);
                }
            }
        }

        /// <summary>
        /// The chosen names; with none chosen in the list, the search text when it is not empty.
        /// </summary>
        public List<string> Value
        {
            get
            {
                var result = this.peopleListBox.SelectedItems.Cast<string>().ToList();
                if (result.Count == 0 && this.searchTextBox.Text.Trim().Length > 0)
                {
                    result.AddRange(this.allowMultiSelect
                        ? this.searchTextBox.Text.Split(';').Select(name => name.Trim()).Where(name => name.Length > 0)
                        : new[] { this.searchTextBox.Text.Trim() });
                }
                return result;
            }
        }

        private void FillList()
        {
            string filter = this.searchTextBox.Text.Trim();
            this.peopleListBox.BeginUpdate();
            this.peopleListBox.Items.Clear();
            foreach (string name in this.people)
            {
                if (filter.Length == 0 || name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    this.peopleListBox.Items.Add(name);
            }
            this.peopleListBox.EndUpdate();
        }
    }
}
