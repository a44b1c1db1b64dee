/*
 * Builds export items from Confluence content. Macro, emoticon, Lucidchart and Word-document
 * images become attachment documents under folders, and property filters are checked against
 * pages, blog entries and attachments. Task-list blocks are pulled out of page bodies and turned
 * into task data items. The AddItemTo…Folder helpers decide whether a new document or data item is
 * kept, and type and source-URL properties are set only when that add succeeds.
 * GetAndCreateTaskItem rewrites the caller's body StringBuilder in place, removing each block it
 * handled. Attachment folders are passed by ref so repeated calls for one page reuse the same
 * container folder.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using System.Xml.Serialization;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.Xml.Schema;
using RestSharp;
using System.Net.Http;
using System.Web;
using System.Security.Cryptography;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        #region Methods

        /// <summary>
        /// Builds a small HTML block whose heading links to the comment's list item. The page name
        /// has colons stripped and is trimmed before validation, so a comment named "Re: Plan"
        /// under parent "Docs" becomes an href of "{#SITE:URL}/Lists/Docs/" plus the validated "Re
        /// Plan". The "{#SITE:URL}" token is written as literal text and is not resolved here.
        /// </summary>
        private string AddCommentLink(Item comment)
        {
            try
            {
                StringBuilder link = new StringBuilder();
                link.AppendLine("<div style=\"width:100%\" >");
                var pageName = SharepointOnlineNameValidator.GetValidTargetName(comment.Name.Replace(":", string.Empty).Trim());
                var docLibraryName = comment.Parent.Name;
                link.AppendLine(string.Format("<a href=\"{0}/Lists/{1}/{2}\"><h2>Comments</h2></a> \n", "{#SITE:URL}", docLibraryName, pageName));
                link.AppendLine("</div>");
                return link.ToString();
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each emoticon name becomes a PNG document under the macro folder. The source URL is
        /// plain string concatenation onto BaseUrl, so "smile" maps to BaseUrl +
        /// "/images/icons/emoticons/smile.png". A failure on one image is logged and the loop goes
        /// on with the next.
        /// </summary>
        private void CreateEmoticonImageDocument(Folder macroFolder, List<string> emoticonImages)
        {
            foreach (var image in emoticonImages)
            {
                try
                {
                    var url = new Uri(_service.BaseUrl + "/images/icons/emoticons/" + image + ".png").ToString();
                    var document = new Document(macroFolder, image + ".png", url, ConfluencePropertySets.AttachmentPropertySet, null, string.Empty, string.Empty, false, false);

                    // Item type and source URL are set only when the folder accepted the document.
                    // The item URL and parent name below are set on the document object either
                    // way.
                    if (AddItemToMacroFolder(macroFolder, document))
                    {
                        document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.MacroItem);
                        document.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, url);
                    }

                    // The target URL is the folder's Href with its outer slashes trimmed and any
                    // "localhost" swapped for the service host name, followed by the file name.
                    document.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, (macroFolder.Href.Trim('/').Replace("localhost", _service.HostName)) + '/' + image + ".png");
                    document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, macroFolder.Name);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, LogName, string.Format("Failed to create document for the macro image name {0}", image), ex);
                }
            }
        }
        //To Create Document For Lucidchart
        public static void CreateLucidChartImageDocument(Folder attachmentFolder, List<string> chartImages, string version)
        {
            // The chart id comes from the image URL's "lcId" query value, falling back to
            // "attachmentId". With version "3" and "lcId=abc", the document is named
            // "lucid_abc_3.png". If neither value is present, the id is null and the name becomes
            // "lucid__3.png".
            foreach (var image in chartImages)
            {
                try
                {
                    Uri imageUri = new Uri(image);
                    string chartId = HttpUtility.ParseQueryString(imageUri.Query).Get("lcId");
                    if (chartId == null) chartId = HttpUtility.ParseQueryString(imageUri.Query).Get("attachmentId");
                    string imageName = "lucid_" + chartId + "_" + version;
                    // The image string is URL-decoded and parsed again, so the stored source URL
                    // is the decoded form of the query.
                    var url = new Uri(HttpUtility.UrlDecode(image.ToString())).ToString();
                    var document = new Document(attachmentFolder, imageName + ".png", url, ConfluencePropertySets.AttachmentPropertySet, null, string.Empty, string.Empty, false, false);
                    // Unlike the emoticon methods, every property here, including item URL and
                    // parent page id, is set only when the document was added. The parent page id
                    // is copied from the folder's "parentId" property.
                    if (AddItemToChartFolder(attachmentFolder, document))
                    {
                        document.AddPropertyValue(ConfluenceProperties.FileNameProperty, imageName);
                        document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Attachment);
                        document.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, url);
                        document.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, attachmentFolder.Href.Trim('/') + "/" + imageName + ".png");
                        document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, attachmentFolder.Name);
                        document.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, attachmentFolder.GetPropertyValue("parentId"));
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, LogName, string.Format("Failed to create document for the macro image name {0}", image), ex);
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any filter rejects the item, and true otherwise, so the filters
        /// combine with AND. Each filter is compared with the first property that has the same Id.
        /// No filters at all means the item passes.
        /// </summary>
        private bool ApplyFilter(IEnumerable<PropertyValuePair> properties, PropertyValuePair[] filters)
        {
            if (filters != null && filters.Length > 0)
            {
                foreach (var filter in filters)
                {
                    object value = null;
                    foreach (var prop in properties)
                    {
                        if (prop.Property.Id == filter.Property.Id)
                        {
                            value = prop.Value;
                            break;
                        }
                    }

                    // A filter whose property is missing, or whose value is null, is skipped, so
                    // the item passes that filter rather than failing it.
                    if (value != null && !FilterHelpers.FilterItemValuePair(value, filter, this))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool ParentPageIdFilter(PropertyValuePair[] filters, long pageId)
        {
            // Only the first filter in the array is examined. It matches when its condition is
            // Equal or In and any of its values parses as a long equal to pageId. For example,
            // values {"12", "abc"} match page 12. Any other condition returns false.
            object filterValue = filters.FirstOrDefault().Value;
            if (filterValue is FilterValue)
            {
                var setFilterValue = (FilterValue)filterValue;
                if (setFilterValue.Condition == ConditionOperator.Equal || setFilterValue.Condition == ConditionOperator.In)
                {
                    foreach (var value in setFilterValue.Values)
                    {
                        if (long.TryParse(value?.ToString(), out long number) && pageId == number)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private PropertyValuePair SetFilterPropertyValue(Property property, object confluencePage)
        {
            if (confluencePage is RemotePage)
            {
                var pageSummary = (RemotePage)confluencePage;
                var propertyName = property.Id;

                // Labels are fetched on every call, before the switch, whatever property is being
                // asked for.
                var labels = GetLabelsById(pageSummary.id);
                StringBuilder label = new StringBuilder();

                // Each label name is followed by a semicolon. Labels "a" and "b" give "a;b;", and
                // the Trim in the keyWords case removes only whitespace, so the trailing semicolon
                // stays.
                foreach (var lbl in labels)
                {
                    label.Append(lbl.name + ";");
                }

                // Property ids are matched case-sensitively: this branch answers "Id", while the
                // blog branch answers "id". Unknown ids are logged, and the method then falls
                // through to return null.
                switch (propertyName)
                {
                    case "Id":
                        return new PropertyValuePair(property, pageSummary.id);
                    case "title":
                        return new PropertyValuePair(property, pageSummary.title);
                    case "version":
                        return new PropertyValuePair(property, pageSummary.version);
                    case "created":
                        return new PropertyValuePair(property, pageSummary.created);
                    case "createdBy":
                        return new PropertyValuePair(property, pageSummary.creator);
                    case "modified":
                        return new PropertyValuePair(property, pageSummary.modified);
                    case "modifiedBy":
                        return new PropertyValuePair(property, pageSummary.modifier);
                    case "isHomePage":
                        return new PropertyValuePair(property, pageSummary.homePage);
                    case "itemUrl":
                        // The link is rewritten so "localhost" becomes the configured host name
                        // and '+' becomes a space. A path ending "My+Page" therefore turns into
                        // "My Page".
                        return new PropertyValuePair(property, pageSummary.url.Replace("localhost", _hostName).Replace('+', ' '));
                    case "parentId":
                        return new PropertyValuePair(property, pageSummary.parentId);
                    case "spaceKey":
                        // The spaceKey and keyWords cases return pairs keyed by the
                        // ConfluenceProperties properties, not by the property that was passed in.
                        return new PropertyValuePair(ConfluenceProperties.SpaceKeyProperty, pageSummary.space);
                    case "keyWords":
                        return new PropertyValuePair(ConfluenceProperties.KeywordsProperty, label.ToString().Trim());
                    default:
                        Log.WriteLine(LogLevel.Error, LogName, "Failed to add value to filter property. Property ID {0}", propertyName);
                        break;
                }
            }
            else if (confluencePage is RemoteBlogEntry)
            {
                var pageSummary = (RemoteBlogEntry)confluencePage;
                var propertyName = property.Id;

                // Blog entries have no modified or parent fields. Here "created" maps to
                // publishDate and "createdBy" maps to author.
                switch (propertyName)
                {
                    case "id":
                        return new PropertyValuePair(property, pageSummary.id);
                    case "title":
                        return new PropertyValuePair(property, pageSummary.title);
                    case "version":
                        return new PropertyValuePair(property, pageSummary.version);
                    case "created":
                        return new PropertyValuePair(property, pageSummary.publishDate);
                    case "createdBy":
                        return new PropertyValuePair(property, pageSummary.author);
                    case "itemUrl":
                        return new PropertyValuePair(property, pageSummary.url.Replace("localhost", _hostName).Replace('+', ' '));
                    case "spaceKey":
                        return new PropertyValuePair(ConfluenceProperties.SpaceKeyProperty, pageSummary.space);
                    default:
                        Log.WriteLine(LogLevel.Error, LogName, "Failed to add value to filter property. Property ID {0}", propertyName);
                        break;
                }
            }
            // Reached for an unknown property id, or when the object is neither a RemotePage nor a
            // RemoteBlogEntry.
            return null;
        }

        /// <summary>
        /// Attachments carry only creation data, so "modified" and "modifiedBy" reuse the created
        /// date and the creator. Unknown ids are logged and yield null.
        /// </summary>
        private PropertyValuePair SetFilterPropertyValue(Property property, RemoteAttachment remoteattachment)
        {
            var propertyName = property.Id;
            switch (propertyName)
            {
                case "Id":
                    return new PropertyValuePair(property, remoteattachment.id);
                case "title":
                    return new PropertyValuePair(property, remoteattachment.title);
                case "created":
                    return new PropertyValuePair(property, remoteattachment.created);
                case "createdBy":
                    return new PropertyValuePair(property, remoteattachment.creator);
                case "modified":
                    return new PropertyValuePair(property, remoteattachment.created);
                case "modifiedBy":
                    return new PropertyValuePair(property, remoteattachment.creator);
                case "itemUrl":
                    return new PropertyValuePair(property, remoteattachment.url.Replace("localhost", _hostName).Replace('+', ' '));
                default:
                    Log.WriteLine(LogLevel.Error, LogName, "Failed to add value to filter property. Property ID {0}", propertyName);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Parses the page HTML and looks at every img whose src contains "/confluence/image" or
        /// "/images/icons". Each such image becomes a document in the space's macro folder. The
        /// method returns true if at least one image matched. The macroFolder reference is replaced
        /// only when a match is found; otherwise it keeps the value the caller passed in.
        /// </summary>
        private bool IsContainingMacro(StringBuilder pageBodyHtml, Folder parent, ref Folder macroFolder)
        {
            HtmlAgilityPack.HtmlDocument pageBody = new HtmlAgilityPack.HtmlDocument();
            pageBody.LoadHtml(pageBodyHtml.ToString());
            var imageNodes = pageBody.DocumentNode.SelectNodes("//img");

            var isPageContainsMacroNode = false;
            if (imageNodes != null && imageNodes.Count > 0)
            {
                foreach (var node in imageNodes)
                {
                    var imgSrc = node.Attributes["src"];
                    if (imgSrc != null)
                    {
                        if (imgSrc.Value.Contains("/confluence/image") || imgSrc.Value.Contains("/images/icons"))
                        {
                            // The macro folder is looked up again for each matching image, keyed
                            // by the parent's space key.
                            macroFolder = GetOrCreateMacroFolder(parent, (string)parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
                            // The document is named after the last path segment of src. For
                            // example, "/images/icons/emoticons/tick.png" gives "tick.png".
                            var name = imgSrc.Value.Substring(imgSrc.Value.LastIndexOf("/") + 1);
                            // The src is resolved against BaseUrl. An absolute src is kept as it
                            // is. A src that starts with a slash replaces the whole path of
                            // BaseUrl, keeping only its scheme and host.
                            var url = new Uri(new Uri(_service.BaseUrl), imgSrc.Value).ToString();
                            var document = new Document(macroFolder, name, url, ConfluencePropertySets.AttachmentPropertySet, null, string.Empty, string.Empty, false, false);

                            if (AddItemToMacroFolder(macroFolder, document))
                            {
                                document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.MacroItem);
                                document.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, url);
                            }
                            // Here the parent name is the page's folder name, not the macro
                            // folder's name as in the emoticon methods.
                            document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, parent.Name);

                            isPageContainsMacroNode = true;
                        }
                    }
                }
            }
            return isPageContainsMacroNode;
        }

        /// <summary>
        /// Works like CreateEmoticonImageDocument, with two differences. The URL is built with Uri
        /// resolution, so the leading slash drops any path that BaseUrl carries. There is also no
        /// per-image catch, so an exception ends the loop and reaches the caller.
        /// </summary>
        private void CreateMacroImages(IEnumerable<string> macroImages, Folder macroFolder)
        {

            foreach (var image in macroImages)
            {
                var url = new Uri(new Uri(_service.BaseUrl), "/images/icons/emoticons/" + image + ".png").ToString();
                var document = new Document(macroFolder, image + ".png", url, ConfluencePropertySets.AttachmentPropertySet, null, string.Empty, string.Empty, false, false);

                if (AddItemToMacroFolder(macroFolder, document))
                {
                    document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.MacroItem);
                    document.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, url);
                }

                document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, macroFolder.Name);
            }

        }

        //To create document for wordDoc images
        private Talnelio.Common.EcmExporter.Item[] CreateWordeDocImages(IEnumerable<Uri> WordDocImages, Folder parentfolder, RemotePageSummary parent)
        {
            // Every document is returned, whether or not the folder accepted it. Only accepted
            // documents get the file, type, source and size properties.
            var itemList = new List<Talnelio.Common.EcmExporter.Item>();
            foreach (var wordDocImgUri in WordDocImages)
            {
                var url = wordDocImgUri.ToString();
                var extension = Path.GetExtension(url);
                var name = SharepointOnlineNameValidator.GetValidTargetName(Path.GetFileNameWithoutExtension(url));
                // A GUID is looked up per image Uri and placed between the name and the extension,
                // so names stay distinct. For example, ".../chart.png" with GUID G becomes "chart"
                // + G + ".png".
                var id = ConfluenceUtils.GetWordDocImageGuid()[wordDocImgUri];
                var uniqueName = $"{name}{id.ToString()}{extension}";
                var document = new Document(parentfolder, uniqueName, url, ConfluencePropertySets.AttachmentPropertySet, null, string.Empty, string.Empty, false, false);

                if (AddItemToAttachmentfolder(parentfolder, document))
                {
                    document.AddPropertyValue(ConfluenceProperties.FileNameProperty, uniqueName);
                    document.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Attachment);
                    document.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, url);
                    // The file size is recorded as a fixed value of 1, not the actual size.
                    document.AddPropertyValue(ConfluenceProperties.FileSizeProperty, 1);
                }
                // The parent name is set to the image's own validated name, not the folder's name.
                document.AddPropertyValue(ConfluenceProperties.ParentNameProperty, name);
                itemList.Add(document);
            }
            return itemList.ToArray();
        }


        public StringBuilder GetAndCreateTaskItem(StringBuilder bodyContent, Folder parent, List<Talnelio.Common.EcmExporter.Item> items, string pageTitle)
        {
            Folder taskFolder = null;
            Folder checklistFolder = null;
            bool taskFolderCreated = false;
            // The matches are taken once, from a snapshot of the body at loop start. The body
            // edits at the end of each pass use the matched text, not positions, so they do not
            // disturb later matches.
            foreach (Match m in taskList.Matches(bodyContent.ToString()))
            {
                string strTaskFolderName = string.Empty;
                // The folder title is read from seven characters past "title" up to the first
                // "</ac-parameter>". For the text name="title">Sprint</ac-parameter>, this yields
                // "Sprint". With no "title" the name is "Task List". If the bounds check fails,
                // the name stays empty.
                int titleIdx = m.Groups[0].Value.IndexOf("title");
                if (titleIdx < 0)
                    strTaskFolderName = "Task List";
                else
                {
                    int endTitleIdx = m.Groups[0].Value.IndexOf("</ac-parameter>");
                    if (titleIdx != -1 && endTitleIdx != -1)
                    {
                        int titleStart = titleIdx + 7;
                        int titleLength = endTitleIdx - titleIdx - 7;
                        if (titleStart + titleLength < m.Groups[0].Value.Length && m.Groups[0].Value.Length > 0)
                            strTaskFolderName = m.Groups[0].Value.Substring(titleIdx + 7, endTitleIdx - titleIdx - 7);
                    }
                }

                // A block containing a table is read as a task grid, one data item per row. Any
                // other block is read as checklist tasks.
                if (m.Groups[0].Value.Contains("<table"))
                {
                    taskFolder = GetOrCreateTaskFolder((string)parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty), pageTitle+" "+ strTaskFolderName);

                    // A task folder is created only when none exists and the parent is not a file.
                    // It is placed beside the parent page folder and is named after the page title
                    // plus the block title.
                    if (taskFolder == null && (ItemType)parent.GetPropertyValue(ConfluenceProperties.ItemTypeProperty) != ItemType.File)
                    {
                        taskFolder = CreateFolder(parent.Parent, pageTitle +" "+ strTaskFolderName, ItemType.TaskFolder);
                        taskFolder.ExportItems = true;
                    }
                    int tbodyStrtIdx = m.Groups[0].Value.IndexOf("<tbody");
                    int tbodyEndIdx = m.Groups[0].Value.IndexOf("</tbody>");
                    // The offset of 7 skips the "<tbody>" tag, so only the rows inside it are
                    // scanned.
                    string tbodyValue = m.Groups[0].Value.Substring(tbodyStrtIdx + 7, tbodyEndIdx - tbodyStrtIdx - 7);
                    foreach (Match mb in taskRow.Matches(tbodyValue))
                    {
                        List<string> taskItemsList = new List<string>();
                        string data = mb.Groups[0].Value;

                        MatchCollection collctn = taskCol.Matches(data);

                        int cntr = 0;
                        foreach (Match md in collctn)
                        {
                            string individualTask = md.Groups["targetlink"].Value;

                            // Columns 3 and 4 hold epoch milliseconds and are converted to UTC
                            // date strings in the current culture. For example, 86400000 becomes
                            // 1970-01-02 00:00:00. An empty cell is kept as it is.
                            if (cntr == 3 || cntr == 4)
                            {
                                if (!string.IsNullOrEmpty(individualTask.Trim()))
                                {
                                    long value = long.Parse(individualTask);
                                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                    long args = epoch.Ticks;
                                    DateTime fromMillisecond = new DateTime(args + (value * 10000), DateTimeKind.Utc);
                                    individualTask = fromMillisecond.ToString();
                                }
                            }
                            // Every cell passes through DataValueFormate, so single-letter codes
                            // such as "H" or "T" turn into words before they are stored.
                            taskItemsList.Add(DataValueFormate(individualTask));
                            cntr++;
                        }

                        // The row's column 6 is the title and column 5 the assignee. Column 3 is
                        // used for both created and started, and column 1 is the priority.
                        var dataItem = new DataItem(taskFolder, GetValidName(taskItemsList[6], taskFolder, false), Guid.Empty.ToString(), ConfluencePropertySets.TaskPropertySet, null, null);

                        if (AddItemToTaskFolder(taskFolder, dataItem))
                        {
                            dataItem.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Task);
                            dataItem.AddPropertyValue(ConfluenceProperties.TitleProperty, taskItemsList[6]);
                            dataItem.AddPropertyValue(ConfluenceProperties.AssignedToProperty, taskItemsList[5]);
                            dataItem.AddPropertyValue(ConfluenceProperties.CreatedProperty, taskItemsList[3]);
                            dataItem.AddPropertyValue(ConfluenceProperties.PriorityProperty, taskItemsList[1]);
                            // A non-empty column 4 marks the task Completed at 100%, and its date
                            // is stored as the due date. Otherwise the task is "In progress" with
                            // completion 0.2.
                            if (taskItemsList[4] != null && !string.IsNullOrEmpty(taskItemsList[4].Trim()))
                            {
                                dataItem.AddPropertyValue(ConfluenceProperties.StatusProperty, "Completed");
                                dataItem.AddPropertyValue(ConfluenceProperties.CompletedProperty, 1);
                                dataItem.AddPropertyValue(ConfluenceProperties.DueDateProperty, taskItemsList[4]);
                            }
                            else
                            {
                                dataItem.AddPropertyValue(ConfluenceProperties.StatusProperty, "In progress");
                                dataItem.AddPropertyValue(ConfluenceProperties.CompletedProperty, 0.2);
                            }
                            dataItem.AddPropertyValue(ConfluenceProperties.DateStartedProperty, taskItemsList[3]);
                        }
                    }
                    // The grid's folder is stamped with the page's space key and added to items
                    // once per table block.
                    if (taskFolder != null)
                    {
                        taskFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty) as string);
                        items.Add(taskFolder);
                    }
                }
                else
                {
                    var val = m.Groups[0].Value;
                    var tasks = taskItems.Matches(val);
                    if (tasks.Count > 0)
                    {
                        // The checklist folder name joins "Task of" and the page title with no
                        // space between them.
                        taskFolder = GetOrCreateTaskFolder((string)parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty), "Task of" + pageTitle);

                        // taskFolderCreated allows only one "Task of" folder per call to be created for
                        // checklist tasks, however many blocks the page holds.
                        if (taskFolder == null && (ItemType)parent.GetPropertyValue(ConfluenceProperties.ItemTypeProperty) != ItemType.File && !taskFolderCreated)
                        {
                            taskFolder = CreateFolder(parent.Parent, "Task of" + pageTitle, ItemType.TaskFolder);
                            taskFolder.ExportItems = true;
                            taskFolderCreated = true;
                        }
                        // The checklist folder is remembered here and added to items only at the
                        // end, and only if this call created it.
                        checklistFolder = taskFolder;
                        foreach (Match mt in tasks)
                        {
                            string taskBody = null;
                            string status = null;
                            string assignedTo = null;

                            int staIinitIndex = mt.Groups[0].Value.IndexOf("<ac-task-status>");
                            int staEndIndex = mt.Groups[0].Value.IndexOf("</ac-task-status>");
                            int bodyInitIndex = mt.Groups[0].Value.IndexOf("<ac-task-body>");
                            // The task body ends at the first "<ac-link>" when one is present, so
                            // a linked mention is not part of the title. Otherwise it ends at
                            // "</ac-task-body>".
                            int bodyEndIndex = mt.Groups[0].Value.IndexOf("<ac-link>");

                            if (bodyEndIndex == -1)
                                bodyEndIndex = mt.Groups[0].Value.IndexOf("</ac-task-body>");

                            // Match never returns null. When nothing matches, the groups are empty
                            // strings, so neither branch runs and assignedTo stays null.
                            Match riMatcher = RegexForRiUserMatching.Match(mt.ToString());
                            if (riMatcher != null)
                            {
                                // A "username" id is used as it is, while a "userkey" id is
                                // resolved to a user name. A failed lookup is logged and leaves
                                // the task unassigned.
                                if (riMatcher.Groups["userIdType"].Value.Equals("username"))
                                { assignedTo = riMatcher.Groups["id"].Value; }
                                else if (riMatcher.Groups["userIdType"].Value.Equals("userkey"))
                                {
                                    try
                                    {
                                        assignedTo = GetUserByKey(riMatcher.Groups["id"].Value).name;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.Error, LogName, "Failed to get username for userkey: {0}", riMatcher.Groups["id"].Value, ex);
                                    }
                                }
                            }

                            Match dateTimeMatcher = RegexForDateTimeMatching.Match(mt.ToString());
                            DateTime dueDate = default(DateTime);
                            // When no date is found, the empty group fails TryParse. An error is
                            // logged, and dueDate stays default(DateTime), which is 0001-01-01.
                            if (dateTimeMatcher != null && !DateTime.TryParse(dateTimeMatcher.Groups["dateTime"].Value, out dueDate))
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Failed to parse Due Date: '{0}' for Task", dateTimeMatcher.Groups["dateTime"].Value);
                            }

                            try
                            {

                                if (staIinitIndex != -1 && staEndIndex != -1)
                                {
                                    // The status is the text between the status tags. For example,
                                    // "<ac-task-status>complete</ac-task-status>" gives
                                    // "complete".
                                    int statusStart = staIinitIndex + "<ac-task-status>".Length;
                                    int statusLength = staEndIndex - statusStart;
                                    if (statusStart + statusLength < mt.Groups[0].Value.Length && mt.Groups[0].Value.Length > 0)
                                        status = mt.Groups[0].Value.Substring(statusStart, statusLength);
                                }
                                if (bodyInitIndex != -1 && bodyEndIndex != -1)
                                {
                                    int bodyStart = bodyInitIndex + "<ac-task-body>".Length;
                                    int bodyLength = bodyEndIndex - bodyStart;
                                    if (bodyStart + bodyLength < mt.Groups[0].Value.Length && mt.Groups[0].Value.Length > 0 && bodyLength != -1)
                                        taskBody = mt.Groups[0].Value.Substring(bodyStart, bodyLength);
                                }

                                // A task whose body is missing or empty produces no data item.
                                if (!string.IsNullOrEmpty(taskBody))
                                {
                                    // Markup and &nbsp; are stripped to give a plain title. For
                                    // example, <p>Ship <b>it</b></p> becomes "Ship it".
                                    string taxTitle = System.Text.RegularExpressions.Regex.Replace(taskBody, @"(<.+?>|&nbsp;)", "").Trim();
                                    var cDataItem = new DataItem(taskFolder, GetValidName(taxTitle, taskFolder, false), Guid.Empty.ToString(), ConfluencePropertySets.TaskPropertySet, null, null);
                                    if (AddItemToTaskFolder(taskFolder, cDataItem))
                                    {
                                        cDataItem.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Task);
                                        cDataItem.AddPropertyValue(ConfluenceProperties.TitleProperty, taxTitle);
                                        cDataItem.AddPropertyValue(ConfluenceProperties.AssignedToProperty, assignedTo);
                                        cDataItem.AddPropertyValue(ConfluenceProperties.DueDateProperty, dueDate);
                                        cDataItem.AddPropertyValue(ConfluenceProperties.StatusProperty, status);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Failed to extract task from   : {0} page \n {1}", pageTitle, ex);
                            }
                        }
                    }
                }
                // Every occurrence of the handled block is removed from the body. The caller's
                // StringBuilder is then refilled in place, so the caller's reference sees the
                // cleaned text.
                var updatedStr = bodyContent.ToString().Replace(m.Groups[0].Value, string.Empty);
                bodyContent.Remove(0, bodyContent.Length);
                bodyContent.Append(updatedStr);
            }
            // Both conditions must hold. A checklist folder that already existed before this call
            // is not added to items again.
            if (checklistFolder != null & taskFolderCreated)
            {
                checklistFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty) as string);
                items.Add(checklistFolder);
            }
            return bodyContent;
        }

        /// <summary>
        /// Maps single-letter codes to words, with case-sensitive matching. "H" becomes "High" and
        /// "T" becomes "True", while "h" or any longer value is returned unchanged.
        /// </summary>
        private string DataValueFormate(string dataValue)
        {
            switch (dataValue)
            {
                case "H": return "High";
                case "M": return "Medium";
                case "L": return "Low";
                case "F": return "False";
                case "T": return "True";
                default: return dataValue;
            }
        }

        private void GetOrCreateGetAttachmentFolder(Folder parent, string pageTitle, long pageId, ref Folder attachmentFolder)
        {
            // The container folder, named "<page folder> Attachments", is resolved only when the
            // caller has none yet. A sibling of that name is reused before a new one is created.
            if (attachmentFolder == null)
            {
                if (parent.Parent != null)
                    attachmentFolder = parent.Parent.GetSubfolderByName((parent.Name + " Attachments"));

                if (attachmentFolder == null)
                {
                    // A new container is not exported itself, and its item URL is built as
                    // BaseUrl/spaceKey/"<page folder> Attachments". When the page folder has no
                    // parent, the space key is also copied onto the container.
                    attachmentFolder = CreateFolder(parent.Parent, parent.Name + " Attachments", ItemType.Folder);
                    var spaceKey = parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty);
                    attachmentFolder.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, string.Format("{0}/{1}/{2} Attachments", _service.BaseUrl, spaceKey, parent.Name));
                    attachmentFolder.ExportItems = false;
                    if (parent.Parent == null)
                        attachmentFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
                }
            }

            var name = SharepointOnlineNameValidator.GetValidTargetName(pageTitle);

            // Each page gets one subfolder, named by the validated page title. If that subfolder
            // already exists, nothing else is changed.
            if (attachmentFolder.GetSubfolderByName(name) != null)
            {
                return;
            }

            // The new subfolder stores the page id. Its item URL appends the raw page title, not
            // the validated name, to the container's URL. The subfolder is not returned; callers
            // look it up by name.
            var attFolder = (Item)CreateFolder(attachmentFolder, name, ItemType.AttachmentFolder);
            attFolder.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, pageId);
            attFolder.AddPropertyValue(ConfluenceProperties.ItemUrlProperty, string.Format("{0}/{1}", attachmentFolder.GetPropertyValue(ConfluenceProperties.ItemUrlProperty), pageTitle));
        }
        #endregion
    }
}
