/*
 * Turns one Confluence page into a wiki page Document for export, along with its comments, older
 * versions, task items, calendar items, chart images and cross-space attachment references.
 * SetPageItem drives the work. SetItemProperties copies page metadata onto the item, runs the page
 * content through PageHandler, then rewrites the returned HTML with time values, attachment and
 * comment links, and breadcrumbs before storing it in the property that matches the target library
 * type. Secondary items are collected in public lists (Comments, Versions, Tasks, Calendars,
 * EmoticonImages, ChartImages, CrossPageAttachments) for other code to read. The attachment,
 * comment and macro folders are shared state, and GetOrCreateAttachmentFolder may replace them
 * through ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using ItemType = Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType;
using Talnelio.Common.EcmConfluenceExporter.RestApiService;
using Talnelio.Common.EcmConfluenceExporter.Models;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public class WikiPage : Document
    {
        private const string LogName = "Wiki Page";

        private readonly RemotePage _page;
        private readonly Folder _parentFolder;
        private readonly string _validPageName;
        private readonly CustomOptions _exporterOptions;
        private readonly ConfluenceService _service;
        private readonly IConfluenceVersion _confluenceVersion;
        /// <summary>
        /// Attachment, comment and macro folders come from the first constructor's folder list.
        /// They are passed by ref to GetOrCreateAttachmentFolder, so they can point to a different
        /// folder after a call.
        /// </summary>
        public Folder AttachmentFolder;
        public Folder CommentFolder;
        public Folder MacroFolder;
        /// <summary>
        /// Filled by CreateComments. AddCommentLink reads only the first entry.
        /// </summary>
        public List<DataItem> Comments { get; set; } = new List<DataItem>();
        public List<Document> Versions = new List<Document>();
        public bool islatestVersion = false;
        /// <summary>
        /// Cross-space attachments already accepted for this page, kept across calls to
        /// GetDistinctCrossSpaceAttachments. A space/title/file combination is therefore accepted
        /// at most once per WikiPage instance.
        /// </summary>
        private List<CrossSpaceItem> DistinctCrossItems=new List<CrossSpaceItem>();
        RemoteComment[] _remoteComments = null;
        RemoteAttachment[] _remoteAttachments = null;
        DateTime? _latestUpdatedDate;
        /// <summary>
        /// Each entry pairs the current page id with a string of the form
        /// "&lt;sourceId&gt;_&lt;fileName&gt;", where sourceId is the id of the page or blog entry
        /// that owns the file.
        /// </summary>
        public List<System.Collections.Generic.KeyValuePair<long, List<string>>> CrossPageAttachments = new List<System.Collections.Generic.KeyValuePair<long, List<string>>>();
        public List<String> EmoticonImages = new List<String>();
        public List<String> ChartImages = new List<string>();
        public List<DataItem> Tasks = new List<DataItem>();
        public List<DataItem> Calendars = new List<DataItem>();

        /// <summary>
        /// Main constructor for the latest version of a page. The document name is the sanitized
        /// title plus ".aspx". The href is the page URL with "localhost" replaced by the service
        /// base URL, '+' turned into spaces, and ".aspx" appended. Only this constructor sets
        /// islatestVersion to true and fills the three folders.
        /// </summary>
        public WikiPage(IConfluenceVersion confluenceVersion, ConfluenceService service, RemotePage page, CustomOptions options, List<Folder> attachmentFolder, Folder parent, RemoteComment[] remoteComments, RemoteAttachment[] remoteAttachments, DateTime? latestUpdateddate)
                : base(parent, ConfluenceUtils.GetValidSPSFileName(page.title + ".aspx"), page.url.Replace("localhost", service.BaseUrl).Replace('+', ' ') + ".aspx", ConfluencePropertySets.WikiPagePropertySet, null, page.version.ToString(), null, false, false)
        {
            this._page = page;
            this._validPageName = ConfluenceUtils.GetValidSPSFileName(page.title);
            this._exporterOptions = options;
            this._service = service;
            islatestVersion = true;
            this._confluenceVersion = confluenceVersion;
            _remoteComments = remoteComments;
            _remoteAttachments = remoteAttachments;
            _latestUpdatedDate = latestUpdateddate;
            _parentFolder = parent;
            // Expects at least three folders, in the order attachment, comment, macro. A shorter
            // list throws here.
            AttachmentFolder = attachmentFolder[0];
            CommentFolder = attachmentFolder[1];
            MacroFolder = attachmentFolder[2];
            // The page-named attachment subfolder is made only when there are attachments.
            // SetItemProperties creates it later if chart images need it.
            if (_exporterOptions.ExportAttachments && remoteAttachments.Count() > 0)
                parent.GetOrCreateAttachmentFolder(null, _validPageName, page.id, ItemType.Folder, true, ref AttachmentFolder);
            if (_exporterOptions.ExportComments)
                parent.GetOrCreateAttachmentFolder("WikiPageComments", null, 0, ItemType.WikiPageCommentFolder, false, ref CommentFolder);
            // The MarkupImages folder is requested on every call, whatever the export options say.
            parent.GetOrCreateAttachmentFolder("MarkupImages", null, 0, ItemType.MacroItemFolder, false, ref MacroFolder);
        }
        /// <summary>
        /// Builds from explicit document values. Folders, comment and attachment arrays, and
        /// islatestVersion stay at their defaults, so SetPageItem is not ready to run on this
        /// instance.
        /// </summary>
        public WikiPage(IConfluenceVersion confluenceVersion, ConfluenceService service, RemotePage page, CustomOptions options, string baseUrl, Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft, DocumentType type)
            : base(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft, type)
        {

            this._page = page;
            this._exporterOptions = options;
            this._service = service;
            this._confluenceVersion = confluenceVersion;
        }
        /// <summary>
        /// Same as the previous constructor but passes an access control list to the base Document.
        /// </summary>
        public WikiPage(IConfluenceVersion confluenceVersion, ConfluenceService service, RemotePage page, CustomOptions options, Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft, DocumentType type, AccessControlList acl)
            : base(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft, type, acl)
        {

            this._page = page;
            this._exporterOptions = options;
            this._service = service;
            this._confluenceVersion = confluenceVersion;
        }

        /// <summary>
        /// Entry point for filling the item. The order matters: the page properties are set while
        /// islatestVersion is still true, and only afterwards does GetPageVersion reset it to false
        /// for the history items.
        /// </summary>
        public void SetPageItem()
        {
            // Content processing happens in this call, which reads Comments when it decides
            // whether to add the comment link.
            SetItemProperties(this, _page, ItemType.WikiPage);
            if (_exporterOptions.ExportComments)
                CreateComments(this, _page);
            if (_exporterOptions.ExportVersions)
                GetPageVersion();
        }

        /// <summary>
        /// Writes the properties for a page, comment or attachment item. Comments skip id and
        /// parent data. Only WikiPage items get the full metadata and content conversion, and
        /// attachments get just title, type and source URL. Errors during content processing are
        /// logged and swallowed, so the item keeps whatever properties were already added.
        /// </summary>
        private void SetItemProperties(Item item, RemotePage page, ItemType itemType)
        {
            item.AddPropertyValue(ConfluenceProperties.TitleProperty, page.title);
            // Comment ids and parent ids are set separately by CreateComments from the comment
            // itself.
            if (itemType != ItemType.Comment)
            {
                item.AddPropertyValue(ConfluenceProperties.IdProperty, page.id);
                item.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, page.parentId);
                // A parentId of 0 or below means there is no parent page, so no extra service call
                // is made.
                if (page.parentId > 0)
                {
                    RemotePage remotePageParent = _service.GetPage(page.parentId);
                    if (remotePageParent != null)
                        item.AddPropertyValue(ConfluenceProperties.ParentNameProperty, remotePageParent.title);
                }
            }
            item.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, itemType);
            item.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, page.url.Replace('+', ' '));
            // Only page items reach the PageHandler conversion below. Attachment and comment items
            // stop after the source URL.
            if (itemType == ItemType.WikiPage)
            {
                item.AddPropertyValue(ConfluenceProperties.VersionProperty, page.version);
                item.AddPropertyValue(ConfluenceProperties.CreatedProperty, page.created);
                item.AddPropertyValue(ConfluenceProperties.CreatorProperty, page.creator);
                // Ancestor ids are stored comma-joined, for example "10,20,35". The same string is
                // split again later to build breadcrumbs.
                item.AddPropertyValue(ConfluenceProperties.AnsistorIdsProperty, string.Join(",", RestAPIHelper.getAnsistors(page.id, _service)));
                item.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, GetItemUrlForPage(_page.id.ToString()));
                item.AddPropertyValue(ConfluenceProperties.ModifiedProperty, page.modified);
                item.AddPropertyValue(ConfluenceProperties.ModifierProperty, page.modifier);
                item.AddPropertyValue(ConfluenceProperties.HomePageProperty, page.homePage);
                item.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                // True for the main page and false for history versions, because GetPageVersion
                // clears the flag before it builds them.
                item.AddPropertyValue(ConfluenceProperties.IsLatestPageProperty, islatestVersion);
                item.AddPropertyValue(ConfluenceProperties.CurrentVersionId, _page?.id);
                try
                {
                    // PageHandler turns the raw page content into a response. Its Document
                    // StringBuilder is edited in place by all the steps that follow.
                    PageHandler pageHandler = new PageHandler(_confluenceVersion, _service, item, page.content, _exporterOptions);
                    var pageResponse = pageHandler.GetPage();
                    if (pageResponse?.Document != null)
                    {
                        int attachmentFilesCount = 0;
                        // Task items are made only for the latest version, so history versions do
                        // not create duplicate task folders.
                        if (pageResponse.Tasks.Count > 0 && islatestVersion)
                        {
                            string tskTxt = ConfluenceUtils.GetValidSPSFileName(item.Title());
                            // A trailing dot is dropped before the suffix is added. For example,
                            // "Plan." becomes "Plan TaskItems" and "Plan" becomes "Plan
                            // TaskItems". The folder sits under the grandparent of this page.
                            var taskFolderforTask = PageExtension.CreateFolder(this.Parent.Parent, ((tskTxt.Substring(tskTxt.Length - 1, 1) == ".") ? tskTxt.Remove(tskTxt.Length - 1, 1) + " TaskItems" : tskTxt + " TaskItems"), ItemType.TaskFolder);
                            taskFolderforTask.Exported = true;

                            CreateTaskItem(pageResponse.Tasks, taskFolderforTask);
                        }
                        // To create Calendar items
                        if (pageResponse.Calendars.Count() > 0)
                        {
                            try
                            {
                                foreach (var calendarMacroItem in pageResponse.Calendars)
                                {
                                    // Folder name is the space key, a space, then the calendar
                                    // title. For example, space "DEV" and calendar "Releases" give
                                    // "DEV Releases".
                                    string folderName = item.Spacekey() + " " + calendarMacroItem.Title;
                                    Folder currentSubFolder = null;
                                    // Data items are collected only when the folder could be
                                    // obtained. The link inside the page HTML is updated in either
                                    // case.
                                    if (calendarMacroItem.TryGetOrCreateFolder(this.Parent.Parent, folderName, out currentSubFolder))
                                    {
                                        var dataItems = calendarMacroItem.GetDataItems(currentSubFolder);
                                        this.Calendars.AddRange(dataItems);
                                    }
                                    calendarMacroItem.UpdateLink(pageResponse.Document);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteLine(LogName, e);
                            }
                        }
                        if (_exporterOptions.ExportAttachments)
                        {
                            // Starts from the page's own attachments. Distinct cross-space
                            // attachments are added below only when they are exported.
                            attachmentFilesCount = _remoteAttachments.Count();
                            // Always runs when attachments are exported. This records the items in
                            // DistinctCrossItems even when cross-space export is off and they are
                            // only logged.
                            var crossSpaceAttachmentsDistinct = GetDistinctCrossSpaceAttachments(pageResponse.CrossSpaceAttachments);
                            if (_exporterOptions.ExportCrossSpaceAttachments)
                            {
                                if (crossSpaceAttachmentsDistinct.Count > 0)
                                {
                                    CreateItemForCrossSpaceAttachment(crossSpaceAttachmentsDistinct);
                                }

                                // For example, 3 page attachments plus 2 distinct cross-space
                                // attachments give 5, shown later as "(5) Attachments".
                                attachmentFilesCount += crossSpaceAttachmentsDistinct.Count;
                            }
                            else if (crossSpaceAttachmentsDistinct.Count > 0)
                            {
                                PageExtension.LogSkippedCrossSpaceItems(_page.title, crossSpaceAttachmentsDistinct);
                            }
                        }
                        // Emoticon and chart image names are merged without duplicates, so
                        // repeated references across the page and its comments are listed once.
                        if (pageResponse.EmoticonImages != null)
                        {
                            foreach (String emoticonImage in pageResponse.EmoticonImages.Where(emoticonImage => !EmoticonImages.Contains(emoticonImage)))
                            {
                                this.EmoticonImages.Add(emoticonImage);
                            }
                        }
                        if (pageResponse.ChartImages.Count() > 0)
                        {
                            foreach (var currchartImage in pageResponse.ChartImages.Where(currchartImage => !ChartImages.Contains(currchartImage)))
                            {
                                this.ChartImages.Add(currchartImage);
                            }
                            // The constructor makes the attachment subfolder only when there are
                            // attachments, so it is created here when charts need somewhere to go.
                            if (_remoteAttachments.Count() == 0)
                                _parentFolder.GetOrCreateAttachmentFolder(null, _validPageName, page.id, ItemType.Folder, true, ref AttachmentFolder);
                            // Chart documents go into the subfolder named after the sanitized page
                            // title, tagged with the page version string.
                            EcmConfluenceExporter.CreateLucidChartImageDocument(AttachmentFolder.GetSubfolderByName(_validPageName), ChartImages, item.GetPropertyValue(ConfluenceProperties.VersionProperty).ToString());
                        }
                        if (pageResponse.SvgItems.Count() > 0)
                        {
                            // Each SVG item gets attachment-level properties (title, type, source
                            // URL) from the current page.
                            GenericMacroHandler.AddSvgItemToFolder(AttachmentFolder, pageResponse.SvgItems, task =>
                            {
                                SetItemProperties(task, _page, ItemType.Attachment);
                            });
                        }
                        HtmlAgilityPack.HtmlDocument nodes = new HtmlAgilityPack.HtmlDocument();
                        // "<br>" is rewritten to "</br>" before parsing with HtmlAgilityPack.
                        nodes.LoadHtml(pageResponse.Document.ToString().Replace("<br>", "</br>"));
                        var times = nodes.DocumentNode.SelectNodes("//time[@datetime]");
                        if (times != null)
                        {
                            DateTime smallestDate = DateTime.MaxValue;
                            // Each time element's text is replaced by its datetime attribute
                            // parsed and formatted with DateTime.ToString, so the output follows
                            // the current culture. A value that cannot be parsed throws, and the
                            // outer catch ends the processing.
                            foreach (HtmlNode node in times)
                            {
                                DateTime dateTime = DateTime.Parse(node.Attributes["datetime"].Value);
                                if (smallestDate >= dateTime)
                                {
                                    smallestDate = dateTime;
                                }
                                var n = HtmlAgilityPack.HtmlNode.CreateNode(smallestDate.ToString());
                                node.InnerHtml = dateTime.ToString();
                            }
                            // The StringBuilder's whole content is swapped for the rewritten HTML
                            // in place, so the builder that pageResponse.Document refers to stays
                            // the same object.
                            pageResponse.Document.Replace(pageResponse.Document.ToString(), nodes.DocumentNode.InnerHtml.ToString());
                        }
                        // Attachment and comment links are appended only for non-modern libraries.
                        // For modern pages the attachment count goes to
                        // HandleImagesFileViewerForModernPage instead.
                        if (_exporterOptions.ExportedWikiPageLibraryList != LibraryType.ModernPageLibrary)
                        {
                            if (attachmentFilesCount > 0)
                            {
                                pageResponse.Document.Append(GetAttachmentLink(page, attachmentFilesCount));
                            }
                            if (_exporterOptions.ExportComments && this.Comments.Count > 0)
                            {
                                pageResponse.Document.Append(AddCommentLink());
                            }
                        }
                        string ansistorids = item.GetPropertyValue(ConfluenceProperties.AnsistorIdsProperty).ToString();
                        // Breadcrumbs are inserted at the start, after the links were appended at
                        // the end, so they come before all page content.
                        if (!string.IsNullOrEmpty(ansistorids))
                            SetBreadcrumbsLinks(pageResponse.Document, ansistorids);
                        // The modern page conversion runs after breadcrumbs and may return a new
                        // StringBuilder, which replaces the document.
                        if (_exporterOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                        {
                            StringBuilder htmlDoc = ConfluenceUtils.HandleImagesFileViewerForModernPage(page, pageResponse.Document.ToString(), attachmentFilesCount, _exporterOptions.IsTargetOnpremise);
                            pageResponse.Document = htmlDoc;
                        }
                        // Size is the UTF-8 byte count of the final HTML, after every rewrite
                        // above.
                        item.AddPropertyValue(ConfluenceProperties.FileSizeProperty, Encoding.UTF8.GetByteCount(pageResponse.Document.ToString()));
                        if (_exporterOptions.ExportedWikiPageLibraryList == LibraryType.WikiLibrary)
                        {
                            item.AddPropertyValue(ConfluenceProperties.WikiFieldProperty, pageResponse.Document.ToString());
                        }
                        if (_exporterOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                        {
                            // Changes for Modern Page
                            item.AddPropertyValue(ConfluenceProperties.CanvasContent1, pageResponse.Document.ToString());
                            item.AddPropertyValue(ConfluenceProperties.PageLayoutProperty, "ModernPageTemplate.aspx");
                            item.AddPropertyValue(ConfluenceProperties.TaggedUserProperty, pageResponse.TaggedUsers);
                        }
                        if (_exporterOptions.ExportedWikiPageLibraryList == LibraryType.EnterpriseWikiLibrary)
                        {
                            item.AddPropertyValue(ConfluenceProperties.PageLayoutProperty, "EnterpriseWiki.aspx");
                            item.AddPropertyValue(ConfluenceProperties.PageContentProperty, pageResponse.Document.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.DebugWrite("WikiPage", e, "Failed to process wiki page");
                }
            }
        }

        /// <summary>
        /// Builds a relative link to the page's attachment folder, with the space key and the
        /// sanitized title HTML-encoded. For example, space "DEV", title "Intro" and count 5 give
        /// href "/DEV/Wiki Pages Attachments/Intro" and text "(5) Attachments".
        /// </summary>
        private static string GetAttachmentLink(RemotePage page, int attachmentCount)
        {
            return string.Format("<a href=\"/{0}/Wiki Pages Attachments/{1}\"> ({2}) Attachments  </a>", System.Net.WebUtility.HtmlEncode(page.space), System.Net.WebUtility.HtmlEncode(ConfluenceUtils.GetValidSPSFileName(page.title)), attachmentCount);
        }

        /// <summary>
        /// Builds the Confluence view URL for a page id, for example BaseUrl +
        /// "/pages/viewpage.action?pageId=123".
        /// </summary>
        private string GetItemUrlForPage(string pageid)
        {
            return _service.BaseUrl + "/pages/viewpage.action?pageId=" + pageid;
        }

        /// <summary>
        /// Builds a breadcrumb paragraph from the comma-separated ancestor ids and puts it at the
        /// very start of the HTML. Each id costs one GetPage call to read the title.
        /// </summary>
        private void SetBreadcrumbsLinks(StringBuilder htmlDocument, string ansistorids)
        {
            HtmlNode p = HtmlNode.CreateNode("<p></p>");
            String anchor = string.Empty;
            // Links are joined with " / " and the trail ends with "<br>". For ids "10,20" the
            // result is "<a …>A</a> / <a …>B</a><br>".
            foreach (string parentpageid in ansistorids.Split(','))
            {
                if (!string.IsNullOrEmpty(anchor))
                    anchor += " / ";
                var AncestorPage = _service.GetPage(Convert.ToInt64(parentpageid));
                anchor += string.Format("<a href=\"{0}\" sourceitemurl=\"{0}\">{1}</a>", System.Net.WebUtility.HtmlEncode(GetItemUrlForPage(parentpageid)), System.Net.WebUtility.HtmlEncode(AncestorPage.title));
            }
            if (!string.IsNullOrEmpty(anchor))
                anchor += "<br>";
            p.InnerHtml = anchor;
            // Inserting at index 0 places the breadcrumbs before any existing content.
            htmlDocument.Insert(0, p.OuterHtml);
        }

        /// <summary>
        /// Builds a "Comments" heading block that links to one comment, using its itemUrl property
        /// and its title, both HTML-encoded.
        /// </summary>
        private string AddCommentLink()
        {
            StringBuilder commentlinkdocument = new StringBuilder();
            commentlinkdocument.AppendLine("<div style=\"width:100%\" > <h1>Comments</h1>");
            // Only the first collected comment is linked. The caller adds this block only when
            // Comments is non-empty.
            var commentItem = this.Comments.FirstOrDefault();
            commentlinkdocument.AppendLine(string.Format("<a href=\"{0}\">{1}</a> \n", System.Net.WebUtility.HtmlEncode(Convert.ToString(commentItem.GetPropertyValue("itemUrl"))), System.Net.WebUtility.HtmlEncode(commentItem.Title())));
            commentlinkdocument.AppendLine("</div>");
            return commentlinkdocument.ToString();
        }

        /// <summary>
        /// Resolves the distinct cross-space references into CrossPageAttachments entries. Page
        /// references are grouped by space and title, and blog references by title. Per-item
        /// failures are logged and skipped, and any other failure is logged once for the whole
        /// method.
        /// </summary>
        private void CreateItemForCrossSpaceAttachment(List<CrossSpaceItem> crossSpaceAttachments)
        {
            try
            {
                #region Fetch Page Attachment
                //Resolve cross Space Page attachment
                var crossSpacePages = crossSpaceAttachments.Where(x => x is CrossSpacePageAttachment)
                    .GroupBy(x => new { x.PageTitle, x.SpaceKey });
                // Grouping by title and space means each referenced page is fetched once, however
                // many of its files are referenced.
                foreach (var crossSpacePage in crossSpacePages)
                {
                    var remotePage = _service.GetPage(crossSpacePage.Key.SpaceKey, crossSpacePage.Key.PageTitle);
                    // When the page cannot be found, every file name in the group is logged and
                    // the group is skipped.
                    if (remotePage == null)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Processing: '{0}/{1}': Error in getting cross space page, space = '{2}' and title='{3}', ({4}) skipped processing.", _page.space, _page.title, crossSpacePage.Key.SpaceKey, crossSpacePage.Key.PageTitle, string.Join(",", crossSpacePage.Select(x => x.FileName).ToArray()));
                        continue;
                    }
                    foreach (CrossSpacePageAttachment crosspageAttachment in crossSpacePage)
                    {
                        try
                        {
                            if (_exporterOptions.ExportAttachments)
                                Parent.GetOrCreateAttachmentFolder(null, _page.title, _page.id, ItemType.Folder, true, ref AttachmentFolder);
                            // Page attachments are recorded without checking that the file exists
                            // on the remote page.
                            CrossPageAttachments.Add(new KeyValuePair<long, List<string>>(_page.id, new List<string>() { remotePage.id.ToString() + "_" + crosspageAttachment.FileName }));
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Failed to create item for cross space attachment link. Page Title : {0}", crosspageAttachment.PageTitle, ex);
                        }
                    }
                }
                #endregion

                #region Fetch Blog Atatchment
                // Blog references are grouped by title only. The space key and date used for the
                // lookup come from the first item in each group.
                var crossSpaceBlogs = crossSpaceAttachments.Where(x => x is CrossSpaceBlogAttachment)
                    .GroupBy(x => ((CrossSpaceBlogAttachment)x).PageTitle);

                foreach (var crossSpaceBlog in crossSpaceBlogs)
                {
                    var crossSpaceBlogAttachment = (CrossSpaceBlogAttachment)crossSpaceBlog.FirstOrDefault();

                    if (crossSpaceBlogAttachment != null)
                    {
                        Log.WriteLine(LogLevel.Warning, "BlogPage", "Cross Space attachment {1} for the page {0}", crossSpaceBlog.Key, crossSpaceBlog.Count());
                        // The blog date is turned into year, month and day for
                        // GetBlogEntryByDateAndTitle.
                        var date = Convert.ToDateTime(crossSpaceBlogAttachment.Date);
                        var blogEntry = _service.GetBlogEntryByDateAndTitle(crossSpaceBlogAttachment.SpaceKey, date.Year, date.Month, date.Day,
                            crossSpaceBlogAttachment.PageTitle);

                        foreach (CrossSpaceBlogAttachment blogAttachment in crossSpaceBlog)
                        {
                            // Unlike page references, each blog file is checked with
                            // GetAttachment, and only files that are found are recorded.
                            var attachment = _service.GetAttachment(blogEntry.id, blogAttachment.FileName, 0);
                            if (attachment != null)
                            {
                                try
                                {
                                    if (_exporterOptions.ExportAttachments)
                                        Parent.GetOrCreateAttachmentFolder(null, _page.title, _page.id, ItemType.Folder, true, ref AttachmentFolder);
                                    CrossPageAttachments.Add(new KeyValuePair<long, List<string>>(_page.id, new List<string>() { blogEntry.id.ToString() + "_" + blogAttachment.FileName }));
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: CreateItemForCrossSpaceAttachment: PageTitle: '{0}' SpaceKey: '{1}'", crossSpaceBlogAttachment.PageTitle, crossSpaceBlogAttachment.SpaceKey, ex);
                                }

                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: CreateItemForCrossSpaceAttachment", ex);
            }
        }

        //To remove the duplicate attachments and only allow the unique attachments
        private List<CrossSpaceItem> GetDistinctCrossSpaceAttachments(List<CrossSpaceItem> attachments)
        {
            // Walks the references grouped by space and then by page title, keeping those that
            // IsAttachmentAdded accepts. Accepted items are added to DistinctCrossItems at once,
            // so a repeat within the same list is also dropped. For example, two references to
            // (DEV, Intro, a.png) keep only the first.
            var spaceKeys = attachments.GroupBy(x => x.SpaceKey);
            List<CrossSpaceItem> filteredItems = new List<CrossSpaceItem>();
            foreach (var csa in spaceKeys)
            {
                var grouppedPerPage = csa.GroupBy(x => x.PageTitle).ToList();
                foreach (var pageGroup in grouppedPerPage)
                {
                    foreach (var csitem in pageGroup)
                    {
                        if (IsAttachmentAdded(csa, csitem))
                        {
                            DistinctCrossItems.Add(csitem);
                            filteredItems.Add(csitem);
                        }
                    }
                }
            }
            return filteredItems;
        }
        /// <summary>
        /// Returns true unless DistinctCrossItems already holds an item with the same space key,
        /// page title and file name. Because of the grouping, csa.Key equals csitem.SpaceKey. The
        /// earlier branches are coarser checks that lead to the same answer.
        /// </summary>
        private bool IsAttachmentAdded(IGrouping<String, CrossSpaceItem> csa, CrossSpaceItem csitem)
        {
            bool isCrossSpaceAdded = false;
            // An empty list accepts anything, which is how the first item of a page gets in.
            if (DistinctCrossItems != null && DistinctCrossItems.Count == 0)
            {
                isCrossSpaceAdded = true;
            }
            else if (DistinctCrossItems != null && DistinctCrossItems.All(x => x.SpaceKey != csitem.SpaceKey))
            {
                isCrossSpaceAdded = true;
            }
            else if (DistinctCrossItems != null && DistinctCrossItems.All(x => x.SpaceKey != csa.Key || x.PageTitle != csitem.PageTitle))
            {
                isCrossSpaceAdded = true;
            }
            else if (DistinctCrossItems != null && DistinctCrossItems.All(x => x.SpaceKey != csa.Key || x.PageTitle != csitem.PageTitle || x.FileName != csitem.FileName))
            {
                isCrossSpaceAdded = true;
            }
            return isCrossSpaceAdded;
        }

        /// <summary>
        /// Returns the page history trimmed by MaxNosOfVersions. The current page counts as one
        /// version, so 5 keeps 4 history entries. A value of 0 means all history, and 1 or anything
        /// negative returns null, meaning no older versions.
        /// </summary>
        private RemotePageHistory[] GetRemotePageHistoryByVersionFilter()
        {
            RemotePageHistory[] latestPage = _service.GetPageHistory(_page.id);

            // Take returns fewer entries when the history is shorter than the limit.
            if (_exporterOptions.MaxNosOfVersions > 1)
            {
                return latestPage.Take(_exporterOptions.MaxNosOfVersions - 1).ToArray();
            }

            // Zero is treated as "no limit".
            if (_exporterOptions.MaxNosOfVersions == 0)
            {
                return latestPage;
            }
            return null;
        }

        /// <summary>
        /// Fills Versions with one Document per history entry, each carrying full page properties.
        /// </summary>
        private void GetPageVersion()
        {
            // Cleared before building versions, so their IsLatestPage property is false and they
            // create no task items.
            islatestVersion = false;
            var latestPage = GetRemotePageHistoryByVersionFilter();
            if (latestPage != null)
            {
                foreach (RemotePageHistory pageHistory in latestPage)
                {
                    try
                    {
                        RemotePage page = _service.GetPage(pageHistory.id);
                        // Versions reuse the latest page's sanitized title. Their URL swaps
                        // "localhost" for HostName rather than BaseUrl. A failure on one version
                        // is swallowed and only that version is skipped.
                        Document pageItem = new Document(Parent, ConfluenceUtils.GetValidSPSFileName(_page.title + ".aspx"), page.url.Replace("localhost", _service.HostName).Replace('+', ' '),
                                                        ConfluencePropertySets.WikiPagePropertySet, null, page.version.ToString(), string.Empty, false, false);
                        SetItemProperties(pageItem, page, ItemType.WikiPage);
                        Versions.Add(pageItem);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds one Document per remote attachment and reports the total through attachmentCount,
        /// which counts every attachment even when some fail to build.
        /// </summary>
        private List<Document> CreateAttachment(out int attachmentCount)
        {
            List<Document> attachments = new List<Document>();
            var remoteAttachments = _remoteAttachments;
            // The count comes from the array length, so it is set before any Document creation can
            // fail.
            attachmentCount = remoteAttachments.Length;

            if (_exporterOptions.ExportAttachments && remoteAttachments.Length > 0)
                Parent.GetOrCreateAttachmentFolder(null, _page.title, _page.id, ItemType.Folder, true, ref AttachmentFolder);
            foreach (RemoteAttachment remoteAttachment in remoteAttachments)
            {
                try
                {
                    // Each attachment Document is placed in the subfolder named after the
                    // unsanitized page title.
                    Document attachment = new Document(AttachmentFolder.GetSubfolderByName(_page.title), _page.title, remoteAttachment.url, ConfluencePropertySets.AttachmentPropertySet, null, "0", string.Empty, false, false);
                    SetItemProperties(attachment, _page, ItemType.Attachment);
                    attachments.Add(attachment);
                }
                catch
                {
                }
            }
            return attachments;
        }

        /// <summary>
        /// Turns task macro items into DataItems in the task folder, with a new GUID as each href.
        /// A task that fails is skipped without logging.
        /// </summary>
        private void CreateTaskItem(TaskMacroCollection macroItems, Folder taskFolder)
        {
            try
            {
                foreach (TaskMacroItem task in macroItems)
                {
                    try
                    {
                        // Dots in the title become underscores, for example "v1.2 review" becomes
                        // "v1_2 review". A missing title throws and skips that task.
                        string Title = task.GetPropertyValueById("title") as string;
                        Title = Title.Replace(".", "_");
                        DataItem item = new DataItem(taskFolder, Title, Guid.NewGuid().ToString(), ConfluencePropertySets.TaskPropertySet, null, null);
                        SetTaskItemProperty(item, task);
                        Tasks.Add(item);
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {

            }
            return;
        }

        /// <summary>
        /// Copies every macro property onto the item, replacing dots with underscores in the Title
        /// property as well. A property that fails to copy is skipped on its own.
        /// </summary>
        private void SetTaskItemProperty(DataItem item, TaskMacroItem macroitem)
        {

            foreach (var prop in macroitem)
            {
                try
                {
                    if (prop.Property.Title == "Title")
                    {
                        string val = prop.Value.ToString();
                        prop.Value = val.Replace(".", "_");
                    }
                    item.AddPropertyValue(prop);
                }
                catch (Exception e) { }
            }
            // The item type is added last, after all copied properties.
            item.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Task);
        }

        /// <summary>
        /// Fetches the page's comments from the service, converts each body through CommentMacros,
        /// and adds a DataItem to Comments. A failure on one comment logs its title and moves on,
        /// and a failure fetching the list logs the page title.
        /// </summary>
        private void CreateComments(Item item, RemotePage page)
        {
            try
            {
                // Comments are fetched again here. The comment array passed to the constructor is
                // not used.
                RemoteComment[] comments = _service.GetComments(page.id);
                if (comments != null)
                {
                    foreach (RemoteComment comment in comments)
                    {
                        try
                        {
                            // Comment content goes through the same macro handling as pages,
                            // giving body HTML, emoticons and tagged users.
                            var pageResponse = new CommentMacros(_service, _exporterOptions).Execute(comment.content, item);

                            if (pageResponse.EmoticonImages != null)
                            {
                                foreach (String emoticonImage in pageResponse.EmoticonImages.Where(emoticonImage => !EmoticonImages.Contains(emoticonImage)))
                                {
                                    this.EmoticonImages.Add(emoticonImage);
                                }
                            }
                            string name = ConfluenceUtils.GetValidSPSFileName(page.title);
                            // Comment items go into CommentFolder, with the owning page id as
                            // their version string.
                            DataItem commentItem = new DataItem(CommentFolder, comment.title, comment.url, ConfluencePropertySets.CommentPropertySet, null, page.id.ToString());
                            SetItemProperties(commentItem, page, ItemType.Comment);
                            commentItem.AddPropertyValue(ConfluenceProperties.IdProperty, comment.id);
                            commentItem.AddPropertyValue(ConfluenceProperties.CommentIdProperty, comment.id);
                            commentItem.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, comment.pageId);
                            commentItem.AddPropertyValue(ConfluenceProperties.ParentCommentIdProperty, comment.parentId);
                            commentItem.AddPropertyValue(ConfluenceProperties.BodyProperty, pageResponse.Document.ToString());
                            commentItem.AddPropertyValue(ConfluenceProperties.CreatedProperty, comment.created);
                            commentItem.AddPropertyValue(ConfluenceProperties.CreatorProperty, comment.creator);
                            commentItem.AddPropertyValue(ConfluenceProperties.TitleProperty, name);
                            if (comment.modified.HasValue)
                            {
                                commentItem.AddPropertyValue(ConfluenceProperties.ModifiedProperty, Convert.ToDateTime(comment.modified));
                            }
                            commentItem.AddPropertyValue(ConfluenceProperties.ModifierProperty, comment.modifier);
                            commentItem.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, comment.url);
                            commentItem.AddPropertyValue(ConfluenceProperties.TaggedUserProperty, pageResponse.TaggedUsers);
                            Comments.Add(commentItem);
                        }
                        catch
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Failed to retrieve the comment for Page {0} with Comment title {1}", page.title, comment.title);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to retrieve comments for Page {0}. Message {1}", page.title, x.Message, x);
            }
        }

        /// <summary>
        /// Exposes the current attachment folder. It may differ from the one passed to the
        /// constructor after a GetOrCreateAttachmentFolder call.
        /// </summary>
        public Folder WikiPageAttachmentFolders
        {
            get
            {
                return AttachmentFolder;
            }
        }
    }
}
