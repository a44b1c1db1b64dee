/*
 * Converts a space's blog entry summaries into exportable items: one item per blog entry, optional
 * history versions, and the shared attachment, comment and macro folders. Servers whose
 * _confluenceVersion major is 5 or more hand each entry to a BlogPage object. Older servers build
 * a DataItem here through a fixed chain of rendering, macro, link, attachment and code-block
 * steps. The attachment, comment and macro folders are carried across loop iterations so that all
 * entries share one of each, and they are appended after every entry's items. Class-level maps
 * (_itemIdToCrossAttachments, _spaceKeyToBlogIds and the item-title cache) are filled along the
 * way for use after this method returns.
 */
namespace Talnelio.Common.EcmConfluenceExporter
{
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.Services.Protocols;

    using Newtonsoft.Json;

    using Talnelio.Common.EcmConfluenceExporter.APIService;
    using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.EcmExporter.Interfaces;
    using Talnelio.Common.ExecutionReport;

    using System.Web;
    using System.Collections.Concurrent;

    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Convert the collection of blog entries into a collection of items.
        /// </summary>
        /// <param name="blogList">Collection of blog entries to consume</param>
        /// <param name="parent">Destination folder for consumed blog entires</param>
        /// <param name="filters">The filters to be applied to the blogs.</param>
        /// <returns>Collection of BlogPages and Calendars</returns>
        private IEnumerable<Item> CreateBlog(IEnumerable<RemoteBlogEntrySummary> blogList, Folder parent, PropertyValuePair[] filters)
        {
            //To store the blog items into list instead of returning it , we create a list of Items
            var items = new List<Item>();
            // This variable is used to store the post attachment folder for multiple versions
            Folder getAttachmentFolder = null;
            // This variable is used to store the comment folder for multiple versions
            Folder commentFolder = null;
            // This variable is used to store the macro folder for multiple versions
            Folder macroFolder = null;
            //This variable is used to store the emoticons images which are used in Confluence 5.9 and above
            var emoticonImages = new List<string>();
            //This is the temp dictionary to store the blog entries of linked blog items
            var remoteBlogEntryDictionary = new Dictionary<long, RemoteBlogEntry>();
            // Read once, before the loop, so every entry is filed under the parent folder's space
            // key. This key is used for image, attachment and link resolution and as the key into
            // _spaceKeyToBlogIds, whatever space an individual entry reports.
            var spaceKey = parent.GetPropertyValue("spaceKey").ToString();
            
            // Each summary is handled on its own. Both branches catch and log any exception for
            // that entry, so one failing entry does not end the export of the rest.
            foreach (var blog in blogList)
            {
                // Stopping only leaves the loop. Control still reaches the folder-appending code
                // below, so items built so far are returned.
                if (_psi.StopSignaled)
                {
                    break;
                }

                // WaitOne blocks until the run is resumed, and then the current entry is processed
                // normally.
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }
                
                //Creating the confluence blogpages for confluence version 5.0 or greater.
                if (_confluenceVersion.MajorVersion >= 5)
                {
                    // In this branch every item for the entry is added at the end, after the page
                    // is fully built. An exception at any earlier step therefore adds nothing for
                    // this entry, but folders already picked up from the page stay in the local
                    // variables.
                    try
                    {
                        // The summary lacks the body and version, so the full entry is fetched by
                        // id. A null result is reported and the entry is skipped without creating
                        // any folder.
                        var remoteBlogEntry = this.GetBlogEntry(blog.id);

                        if (remoteBlogEntry == null)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Failed to get Blog Page: {0} of space: {1}. Attachments of the page cannot be extracted", blog.title, blog.space);
                            continue;
                        }
                        
                        // With no filters, every entry passes. Otherwise SetFilterPropertyValue
                        // derives one value per filtered property from the entry, and pairs it
                        // cannot produce are dropped.
                        if (filters != null && filters.Length > 0)
                        {
                            // apply the filters
                            var propValues = filters.Select(itemProperty => SetFilterPropertyValue(itemProperty.Property, remoteBlogEntry)).Where(pair => pair != null).ToList();
                            // The item type is not read from the entry, so when a filter tests
                            // itemType the value BlogPage is supplied here.
                            var itemTypeFilter = filters.FirstOrDefault(x => x.Property.Id == "itemType");
                            if (itemTypeFilter != null)
                            {
                                propValues.Add(new PropertyValuePair(itemTypeFilter.Property, ItemType.BlogPage));
                            }
                            //If filter return false, then continue
                            if (!ApplyFilter(propValues, filters))
                            {
                                // A filtered-out entry creates no items and leaves the shared
                                // folder variables unchanged.
                                continue;
                            }
                        }

                        Log.WriteLine(LogLevel.Trace, LogName, "Creating Blog page : {0}", remoteBlogEntry.title);
                        _executionReport.AddEntry(ExecutionReportEntryType.Information, "Creating Blog Page: {0}", remoteBlogEntry.title);
                        if (_customOptions.ExportVersions)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Processing version ({0}/{1}) of page: {2}", remoteBlogEntry.version, remoteBlogEntry.version, remoteBlogEntry.title);
                        }

                        // The folders found so far are passed in the order attachment, comment,
                        // macro. A later page can reuse a folder an earlier page created instead
                        // of making its own; the three checks below carry forward whatever folder
                        // this page ends up with.
                        var blogPage = new BlogPage(_confluenceVersion, _service, remoteBlogEntry, _customOptions, new List<Folder> { getAttachmentFolder, commentFolder, macroFolder }, parent);
                        if (blogPage != null && blogPage.AttachmentFolder != null)
                        {
                            getAttachmentFolder = blogPage.AttachmentFolder;
                        }
                        if (blogPage != null && blogPage.CommentFolder != null)
                        {
                            commentFolder = blogPage.CommentFolder;
                        }
                        if (blogPage != null && blogPage.MacroFolder != null)
                        {
                            macroFolder = blogPage.MacroFolder;
                        }

                        // EmoticonImages, CrossPageAttachments, Calendars and Versions are read
                        // only after this call, so it must run before the steps below.
                        blogPage.SetPageItem();

                        // Names are collected without duplicates across all pages. For example,
                        // pages using [smile, wink] and then [wink] leave the list as [smile,
                        // wink], and one document is created for them after the loop.
                        if (blogPage != null && blogPage.EmoticonImages.Count > 0)
                        {
                            foreach (var emoticonImage in blogPage.EmoticonImages)
                            {
                                //Add the emoticons images in emoticons list which will be use to after all collection of blog item is created to create an emoticons document to store all the emoitcons image used.
                                if (!emoticonImages.Contains(emoticonImage))
                                {
                                    emoticonImages.Add(emoticonImage);
                                }
                            }
                        }
                        //Here we club the cross attachments of same item id from each version, so that while creating versions rather than taking whole list, we fetch double attachments from it thus leading to a time complexity advantage.
                        foreach (var result in blogPage.CrossPageAttachments.GroupBy(x => x.Key).AsEnumerable())
                        {
                            List<string> spsUrlList = new List<string>();
                            foreach (KeyValuePair<long, List<string>> kvp in result)
                            {
                                // Only the first URL of each pair is kept. An empty list
                                // contributes a null.
                                spsUrlList.Add(kvp.Value.FirstOrDefault());
                            }
                            //This bit of code makes sure that we dont add duplicate smaller (if same) cross space attachment SPS urls to the ItemIdToCrossAttachments Collection.
                            _itemIdToCrossAttachments.TryAdd(Int64.Parse(blogPage.GetPropertyValue("Id").ToString()), spsUrlList);
                        }
                        // The page comes first, then its calendars, then its versions. This order
                        // is kept in the returned array.
                        items.Add(blogPage);
                        items.AddRange(blogPage.Calendars);
                        items.AddRange(blogPage.Versions);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Exception occured while processing the page '{0}' and page id : '{1}'", blog.title, blog.id, ex);
                    }
                }
                else
                {
                    // Creating the confluence blogpages for confluence version 4.3 or less. This was the standard way of generating items before Confluence version 5.0
                    try
                    {
                        // Collects cross-space attachment URLs found while resolving images,
                        // attachment macros and links. These include links found in history
                        // versions, since the same list is passed again there. It is registered in
                        // _itemIdToCrossAttachments in the attachments step.
                        var remoteAttachmentUrlList = new List<string>();
                        var remotePageId = blog.id;
                        var title = blog.title;
                        RemoteBlogEntry remoteBlogEntry;
                        // An entry linked from an earlier entry in the same space may already have
                        // been fetched during link resolution. It is reused here and removed, so
                        // the dictionary only holds entries whose turn has not yet come; its title
                        // was cached when it was fetched.
                        if (remoteBlogEntryDictionary.ContainsKey(remotePageId))
                        {
                            remoteBlogEntry = remoteBlogEntryDictionary[remotePageId];
                            remoteBlogEntryDictionary.Remove(remotePageId);
                        }
                        else
                        {
                            // A fresh fetch caches the title at once, so links to this entry from
                            // entries processed later resolve from the cache without another call.
                            remoteBlogEntry = GetBlogEntry(remotePageId);
                            AddToItemIdToItemTitle(remotePageId, remoteBlogEntry.title);
                        }

                        Log.WriteLine(LogLevel.Trace, LogName, "Creating Blog item : {0}", remoteBlogEntry.title);
                        _executionReport.AddEntry(ExecutionReportEntryType.Information, "Creating Blog Item : {0}", remoteBlogEntry.title);
                        if (_customOptions.ExportVersions)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Processing version ({0}/{1}) of Post Title: {2}", remoteBlogEntry.version, remoteBlogEntry.version, blog.title);
                        }

                        // The server-reported URL has localhost replaced by _hostName and '+'
                        // turned into spaces. For example, ".../display/DS/My+Post" on localhost
                        // becomes ".../display/DS/My Post" on the configured host.
                        var publishedUrl = blog.url.Replace("localhost", this._hostName).Replace('+', ' ');

                        // The item is named by the summary title and keyed by the entry id as a
                        // string. History versions below use the entry URL as the key instead.
                        var blogDI = new DataItem(parent, blog.title, blog.id.ToString(), ConfluencePropertySets.BlogPagePropertySet);

                        /////////////////////////////////////////////////////////////////////////////////
                        blogDI.AddPropertyValue(ConfluenceProperties.TitleProperty, remoteBlogEntry.title);
                        blogDI.AddPropertyValue(ConfluenceProperties.IdProperty, remoteBlogEntry.id);
                        blogDI.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, remoteBlogEntry.space);
                        ////////////////////////////////////////////////////////////////////////////////
                        blogDI.AddPropertyValue(ConfluenceProperties.CreatorProperty, remoteBlogEntry.author);
                        blogDI.AddPropertyValue(ConfluenceProperties.PublishedProperty, remoteBlogEntry.publishDate);
                        // Modified comes from the summary's publish date, while Published comes
                        // from the full entry.
                        blogDI.AddPropertyValue(ConfluenceProperties.ModifiedProperty, blog.publishDate);
                        blogDI.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, publishedUrl);
                        blogDI.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.BlogPage);
                        blogDI.AddPropertyValue(ConfluenceProperties.VersionProperty, remoteBlogEntry.version);

                        // Filtering runs on the properties set so far, before any body or
                        // rendering work. Filters can only test these values, and a rejected entry
                        // costs no rendering calls.
                        if (!ApplyFilter(blogDI.Properties, filters))
                            continue;

                        // Versions holds only the current version number, as text.
                        blogDI.Versions = remoteBlogEntry.version.ToString();
                        // Tag names are fixed and code block macros normalized before codeMacro is
                        // matched below.
                        remoteBlogEntry.content = ConfluenceUtils.FixTagNames(remoteBlogEntry.content);
                        remoteBlogEntry.content = ConfluenceUtils.GetCodeBlockMacro(remoteBlogEntry.content);
                        string codeBlockString = null;
                        // Used only as a marker. Each code block is replaced by the marker plus
                        // its 1-based index, e.g. marker1, marker2, marker3 for three blocks.
                        string replaceString = new Guid().ToString();
                        var codeBlocks = new List<string>();

                        #region Code Macro
                        // This and the later MajorVersion checks read the service's version, apart
                        // from the _confluenceVersion that chose this branch, so 3.x and 4.x
                        // servers are told apart here.
                        if (_service.MajorVersion >= 4)
                        {
                            // Each matched code block is swapped for replaceString and its
                            // number, so the rendering and macro extraction below cannot alter it.
                            // The block text is put back at the end of processing.
                            var matches = codeMacro.Matches(remoteBlogEntry.content);
                            foreach (var match in matches)
                            {
                                // Group 0 is the whole match, so the complete macro text is stored
                                // and later restored.
                                codeBlockString = ((Match)match).Groups[0].Value;
                                codeBlocks.Add(codeBlockString);
                                // Replace swaps every occurrence. Two identical blocks both become
                                // marker1, while codeBlocks still gets two entries; restoring
                                // marker2 then finds nothing and marker1 restores both.
                                remoteBlogEntry.content = remoteBlogEntry.content.Replace(codeBlockString, replaceString + codeBlocks.Count);
                            }
                        }
                        #endregion

                        // Labels are fetched up front and appended to the body after link
                        // resolution.
                        var remoteLabel = GetLabelsById(remoteBlogEntry.id);

                        if (_service.MajorVersion >= 4)
                        {
                            // Extracting code macro will block all the macro's like {toc} etc. So added this block of code to extract the toc macro to the content of page.
                            try
                            {
                                // A failure here only warns, and the content continues unchanged
                                // into rendering.
                                remoteBlogEntry.content = ConfluenceUtils.ExtractTableOfContentsMacro(remoteBlogEntry.title, remoteBlogEntry.content);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Unable to render the table of contents macro of blog page '{0}'", remoteBlogEntry.title, ex);
                                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' blog page table of contents macro cannot be rendered so may not be preserved. See log for detail.", remoteBlogEntry.title);
                            }
                        }

                        // From here on, the body HTML lives in this builder. Each later step edits
                        // it in place, except GetAndCreateTaskItem, whose returned builder
                        // replaces it.
                        var stringBuilder = new StringBuilder();
                        try
                        {
                            // CDATA markers are stripped before the content is sent for rendering.
                            remoteBlogEntry.content = remoteBlogEntry.content.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
                            if (_service.MajorVersion < 4)
                            {
                                // For pre-4 servers, task items are pulled out and appended to
                                // items. They land in the array ahead of this blog item, which is
                                // added only after its body is finished.
                                remoteBlogEntry.content = GetAndCreateTaskItemForVersion3OrLess(parent, remoteBlogEntry.content, remoteBlogEntry.title, items);
                            }
                            // The server renders the content. If rendering fails, the catch
                            // decodes the raw content instead, so a body is still produced, just
                            // without rendered formatting.
                            ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(remoteBlogEntry.space, remoteBlogEntry.id, remoteBlogEntry.content), stringBuilder);
                        }
                        catch (Exception ex)
                        {
                            ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(remoteBlogEntry.content, stringBuilder);
                            Log.WriteLine(LogLevel.Error, LogName, "Unable to render the content of blog page '{0}'", remoteBlogEntry.title, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' blog page cannot be rendered so its format may not be preserved. See log for detail.", remoteBlogEntry.title);
                        }
                        
                        // Renders the table style of confluence like striped,table tab-max etc...
                        ConfluenceUtils.FormatTableStyle(stringBuilder);

                        //To handle the macro exception
                        if (_service.MajorVersion < 4)
                        {
                            // Pre-4 path: macros are extracted first, and IsContainingMacro may
                            // create macroFolder through ref. Image references are then pointed at
                            // that folder's name and the space key is stamped on the folder.
                            ConfluenceUtils.ExtractMacroVersionThreeAndBelow(stringBuilder);
                            if (IsContainingMacro(stringBuilder, parent, ref macroFolder))
                            {
                                ConfluenceUtils.GetMacroImage(stringBuilder, macroFolder.Name);

                                macroFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, remoteBlogEntry.space);
                            }
                        }
                        else
                        {
                            // 4.x-and-later path: section macros, images and attachment macros are
                            // resolved in this order. Cross-space URLs they find go into
                            // remoteAttachmentUrlList.
                            ConfluenceUtils.ExtractionSectionMacro(stringBuilder, this._service.MajorVersion, this._service.MinorVersion);
                            ConfluenceUtils.ResolveImageForVersionFourOrMore(stringBuilder, remoteBlogEntry.title, false, spaceKey, remoteAttachmentUrlList);
                            ConfluenceUtils.ResolveAttachmentMacros(stringBuilder, remoteBlogEntry.title, true, spaceKey, remoteAttachmentUrlList);
                            var macroImageUrls = new List<string>();
                            // Macro image URLs are gathered from this step and from
                            // ExtractFormattingMacro. A macro folder is created and images are
                            // written only when at least one URL was found.
                            ConfluenceUtils.GetMacroImageForVersionFourAndAbove(stringBuilder, MarkupImageFolderName, macroImageUrls);

                            ConfluenceUtils.ExtractFormattingMacro(stringBuilder, MarkupImageFolderName, _service.MajorVersion, _service.MinorVersion, macroImageUrls);
                            SetPageLinksUsingChildDisplayMacro(remoteBlogEntry.id, stringBuilder, spaceKey);
                            if (macroImageUrls.Count > 0)
                            {
                                macroFolder = GetOrCreateMacroFolder(parent, remoteBlogEntry.space);
                                CreateMacroImages(macroImageUrls, macroFolder);
                                macroFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, remoteBlogEntry.space);
                            }
                            // The returned builder replaces the current one, so later steps must
                            // use stringBuilder only after this point.
                            stringBuilder = GetAndCreateTaskItem(stringBuilder, parent, items, remoteBlogEntry.title);
                        }

                        try
                        {
                            if (_service.MajorVersion < 4)
                            {
                                // Tab control formatting is applied only for pre-4 servers.
                                ConfluenceUtils.FormatingTabControl(stringBuilder);
                            }

                            // A failure in internal link resolution is logged at Trace level only.
                            // The body keeps whatever state it reached and processing goes on.
                            ConfluenceUtils.LinkResolverForInternal(stringBuilder, false, remoteBlogEntry.title);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Trace, LogName, "Failed to resolve internal Url in  : {0} {1}", remoteBlogEntry.title, ex);
                        }

                        // Labels are added as a bold heading followed by space-separated names.
                        // For example, labels news and q3 append "<br /><br /><b>Labels</b><br
                        // />news q3 ".
                        if (remoteLabel.Length > 0)
                        {
                            stringBuilder.Append("<br /><br /><b>Labels</b><br />");

                            foreach (var label in remoteLabel)
                            {
                                stringBuilder.Append(label.name + " ");
                            }
                        }

                        // ResolveLinkUrl rewrites links and returns the ids whose titles are still
                        // needed, leaving "{#ITEMID:id}" placeholders in the body. It can also add
                        // to remoteAttachmentUrlList through ref.
                        var childBlogIds = ConfluenceUtils.ResolveLinkUrl(parent.Name, stringBuilder, remoteBlogEntry.space, ref remoteAttachmentUrlList, title, this._service.BaseUrl);
                        if (childBlogIds != null && childBlogIds.Count > 0)
                        {
                            foreach (var childId in childBlogIds)
                            {
                                var childTitle = this.GetFromItemIdToItemTitle(childId);
                                if (!string.IsNullOrEmpty(childTitle))
                                {
                                    // Cached titles are used first. For example, if the cache
                                    // holds 1234 as "Release notes", "{#ITEMID:1234}" becomes
                                    // "Release notes" with no server call.
                                    stringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childTitle);
                                }
                                else if (childId != 0)
                                {
                                    // If the id is not cached, it is tried as a blog entry. A
                                    // same-space entry is kept in remoteBlogEntryDictionary so its
                                    // own turn in this loop reuses it. Exceptions other than
                                    // SoapException escape to the outer catch and skip this whole
                                    // entry.
                                    try
                                    {
                                        var childBlogEntry = GetBlogEntry(childId);
                                        if (childBlogEntry.space == remoteBlogEntry.space)
                                        {
                                            remoteBlogEntryDictionary[childId] = childBlogEntry;
                                        }

                                        this.AddToItemIdToItemTitle(childId, childBlogEntry.title);
                                        stringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childBlogEntry.title);
                                    }
                                    catch (SoapException)
                                    {
                                        // A SoapException is taken to mean the id is not a blog
                                        // entry, so it is retried as a page. If that also fails,
                                        // the id is logged and its placeholder stays in the body.
                                        // An id of 0 is never looked up.
                                        try
                                        {
                                            var childPageEntry = this.GetPage(childId);
                                            this.AddToItemIdToItemTitle(childId, childPageEntry.title);
                                            stringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childPageEntry.title);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLine(LogLevel.Error, LogName, " Skipping BlogPage Title is {0} and BlogPage Id is {1} ,ParentName is {2} and Blogspace {3} :", childTitle, childId, parent.Name, remoteBlogEntry.space, ex);
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        #region Attachments
                        // This runs after link resolution so that remoteAttachmentUrlList is
                        // complete. Cross-space URLs make sure the attachment folder exists and
                        // are registered under this entry's id; TryAdd keeps any list already
                        // stored for that id.
                        if (_customOptions.ExportAttachments)
                        {
                            // create a cross attachment folder.
                            if (_customOptions.ExportCrossSpaceAttachments && remoteAttachmentUrlList.Count > 0)
                            {
                                GetOrCreateGetAttachmentFolder(parent, remoteBlogEntry.title, remoteBlogEntry.id, ref getAttachmentFolder);
                                _itemIdToCrossAttachments.TryAdd(remotePageId, remoteAttachmentUrlList);
                            }

                            // When the entry has attachments, the folder is ensured and a heading
                            // linking to the folder path for this page is appended. For example,
                            // three attachments give "Attachments (3)".
                            var attachments = GetAttachments(remoteBlogEntry.id);
                            if (attachments != null && attachments.Length > 0)
                            {
                                GetOrCreateGetAttachmentFolder(parent, remoteBlogEntry.title, remoteBlogEntry.id, ref getAttachmentFolder);

                                // The link path uses the title in a SharePoint-valid file name
                                // form, under the {#SITE:URL} token and the shared folder's name.
                                var sharepointValidPageTitle = ConfluenceUtils.GetValidSPSFileName(remoteBlogEntry.title);

                                stringBuilder.Append("<h2><a href=\"{#SITE:URL}/" + getAttachmentFolder.Name + "/" + sharepointValidPageTitle + "\">Attachments (" + attachments.Length + ")</a></h2><br />");
                            }
                        }
                        #endregion

                        // Restoring only happens if at least one block was captured. It goes from
                        // the highest index down so that marker10 is replaced before marker1,
                        // which would otherwise match the first characters of marker10 and leave a
                        // stray "0".
                        if (!string.IsNullOrEmpty(codeBlockString) && _service.MajorVersion >= 4)
                        {
                            for (var i = codeBlocks.Count; i > 0; i--)
                                stringBuilder.Replace(replaceString + i, "<br />" + codeBlocks[i - 1] + "<br />");
                        }

                        // Unknown text is removed as the final edit before the body is stored. The
                        // blog item is added after any task items created above.
                        ConfluenceUtils.RemoveUnknownText(stringBuilder);
                        blogDI.AddPropertyValue(ConfluenceProperties.BodyProperty, stringBuilder.ToString());
                        items.Add(blogDI);

                        #region Comments
                        // Comments are checked only until a comment folder exists. The first entry
                        // with comments creates that folder and starts the id list for this space,
                        // and later entries skip GetComments.
                        if (_customOptions.ExportComments && commentFolder == null)
                        {
                            var comments = GetComments(remoteBlogEntry.id);
                            if (comments != null && comments.Length > 0)
                            {
                                // initialize this list for the space only if comments exist
                                _spaceKeyToBlogIds[spaceKey] = new List<long>();
                                GetOrCreateCommentFolder(parent, ItemType.BlogPageCommentFolder, ref commentFolder);
                            }
                        }

                        // Once the list exists, every entry handled from then on is recorded,
                        // including the one that started it. Earlier entries without comments are
                        // not in the list.
                        if (_spaceKeyToBlogIds.ContainsKey(spaceKey))
                        {
                            _spaceKeyToBlogIds[spaceKey].Add(remotePageId);
                        }
                        #endregion
                        #region Versions

                        // prevVersion starts at the current version, so history records carrying
                        // the current number are skipped. A record is also skipped when it repeats
                        // the number of the one just processed.
                        if (_customOptions.ExportVersions)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Total number of page version are '{0}' in Post title {1}", remoteBlogEntry.version, remoteBlogEntry.title);
                            var prevVersion = remoteBlogEntry.version;
                            RemotePageHistory[] pageHistory = GetPageHistory(remotePageId);

                            // The current version counts as one, so at most MaxNosOfVersions - 1
                            // history items are made. For example, 3 allows two, and the loop
                            // stops right after the second item is created. Skipped records do not
                            // count.
                            if (_customOptions.MaxNosOfVersions > 1)
                            {
                                var versions = _customOptions.MaxNosOfVersions - 1;
                                foreach (RemotePageHistory history in pageHistory)
                                {
                                    if (_psi.StopSignaled)
                                    {
                                        break;
                                    }

                                    if (_psi.PausedSignaled)
                                    {
                                        WaitOne();
                                    }

                                    if (prevVersion != history.version)
                                    {
                                        prevVersion = history.version;
                                        RemoteBlogEntry blogEntry = GetBlogEntry(history.id);
                                        Log.WriteLine(LogLevel.Error, LogName, "Creating Blog page history of post title :{0}", blogEntry.title);
                                        _executionReport.AddEntry(ExecutionReportEntryType.Information, "Processing version ({0}/{1}) of Post Title: {2}", history.version, remoteBlogEntry.version, blogEntry.title);
                                        // The history item reuses the current entry's title as its
                                        // name and is keyed by the historical entry's URL.
                                        var blogDII = new DataItem(parent, title, blogEntry.url, ConfluencePropertySets.BlogPagePropertySet)
                                                          {
                                                              Versions = blogEntry.version.ToString()
                                                          };

                                        var historyStringBuilder = new StringBuilder();
                                        try
                                        {
                                            // The historical content is rendered against the
                                            // current entry's space with the history record's id.
                                            // On failure, the raw content is decoded instead.
                                            ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(remoteBlogEntry.space, history.id, blogEntry.content), historyStringBuilder);

                                            // History bodies get only section macro extraction.
                                            // They go through no code-block protection, image or
                                            // attachment resolution, labels or attachment heading.
                                            if (_service.MajorVersion >= 4)
                                            {
                                                ConfluenceUtils.ExtractionSectionMacro(historyStringBuilder, this._service.MajorVersion, this._service.MinorVersion);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(blogEntry.content, historyStringBuilder);
                                            Log.WriteLine(LogLevel.Error, LogName, "Unable to render the content of blog page '{0}' of version '{1}'", blogEntry.title, blogEntry.version, ex);
                                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' blog page of version '{1}' cannot be rendered so its format may not be preserved. See log for detail.", blogEntry.title, blogEntry.version);
                                        }

                                        // Link placeholders in history bodies are resolved the
                                        // same way as for the current version, using the history
                                        // entry's space for the same-space check.
                                        var childlinkIds = ConfluenceUtils.ResolveLinkUrl(parent.Name, historyStringBuilder, blogEntry.space, ref remoteAttachmentUrlList, title, this._service.BaseUrl);
                                        if (childlinkIds != null && childlinkIds.Count > 0)
                                        {
                                            foreach (var childId in childlinkIds)
                                            {
                                                var childTitle = this.GetFromItemIdToItemTitle(childId);
                                                if (!string.IsNullOrEmpty(childTitle))
                                                {
                                                    historyStringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childTitle);
                                                }
                                                else if (childId != 0)
                                                {
                                                    try
                                                    {
                                                        var childBlogEntry = GetBlogEntry(childId);
                                                        if (childBlogEntry.space == blogEntry.space)
                                                        {
                                                            remoteBlogEntryDictionary[childId] = childBlogEntry;
                                                        }

                                                        this.AddToItemIdToItemTitle(childId, childBlogEntry.title);
                                                        historyStringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childBlogEntry.title);
                                                    }
                                                    catch (SoapException)
                                                    {
                                                        try
                                                        {
                                                            var childPageEntry = this.GetPage(childId);
                                                            this.AddToItemIdToItemTitle(childId, childPageEntry.title);
                                                            historyStringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childPageEntry.title);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.WriteLine(LogLevel.Error, LogName, "Skipping History BlogPage Title {0} and Blog Id {1}", childTitle, childId, ex);
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        blogDII.AddPropertyValue(ConfluenceProperties.TitleProperty, blogEntry.title);
                                        blogDII.AddPropertyValue(ConfluenceProperties.IdProperty, blogEntry.id);
                                        blogDII.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, blogEntry.space);
                                        blogDII.AddPropertyValue(ConfluenceProperties.BodyProperty, historyStringBuilder.ToString());
                                        blogDII.AddPropertyValue(ConfluenceProperties.CreatorProperty, blogEntry.author);
                                        blogDII.AddPropertyValue(ConfluenceProperties.PublishedProperty, blogEntry.publishDate);
                                        // Modified comes from the history record, not from the
                                        // historical entry.
                                        blogDII.AddPropertyValue(ConfluenceProperties.ModifiedProperty, history.modified);
                                        blogDII.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, blogEntry.url);
                                        blogDII.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.BlogPage);

                                        blogDII.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, blogEntry.url);
                                        blogDII.AddPropertyValue(ConfluenceProperties.VersionProperty, blogEntry.version);

                                        items.Add(blogDII);

                                        // The budget is decremented only after an item is actually
                                        // created, so skipped duplicate version numbers do not use
                                        // it up.
                                        if (--versions == 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A limit of 0 means every history version is exported. Any other
                                // value that reaches this point, such as 1, exports no history.
                                if (pageHistory.Length > 0 && _customOptions.MaxNosOfVersions == 0)
                                {
                                    foreach (RemotePageHistory history in pageHistory)
                                    {
                                        if (_psi.StopSignaled)
                                        {
                                            break;
                                        }

                                        if (_psi.PausedSignaled)
                                        {
                                            WaitOne();
                                        }

                                        if (prevVersion != history.version)
                                        {
                                            prevVersion = history.version;
                                            RemoteBlogEntry blogEntry = this.GetBlogEntry(history.id);
                                            Log.WriteLine(LogLevel.Error, LogName, "Creating Blog page history of post title :{0}", blogEntry.title);
                                            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Processing version ({0}/{1}) of Post Title: {2}", history.version, remoteBlogEntry.version, blogEntry.title);
                                            // This matches the limited loop above, without the
                                            // version budget.
                                            var blogDII = new DataItem(parent, title, blogEntry.url, ConfluencePropertySets.BlogPagePropertySet);

                                            blogDII.Versions = blogEntry.version.ToString();
                                            var historyStringBuilder = new StringBuilder();
                                            try
                                            {
                                                // Rendering and fallback work the same as in the
                                                // limited loop: the current entry's space, the
                                                // history record's id, and raw content on failure.
                                                ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(remoteBlogEntry.space, history.id, blogEntry.content), historyStringBuilder);
                                                if (_service.MajorVersion >= 4)
                                                {
                                                    ConfluenceUtils.ExtractionSectionMacro(historyStringBuilder, this._service.MajorVersion, this._service.MinorVersion);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(blogEntry.content, historyStringBuilder);
                                                Log.WriteLine(LogLevel.Error, LogName, "Unable to render the content of blog page '{0}' of version '{1}'", blogEntry.title, blogEntry.version, ex);
                                                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' blog page of version '{1}' cannot be rendered so its format may not be preserved. See log for detail.", blogEntry.title, blogEntry.version);
                                            }

                                            // Placeholders are resolved as in the limited loop,
                                            // again caching titles and keeping same-space entries
                                            // for reuse.
                                            var linkIds = ConfluenceUtils.ResolveLinkUrl(parent.Name, historyStringBuilder, blogEntry.space, ref remoteAttachmentUrlList, title, this._service.BaseUrl);
                                            if (linkIds != null && linkIds.Count > 0)
                                            {
                                                foreach (var childId in linkIds)
                                                {
                                                    var childTitle = GetFromItemIdToItemTitle(childId);
                                                    if (!string.IsNullOrEmpty(childTitle))
                                                    {
                                                        historyStringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childTitle);
                                                    }
                                                    else if (childId != 0)
                                                    {
                                                        try
                                                        {
                                                            var childBlogEntry = GetBlogEntry(childId);
                                                            if (childBlogEntry.space == blogEntry.space)
                                                            {
                                                                remoteBlogEntryDictionary[childId] = childBlogEntry;
                                                            }

                                                            this.AddToItemIdToItemTitle(childId, childBlogEntry.title);
                                                            historyStringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childBlogEntry.title);
                                                        }
                                                        catch (SoapException)
                                                        {
                                                            try
                                                            {
                                                                var childPageEntry = this.GetPage(childId);
                                                                this.AddToItemIdToItemTitle(childId, childPageEntry.title);
                                                                historyStringBuilder.Replace("{#ITEMID:" + childId.ToString() + "}", childPageEntry.title);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteLine(LogLevel.Error, LogName, "Skipping History BlogPage Title {0} and Blog Id {1}", childTitle, childId, ex);
                                                                continue;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            blogDII.AddPropertyValue(ConfluenceProperties.TitleProperty, blogEntry.title);
                                            blogDII.AddPropertyValue(ConfluenceProperties.IdProperty, blogEntry.id);
                                            blogDII.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, blogEntry.space);
                                            blogDII.AddPropertyValue(ConfluenceProperties.BodyProperty, historyStringBuilder.ToString());
                                            blogDII.AddPropertyValue(ConfluenceProperties.CreatorProperty, blogEntry.author);
                                            blogDII.AddPropertyValue(ConfluenceProperties.PublishedProperty, blogEntry.publishDate);
                                            // Modified again comes from the history record's own
                                            // modified value.
                                            blogDII.AddPropertyValue(ConfluenceProperties.ModifiedProperty, history.modified);
                                            blogDII.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, blogEntry.url);
                                            blogDII.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.BlogPage);
                                            blogDII.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, blogEntry.url);
                                            blogDII.AddPropertyValue(ConfluenceProperties.VersionProperty, blogEntry.version);

                                            items.Add(blogDII);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Exception occured while processing the blog '{0}' and blog id : '{1}'", blog.title, blog.id, ex);
                    }
                }
            }

            // In the 5-and-later path, folders are appended only when their export option is on,
            // after all entry items. The emoticon document is written only when some page used
            // emoticons and a macro folder exists to hold it.
            if (_confluenceVersion.MajorVersion >= 5)
            {
                if (emoticonImages.Count > 0 && macroFolder != null)
                {
                    //To render the image in confluence 5.9 and above version we need to add the emoticons image into the confluence, since image are not present in SPS after exporting.
                    CreateEmoticonImageDocument(macroFolder, emoticonImages);
                }
                if (_customOptions.ExportAttachments && getAttachmentFolder != null)
                {
                    items.Add(getAttachmentFolder);
                }
                if (_customOptions.ExportComments && commentFolder != null)
                {
                    items.Add(commentFolder);
                }

                if (macroFolder != null)
                {
                    // add the macro folder to the items collection.
                    items.Add(macroFolder);
                }
                // The folders were appended last, so callers get entries first and folders at the
                // end.
                return items.ToArray();
            }
            
            // Linked entries prefetched but never reached in the loop are discarded.
            remoteBlogEntryDictionary.Clear();
            // In the older path, folders are appended whenever they exist. The attachment and
            // comment folders are only created under their export options in this branch.
            if (getAttachmentFolder != null)
            {
                items.Add(getAttachmentFolder);
            }
            if (commentFolder != null)
            {
                items.Add(commentFolder);
            }
            if (macroFolder != null)
            {
                // add the macro folder to the items collection.
                items.Add(macroFolder);
            }
            // The array holds, in order, each entry's task items, blog item and history items,
            // followed by any attachment, comment and macro folders.
            return items.ToArray();
        }
    }
}
