// Part of the stand-in for SharePoint Portal Server 2001's store (PKMCDO here, and the WebDAV server
// stand-in SPS2001StandIn, which serves the same folder): a folder of workspaces, read from the disk.
//   <folder>/<workspace>/                    a workspace (its documents folder is "Documents" unless its
//                                             properties name another in urn:schemas-microsoft-com:workspace#DocumentsFolder)
//   <folder>/<workspace>/Documents/...       folders and documents (any files)
//   <path>.props                             the properties of the folder or document <path>: one "name = value"
//                                             a line, the full property name (DAV:..., urn:...#...); a name on
//                                             several lines is multi-valued. A .props file with no folder or file
//                                             beside it is an item of its own with no content (the schema's
//                                             property and profile definitions under <workspace>/system/schema/).
// Folder roles: Coordinators, Authors, Approvers, Readers (one user a line); a folder that names none takes
// its parent's. A document's NoAccess names the users denied it. IsHidden, IsReadOnly, PublishingModel as named.
// Given for every item, unless its properties say otherwise: DAV:displayname, DAV:isfolder, DAV:contentclass
// (workspace, folder or document), DAV:creationdate, DAV:getlastmodified, DAV:getcontentlength (documents).
//   <path>.versions/<version>               the versions of the document <path> (its history lists them, the
//                                             current one among them); a version has the document's properties,
//                                             then those of <version>.props, its name as
//                                             urn:schemas-microsoft-com:publishing:FriendlyVersionID and the
//                                             document's name as DAV:displayname.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PKMCDO
{
    public static class WorkspaceFolder
    {
        public const string PropertiesExtension = ".props";
        public const string VersionsExtension = ".versions";
        public static readonly string[] Roles = { "Coordinators", "Authors", "Approvers", "Readers" };

        /// <summary>
        /// The folder named by the setting SPS2001.WorkspaceFolder (or SPS2001_WORKSPACE_FOLDER); without one the
        /// store is not there, as when the client components are not installed.
        /// </summary>
        public static string Root
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SPS2001_WORKSPACE_FOLDER");
                if (string.IsNullOrEmpty(folder))
                    folder = ConfigurationManager.AppSettings["SPS2001.WorkspaceFolder"];
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    throw new COMException("No SharePoint Portal Server 2001 store: the setting SPS2001.WorkspaceFolder names no folder.");
                return folder;
            }
        }

        /// <summary>The item at a decoded URL path ("/workspace/Documents/a.doc") under root, or null.</summary>
        public static WorkspaceResource Find(string root, string urlPath)
        {
            string[] segments = urlPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s == ".." || s == "." || s.EndsWith(PropertiesExtension, StringComparison.OrdinalIgnoreCase)))
                return null;
            string path = Path.Combine(new[] { root }.Concat(segments).ToArray());
            if (!Directory.Exists(path) && !File.Exists(path) && !File.Exists(path + PropertiesExtension))
                return null;
            return new WorkspaceResource(root, path, "/" + string.Join("/", segments), segments.Length);
        }
    }

    public sealed class WorkspaceResource
    {
        private readonly string _root;
        private readonly int _depth;

        public readonly string FilePath;
        public readonly string UrlPath;
        public readonly bool IsFolder;
        public readonly Dictionary<string, List<string>> Properties = new Dictionary<string, List<string>>();

        internal WorkspaceResource(string root, string path, string urlPath, int depth)
        {
            _root = root;
            _depth = depth;
            FilePath = path;
            UrlPath = urlPath;
            IsFolder = Directory.Exists(path);
            string name = Path.GetFileName(path);

            string versionOf = VersionOf;
            Set("DAV:displayname", versionOf == null ? name : Path.GetFileName(versionOf));
            Set("DAV:isfolder", IsFolder ? "1" : "0");
            Set("DAV:contentclass", depth == 1 ? "urn:content-classes:workspace" : IsFolder ? "urn:content-classes:folder" : "urn:content-classes:document");
            if (depth == 1)
                Set("urn:schemas-microsoft-com:workspace#DocumentsFolder", "Documents");
            if (IsFolder || File.Exists(path))
            {
                var info = IsFolder ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
                Set("DAV:creationdate", info.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                Set("DAV:getlastmodified", info.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                if (!IsFolder)
                    Set("DAV:getcontentlength", ((FileInfo)info).Length.ToString());
            }

            if (versionOf != null)
            {
                Read(versionOf + WorkspaceFolder.PropertiesExtension);
                Set("urn:schemas-microsoft-com:publishing:FriendlyVersionID", name);
            }
            Read(path + WorkspaceFolder.PropertiesExtension);
        }

        /// <summary>The document's path when this is one of its versions, else null.</summary>
        public string VersionOf
        {
            get
            {
                string folder = Path.GetDirectoryName(FilePath);
                return !IsFolder && folder.EndsWith(WorkspaceFolder.VersionsExtension, StringComparison.OrdinalIgnoreCase)
                    ? folder.Substring(0, folder.Length - WorkspaceFolder.VersionsExtension.Length) : null;
            }
        }

        private void Read(string propertiesFile)
        {
            if (!File.Exists(propertiesFile))
                return;
            var given = new HashSet<string>();
            foreach (string line in File.ReadAllLines(propertiesFile))
            {
                int equals = line.IndexOf('=');
                if (equals <= 0)
                    continue;
                string key = line.Substring(0, equals).Trim();
                if (given.Add(key))
                    Properties[key] = new List<string>();
                Properties[key].Add(line.Substring(equals + 1).Trim());
            }
        }

        private void Set(string name, string value)
        {
            Properties[name] = new List<string> { value };
        }

        public bool HasContent { get { return File.Exists(FilePath); } }

        /// <summary>The first value of a property, or null.</summary>
        public string Get(string name)
        {
            List<string> values;
            return Properties.TryGetValue(name, out values) && values.Count > 0 ? values[0] : null;
        }

        public WorkspaceResource Parent
        {
            get { return _depth <= 1 ? null : WorkspaceFolder.Find(_root, UrlPath.Substring(0, UrlPath.LastIndexOf('/'))); }
        }

        /// <summary>The folders and documents in this folder, by name.</summary>
        public IEnumerable<WorkspaceResource> Children()
        {
            if (!IsFolder)
                return new WorkspaceResource[0];
            return Entries(FilePath, UrlPath).Where(child => !child.FilePath.EndsWith(WorkspaceFolder.VersionsExtension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A document's versions, by name (none where it keeps no history).</summary>
        public IEnumerable<WorkspaceResource> Versions()
        {
            string versions = FilePath + WorkspaceFolder.VersionsExtension;
            return IsFolder || !Directory.Exists(versions) ? new WorkspaceResource[0] : Entries(versions, UrlPath + WorkspaceFolder.VersionsExtension);
        }

        private IEnumerable<WorkspaceResource> Entries(string folder, string urlPath)
        {
            return Directory.GetFileSystemEntries(folder)
                .Select(entry => entry.EndsWith(WorkspaceFolder.PropertiesExtension, StringComparison.OrdinalIgnoreCase)
                    ? entry.Substring(0, entry.Length - WorkspaceFolder.PropertiesExtension.Length) : entry)
                .Distinct()
                .OrderBy(entry => entry, StringComparer.OrdinalIgnoreCase)
                .Select(entry => WorkspaceFolder.Find(_root, urlPath + "/" + Path.GetFileName(entry)));
        }

        /// <summary>The users a folder gives a role to: its own, or its parent's when it names no role.</summary>
        public object[] RoleMembers(string role)
        {
            for (WorkspaceResource folder = this; folder != null; folder = folder.Parent)
            {
                if (WorkspaceFolder.Roles.Any(folder.Properties.ContainsKey))
                {
                    List<string> members;
                    return folder.Properties.TryGetValue(role, out members) ? members.Cast<object>().ToArray() : new object[0];
                }
            }
            return new object[0];
        }
    }
}
