/*
 * Runs a list of other deployment rules as a single action. It stores only the rules' ids and
 * resolves them again against the parent rule's rule set each time Rules is read. The constructor
 * and the Rules setter turn rule objects into the serialized id list, and ConcreteExecute runs
 * each resolved rule that reports itself complete. BeginEdit copies the id list, CancelEdit puts
 * that copy back, and EndEdit discards it. The in-edit flag makes repeated or out-of-order calls
 * return without doing anything. ReplaceProjectIDs remaps the stored ids through a lookup table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [DataContract(Name = "ExecuteRules", Namespace = "DRE")]
    [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.ExecuteRulesEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    public class ExecuteRules : DeploymentAction
    {
        #region ------------------ Fields ------------------

        /// <summary>
        /// Only the ids are serialized. The rule objects are looked up again through ParentRule on
        /// every read of Rules.
        /// </summary>
        [DataMember(Name = "Rules")]
        private List<Guid> _rulesIds;
        /// <summary>
        /// Snapshot of the id list, taken by BeginEdit and used by CancelEdit to undo changes.
        /// </summary>
        private Data _data;
        private bool _inEdit = false;

        #endregion ------------------ Fields ------------------


        #region ------------------ Constructor ------------------

        /// <summary>
        /// A null list leaves an empty id list instead of going through the setter, which reads
        /// value.Count.
        /// </summary>
        public ExecuteRules(List<DeploymentRule> rules)
        {
            if (rules != null)
                Rules = rules;
            else
                _rulesIds = new List<Guid>(0);
        }
        #endregion ------------------ Constructor ------------------


        protected override
        void ConcreteExecute(DE2.SPS2003.DeployItemsOptions options, InfoItem item)
        {
            // Rules builds a fresh list on each access, so this loop runs against the rules found
            // at call time. Incomplete rules are skipped without notice.
            foreach (DeploymentRule r in Rules)
            {
                if (r.IsComplete)
                    r.Execute(options, item);
            }
        }


        #region ------------------ Overriden Implementation ------------------

        #region IRulePart Member
        public override bool IsComplete
        {
            get
            {
                // Completeness depends on the ids resolving. With no parent rule or rule set,
                // Rules is empty and the action counts as incomplete even if ids are stored.
                return Rules != null && Rules.Count > 0;
            }
        }
        #endregion IRulePart Member

        /// <summary>
        /// Gets or sets the rules to execute.
        /// </summary>
        public List<DeploymentRule> Rules
        {
            get
            {
                List<DeploymentRule> rules = new List<DeploymentRule>();

                if (ParentRule == null || ParentRule.RulesSet == null)
                    return rules;

                // The output keeps the order of _rulesIds. Ids with no matching rule are dropped,
                // and every rule in the set whose id matches is added.
                foreach (Guid ruleId in _rulesIds)
                {
                    foreach (DeploymentRule rule in ParentRule.RulesSet.AllRules)
                    {
                        if (rule.Id == ruleId)
                            rules.Add(rule);
                    }
                }
                return rules;
            }
            set
            {
                _rulesIds = new List<Guid>(value.Count);

                foreach (DeploymentRule r in value)
                {
                    _rulesIds.Add(r.Id);
                }
                RaiseActionModified();
            }
        }

        public static ExecuteRules Default
        {
            get
            {
                return new ExecuteRules(null);
            }
        }

        public override double Priority
        {
            get { return 1900; }
        }

        /// <summary>
        /// A stored id is kept only if the table maps it to a non-empty Guid. For example, ids {A,
        /// B} with a table {A→C} become {C}, and B is removed.
        /// </summary>
        public override void ReplaceProjectIDs(
            Dictionary<Guid, Guid> oldProjectIdToNewProjectId)
        {
            List<Guid> newData = new List<Guid>();

            foreach (Guid id in _rulesIds)
            {
                Guid newId = Guid.Empty;

                if (oldProjectIdToNewProjectId.ContainsKey(id))
                {
                    newId = oldProjectIdToNewProjectId[id];
                }

                if (newId != Guid.Empty)
                {
                    newData.Add(newId);
                }
            }
            _rulesIds = newData;
        }
        #region IEditableRulePart Members
        private struct Data
        {
            internal List<Guid> rules;
        }

        /// <summary>
        /// Copies the list so later changes to _rulesIds do not alter the snapshot.
        /// </summary>
        public override void BeginEdit()
        {
            if (_inEdit)
                return;

            _data = new Data();
            if (_rulesIds != null)
            {
                _data.rules = new List<Guid>(_rulesIds);
            }
            else
            {
                _data.rules = new List<Guid>(0);
            }

            _inEdit = true;
        }

        public override void EndEdit()
        {
            if (_inEdit == false)
                return;

            // Commit keeps the current ids and only discards the snapshot.
            _data.rules.Clear();
            _data.rules = null;

            _data = new Data();
            _inEdit = false;

            RaiseActionModified();
        }

        public override void CancelEdit()
        {
            if (_inEdit == false)
                return;

            // Restores from a copy of the snapshot before the snapshot list is cleared below, so
            // that Clear does not empty the restored ids.
            if (_data.rules != null)
            {
                _rulesIds = new List<Guid>(_data.rules);
            }
            else
            {
                _rulesIds = new List<Guid>(0);
            }

            _data.rules.Clear();
            _data.rules = null;
            _data = new Data();

            _inEdit = false;

            RaiseActionModified();
        }
        #endregion IEditableRulePart Members

        #endregion ------------------ Overriden Implementation ------------------

    }
}
