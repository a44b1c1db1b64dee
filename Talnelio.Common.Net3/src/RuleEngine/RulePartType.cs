/*
 * Marks a rule part as either a condition or an action.
 */
namespace Talnelio.Common.RuleEngine
{
    public enum RulePartType
    {
        Condition = 0,
        Action = 1,
    }
}
