/*
 * Builds export items for the attachments and comments of Confluence pages. The attachment entry
 * point reads the parent folder's page id, optionally filters the page's attachments, then adds
 * the cross-space attachments recorded for that page in _itemIdToCrossAttachments. Every accepted
 * attachment goes through the private overload, which appends to one shared list passed by ref:
 * documents for earlier versions when version export is on, then one for the current version.
 * GetItemUrlForAttachment computes each document's target URL from the parent folder.
 * CreateComment turns RemoteComment records into DataItems with rendered HTML bodies, and
 * ResolveItemIdToItemTitle swaps item-id placeholders in those bodies for titles, caching each
 * title it fetches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Protocols;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmConfluenceExporter;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Returns attachment Documents for the page whose id is stored on parent. Returns null
        /// when the page id property does not parse as a long. A missing property throws inside the
        /// try, is logged, and yields the list collected so far.
        /// </summary>
        IEnumerable<Item> CreateAttachmentDocument(Folder parent, List<RemoteAttachment> attachmentsList,
            PropertyValuePair[] filters)
        {
            // Shared accumulator: each call of the private overload appends to it by ref, and both
            // the normal and the exception path return its contents as an array.
            var attachments = new List<Document>();
            try
            {
                long pageId;
                if (!long.TryParse(parent.GetPropertyValue(ConfluenceProperties.ParentPageIdProperty).ToString(), out pageId))
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Error adding {0}",
                        parent.Name);
                    return null;
                }
                // A null or empty list skips straight to the cross-space lookup below, which still
                // runs for this page id.
                if (attachmentsList != null && attachmentsList.Count > 0)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Adding {0}",
                        parent.Name);

                    foreach (var remoteAttachment in attachmentsList)
                    {
                        // With filters, two independent checks run for each attachment, the
                        // page-id match and the property match, and each check that succeeds calls
                        // the overload on its own.
                        if (filters != null && filters.Length > 0)
                        {
                            // Only the first filter is checked here, and only when its Value is a
                            // FilterValue with an Equal or In condition. Each value is parsed as a
                            // long and compared with the attachment's page id; for values {"123",
                            // "abc"} and page 123, "abc" fails TryParse and 123 matches. Null
                            // values turn into a null string through ?. and fail TryParse.
                            var firstOrDefault = filters.FirstOrDefault();
                            if (firstOrDefault != null)
                            {
                                var value = firstOrDefault.Value;
                                if (value is FilterValue)
                                {
                                    var filterValue = (FilterValue)value;
                                    if (filterValue.Condition == ConditionOperator.Equal ||
                                        filterValue.Condition == ConditionOperator.In)
                                    {
                                        foreach (var filterstr in filterValue.Values)
                                        {
                                            long pageid;
                                            if (long.TryParse(filterstr?.ToString(), out pageid))
                                            {
                                                if (remoteAttachment.pageId == pageid)
                                                {
                                                    CreateAttachmentDocument(parent, remoteAttachment.pageId, ref attachments,
                                                        remoteAttachment);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            // Id of the first filter's property. When it is "title", the
                            // attachment is accepted and the || short-circuits, so ApplyFilter is
                            // never evaluated.
                            var propName = filters.Select(a => a.Property.Id).FirstOrDefault();

                            // One pair per filter property, built from this attachment's values;
                            // pairs returned as null are dropped before matching.
                            var filterList1 =
                                filters.Select(itemProperty => SetFilterPropertyValue(itemProperty.Property, remoteAttachment))
                                    .Where(pair => pair != null).ToList();

                            // When a filter targets "itemType", a pair stating Attachment is added
                            // so that filter is compared against the attachment item type.
                            var typeFilter = filters.FirstOrDefault(x => x.Property.Id == "itemType");
                            if (typeFilter != null)
                            {
                                filterList1.Add(new PropertyValuePair(typeFilter.Property, EcmConfluenceExporter.ItemType.Attachment));
                            }
                            if ((propName.Equals("title") || ApplyFilter(filterList1, filters)))
                            {
                                CreateAttachmentDocument(parent, remoteAttachment.pageId, ref attachments,
                              remoteAttachment);
                            }
                        }
                        else
                        {
                            // With no filters, every attachment in the list is accepted.
                            CreateAttachmentDocument(parent, remoteAttachment.pageId, ref attachments,
                    remoteAttachment);
                        }
                    }

                }


                List<string> attachmentList;

                // Cross-space attachments are kept per page id; TryGetValue leaves attachmentList
                // null when the page has none, and the block is then skipped.
                _itemIdToCrossAttachments.TryGetValue(pageId, out attachmentList);

                if (attachmentList != null)
                {
                    foreach (var urlStr in attachmentList)
                    {
                        try
                        {
                            // Each entry is "<pageId>_<fileName>", split at the first underscore,
                            // so the file name may contain underscores but the id cannot;
                            // "98765_report_v2.pdf" gives page 98765 and file "report_v2.pdf". An
                            // entry with no underscore gives idx -1, Substring throws, and the
                            // catch logs that entry and moves on.
                            var idx = urlStr.IndexOf("_");
                            var remoteAtt = GetAttachment(Convert.ToInt64(urlStr.Substring(0, idx)), urlStr.Substring(idx + 1), 0);
                            if (remoteAtt == null)
                            {
                                continue;
                            }
                            // Skips a cross-space attachment whose URL already appears as the
                            // SourceItemURL of a collected document, so an attachment also found
                            // in the page's own list is not added again.
                            if (!attachments.Select(x => x.SourceItemURL).Contains(remoteAtt.url))
                            {
                                CreateAttachmentDocument(parent, Convert.ToInt64(urlStr.Substring(0, idx)), ref attachments,
                                    remoteAtt);
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure affects only this entry; it is logged at Info level and
                            // the loop continues with the next one.
                            Log.WriteLine(LogLevel.Info, LogName, "Failed to get CrossSpace Attachment  {0} of page {1}",
                                urlStr, parent.Name, ex);
                        }
                    }
                }

                return attachments.ToArray();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to get Attachment from a folder {0}",
                    parent.Name, ex);
            }
            return attachments.ToArray();
        }


        /// <summary>
        /// Appends Documents for one attachment to the shared list: earlier versions first when
        /// version export is on, then the current version last. The page type is found by probing
        /// GetPage: success gives "Wiki Pages", any exception gives "Blog Pages". That string is
        /// used only by the fallback URL format in GetItemUrlForAttachment.
        /// </summary>
        private void CreateAttachmentDocument(Folder parent, long pageId, ref List<Document> attachments, RemoteAttachment remoteAttachment)
        {
            string itemType = string.Empty;
            try
            {
                var pageget = this._service.GetPage(pageId);
                itemType = "Wiki Pages";
            }
            catch (Exception)
            {
                itemType = "Blog Pages";
            }

            // Current version number, derived from the attachment URL; it also bounds the loops
            // that fetch earlier versions.
            var _version = ConfluenceUtils.GetVersionCountFromUrl(remoteAttachment.url);

            _executionReport.AddEntry(ExecutionReportEntryType.OkStatus, "Creating Attachment : {0}", remoteAttachment.title);

            if (_customOptions.ExportVersions)
            {
                // The current version is reported as N/N, for example (3/3) for version 3.
                _executionReport.AddEntry(ExecutionReportEntryType.OkStatus, "Processing version ({0}/{1}) of Attachment:{2}", _version, _version, remoteAttachment.title);
            }
            // The current version passes false as the last argument of GetValidName, while earlier
            // versions pass true.
            var document = new Document(parent, GetValidName(remoteAttachment.title, parent, false),
                   remoteAttachment.url, ConfluencePropertySets.AttachmentPropertySet,
                   null, _version.ToString());


            if (_customOptions.ExportVersions)
            {

                // Fetches versions from _version-1 down to, but not including,
                // _version-MaxNosOfVersions. With version 5 and a maximum of 3, j takes 4 and 3,
                // so two older documents plus the current one make three. The inner loop fetches
                // version j only when it falls within 1.._version. With version 2 and a maximum of
                // 5, j runs 1, 0, -1, -2, and only version 1 is fetched. A maximum of 1, or a
                // negative one, enters neither branch and exports only the current version.
                if (_customOptions.MaxNosOfVersions > 1)
                {
                    for (var j = _version - 1; j > _version - _customOptions.MaxNosOfVersions; j--)
                    {
                        for (var i = 1; i <= _version; i++)
                        {

                            if (j == i)
                            {
                                var attachment = GetAttachment(pageId, remoteAttachment.fileName, i);
                                // A version the service does not return is noted in the report and
                                // produces no document.
                                if (attachment == null)
                                {
                                    _executionReport.AddEntry(ExecutionReportEntryType.OkStatus,
                                        "Processing version ({0}/{1}) of Attachment:{2}", i.ToString(), _version, remoteAttachment.fileName);
                                    continue;
                                }
                                var documentattachment = new Document(parent, GetValidName(attachment.title, parent, true),
                                                                     attachment.url, ConfluencePropertySets.AttachmentPropertySet,
                                                                  null, i.ToString());
                                // Earlier versions get the same properties as the current
                                // document, with version i and the parent's name. The current
                                // document instead carries ModifiedProperty and no
                                // ParentNameProperty.
                                documentattachment.AddPropertyValue(ConfluenceProperties.IdProperty,
                                    attachment.id);
                                documentattachment.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty,
                                     parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
                                documentattachment.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty,
                                   pageId);
                                documentattachment.AddPropertyValue(ConfluenceProperties.FileNameProperty,
                                    attachment.fileName);
                                documentattachment.AddPropertyValue(ConfluenceProperties.TitleProperty,
                                    attachment.title);
                                documentattachment.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty,
                                    attachment.url);
                                documentattachment.AddPropertyValue(ConfluenceProperties.CommentProperty,
                                    attachment.comment);
                                documentattachment.AddPropertyValue(ConfluenceProperties.ItemTypeProperty,
                                    EcmConfluenceExporter.ItemType.Attachment);
                                documentattachment.AddPropertyValue(ConfluenceProperties.CreatorProperty,
                                  attachment.creator);
                                documentattachment.AddPropertyValue(ConfluenceProperties.CreatedProperty,
                                    attachment.created);
                                documentattachment.AddPropertyValue(ConfluenceProperties.FileSizeProperty,
                                    attachment.fileSize);
                                documentattachment.AddPropertyValue(ConfluenceProperties.VersionProperty,
                                    i);
                                documentattachment.AddPropertyValue(ConfluenceProperties.ParentNameProperty,
                                    parent.Name);
                                documentattachment.AddPropertyValue(ConfluenceProperties.ItemUrlProperty,
                                    GetItemUrlForAttachment(parent, attachment, itemType));
                                attachments.Add(documentattachment);

                            }
                        }
                    }
                }
                else if (_customOptions.MaxNosOfVersions == 0)
                {
                    // A maximum of 0 exports every earlier version; with _version 4 it fetches
                    // versions 1, 2 and 3.
                    for (var versionNumber = 1; versionNumber < _version; versionNumber++)
                    {
                        var attachment = GetAttachment(pageId, remoteAttachment.fileName, versionNumber);
                        if (attachment == null)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.OkStatus,
                                        "Processing version ({0}/{1}) of Attachment:{2}", versionNumber.ToString(), _version, remoteAttachment.fileName);
                            continue;
                        }
                        // Reported as versionNumber/_version, for example (2/4), before the
                        // document is built.
                        _executionReport.AddEntry(ExecutionReportEntryType.OkStatus, "Processing version ({0}/{1}) of Attachment :{2}", versionNumber.ToString(), _version, attachment.title);

                        var documentattachment = new Document(parent, GetValidName(attachment.title, parent, true),
                            attachment.url, ConfluencePropertySets.AttachmentPropertySet,
                            null, versionNumber.ToString());
                        documentattachment.AddPropertyValue(ConfluenceProperties.IdProperty,
                            attachment.id);
                        documentattachment.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty,
                            parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
                        documentattachment.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty,
                            pageId);
                        documentattachment.AddPropertyValue(ConfluenceProperties.FileNameProperty,
                            attachment.fileName);
                        documentattachment.AddPropertyValue(ConfluenceProperties.TitleProperty,
                            attachment.title);
                        documentattachment.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty,
                            attachment.url);
                        documentattachment.AddPropertyValue(ConfluenceProperties.CommentProperty,
                           attachment.comment);
                        documentattachment.AddPropertyValue(ConfluenceProperties.ItemTypeProperty,
                            EcmConfluenceExporter.ItemType.Attachment);
                        documentattachment.AddPropertyValue(ConfluenceProperties.CreatorProperty,
                            attachment.creator);
                        documentattachment.AddPropertyValue(ConfluenceProperties.CreatedProperty,
                            attachment.created);
                        documentattachment.AddPropertyValue(ConfluenceProperties.FileSizeProperty,
                            attachment.fileSize);
                        documentattachment.AddPropertyValue(ConfluenceProperties.VersionProperty,
                            versionNumber);
                        documentattachment.AddPropertyValue(ConfluenceProperties.ParentNameProperty,
                            parent.Name);
                        documentattachment.AddPropertyValue(ConfluenceProperties.ItemUrlProperty,
                            GetItemUrlForAttachment(parent, attachment, itemType));
                        attachments.Add(documentattachment);
                    }
                }

            }

            // The current version's document is filled from the RemoteAttachment itself, with
            // ModifiedProperty set to its creation time, and is appended after any earlier-version
            // documents.
            document.AddPropertyValue(ConfluenceProperties.IdProperty,
                remoteAttachment.id);
            document.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty,
                parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
            document.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty,
                pageId);
            document.AddPropertyValue(ConfluenceProperties.FileNameProperty,
                remoteAttachment.fileName);
            document.AddPropertyValue(ConfluenceProperties.TitleProperty,
                remoteAttachment.title);
            document.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty,
                remoteAttachment.url);
            document.AddPropertyValue(ConfluenceProperties.CommentProperty,
                remoteAttachment.comment);
            document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty,
                EcmConfluenceExporter.ItemType.Attachment);
            document.AddPropertyValue(ConfluenceProperties.CreatorProperty,
                remoteAttachment.creator);
            document.AddPropertyValue(ConfluenceProperties.CreatedProperty,
                remoteAttachment.created);
            document.AddPropertyValue(ConfluenceProperties.FileSizeProperty,
                remoteAttachment.fileSize);
            document.AddPropertyValue(ConfluenceProperties.VersionProperty,
                _version);
            document.AddPropertyValue(ConfluenceProperties.VersionProperty,
              _version);
            document.AddPropertyValue(ConfluenceProperties.ModifiedProperty,
             remoteAttachment.created);
            document.AddPropertyValue(ConfluenceProperties.ItemUrlProperty,
                GetItemUrlForAttachment(parent, remoteAttachment, itemType));
            attachments.Add(document);
        }


        private string GetItemUrlForAttachment(Folder parent, RemoteAttachment remoteAttachment, string _itemType)
        {
            var itemUrl = parent.GetPropertyValue(ConfluenceProperties.ItemUrlProperty);

            if (itemUrl != null)
            {
                if (!itemUrl.ToString().Contains(_service.BaseUrl))
                {
                    itemUrl = _service.BaseUrl + itemUrl;
                }
                itemUrl = itemUrl + "/" + ConfluenceUtils.GetValidSPSFileName(remoteAttachment.fileName);
            }
            else
            {

                itemUrl = string.Format("{0}/{1}/{4} Attachments/{2}/{3}",
                    _service.BaseUrl,
                    parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty),
                    parent.Name,
                    ConfluenceUtils.GetValidSPSFileName(remoteAttachment.fileName), _itemType);
            }

            return itemUrl.ToString();
        }


        /// <summary>
        /// Builds one DataItem per comment, plus the macro-image folder if any comment needs one.
        /// The parent's ItemType property is unboxed directly, so the parent must carry it; the
        /// cast is outside the per-comment try. Stripping " Comments" from the parent name gives
        /// the branch key: "Wiki Pages Comments" becomes "Wiki Pages", and "Blog Pages Comments"
        /// becomes "Blog Pages".
        /// </summary>
        IEnumerable<Item> CreateComment(Folder parent, RemoteComment[] commentsList, long pageId, string pageName = null, Folder wikiPagesFolder = null, List<String> pageIdAndFileName = null)
        {
            Folder updatedWikiPagesFolder = null;
            List<Item> commentsContainer = new List<Item>();


            ItemType itemType = (ItemType)parent.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);

            var parentFolder = parent.Name.Replace(" Comments", string.Empty).Trim();

            if (commentsList != null && commentsList.Length > 0)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Adding {0}", parent.Name);

                foreach (var comment in commentsList)
                {
                    try
                    {
                        string parentComment = null;
                        // For wiki comments, the parent comment's Uid is looked up among the
                        // comments already built in this call by matching IdProperty; parentId 0
                        // marks a top-level comment. A parent must therefore come before its
                        // replies in commentsList. If it does not, the lookup yields null, .Uid
                        // throws, and the reply is logged and skipped.
                        if (parentFolder.Equals("Wiki Pages"))
                            parentComment = comment.parentId == 0 ? null : (commentsContainer.Find(item => string.Compare(item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString(), comment.parentId.ToString()) == 0) as DataItem).Uid;

                        DataItem commentitem = new DataItem(parent,
                            comment.title,
                            comment.url,
                            ConfluencePropertySets.CommentPropertySet,
                            null, parentComment);

                        // The space key must be present on the parent folder; if it is missing,
                        // ToString throws and this comment is skipped.
                        var spaceKey = parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();

                        System.Text.StringBuilder commentBodyHtml = new System.Text.StringBuilder();

                        try
                        {
                            // The rendered body is tried first. If rendering throws, the raw
                            // content is decoded instead and a warning goes to both the log and
                            // the execution report, so the comment is still exported.
                            ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(RenderContentClean(spaceKey, pageId, comment.content), commentBodyHtml);
                        }

                        catch (Exception renderErrorMail)
                        {
                            ConfluenceUtils.GetDecodedHtmlBodyAndFixTagNames(comment.content, commentBodyHtml);
                            Log.WriteLine(LogLevel.Warning, LogName, "Unable to render the content of comment '{0}'", comment.title, renderErrorMail);
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' comment cannot be rendered so its format may not be preserved. See log for detail.", comment.title);
                        }

                        commentitem.AddPropertyValue(ConfluenceProperties.IdProperty, comment.id);
                        commentitem.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, pageId);
                        commentitem.AddPropertyValue(ConfluenceProperties.TitleProperty, comment.title);
                        commentitem.AddPropertyValue(ConfluenceProperties.CreatedProperty, comment.created);
                        commentitem.AddPropertyValue(ConfluenceProperties.CreatorProperty, comment.creator);
                        commentitem.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, EcmConfluenceExporter.ItemType.Comment);
                        commentitem.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, comment.url);
                        commentitem.AddPropertyValue(ConfluenceProperties.ParentCommentIdProperty, comment.parentId);
                        commentitem.AddPropertyValue(ConfluenceProperties.CommentIdProperty, comment.id);

                        if (parentFolder.Equals("Blog Pages"))
                        {
                            // Blog comments get their links resolved and their body reduced to
                            // text by RetriveBodyText. The post title is stored as "pageId;#title"
                            // with "Re:" removed, so page 42 with "Re: Launch" gives "42;#Launch".
                            var pageIdList = ConfluenceUtils.ResolveLinkUrl(parentFolder, commentBodyHtml, spaceKey);
                            ResolveItemIdToItemTitle(pageIdList, commentBodyHtml);

                            var commentBody = ConfluenceUtils.RetriveBodyText(commentBodyHtml);
                            commentitem.AddPropertyValue(ConfluenceProperties.BodyProperty, commentBody);
                            commentitem.AddPropertyValue(ConfluenceProperties.PostTitleProperty, pageId.ToString() + ";#" + comment.title.Replace("Re:", string.Empty).Trim());//to the related post and post post title passed from blogpost to related comment
                        }

                        else
                        {
                            // The folder searched for macro images is the passed wikiPagesFolder
                            // for a WikiPageCommentFolder parent. Otherwise it is the sibling of
                            // parent.Parent named after it without " Comments", found one level
                            // further up.
                            Folder tempwikiPagesFolder = itemType == ItemType.WikiPageCommentFolder ? wikiPagesFolder : parent.Parent.Parent.GetSubfolderByName(parent.Parent.Name.Replace(" Comments", string.Empty));

                            //may need to get macro images from a different location than the alternative location so we are passing WIkiPages Folder
                            if (IsContainingMacro(commentBodyHtml, tempwikiPagesFolder, ref updatedWikiPagesFolder))
                            {
                                // IsContainingMacro sets updatedWikiPagesFolder through ref; its
                                // name is used to resolve macro images, and it is tagged with the
                                // comment's space key.
                                ConfluenceUtils.GetMacroImage(commentBodyHtml, updatedWikiPagesFolder.Name);
                                updatedWikiPagesFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, spaceKey);
                            }
                            // Image and internal-link rewriting runs only for a service major
                            // version of 4 or more, using pageName and pageIdAndFileName.
                            if (_service.MajorVersion >= 4)
                            {
                                ConfluenceUtils.ResolveImageForVersionFourOrMore(commentBodyHtml, pageName, true, spaceKey, pageIdAndFileName);
                                ConfluenceUtils.LinkResolverForInternal(commentBodyHtml, true, pageName); // resolve all links to image defined article and also to article to attachment
                            }

                            // ResolveLinkUrl returns the item ids whose "{#ITEMID:id}"
                            // placeholders are then replaced by titles in the body.
                            var pageIdList = ConfluenceUtils.ResolveLinkUrl(parentFolder, commentBodyHtml, spaceKey);
                            ResolveItemIdToItemTitle(pageIdList, commentBodyHtml);

                            commentitem.AddPropertyValue(ConfluenceProperties.BodyProperty, commentBodyHtml.ToString());
                        }

                        // Added only after every step has succeeded, so later replies can find
                        // this comment as their parent.
                        commentsContainer.Add(commentitem);
                    }
                    catch (Exception ex)
                    {
                        // Any failure drops only this comment; the remaining comments are still
                        // processed.
                        Log.WriteLine(LogLevel.Warning, EcmConfluenceExporter.LogName, "Exception occured while processing the comment '{0}' and comment url : '{1}'", comment.title, comment.url, ex);
                    }
                }
            }

            // The macro-image folder is appended once, after all comments, so the caller receives
            // it together with them.
            if (updatedWikiPagesFolder != null)
                commentsContainer.Add(updatedWikiPagesFolder);



            return commentsContainer.ToArray();
        }


        /// <summary>
        /// Replaces each "{#ITEMID:&lt;id&gt;}" placeholder in the body with a title, so cached id
        /// 555 titled "Release Notes" turns every "{#ITEMID:555}" into "Release Notes". On a cache
        /// miss, a nonzero id is fetched as a page, and a SoapException leads to a retry as a blog
        /// entry. The title found is cached and then substituted. An uncached id of 0 is left as it
        /// is, and non-SOAP exceptions from GetPage propagate to the caller.
        /// </summary>
        private void ResolveItemIdToItemTitle(ICollection<long> pageIdList, System.Text.StringBuilder commentBodyHtml)
        {
            if (pageIdList != null && pageIdList.Count > 0)
            {

                foreach (long pageLink in pageIdList)
                {

                    var pageId = GetFromItemIdToItemTitle(pageLink);
                    if (!string.IsNullOrEmpty(pageId))
                    {
                        commentBodyHtml.Replace("{#ITEMID:" + pageLink + "}", pageId);
                    }
                    else
                    {
                        if (pageLink != 0)
                        {
                            try
                            {
                                var page = GetPage(pageLink);
                                // The fetched title is cached before substitution, so later
                                // comments with the same link skip the service call.
                                AddToItemIdToItemTitle(pageLink, page.title);
                                commentBodyHtml.Replace("{#ITEMID:" + pageLink + "}", page.title);
                            }
                            catch (SoapException)
                            {
                                try
                                {
                                    var page = GetBlogEntry(pageLink);
                                    AddToItemIdToItemTitle(pageLink, page.title);
                                    commentBodyHtml.Replace("{#ITEMID:" + pageLink + "}", page.title);
                                }

                                catch (Exception renderErrorMail)
                                {
                                    // When both lookups fail, the warning is logged and the
                                    // placeholder stays in the body.
                                    Log.WriteLine(LogLevel.Warning, LogName, "Unable to render the content of comment '{0}'", pageId, renderErrorMail);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
