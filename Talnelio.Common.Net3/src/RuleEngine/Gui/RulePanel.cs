using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.Common.RuleEngine.Gui
{
    /// <summary>
    /// Shows one rule as a column of link labels, conditions first and then actions, and rebuilds
    /// them whenever the rule reports a change or an accepted change.
    /// </summary>
    public class RulePanel : Panel
    {
        Rule _rule;

        /// <summary>
        /// Editors are cached per rule part so a redisplay reuses them; the cache is emptied only
        /// when the displayed rule is replaced.
        /// </summary>
        readonly Dictionary<RulePart, IRuleEditor> _editors = new Dictionary<RulePart, IRuleEditor>();
        System.ComponentModel.IContainer components;

        public RulePanel()
        {
            BorderStyle = BorderStyle.FixedSingle;
            AutoScroll = true;
        }

        /// <summary>
        /// raised upon a change to the rule
        /// </summary>
        public event EventHandler<RuleEventArgs> RuleModified;

        /// <summary>
        /// clears panel rule-display and displays new rule requested by user
        /// </summary>
        /// <param name="rule"></param>
        public void DisplayRule(Rule rule)
        {
            this.DisplayRule(rule, false);
        }

        /// <summary>
        /// clears panel rule-display and displays new rule requested by user,
        /// with option to disable/enable rule-editors which causes conditions-field and actions-field, to diaplay grayed out
        /// </summary>
        /// <param name="rule"></param> rule to display
        /// <param name="ruleIsDisabled"></param> if true, will display all rule-edtors disabled
        public void DisplayRule(Rule rule, bool ruleIsDisabled)
        {
            //localVar
            bool isFirst;

            // If the rule is different, detach from it and attach to the new one.
            if (_rule != rule)
            {
                // Remove helpers from the old rule.
                if (_rule != null)
                {
                    // Editing on the outgoing rule is ended and the editor cache dropped before
                    // unsubscribing, so no editor built for the old rule is reused for the new
                    // one.
                    _rule.EndEdit();
                    EndPotentialRuleEdit();
                    if (_rule != null)
                    {
                        // Unsubscribing with a new delegate instance works because delegate
                        // removal matches on target and method, not on instance.
                        _rule.RuleModified -= new EventHandler(Rule_RuleModified);
                        _rule.RuleModificationAccepted -= new EventHandler(Rule_RuleModificationAccepted);
                    }
                }

                // Passing null detaches from the current rule and leaves the panel empty.
                _rule = rule;
                if (_rule != null)
                {
                    _rule.RuleModified += new EventHandler(Rule_RuleModified);
                    _rule.RuleModificationAccepted += new EventHandler(Rule_RuleModificationAccepted);
                }
            }//if rule change

            // Every redisplay starts from an empty panel, including a redisplay of the same rule.
            this.Controls.Clear();

            if (_rule == null)
                return;
            else
            {
                // Labels stack downward from a 4 pixel margin, 16 pixels apart: the third label
                // sits at Y = 4 + 2 * 16 = 36.
                Point p = new Point(4,4);

                //inits condition-editor
                if (rule.Conditions.Count > 0)
                {
                    // Only the first label in each group gets the first-label form, so conditions
                    // and actions each have their own leading label.
                    isFirst = true;
                    foreach (RuleCondition condition in rule.Conditions)
                    {
                        // Get the editor for the specified rule part.
                        IRuleEditor ed;
                        if (_editors.TryGetValue(condition, out ed) == false)
                        {
                            ed = condition.GetEditor();
                            if (ed != null)
                                _editors.Add(condition, ed);
                        }
                        // Parts whose editor is null are skipped and take no vertical space.
                        if (ed != null)
                        {
                            LinkLabel ll = ed.GetEventLabel(isFirst);
                            ll.Location = new Point(p.X, p.Y);
                            this.Controls.Add(ll);
                            ll.AutoSize = true;
                            ll.BackColor = System.Drawing.Color.Transparent;
                            p.Y += 16;
                            ll.Enabled = !ruleIsDisabled;
                            ll.TabStop = true;
                            isFirst = false;
                        }
                    }
                }//end-init conditions


                if (rule.Actions.Count > 0)
                {
                    // Actions continue from the Y position where the conditions ended rather than
                    // restarting at the top.
                    isFirst = true;
                    foreach (RuleAction action in rule.Actions)
                    {
                        IRuleEditor ed;

                        // Get the editor for the specified rule part.
                        if (_editors.TryGetValue(action, out ed) == false)
                        {
                            ed = action.GetEditor();
                            if (ed != null)
                                _editors.Add(action, ed);
                        }

                        if (ed != null)
                        {
                            LinkLabel ll = ed.GetEventLabel(isFirst);
                            ll.Location = new Point(p.X, p.Y);
                            this.Controls.Add(ll);
                            ll.AutoSize = true;
                            ll.BackColor = System.Drawing.Color.Transparent;
                            p.Y += 16;
                            ll.Enabled = !ruleIsDisabled;
                            isFirst = false;
                        }
                    }
                }//end-init actions


            }//if rule
        }

        void Rule_RuleModified(object sender, EventArgs e)
        {
            ////inits handler for rule modified
            EventHandler<RuleEventArgs> handler = this.RuleModified;
            if (handler != null)
            {
                // The rule itself is passed as sender and is also carried in the event args.
                handler(this._rule, new RuleEventArgs(this._rule));
            }

            // redisplay
            DisplayRule(_rule);
        }

        void Rule_RuleModificationAccepted(object sender, EventArgs e)
        {
            DisplayRule(_rule);
        }

        /// <summary>
        /// Removes the references to the rule-part editors.
        /// </summary>
        void EndPotentialRuleEdit()
        {
            _editors.Clear();
        }

        /// <summary>
        /// Child labels follow the panel's enabled state, overriding the disabled state set by
        /// DisplayRule.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            foreach (Control ctl in this.Controls)
                ctl.Enabled = this.Enabled;
        }

        /// <summary>
        /// Only RuleModified is detached here; RuleModificationAccepted still triggers redisplays
        /// while not listening.
        /// </summary>
        public void StopListeningToRuleEvents()
        {
            if (_rule != null)
            {
                _rule.RuleModified -= new EventHandler(Rule_RuleModified);
                _rule.EndEdit();
                _rule.BeginEdit();
            }
        }

        /// <summary>
        /// Displaying null first forces a full detach and reattach, so RuleModified is subscribed
        /// again and the editor cache starts empty.
        /// </summary>
        public void StartListeningToRuleEvents()
        {
            if (_rule != null)
            {
                Rule rule = _rule;
                this.DisplayRule(null);
                this.Enabled = true;
                DisplayRule(rule);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }

    /// <summary>
    /// rule-data-holder
    /// </summary>
    public class RuleEventArgs : EventArgs
    {
        public Rule Rule;
        public RuleEventArgs(Rule rule)
        {
            Rule = rule;
        }
    }
}
