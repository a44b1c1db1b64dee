/*
 * Holds one group's direct members as sets of user ids and group ids, writes them to the export
 * XML as a group element with id-only reference children, and answers membership and
 * member-listing queries. Nested groups are kept only by id; membership checks and listings load
 * them through IEcmXmlStoreExporter.GetEntityDetails and walk them, guarding against cycles.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Represents a group (security principal).
    /// </summary>
    [Serializable]
    public class Group : SecurityEntity
    {
        /// <summary>
        /// Xml names of a group and of its member references in the export file.
        /// </summary>
        public const string ExportRoot = "group";
        const string UserRef = "userRef";
        const string GroupRef = "groupRef";
        const string AttrId = "id";
        const string AttrDisplayName = "displayName";
        const string AttrDescription = "description";

        /// <summary>
        /// Keyed by member id, so an id is stored at most once; the bool values are always true and
        /// carry no meaning.
        /// </summary>
        readonly Dictionary<string, bool> _users = new Dictionary<string, bool>(0);
        readonly Dictionary<string, bool> _groups = new Dictionary<string, bool>(0);


        /// <summary>
        /// Default ctor. For serialization.
        /// </summary>
        public Group()
        {
        }


        /// <summary>
        /// Passes null member lists, which the full constructor skips, so the group starts empty.
        /// </summary>
        public Group(string id, string displayName, string description)
            : this(id, displayName, description, null, null)
        {
        }


        public Group(string id, string displayName, string description, IEnumerable<User> users, IEnumerable<Group> groups)
            : base(id)
        {
            DisplayName = displayName;
            Description = description;

            // Members go through AddUser and AddGroup, so a duplicate id in either list throws
            // ArgumentException.
            if (users != null)
            {
                foreach (User user in users)
                    AddUser(user);
            }

            if (groups != null)
            {
                foreach (Group group in groups)
                    AddGroup(group);
            }
        }


        public string DisplayName { get; set; }


        public string Description { get; set; }


        /// <summary>
        /// The setter adds ids to the existing set rather than replacing it, and silently skips ids
        /// already present, unlike AddUser.
        /// </summary>
        public IEnumerable<string> Users
        {
            get
            {
                return _users.Keys;
            }
            set
            {
                foreach (string id in value)
                {
                    if (_users.ContainsKey(id))
                        continue;

                    _users.Add(id, true);
                }
            }
        }


        /// <summary>
        /// Same merge behaviour as Users: existing ids are kept and repeated ids are ignored.
        /// </summary>
        public IEnumerable<string> Groups
        {
            get
            {
                return _groups.Keys;
            }
            set
            {
                foreach (string id in value)
                {
                    if (_groups.ContainsKey(id))
                        continue;

                    _groups.Add(id, true);
                }
            }
        }


        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(ExportRoot);
            // Attributes are written in the order displayName, id, description, followed by all
            // userRef children and then all groupRef children.
            writer.WriteAttributeString(AttrDisplayName, DisplayName);
            writer.WriteAttributeString(AttrId, Id);
            writer.WriteAttributeString(AttrDescription, Description);

            if (_users != null && _users.Count > 0)
            {
                foreach (string id in _users.Keys)
                {
                    writer.WriteStartElement(UserRef);
                    writer.WriteAttributeString(AttrId, id);
                    writer.WriteEndElement();
                }
            }

            if (_groups != null && _groups.Count > 0)
            {
                foreach (string id in _groups.Keys)
                {
                    // Nested groups are written as references with only their id attribute; their
                    // own members are not repeated here.
                    writer.WriteStartElement(GroupRef);
                    writer.WriteAttributeString(AttrId, id);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }


        public void AddUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            // Duplicates are detected by Id alone, so two different User objects with the same Id
            // count as the same member.
            if (_users.ContainsKey(user.Id))
                throw new ArgumentException("User already exist in group.", "user");

            _users.Add(user.Id, true);
        }


        /// <summary>
        /// Adds a member to the group. It must be of type User or Group.
        /// </summary>
        /// <param name="entity"></param>
        public void AddMember(SecurityEntity entity)
        {
            // Entities that are neither User nor Group, including null, are ignored without an
            // error.
            if (entity is User)
                AddUser(entity as User);
            else if (entity is Group)
                AddGroup(entity as Group);
        }


        public void AddGroup(Group group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (_groups.ContainsKey(group.Id))
                throw new ArgumentException("Group already existAddGroupin group.", "group");
            // The self check runs after the duplicate check and compares the given group with this
            // instance.
            if (group == this)
                throw new ArgumentException("Group cannot be a member of itself.", "group");

            _groups.Add(group.Id, true);
        }


        /// <summary>
        /// A User or Group entity is first looked up among this group's direct members. With
        /// recursive set, nested groups are searched as well, each at most once.
        /// </summary>
        public bool ContainsMember(SecurityEntity entity, IEcmXmlStoreExporter exporter, bool recursive)
        {
            // Seeding the visited set with this group's own Id stops the search from re-entering
            // this group through a nested cycle.
            return ContainsMember(entity, exporter, recursive, new HashSet<string> { Id });
        }


        private bool ContainsMember(SecurityEntity entity, IEcmXmlStoreExporter exporter, bool recursive, HashSet<string> visited)
        {
            // A user is only looked for among user ids and a group only among group ids, so a user
            // and a group sharing an id do not match each other.
            User user = entity as User;
            if (user != null && _users.ContainsKey(entity.Id))
                return true;

            if (entity is Group && _groups.ContainsKey(entity.Id))
                return true;

            if (!recursive)
                return false;

            // The visited set is shared by the whole search. visited.Add returns false for an id
            // already seen, so each nested group is loaded and searched at most once.
            foreach (string id in _groups.Keys)
            {
                if (!visited.Add(id))
                    continue;

                // Ids that the exporter does not resolve to a Group are skipped.
                Group group = exporter.GetEntityDetails(id) as Group;
                if (group != null)
                {
                    if (group.ContainsMember(entity, exporter, true, visited))
                        return true;
                }
            }

            return false;
        }


        public IEnumerable<KeyValuePair<string, bool>> GetAllEntities(IEcmXmlStoreExporter exporter, bool recursive)
        {
            // Because this is an iterator, nothing runs and the exporter is not called until the
            // result is enumerated.
            foreach (KeyValuePair<string, bool> kvp in GetAllEntities(exporter, recursive, new HashSet<string> { Id }))
                yield return kvp;
        }


        /// <summary>
        /// Yields (id, false) for users and (id, true) for groups. The path set holds only the
        /// current chain of groups: an id is added before descending and removed afterwards. This
        /// breaks cycles but allows repeats. For example, if A contains B and C, and both contain
        /// D, then D and its members are yielded twice.
        /// </summary>
        private IEnumerable<KeyValuePair<string, bool>> GetAllEntities(IEcmXmlStoreExporter exporter, bool recursive, HashSet<string> path)
        {
            foreach (string id in _users.Keys)
                yield return new KeyValuePair<string, bool>(id, false);

            foreach (string id in _groups.Keys)
            {
                // The group's own id is always yielded, even when it is not expanded because it
                // lies on the current path or cannot be resolved.
                yield return new KeyValuePair<string, bool>(id, true);

                if (!recursive || path.Contains(id))
                    continue;

                Group group = exporter.GetEntityDetails(id) as Group;
                if (group != null)
                {
                    path.Add(id);
                    foreach (KeyValuePair<string, bool> kvp in group.GetAllEntities(exporter, true, path))
                        yield return kvp;
                    path.Remove(id);
                }
            }
        }
    }
}
