/*
 * A contract of read-only queries against a Confluence server covering spaces, pages, page
 * history, attachments, blog entries, comments, labels, users, groups, permissions and rendered
 * content. Results use the Remote* types from the ConfluenceAPIWebsServiceVersion2 namespace. No
 * member creates, edits or deletes anything. ConfluenceAPIService implements every member as
 * abstract, so concrete behaviour lives in its subclasses.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    public interface IConfluenceSoapapiService
    {
        RemoteSpace GetSpace(string space);
        RemoteSpaceSummary[] GetSpaces();
        RemotePageSummary[] GetPages(string spaceKey);
        RemoteLabel[] GetLabelsById(long id);
        RemotePage GetPage(long id);
        RemotePage GetPage(string spaveKey, string pageName);
        RemotePage GetPageBySpacekeyAndPageTitle(string spaceKey, string title);
        RemotePageHistory[] GetPageHistory(long id);
        RemoteAttachment GetAttachment(long id, string fileName, int version);
        RemoteAttachment[] GetAttachments(long id);
        /// <summary>
        /// Returns raw attachment bytes rather than a RemoteAttachment description; GetAttachment
        /// and GetAttachments give the metadata.
        /// </summary>
        byte[] GetAttachmentData(long id, string attachmentName, int docVersion);
        RemoteBlogEntry GetBlogEntry(long id);
        RemoteBlogEntrySummary[] GetBlogEntries(string spaceKey);
        RemoteComment[] GetComments(long id);
        IEnumerable<string> GetPermissionsForUser(string spaceKey, string userName);
        RemoteUser GetUser(string id);
        RemoteConfluenceUser GetUserByKey(string userkey);
        bool HasUser(string id);
        bool HasGroup(string id);
        RemotePageSummary[] GetChildren(long id);
        RemoteContentPermissionSet[] GetContentPermissionSets(long id);
        string[] GetActiveUsers(bool viewAll);
        /// <summary>
        /// Two RenderContent overloads exist; this one also passes a content string, the other
        /// takes only space key and id.
        /// </summary>
        string RenderContent(string spaceKey, long id, string content);
        string RenderContent(string spaceKey, long id);
        /// <summary>
        /// The date is passed as separate year, month and day integers rather than a DateTime.
        /// </summary>
        RemoteBlogEntry GetBlogEntryByDateAndTitle(string spaceKey, int year, int month, int day, string blogTitle);
    }
}
