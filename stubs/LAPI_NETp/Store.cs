// Stand-in for the LiveLink API (com.opentext.api): the content a session serves, read from a folder.
// Layout of the content folder (the Enterprise workspace, ID 2000, volume -2000):
//   <sub-folder>\            a folder (SubType 0); its content is read the same way
//   <file>                   a document (SubType 144); the file is its latest version
//   <file>.versions\         the document's earlier versions, one file each, in name order (version 1, 2, ...)
//   <name>.meta              optional Key=Value lines for the folder or document <name>:
//                            Owner=<user name>, Comment=<text>, Created=/Modified=yyyy-MM-dd HH:mm:ss,
//                            Rights=<entity>:<permission mask>;...  (entity: a user or group name, Owner, OwnerGroup, Public)
//   Users.txt                users, one a line: Id;Name;FirstName;LastName;MailAddress
//   Groups.txt               groups, one a line: Id;Name;member name,member name,...
// Node ids are given in walk order (names in ordinal order) from 2001 on. A user named as the session's user
// is the current user; without Users.txt the session's user is user 1000.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace com.opentext.api
{
    internal class Node
    {
        public int Id;
        public int ParentId;
        public string Name;
        public int SubType;
        public string Path;
        public readonly List<Node> Children = new List<Node>();
        public readonly List<string> VersionFiles = new List<string>();
        public readonly Dictionary<string, string> Meta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal class Entity
    {
        public int Id;
        public string Name;
        public string FirstName = "?";
        public string LastName = "?";
        public string Mail = "?";
        public bool IsGroup;
        public readonly List<string> Members = new List<string>();
    }

    internal class Store
    {
        public const int VolumeId = -2000;
        public const int RootId = 2000;
        public const int ErrorNotFound = 101102;
        public const int ErrorBadArgument = 101103;

        private readonly Dictionary<int, Node> _nodes = new Dictionary<int, Node>();
        private readonly List<Entity> _entities = new List<Entity>();
        private int _nextId = RootId;
        public string LastMessage = string.Empty;
        public int CurrentUserId;

        public static Store Open(string folder, string userName)
        {
            var store = new Store();
            store.ReadEntities(folder, userName);
            var root = new Node { Id = store._nextId++, ParentId = -1, Name = "Enterprise", SubType = 141, Path = folder };
            store._nodes[root.Id] = root;
            store.Load(root);
            return store;
        }

        private void ReadEntities(string folder, string userName)
        {
            string users = Path.Combine(folder, "Users.txt");
            if (File.Exists(users))
            {
                foreach (string[] p in ReadLines(users))
                    _entities.Add(new Entity { Id = int.Parse(p[0]), Name = p[1], FirstName = Field(p, 2), LastName = Field(p, 3), Mail = Field(p, 4) });
            }
            string groups = Path.Combine(folder, "Groups.txt");
            if (File.Exists(groups))
            {
                foreach (string[] p in ReadLines(groups))
                {
                    var g = new Entity { Id = int.Parse(p[0]), Name = p[1], IsGroup = true };
                    if (p.Length > 2) g.Members.AddRange(p[2].Split(',').Select(m => m.Trim()).Where(m => m.Length > 0));
                    _entities.Add(g);
                }
            }
            var me = FindEntity(userName);
            if (me == null)
            {
                me = new Entity { Id = 1000, Name = userName };
                _entities.Add(me);
            }
            CurrentUserId = me.Id;
        }

        private static IEnumerable<string[]> ReadLines(string file)
        {
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split(';').Select(s => s.Trim()).ToArray());
        }

        private static string Field(string[] parts, int i)
        {
            return parts.Length > i && parts[i].Length > 0 ? parts[i] : "?";
        }

        private void Load(Node folder)
        {
            foreach (string dir in Directory.GetDirectories(folder.Path).OrderBy(d => d, StringComparer.Ordinal))
            {
                if (dir.EndsWith(".versions", StringComparison.OrdinalIgnoreCase)) continue;
                var node = Add(folder, dir, 0);
                Load(node);
            }
            foreach (string file in Directory.GetFiles(folder.Path).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(file);
                if (name.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (folder.Id == RootId && (name == "Users.txt" || name == "Groups.txt")) continue;
                var node = Add(folder, file, 144);
                string versions = file + ".versions";
                if (Directory.Exists(versions))
                    node.VersionFiles.AddRange(Directory.GetFiles(versions).OrderBy(f => f, StringComparer.Ordinal));
                node.VersionFiles.Add(file);
            }
        }

        private Node Add(Node parent, string path, int subType)
        {
            var node = new Node { Id = _nextId++, ParentId = parent.Id, Name = Path.GetFileName(path), SubType = subType, Path = path };
            string meta = path + ".meta";
            if (File.Exists(meta))
            {
                foreach (string line in File.ReadAllLines(meta))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) node.Meta[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            parent.Children.Add(node);
            _nodes[node.Id] = node;
            return node;
        }

        private Entity FindEntity(string name)
        {
            return _entities.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public int Fail(int status, string message)
        {
            LastMessage = message;
            return status;
        }

        public int Ok()
        {
            LastMessage = string.Empty;
            return 0;
        }

        /// <summary>A node of the Enterprise volume (volume 0 stands for any volume); null when there is none.</summary>
        public Node Find(int volumeId, int nodeId)
        {
            Node node;
            if (volumeId != VolumeId && volumeId != 0) return null;
            return _nodes.TryGetValue(nodeId, out node) ? node : null;
        }

        public Node Root { get { return _nodes[RootId]; } }

        private DateTime MetaDate(Node node, string key, DateTime fallback)
        {
            string text;
            DateTime date;
            if (node.Meta.TryGetValue(key, out text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return fallback;
        }

        private int OwnerId(Node node)
        {
            string owner;
            if (node.Meta.TryGetValue("Owner", out owner))
            {
                var e = FindEntity(owner);
                if (e != null) return e.Id;
            }
            return CurrentUserId;
        }

        private static DateTime Written(string path)
        {
            return Directory.Exists(path) ? Directory.GetLastWriteTime(path) : File.GetLastWriteTime(path);
        }

        /// <summary>The node's record, as ListObjects, GetObjectInfo and AccessEnterpriseWS give it.</summary>
        public LLValue NodeRecord(Node node)
        {
            var r = LLValue.NewRecord();
            DateTime modified = MetaDate(node, "Modified", Written(node.Path));
            DateTime created = MetaDate(node, "Created", node.VersionFiles.Count > 0 ? Written(node.VersionFiles[0]) : modified);
            string comment;
            r.add("ID", node.Id);
            r.add("DataID", node.Id);
            r.add("VolumeID", VolumeId);
            r.add("OwnerID", VolumeId);
            r.add("ParentID", node.ParentId);
            r.add("Name", node.Name);
            r.add("SubType", node.SubType);
            r.add("Comment", node.Meta.TryGetValue("Comment", out comment) ? comment : string.Empty);
            r.add("CreateDate", created);
            r.add("ModifyDate", modified);
            r.add("CreatedBy", OwnerId(node));
            r.add("UserID", OwnerId(node));
            r.add("GroupID", -1);
            r.add("ChildCount", node.Children.Count);
            r.add("Ordering", new LLValue());
            if (node.VersionFiles.Count > 0)
            {
                string latest = node.VersionFiles[node.VersionFiles.Count - 1];
                r.add("VersionNum", node.VersionFiles.Count);
                r.add("DataSize", (int)new FileInfo(latest).Length);
                r.add("MimeType", MimeType(node.Name));
                r.add("FileName", node.Name);
                r.add("FileType", Path.GetExtension(node.Name).TrimStart('.'));
            }
            return r;
        }

        public LLValue VersionRecord(Node node, int number)
        {
            string file = node.VersionFiles[number - 1];
            var r = LLValue.NewRecord();
            r.add("ID", node.Id);
            r.add("VolumeID", VolumeId);
            r.add("NodeID", node.Id);
            r.add("Number", number);
            r.add("Name", node.Name);
            r.add("FileName", number == node.VersionFiles.Count ? node.Name : Path.GetFileName(file));
            r.add("FileDataSize", (int)new FileInfo(file).Length);
            r.add("FileType", Path.GetExtension(node.Name).TrimStart('.'));
            r.add("MimeType", MimeType(node.Name));
            r.add("CreateDate", Written(file));
            r.add("ModifyDate", Written(file));
            r.add("Owner", OwnerId(node));
            r.add("Comment", string.Empty);
            r.add("ProviderId", number);
            return r;
        }

        private static string MimeType(string name)
        {
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".txt": return "text/plain";
                case ".htm":
                case ".html": return "text/html";
                case ".xml": return "text/xml";
                case ".pdf": return "application/pdf";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xls": return "application/vnd.ms-excel";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                default: return "application/octet-stream";
            }
        }

        public LLValue Rights(Node node)
        {
            var table = LLValue.NewTable();
            string rights;
            if (!node.Meta.TryGetValue("Rights", out rights)) return table;
            foreach (string ace in rights.Split(';').Where(a => a.Trim().Length > 0))
            {
                string[] p = ace.Split(':');
                string who = p[0].Trim();
                int id;
                if (string.Equals(who, "Owner", StringComparison.OrdinalIgnoreCase)) id = -3;
                else if (string.Equals(who, "OwnerGroup", StringComparison.OrdinalIgnoreCase)) id = -4;
                else if (string.Equals(who, "Public", StringComparison.OrdinalIgnoreCase)) id = -1;
                else
                {
                    var e = FindEntity(who);
                    if (e == null) continue;
                    id = e.Id;
                }
                var row = LLValue.NewRecord();
                row.add("RightID", id);
                row.add("Permissions", p.Length > 1 ? int.Parse(p[1].Trim()) : 0);
                table.add(row);
            }
            return table;
        }

        public Entity Entity(int id)
        {
            return _entities.FirstOrDefault(e => e.Id == id);
        }

        public Entity Entity(string name)
        {
            return FindEntity(name);
        }

        public IEnumerable<Entity> Users { get { return _entities.Where(e => !e.IsGroup); } }
        public IEnumerable<Entity> Groups { get { return _entities.Where(e => e.IsGroup); } }

        public LLValue EntityRecord(Entity e)
        {
            var r = LLValue.NewRecord();
            r.add("ID", e.Id);
            r.add("Name", e.Name);
            r.add("Type", e.IsGroup ? 1 : 0);
            r.add("FirstName", e.FirstName);
            r.add("LastName", e.LastName);
            r.add("MailAddress", e.Mail);
            r.add("GroupID", -1);
            return r;
        }

        public int FetchVersion(int volumeId, int nodeId, int versionId, Stream output)
        {
            var node = Find(volumeId, nodeId);
            if (node == null || node.VersionFiles.Count == 0) return Fail(ErrorNotFound, "No document with id " + nodeId);
            if (versionId == 0) versionId = node.VersionFiles.Count;
            if (versionId < 1 || versionId > node.VersionFiles.Count) return Fail(ErrorNotFound, "Document " + nodeId + " has no version " + versionId);
            using (var input = File.OpenRead(node.VersionFiles[versionId - 1]))
                input.CopyTo(output);
            output.Flush();
            return Ok();
        }
    }
}
