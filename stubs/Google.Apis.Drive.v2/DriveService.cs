// Stand-in for the generated Google Drive API v2 client (Google.Apis.Drive.v2): the files and folders of
// <content folder>\<user>\Drive (see StandIn.cs). A file's id is its path under Drive ('/' separated), "root"
// names Drive itself. List queries understood: "'<id>' in parents", "mimeType='...folder'" and
// "mimeType != '...folder'". Only the members the exporter calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Services;
using Google.Apis.StandIn;
using DriveFile = Google.Apis.Drive.v2.Data.File;

namespace Google.Apis.Drive.v2
{
    public class DriveService : BaseClientService
    {
        public const string FolderMimeType = "application/vnd.google-apps.folder";

        public DriveService(Initializer initializer) : base(initializer)
        {
            User = StandInContent.UserOf(initializer);
            StandInContent.Attach(this, User);
            Files = new FilesResource(this);
            Revisions = new RevisionsResource(this);
            Permissions = new PermissionsResource(this);
            Comments = new CommentsResource(this);
        }

        internal string User { get; private set; }
        internal string DriveFolder { get { return StandInContent.UserFolder(User, "Drive"); } }

        public FilesResource Files { get; private set; }
        public RevisionsResource Revisions { get; private set; }
        public PermissionsResource Permissions { get; private set; }
        public CommentsResource Comments { get; private set; }

        public override string Name { get { return "drive"; } }
        public override string BaseUri { get { return "https://www.googleapis.com/drive/v2/"; } }
        public override string BasePath { get { return "drive/v2/"; } }
        public override IList<string> Features { get { return new string[0]; } }

        public static class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";
            public const string DriveFile = "https://www.googleapis.com/auth/drive.file";
            public const string DrivePhotosReadonly = "https://www.googleapis.com/auth/drive.photos.readonly";
        }

        internal string PathOf(string id)
        {
            string path = id == "root" ? DriveFolder : Path.Combine(DriveFolder, id.Replace('/', Path.DirectorySeparatorChar));
            if (!System.IO.File.Exists(path) && !Directory.Exists(path))
                throw new GoogleApiException(Name, "File not found: " + id) { HttpStatusCode = System.Net.HttpStatusCode.NotFound };
            return path;
        }

        internal DriveFile FileOf(string path)
        {
            string id = path.Substring(DriveFolder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
            bool isFolder = Directory.Exists(path);
            var file = new DriveFile
            {
                Id = id,
                Kind = "drive#file",
                Title = Path.GetFileName(path),
                MimeType = isFolder ? FolderMimeType : StandInContent.MimeTypeOf(path),
                CreatedDate = System.IO.File.GetCreationTime(path),
                ModifiedDate = System.IO.File.GetLastWriteTime(path),
                OwnerNames = new List<string> { User },
                LastModifyingUserName = User,
                AlternateLink = "https://drive.google.com/open?id=" + Uri.EscapeDataString(id)
            };
            if (!isFolder)
            {
                file.FileExtension = Path.GetExtension(path).TrimStart('.');
                file.FileSize = new FileInfo(path).Length;
                file.OriginalFilename = file.Title;
                file.DownloadUrl = StandInContent.DownloadBase + Uri.EscapeDataString(id).Replace("%2F", "/") + "?alt=media";
            }
            return file;
        }
    }

    public class FilesResource
    {
        private readonly DriveService _service;
        internal FilesResource(DriveService service) { _service = service; }

        public ListRequest List() { return new ListRequest(_service); }
        public GetRequest Get(string fileId) { return new GetRequest(_service, fileId); }

        public class GetRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;
            internal GetRequest(DriveService service, string fileId) { _service = service; _fileId = fileId; }
            public DriveFile Execute() { return _service.FileOf(_service.PathOf(_fileId)); }
        }

        public class ListRequest
        {
            private readonly DriveService _service;
            internal ListRequest(DriveService service) { _service = service; }

            public string Q { get; set; }
            public int? MaxResults { get; set; }
            public string PageToken { get; set; }

