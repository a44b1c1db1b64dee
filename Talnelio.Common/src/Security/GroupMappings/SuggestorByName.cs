using System.Collections.Generic;

namespace Talnelio.Common.Security.GroupMappings
{
    /// <summary>
    /// объект, который может подсказать подходящие группы для участника
    /// </summary>
    public class SuggestorByName : IGroupMappingSuggestor
    {
        private readonly Dictionary<string, GroupCollection> _groups = new Dictionary<string, GroupCollection>();
        public SuggestorByName()
        {
            Priority = 5;
        }

        public void AddEntity(Group group, string displayName)
        {
            if (group.Name == null) return;
            // Groups with equal names share one collection, and all of them are suggested
            // together.
            if (!_groups.ContainsKey(group.Name)) _groups[group.Name] = new GroupCollection(1);
            _groups[group.Name].Add(group);
        }

        /// <summary>
        /// Возвращает группы
        /// </summary>
        ///<param name="entity">Участник, для которого нужно подобрать подходящие группы</param>
        /// <returns>Перечень подобранных для участника групп. Группы могут быть не в том же домене, что и исходная группа, а в любую другую ассоциированную. Для ассоциированных групп предоставляется только SamAccountName и DisplayName для получения Sid необходимо обращение к домену группы.</returns>
        public IEnumerable<Group> GetSuggestions(SecurityEntity entity)
        {
            if (entity.Name == null) yield break;
            GroupCollection collection;
            // The raw name is tried first. When it matches, the normalized lookup is skipped even
            // if it would find other groups.
            if (_groups.TryGetValue(entity.Name, out collection))
            {
                foreach (var group in collection)
                {
                    yield return group;
                }
                // This stops the iterator, so the raw-name match and the normalized-name match
                // never both contribute.
                yield break;
            }
            // The fallback key is the normalized name. Stored keys are raw names, so this only
            // hits a group whose raw name already equals the normalized form.
            string email = Utils.GetValidGroupName(entity.Name);
            if (!_groups.TryGetValue(email, out collection)) yield break;
            foreach (var group in collection)
            {
                yield return group;
            }
        }

        /// <summary>
        /// Возвращает название функции
        /// </summary>
        public string Title { get { return "By Room Name"; } }

        /// <summary>
        /// Возвращает идентификатор функции
        /// </summary>
        public string Name { get { return "_SuggestorByName"; } }

        /// <summary>
        /// Приоритет функции. При изменении приоритета порядок вызова функций может измениться, порядок изменения приоритета в этом случае не гарантируется.
        /// </summary>
        public int Priority { get; set; }
    }
}
