// Stand-in for the eRoom server API: the classes behind the interfaces in Types.cs. The content comes
// from a folder named by the setting "eRoomStandInFolder" (appSettings; else the environment variable
// EROOM_STANDIN_FOLDER), read when ERUSvrManagerClass is created:
//   <folder>/<facility>/                      a facility (its name is the facility's and its community's)
//   <folder>/<facility>/<room>/               a room; members.txt in it: one member a line,
//                                             "login;display name;email;Coordinator|Participant|Observer"
//   .../<room>/<name>/ (any depth)            an eRoom folder
//   .../<room>/.../<file>                     a file; earlier versions of it, if any, are the files of a
//                                             folder "<file>.versions" beside it, in name order
// The first coordinator (else the first member) is the creator and modifier of every item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace eRoom.eRoomAPI
{

    public class ERUCollectionClass : ERUCollection
    {
        readonly IList _items;
        public ERUCollectionClass(IEnumerable items) { _items = items.Cast<object>().ToList(); }
        public int Count { get { return _items.Count; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class ERUSvrManagerClass : IERUSvrManager
    {
        public const string FolderSetting = "eRoomStandInFolder";
        public const string FolderVariable = "EROOM_STANDIN_FOLDER";

        readonly List<ERUFacilityClass> _facilities = new List<ERUFacilityClass>();

        public ERUSvrManagerClass()
        {
            string root = ConfigurationManager.AppSettings[FolderSetting];
            if (string.IsNullOrEmpty(root))
                root = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                throw new DirectoryNotFoundException("The eRoom content folder (setting " + FolderSetting + ") was not found: " + root);
            foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
                _facilities.Add(new ERUFacilityClass(this, dir));
        }

        public object VersionNumber { get { return "7.4"; } }
        public object BuildNumber { get { return "0"; } }
        public object SoftwareVersionNumber { get { return "7.4"; } }
        public string ServerName { get { return "localhost"; } }
        public ERUCollection Facilities { get { return new ERUCollectionClass(_facilities); } }
    }

    public class ERUNetApplicationClass : IERUApplication
    {
        public IERUMember LoggedInMember { get { return ERUMemberClass.SiteAdmin; } }
    }

    public class ERUUserContextClass : IERUUserContext
    {
        IERUMember _member;
        public void ImpersonateUser(ERUBuiltInUserID userId, ERUParameterType parameterType) { _member = ERUMemberClass.SiteAdmin; }
        public IERUMember LoggedInMember { get { return _member; } }
    }

    /// <summary>The content folder defines no custom fields: empty definitions and values.</summary>
    public class ERUCustomFieldsClass : IERUCustomFieldDefManager, IERUCustomFieldSet
    {
        public ERUCollection CustomFieldDefs { get { return new ERUCollectionClass(new object[0]); } }
        public ERUCollection CustomFields { get { return new ERUCollectionClass(new object[0]); } }
    }

    public class ERUCommunityClass : IERUCommunity
    {
        public string Name { get; set; }
    }

    public class ERURichTextClass : IERURichText
    {
        public ERURichTextClass(string text) { Text = text ?? ""; }
        public string Text { get; private set; }
        public string Html { get { return System.Web.HttpUtility.HtmlEncode(Text); } }
    }

    /// <summary>A member of a room; a member object is also its user, as the API's member objects are.</summary>
    public class ERUMemberClass : IERUMember, IERUUser
    {
        internal static readonly ERUMemberClass SiteAdmin = new ERUMemberClass("siteadmin", "Site Administrator", "", ERUMemberRole.erumMemberRole_Coordinator);

        public ERUMemberClass(string login, string displayName, string email, ERUMemberRole role)
        {
            LoginName = login;
            DisplayName = displayName;
            Email = email;
            Role = role;
        }

        internal ERUMemberRole Role { get; private set; }
        public IERUGroup Group { get { return null; } }
        public string ID { get { return LoginName; } }
        public ERUMemberType Type { get { return ERUMemberType.eERUMember_USER; } }
        public IERUUser User { get { return this; } }

        public string DirectoryMemberID { get { return LoginName; } }
        public string DirectoryMemberUniqueID { get { return LoginName; } }
        public string DisplayName { get; private set; }
        public string Email { get; private set; }
        public string FirstName { get { return DisplayName.Split(' ')[0]; } }
        public string MiddleName { get { return ""; } }
        public string LastName { get { int i = DisplayName.IndexOf(' '); return i < 0 ? "" : DisplayName.Substring(i + 1); } }
        public string LoginName { get; private set; }
        public bool IsDeactivated { get { return false; } }
        public bool IsExternal { get { return false; } }
        public bool IsInExternalDirectory { get { return false; } }
        public string Organization { get { return ""; } }
    }

    public class ERUFacilityClass : IERUFacility
    {
        readonly List<ERURoomClass> _rooms = new List<ERURoomClass>();

        internal ERUFacilityClass(ERUSvrManagerClass manager, string dir)
        {
            DisplayName = URLName = Path.GetFileName(dir);
            foreach (string roomDir in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal))
                _rooms.Add(new ERURoomClass(this, roomDir));
        }

        public ERUCollection Rooms { get { return new ERUCollectionClass(_rooms); } }
        public string DisplayName { get; private set; }
        public string ID { get { return URLName; } }
        public string URLName { get; private set; }
        public IERUCustomFieldDefManager CustomFieldDefManager { get { return new ERUCustomFieldsClass(); } }
        public IERUCommunity Community { get { return new ERUCommunityClass { Name = DisplayName }; } }
        public ERUCollection GetMembers(int flags) { return new ERUCollectionClass(_rooms.SelectMany(r => r.Members).GroupBy(m => m.ID).Select(g => g.First())); }
    }

    public class ERURoomClass : IERURoom
    {
        internal readonly List<ERUMemberClass> Members = new List<ERUMemberClass>();
        readonly ERUItemClass _homePage;

        internal ERURoomClass(ERUFacilityClass facility, string dir)
        {
            Facility = facility;
            DisplayName = URLName = Path.GetFileName(dir);
            Directory = dir;
            string membersFile = Path.Combine(dir, "members.txt");
            if (File.Exists(membersFile))
            {
                foreach (string line in File.ReadAllLines(membersFile).Where(l => l.Trim().Length > 0))
                {
                    string[] parts = line.Split(';');
                    ERUMemberRole role = ERUMemberRole.erumMemberRole_Participant;
                    string roleName = parts.Length > 3 ? parts[3].Trim() : "";
                    if (string.Equals(roleName, "Coordinator", StringComparison.OrdinalIgnoreCase)) role = ERUMemberRole.erumMemberRole_Coordinator;
                    else if (string.Equals(roleName, "Observer", StringComparison.OrdinalIgnoreCase)) role = ERUMemberRole.erumMemberRole_Observer;
                    Members.Add(new ERUMemberClass(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : parts[0].Trim(),
                                                   parts.Length > 2 ? parts[2].Trim() : "", role));
                }
            }
            Creator = Members.FirstOrDefault(m => m.Role == ERUMemberRole.erumMemberRole_Coordinator) ?? Members.FirstOrDefault() ?? ERUMemberClass.SiteAdmin;
            _homePage = new ERUItemClass(this, null, dir, ERUItemType.ERU_HOMEPAGE, 0, null);
        }

        internal string Directory { get; private set; }
        public DateTime CreateDate { get { return System.IO.Directory.GetCreationTime(Directory); } }
        public DateTime ModifyDate { get { return System.IO.Directory.GetLastWriteTime(Directory); } }
        public IERUMember Creator { get; private set; }
        public string Description { get { return ""; } }
        public string DisplayName { get; private set; }
        public string ID { get { return Facility.URLName + "/" + URLName; } }
        public string URL { get { return "http://localhost/eRoom/" + Facility.URLName + "/" + URLName; } }
        public string URLName { get; private set; }
        public IERUFacility Facility { get; private set; }
        public ERUMemberRole GetEffectiveRole(IERUMember member)
        {
            ERUMemberClass m = Members.FirstOrDefault(x => x.ID == member.ID);
            return m == null ? ERUMemberRole.eERURole_NONE : m.Role;
        }
        public ERUCollection GetMembers(int flags) { return new ERUCollectionClass(Members); }
        public IERUItem HomePage { get { return _homePage; } }
        public bool IsTemplate { get { return false; } }
    }

    /// <summary>
    /// A page of the room: the home page (no parent), a folder, a file or an earlier version of a file.
    /// The home page's type ERU_HOMEPAGE is the folder page type.
    /// </summary>
    public class ERUItemClass : IERUItem, IERUContainer, IERUFolderPage
    {
        internal readonly ERURoomClass RoomClass;
        internal readonly string PathOnDisk;
        readonly ERUItemClass _parent;
        readonly ERUItemType _type;

        internal ERUItemClass(ERURoomClass room, ERUItemClass parent, string path, ERUItemType type, int versionNumber, ERUItemClass currentVersion)
        {
            RoomClass = room;
            _parent = parent;
            PathOnDisk = path;
            _type = type;
            VersionNumber = versionNumber;
            CurrentVersion = currentVersion;
        }

        internal int VersionNumber { get; private set; }
        internal ERUItemClass CurrentVersion { get; private set; }

        internal string RelativePath
        {
            get { return PathOnDisk.Substring(RoomClass.Directory.Length).Replace('\\', '/').TrimStart('/'); }
        }

        internal IEnumerable<ERUItemClass> Children()
        {
            if (_type != ERUItemType.ERUFolder)
                yield break;
            foreach (string dir in Directory.GetDirectories(PathOnDisk).OrderBy(d => d, StringComparer.Ordinal))
                if (!dir.EndsWith(".versions", StringComparison.OrdinalIgnoreCase))
                    yield return new ERUItemClass(RoomClass, this, dir, ERUItemType.ERUFolder, 0, null);
            foreach (string file in Directory.GetFiles(PathOnDisk).OrderBy(d => d, StringComparer.Ordinal))
                if (_parent != null || Path.GetFileName(file) != "members.txt")
                    yield return new ERUFileClass(RoomClass, this, file, 0, null);
        }

        public IERUCalendarRecurringEvent CalendarRecurringEvent { get { return null; } }
        public IERUComment Comment { get { return null; } }
        public IERUContainer Container { get { return this; } }
        public virtual DateTime CreateDate { get { return System.IO.File.GetLastWriteTime(PathOnDisk); } }
        public IERUMember Creator { get { return RoomClass.Creator; } }
        public virtual IERUFile File { get { return null; } }
        public string ID { get { return RoomClass.ID + "/" + RelativePath + (VersionNumber > 0 ? ";" + VersionNumber : ""); } }
        public bool IsContainer { get { return _type == ERUItemType.ERUFolder || this is IERUFile; } }
        public IERULink Link { get { return null; } }
        public IERUMember Modifier { get { return RoomClass.Creator; } }
        public virtual DateTime ModifyDate { get { return System.IO.File.GetLastWriteTime(PathOnDisk); } }
        public virtual string Name { get { return _parent == null ? RoomClass.DisplayName : System.IO.Path.GetFileName(PathOnDisk); } }
        public IERUItem Parent { get { return _parent; } }
        public IERUPoll Poll { get { return null; } }
        public IERUItem PrincipalItem { get { return CurrentVersion ?? this; } }
        public IERURoom Room { get { return RoomClass; } }
        public ERUItemType Type { get { return _type; } }
        public virtual IERUVersion Version { get { return null; } }
        public virtual IERUItem VersionPage { get { return null; } }
        public string URL { get { return RoomClass.URL + "/" + RelativeURL; } }
        public string RelativeURL { get { return RelativePath + (VersionNumber > 0 ? "?version=" + VersionNumber : ""); } }
        public IERUCustomFieldSet CustomFieldSet { get { return new ERUCustomFieldsClass(); } }
        public IERUCalendarPage CalendarPage { get { return null; } }
        public virtual ERUCollection Items { get { return new ERUCollectionClass(Children()); } }
        public IERURichText Description { get { return new ERURichTextClass(""); } }
    }

    public class ERUFileClass : ERUItemClass, IERUFile, IERUVersion
    {
        internal ERUFileClass(ERURoomClass room, ERUItemClass parent, string path, int versionNumber, ERUFileClass currentVersion)
            : base(room, parent, path, ERUItemType.ERU_ATTACHMENTS, versionNumber, currentVersion)
        {
        }

        string VersionsFolder { get { return (CurrentVersion ?? this).PathOnDisk + ".versions"; } }

        string[] EarlierVersions
        {
            get { return Directory.Exists(VersionsFolder) ? Directory.GetFiles(VersionsFolder).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0]; }
        }

        /// <summary>An earlier version keeps the current file's name; its content is its own file.</summary>
        public override string Name { get { return CurrentVersion != null ? CurrentVersion.Name : base.Name; } }
        public override IERUFile File { get { return this; } }
        public void Get(string path) { System.IO.File.Copy(PathOnDisk, path, true); }
        public string ServerFilePath { get { return PathOnDisk; } }
        public bool TrackVersions { get { return EarlierVersions.Length > 0; } }
        public override IERUItem VersionPage
        {
            get
            {
                var current = (ERUFileClass)(CurrentVersion ?? this);
                var versions = new ERUVersionPageClass(RoomClass, current);
                return versions;
            }
        }
        public override IERUVersion Version { get { return this; } }
        public string Extension { get { return System.IO.Path.GetExtension(Name).TrimStart('.'); } }
        public string BaseName { get { return System.IO.Path.GetFileNameWithoutExtension(Name); } }
        int IERUVersion.VersionNumber { get { return VersionNumber > 0 ? VersionNumber : EarlierVersions.Length + 1; } }
        public bool IsCurrentVersion { get { return CurrentVersion == null; } }
        public override ERUCollection Items { get { return new ERUCollectionClass(new object[0]); } }

        internal IEnumerable<ERUFileClass> AllVersions()
        {
            string[] earlier = EarlierVersions;
            for (int i = 0; i < earlier.Length; i++)
                yield return new ERUFileClass(RoomClass, (ERUItemClass)Parent, earlier[i], i + 1, this);
            yield return this;
        }
    }

    /// <summary>The versions page of a file: a container of every version, the current one last.</summary>
    public class ERUVersionPageClass : ERUItemClass
    {
        readonly ERUFileClass _file;

        internal ERUVersionPageClass(ERURoomClass room, ERUFileClass file)
            : base(room, (ERUItemClass)file.Parent, file.PathOnDisk, ERUItemType.eRUItemVersions, 0, null)
        {
            _file = file;
        }

        public override ERUCollection Items { get { return new ERUCollectionClass(_file.AllVersions()); } }
    }
}
