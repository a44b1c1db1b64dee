/*
 * Turns one Confluence blog entry into exportable items: the entry itself with its rendered body
 * and metadata, and optionally its earlier versions, comments, attachments, cross-space attachment
 * references, task items and calendar items. The first constructor picks or creates the
 * attachment, comment and markup-image folders. SetPageItem then drives the work: it fills the
 * entry's own properties, then builds versions, then comments. SetItemProperties is shared by
 * every produced item and branches on the item type. For a blog page it renders the content with
 * PageHandler and fans out into tasks, attachments, calendars, emoticons and SVG images. Results
 * accumulate in the public lists for the caller to collect.
 */
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmExporter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using HtmlAgilityPack;
using System.Web;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using System.Timers;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using Talnelio.Common.EcmConfluenceExporter.Models;
using ItemType = Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType;

namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Wraps a single RemoteBlogEntry; the produced sub-items are held in this object's lists
    /// rather than returned.
    /// </summary>
    public class BlogPage : DataItem
    {
        #region Variable declaration
        private const string LogName = "Blog Page";
        /// <summary>
        /// The exported blog entry; CurrentVersionId on every item written by SetItemProperties
        /// comes from this entry's id.
        /// </summary>
        private readonly RemoteBlogEntry _page;
        public Folder AttachmentFolder;
        public Folder CommentFolder;
        private readonly CustomOptions _exporterOptions;
        private readonly ConfluenceService _service;
        public Folder MacroFolder;
        /// <summary>
        /// Cross-space attachments already accepted by GetDistinctCrossSpaceAttachments; it lives
        /// as long as this object, so an attachment referenced again in a later call is filtered
        /// out.
        /// </summary>
        private List<CrossSpaceItem> DistinctCrossItems = new List<CrossSpaceItem>();
        public List<string> EmoticonImages = new List<string>();
        public List<string> ChartImages = new List<string>();
        public List<DataItem> Comments = new List<DataItem>();
        public List<DataItem> Versions = new List<DataItem>();
        /// <summary>
        /// Each entry pairs this page's id with a one-element list holding "{sourceId}_{fileName}",
        /// e.g. source id 9001 and file chart.png give "9001_chart.png".
        /// </summary>
        public List<KeyValuePair<long, List<string>>> CrossPageAttachments = new List<KeyValuePair<long, List<string>>>();
        public List<DataItem> Tasks = new List<DataItem>();
        public List<DataItem> Calendars = new List<DataItem>();
        /// <summary>
        /// Set to true only by the first constructor; GetPageVersion clears it before building
        /// version items, so it must run after the page's own properties are written.
        /// </summary>
        private bool isLatestVersion;
        private readonly IConfluenceVersion _confluenceVersion;
       
        #endregion

        #region Constructors
        /// <summary>
        /// attachmentFolder must hold at least three folders: index 0 for attachments, 1 for
        /// comments and 2 for markup images. Each is passed by ref so GetOrCreateAttachmentFolder
        /// can replace it. The name is made file-name safe and "localhost" in the URL becomes the
        /// service host name.
        /// </summary>
        public BlogPage(IConfluenceVersion confluenceVersion, ConfluenceService service, RemoteBlogEntry page, CustomOptions options, List<Folder> attachmentFolder, Folder parent)
            : base(parent, page.title.GetValidSPSFileName(), page.url.Replace("localhost", service.HostName), ConfluencePropertySets.BlogPagePropertySet)
        {
            _page = page;
            base.Versions = _page.version.ToString();
            _exporterOptions = options;
            _service = service;
            _confluenceVersion = confluenceVersion;
            AttachmentFolder = attachmentFolder[0];
            CommentFolder = attachmentFolder[1];
            MacroFolder = attachmentFolder[2];
            if (_exporterOptions.ExportAttachments)
            {
                parent.GetOrCreateAttachmentFolder(null, page.title, page.id, ItemType.Folder, false, ref AttachmentFolder);
            }
            if (_exporterOptions.ExportComments)
            {
                parent.GetOrCreateAttachmentFolder("BlogPostComments", null, 0, ItemType.BlogPageCommentFolder, false, ref CommentFolder);
            }
            // The markup-image folder is prepared regardless of the export options.
            parent.GetOrCreateAttachmentFolder("MarkupImages", null, 0, ItemType.MacroItemFolder, false, ref MacroFolder);
            isLatestVersion = true;
        }

        /// <summary>
        /// Neither this nor the next constructor prepares folders or sets the version string.
        /// isLatestVersion stays false, so items written through them are marked as not the latest,
        /// and the folder fields stay null unless the caller sets them.
        /// </summary>
        public BlogPage(IConfluenceVersion confluenceVersion, ConfluenceService service, RemoteBlogEntry page, CustomOptions options, Folder parent) :
            base(parent, page.title, page.url, ConfluencePropertySets.BlogPagePropertySet)
        {
            _page = page;
            _exporterOptions = options;
            _service = service;
            _confluenceVersion = confluenceVersion;
        }

        public BlogPage(IConfluenceVersion confluenceVersion, ConfluenceService service, RemoteBlogEntry page, CustomOptions options, Folder parent, AccessControlList acl, bool supportRecurring) :
            base(parent, page.title, page.url, ConfluencePropertySets.BlogPagePropertySet, null, null, acl, supportRecurring)
        {
            _page = page;
            _exporterOptions = options;
            _service = service;
            _confluenceVersion = confluenceVersion;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Order matters: the page's own properties are written while isLatestVersion still holds
        /// its constructor value, and GetPageVersion then clears it for version items.
        /// </summary>
        public void SetPageItem()
        {
            SetItemProperties(this, _page, null, ItemType.BlogPage);
            if (_exporterOptions.ExportVersions) { GetPageVersion(); }
            if (_exporterOptions.ExportComments) { CreateComments(_page); }
        }

        /// <summary>
        /// Writes the properties common to every item type, then the type-specific ones.
        /// modifiedDate is used only for BlogPage items and falls back to the entry's publish date
        /// when null. Attachment and Comment items get a URL built from the base URL, the space key
        /// and the blog entry's title rather than their own name.
        /// </summary>
        private void SetItemProperties(Item item, RemoteBlogEntry page, DateTime? modifiedDate, ItemType itemType)
        {
            item.AddPropertyValue(ConfluenceProperties.TitleProperty, page.title);
            item.AddPropertyValue(ConfluenceProperties.IdProperty, page.id);
            item.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, itemType);
            // A "+" in the source URL is turned into a space, so a URL ending "My+Post" is stored
            // ending "My Post".
            item.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, page.url.Replace("localhost", _service.HostName).Replace('+', ' '));
            if (itemType == ItemType.BlogPage)
            {
                item.AddPropertyValue(ConfluenceProperties.VersionProperty, page.version);
                item.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, GetItemUrlForPage(page.id.ToString()));
                item.AddPropertyValue(ConfluenceProperties.CreatorProperty, page.author);
                item.AddPropertyValue(ConfluenceProperties.PublishedProperty, page.publishDate);
                if (modifiedDate == null)
                {
                    modifiedDate = page.publishDate;
                }
                item.AddPropertyValue(ConfluenceProperties.ModifiedProperty, modifiedDate);
                item.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                // Uses the exported entry's id even when item is a version built from another
                // entry, so each version points at the current page.
                item.AddPropertyValue(ConfluenceProperties.CurrentVersionId, _page.id);
                item.AddPropertyValue(ConfluenceProperties.IsLatestPageProperty, isLatestVersion);
                try
                {
                    // PageHandler renders the content and reports the tasks, cross-space
                    // attachments, calendars, emoticons and SVG images it found. Any exception in
                    // this block only goes to the debug log, which can leave the page without a
                    // body or further sub-items.
                    var pagehandlerObj = new PageHandler(_confluenceVersion, _service, item, page.content, _exporterOptions);
                    PageContentResponse response = pagehandlerObj.GetPage();
                    if (response != null)
                    {
                        if (response.Document != null)
                        {
                            StringBuilder sb = response.Document;
                            item.AddPropertyValue(ConfluenceProperties.BodyProperty, sb);

                            if (response.Tasks.Count > 0)
                            {
                                // Task items go in a folder two levels up named after the item
                                // title, e.g. "Release Notes TaskItems".
                                Folder tasksfolder = Parent.Parent.CreateFolder(item.Title() + " " + "TaskItems", ItemType.TaskFolder);
                                tasksfolder.Exported = true;
                                CreateTaskItem(response.Tasks, tasksfolder);
                            }

                            if (_exporterOptions.ExportAttachments)
                            {
                                // Returns only cross-space attachments this object has not seen
                                // before, so each one is exported or logged just once.
                                List<CrossSpaceItem> nonDistinctCrossItems = GetDistinctCrossSpaceAttachments(response.CrossSpaceAttachments);
                                if (_exporterOptions.ExportCrossSpaceAttachments)
                                {
                                    if (nonDistinctCrossItems.Count > 0)
                                    {
                                        CreateItemForCrossSpaceAttachment(nonDistinctCrossItems);
                                    }
                                }
                                else if (nonDistinctCrossItems.Count > 0)
                                {
                                    PageExtension.LogSkippedCrossSpaceItems(_page.title, nonDistinctCrossItems);
                                }

                                // Runs as long as attachments are enabled, whether or not the
                                // cross-space attachments were exported.
                                CreateAttachment();
                            }

                            if (response.Calendars.Count() > 0)
                            {
                                try
                                {
                                    foreach (var calendarMacroItem in response.Calendars)
                                    {
                                        // The folder is named from the space key and the macro
                                        // title, e.g. "DOC Team Calendar", and is looked up or
                                        // created under the grandparent folder.
                                        string folderTitle = item.Spacekey() + " " + calendarMacroItem.Title;
                                        Folder dynamicfolder = null;
                                        
                                        if (calendarMacroItem.TryGetOrCreateFolder(Parent.Parent, folderTitle, out dynamicfolder))
                                        {
                                            var dataitems = calendarMacroItem.GetDataItems(dynamicfolder);
                                            Calendars.AddRange(dataitems);
                                        }
                                        // UpdateLink runs on the rendered document even when
                                        // TryGetOrCreateFolder returned false.
                                        calendarMacroItem.UpdateLink(response.Document);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure stops the remaining calendar macros but not the
                                    // rest of the page processing.
                                    Log.WriteLine(LogName, ex);
                                }
                            }
                            if (response.EmoticonImages != null)
                            {
                                foreach (var image in response.EmoticonImages)
                                {
                                    // Emoticon image names accumulate across calls without
                                    // duplicates, so versions processed later add only new names.
                                    if (!EmoticonImages.Contains(image))
                                    {
                                        EmoticonImages.Add(image);
                                    }
                                }
                            }

                            if (response.SvgItems.Count() > 0)
                            {
                                // SVG items go into the attachment folder and receive attachment
                                // properties through a callback into this same method.
                                GenericMacroHandler.AddSvgItemToFolder(AttachmentFolder, response.SvgItems, (attachment) => SetItemProperties(attachment, _page, null, ItemType.Attachment));
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.DebugWrite("BlogPage", ex, "Failed to process blog page");
                }
            }

            if (itemType == ItemType.Attachment)
            {
                item.AddPropertyValue(ConfluenceProperties.VersionProperty, page.version);
                item.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, string.Format(@"{0}/{1}/Blog Pages Attachments/{2}.aspx", item.BaseUrl(_service.HostName), page.space, page.title));
                item.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                item.AddPropertyValue(ConfluenceProperties.FileNameProperty, item.Name);
            }

            if (itemType == ItemType.Comment)
            {
                item.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, string.Format(@"{0}/{1}/BlogPage Comments/{2}.aspx", item.BaseUrl(_service.HostName), page.space, page.title));
            }
        }

        /// <summary>
        /// Example: pageId "123" gives BaseUrl followed by "/pages/viewpage.action?pageId=123".
        /// </summary>
        private string GetItemUrlForPage(string pageid)
        {
            return (_service.BaseUrl + @"/pages/viewpage.action?pageId=" + pageid);
        }

        /// <summary>
        /// Resolves each referenced source blog entry or page once per page title, then records
        /// every attachment against this page in CrossPageAttachments. When attachments are
        /// exported, the attachment folder is ensured first. A failure outside the per-attachment
        /// catches aborts all remaining groups.
        /// </summary>
        private void CreateItemForCrossSpaceAttachment(List<CrossSpaceItem> crossSpaceAttachments)
        {
            try
            {
                // Grouping is by page title only, so the first item of a group supplies the space
                // key and date used for the lookup of the whole group.
                var crossSpaceBlogAttachments = from x in crossSpaceAttachments where x is CrossSpaceBlogAttachment group x by x.PageTitle;
                foreach (IGrouping<string, CrossSpaceItem> csa in crossSpaceBlogAttachments)
                {
                    CrossSpaceBlogAttachment item = csa.FirstOrDefault() as CrossSpaceBlogAttachment;
                    if (item != null)
                    {
                        Log.WriteLine(LogLevel.Verbose, "BlogPage", "Cross Space attachment {1} for the page {0}", csa.Key, csa.Count());

                        //Getting page details
                        DateTime postdate = Convert.ToDateTime(item.Date);
                        // The blog entry is found by its space, its title and the year, month and
                        // day parsed from the item's date string; Convert.ToDateTime parses with
                        // the current culture.
                        RemoteBlogEntry blogentry = _service.GetBlogEntryByDateAndTitle(item.SpaceKey, postdate.Year, postdate.Month, postdate.Day, item.PageTitle);

                        foreach (CrossSpaceItem cItem in csa)
                        {
                            CrossSpaceBlogAttachment citem = cItem as CrossSpaceBlogAttachment;
                            // A blog attachment is recorded only if the source entry actually has
                            // it; page attachments below are recorded without this check.
                            if (_service.GetAttachment(blogentry.id, citem.FileName, 0) != null)
                            {
                                try
                                {
                                    if (_exporterOptions.ExportAttachments)
                                    {
                                        Parent.GetOrCreateAttachmentFolder(null, _page.title, _page.id, ItemType.Folder, true, ref AttachmentFolder);
                                    }

                                    // A failure here is swallowed without logging, and the loop
                                    // moves on to the next attachment.
                                    CrossPageAttachments.Add(new KeyValuePair<long, List<string>>(_page.id, new List<string> { (blogentry.id + "_" + citem.FileName) }));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }

                // Same grouping by page title as above, now for attachments that live on ordinary
                // pages.
                var crossSpacePageAttachments = from x in crossSpaceAttachments where x is CrossSpacePageAttachment group x by x.PageTitle;

                foreach (IGrouping<string, CrossSpaceItem> csa in crossSpacePageAttachments)
                {
                    CrossSpacePageAttachment item = csa.FirstOrDefault() as CrossSpacePageAttachment;
                    if (item != null)
                    {
                        Log.WriteLine(LogLevel.Verbose, "BlogPage", "Cross Space attachment {1} for the page {0}", csa.Key, csa.Count());
                        //Getting page details

                        RemotePage remotepage = _service.GetPage(item.SpaceKey, item.PageTitle);
                        foreach (CrossSpaceItem cItem_ in csa)
                        {
                            CrossSpacePageAttachment citem_ = cItem_ as CrossSpacePageAttachment;
                            try
                            {
                                if (_exporterOptions.ExportAttachments)
                                {
                                    Parent.GetOrCreateAttachmentFolder(null, _page.title, _page.id, ItemType.Folder, true, ref AttachmentFolder);
                                }
                                CrossPageAttachments.Add(new KeyValuePair<long, List<string>>(_page.id, new List<string> { (remotepage.id + "_" + citem_.FileName) }));
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Verbose, LogName, string.Format("Failed to create item for cross space attachment link. Page Title : {0}", cItem_.PageTitle), ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogName, ex);
            }
        }

        /// <summary>
        /// Walks the items grouped by space key and then by page title, and keeps each one that
        /// IsAttachmentAdded accepts. A kept item is added both to the result and to
        /// DistinctCrossItems before the next item is checked, so duplicates within one call are
        /// dropped too. An empty input gives an empty list.
        /// </summary>
        private List<CrossSpaceItem> GetDistinctCrossSpaceAttachments(List<CrossSpaceItem> attachments)
        {
            var crossSpaceitems = from csa in attachments
                                  group csa by csa.SpaceKey;
            List<CrossSpaceItem> uniqueItems = new List<CrossSpaceItem>();
            foreach (var csa in crossSpaceitems)
            {
                foreach (IGrouping<string, CrossSpaceItem> csitem in csa.GroupBy(x => x.PageTitle).ToList())
                {
                    foreach (CrossSpaceItem item in csitem)
                    {
                        if (IsAttachmentAdded(csa, item))
                        {
                            DistinctCrossItems.Add(item);
                            uniqueItems.Add(item);
                        }
                    }
                }
            }
            return uniqueItems;
        }

        /// <summary>
        /// Returns true when the item still has to be loaded: nothing has been recorded yet, its
        /// space is new, or no recorded item in the same space has its page title and file name.
        /// </summary>
        private bool IsAttachmentAdded(IGrouping<string, CrossSpaceItem> csa, CrossSpaceItem csitem)
        {
            // Taken together, the checks reject an item only when a recorded item matches the
            // group's space key, page title and file name. Example: with {DOC, Plan, a.png}
            // recorded, {DOC, Plan, b.png} passes the last check and {DOC, Plan, a.png} is
            // rejected.
            bool isLoadingRequired = false;
            if (DistinctCrossItems != null && DistinctCrossItems.Count == 0)
            {
                isLoadingRequired = true;
            }
            else if (DistinctCrossItems != null && DistinctCrossItems.All(x => x.SpaceKey != csitem.SpaceKey))
            {
                isLoadingRequired = true;
            }
            else if (DistinctCrossItems != null && DistinctCrossItems.All(x => (x.SpaceKey != csa.Key) || (x.PageTitle != csitem.PageTitle)))
            {
                isLoadingRequired = true;
            }
            else if (DistinctCrossItems != null && DistinctCrossItems.All(x => (x.SpaceKey != csa.Key) || (x.PageTitle != csitem.PageTitle) || (x.FileName != csitem.FileName)))
            {
                isLoadingRequired = true;
            }
            return isLoadingRequired;
        }

        /// <summary>
        /// MaxNosOfVersions counts the current page as one version. For example, 5 returns the
        /// first 4 history entries and 0 returns all of them. A value of 1 or a negative value
        /// returns null, so no versions are exported.
        /// </summary>
        private RemotePageHistory[] GetRemotePageHistoryByVersionFilter()
        {
            RemotePageHistory[] remotePageHistories = _service.GetPageHistory(_page.id);
            if (_exporterOptions.MaxNosOfVersions > 1)
            {
                return remotePageHistories.Take(_exporterOptions.MaxNosOfVersions - 1).ToArray();
            }
            //Get all versions
            if (_exporterOptions.MaxNosOfVersions == 0)
            {
                return remotePageHistories;
            }
            return null;
        }

        private void GetPageVersion()
        {
            // Cleared before any version item is built, so SetItemProperties marks every version
            // as not latest.
            isLatestVersion = false;
            RemotePageHistory[] pageHistories = GetRemotePageHistoryByVersionFilter();

            if (pageHistories != null)
            {
                foreach (RemotePageHistory page in pageHistories)
                {
                    // A version that cannot be fetched or processed is skipped without logging.
                    try
                    {
                        RemoteBlogEntry remoteBlogEntry = _service.GetBlogEntry(page.id);
                        // Version items share the current entry's sanitized title as their name
                        // and differ by URL and Versions; the history's modified date is passed in
                        // to become their Modified value.
                        DataItem item = new DataItem(Parent, _page.title.GetValidSPSFileName(), remoteBlogEntry.url.Replace("localhost", _service.HostName), ConfluencePropertySets.BlogPagePropertySet);
                        item.Versions = page.version.ToString();
                        SetItemProperties(item, remoteBlogEntry, page.modified, ItemType.BlogPage);
                        Versions.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each attachment becomes a Document in the subfolder of AttachmentFolder named after the
        /// page title, with attachment properties taken from the blog entry. A single attachment
        /// that fails is skipped silently.
        /// </summary>
        private void CreateAttachment()
        {
            RemoteAttachment[] attachemetns = _service.GetAttachments(_page.id);

            if (_exporterOptions.ExportAttachments && attachemetns.Length > 0)
            {
                // The folder is ensured only when attachments are enabled and at least one exists,
                // so AttachmentFolder can change through the ref before the loop uses it.
                Parent.GetOrCreateAttachmentFolder(null, _page.title, _page.id, ItemType.Folder, true, ref AttachmentFolder);
            }

            foreach (RemoteAttachment attachment in attachemetns)
            {
                try
                {
                    Document item = new Document(AttachmentFolder.GetSubfolderByName(_page.title), attachment.fileName, attachment.url, ConfluencePropertySets.AttachmentPropertySet, null, "0", String.Empty, false, false);
                    SetItemProperties(item, _page, null, ItemType.Attachment);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Each task macro becomes a DataItem in taskFolder, titled from its "title" property and
        /// given a fresh GUID as its URL. Each export run therefore yields new identifiers, and
        /// tasks that fail are skipped.
        /// </summary>
        private void CreateTaskItem(TaskMacroCollection macroItems, Folder taskFolder)
        {
            try
            {
                foreach (TaskMacroItem taskItem in macroItems)
                {
                    try
                    {
                        string title = taskItem.GetPropertyValueById("title") as string;
                        DataItem item = new DataItem(taskFolder, title, Guid.NewGuid().ToString(), ConfluencePropertySets.TaskPropertySet);
                        SetTaskItemProperty(item, taskItem);
                        Tasks.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies every macro property, skipping any that throws, then sets the item type to Task
        /// after the copied properties.
        /// </summary>
        private void SetTaskItemProperty(DataItem item, TaskMacroItem macroitem)
        {
            foreach (var property in macroitem)
            {
                try
                {
                    item.AddPropertyValue(property);
                }
                catch (Exception)
                {
                }
            }
            item.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Task);
        }

        /// <summary>
        /// Builds one DataItem per comment in CommentFolder, passing the page id to the DataItem
        /// constructor. A null comment list yields nothing, a failing comment is logged and
        /// skipped, and a failing fetch is logged once.
        /// </summary>
        private void CreateComments(RemoteBlogEntry page)
        {
            try
            {
                RemoteComment[] remoteComments = _service.GetComments(page.id);
                if (remoteComments != null)
                {
                    foreach (RemoteComment comment in remoteComments)
                    {
                        try
                        {
                            DataItem commentItem = new DataItem(CommentFolder, comment.title, comment.url, ConfluencePropertySets.CommentPropertySet, null, page.id.ToString());
                            // Gives the comment the shared comment URL, which is built from the
                            // blog entry's space and title.
                            SetItemProperties(commentItem, page, null, ItemType.Comment);

                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(comment.content);
                            HtmlNodeCollection htmlNodeCollection = doc.DocumentNode.SelectNodes("p");
                            string s = "";
                            if (htmlNodeCollection != null)
                            foreach (HtmlNode node in htmlNodeCollection)
                            {
                                s += "\r\n" + node.InnerHtml;
                            }

                            // The body is the whole comment content with HTML entities decoded,
                            // e.g. "&amp;" becomes "&".
                            commentItem.AddPropertyValue(ConfluenceProperties.BodyProperty,HttpUtility.HtmlDecode(comment.content));
                            commentItem.AddPropertyValue(ConfluenceProperties.CreatedProperty, comment.created);
                            commentItem.AddPropertyValue(ConfluenceProperties.CreatorProperty, comment.creator);
                            // Modified is written only when the comment carries a value, while the
                            // modifier is always written.
                            if (comment.modified.HasValue)
                                commentItem.AddPropertyValue(ConfluenceProperties.ModifiedProperty, comment.modified.Value);
                            commentItem.AddPropertyValue(ConfluenceProperties.ModifierProperty, comment.modifier);
                            // Example: pageId 42 and title "Re: Launch" give "42;#Launch".
                            commentItem.AddPropertyValue(ConfluenceProperties.PostTitleProperty, (comment.pageId.ToString() + ";#" + comment.title.Replace("Re:", string.Empty).Trim()));
                            Comments.Add(commentItem);
                        }
                        catch
                        {
                            Log.WriteLine(LogLevel.Verbose, LogName, "Failed to retrieve the comment for Page {0}  with Comment title {1} ", page.title, comment.title);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Failed to retrieve comments for Page {0}. Message {1}", page.title, ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the current AttachmentFolder, which may differ from the folder passed to the
        /// constructor if a GetOrCreateAttachmentFolder call replaced it through ref.
        /// </summary>
        public Folder BlogPageAttachmentFolders
        {
            get { return AttachmentFolder; }
        }
        #endregion
    }
}
