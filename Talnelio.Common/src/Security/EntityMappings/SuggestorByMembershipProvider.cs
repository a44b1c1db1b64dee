using System.Collections.Generic;

namespace Talnelio.Common.Security.EntityMappings
{
    /// <summary>
    /// Suggests the forms-based (membership provider) users whose login equals the given entity's
    /// login, whatever provider either side names: "i:0#.f|provider|jsmith" and "provider:jsmith"
    /// both stand for the login "jsmith"; a name without a provider is its own login.
    /// Only users that name a membership provider are suggested.
    /// </summary>
    public class SuggestorByMembershipProvider : IEntityMappingSuggestor
    {
        private const string ClaimsFormsPrefix = "i:0#.f|";

        private int _priority;

        private readonly Dictionary<string, SecurityEntityCollection> _byLogins =
            new Dictionary<string, SecurityEntityCollection>();

        public SuggestorByMembershipProvider()
        {
            Priority = 4;
        }

        /// <summary>
        /// The login of a name that names a membership provider, in lower case; null for any other
        /// name.
        /// </summary>
        public static string GetProviderLogin(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.StartsWith(ClaimsFormsPrefix))
            {
                var parts = name.Substring(ClaimsFormsPrefix.Length).Split('|');
                return parts.Length == 2 && parts[1].Length > 0 ? parts[1].ToLowerInvariant() : null;
            }

            // "provider:login"; a claims name of another kind ("c:0+.w|...") or a path is no
            // provider name.
            int colon = name.IndexOf(':');
            if (colon <= 0 || colon == name.Length - 1 || name.IndexOfAny(new[] { '|', '\\', '/' }) >= 0) return null;
            return name.Substring(colon + 1).ToLowerInvariant();
        }

        public void AddEntity(SecurityEntity entity)
        {
            if (entity is Group) return;
            var login = GetProviderLogin(entity.Name);
            if (login == null) return;
            if (!_byLogins.ContainsKey(login))
                _byLogins[login] = new SecurityEntityCollection(1);

            _byLogins[login].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            if (entity is Group || string.IsNullOrEmpty(entity.Name)) yield break;
            var login = GetProviderLogin(entity.Name) ?? entity.Name.ToLowerInvariant();
            if (!_byLogins.TryGetValue(login, out SecurityEntityCollection objs)) yield break;

            foreach (var o in objs)
            {
                yield return o;
            }
        }

        public string Title => "Suggest by membership provider login";

        public string Name => nameof(SuggestorByMembershipProvider);

        public int Priority
        {
            get => _priority;
            set => _priority = value;
        }
    }
}
