/*
 * Converts between the operator symbols shown for deployment filters and the
 * DeploymentFilterCondition enum, in both directions.
 */
using System;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic
{
    public class DeploymentFilter
    {
        /// <summary>
        /// InBetween and IsBetween share BT's value, so Enum.Parse of either name yields BT, and
        /// both map back to "[ ]".
        /// </summary>
        public enum DeploymentFilterCondition
        {
            GT,
            LT,
            EQ,
            GE,
            LE,
            NE,
            BT,
            // The wizard and the option panels name "between" so.
            InBetween = BT, IsBetween = BT
        }

        /// <summary>
        /// Matches the symbol exactly. Any other text, including null, " &gt;" or "=&gt;", falls
        /// back to GT rather than failing.
        /// </summary>
        public static DeploymentFilterCondition GetConditionMapping(String condition)
        {
            switch (condition)
            {
                case ">":
                    return DeploymentFilterCondition.GT;
                case "<":
                    return DeploymentFilterCondition.LT;
                case "=":
                    return DeploymentFilterCondition.EQ;
                case ">=":
                    return DeploymentFilterCondition.GE;
                case "<=":
                    return DeploymentFilterCondition.LE;
                case "!=":
                    return DeploymentFilterCondition.NE;
                // The between symbol is bracket, space, bracket. "[]" without the space falls
                // through to GT.
                case "[ ]":
                    return DeploymentFilterCondition.BT;
                default:
                    return DeploymentFilterCondition.GT;
            }
        }

        /// <summary>
        /// Each of the seven values maps back to the symbol that produces it, so symbol to enum to
        /// symbol round-trips. A value outside the enum gives an empty string.
        /// </summary>
        public static string GetConditionMapping(DeploymentFilterCondition condition)
        {
            switch (condition)
            {
                case DeploymentFilterCondition.GT:
                    return ">";
                case DeploymentFilterCondition.LT:
                    return "<";
                case DeploymentFilterCondition.EQ:
                    return "=";
                case DeploymentFilterCondition.GE:
                    return ">=";
                case DeploymentFilterCondition.LE:
                    return "<=";
                case DeploymentFilterCondition.NE:
                    return "!=";
                case DeploymentFilterCondition.BT:
                    return "[ ]";
                default:
                    return "";
            }
        }
    }
}
