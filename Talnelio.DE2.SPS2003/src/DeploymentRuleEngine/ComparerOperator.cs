/*
 * Defines three comparison operators, LessThan, Equals and GreaterThan, valued 0 to 2, each tagged
 * with its display name.
 */
using Talnelio.Common;


namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum ComparerOperator
    {
        [EnumDisplayNameAttribute(DisplayName = "Less Than")]
        LessThan,

        [EnumDisplayNameAttribute(DisplayName = "Equals")]
        Equals,

        [EnumDisplayNameAttribute(DisplayName = "Greater Than")]
        GreaterThan
    }
}
