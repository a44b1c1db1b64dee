using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Editor for ECM Templates ID Map
    /// </summary>
    public partial class EcmItemTemplateMapAdvEditor : Form
    {
        /// <summary>
        /// Entries collection.
        /// </summary>
        private readonly List<EcmItemTemplateMapEntryAdv> _entries;
        /// <summary>
        /// Source property name.
        /// </summary>
        private string _sourcePropertyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="EcmItemTemplateMapAdvEditor"/> class.
        /// </summary>
        public EcmItemTemplateMapAdvEditor()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EcmItemTemplateMapAdvEditor"/> class.
        /// </summary>
        /// <param name="ecmItemTemplateMapAdv">Ecm Item template Map.</param>
        public EcmItemTemplateMapAdvEditor(SetEcmItemTemplateMapAdv ecmItemTemplateMapAdv)
        {
            InitializeComponent();

            // A null map or an empty name both start as an empty string, so the name is never
            // null.
            if (ecmItemTemplateMapAdv != null && !string.IsNullOrEmpty(ecmItemTemplateMapAdv.SourcePropertyName)) {
                _sourcePropertyName = ecmItemTemplateMapAdv.SourcePropertyName;
            }
            else {
                _sourcePropertyName = string.Empty;
            }
            textBoxSourcePropertyName.Text = _sourcePropertyName;

            if (ecmItemTemplateMapAdv != null && ecmItemTemplateMapAdv.Entries != null)
            {
                // The list is copied, so add, remove and reorder do not touch the map's own list
                // until the caller takes Entries.
                _entries = new List<EcmItemTemplateMapEntryAdv>(ecmItemTemplateMapAdv.Entries);
            }
            else
            {
                _entries = new List<EcmItemTemplateMapEntryAdv>(0);
            }

            //fill the listview
            foreach (var item in _entries)
            {
                var lvi = new ListViewItem( new string[] {
                    item.SourcePropertyValue,
                    item.TargetServerTemplate.ToString()
                });
                lvi.Tag = item;
                listViewValues.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Gets the entries.
        /// </summary>
        /// <value>The entries.</value>
        public List<EcmItemTemplateMapEntryAdv> Entries
        {
            get
            {
                return _entries;
            }
        }

        /// <summary>
        /// Gets the source property name.
        /// </summary>
        /// <value>The source property name.</value>
        public string SourcePropertyName
        {
            get
            {
                return _sourcePropertyName;
            }
        }

        #region Form event handlers

        /// <summary>
        /// Handles the FormClosing event of the DeploymentPropertySelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FormClosingEventArgs"/> instance containing the event data.</param>
        private void DeploymentPropertySelector_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Checks run only for OK, so Cancel always closes. Setting e.Cancel keeps the dialog
            // open with the user's edits.
            if (DialogResult == DialogResult.OK)
            {
                // At least one entry is checked first, then the property name. A whitespace-only
                // name counts as empty.
                if (listViewValues.Items.Count == 0)
                {
                    // Inform the user
                    MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");

                    e.Cancel = true;
                    return;
                }

                if (string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim()))
                {
                    // Inform the user
                    MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterA",
                        "Source Property Name.");

                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // TryParse writes straight into TargetServerTemplate, so it has to stay a field; a
            // property cannot be passed as out. With the default integer style, " 12 " parses to
            // 12, while "abc" and values past Int32 range are rejected.
            EcmItemTemplateMapEntryAdv entry = new EcmItemTemplateMapEntryAdv();
            if(!Int32.TryParse(textBoxTarget.Text, out entry.TargetServerTemplate))
            {
                         // Inform the user
                MessageBoxManager.Instance.Show(this, "RuleEngine.TargetValueIsNotAValidListServerTemplate");
                return;
            }

            entry.SourcePropertyValue = textBoxSource.Text.Trim();

            // Whether two entries count as duplicates depends on how EcmItemTemplateMapEntryAdv
            // defines equality.
            if (_entries.Contains(entry))
            {
                // Inform the user
                MessageBoxManager.Instance.Show(this, "RuleEngine.MappingHasSimilarEntry");

                return;
            }
            _entries.Add(entry);
            var lvi = new ListViewItem( new string[] {
                entry.SourcePropertyValue,
                entry.TargetServerTemplate.ToString()
            });
            lvi.Tag = entry;
            listViewValues.Items.Add(lvi);

            // Clearing both boxes raises TextChanged, which disables Add until a new pair is
            // typed.
            textBoxSource.Clear();
            textBoxTarget.Clear();
            textBoxSource.Focus();
        }

        /// <summary>
        /// Handles the TextChanged event of the textBoxValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void textBoxValue_TextChanged(object sender, EventArgs e)
        {
            // Add needs a source value, a target and a non-blank property name, so no entry can be
            // added before the name is set.
            buttonAdd.Enabled = !string.IsNullOrEmpty(textBoxSource.Text) && !string.IsNullOrEmpty(textBoxTarget.Text) && !string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim());
        }

        /// <summary>
        /// Handles the TextChanged event of the textBoxSourcePropertyNameValue.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void textBoxSourcePropertyNameValue_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim())) {
                // A non-blank name is kept untrimmed. A whitespace-only name is stored as empty,
                // which the OK check then rejects.
                _sourcePropertyName = textBoxSourcePropertyName.Text;
            }
            else {
                _sourcePropertyName = string.Empty;
            }
            buttonAdd.Enabled = !string.IsNullOrEmpty(textBoxSource.Text) && !string.IsNullOrEmpty(textBoxTarget.Text) && !string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim());
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the listBoxValues control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void listBoxValues_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonRemove.Enabled = listViewValues.SelectedItems.Count > 0;
            // Up requires the topmost selected row not to be first, and Down requires the
            // bottommost not to be last. Then every selected row can move one place without
            // leaving the list.
            buttonUp.Enabled = listViewValues.SelectedItems.Count > 0 && listViewValues.SelectedItems[0].Index > 0;
            buttonDown.Enabled = listViewValues.SelectedItems.Count > 0 &&
                listViewValues.SelectedItems[listViewValues.SelectedItems.Count - 1].Index < listViewValues.Items.Count - 1;
        }

        /// <summary>
        /// Handles the Click event of the buttonRemove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonRemove_Click(object sender, EventArgs e)
        {
            if (listViewValues.SelectedItems.Count == 0)
            {
                return;
            }

            // The entry is found through Tag, not position, and removed from both the list view
            // and _entries.
            var entry = (EcmItemTemplateMapEntryAdv)listViewValues.SelectedItems[0].Tag;
            listViewValues.Items.Remove(listViewValues.SelectedItems[0]);
            _entries.Remove(entry);
        }

        /// <summary>
        /// Handles with buttonUp_Click
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonUp_Click(object sender, EventArgs e)
        {
            var indices = listViewValues.SelectedIndices.Cast<int>().ToList();
            // Ascending order keeps a selected block together. With rows 2 and 3 selected, 2 moves
            // to 1 and then 3 moves to 2, so the selection ends at 1 and 2.
            indices.Sort();
            foreach (var index in indices)
            {
                var lvi = listViewValues.Items[index];
                var previndex = lvi.Index;
                listViewValues.Items.RemoveAt(previndex);
                listViewValues.Items.Insert(previndex - 1, lvi);
                var entry = (EcmItemTemplateMapEntryAdv)lvi.Tag;
                // This uses the same index as the list view, which relies on _entries matching the
                // row order.
                _entries.RemoveAt(previndex);
                _entries.Insert(previndex - 1, entry);
            }
        }

        /// <summary>
        /// Handles with buttonDown_Click
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonDown_Click(object sender, EventArgs e)
        {
            var indices = listViewValues.SelectedIndices.Cast<int>().ToList();
            indices.Sort();
            // Descending order is the mirror of buttonUp: the lowest selected row moves first, so
            // a selected block moves down intact.
            indices.Reverse();
            foreach (var index in indices)
            {
                var lvi = listViewValues.Items[index];
                var previndex = lvi.Index;
                listViewValues.Items.RemoveAt(previndex);
                listViewValues.Items.Insert(previndex + 1, lvi);
                var entry = (EcmItemTemplateMapEntryAdv)lvi.Tag;
                _entries.RemoveAt(previndex);
                _entries.Insert(previndex + 1, entry);
            }
        }
        #endregion
    }
}
