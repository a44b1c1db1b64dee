using System.Collections.Generic;

namespace Talnelio.Common.Security.GroupMappings
{
    /// <summary>
    /// объект, который может подсказать подходящие группы для участника
    /// </summary>
    public class SuggestorById : IGroupMappingSuggestor
    {
        private readonly Dictionary<string, GroupCollection> _groups = new Dictionary<string, GroupCollection>();
        public SuggestorById()
        {
            // 1 is the lowest priority value among these suggestors (by name 5, by room name 10).
            Priority = 1;
        }

        public void AddEntity(Group group, string displayName)
        {
            if (group.Uid == null) return;
            // Only ADGroup instances with a Uid are indexed. Entities of other types can still be
            // looked up, but they only find indexed AD groups.
            if (!(group is ADGroup)) return;
            // Duplicate Uids are kept, so one Uid can return several groups.
            if (!_groups.ContainsKey(group.Uid)) _groups[group.Uid] = new GroupCollection(1);
            _groups[group.Uid].Add(group);
        }

        /// <summary>
        /// Возвращает группы
        /// </summary>
        ///<param name="entity">Участник, для которого нужно подобрать подходящие группы</param>
        /// <returns>Перечень подобранных для участника групп. Группы могут быть не в том же домене, что и исходная группа, а в любую другую ассоциированную. Для ассоциированных групп предоставляется только SamAccountName и DisplayName для получения Sid необходимо обращение к домену группы.</returns>
        public IEnumerable<Group> GetSuggestions(SecurityEntity entity)
        {
            // The lookup accepts any SecurityEntity, not only groups; an entity without a Uid
            // yields nothing.
            if (entity.Uid == null) yield break;
            GroupCollection groups;
            // The Uid must match exactly, with the dictionary's default ordinal, case-sensitive
            // comparison.
            if (!_groups.TryGetValue(entity.Uid, out groups)) yield break;
            foreach (var group in groups)
            {
                yield return group;
            }
        }

        /// <summary>
        /// Возвращает название функции
        /// </summary>
        public string Title { get { return "By Uid"; } }

        /// <summary>
        /// Возвращает идентификатор функции
        /// </summary>
        public string Name { get { return "_SuggestorById"; } }

        /// <summary>
        /// Приоритет функции. При изменении приоритета порядок вызова функций может измениться, порядок изменения приоритета в этом случае не гарантируется.
        /// </summary>
        public int Priority { get; set; }
    }
}
