using System.Collections.Generic;

namespace Talnelio.Common.Security.GroupMappings
{
    /// <summary>
    /// объект, который может подсказать подходящие группы для участника
    /// </summary>
    public class SuggestorByeRoomName : IGroupMappingSuggestor
    {
        private readonly Dictionary<string, GroupCollection> _groups = new Dictionary<string, GroupCollection>();
        public SuggestorByeRoomName()
        {
            Priority = 10;
        }

        public void AddEntity(Group group, string displayName)
        {
            if (group.DisplayName == null) return;
            // Only groups whose display name ends with one of the three site suffixes are indexed;
            // any other group is ignored.
            if (!group.DisplayName.EndsWith("(114)") && !group.DisplayName.EndsWith("(ALL)") && !group.DisplayName.EndsWith("(0114)")) return;
            // The key is the text after the last space, so "Lab 3 (ALL)" is stored under "(ALL)".
            // With no space, LastIndexOf gives -1 and the whole display name becomes the key.
            var key = group.DisplayName.Substring(group.DisplayName.LastIndexOf(' ') + 1);
            // Several groups share one suffix key, so each key holds a collection rather than a
            // single group.
            if (!_groups.ContainsKey(key)) _groups[key] = new GroupCollection(1);
            _groups[key].Add(group);
        }

        /// <summary>
        /// Возвращает группы
        /// </summary>
        ///<param name="entity">Участник, для которого нужно подобрать подходящие группы</param>
        /// <returns>Перечень подобранных для участника групп. Группы могут быть не в том же домене, что и исходная группа, а в любую другую ассоциированную. Для ассоциированных групп предоставляется только SamAccountName и DisplayName для получения Sid необходимо обращение к домену группы.</returns>
        public IEnumerable<Group> GetSuggestions(SecurityEntity entity)
        {
            var group = entity as Group;
            if (group == null) yield break;
            if (group.Name == null) yield break;
            string newName;
            // The suffix picks the bucket to search. It must be one of the three suffixes that
            // AddEntity indexes, or no bucket can match.
            if (group.DisplayName.EndsWith("(114)"))
            {
                newName = "(114)";
            }
            else if (group.DisplayName.EndsWith("(ALL)"))
            {
                newName = "(ALL)";
            }
            else if (group.DisplayName.EndsWith("(0114)"))
            {
                newName = "(0114)";
            }
            else
            {
                yield break;
            }
            // Everything before the last space is the room name: "Lab 3 (ALL)" gives "Lab 3".
            if (group.DisplayName.LastIndexOf(' ') < 0) yield break;
            var name = group.DisplayName.Substring(0, group.DisplayName.LastIndexOf(' '));
            // The room name is normalized before comparison, so the prefix test uses the
            // normalized form.
            name = Utils.GetValidGroupName(name);
            GroupCollection collection;
            if (!_groups.TryGetValue(newName, out collection)) yield break;
            foreach (var g in collection)
            {
                // This is a prefix match, not an equality test. A room name "Lab 3" also matches
                // "Lab 30 (ALL)" in the same bucket.
                if (!g.DisplayName.StartsWith(name)) continue;
                yield return g;
            }
        }

        /// <summary>
        /// Возвращает название функции
        /// </summary>
        public string Title { get { return "By Room Name"; } }

        /// <summary>
        /// Возвращает идентификатор функции
        /// </summary>
        public string Name { get { return "_SuggestorByeRoomName"; } }

        /// <summary>
        /// Приоритет функции. При изменении приоритета порядок вызова функций может измениться, порядок изменения приоритета в этом случае не гарантируется.
        /// </summary>
        public int Priority { get; set; }
    }
}