            /// <summary>One page of MaxResults files; NextPageToken holds the index the next page starts at.</summary>
            public FileList Execute()
            {
                string query = Q ?? string.Empty;
                string parent = "root";
                int inParents = query.IndexOf("' in parents", StringComparison.Ordinal);
                if (inParents > 0)
                {
                    int start = query.LastIndexOf('\'', inParents - 1);
                    parent = query.Substring(start + 1, inParents - start - 1);
                }
                string folder = _service.PathOf(parent);
                IEnumerable<string> entries = Directory.GetFileSystemEntries(folder).OrderBy(e => e, StringComparer.Ordinal)
                    .Where(e => !e.EndsWith(".permissions.json") && !e.EndsWith(".comments.json"));
                if (query.Contains("mimeType='" + DriveService.FolderMimeType + "'"))
                    entries = entries.Where(Directory.Exists);
                else if (query.Contains("mimeType != '" + DriveService.FolderMimeType + "'"))
                    entries = entries.Where(System.IO.File.Exists);
                int skip = string.IsNullOrEmpty(PageToken) ? 0 : int.Parse(PageToken);
                int take = MaxResults ?? 100;
                List<string> all = entries.ToList();
                return new FileList
                {
                    Items = all.Skip(skip).Take(take).Select(_service.FileOf).ToList(),
                    NextPageToken = skip + take < all.Count ? (skip + take).ToString() : null
                };
            }
        }
    }

    public class RevisionsResource
    {
        private readonly DriveService _service;
        internal RevisionsResource(DriveService service) { _service = service; }

        public ListRequest List(string fileId) { return new ListRequest(_service, fileId); }

        /// <summary>A file has one revision, its current content.</summary>
        public class ListRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;
            internal ListRequest(DriveService service, string fileId) { _service = service; _fileId = fileId; }

            public RevisionList Execute()
            {
                DriveFile file = _service.FileOf(_service.PathOf(_fileId));
                return new RevisionList
                {
                    Items = new List<Revision>
                    {
                        new Revision { Id = "1", FileSize = file.FileSize, DownloadUrl = file.DownloadUrl, OriginalFilename = file.OriginalFilename, ModifiedDate = file.ModifiedDate, ExportLinks = file.ExportLinks }
                    }
                };
            }
        }
    }

    public class PermissionsResource
    {
        private readonly DriveService _service;
        internal PermissionsResource(DriveService service) { _service = service; }

        public ListRequest List(string fileId) { return new ListRequest(_service, fileId); }

        /// <summary>The owner, plus the entries of "&lt;file&gt;.permissions.json" (a JSON array of permissions) when present.</summary>
        public class ListRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;
            internal ListRequest(DriveService service, string fileId) { _service = service; _fileId = fileId; }

            public PermissionList Execute()
            {
                string path = _service.PathOf(_fileId);
                var items = new List<Permission> { new Permission { Id = _service.User, EmailAddress = _service.User, Role = "owner", Type = "user" } };
                if (System.IO.File.Exists(path + ".permissions.json"))
                    items.AddRange(StandInContent.ReadJson<Permission>(path + ".permissions.json"));
                return new PermissionList { Items = items };
            }
        }
    }

    public class CommentsResource
    {
        private readonly DriveService _service;
        internal CommentsResource(DriveService service) { _service = service; }

        public ListRequest List(string fileId) { return new ListRequest(_service, fileId); }

        /// <summary>The entries of "&lt;file&gt;.comments.json" (a JSON array of comments) when present.</summary>
        public class ListRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;
            internal ListRequest(DriveService service, string fileId) { _service = service; _fileId = fileId; }

            public string PageToken { get; set; }

            /// <summary>One page of comments, 20 as the API's default page size.</summary>
            public CommentList Execute()
            {
                string path = _service.PathOf(_fileId) + ".comments.json", next;
                var items = StandInContent.Page(System.IO.File.Exists(path) ? StandInContent.ReadJson<Comment>(path) : new Comment[0], PageToken, 20, out next);
                return new CommentList { Items = items, NextPageToken = next };
            }
        }
    }
}
