using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Talnelio.Common.Security.EntityMappings
{
    /// <summary>
    /// Suggests the entities whose account matches the given entity's account, the account being
    /// what a regular expression takes out of any login form: "DOMAIN\jsmith", "jsmith@corp.com",
    /// "i:0#.w|domain\jsmith" and "i:0#.f|provider|jsmith" all give "jsmith". Users are only
    /// suggested for users, groups for groups.
    /// </summary>
    public class SuggestorByRegEx : IEntityMappingSuggestor
    {
        private static readonly Regex AccountPattern = new Regex(
            @"^(?:.*\|)?(?:[^\\/]*[\\/])?(?<account>[^@\\/|]+)(?:@.*)?$", RegexOptions.Compiled);

        private int _priority;

        private readonly Dictionary<string, SecurityEntityCollection> _byAccounts =
            new Dictionary<string, SecurityEntityCollection>();

        public SuggestorByRegEx()
        {
            Priority = 3;
        }

        /// <summary>
        /// The account part of a login in lower case, or null when the login has none.
        /// </summary>
        public static string GetAccount(string login)
        {
            if (string.IsNullOrEmpty(login)) return null;
            var match = AccountPattern.Match(login.Trim());
            return match.Success ? match.Groups["account"].Value.ToLowerInvariant() : null;
        }

        public void AddEntity(SecurityEntity entity)
        {
            var account = GetAccount(entity.Name);
            if (account == null) return;
            if (!_byAccounts.ContainsKey(account))
                _byAccounts[account] = new SecurityEntityCollection(1);

            _byAccounts[account].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            var account = GetAccount(entity.Name);
            if (account == null) yield break;
            if (!_byAccounts.TryGetValue(account, out SecurityEntityCollection objs)) yield break;

            foreach (var o in objs)
            {
                if ((o is Group) == (entity is Group))
                    yield return o;
            }
        }

        public string Title => "Suggest by account (regular expression)";

        public string Name => nameof(SuggestorByRegEx);

        public int Priority
        {
            get => _priority;
            set => _priority = value;
        }
    }
}
