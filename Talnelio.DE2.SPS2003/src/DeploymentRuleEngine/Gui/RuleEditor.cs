/*
 * Edits one DeploymentRule in a modal dialog. The constructor opens an edit session on the rule
 * and caches its title, description and enabled flag, then DisplayRule fills the text boxes, both
 * part lists and the rule panel. Adding or deleting conditions and actions changes the rule's
 * collections at once, while general-field edits only update the cache. Any change enables Apply,
 * which writes the cache into the rule and commits and reopens the edit sessions of the rule and
 * its rule set. On closing, Cancel calls CancelEdit; any other result writes the fields and calls
 * EndEdit.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
    public partial class RuleEditor : Form
    {
        /// <summary>
        /// Passing null makes the editor work on a newly built rule.
        /// </summary>
        public RuleEditor()
            : this(null)
        {
        }

        /// <summary>
        /// These cached values are what DisplayRule puts back into the boxes, so unapplied typing
        /// survives the redraw after a part is added or removed.
        /// </summary>
        string _description = string.Empty;
        string _title = string.Empty;
        private readonly DeploymentRule _rule;
        private bool _enabled;

        public RuleEditor(DeploymentRule rule)
        {
            InitializeComponent();
            // A null rule is replaced by a new enabled rule built from the Messages strings.
            // BeginEdit comes before any change so that a Cancel on close can undo the session.
            _rule = rule ?? new DeploymentRule(Messages.NewRule, Messages.NewRuleDescription, true);
            _rule.BeginEdit();
            _description = _rule.Description;
            _title = _rule.Title;
            _enabled = _rule.Enabled;
            DisplayRule();
        }

        /// <summary>
        /// Both lists are cleared and rebuilt, so their order always follows the rule's
        /// collections; the general fields come from the cache, not from the rule.
        /// </summary>
        private void DisplayRule()
        {
            textBoxTitle.Text = _title;
            textBoxDescription.Text = _description;
            checkBoxEnabled.Checked = _enabled;

            rulePartsListViewConditions.Items.Clear();
            foreach (RuleCondition condition in _rule.Conditions)
            {
                rulePartsListViewConditions.Items.Add(new RulePartListViewItem(condition));
            }

            rulePartsListViewActions.Items.Clear();
            foreach (RuleAction action in _rule.Actions)
            {
                rulePartsListViewActions.Items.Add(new RulePartListViewItem(action));
            }

            rulePanel1.DisplayRule(_rule);
        }

        private void rulePartsListViewConditions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete stays enabled only while at least one item is selected.
            if (rulePartsListViewConditions.SelectedItems.Count == 0)
            {
                toolStripButtonDeleteCondition.Enabled = false;
                return;
            }
            toolStripButtonDeleteCondition.Enabled = true;
        }

        private void rulePartsListViewActions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (rulePartsListViewActions.SelectedItems.Count == 0)
            {
                toolStripButtonDeleteAction.Enabled = false;
                return;
            }
            toolStripButtonDeleteAction.Enabled = true;
        }

        private void RuleEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a Cancel result discards the session; any other result first copies the general
            // fields into the rule and then commits.
            if (DialogResult == DialogResult.Cancel)
            {
                _rule.CancelEdit();
                return;
            }
            UpdateRule();
            _rule.EndEdit();
        }

        private void UpdateRule()
        {
            _rule.Title = textBoxTitle.Text;
            _rule.Description = textBoxDescription.Text;
            _rule.Enabled = checkBoxEnabled.Checked;
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            // EditingAccepted runs after the fields are copied. The session is committed and
            // reopened at once, so later edits in this dialog stay inside a new session that
            // Cancel can still undo; the rule set gets the same commit-and-reopen.
            UpdateRule();
            _rule.EditingAccepted();

            _rule.EndEdit();
            _rule.BeginEdit();
            buttonApply.Enabled = false;
            _rule.RulesSet.EndEdit();
            _rule.RulesSet.BeginEdit();
        }

        private void GeneralInfoChanged(object sender, EventArgs e)
        {
            // The constructor sets these controls in DisplayRule before the form is created;
            // skipping those events keeps Apply disabled until the user really edits something.
            if (!Created)
            {
                return;
            }
            if (sender == textBoxTitle)
            {
                _title = textBoxTitle.Text;
            }
            if (sender == textBoxDescription)
            {
                _description = textBoxDescription.Text;
            }
            if (sender == checkBoxEnabled)
            {
                _enabled = checkBoxEnabled.Checked;
            }
            RuleModified();
        }

        private void rulePanel1_RuleModified(object sender, RuleEventArgs e)
        {
            RuleModified();
        }

        /// <summary>
        /// The Apply button's Enabled state is the only record of unapplied changes; Apply clears
        /// it again.
        /// </summary>
        private void RuleModified()
        {
            if (!buttonApply.Enabled)
            {
                buttonApply.Enabled = true;
            }
        }

        private void toolStripButtonNewCondition_Click(object sender, EventArgs e)
        {
            // Nothing changes unless the selector returns OK, and OfType adds only the selected
            // parts that are DeploymentCondition instances.
            using (RulePartSelectorForm partSelector = new RulePartSelectorForm(RulePartType.Condition, _rule))
            {
                if (partSelector.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                foreach (DeploymentCondition condition in partSelector.SelectedParts.OfType<DeploymentCondition>())
                {
                    _rule.Conditions.Add(condition);
                }

                DisplayRule();
                RuleModified();
            }
        }

        private void toolStripButtonNewAction_Click(object sender, EventArgs e)
        {
            using (RulePartSelectorForm partSelector = new RulePartSelectorForm(RulePartType.Action, _rule))
            {
                if (partSelector.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                foreach (DeploymentAction action in partSelector.SelectedParts.OfType<DeploymentAction>())
                {
                    _rule.Actions.Add(action);
                }
                DisplayRule();
                RuleModified();
            }
        }

        private void toolStripButtonDeleteCondition_Click(object sender, EventArgs e)
        {
            if (rulePartsListViewConditions.SelectedItems.Count == 0)
            {
                return;

            }

            // Parts are removed from the rule while the list view's selection is enumerated; the
            // list items themselves stay until DisplayRule rebuilds them afterwards.
            foreach (RulePartListViewItem item in rulePartsListViewConditions.SelectedItems)
            {
                _rule.Conditions.Remove(item.RulePart as RuleCondition);
            }
            DisplayRule();
            RuleModified();
        }

        private void toolStripButtonDeleteAction_Click(object sender, EventArgs e)
        {
            if (rulePartsListViewActions.SelectedItems.Count == 0)
            {
                return;

            }

            foreach (RulePartListViewItem item in rulePartsListViewActions.SelectedItems)
            {
                _rule.Actions.Remove(item.RulePart as RuleAction);
            }
            DisplayRule();
            RuleModified();
        }

        private void rulePartsListViewConditions_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A selects every item. Delete with no modifiers reuses the toolbar handler,
            // which returns at once when nothing is selected.
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
            {
                foreach (ListViewItem item in rulePartsListViewConditions.Items)
                {
                    item.Selected = true;
                }
            }
            else if (e.KeyCode == Keys.Delete && e.Modifiers == 0)
            {
                toolStripButtonDeleteCondition_Click(null, null);
            }
        }

        private void rulePartsListViewActions_KeyDown(object sender, KeyEventArgs e)
        {
            // Same key handling as the conditions list, for actions.
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
            {
                foreach (ListViewItem item in rulePartsListViewActions.Items)
                {
                    item.Selected = true;
                }
            }
            else if (e.KeyCode == Keys.Delete && e.Modifiers == 0)
            {
                toolStripButtonDeleteAction_Click(null, null);
            }
        }
    }
}
