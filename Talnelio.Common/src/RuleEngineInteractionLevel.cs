/*
 * Rule engine levels are numbered 1 to 4 with no zero member, so a default-initialized value holds
 * 0, which matches no name; mapping-dialog choices are numbered from 0.
 */
namespace Talnelio.Common
{
    public enum RuleEngineInteractionLevel
    {
        NoRuleEngine = 1,
        GenerateSuggestions = 2,
        ConflictsOnly = 3,
        FullRuleEngine = 4
    }

    public enum ShowMappingDialogs
    {
        Always = 0,
        AnyUnmapped = 1,
        DefaultUnmapped = 2
    }
}
