/*
 * Orders rule conditions ascending by Priority, so a DeploymentRule sort puts the lowest value
 * first.
 */
using System.Collections.Generic;
using Talnelio.Common.RuleEngine;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public class RuleConditionComparer : IComparer<RuleCondition>
    {
        public int Compare(RuleCondition x, RuleCondition y)
        {
            return x.Priority.CompareTo(y.Priority);
        }
    }
}
