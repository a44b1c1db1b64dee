/*
 * Edits a SetEcmItemTemplateMap in a modal dialog. The map's source property name and entries are
 * copied into fields, and each entry is shown as a list view row (source value, target template,
 * prefer-existing flag) tagged with the entry. The user can add, remove and reorder rows, and
 * every edit changes the list view and _entries together so their orders match. Callers read
 * Entries and SourcePropertyName after an OK close, which the closing handler refuses when the
 * list is empty or the name is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.Actions;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public partial class EcmItemTemplateMapEditor : Form
  {
    private readonly List<EcmItemTemplateMapEntry> _entries;
    private string _sourcePropertyName;

    public EcmItemTemplateMapEditor()
      : this(null)
    {
      
    }
    public EcmItemTemplateMapEditor(SetEcmItemTemplateMap ecmItemTemplateMap)
    {
      InitializeComponent();

      // A null map or a null or empty name gives an empty string, so SourcePropertyName is never
      // null.
      if (ecmItemTemplateMap != null && !string.IsNullOrEmpty(ecmItemTemplateMap.SourcePropertyName))
        _sourcePropertyName = ecmItemTemplateMap.SourcePropertyName;
      else
        _sourcePropertyName = string.Empty;

      textBoxSourcePropertyName.Text = _sourcePropertyName;

      // Copies the collection, not the entries, so adds, removals and moves here leave the map's
      // own collection unchanged.
      if (ecmItemTemplateMap != null && ecmItemTemplateMap.Entries != null)
        _entries = new List<EcmItemTemplateMapEntry>(ecmItemTemplateMap.Entries);
      else
        _entries = new List<EcmItemTemplateMapEntry>(0);

      foreach (var entry in _entries)
      {
        var listViewItem = new ListViewItem(new[]
                                              {
                                                entry.SourcePropertyValue,
                                                entry.TargetServerTemplate.ToString(),
                                                entry.PreferExisting.ToString()
                                              });
        listViewItem.Tag = entry;

        listViewValues.Items.Add(listViewItem);
      }
    }

    /// <summary>
    /// Returns the live list, so callers see the edited order.
    /// </summary>
    public List<EcmItemTemplateMapEntry> Entries
    {
      get { return _entries; }
    }

    public string SourcePropertyName
    {
      get { return _sourcePropertyName; }
    }

    private void DeploymentPropertySelector_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Only an OK close is checked; both checks run, so two messages can appear before the close
      // is cancelled.
      if (this.DialogResult == DialogResult.OK)
      {
        if (listViewValues.Items.Count == 0)
        {
          MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");
          e.Cancel = true;
        }

        if (string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim()))
        {
          MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterA", "Source Property Name.");
          e.Cancel = true;
        }
      }
    }

    private void buttonAdd_Click(object sender, EventArgs e)
    {
      var entry = new EcmItemTemplateMapEntry();
      // Non-integer target text such as "abc" shows a message and adds nothing.
      if (!int.TryParse(textBoxTarget.Text, out entry.TargetServerTemplate))
      {
        MessageBoxManager.Instance.Show(this, "RuleEngine.TargetValueIsNotAValidListServerTemplate");
        return;
      }

      entry.SourcePropertyValue = textBoxSource.Text.Trim();
      entry.PreferExisting = checkBoxExisting.Checked;

      // What counts as a duplicate is decided by the entry type's equality.
      if (_entries.Contains(entry))
      {
        MessageBoxManager.Instance.Show(this, "RuleEngine.MappingHasSimilarEntry");
        return;
      }

      _entries.Add(entry);

      var listViewItem = new ListViewItem(new[]
                                            {
                                              entry.SourcePropertyValue,
                                              entry.TargetServerTemplate.ToString(),
                                              entry.PreferExisting.ToString()
                                            });
      listViewItem.Tag = entry;

      listViewValues.Items.Add(listViewItem);

      // Clearing fires textBoxValue_TextChanged, which disables Add until both boxes are filled
      // again.
      textBoxSource.Clear();
      textBoxTarget.Clear();
      checkBoxExisting.Checked = false;
      textBoxSource.Focus();
    }

    private void textBoxValue_TextChanged(object sender, EventArgs e)
    {
      buttonAdd.Enabled = !string.IsNullOrEmpty(textBoxSource.Text) && !string.IsNullOrEmpty(textBoxTarget.Text) && !string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim());
    }

    private void textBoxSourcePropertyNameValue_TextChanged(object sender, EventArgs e)
    {
      // Keeps the text untrimmed when it has any non-space character: "  " becomes empty, while "
      // Name " stays as typed.
      if (!string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim()))
        _sourcePropertyName = textBoxSourcePropertyName.Text;
      else
        _sourcePropertyName = string.Empty;
      buttonAdd.Enabled = !string.IsNullOrEmpty(textBoxSource.Text) && !string.IsNullOrEmpty(textBoxTarget.Text) && !string.IsNullOrEmpty(textBoxSourcePropertyName.Text.Trim());
    }

    private void listBoxValues_SelectedIndexChanged(object sender, EventArgs e)
    {
      buttonRemove.Enabled = (listViewValues.SelectedItems.Count > 0);
      buttonUp.Enabled = (listViewValues.SelectedItems.Count > 0 && listViewValues.SelectedItems[0].Index > 0);
      // Down needs the last selected row to be above the bottom row, and Up needs the first
      // selected row to be below the top.
      buttonDown.Enabled = (listViewValues.SelectedItems.Count > 0 && listViewValues.SelectedItems[listViewValues.SelectedItems.Count - 1].Index < (listViewValues.Items.Count - 1));
    }

    private void buttonRemove_Click(object sender, EventArgs e)
    {
      // Only the first selected row and the entry in its Tag are removed.
      if (listViewValues.SelectedItems.Count == 0)
        return;

      var entry = (EcmItemTemplateMapEntry)listViewValues.SelectedItems[0].Tag;
      listViewValues.Items.Remove(listViewValues.SelectedItems[0]);
      _entries.Remove(entry);
    }

    private void buttonUp_Click(object sender, EventArgs e)
    {
      // Ascending order moves the top row first, so the selection {1,3} becomes {0,2}; each row
      // moves one place up in both the list view and _entries.
      var indices = listViewValues.SelectedIndices.Cast<int>().ToList();
      indices.Sort();
      foreach(var i in indices)
      {
        var listViewItem = listViewValues.Items[i];
        var index = listViewItem.Index;

        listViewValues.Items.RemoveAt(index);
        listViewValues.Items.Insert(index - 1, listViewItem);

        var entry = (EcmItemTemplateMapEntry)listViewItem.Tag;

        _entries.RemoveAt(index);
        _entries.Insert(index - 1, entry);
      }
    }

    private void buttonDown_Click(object sender, EventArgs e)
    {
      // Descending order moves the bottom row first, so {2,4} becomes {3,5} without a moved row
      // displacing one that still has to move.
      var indices = listViewValues.SelectedIndices.Cast<int>().ToList();
      indices.Sort();
      indices.Reverse();
      foreach (var i in indices)
      {
        var listViewItem = listViewValues.Items[i];
        var index = listViewItem.Index;

        listViewValues.Items.RemoveAt(index);
        listViewValues.Items.Insert(index + 1, listViewItem);

        var entry = (EcmItemTemplateMapEntry)listViewItem.Tag;

        _entries.RemoveAt(index);
        _entries.Insert(index + 1, entry);
      }
    }
  }
}
