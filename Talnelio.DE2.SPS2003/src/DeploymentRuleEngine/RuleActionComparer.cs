/*
 * Orders rule actions ascending by Priority, so a DeploymentRule sort puts the lowest value first.
 */
using System.Collections.Generic;
using Talnelio.Common.RuleEngine;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public class RuleActionComparer : IComparer<RuleAction>
    {
        public int Compare(RuleAction x, RuleAction y)
        {
            return x.Priority.CompareTo(y.Priority);
        }
    }
}
