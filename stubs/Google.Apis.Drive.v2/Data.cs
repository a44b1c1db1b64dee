// Stand-in for the generated Google Drive API v2 client: the data classes, with the fields the exporter reads.
using System;
using System.Collections.Generic;
using Google.Apis.Requests;

namespace Google.Apis.Drive.v2.Data
{
    public class File : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string FileExtension { get; set; }
        public long? FileSize { get; set; }
        public string OriginalFilename { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public IList<string> OwnerNames { get; set; }
        public string LastModifyingUserName { get; set; }
        public string AlternateLink { get; set; }
        public string DownloadUrl { get; set; }
        public IDictionary<string, string> ExportLinks { get; set; }
        public string ETag { get; set; }
    }

    public class FileList : IDirectResponseSchema
    {
        public IList<File> Items { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }

    public class Revision : IDirectResponseSchema
    {
        public string Id { get; set; }
        public long? FileSize { get; set; }
        public string DownloadUrl { get; set; }
        public string OriginalFilename { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public IDictionary<string, string> ExportLinks { get; set; }
        public string ETag { get; set; }
    }

    public class RevisionList : IDirectResponseSchema
    {
        public IList<Revision> Items { get; set; }
        public string ETag { get; set; }
    }

    public class Permission : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Role { get; set; }
        public string Type { get; set; }
        public string ETag { get; set; }
    }

    public class PermissionList : IDirectResponseSchema
    {
        public IList<Permission> Items { get; set; }
        public string ETag { get; set; }
    }

    public class User
    {
        public string DisplayName { get; set; }
    }

    public class CommentReply
    {
        public User Author { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string HtmlContent { get; set; }
    }

    public class Comment
    {
        public User Author { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string HtmlContent { get; set; }
        public IList<CommentReply> Replies { get; set; }
    }

    public class CommentList : IDirectResponseSchema
    {
        public IList<Comment> Items { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }
}
