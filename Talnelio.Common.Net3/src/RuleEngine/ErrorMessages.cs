namespace Talnelio.Common.RuleEngine
{
    /// <summary>
    /// Messages of the exceptions the rule engine throws.
    /// </summary>
    internal static class ErrorMessages
    {
        internal const string RuleConditionIsIncomplete = "The rule condition is incomplete and cannot be evaluated.";
        internal const string RuleActionIsIncomplete = "The rule action is incomplete and cannot be executed.";
    }
}
