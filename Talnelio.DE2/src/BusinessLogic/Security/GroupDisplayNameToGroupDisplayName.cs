/*
 * Matches groups by display name: each overload turns any Group argument into its DisplayName and
 * passes the two strings to the base GroupMatchingRule comparison.
 */
using Talnelio.Common.Security;
namespace Talnelio.DE2.BusinessLogic.Security
{
    public class GroupDisplayNameToGroupDisplayName : GroupMatchingRule
    {
        public override bool IsMatching(string source, Group target)
        {
            return base.IsMatching(source, target.DisplayName);
        }

        public override bool IsMatching(Group source, string target)
        {
            return base.IsMatching(source.DisplayName, target);
        }

        public override bool IsMatching(Group source, Group target)
        {
            return base.IsMatching(source.DisplayName, target.DisplayName);
        }
    }
}
