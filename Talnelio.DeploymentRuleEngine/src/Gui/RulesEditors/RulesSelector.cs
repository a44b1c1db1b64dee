/*
 * Shows a modal dialog listing the rules of a rule set as checkable rows, with their title and
 * description, and hands the checked rules back to the caller. The constructor builds the controls
 * before filling the list, because LoadRules writes into listViewRules. Each row's Tag holds its
 * rule, and SelectedRules reads the rules back from the Tag. Closing with OK is refused while no
 * row is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine;
using Talnelio.DeploymentRuleEngine.MessageBoxes;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class RulesSelector : Form
  {
    private IContainer components;
    private Button buttonCancel;
    private Button buttonOK;
    private Label labelValue;
    private ListView listViewRules;
    private ColumnHeader columnHeaderTitle;
    private ColumnHeader columnHeaderDescription;

    public RulesSelector(RulesSet ruleSet, ICollection<DeploymentRule> selectedRules, Rule currentRule)
    {
      this.InitializeComponent();
      this.LoadRules(ruleSet, selectedRules, currentRule);
    }

    /// <summary>
    /// ruleSet and selectedRules must be non-null, because both are dereferenced here. A rule
    /// starts checked only when selectedRules.Contains reports it.
    /// </summary>
    private void LoadRules(RulesSet ruleSet, ICollection<DeploymentRule> selectedRules, Rule currentRule)
    {
      this.listViewRules.Items.Clear();
      foreach (DeploymentRule allRule in ruleSet.AllRules)
      {
        // The rule passed as currentRule gets no row, so it can never come back through
        // SelectedRules.
        if (allRule != currentRule)
        {
          ListViewItem listViewItem = new ListViewItem(new string[2]
          {
            allRule.Title,
            allRule.Description
          });
          // Tag is the only link from a row back to its rule, and SelectedRules casts it straight
          // back to DeploymentRule.
          listViewItem.Tag = allRule;
          if (selectedRules.Contains(allRule))
            listViewItem.Checked = true;
          this.listViewRules.Items.Add(listViewItem);
        }
      }
    }

    /// <summary>
    /// Builds a new list on each read, in the order the checked rows appear in the list view rather
    /// than the order of selectedRules.
    /// </summary>
    public List<DeploymentRule> SelectedRules
    {
      get
      {
        List<DeploymentRule> deploymentRuleList = new List<DeploymentRule>(this.listViewRules.CheckedItems.Count);
        foreach (ListViewItem checkedItem in this.listViewRules.CheckedItems)
          deploymentRuleList.Add((DeploymentRule) checkedItem.Tag);
        return deploymentRuleList;
      }
    }

    /// <summary>
    /// Runs on every close. Only an OK close with zero checked rows shows the message and sets
    /// e.Cancel, which keeps the dialog open. Any other result closes it.
    /// </summary>
    private void DeploymentPropertySelector_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (this.DialogResult == DialogResult.OK && this.listViewRules.CheckedItems.Count == 0)
      {
        MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustSelectAtLeastOneRule");
        e.Cancel = true;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.buttonCancel = new Button();
      this.buttonOK = new Button();
      this.labelValue = new Label();
      this.listViewRules = new ListView();
      this.columnHeaderTitle = new ColumnHeader();
      this.columnHeaderDescription = new ColumnHeader();
      this.SuspendLayout();
      this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonCancel.DialogResult = DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(278, 164);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 7;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonOK.DialogResult = DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(197, 164);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 6;
      this.buttonOK.Text = "OK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.labelValue.AutoSize = true;
      this.labelValue.Location = new System.Drawing.Point(12, 9);
      this.labelValue.Name = "labelValue";
      this.labelValue.Size = new System.Drawing.Size(65, 13);
      this.labelValue.TabIndex = 0;
      this.labelValue.Text = "Select rules:";
      this.listViewRules.CheckBoxes = true;
      this.listViewRules.Columns.AddRange(new ColumnHeader[2]
      {
        this.columnHeaderTitle,
        this.columnHeaderDescription
      });
      this.listViewRules.Location = new System.Drawing.Point(12, 25);
      this.listViewRules.Name = "listViewRules";
      this.listViewRules.Size = new System.Drawing.Size(341, 133);
      this.listViewRules.TabIndex = 8;
      this.listViewRules.UseCompatibleStateImageBehavior = false;
      this.listViewRules.View = View.Details;
      this.columnHeaderTitle.Text = "Title";
      this.columnHeaderTitle.Width = 100;
      this.columnHeaderDescription.Text = "Description";
      this.columnHeaderDescription.Width = 200;
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(365, 199);
      this.Controls.Add(this.listViewRules);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.labelValue);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "RulesSelector";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Rules Selector";
      this.FormClosing += new FormClosingEventHandler(this.DeploymentPropertySelector_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
