/*
 * Renders rules as their titles in parentheses: titles A and B give "(A, B)", and no rules give
 * "()".
 */
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public static class RulesListFormatter
    {
        public static string Format(this IEnumerable<DeploymentRule> rules)
        {
            return "(" + string.Join(", ", rules.Select(r => r.Title)) + ")";
        }
    }
}
