// Stand-in for SharePoint Online's client object model: users, groups, role definitions and role
// assignments of a site collection, kept in memory. Users are only names here; nobody signs in.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.SharePoint.Client
{
    [Serializable]
    public class Principal : ClientObject
    {
        public int Id { get; internal set; }
        public string Title { get; set; }
        public string LoginName { get; internal set; }
        public PrincipalType PrincipalType { get; internal set; }
        public bool IsHiddenInUI { get; set; }
    }

    [Serializable]
    public class User : Principal
    {
        public string Email { get; set; }
        public bool IsSiteAdmin { get; set; }
        public UserIdInfo UserId { get; internal set; }
        public GroupCollection Groups { get; internal set; }
        public void Update() { }
    }

    [Serializable]
    public class UserIdInfo : ClientValueObject
    {
        public string NameId { get; internal set; }
        public string NameIdIssuer { get; internal set; }
    }

    public class UserCreationInformation
    {
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
    }

    [Serializable]
    public class UserCollection : ClientObjectCollection<User>
    {
        private readonly Web _web;
        private readonly Group _group;
        internal UserCollection(Web web, Group group = null) { _web = web; _group = group; }

        internal User AddUser(string login, string title, string email, bool siteAdmin)
        {
            var root = _web;
            while (root.ParentWeb != null) root = root.ParentWeb;
            var user = new User
            {
                Id = PrincipalIds.Next(root), LoginName = login, Title = title, Email = email, IsSiteAdmin = siteAdmin,
                PrincipalType = login.StartsWith("c:0", StringComparison.Ordinal) ? PrincipalType.SecurityGroup : PrincipalType.User,
                UserId = new UserIdInfo { NameId = Guid.NewGuid().ToString("N"), NameIdIssuer = "urn:federation:microsoftonline" }
            };
            user.Groups = new GroupCollection(_web, user);
            Items.Add(user);
            return user;
        }

        internal User GetByLoginNameOrNull(string loginName)
        {
            return Items.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)
                                             || u.LoginName.EndsWith("|" + loginName, StringComparison.OrdinalIgnoreCase)
                                             || !u.LoginName.Contains("|") && loginName.EndsWith("|" + u.LoginName, StringComparison.OrdinalIgnoreCase)
                                             || string.Equals(u.Email, loginName, StringComparison.OrdinalIgnoreCase));
        }

        public User Add(UserCreationInformation parameters)
        {
            var siteUser = _web.SiteUsers.GetByLoginNameOrNull(parameters.LoginName) ?? _web.EnsureUser(parameters.LoginName);
            if (!string.IsNullOrEmpty(parameters.Title)) siteUser.Title = parameters.Title;
            if (!string.IsNullOrEmpty(parameters.Email)) siteUser.Email = parameters.Email;
            if (_group != null) AddUser(siteUser);
            return siteUser;
        }

        public User AddUser(User user)
        {
            if (_group != null && !Items.Contains(user)) { Items.Add(user); user.Groups.Items.Add(_group); }
            return user;
        }

        public User GetById(int id)
        {
            var user = Items.FirstOrDefault(u => u.Id == id);
            if (user == null) throw new ServerException("User cannot be found.", "System.ArgumentException");
            return user;
        }

        public User GetByLoginName(string loginName)
        {
            var user = GetByLoginNameOrNull(loginName);
            if (user == null) throw new ServerException("User cannot be found.", "System.ArgumentException");
            return user;
        }

        public User GetByEmail(string emailAddress)
        {
            var user = Items.FirstOrDefault(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase));
            if (user == null) throw new ServerException("User cannot be found.", "System.ArgumentException");
            return user;
        }

        public void Remove(User user) { RemoveById(user.Id); }

        public void RemoveById(int id)
        {
            var user = Items.FirstOrDefault(u => u.Id == id);
            if (user == null) return;
            Items.Remove(user);
            if (_group != null) user.Groups.Items.Remove(_group);
        }

        public void RemoveByLoginName(string loginName)
        {
            var user = GetByLoginNameOrNull(loginName);
            if (user != null) RemoveById(user.Id);
        }
    }

    internal static class PrincipalIds
    {
        internal static readonly Dictionary<Web, int> Last = new Dictionary<Web, int>();
        internal static int Next(Web rootWeb)
        {
            lock (Last)
            {
                int id;
                Last.TryGetValue(rootWeb, out id);
                Last[rootWeb] = ++id;
                return id + 6;
            }
        }
    }

    [Serializable]
    public class Group : Principal
    {
        public string Description { get; set; }
        public Principal Owner { get; set; }
        public string OwnerTitle { get { return Owner == null ? null : Owner.Title; } }
        public bool AllowMembersEditMembership { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public string RequestToJoinLeaveEmailSetting { get; set; }
        public UserCollection Users { get; internal set; }
        public void Update() { LoginName = Title; }
    }

    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    [Serializable]
    public class GroupCollection : ClientObjectCollection<Group>
    {
        private readonly Web _web;
        private readonly User _member;
        internal GroupCollection(Web web, User member = null) { _web = web; _member = member; }

        public Group Add(GroupCreationInformation parameters)
        {
            if (_member != null) throw new ServerException("Groups are added to the site.", "System.InvalidOperationException");
            if (Items.Any(g => string.Equals(g.Title, parameters.Title, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("The specified name is already in use.", "Microsoft.SharePoint.SPException");
            var root = _web;
            while (root.ParentWeb != null) root = root.ParentWeb;
            var group = new Group { Id = PrincipalIds.Next(root), Title = parameters.Title, LoginName = parameters.Title, Description = parameters.Description, PrincipalType = PrincipalType.SharePointGroup, Owner = _web.CurrentUser };
            group.Users = new UserCollection(_web, group);
            Items.Add(group);
            return group;
        }

        public Group GetById(int id)
        {
            var group = Items.FirstOrDefault(g => g.Id == id);
            if (group == null) throw new ServerException("Group cannot be found.", "System.ArgumentException");
            return group;
        }

        public Group GetByName(string name)
        {
            var group = Items.FirstOrDefault(g => string.Equals(g.Title, name, StringComparison.OrdinalIgnoreCase));
            if (group == null) throw new ServerException("Group cannot be found.", "System.ArgumentException");
            return group;
        }

        public void Remove(Group group) { RemoveById(group.Id); }
        public void RemoveById(int id) { Items.RemoveAll(g => g.Id == id); }
        public void RemoveByLoginName(string loginName) { Items.RemoveAll(g => string.Equals(g.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); }
    }

    [Serializable]
    public class RoleDefinition : ClientObject
    {
        public int Id { get; internal set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; internal set; }
        public int Order { get; set; }
        public RoleType RoleTypeKind { get; internal set; }
        public BasePermissions BasePermissions { get; set; }
        public void Update() { }
        public void DeleteObject() { }
    }

    public class RoleDefinitionCreationInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public BasePermissions BasePermissions { get; set; }
    }

    [Serializable]
    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly Web _web;
        internal RoleDefinitionCollection(Web web) { _web = web; }

        internal void AddBuiltIn()
        {
            Items.Add(Builtin(1073741829, "Full Control", RoleType.Administrator, PermissionKind.FullMask));
            Items.Add(Builtin(1073741828, "Design", RoleType.WebDesigner, PermissionKind.AddAndCustomizePages));
            Items.Add(Builtin(1073741830, "Edit", RoleType.Editor, PermissionKind.ManageLists));
            Items.Add(Builtin(1073741827, "Contribute", RoleType.Contributor, PermissionKind.AddListItems));
            Items.Add(Builtin(1073741826, "Read", RoleType.Reader, PermissionKind.ViewListItems));
            Items.Add(Builtin(1073741825, "Limited Access", RoleType.Guest, PermissionKind.Open));
        }

        private static RoleDefinition Builtin(int id, string name, RoleType type, PermissionKind perm)
        {
            var p = new BasePermissions();
            p.Set(PermissionKind.Open);
            p.Set(perm);
            return new RoleDefinition { Id = id, Name = name, RoleTypeKind = type, BasePermissions = p, Hidden = type == RoleType.Guest };
        }

        public RoleDefinition Add(RoleDefinitionCreationInformation parameters)
        {
            if (Items.Any(r => string.Equals(r.Name, parameters.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("The role definition name is already in use.", "Microsoft.SharePoint.SPException");
            var role = new RoleDefinition { Id = 1073741924 + Items.Count, Name = parameters.Name, Description = parameters.Description, Order = parameters.Order, BasePermissions = parameters.BasePermissions ?? new BasePermissions(), RoleTypeKind = RoleType.None };
            Items.Add(role);
            return role;
        }

        public RoleDefinition GetByName(string name)
        {
            var role = Items.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
            if (role == null) throw new ServerException("Permission level cannot be found.", "System.ArgumentException");
            return role;
        }

        public RoleDefinition GetByType(RoleType roleType)
        {
            var role = Items.FirstOrDefault(r => r.RoleTypeKind == roleType);
            if (role == null) throw new ServerException("Permission level cannot be found.", "System.ArgumentException");
            return role;
        }

        public RoleDefinition GetById(int id) { return Items.FirstOrDefault(r => r.Id == id); }
    }

    [Serializable]
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinitionBindingCollection(ClientRuntimeContext context) { Context = context; }
        public void Add(RoleDefinition roleDefinition) { if (!Items.Contains(roleDefinition)) Items.Add(roleDefinition); }
        public void Remove(RoleDefinition roleDefinition) { Items.Remove(roleDefinition); }
        public void RemoveAll() { Items.Clear(); }
    }

    [Serializable]
    public class RoleAssignment : ClientObject
    {
        public Principal Member { get; internal set; }
        public int PrincipalId { get { return Member.Id; } }
        public RoleDefinitionBindingCollection RoleDefinitionBindings { get; internal set; }
        internal RoleAssignmentCollection Owner;
        public void Update() { }
        public void DeleteObject() { Owner.RefuseWhileInherited(); Owner.Items.Remove(this); }
    }

    /// <summary>A web's, list's or item's role assignments, one per member; those of an object that inherits them are the ones it inherits, and take no change.</summary>
    [Serializable]
    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        private readonly SecurableObject _securable;
        internal RoleAssignmentCollection(SecurableObject securable) { _securable = securable; }

        internal void RefuseWhileInherited()
        {
            if (!_securable.HasUniqueRoleAssignments) throw new ServerException("This operation is not allowed on an object that inherits permissions.", "Microsoft.SharePoint.SPException");
        }

        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            RefuseWhileInherited();
            var assignment = Items.FirstOrDefault(a => a.Member.Id == principal.Id);
            if (assignment == null)
            {
                assignment = new RoleAssignment { Member = principal, RoleDefinitionBindings = new RoleDefinitionBindingCollection(Context), Owner = this };
                Items.Add(assignment);
            }
            foreach (var role in roleBindings) assignment.RoleDefinitionBindings.Add(role);
            return assignment;
        }

        public RoleAssignment GetByPrincipal(Principal principalToFind) { return GetByPrincipalId(principalToFind.Id); }

        public RoleAssignment GetByPrincipalId(int principalId)
        {
            var assignment = Items.FirstOrDefault(a => a.Member.Id == principalId);
            if (assignment == null) throw new ServerException("Can not find the principal with id: " + principalId, "System.ArgumentException");
            return assignment;
        }

        internal void CopyFrom(RoleAssignmentCollection other)
        {
            foreach (var a in other.ToList()) Add(a.Member, a.RoleDefinitionBindings);
        }

        /// <summary>What an object that inherits reads: the assignments of the object it inherits from, as its own collection that refuses changes.</summary>
        internal static RoleAssignmentCollection Read(SecurableObject securable, RoleAssignmentCollection own)
        {
            if (securable.HasUniqueRoleAssignments) return own;
            var inherited = new RoleAssignmentCollection(securable);
            inherited.Items.AddRange(securable.InheritsFrom.RoleAssignments.Select(a => new RoleAssignment { Member = a.Member, RoleDefinitionBindings = a.RoleDefinitionBindings, Owner = inherited }));
            return inherited;
        }
    }

    [Serializable]
    public class ListTemplate : ClientObject
    {
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public int ListTemplateTypeKind { get; internal set; }
        public BaseType BaseType { get; internal set; }
        public Guid FeatureId { get; internal set; }
        public string InternalName { get; internal set; }
        public bool IsCustomTemplate { get; internal set; }
        public bool Hidden { get; internal set; }
        public bool OnQuickLaunch { get; internal set; }
        public string ImageUrl { get; internal set; }
    }

    [Serializable]
    public class ListTemplateCollection : ClientObjectCollection<ListTemplate>
    {
        internal void AddBuiltIn()
        {
            Items.Add(new ListTemplate { Name = "Custom List", InternalName = "genericList", ListTemplateTypeKind = 100, BaseType = BaseType.GenericList, FeatureId = new Guid("00bfea71-de22-43b2-a848-c05709900100") });
            Items.Add(new ListTemplate { Name = "Document Library", InternalName = "doclib", ListTemplateTypeKind = 101, BaseType = BaseType.DocumentLibrary, FeatureId = new Guid("00bfea71-e717-4e80-aa17-d0c71b360101") });
            Items.Add(new ListTemplate { Name = "Links", InternalName = "links", ListTemplateTypeKind = 103, BaseType = BaseType.GenericList, FeatureId = new Guid("00bfea71-2062-426c-90bf-714c59600103") });
            Items.Add(new ListTemplate { Name = "Announcements", InternalName = "announce", ListTemplateTypeKind = 104, BaseType = BaseType.GenericList, FeatureId = new Guid("00bfea71-d1ce-42de-9c63-a44004ce0104") });
            Items.Add(new ListTemplate { Name = "Contacts", InternalName = "contacts", ListTemplateTypeKind = 105, BaseType = BaseType.GenericList, FeatureId = new Guid("00bfea71-7e6d-4186-9ba8-c047ac750105") });
            Items.Add(new ListTemplate { Name = "Calendar", InternalName = "events", ListTemplateTypeKind = 106, BaseType = BaseType.GenericList, FeatureId = new Guid("00bfea71-ec85-4903-972d-ebe475780106") });
            Items.Add(new ListTemplate { Name = "Tasks", InternalName = "tasks", ListTemplateTypeKind = 107, BaseType = BaseType.GenericList, FeatureId = new Guid("00bfea71-a83e-497e-9ba0-7a5c597d0107") });
            Items.Add(new ListTemplate { Name = "Discussion Board", InternalName = "discuss", ListTemplateTypeKind = 108, BaseType = BaseType.DiscussionBoard, FeatureId = new Guid("00bfea71-6a49-43fa-b535-d15c05500108") });
            Items.Add(new ListTemplate { Name = "Picture Library", InternalName = "piclib", ListTemplateTypeKind = 109, BaseType = BaseType.DocumentLibrary, FeatureId = new Guid("00bfea71-52d4-45b3-b544-b1c71b620109") });
        }

        public ListTemplate GetByName(string name)
        {
            var template = Items.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (template == null) throw new ServerException("List template not found: " + name, "System.ArgumentException");
            return template;
        }
    }
}
