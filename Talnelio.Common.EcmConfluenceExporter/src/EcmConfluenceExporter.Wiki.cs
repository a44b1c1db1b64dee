/*
 * Converts page summaries of one space into exportable items: each page's document with rendered
 * HTML, plus its history versions, tasks, calendars, comments, attachments and macro images. When
 * _confluenceVersion.MajorVersion is 5 or more, each page is handed to WikiPage. Otherwise the
 * HTML is built here through a chain of parser and ConfluenceUtils passes whose order matters.
 * Attachment, comment and macro folders are created on demand, shared by every page of the call
 * and appended once after the loop. pageChildItems caches pages fetched while resolving history
 * links so the loop can reuse them. Stop and pause signals are checked before each page and each
 * history version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

using HtmlAgilityPack;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RestSharp;

using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.Extensions;
using Talnelio.Common.EcmConfluenceExporter.Parsers;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {

        /// <summary>
        /// Returns items in creation order: each page's items as it is processed, then the shared
        /// folders last. In the version-5 path no page is filtered out when filters is null or
        /// empty.
        /// </summary>
        private IEnumerable<Item> CreateWiki(IEnumerable<RemotePageSummary> pageList, Folder parent, PropertyValuePair[] filters)
        {
            // Stays at -1 until a ".bookmarks" page is seen. After that, legacy-path pages whose
            // parentId equals it are skipped, so only pages listed after the ".bookmarks" page are
            // affected.
            long blogParentID = -1;
            string spaceKey = parent.GetPropertyValue("spaceKey").ToString();

            // Pages fetched while resolving links in history versions, keyed by Id. When the loop
            // later reaches that Id, it takes the page from here and removes it instead of calling
            // GetPage again.
            var pageChildItems = new Dictionary<long, RemotePage>();
            // Everything this call returns. It is also checked for duplicate page file names and
            // handed to the task helpers and to CreateComment's neighbours as the running result.
            var fileItems = new List<Item>();
            // These folders are created on demand and reused by every later page. A folder still
            // null at the end means no page needed it, and it is not returned.
            Folder filefolder = null;
            Folder commentFolder = null;
            Folder macroFolder = null;
            // Distinct emoticon image names gathered from all version-5 pages, so each image is
            // created once at the end.
            List<string> emotionImages = new List<string>();

            // The property set is shared, so it is changed under a lock, and each property is
            // added only if missing so repeated calls add no duplicates. The columns depend on the
            // target library type: page layout and page content for an enterprise wiki, page
            // layout and canvas content for modern pages, and the wiki field for any other type.
            lock (ConfluencePropertySets.AllPropertySets)
            {
                PropertySet WikiPageProperty;
                // When no set is registered under the WikiPage type name, the static
                // WikiPagePropertySet receives the added properties instead.
                if (!ConfluencePropertySets.AllPropertySets.TryGetValue(ItemType.WikiPage.ToString(), out WikiPageProperty))
                    WikiPageProperty = ConfluencePropertySets.WikiPagePropertySet;
                if (_customOptions.ExportedWikiPageLibraryList == LibraryType.EnterpriseWikiLibrary)
                {
                    if (!WikiPageProperty.Contains(ConfluenceProperties.PageLayoutProperty))
                    {
                        WikiPageProperty.AddProperty(ConfluenceProperties.PageLayoutProperty);
                    }

                    if (!WikiPageProperty.Contains(ConfluenceProperties.PageContentProperty))
                    {
                        WikiPageProperty.AddProperty(ConfluenceProperties.PageContentProperty);
                    }
                }
                else if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                {
                    if (!WikiPageProperty.Contains(ConfluenceProperties.PageLayoutProperty))
                    {
                        WikiPageProperty.AddProperty(ConfluenceProperties.PageLayoutProperty);
                    }

                    if (!WikiPageProperty.Contains(ConfluenceProperties.CanvasContent1))
                    {
                        WikiPageProperty.AddProperty(ConfluenceProperties.CanvasContent1);
                    }

                    if (!WikiPageProperty.Contains(ConfluenceProperties.PageLayoutProperty))
                    {
                        WikiPageProperty.AddProperty(ConfluenceProperties.PageLayoutProperty);
                    }
                }
                else
                {
                    if (!WikiPageProperty.Contains(ConfluenceProperties.WikiFieldProperty))
                    {
                        WikiPageProperty.AddProperty(ConfluenceProperties.WikiFieldProperty);
                    }
                }
            }

            // Each page is handled on its own. An exception from one page is logged as a warning,
            // and the loop goes on with the next page.
            foreach (var wikiPage in pageList)
            {
                // A stop ends the loop, but the folders gathered so far are still appended and
                // returned below.
                if (_psi.StopSignaled)
                    break;

                // WaitOne blocks until the pause is lifted; processing then resumes with this same
                // page.
                if (_psi.PausedSignaled)
                    WaitOne();

                // Version-5 path: WikiPage builds the page item and its sub-items. This block only
                // fetches data, applies the filter and collects the shared folders and emoticons,
                // then moves on.
                if (_confluenceVersion.MajorVersion >= 5)
                {
                    try
                    {
                        // The page, its comments and its attachments are fetched first because
                        // they feed both the filter and the WikiPage constructor.
                        var page = GetPage(wikiPage.id);
                        var commentItems = _service.GetComments(wikiPage.id);
                        var attchmentList = _service.GetAttachments(wikiPage.id);
                        // Stays at DateTime's default unless filters are given and the page has
                        // comments or attachments; WikiPage receives whatever value it ends with.
                        DateTime? lastModifieddate = new DateTime();
                        // A page that cannot be fetched is reported as an error and skipped, so
                        // none of its attachments are exported.
                        if (page == null)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                "Failed to get page: {0} of space: {1}. Attachments of the page cannot be extracted.", wikiPage.title, wikiPage.space);
                            Log.WriteLine(LogLevel.Debug, LogName, "Skipped page with page id '{0}' for page '{1}'", wikiPage.id, wikiPage.title);
                            continue;
                        }

                        // Builds a property list from the filter definitions, evaluated against
                        // this page, and drops pairs that SetFilterPropertyValue returns as null.
                        // When a filter targets "itemType", the list gets WikiPage as the item
                        // type so that filter has a value to compare.
                        if (filters != null && filters.Length > 0)
                        {
                            var properties = filters.Select(itemProperty => SetFilterPropertyValue(itemProperty.Property, page)).Where(pair => pair != null).ToList();
                            var itemProp = filters.FirstOrDefault(x => x.Property.Id == "itemType");

                            if (itemProp != null)
                            {
                                properties.Add(
                                    new PropertyValuePair(
                                        itemProp.Property, ItemType.WikiPage));
                            }

                            // The newest comment change and the newest attachment creation are
                            // compared, so a page counts as modified when something attached to it
                            // changed. Example: the page is modified on day 10, the newest comment
                            // on day 30 and the newest attachment on day 20. lastModifieddate
                            // becomes day 30, and the "modified" filter value is raised to day 30,
                            // so a filter for items modified after day 25 keeps the page.
                            DateTime pageModifiedDate = new DateTime();
                            DateTime? attModifiedDate = new DateTime();
                            DateTime? CommentLastModifiedDate = new DateTime();
                            if (commentItems.Length > 0)
                            {
                                // Sorting newest first and taking the first entry gives the latest
                                // date; the length check keeps First from running on an empty
                                // array.
                                CommentLastModifiedDate = commentItems.OrderByDescending(x => x.modified).First().modified;
                            }

                            if (attchmentList.Length > 0)
                            {
                                attModifiedDate = attchmentList.OrderByDescending(x => x.created).First().created;
                            }

                            if (commentItems.Length > 0 || attchmentList.Length > 0)
                            {
                                // A comparison of nullable dates is false when either side is
                                // null, so the comment date wins in that case. With attachments
                                // only, the comment date is DateTime's default, so the attachment
                                // date is taken.
                                lastModifieddate = attModifiedDate > CommentLastModifiedDate ? attModifiedDate : CommentLastModifiedDate;

                                // Only the property list used for filtering changes; the page
                                // object keeps its own modified value. The Id match ignores case.
                                var pageModifiedProp = properties.FirstOrDefault(x => x.Property.Id.ToLower().ToString() == "modified");
                                if (pageModifiedProp != null)
                                {
                                    // If the value cannot be converted, Convert.ToDateTime throws;
                                    // the catch below logs it and skips the page.
                                    pageModifiedDate = Convert.ToDateTime(pageModifiedProp.Value);
                                    if (pageModifiedDate < lastModifieddate)
                                    {
                                        var modifiedPage = properties.Where(x => x.Property.Id.ToLower().ToString() == "modified").First();
                                        modifiedPage.Value = lastModifieddate;
                                    }
                                }
                            }

                            // A page that fails the filter is skipped before any item is created
                            // for it.
                            if (!ApplyFilter(properties, filters))
                                continue;
                        }

                        Log.WriteLine(LogLevel.Debug, LogName, "Creating Wiki page : {0}", page.title);
                        _executionReport.AddEntry(ExecutionReportEntryType.Info, "Creating Wiki Page: {0}", page.title);
                        // Both counts show page.version because only the current version is
                        // reported here.
                        if (_customOptions.ExportVersions)
                            _executionReport.AddEntry(ExecutionReportEntryType.Info, "Processing version ({0}/{1}) of page: {2}", page.version, page.version, page.title);

                        // If an earlier item of this call already has the same valid .aspx name,
                        // dots in the title become underscores, so "Guide 1.2" becomes "Guide
                        // 1_2". The comparison is exact and case-sensitive, and it is not repeated
                        // after renaming.
                        var validPageName = ConfluenceUtils.GetValidSPSFileName(page.title + ".aspx");
                        if (fileItems.Any(x => x.Name.Equals(validPageName)))
                        {
                            page.title = page.title.Replace('.', '_');
                        }

                        // The current shared folders are passed in so WikiPage can reuse them. Any
                        // folder it ends up holding is taken back, so later pages use the same
                        // folder.
                        var wiki = new WikiPage(_confluenceVersion, _service, page, _customOptions, new List<Folder> { filefolder, commentFolder, macroFolder }, parent, commentItems, attchmentList, lastModifieddate);
                        if (wiki != null && wiki.AttachmentFolder != null)
                            filefolder = wiki.AttachmentFolder;
                        if (wiki != null && wiki.CommentFolder != null)
                            commentFolder = wiki.CommentFolder;
                        if (wiki != null && wiki.MacroFolder != null)
                            macroFolder = wiki.MacroFolder;

                        wiki.SetPageItem();
                        // Emoticon names are merged without duplicates across all pages, so each
                        // image document is created once after the loop.
                        if (wiki != null && wiki.EmoticonImages.Count > 0)
                        {
                            foreach (var imagename in wiki.EmoticonImages)
                            {
                                if (!emotionImages.Contains(imagename))
                                    emotionImages.Add(imagename);
                            }
                        }

                        // Entries are grouped by key. Within a group, the values are grouped by
                        // their first element, and one text entry is kept per distinct first
                        // element. The list is stored under this page's Id, and TryAdd never
                        // overwrites, so once the Id is present any further list for it is
                        // dropped.
                        foreach (var grp in wiki.CrossPageAttachments.GroupBy(x => x.Key).AsEnumerable())
                        {
                            var temp = new List<string>();
                            foreach (var link in grp.Select(x => x.Value).GroupBy(x => x.First()))
                            {
                                temp.Add(link.Key.ToString());
                            }

                            _itemIdToCrossAttachments.TryAdd(long.Parse(wiki.GetPropertyValue("Id").ToString()), temp);
                        }

                        // The page goes in ahead of its tasks, calendars and versions.
                        fileItems.Add(wiki);
                        fileItems.AddRange(wiki.Tasks);
                        fileItems.AddRange(wiki.Calendars);
                        fileItems.AddRange(wiki.Versions);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Exception occured while processing the page '{0}' and page id : '{1}'", wikiPage.title, wikiPage.id, ex);
                        continue;
                    }

                    // The version-5 path always continues here, so the code below runs only when
                    // _confluenceVersion.MajorVersion is below 5.
                    continue;
                }

                // Legacy path: builds a Document from the page metadata and transformed HTML, then
                // adds its history versions.
                try
                {
                    // Collects names of attachments from other spaces referenced by this page,
                    // filled by the image and attachment passes and by history link resolution.
                    List<string> crossSpaceAttachmentItemList = new List<string>();
                    var Id = wikiPage.id;
                    var PageTitle = wikiPage.title;
                    // The ".bookmarks" page itself is never exported; only its Id is kept, to mark
                    // which later pages to skip.
                    if (wikiPage.title == ".bookmarks")
                    {
                        blogParentID = Id;
                        continue;
                    }
                    if (wikiPage.parentId == blogParentID)
                    {
                        continue;
                    }
                    RemotePage page;
                    // A page already fetched while resolving history links is reused and removed
                    // from the cache, so each cached page is used at most once. Otherwise the page
                    // is fetched and its title is recorded for later link resolution.
                    if (pageChildItems.ContainsKey(Id))
                    {
                        page = pageChildItems[Id];
                        pageChildItems.Remove(Id);
                    }
                    else
                    {
                        page = GetPage(Id);
                        AddToItemIdToItemTitle(Id, page.title);
                    }
                    // The target URL replaces "localhost" with _hostName and turns '+' into
                    // spaces.
                    var absoluteUrl = page.url.Replace("localhost", _hostName).Replace('+', ' ');

                    // The file name is the raw title plus ".aspx", and the version string comes
                    // from page.version.
                    var wikiPageItem = new Document(
                        parent,
                        page.title + ".aspx",
                        absoluteUrl,
                        ConfluencePropertySets.WikiPagePropertySet,
                        null,
                        page.version.ToString(),
                        string.Empty,
                        false,
                        false
                        );
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.TitleProperty, page.title);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.IdProperty, Id);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.VersionProperty, page.version);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.CreatedProperty, page.created);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.CreatorProperty, page.creator);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.ModifiedProperty, page.modified);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.ModifierProperty, page.modifier);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.WikiPage);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.HomePageProperty, page.homePage);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, page.GetItemUrl(_service.BaseUrl));
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, page.parentId);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                    // Looked up once and reused for every history version of this page.
                    var Parentname = GetParentPageName(page.parentId);

                    wikiPageItem.AddPropertyValue(ConfluenceProperties.ParentNameProperty, Parentname);
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, page.url.Replace("localhost", "hostname").Replace('+', ' '));
                    // Filtering runs after the metadata is set but before any content is rendered,
                    // so skipped pages cost no rendering.
                    if (!ApplyFilter(wikiPageItem.Properties, filters))
                        continue;

                    Log.WriteLine(LogLevel.Debug, LogName, "Creating Wiki page : {0}", page.title);
                    _executionReport.AddEntry(ExecutionReportEntryType.Info, "Creating Wiki Page: {0}", page.title);
                    if (_customOptions.ExportVersions)
                        _executionReport.AddEntry(ExecutionReportEntryType.Info, "Processing version ({0}/{1}) of page: {2}", page.version, page.version, page.title);
                    // Marker prefix for preserved code blocks: block n is stored at index n-1 and
                    // stands in the content as this prefix followed by n.
                    var guid = new Guid();
                    var tempDesimalString = guid.ToString();
                    string preserveString = null;
                    var preservedBlocks = new List<string>();

                    var sb = new StringBuilder("");
                    var hasLozengeMacro = false;
                    // For server version 4 and up: tag names are fixed, the legacy macro parsers
                    // run, the site, title and space tokens are filled, and code blocks are pulled
                    // out so rendering and later cleanup leave them unchanged.
                    if (_service.MajorVersion >= 4)
                    {
                        page.content = ConfluenceUtils.FixTagNames(page.content);
                        var legacyParser = new LegacyConfluenceParser(page, _service)
                            .ParsePanelMacro()
                            .ParseLogzengeMacro()
                            .ParseImageMacro()
                            .ParseLinkMacro()
                            .ParseAnchorMacro();

                        // Kept so the final parser pass adds lozenge styles only when such a macro
                        // was found.
                        hasLozengeMacro = legacyParser.HasLozengeMacro;

                        // Tokens are filled with the target-name forms of the page title and
                        // space, as returned by SharepointOnlineNameValidator.
                        page.content = legacyParser.GetBuilder().Replace("{#SITE:URL}", _service.BaseUrl).Replace("{#PageTitle}", SharepointOnlineNameValidator.GetValidTargetName(page.title)).Replace("{#SpaceName}", SharepointOnlineNameValidator.GetValidTargetName(page.space)).ToString();
                        SupportMacros(page);
                        // Code block macros are converted before codeMacro looks for blocks to
                        // preserve.
                        page.content = ConfluenceUtils.GetCodeBlockMacro(page.content);
                        // Matches come from the content as it was before the loop, and each one is
                        // replaced in the updated string. Identical blocks all get the first
                        // marker, so a later identical match finds nothing left to replace.
                        foreach (Match match in codeMacro.Matches(page.content))
                        {
                            preserveString = match.Groups[0].Value;
                            preservedBlocks.Add(preserveString);
                            page.content = page.content.Replace(preserveString, tempDesimalString + preservedBlocks.Count);
                        }
                    }

                    try
                    {
                        // CDATA wrappers are stripped so their contents go through rendering as
                        // ordinary markup.
                        page.content = page.content.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
                        if (_service.MajorVersion < 4)
                        {
                            // Below version 4, task items are built from the raw content before
                            // rendering, and the returned text replaces the content.
                            page.content = GetAndCreateTaskItemForVersion3OrLess(parent, page.content, page.title, fileItems);
                        }

                        // If rendering fails, the raw content is decoded instead and a warning is
                        // logged and reported. The page is still exported, though its formatting
                        // may be lost.
                        ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(page.space, Id, page.content), sb);
                    }
                    catch (Exception ex)
                    {
                        ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(page.content, sb);
                        Log.WriteLine(LogLevel.Warning, LogName, "Unable to render the content of wiki page '{0}'", page.title, ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' wiki page cannot be rendered so its format may not be preserved. See log for detail.", page.title);
                    }

                    // These passes change sb in place. Version 4 and up handle galleries,
                    // sections, bookmarks, text-decoration spans, and blog, page-tree,
                    // child-display and space-list macros. Older versions use the legacy macro and
                    // tab formatting passes.
                    if (_service.MajorVersion >= 4)
                    {
                        ConfluenceUtils.ExtractGalleryMacro(sb);
                        ConfluenceUtils.ExtractionSectionMacro(sb, _service.MajorVersion, _service.MinorVersion);
                        ConfluenceUtils.ResolveInternalBookmark(sb);
                        ConfluenceUtils.RemoveTextDecorationSpan(sb);
                        SetBlogsLinkUsingBlogMacro(sb, spaceKey);
                        this.SetPageLinksUsingPageTreeMacro(sb, spaceKey);
                        this.SetPageLinksUsingChildDisplayMacro(page.id, sb, spaceKey);
                        this.SetSpaceLinksUsingSpaceListMacro(sb, spaceKey);
                    }
                    else
                    {
                        ConfluenceUtils.ExtractMacroVersionThreeAndBelow(sb);
                        ConfluenceUtils.FormatingTabControl(sb);
                    }

                    ConfluenceUtils.FormatTableStyle(sb);
                    // Below version 4, a macro folder is obtained only when the content holds
                    // macros; IsContainingMacro may assign macroFolder through ref. Version 4 and
                    // up resolve images and attachment macros instead, adding cross-space names to
                    // crossSpaceAttachmentItemList.
                    if (_service.MajorVersion < 4)
                    {
                        if (IsContainingMacro(sb, parent, ref macroFolder))
                        {
                            ConfluenceUtils.GetMacroImage(sb, macroFolder.Name);
                            macroFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                        }
                    }
                    else
                    {
                        ConfluenceUtils.ResolveImageForVersionFourOrMore(sb, page.title, true, spaceKey, crossSpaceAttachmentItemList);
                        ConfluenceUtils.ResolveAttachmentMacros(sb, page.title, true, spaceKey, crossSpaceAttachmentItemList);
                        var lstMacroImageNames = new List<string>();
                        // Names from both the macro image pass and the formatting macro pass land
                        // in lstMacroImageNames, under MarkupImageFolderName.
                        ConfluenceUtils.GetMacroImageForVersionFourAndAbove(sb, MarkupImageFolderName, lstMacroImageNames);
                        ConfluenceUtils.ExtractFormattingMacro(sb, MarkupImageFolderName, _service.MajorVersion, _service.MinorVersion, lstMacroImageNames);

                        // The macro folder is fetched or created only when at least one macro
                        // image name was collected, and it is tagged with the page's space key.
                        if (lstMacroImageNames.Count > 0)
                        {
                            macroFolder = GetOrCreateMacroFolder(parent, spaceKey);
                            CreateMacroImages(lstMacroImageNames, macroFolder);
                            macroFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                        }

                        // GetAndCreateTaskItem returns the builder used from here on.
                        sb = GetAndCreateTaskItem(sb, parent, fileItems, page.title);
                    }

                    // Stays 0 unless attachments are exported and the page has some. It drives the
                    // attachment link and the modern page's file viewer below.
                    var attachmentCount = 0;
                    if (_customOptions.ExportAttachments)
                    {
                        // Cross-space attachments also need the attachment folder, even when the
                        // page has no attachments of its own. Their list is registered under the
                        // page Id unless an entry for that Id already exists.
                        if (_customOptions.ExportCrossSpaceAttachments && crossSpaceAttachmentItemList.Count > 0)
                        {
                            GetOrCreateGetAttachmentFolder(parent, page.title, page.id, ref filefolder);
                            _itemIdToCrossAttachments.TryAdd(Id, crossSpaceAttachmentItemList);
                        }

                        // A null or empty result leaves attachmentCount at 0 and creates no
                        // folder.
                        var attachmentItems = GetAttachments(Id);
                        if (attachmentItems != null && attachmentItems.Length > 0)
                        {
                            attachmentCount = attachmentItems.Length;
                            GetOrCreateGetAttachmentFolder(parent, page.title, page.id, ref filefolder);
                            // The page's subfolder inside the attachment folder, when present,
                            // gets the parent page name.
                            var attachmentFolder = filefolder.GetSubfolderByName(page.title);
                            if (attachmentFolder != null)
                                attachmentFolder.AddPropertyValue(ConfluenceProperties.ParentNameProperty, GetParentPageName(page.parentId));
                        }

                        var wordDocumentList = new List<Uri>();
                        // Word document images found in the content are collected as URIs. Each
                        // one needs a subfolder named after the page title, which is created when
                        // missing.
                        ConfluenceUtils.GetWordDocImage(sb, _service.BaseUrl, wordDocumentList, wikiPage.title);
                        if (wordDocumentList.Count() > 0)
                        {
                            Folder folder = null;
                            var folderName = SharepointOnlineNameValidator.GetValidTargetName(wikiPage.title);
                            if (filefolder == null)
                                GetOrCreateGetAttachmentFolder(parent, page.title, page.id, ref filefolder);
                            folder = filefolder.GetSubfolderByName(folderName);
                            if (folder == null)
                            {
                                GetOrCreateGetAttachmentFolder(filefolder, folderName, wikiPage.id, ref filefolder);
                                folder = filefolder.GetSubfolderByName(folderName);
                            }

                            // The subfolder is marked exported before its image items are added to
                            // the result.
                            folder.Exported = true;
                            fileItems.AddRange(CreateWordeDocImages(wordDocumentList, folder, wikiPage));
                        }
                    }

                    sb = sb.Replace("expand-hidden", string.Empty);

                    // The page title is added as a leading h1 heading before link resolution and
                    // the final parser pass.
                    sb.Insert(0, "<h1>" + page.title + "</h1>");

                    // Added for link resolution.
                    try
                    {
                        // A failure here is only logged at debug level, and the links stay as they
                        // are.
                        ConfluenceUtils.LinkResolverForInternal(sb, true, page.title);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Failed to resolve internal Url in  : {0} {1}", page.title, ex);
                    }

                    //// Added for Label
                    var labels = GetLabelsById(Id);
                    // Labels are shown at the end of the body separated by spaces and stored as
                    // keywords separated by semicolons. Trim removes only whitespace, so labels
                    // "a" and "b" give the keywords "a;b;".
                    if (labels.Length > 0)
                    {
                        var lablestempData = new StringBuilder();
                        sb.Append("<br /><br /> <b>Labels</b> <br />");
                        foreach (var label in labels)
                        {
                            lablestempData.Append(label.name + ";");
                            sb.Append(label.name + " ");
                        }

                        wikiPageItem.AddPropertyValue(ConfluenceProperties.KeywordsProperty, lablestempData.ToString().Trim());
                    }

                    // Space name and page title tokens still left in sb are filled here. Because
                    // this runs before the final parser pass, any {#PageTitle} left at this point
                    // becomes "<space name> Home" on version 5 and up, or "Home" otherwise, rather
                    // than the page title.
                    var tempSpace = GetSpace(page.space);

                    sb.Replace("{#SpaceName}", tempSpace.name);
                    sb.Replace("{#SpaceName}", tempSpace.name);
                    if (_service.MajorVersion >= 5)
                    {
                        sb.Replace("{#PageTitle}", tempSpace.name + " Home");
                    }
                    else
                    {
                        sb.Replace("{#PageTitle}", "Home");
                    }

                    // Blocks are restored from the highest number down because a lower marker is a
                    // prefix of higher ones. With 12 blocks, marker+"1" would also match the start
                    // of marker+"12", so blocks 12, 11 and 10 are replaced before block 1. Each
                    // block is wrapped in line breaks.
                    if (!string.IsNullOrEmpty(preserveString) && _service.MajorVersion >= 4)
                    {
                        for (var i = preservedBlocks.Count; i > 0; i--)
                            sb.Replace(tempDesimalString + i, "<br />" + preservedBlocks[i - 1] + "<br />");
                    }

                    if (_service.MajorVersion >= 4)
                    {
                        // Unknown text is removed only after the code blocks are back in place.
                        ConfluenceUtils.RemoveUnknownText(sb);
                    }

                    // When comments are exported and exist, the shared comment folder is created
                    // on demand, comment items are made, and a link to the first comment item is
                    // appended to the body.
                    if (_customOptions.ExportComments)
                    {
                        var comments = GetComments(Id);
                        if (comments != null && comments.Length > 0)
                        {
                            GetOrCreateCommentFolder(parent, ItemType.WikiPageCommentFolder, ref commentFolder);
                            var commentItems = CreateComment(commentFolder, comments, Id, PageTitle, parent, crossSpaceAttachmentItemList);
                            if (commentItems.Count() > 0)
                            {
                                var commentItem = commentItems.FirstOrDefault();
                                sb.Append(AddCommentLink(commentItem));
                            }
                        }
                    }

                    // The final pass adds sections, columns, a table of contents, the attachment
                    // link (using attachmentCount), child page links, fixed raw URLs, status
                    // macros and cleanup. It then fills the remaining site, page title and space
                    // tokens with this page's values.
                    sb = new LegacyConfluenceParser(page, _service, sb)
                          .ParseSectionMacro()
                          .ParseColumnMacro()
                          .ParseTableOfContentMacro()
                          .AddAttachmentLink(filefolder, attachmentCount)
                          .AddChildPageLinks()
                          .ParseRawConfluenceUrl()
                          .ParseStatusMacro()
                          .PostCleanup()
                          .AddLozengeStyles(hasLozengeMacro)
                          .GetBuilder()
                          .Replace("{#SITE:URL}", _service.BaseUrl)
                          .Replace("{#PageTitle}", SharepointOnlineNameValidator.GetValidTargetName(page.title))
                          .Replace("{#SpaceName}", SharepointOnlineNameValidator.GetValidTargetName(page.space));
                    // StringBuilder.Replace changes sb itself, so after the modern-page branch
                    // below, sb holds < and > where it had &lt; and &gt;. The file size is
                    // measured before that, as UTF-8 bytes: "é" counts 2, "a" counts 1.
                    wikiPageItem.AddPropertyValue(ConfluenceProperties.FileSizeProperty, Encoding.UTF8.GetByteCount(sb.ToString()));
                    // Only the field for the chosen library type is set. The three types are
                    // distinct values, so at most one of the three branches runs.
                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.WikiLibrary)
                    {
                        wikiPageItem.AddPropertyValue(ConfluenceProperties.WikiFieldProperty, sb.ToString());
                    }

                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                    {
                        // The modern page's canvas content is built from the unescaped HTML, the
                        // attachment count and the on-premises flag, and the page uses a fixed
                        // layout.
                        var canvasContentHtmlBuilder = ConfluenceUtils.HandleImagesFileViewerForModernPage(page, sb.Replace("&lt;", "<").Replace("&gt;", ">").ToString(), attachmentCount, _customOptions.IsTargetOnpremise);

                        wikiPageItem.AddPropertyValue(ConfluenceProperties.CanvasContent1, canvasContentHtmlBuilder.ToString());
                        wikiPageItem.AddPropertyValue(ConfluenceProperties.PageLayoutProperty, "ModernPageTemplate.aspx");
                    }

                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.EnterpriseWikiLibrary)
                    {
                        wikiPageItem.AddPropertyValue(ConfluenceProperties.PageLayoutProperty, "EnterpriseWiki.aspx");
                        wikiPageItem.AddPropertyValue(ConfluenceProperties.PageContentProperty, sb.ToString());
                    }

                    // The current page is added before its history versions.
                    fileItems.Add(wikiPageItem);

                    // MaxNosOfVersions counts the current page: a value above 1 allows that many
                    // minus one older versions, 0 exports all history, and 1 or a negative value
                    // exports none. The logged total adds one to the summary's version.
                    if (_customOptions.ExportVersions)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Total number of page version are '{0}' in page {1}", wikiPage.version + 1, wikiPage.title);
                        var pageversion = wikiPage.version;
                        var historypageitems = GetPageHistory(Id);
                        // Example: MaxNosOfVersions of 3 gives TotalHistoryVersions of 2. After
                        // the second history document the counter reaches 0 and the loop ends.
                        if (_customOptions.MaxNosOfVersions > 1)
                        {
                            var TotalHistoryVersions = _customOptions.MaxNosOfVersions - 1;
                            foreach (var pagehistory in historypageitems)
                            {
                                if (_psi.StopSignaled)
                                    break;

                                if (_psi.PausedSignaled)
                                    WaitOne();

                                // An entry with the same version as the previous one is skipped,
                                // starting from the summary's version. Consecutive repeats
                                // therefore produce one document and do not count toward the
                                // limit.
                                if (pageversion != pagehistory.version)
                                {
                                    pageversion = pagehistory.version;
                                    var historyPage = GetPage(pagehistory.id);
                                    Log.WriteLine(LogLevel.Debug, LogName, "Creating history of  Wiki page : {0}", historyPage.title);
                                    _executionReport.AddEntry(ExecutionReportEntryType.Info, "Processing version ({0}/{1}) of page: {2}", pagehistory.version, historypageitems.Length + 1, historyPage.title);

                                    // History documents share the current page's file name,
                                    // PageTitle plus ".aspx", and carry their own version string.
                                    var document = new Document(
                                        parent,
                                        PageTitle + ".aspx",
                                        historyPage.url,
                                        ConfluencePropertySets.WikiPagePropertySet,
                                        null,
                                        historyPage.version.ToString(),
                                        string.Empty,
                                        false,
                                        false
                                        );

                                    // History content starts with its own title heading and is
                                    // rendered separately. On failure the raw content is decoded
                                    // and a warning is reported, as for the current page. Only the
                                    // section macro pass runs afterwards.
                                    var historyContent = new StringBuilder("<h1>" + historyPage.title + "</h1>");
                                    try
                                    {
                                        ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(page.space, historyPage.id, historyPage.content), historyContent);
                                        if (_service.MajorVersion >= 4)
                                        {
                                            ConfluenceUtils.ExtractionSectionMacro(historyContent, _service.MajorVersion, _service.MinorVersion);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(historyPage.content, historyContent);
                                        Log.WriteLine(LogLevel.Warning, LogName, "Unable to render the content of wiki page '{0}' of version '{1}'", page.title, historyPage.version, ex);
                                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' wiki page of version '{1}' cannot be rendered so its format may not be preserved. See log for detail.", historyPage.title, historyPage.version);
                                    }

                                    // ResolveLinkUrl returns the Ids of pages linked from this
                                    // version, and their {#ITEMID:id} tokens are replaced by
                                    // titles. A known title is used directly. Otherwise the page
                                    // is fetched, cached in pageChildItems when it is in the same
                                    // space so the main loop reuses it, and its title is recorded.
                                    // A SoapException falls back to a blog entry lookup; if that
                                    // fails too, the token stays and a warning is logged.
                                    var history = ConfluenceUtils.ResolveLinkUrl(parent.Name, historyContent, historyPage.space, ref crossSpaceAttachmentItemList, PageTitle, _service.BaseUrl);
                                    if (history != null && history.Count > 0)
                                    {
                                        foreach (var linkPageId in history)
                                        {
                                            var pageTitle = this.GetFromItemIdToItemTitle(linkPageId);
                                            if (!string.IsNullOrEmpty(pageTitle))
                                            {
                                                historyContent.Replace("{#ITEMID:" + linkPageId.ToString() + "}", pageTitle);
                                                continue;
                                            }

                                            try
                                            {
                                                RemotePage linkPage = this.GetPage(linkPageId);
                                                if (linkPage.space == historyPage.space)
                                                {
                                                    pageChildItems[linkPageId] = linkPage;
                                                }

                                                this.AddToItemIdToItemTitle(linkPageId, linkPage.title);
                                                historyContent.Replace("{#ITEMID:" + linkPageId.ToString() + "}", linkPage.title);
                                            }
                                            catch (System.Web.Services.Protocols.SoapException)
                                            {
                                                try
                                                {
                                                    RemoteBlogEntry blog = this.GetBlogEntry(linkPageId);
                                                    this.AddToItemIdToItemTitle(linkPageId, blog.title);
                                                    historyContent.Replace("{#ITEMID:" + linkPageId.ToString() + "}", blog.title);
                                                }
                                                catch (Exception ex2)
                                                {
                                                    Log.WriteLine(LogLevel.Warning, LogName, "Skipping history Page Title {0} and Page Id {1}", pageTitle, linkPageId, ex2);
                                                }
                                            }
                                        }
                                    }

                                    document.AddPropertyValue(ConfluenceProperties.TitleProperty, historyPage.title);
                                    document.AddPropertyValue(ConfluenceProperties.IdProperty, historyPage.id);
                                    document.AddPropertyValue(ConfluenceProperties.VersionProperty, historyPage.version);
                                    // Created is set from historyPage.modified, not
                                    // historyPage.created.
                                    document.AddPropertyValue(ConfluenceProperties.CreatedProperty, historyPage.modified);
                                    document.AddPropertyValue(ConfluenceProperties.CreatorProperty, historyPage.creator);
                                    document.AddPropertyValue(ConfluenceProperties.ModifiedProperty, historyPage.modified);
                                    document.AddPropertyValue(ConfluenceProperties.ModifierProperty, historyPage.modifier);
                                    document.AddPropertyValue(ConfluenceProperties.HomePageProperty, historyPage.homePage);
                                    // ItemUrl points at the current page's path, built from the
                                    // base URL, the space and the current title.
                                    document.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, $"{_service.BaseUrl}/{page.space}/WikiPage/{page.title}.aspx");
                                    document.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, historyPage.parentId);
                                    document.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, historyPage.space);
                                    wikiPageItem.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, page.url.Replace("localhost", "hostname").Replace('+', ' '));
                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.WikiLibrary)
                                    {
                                        document.AddPropertyValue(ConfluenceProperties.WikiFieldProperty, historyContent.ToString());
                                    }

                                    // Modern pages get the history HTML as is, without the canvas
                                    // conversion applied to the current page.
                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                                    {
                                        document.AddPropertyValue(ConfluenceProperties.CanvasContent1, historyContent.ToString());
                                    }

                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.EnterpriseWikiLibrary)
                                    {
                                        document.AddPropertyValue(ConfluenceProperties.PageLayoutProperty, "EnterpriseWiki.aspx");
                                        document.AddPropertyValue(ConfluenceProperties.PageContentProperty, historyContent.ToString());
                                    }

                                    document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.WikiPage);
                                    document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, Parentname);
                                    fileItems.Add(document);
                                    // Decremented once per created document, so the loop stops
                                    // when the limit of older versions is reached.
                                    if ((--TotalHistoryVersions) == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (historypageitems.Length > 0 && _customOptions.MaxNosOfVersions == 0)
                        {
                            foreach (var pagehistory in historypageitems)
                            {
                                if (_psi.StopSignaled)
                                    break;

                                if (_psi.PausedSignaled)
                                    WaitOne();

                                if (pageversion != pagehistory.version)
                                {
                                    pageversion = pagehistory.version;
                                    var historyPage = GetPage(pagehistory.id);
                                    Log.WriteLine(LogLevel.Debug, LogName, "Creating history of  Wiki page : {0}", historyPage.title);
                                    _executionReport.AddEntry(ExecutionReportEntryType.Info, "Processing version ({0}/{1}) of page: {2}", pagehistory.version, historypageitems.Length + 1, historyPage.title);

                                    var document = new Document(
                                        parent,
                                        PageTitle + ".aspx",
                                        historyPage.url,
                                        ConfluencePropertySets.WikiPagePropertySet,
                                        null,
                                        historyPage.version.ToString(),
                                        string.Empty,
                                        false,
                                        false
                                        );
                                    var historyContent = new StringBuilder("<h1>" + historyPage.title + "</h1>");
                                    try
                                    {
                                       ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(page.space, historyPage.id, historyPage.content), historyContent);

                                        if (_service.MajorVersion >= 4)
                                        {
                                            ConfluenceUtils.ExtractionSectionMacro(historyContent, _service.MajorVersion, _service.MinorVersion);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(historyPage.content, historyContent);
                                        Log.WriteLine(LogLevel.Warning, LogName, "Unable to render the content of wiki page '{0}' of version '{1}'", page.title, historyPage.version, ex);
                                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' wiki page of version '{1}' cannot be rendered so its format may not be preserved. See log for detail.", historyPage.title, historyPage.version);
                                    }

                                    var history = ConfluenceUtils.ResolveLinkUrl(parent.Name, historyContent, historyPage.space, ref crossSpaceAttachmentItemList, PageTitle, _service.BaseUrl);
                                    if (history != null && history.Count > 0)
                                    {
                                        foreach (var linkPageId in history)
                                        {
                                            var pageTitle = this.GetFromItemIdToItemTitle(linkPageId);
                                            if (!string.IsNullOrEmpty(pageTitle))
                                            {
                                                historyContent.Replace("{#ITEMID:" + linkPageId.ToString() + "}", pageTitle);
                                                continue;
                                            }

                                            // Id 0 is skipped after the title cache lookup and is
                                            // never fetched.
                                            if (linkPageId == 0)
                                                continue;

                                            try
                                            {
                                                RemotePage linkPage = this.GetPage(linkPageId);
                                                if (linkPage.space == historyPage.space)
                                                {
                                                    pageChildItems[linkPageId] = linkPage;
                                                }

                                                this.AddToItemIdToItemTitle(linkPageId, linkPage.title);
                                                historyContent.Replace("{#ITEMID:" + linkPageId.ToString() + "}", linkPage.title);
                                            }
                                            catch (System.Web.Services.Protocols.SoapException)
                                            {
                                                try
                                                {
                                                    RemoteBlogEntry blog = this.GetBlogEntry(linkPageId);
                                                    this.AddToItemIdToItemTitle(linkPageId, blog.title);
                                                    historyContent.Replace("{#ITEMID:" + linkPageId.ToString() + "}", blog.title);
                                                }
                                                catch (Exception ex2)
                                                {
                                                    Log.WriteLine(LogLevel.Warning, LogName, "Skipping history Page Title {0} and Page Id {1}", pageTitle, linkPageId, ex2);
                                                }
                                            }
                                        }
                                    }

                                    document.AddPropertyValue(ConfluenceProperties.TitleProperty, historyPage.title);
                                    document.AddPropertyValue(ConfluenceProperties.IdProperty, historyPage.id);
                                    document.AddPropertyValue(ConfluenceProperties.VersionProperty, historyPage.version);
                                    document.AddPropertyValue(ConfluenceProperties.CreatedProperty, historyPage.modified);
                                    document.AddPropertyValue(ConfluenceProperties.CreatorProperty, historyPage.creator);
                                    document.AddPropertyValue(ConfluenceProperties.ModifiedProperty, historyPage.modified);
                                    document.AddPropertyValue(ConfluenceProperties.ModifierProperty, historyPage.modifier);
                                    document.AddPropertyValue(ConfluenceProperties.HomePageProperty, historyPage.homePage);
                                    // Here ItemUrl is the history page's own URL.
                                    document.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, historyPage.url);
                                    document.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, historyPage.parentId);
                                    document.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, historyPage.space);
                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.WikiLibrary)
                                    {
                                        document.AddPropertyValue(ConfluenceProperties.WikiFieldProperty, historyContent.ToString());
                                    }

                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                                    {
                                        document.AddPropertyValue(ConfluenceProperties.CanvasContent1, historyContent.ToString());
                                    }

                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.EnterpriseWikiLibrary)
                                    {
                                        document.AddPropertyValue(ConfluenceProperties.PageLayoutProperty, "EnterpriseWiki.aspx");
                                        document.AddPropertyValue(ConfluenceProperties.PageContentProperty, historyContent.ToString());
                                    }

                                    document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.WikiPage);
                                    document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, Parentname);
                                    fileItems.Add(document);
                                }
                            }
                        }
                    }
                }
                catch (Exception cex)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Exception occured while processing the page '{0}' and page id : '{1}'", wikiPage.title, wikiPage.id, cex);
                    continue;
                }
            } // End For

            // Version-5 path: emoticon images are created once in the macro folder when both
            // exist. The attachment and comment folders are returned only when their export option
            // is on; the macro folder is returned whenever it exists.
            if (_confluenceVersion.MajorVersion >= 5)
            {
                if (emotionImages.Count > 0 && macroFolder != null)
                    CreateEmoticonImageDocument(macroFolder, emotionImages);

                if (_customOptions.ExportAttachments && filefolder != null)
                    fileItems.Add(filefolder);
                if (_customOptions.ExportComments && commentFolder != null)
                    fileItems.Add(commentFolder);
                if (macroFolder != null)
                    fileItems.Add(macroFolder);

                return fileItems.ToArray();
            }

            // The legacy path clears the page cache and returns every folder that was created,
            // without checking export options.
            pageChildItems.Clear();
            if (filefolder != null)
                fileItems.Add(filefolder);
            if (commentFolder != null)
                fileItems.Add(commentFolder);
            if (macroFolder != null)
                fileItems.Add(macroFolder);
            return fileItems.ToArray();
        }
    }
}
