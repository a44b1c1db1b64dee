// Stand-in for SharePoint Server's security model (Microsoft.SharePoint SPSecurity, SPUser, SPGroup,
// SPRoleDefinition, SPRoleAssignment): users, groups, permission levels and role assignments kept
// in memory, with inheritance from parent web/list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code at once; the stand-in has no accounts to switch to.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }

        public static bool CatchAccessDeniedException { get; set; }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewListItems = 1,
        AddListItems = 2,
        EditListItems = 4,
        DeleteListItems = 8,
        ApproveItems = 16,
        OpenItems = 32,
        ViewVersions = 64,
        DeleteVersions = 128,
        CancelCheckout = 256,
        ManagePersonalViews = 512,
        ManageLists = 2048,
        ViewFormPages = 4096,
        Open = 65536,
        ViewPages = 131072,
        AddAndCustomizePages = 262144,
        ApplyThemeAndBorder = 524288,
        ApplyStyleSheets = 1048576,
        ViewUsageData = 2097152,
        CreateSSCSite = 4194304,
        ManageSubwebs = 8388608,
        CreateGroups = 16777216,
        ManagePermissions = 33554432,
        BrowseDirectories = 67108864,
        BrowseUserInfo = 134217728,
        AddDelPrivateWebParts = 268435456,
        UpdatePersonalWebParts = 536870912,
        ManageWeb = 1073741824,
        UseClientIntegration = 68719476736,
        UseRemoteAPIs = 137438953472,
        ManageAlerts = 274877906944,
        CreateAlerts = 549755813888,
        EditMyUserInfo = 1099511627776,
        EnumeratePermissions = 4611686018427387904,
        FullMask = 9223372036854775807
    }

    public enum SPRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5
    }

    public abstract class SPPrincipal : SPMember
    {
        protected SPPrincipal(SPWeb web, string name)
        {
            ParentWeb = web;
            Name = name;
        }

        public int ID { get; internal set; }
        public string Name { get; set; }
        public virtual string LoginName { get { return Name; } }
        public SPWeb ParentWeb { get; private set; }
        public SPRoleCollection Roles { get { return new SPRoleCollection(); } }
    }

    public partial class SPRoleCollection : List<SPRole>
    {
    }

    public class SPUser : SPPrincipal
    {
        private readonly string _login;

        internal SPUser(SPWeb web, string loginName) : base(web, loginName)
        {
            _login = loginName;
        }

        public override string LoginName { get { return _login; } }
        public string Email { get; set; } = "";
        public string Notes { get; set; } = "";
        public bool IsSiteAdmin { get; set; }
        public bool IsDomainGroup { get; set; }
        public string Sid { get; set; } = "";
        public SPUserToken UserToken { get { return new SPUserToken { LoginName = _login }; } }

        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(ParentWeb.Site.RootWeb, ParentWeb.SiteGroups.Where(g => g.Users.Find(_login) != null)); }
        }

        public void Update() { }
    }

    public partial class SPGroup : SPPrincipal
    {
        internal SPGroup(SPWeb web, string name) : base(web, name)
        {
            Users = new SPUserCollection(web, Enumerable.Empty<SPUser>());
        }

        public string Description { get; set; } = "";
        public SPMember Owner { get; set; }
        public SPUserCollection Users { get; private set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public bool AllowMembersEditMembership { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }

        /// <summary>Adds a user of the site to the group.</summary>
        public void AddUser(SPUser user)
        {
            if (Users.Find(user.LoginName) == null)
                Users.AddExisting(user);
        }

        public void AddUser(string loginName, string email, string name, string notes)
        {
            SPUser user = ParentWeb.EnsureUser(loginName);
            user.Email = email;
            user.Name = name;
            user.Notes = notes;
            AddUser(user);
        }

        public void RemoveUser(SPUser user) { Users.Remove(user.LoginName); }
        public void Update() { }
    }

    public partial class SPUserCollection : IEnumerable<SPUser>
    {
        private readonly SPWeb _web;
        private readonly List<SPUser> _users;
        private static int _nextId = 1;

        internal SPUserCollection(SPWeb web) : this(web, Enumerable.Empty<SPUser>()) { }

        internal SPUserCollection(SPWeb web, IEnumerable<SPUser> users)
        {
            _web = web;
            _users = users.ToList();
        }

        public int Count { get { return _users.Count; } }
        public SPUser this[int index] { get { return _users[index]; } }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = Find(loginName);
                if (user == null)
                    throw new SPException("User cannot be found.");
                return user;
            }
        }

        internal SPUser Find(string loginName)
        {
            return _users.FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));
        }

        public SPUser GetByID(int id)
        {
            SPUser user = _users.FirstOrDefault(u => u.ID == id);
            if (user == null)
                throw new SPException("User cannot be found.");
            return user;
        }

        public SPUser GetByEmail(string emailAddress)
        {
            return _users.FirstOrDefault(u => u.Email.Equals(emailAddress, StringComparison.OrdinalIgnoreCase));
        }

        internal void AddNew(SPUser user)
        {
            user.ID = _nextId++;
            _users.Add(user);
        }

        internal void AddExisting(SPUser user) { _users.Add(user); }

        /// <summary>Adds a user of the site by login, name and mail.</summary>
        public void Add(string loginName, string email, string name, string notes)
        {
            SPUser user = Find(loginName);
            if (user == null)
            {
                user = _web.EnsureUser(loginName);
                if (!_users.Contains(user))
                    _users.Add(user);
            }
            user.Email = email;
            user.Name = name;
            user.Notes = notes;
        }

        public void Remove(string loginName) { _users.RemoveAll(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase)); }
        public void RemoveByID(int id) { _users.RemoveAll(u => u.ID == id); }

        public IEnumerator<SPUser> GetEnumerator() { return _users.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPGroupCollection : IEnumerable<SPGroup>
    {
        private readonly SPWeb _web;
        private readonly List<SPGroup> _groups;
        private static int _nextId = 1000;

        internal SPGroupCollection(SPWeb web) : this(web, Enumerable.Empty<SPGroup>()) { }

        internal SPGroupCollection(SPWeb web, IEnumerable<SPGroup> groups)
        {
            _web = web;
            _groups = groups.ToList();
        }

        public int Count { get { return _groups.Count; } }
        public SPGroup this[int index] { get { return _groups[index]; } }

        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = _groups.FirstOrDefault(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                    throw new SPException("Group cannot be found.");
                return group;
            }
        }

        public SPGroup GetByID(int id)
        {
            SPGroup group = _groups.FirstOrDefault(g => g.ID == id);
            if (group == null)
                throw new SPException("Group cannot be found.");
            return group;
        }

        public SPGroup GetByName(string name) { return _groups.FirstOrDefault(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }

        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (GetByName(name) != null)
                throw new SPException("The specified name is already in use.");
            var group = new SPGroup(_web, name) { Description = description, Owner = owner, ID = _nextId++ };
            if (defaultUser != null)
                group.AddUser(defaultUser);
            _groups.Add(group);
        }

        public void Remove(string name) { _groups.RemoveAll(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        public void RemoveByID(int id) { _groups.RemoveAll(g => g.ID == id); }

        public IEnumerator<SPGroup> GetEnumerator() { return _groups.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>What SPGroupCollection.Add takes as owner: a user or a group.</summary>
    public interface SPMember
    {
    }

    public class SPRoleDefinition
    {
        public SPRoleDefinition() { }

        public int Id { get; internal set; }
        internal SPWeb Web { get; set; }
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public SPBasePermissions BasePermissions { get; set; }
        public SPRoleType Type { get; internal set; }
        public int Order { get; set; }
        public bool Hidden { get; set; }
        public void Update() { }
    }

    public partial class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> _roles = new List<SPRoleDefinition>();
        private int _nextId = 1073741825;

        public int Count { get { return _roles.Count; } }
        public SPRoleDefinition this[int index] { get { return _roles[index]; } }

        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition role = _roles.FirstOrDefault(r => r.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (role == null)
                    throw new SPException("Permission level cannot be found.");
                return role;
            }
        }

        public SPRoleDefinition GetById(int id) { return _roles.First(r => r.Id == id); }
        public SPRoleDefinition GetByType(SPRoleType roleType) { return _roles.First(r => r.Type == roleType); }

        public void Add(SPRoleDefinition role)
        {
            if (_roles.Any(r => r.Name.Equals(role.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The role definition " + role.Name + " already exists.");
            role.Id = _nextId++;
            role.Web = Web;
            _roles.Add(role);
        }

        public void Delete(string name) { _roles.RemoveAll(r => r.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        public void BreakInheritance(bool copyRoleDefinitions, bool keepRoleAssignments) { }

        internal SPWeb Web { get; set; }

        internal void AddStandardRoles()
        {
            Add(new SPRoleDefinition { Name = "Full Control", BasePermissions = SPBasePermissions.FullMask, Type = SPRoleType.Administrator });
            Add(new SPRoleDefinition { Name = "Design", BasePermissions = SPBasePermissions.ManageLists | SPBasePermissions.AddAndCustomizePages, Type = SPRoleType.WebDesigner });
            Add(new SPRoleDefinition { Name = "Contribute", BasePermissions = SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.ViewListItems | SPBasePermissions.Open, Type = SPRoleType.Contributor });
            Add(new SPRoleDefinition { Name = "Read", BasePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.Open | SPBasePermissions.ViewPages, Type = SPRoleType.Reader });
            Add(new SPRoleDefinition { Name = "Limited Access", BasePermissions = SPBasePermissions.Open, Type = SPRoleType.Guest, Hidden = true });
        }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return _roles.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinitionBindingCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> _roles = new List<SPRoleDefinition>();

        public int Count { get { return _roles.Count; } }
        public SPRoleDefinition this[int index] { get { return _roles[index]; } }
        public void Add(SPRoleDefinition roleDefinition) { if (!_roles.Contains(roleDefinition)) _roles.Add(roleDefinition); }
        public void Remove(SPRoleDefinition roleDefinition) { _roles.Remove(roleDefinition); }
        public void Remove(int index) { _roles.RemoveAt(index); }
        public void RemoveAll() { _roles.Clear(); }
        public bool Contains(SPRoleDefinition roleDefinition) { return _roles.Contains(roleDefinition); }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return _roles.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
        }

        public SPRoleAssignment(string loginName, string email, string name, string notes)
        {
            LoginNameToEnsure = loginName;
            Email = email;
            DisplayName = name;
        }

        internal string LoginNameToEnsure { get; private set; }
        internal string Email { get; private set; }
        internal string DisplayName { get; private set; }
        public SPPrincipal Member { get; internal set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; } = new SPRoleDefinitionBindingCollection();
        public void Update() { }

        internal SPRoleAssignment CopyFor(SPPrincipal member)
        {
            var copy = new SPRoleAssignment(member);
            foreach (SPRoleDefinition r in RoleDefinitionBindings)
                copy.RoleDefinitionBindings.Add(r);
            return copy;
        }
    }

    public partial class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly SPSecurableObject _owner;
        private readonly List<SPRoleAssignment> _assignments;

        internal SPRoleAssignmentCollection(SPSecurableObject owner, List<SPRoleAssignment> assignments)
        {
            _owner = owner;
            _assignments = assignments;
        }

        public int Count { get { return _assignments.Count; } }
        public SPRoleAssignment this[int index] { get { return _assignments[index]; } }

        /// <summary>Adds the assignment, merging its roles into one already there for the same member.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            if (!_owner.HasUniqueRoleAssignments)
                throw new SPException("This operation is not allowed on an object that inherits permissions.");
            if (roleAssignment.Member == null)
            {
                SPUser user = _owner.SecurityWeb.EnsureUser(roleAssignment.LoginNameToEnsure);
                if (!string.IsNullOrEmpty(roleAssignment.Email)) user.Email = roleAssignment.Email;
                if (!string.IsNullOrEmpty(roleAssignment.DisplayName)) user.Name = roleAssignment.DisplayName;
                roleAssignment.Member = user;
            }
            SPRoleAssignment existing = _assignments.FirstOrDefault(a => a.Member == roleAssignment.Member);
            if (existing == null)
                _assignments.Add(roleAssignment);
            else
                foreach (SPRoleDefinition r in roleAssignment.RoleDefinitionBindings)
                    existing.RoleDefinitionBindings.Add(r);
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment a = _assignments.FirstOrDefault(x => x.Member == principal || (x.Member != null && principal != null && x.Member.ID == principal.ID && x.Member.GetType() == principal.GetType()));
            if (a == null)
                throw new ArgumentException("Value does not fall within the expected range.");
            return a;
        }

        public void Remove(SPPrincipal principal) { _assignments.RemoveAll(a => a.Member == principal); }
        public void Remove(int index) { _assignments.RemoveAt(index); }
        public void RemoveById(int id) { _assignments.RemoveAll(a => a.Member.ID == id); }

        public IEnumerator<SPRoleAssignment> GetEnumerator() { return _assignments.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Webs, lists and items: role assignments that are their own or inherited from the parent.</summary>
    public abstract class SPSecurableObject
    {
        private readonly List<SPRoleAssignment> _assignments = new List<SPRoleAssignment>();

        protected abstract SPSecurableObject ParentSecurableObject { get; }
        internal abstract SPWeb SecurityWeb { get; }

        public bool HasUniqueRoleAssignments { get; protected set; }

        /// <summary>The object's own assignments, or its parent's while it inherits.</summary>
        public SPRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (!HasUniqueRoleAssignments && ParentSecurableObject != null)
                    return ParentSecurableObject.RoleAssignments;
                return new SPRoleAssignmentCollection(this, _assignments);
            }
        }

        public SPSecurableObject FirstUniqueAncestorSecurableObject
        {
            get { return HasUniqueRoleAssignments || ParentSecurableObject == null ? this : ParentSecurableObject.FirstUniqueAncestorSecurableObject; }
        }

        /// <summary>Stops inheriting; with copyRoleAssignments the inherited assignments are copied first.</summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (HasUniqueRoleAssignments)
                return;
            _assignments.Clear();
            if (copyRoleAssignments && ParentSecurableObject != null)
                foreach (SPRoleAssignment a in ParentSecurableObject.RoleAssignments)
                    _assignments.Add(a.CopyFor(a.Member));
            HasUniqueRoleAssignments = true;
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes) { BreakRoleInheritance(copyRoleAssignments); }

        public void ResetRoleInheritance()
        {
            if (ParentSecurableObject == null)
                return;
            _assignments.Clear();
            HasUniqueRoleAssignments = false;
        }
    }
}
