// Stand-in for SharePoint Server's list items, folders, files and attachments (Microsoft.SharePoint
// SPListItem, SPFolder, SPFile, SPAttachmentCollection), with field values and content in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1,
        Web = 2
    }

    public abstract class SPItem : SPSecurableObject
    {
        public abstract void Update();
    }

    public partial class SPListItem : SPItem
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal SPListItem(SPList list, int id, SPFileSystemObjectType type)
        {
            ParentList = list;
            ID = id;
            FileSystemObjectType = type;
            UniqueId = Guid.NewGuid();
            Attachments = new SPAttachmentCollection(this);
            _values["FSObjType"] = (int)type;
        }

        internal string PendingFolderUrl;
        /// <summary>Modified was set since the last save, which then keeps it.</summary>
        internal bool ModifiedSet;

        public int ID { get; internal set; }
        public Guid UniqueId { get; private set; }
        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public SPFileSystemObjectType FileSystemObjectType { get; private set; }
        public SPFile File { get; internal set; }
        public SPFolder Folder { get; internal set; }
        public SPFolder ParentFolder { get; internal set; }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }
        public SPAttachmentCollection Attachments { get; private set; }
        public SPContentType ContentType { get { return ParentList.ContentTypes.Count > 0 ? ParentList.ContentTypes[0] : null; } }
        public SPListItemVersionCollection Versions { get; } = new SPListItemVersionCollection();
        public Hashtable Properties { get; } = new Hashtable();

        protected override SPSecurableObject ParentSecurableObject { get { return ParentList; } }
        internal override SPWeb SecurityWeb { get { return Web; } }

        public string Title { get { return Convert.ToString(this["Title"]); } }

        public string Name
        {
            get { return File != null ? File.Name : (Folder != null ? Folder.Name : Convert.ToString(this["FileLeafRef"] ?? this["Title"])); }
        }

        /// <summary>The item's web-relative URL: its file, its folder, or the list's display form.</summary>
        public string Url
        {
            get
            {
                string path = File != null ? File.ServerRelativeUrl : Folder != null ? Folder.ServerRelativeUrl
                    : ParentList.RootFolder.ServerRelativeUrl + "/" + ID + "_.000";
                return path.Substring(Web.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/');
            }
        }

        public object this[string fieldName]
        {
            get
            {
                object v;
                if (_values.TryGetValue(fieldName, out v))
                    return v;
                SPField field = ParentList.Fields.TryGetFieldByStaticName(fieldName) ?? ParentList.Fields.FindByDisplayName(fieldName);
                if (field != null && _values.TryGetValue(field.InternalName, out v))
                    return v;
                if (fieldName.Equals("FileRef", StringComparison.OrdinalIgnoreCase))
                    return "/" + Url;
                return null;
            }
            set
            {
                SPField field = ParentList.Fields.TryGetFieldByStaticName(fieldName) ?? ParentList.Fields.FindByDisplayName(fieldName);
                string name = field != null ? field.InternalName : fieldName;
                _values[name] = value;
                ModifiedSet |= name.Equals("Modified", StringComparison.OrdinalIgnoreCase);
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
            set { this[ParentList.Fields[fieldId].InternalName] = value; }
        }

        public object this[int index]
        {
            get { return this[ParentList.Fields[index].InternalName]; }
            set { this[ParentList.Fields[index].InternalName] = value; }
        }

        public override void Update() { ParentList.Save(this); }
        public void SystemUpdate() { ParentList.Save(this); }
        public void SystemUpdate(bool bIncrementListItemVersion) { ParentList.Save(this); }
        public void UpdateOverwriteVersion() { ParentList.Save(this); }
        public void Delete() { ParentList.Remove(this); }
        public Guid Recycle() { Delete(); return Guid.NewGuid(); }

        public string GetFormattedValue(string fieldName)
        {
            return Convert.ToString(this[fieldName]);
        }
    }

    public class SPListItemVersionCollection : List<SPListItemVersion>
    {
    }

    public partial class SPListItemVersion
    {
        public int VersionId { get; set; }
        public string VersionLabel { get; set; }
        public DateTime Created { get; set; }
        public SPUser CreatedBy { get; set; }
        public bool IsCurrentVersion { get; set; }
        public SPListItem ListItem { get; set; }
        public object this[string fieldName] { get { return ListItem == null ? null : ListItem[fieldName]; } }
    }

    public partial class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList _list;
        private readonly List<SPListItem> _items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            _list = list;
            _items = items.ToList();
        }

        public int Count { get { return _items.Count; } }
        public SPList List { get { return _list; } }
        public SPListItem this[int index] { get { return _items[index]; } }
        public SPListItem this[Guid uniqueId] { get { return _items.First(i => i.UniqueId == uniqueId); } }
        public SPListItemCollectionPosition ListItemCollectionPosition { get { return null; } }

        public SPListItem GetItemById(int id) { return _list.GetItemById(id); }

        /// <summary>A new item of the list; it is stored on its first Update.</summary>
        public SPListItem Add()
        {
            return new SPListItem(_list, 0, SPFileSystemObjectType.File);
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            return _list.AddItem(folderUrl, underlyingObjectType, leafName);
        }

        public void DeleteItemById(int id) { _list.GetItemById(id).Delete(); }

        public IEnumerator<SPListItem> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Files attached to a list item; the collection holds their file names.</summary>
    public class SPAttachmentCollection : IEnumerable<string>
    {
        private readonly SPListItem _item;
        private readonly List<KeyValuePair<string, byte[]>> _files = new List<KeyValuePair<string, byte[]>>();

        internal SPAttachmentCollection(SPListItem item) { _item = item; }

        public int Count { get { return _files.Count; } }
        public string this[int index] { get { return _files[index].Key; } }

        /// <summary>Server-relative URL of the folder the attachments are stored in, ending with '/'.</summary>
        public string UrlPrefix
        {
            get { return _item.ParentList.RootFolder.ServerRelativeUrl + "/Attachments/" + _item.ID + "/"; }
        }

        public void Add(string leafName, byte[] data)
        {
            if (_files.Any(f => f.Key.Equals(leafName, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A file with the name " + leafName + " already exists.");
            _files.Add(new KeyValuePair<string, byte[]>(leafName, data));
        }

        /// <summary>Adds the file at once and returns its server-relative URL.</summary>
        public string AddNow(string leafName, byte[] data)
        {
            Add(leafName, data);
            return UrlPrefix + leafName;
        }

        public byte[] GetContent(string leafName)
        {
            return _files.First(f => f.Key.Equals(leafName, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public void Delete(string leafName) { _files.RemoveAll(f => f.Key.Equals(leafName, StringComparison.OrdinalIgnoreCase)); }
        public void DeleteNow(string leafName) { Delete(leafName); }
        public void Recycle(string leafName) { Delete(leafName); }

        public IEnumerator<string> GetEnumerator() { return _files.Select(f => f.Key).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPFolder
    {
        internal bool ExistsValue = true;

        internal SPFolder(SPWeb web, SPList list, string serverRelativeUrl)
        {
            ParentWeb = web;
            List = list;
            ServerRelativeUrl = "/" + serverRelativeUrl.Trim('/');
            UniqueId = Guid.NewGuid();
            Files = new SPFileCollection(this);
            SubFolders = new SPFolderCollection(this);
        }

        public Guid UniqueId { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        internal SPList List { get; private set; }
        public Guid ParentListId { get { return List == null ? Guid.Empty : List.ID; } }
        public SPFolder ParentFolder { get; internal set; }
        public string ServerRelativeUrl { get; private set; }
        public string Name { get { return ServerRelativeUrl.Split('/').Last(); } }
        public string Url { get { return ServerRelativeUrl.Substring(ParentWeb.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); } }
        public bool Exists { get { return ExistsValue; } }
        public SPFileCollection Files { get; private set; }
        public SPFolderCollection SubFolders { get; private set; }
        public SPListItem Item { get; internal set; }
        public string WelcomePage { get; set; } = "";
        public Hashtable Properties { get; } = new Hashtable();
        public int ItemCount { get { return Files.Count + SubFolders.Count; } }

        internal SPFolder Find(string serverRelativeUrl)
        {
            if (ServerRelativeUrl.Equals(serverRelativeUrl, StringComparison.OrdinalIgnoreCase))
                return this;
            foreach (SPFolder sub in SubFolders)
            {
                SPFolder found = sub.Find(serverRelativeUrl);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void Update() { }
        public void Delete() { if (ParentFolder != null) ParentFolder.SubFolders.Delete(Name); }
    }

    public class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly SPFolder _parent;
        private readonly List<SPFolder> _folders = new List<SPFolder>();

        internal SPFolderCollection(SPFolder parent) { _parent = parent; }

        public int Count { get { return _folders.Count; } }
        public SPFolder this[int index] { get { return _folders[index]; } }
        public SPFolder this[string name] { get { return _folders.First(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>Adds a sub-folder by name or URL, or returns the one already there.</summary>
        public SPFolder Add(string strUrl)
        {
            string name = strUrl.TrimEnd('/').Split('/').Last();
            SPFolder folder = _folders.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
            {
                folder = new SPFolder(_parent.ParentWeb, _parent.List, _parent.ServerRelativeUrl + "/" + name) { ParentFolder = _parent };
                _folders.Add(folder);
            }
            return folder;
        }

        public void Delete(string strUrl)
        {
            string name = strUrl.TrimEnd('/').Split('/').Last();
            _folders.RemoveAll(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<SPFolder> GetEnumerator() { return _folders.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPCheckinType
    {
        MinorCheckIn = 0,
        MajorCheckIn = 1,
        OverwriteCheckIn = 2
    }

    public partial class SPFile
    {
        public enum SPCheckOutStatus
        {
            None,
            Online,
            Offline,
            ShortTerm,
            LongTerm,
            LongTermOffline
        }

        internal bool ExistsValue = true;
        private byte[] _content;

        internal SPFile(SPWeb web, SPFolder folder, string serverRelativeUrl, byte[] content)
        {
            Web = web;
            ParentFolder = folder;
            ServerRelativeUrl = serverRelativeUrl;
            _content = content ?? new byte[0];
            UniqueId = Guid.NewGuid();
            TimeCreated = TimeLastModified = DateTime.Now;
        }

        public Guid UniqueId { get; private set; }
        public SPWeb Web { get; private set; }
        public SPFolder ParentFolder { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public string Name { get { return ServerRelativeUrl.Split('/').Last(); } }
        public string Title { get { return Item == null ? Name : Item.Title; } }
        public string Url { get { return ServerRelativeUrl.Substring(Web.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); } }
        public bool Exists { get { return ExistsValue; } }
        public long Length { get { return _content.Length; } }
        public SPListItem Item { get; internal set; }
        public SPCheckOutStatus CheckOutStatus { get; private set; }
        public SPCheckOutStatus CheckOutType { get { return CheckOutStatus; } }
        public SPUser CheckedOutBy { get; private set; }
        public SPUser CheckedOutByUser { get { return CheckedOutBy; } }
        public SPUser Author { get; set; }
        public SPUser ModifiedBy { get; set; }
        public DateTime TimeCreated { get; set; }
        public DateTime TimeLastModified { get; set; }
        public Hashtable Properties { get; } = new Hashtable();
        public SPFileVersionCollection Versions { get; } = new SPFileVersionCollection();
        public int MajorVersion { get; set; } = 1;
        public int MinorVersion { get; set; }
        public string CheckInComment { get; private set; }

        public byte[] OpenBinary() { return (byte[])_content.Clone(); }
        public System.IO.Stream OpenBinaryStream() { return new System.IO.MemoryStream(_content, false); }
        public void SaveBinary(byte[] file) { _content = (byte[])file.Clone(); TimeLastModified = DateTime.Now; }
        public void SaveBinary(System.IO.Stream file)
        {
            using (var ms = new System.IO.MemoryStream()) { file.CopyTo(ms); SaveBinary(ms.ToArray()); }
        }

        public void CheckOut(bool checkOutToLocal, string timeLastModified)
        {
            CheckOut();
            if (checkOutToLocal)
                CheckOutStatus = SPCheckOutStatus.LongTermOffline;
        }

        public void CheckOut()
        {
            CheckOutStatus = SPCheckOutStatus.ShortTerm;
            CheckedOutBy = Web.CurrentUser;
        }

        public void CheckIn(string checkinComment) { CheckIn(checkinComment, SPCheckinType.MajorCheckIn); }

        public void CheckIn(string checkinComment, SPCheckinType checkinType)
        {
            CheckOutStatus = SPCheckOutStatus.None;
            CheckedOutBy = null;
            CheckInComment = checkinComment;
        }

        public void UndoCheckOut() { CheckOutStatus = SPCheckOutStatus.None; CheckedOutBy = null; }
        public void Publish(string comment) { }
        public void Approve(string comment) { }
        public void Update() { if (Item != null) Item.Update(); }
        public void Delete() { if (Item != null) Item.Delete(); }
        public void MoveTo(string newUrl) { ServerRelativeUrl = Web.ToServerRelative(newUrl); }
    }

    public partial class SPFileVersion
    {
        public int ID { get; set; }
        public string VersionLabel { get; set; }
        public byte[] OpenBinary() { return new byte[0]; }
    }

    public class SPFileVersionCollection : List<SPFileVersion>
    {
    }

    /// <summary>Files of one folder. In a list's folders each added file gets a list item.</summary>
    public class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly SPFolder _folder;
        private readonly List<SPFile> _files = new List<SPFile>();

        internal SPFileCollection(SPFolder folder) { _folder = folder; }

        public int Count { get { return _files.Count; } }
        public SPFile this[int index] { get { return _files[index]; } }
        public SPFile this[string urlOfFile] { get { return _files.First(f => f.Name.Equals(urlOfFile.Split('/').Last(), StringComparison.OrdinalIgnoreCase)); } }

        public SPFile Add(string urlOfFile, byte[] file) { return Add(urlOfFile, file, false); }

        /// <summary>Stores the content under the file name; an existing file is overwritten only when asked.</summary>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            string name = urlOfFile.TrimEnd('/').Split('/').Last();
            SPFile existing = _files.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!overwrite)
                    throw new SPException("A file with the name " + name + " already exists.");
                existing.SaveBinary(file);
                return existing;
            }
            var spFile = new SPFile(_folder.ParentWeb, _folder, _folder.ServerRelativeUrl + "/" + name, file);
            _files.Add(spFile);
            if (_folder.List != null)
            {
                spFile.Item = _folder.List.CreateFileItem(spFile);
                spFile.Item.ParentFolder = _folder;
            }
            return spFile;
        }

        public SPFile Add(string urlOfFile, System.IO.Stream file, bool overwrite)
        {
            using (var ms = new System.IO.MemoryStream()) { file.CopyTo(ms); return Add(urlOfFile, ms.ToArray(), overwrite); }
        }

        internal void Detach(SPFile file) { _files.Remove(file); }

        public void Delete(string urlOfFile)
        {
            SPFile file = this[urlOfFile];
            if (file.Item != null)
                file.Item.Delete();
            else
                _files.Remove(file);
        }

        public IEnumerator<SPFile> GetEnumerator() { return _files.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
