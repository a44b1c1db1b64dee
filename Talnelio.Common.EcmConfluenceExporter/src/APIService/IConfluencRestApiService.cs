using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    /// <summary>
    /// Provides methods for the Confluence REST API service
    /// </summary>
    public interface IConfluencRestApiService
    {
        #region methods

        /// <summary>
        /// Get list of sace of the confleunce server
        /// </summary>
        /// <param name="space">The space key</param>
        /// <returns></returns>
        RemoteSpace GetSpace(string space);

        /// <summary>
        /// Get list of spaces of the confleunce server
        /// </summary>
        /// <returns></returns>
        RemoteSpaceSummary[] GetSpaces();

        /// <summary>
        /// Gets the pages of the specified space of the confleunce server.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <returns></returns>
        RemotePageSummary[] GetPages(string spaceKey);

        /// <summary>
        /// Gets the labels of the item of the confleunce server by its Content Id.
        /// </summary>
        /// <param name="id">The item Id id.</param>
        /// <returns></returns>
        RemoteLabel[] GetLabelsById(long id);

        /// <summary>
        /// Gets the page of the confleunce server by its Content Id id.
        /// </summary>
        /// <param name="id">The page Id.</param>
        /// <returns></returns>
        RemotePage GetPage(long id);

        /// <summary>
        /// Gets the page of the confleunce server by its Space key and title.
        /// </summary>
        /// <param name="spaveKey">The spave key.</param>
        /// <param name="pageName">Name of the page.</param>
        /// <returns></returns>
        RemotePage GetPage(string spaveKey, string pageName);

        /// <summary>
        /// Gets the page of the confleunce server by its Space key and title.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <param name="title">Title of the page.</param>
        /// <returns></returns>
        RemotePage GetPageBySpacekeyAndPageTitle(string spaceKey, string title);

        /// <summary>
        /// Gets the pages history from the confleunce server by its Content Id.
        /// </summary>
        /// <param name="id">The page Id.</param>
        /// <returns></returns>
        RemotePageHistory[] GetPageHistory(long id);

        /// <summary>
        /// Gets the attachment of the confleunce server by its content Id, attachment file name and attachment version.
        /// </summary>
        /// <param name="id">The file id.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="version">The file version.</param>
        /// <returns></returns>
        RemoteAttachment GetAttachment(long id, string fileName, int version);

        /// <summary>
        /// Gets the list of attachment of the confleunce server by the content id of the page.
        /// </summary>
        /// <param name="id">The page Id.</param>
        /// <returns></returns>
        RemoteAttachment[] GetAttachments(long id);

        /// <summary>
        /// Gets the attachment data of the confleunce server by the content id, attachment file name and attachment file version.
        /// </summary>
        /// <param name="id">The content id of the confleunce object.</param>
        /// <param name="attachmentName">Name of the attachment file.</param>
        /// <param name="docVersion">The attachment file version.</param>
        /// <returns></returns>
        byte[] GetAttachmentData(long id, string attachmentName, int docVersion);

        /// <summary>
        /// Gets the blog from the confleunce server entries by its Content Id.
        /// </summary>
        /// <param name="id">The content Id.</param>
        /// <returns></returns>
        RemoteBlogEntry GetBlogEntry(long id);

        /// <summary>
        /// Gets the blog entries from the confleunce server by its space key.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <returns></returns>
        RemoteBlogEntrySummary[] GetBlogEntries(string spaceKey);

        /// <summary>
        /// Gets the comments of a confleunce item for the specified content Id.
        /// </summary>
        /// <param name="id">The content Id.</param>
        /// <returns></returns>
        RemoteComment[] GetComments(long id);

        /// <summary>
        /// Gets the permissions for the confleunce user for the specified space key.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        IEnumerable<string> GetPermissionsForUser(string spaceKey, string userName);

        /// <summary>
        /// Gets the user of the confleunce server by its user Id.
        /// </summary>
        /// <param name="id">The user Id.</param>
        /// <returns></returns>
        RemoteConfluenceUser GetUser(string id);

        /// <summary>
        /// Gets the user of the confleunce server by its user user key.
        /// </summary>
        /// <param name="userkey">The user key.</param>
        /// <returns></returns>
        RemoteConfluenceUser GetUserByKey(string userkey);

        /// <summary>
        /// Determines whether the confleunce server has specified user by its user Id.
        /// </summary>
        /// <param name="id">The user Id.</param>
        /// <returns></returns>
        bool HasUser(string id);

        /// <summary>
        /// Determines whether the confleunce server has specified group by its group Id.
        /// </summary>
        /// <param name="id">The group Id.</param>
        /// <returns></returns>
        bool HasGroup(string id);

        /// <summary>
        /// Gets the children from the Confleunce server of a content/confleunce object by its content Id.
        /// </summary>
        /// <param name="id">The content Id.</param>
        /// <returns></returns>
        RemotePageSummary[] GetChildren(long id);

        /// <summary>
        /// Gets the permissio sets of a content from the confleunce server of a content/confleunce object by its content Id
        /// </summary>
        /// <param name="id">The content Id.</param>
        /// <returns></returns>
        RemoteContentPermissionSet[] GetContentPermissionSets(long id);

        /// <summary>
        /// Gets the active Confleunce users of the server.
        /// </summary>
        /// <param name="viewAll">if set to <c>true</c> returns all active users.</param>
        /// <returns></returns>
        string[] GetActiveUsers(bool viewAll);

        /// <summary>
        /// Renders the Wiki markup content of a content/confleunce object from the Confleunce server based on the specified space key and content Id.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <param name="id">The content Id.</param>
        /// <param name="content">The Wiki content.</param>
        /// <returns></returns>
        string RenderContent(string spaceKey, long id, string content);

        /// <summary>
        /// Renders the content.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <param name="id">The content Id.</param>
        /// <returns></returns>
        string RenderContent(string spaceKey, long id);

        /// <summary>
        /// Gets the blog entry by date and title from the confleunce server by its Content Id.
        /// </summary>
        /// <param name="spaceKey">The space key.</param>
        /// <param name="year">The year of the blog.</param>
        /// <param name="month">The month of the blog.</param>
        /// <param name="day">The day of the blog.</param>
        /// <param name="blogTitle">The blog title.</param>
        /// <returns></returns>
        RemoteBlogEntry GetBlogEntryByDateAndTitle(string spaceKey,int year, int month,int day, string blogTitle);

        #endregion
    }
}
