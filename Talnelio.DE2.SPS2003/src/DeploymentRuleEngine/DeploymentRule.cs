/*
 * A deployment rule that keeps its conditions and actions sorted by Priority. Handlers attached in
 * RegisterEvents re-sort a list each time an item is added to it. RegisterEvents runs from the
 * constructor and, through OnDeserialized, after data-contract deserialization, which does not run
 * constructors, so deserialized rules keep the same ordering. Clone deep-copies the rule's parts
 * into a freshly constructed rule.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    [DataContract(Name = "DeploymentRule", Namespace = "DRE")]
    public class DeploymentRule : Rule
    {
        public DeploymentRule() : this(string.Empty, string.Empty, true) { }
        public DeploymentRule(string title) : this(title, string.Empty, true) { }
        public DeploymentRule(string title, string description) : this(title, description, true) { }

        public DeploymentRule(string title, string description, bool isEnabled)
            : base(title, description, isEnabled)
        {
            RegisterEvents(new StreamingContext());
        }

        /// <summary>
        /// Serialization must invoke all serialize-deserialize-methods in inherited classes.
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        internal void RegisterEvents(StreamingContext context)
        {
            Conditions.ConditionAdded += Conditions_ConditionAdded;
            Actions.ActionAdded += Actions_ActionAdded;
            Conditions.Sort(new RuleConditionComparer());
            Actions.Sort(new RuleActionComparer());
        }

        private void Actions_ActionAdded(object sender, RuleActionEventArgs e)
        {
            Actions.Sort(new RuleActionComparer());
        }

        private void Conditions_ConditionAdded(object sender, RuleConditionEventArgs e)
        {
            Conditions.Sort(new RuleConditionComparer());
        }

        #region ICloneable Members

        /// <summary>
        /// The copy is built through the full constructor, so its handlers are already attached and
        /// every Add below re-sorts. Each part is cast, so a part that is not a DeploymentAction or
        /// DeploymentCondition makes the cast throw.
        /// </summary>
        public object Clone()
        {
            DeploymentRule newRule = new DeploymentRule(Title, Description, Enabled);

            // clone all actions
            foreach (DeploymentAction action in Actions)
                newRule.Actions.Add((DeploymentAction)action.Clone());

            // clone all conditions
            foreach (DeploymentCondition condition in Conditions)
                newRule.Conditions.Add((DeploymentCondition)condition.Clone());

            return newRule;
        }

        /// <summary>
        /// Only the actions get the old-to-new project ID map; the conditions are left unchanged.
        /// </summary>
        internal void ReplaceProjectIDs(Dictionary<Guid, Guid> oldProjectIdToNewProjectId)
        {
            foreach (RuleAction action in Actions)
            { 
                action.ReplaceProjectIDs(oldProjectIdToNewProjectId);
            }
        }

        #endregion
    }
}
