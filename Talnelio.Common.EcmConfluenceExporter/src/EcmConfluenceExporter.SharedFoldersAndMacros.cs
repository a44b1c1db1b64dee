/*
 * Turns Confluence page markup into exported items and static HTML. Legacy {task} macros become
 * task data items in shared task folders, and blog-posts, pagetree and spaces macros are replaced
 * by link lists fetched through `_service`. Lock-guarded dictionaries map each chart, macro, task
 * or attachment folder to the items collected for it; they are shared across calls, so a folder
 * found once is reused for every later page in the same space. The macro rewriters all follow the
 * same order: wrap the matches as XML with ConvertMacroTagToXml, load them, walk each macro node,
 * then replace that node's OuterXml text in the page StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;
using HtmlAgilityPack;
using RestSharp;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.Extensions;
using Talnelio.Common.EcmConfluenceExporter.Macro;
using Talnelio.Common.EcmConfluenceExporter.Macro.PageTree;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        #region Methods

        #region general methods
        /// <summary>
        /// Pulls each legacy {task} block out of the content, turns its rows into task DataItems in
        /// a folder named pageTitle plus the report name, adds folders that received children to
        /// items, and returns the content with processed blocks removed.
        /// </summary>
        private String GetAndCreateTaskItemForVersion3OrLess(Folder parent, String content, String pageTitle, List<Item> items)
        {
            // Each match has its own try, so a malformed block is logged and left in the content
            // while later blocks are still processed.
            foreach (Match match in taskItemVersion3OrLess.Matches(content))
            {
                ///create a task foldername for the task item as pageTitle + task-reportname
                ///or pageTitle + [Task List] as the default task list name for all the {task} items
                try
                {
                    String taskreportname;
                    // The report name sits between the first ':' and the first '}' of the opening
                    // tag, e.g. "{task:My Tasks}" gives "My Tasks"; IndexOf returns -1 when there
                    // is no colon, so fromdex becomes 0.
                    int fromdex = match.Groups[0].Value.IndexOf(":") + 1;

                    // A bare "{task}" opening tag has no colon and falls back to the shared
                    // default name.
                    if (fromdex < 1)
                    {
                        taskreportname = "Task List";
                    }
                    else
                    {
                        int todex = match.Groups[0].Value.IndexOf("}");

                        // The text between the colon and the closing brace may be a plain name or
                        // a pipe-separated parameter list.
                        String taskTitle = match.Groups[0].Value.Substring(fromdex, todex - fromdex);

                        if (!taskTitle.Contains("="))
                        {
                            taskreportname = taskTitle;
                        }

                        else if (taskTitle.Contains("title="))
                        {
                            int Leftdex = taskTitle.IndexOf("=") + 1;

                            // Trace for "title=Sprint|width=400": Leftdex is 6, the first '|' is
                            // at 11, so Substring(6, 5) gives "Sprint"; without a pipe, everything
                            // after the first '=' is taken.
                            taskreportname = (taskTitle.IndexOf("|") < 1) ? taskTitle.Substring(Leftdex) : taskTitle.Substring(Leftdex, taskTitle.IndexOf("|") - Leftdex);
                        }
                        else
                        {
                            // A parameter list without "title=" keeps its first segment, e.g.
                            // "Backlog|width=400" gives "Backlog"; with no pipe, the default name
                            // is used.
                            taskreportname = taskTitle.Contains("|") ? taskTitle.Substring(0, taskTitle.IndexOf("|")) : "Task List";

                        }
                        //have filtered the situation {task:width='400'}
                        if (taskreportname.Contains("enableLocking=") || taskreportname.Contains("promptOnDelete=") || taskreportname.Contains("sortBy=") || taskreportname.Contains("sortAscending=") || taskreportname.Contains("width="))
                        {
                            taskreportname = "Task List";
                        }
                    }

                    // Only looks up an existing folder by space key and exact name; a folder
                    // becomes findable once AddItemToTaskFolder has registered it.
                    Folder taksFolder = GetOrCreateTaskFolder(parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty) as String,
                        pageTitle + " " + taskreportname);
                    // New task folders are created beside the page under its parent's parent,
                    // unless the parent is itself a task item.
                    if ((taksFolder == null) && ((ItemType)parent.GetPropertyValue(ConfluenceProperties.ItemTypeProperty) != ItemType.Task))
                    {
                        taksFolder = CreateFolder(parent.Parent, pageTitle + " " + taskreportname, ItemType.TaskFolder);
                        taksFolder.ExportItems = true;
                    }

                    //We must put it in between {} if it has not got it. One cannot assign a property hashtable ( key - value pair of a hashtable online solution found )
                    //{task}updateDummy2: 3Hrs, null, null, null {task}   
                    string raw = match.Groups[0].Value.Insert(match.Groups[0].Value.IndexOf('}') + 1, "\n");
                    // Line breaks inserted after the first '}' and before the last '{' split
                    // "{task}row1\nrow2{task}" into the opening tag, the rows, and the closing
                    // tag.
                    string[] tasks = raw.Insert(raw.LastIndexOf('{'), "\n").Split('\n');

                    // Remove the {task} items from PageContent
                    bool taskPresent = false;
                    bool columnExists = false;
                    // Starting at 1 and stopping before the last element skips the opening and
                    // closing tags.
                    for (int i = 1; i < tasks.Length - 1; i++)
                    {
                        if (string.IsNullOrEmpty(tasks[i])) continue;
                        // The first row starting with "||" is treated as the header and is not
                        // exported; once a header is seen, later rows are parsed as pipe-separated
                        // cells.
                        if (!columnExists && tasks[i].Trim().StartsWith("||"))
                        {
                            columnExists = true;
                            continue;
                        }
                        List<String> dataItemValue = new List<String>();
                        //If column is not there, we include it, Because it might be complete
                        if (columnExists)
                        {
                            // A row starts with '|', so cell 0 is empty and the data cells are 1
                            // through 7; a row with fewer than eight cells throws here and the
                            // outer catch logs the whole block.
                            string[] splittedTask = tasks[i].Split('|');

                            //Columns are - Title, AssignedTo, Due date, Created, Priority, Status (clear textbox)
                            //Add additional pipes to value of completed key in Hashtable
                            for (int j = 1; j < 8; j++)
                            {
                                var value = DataValueFormate(splittedTask[j]).Trim();
                                // Cells 4 and 5 hold milliseconds since the Unix epoch, e.g.
                                // "1262304000000" becomes "Jan 1, 2010"; a value that fails to
                                // parse is kept as text.
                                if ((j == 4) || (j == 5))
                                {
                                    if (value.Length > 1 && !String.IsNullOrEmpty(value))
                                    {
                                        try
                                        {
                                            var ticks = long.Parse(value);
                                            var utcStartingTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                            DateTime date = new DateTime(utcStartingTime.Ticks + (ticks * TimeSpan.TicksPerMillisecond), DateTimeKind.Utc);
                                            value = date.ToString("MMM d, yyyy");
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }

                                }
                                dataItemValue.Add(value);

                            }
                            // Cells past the seventh are appended back to the seventh with '|', so
                            // text that contained pipes stays in one value.
                            for (int j = 8; j < splittedTask.Length - 1; j++)
                            {
                                dataItemValue[6] = dataItemValue[6] + "|" + splittedTask[j];
                            }

                            // After reversing, index 0 is cell 7 (title), 1 is cell 6, 2 is cell
                            // 5, 3 is cell 4, and 5 is cell 2; indexes 4 and 6 are not stored.
                            dataItemValue.Reverse();
                        }
                        else
                        {
                            // Rows in a block with no header become a title-only task whose other
                            // five values are empty.
                            dataItemValue.AddRange(new[] { tasks[i], "", "", "", "", "" });
                        }

                        // A GUID gives each item a unique id, but AddItemToTaskFolder rejects a
                        // second item with the same name in the same folder, and that item gets no
                        // properties.
                        var dataItem = new DataItem(taksFolder, dataItemValue[0], Guid.NewGuid().ToString(), ConfluencePropertySets.TaskPropertySet, null, null);
                        if (AddItemToTaskFolder(taksFolder, dataItem))
                        {
                            dataItem.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Task);
                            dataItem.AddPropertyValue(ConfluenceProperties.TitleProperty, dataItemValue[0]);
                            dataItem.AddPropertyValue(ConfluenceProperties.AssignedToProperty, dataItemValue[1]);
                            dataItem.AddPropertyValue(ConfluenceProperties.DueDateProperty, dataItemValue[2]);
                            dataItem.AddPropertyValue(ConfluenceProperties.CreatedProperty, dataItemValue[3]);
                            dataItem.AddPropertyValue(ConfluenceProperties.PriorityProperty, dataItemValue[5]);
                            // A non-empty value at index 2, the one also stored as DueDate, marks
                            // the task Completed with 1; otherwise it is In progress with 0.20.
                            if (dataItemValue[2] != null && dataItemValue[2].Length > 0)
                            {
                                dataItem.AddPropertyValue(ConfluenceProperties.StatusProperty, "Completed");
                                dataItem.AddPropertyValue(ConfluenceProperties.CompletedProperty, 1);
                            }
                            else
                            {
                                dataItem.AddPropertyValue(ConfluenceProperties.StatusProperty, "In progress");
                                dataItem.AddPropertyValue(ConfluenceProperties.CompletedProperty, 0.20);
                            }

                            dataItem.AddPropertyValue(ConfluenceProperties.DateStartedProperty, dataItemValue[3]);
                        }
                        // Replacing the whole match is repeated for every row, and only the first
                        // replacement changes the content.
                        content = content.Replace(match.Groups[0].Value, string.Empty);
                        taskPresent = true;
                    }

                    //[Task List ] as a folder,stores all the task items created from {task} items
                    if ((taksFolder != null) && (taksFolder.ChildItems.Count > 0))
                    {
                        taksFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, (parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty) as String)); //set space key using in phase 3
                        items.Add(taksFolder);
                    }

                    //Removing {task} because such cases exist in many Confluence Content
                    if (!taskPresent)
                    {
                        content = content.Replace(match.Groups[0].Value, string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed to create task items of page: {0}", pageTitle, ex);
                }
            }

            // Matches that threw before their Replace stay in the returned content.
            return content;

        }

        /// <summary>
        /// Produces a file-system-safe name of at most 128 characters that is unique within
        /// pageAttachments, and records it there so the next call sees it.
        /// </summary>
        private static string GetValidName(string fileName, ref List<string> pageAttachments)
        {
            string validFileName = FileUtil.GetValidFileSystemName(fileName);
            string tmp;
            validFileName = ConfluenceUtils.GetValidSPSFileName(validFileName, 128, out tmp);
            var extensionIndex = validFileName.LastIndexOf('.');
            string extendedFileName;
            // The counter goes before the extension: "report.pdf" taken gives "report 1.pdf", then
            // "report 2.pdf"; a name whose only dot is at index 0 gets the counter at the end.
            if (extensionIndex > 0)
            {
                var extension = validFileName.Substring(extensionIndex);
                extendedFileName = validFileName.Substring(0, extensionIndex) + " {0}" + extension;
            }
            else
            {
                extendedFileName = validFileName + " {0}";
            }

            var i = 1;

            // The counter keeps rising until the formatted name is not yet in the list.
            while (pageAttachments.Contains(validFileName))
            {
                validFileName = string.Format(extendedFileName, i++);
            }

            pageAttachments.Add(validFileName);
            return validFileName;
        }

        /// <summary>
        /// Keeps the first title recorded for a page id; later calls with the same id do not
        /// overwrite it.
        /// </summary>
        private void AddToItemIdToItemTitle(Int64 pageId, String title)
        {
            lock (_threadLockForItemIdToItemTitle)
            {
                if (!_itemIdToItemTitle.ContainsKey(pageId))
                {
                    _itemIdToItemTitle[pageId] = title;
                }
            }
        }
        /// <summary>
        /// Returns null for an id that was never recorded.
        /// </summary>
        private String GetFromItemIdToItemTitle(Int64 pageId)
        {
            lock (_threadLockForItemIdToItemTitle)
            {
                return _itemIdToItemTitle.ContainsKey(pageId) ? _itemIdToItemTitle[pageId] : null;
            }
        }

        /// <summary>
        /// Registers a chart image under its folder; returns false when an item with the same Name
        /// is already there, so each name is exported once per folder.
        /// </summary>
        private static bool AddItemToChartFolder(Folder parent, Item chartImage)
        {
            lock (_threadLockForChart)
            {
                List<Item> chartImages;
                if (!_chartFolderToItems.ContainsKey(parent))
                {
                    chartImages = new List<Item>();
                    _chartFolderToItems.Add(parent, chartImages);
                }
                else
                {
                    chartImages = _chartFolderToItems[parent];
                }

                // The false result after the block is reached only when the dictionary holds a
                // null list for this folder.
                if (chartImages != null)
                {
                    foreach (Item child in chartImages)
                    {
                        if (child.Name == chartImage.Name)
                            return false;
                    }
                    chartImages.Add(chartImage);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same name-deduplication rule as the chart variant, using the macro map and its own lock.
        /// </summary>
        private bool AddItemToMacroFolder(Folder parent, Item macroImage)
        {
            lock (_threadLockForMacro)
            {
                List<Item> macroImages;
                if (!_macroFolderToItems.ContainsKey(parent))
                {
                    macroImages = new List<Item>();
                    _macroFolderToItems.Add(parent, macroImages);
                }
                else
                {
                    macroImages = _macroFolderToItems[parent];
                }

                if (macroImages != null)
                {
                    foreach (Item child in macroImages)
                    {
                        if (child.Name == macroImage.Name)
                            return false;
                    }
                    macroImages.Add(macroImage);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same name-deduplication rule as the chart and macro variants, but without taking a lock
        /// around `_WordDocFolderToItems`.
        /// </summary>
        private bool AddItemToAttachmentfolder(Folder parent, Item WordDocImage)
        {
            List<Item> wordDocs;
            if (!_WordDocFolderToItems.ContainsKey(parent))
            {
                wordDocs = new List<Item>();
                _WordDocFolderToItems.Add(parent, wordDocs);
            }
            else
            {
                wordDocs = _WordDocFolderToItems[parent];
            }

            if (wordDocs != null)
            {
                foreach (Item child in wordDocs)
                {
                    if (child.Name == WordDocImage.Name)
                        return false;
                }
                wordDocs.Add(WordDocImage);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the stored list itself, so items added later are visible through it; null means
        /// the folder has no entry or no items.
        /// </summary>
        private IEnumerable<Item> GetItemFromChartFolder(Folder parent)
        {
            lock (_threadLockForChart)
            {
                if (_chartFolderToItems.ContainsKey(parent) && _chartFolderToItems[parent].Count > 0)
                {
                    return _chartFolderToItems[parent];
                }
            }
            return null;
        }

        /// <summary>
        /// The first registered chart folder whose space key equals spaceKey is reused for every
        /// page of that space; otherwise a new one is created under parent.
        /// </summary>
        private Folder GetOrCreateChartFolder(Folder parent, string spaceKey)
        {
            lock (_threadLockForChart)
            {
                //Need to create folder
                foreach (Folder chartFolder in _chartFolderToItems.Keys)
                {
                    var spaceKeyOfchartFolder = (string)chartFolder.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty);
                    if (spaceKey == spaceKeyOfchartFolder)
                    {
                        return chartFolder;
                    }
                }
                var chartFolder1 = CreateFolder(parent, "Lucid Chart Images", ItemType.AttachmentFolder);
                chartFolder1.ExportItems = true;
                // An empty list is registered at once so the folder is found by later lookups
                // before any image is added.
                _chartFolderToItems[chartFolder1] = new List<Item>();
                return chartFolder1;
            }
        }

        private IEnumerable<Item> GetItemFromMacroFolder(Folder parent)
        {
            lock (_threadLockForMacro)
            {
                if (_macroFolderToItems.ContainsKey(parent) && _macroFolderToItems[parent].Count > 0 )
                {
                    return _macroFolderToItems[parent];
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetOrCreateChartFolder, but a new folder goes under parent's parent and uses
        /// MarkupImageFolderName.
        /// </summary>
        private Folder GetOrCreateMacroFolder(Folder parent, string spaceKey)
        {
            lock (_threadLockForMacro)
            {
                //Need to create folder
                foreach (Folder macroFolder in _macroFolderToItems.Keys)
                {
                    var spaceKeyOfMacroFolder = (string)macroFolder.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty);
                    if (spaceKey == spaceKeyOfMacroFolder)
                    {
                        return macroFolder;
                    }
                }
                var macroFolder1 = CreateFolder(parent.Parent, MarkupImageFolderName, ItemType.MacroItemFolder);
                macroFolder1.ExportItems = true;
                _macroFolderToItems[macroFolder1] = new List<Item>();
                return macroFolder1;
            }
        }

        /// <summary>
        /// Returns null for a folder that has no entry or no items.
        /// </summary>
        private IEnumerable<Item> GetItemFromTaskFolder(Folder parent)
        {
            lock (_threadLockForTask)
            {
                if (_taskFolderToItems.ContainsKey(parent) && _taskFolderToItems[parent].Count > 0)
                {
                    return _taskFolderToItems[parent];
                }
            }

            return null;
        }

        /// <summary>
        /// Registers the task folder on first use, which is also what makes GetOrCreateTaskFolder
        /// able to find it.
        /// </summary>
        private bool AddItemToTaskFolder(Folder parent, Item taskDataItem)
        {
            lock (_threadLockForTask)
            {
                List<Item> tasks = null;
                if (!_taskFolderToItems.ContainsKey(parent))
                {
                    tasks = new List<Item>();
                    _taskFolderToItems.Add(parent, tasks);
                }
                else
                {
                    tasks = _taskFolderToItems[parent];
                }

                if (tasks != null)
                {
                    foreach (Item child in tasks)
                    {
                        if (child.Name == taskDataItem.Name)
                            return false;
                    }

                    tasks.Add(taskDataItem);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Despite its name this only searches; it returns null when no registered folder matches
        /// both the space key and the name.
        /// </summary>
        private Folder GetOrCreateTaskFolder(String spaceKey, string taskFoldername)
        {
            lock (_threadLockForTask)
            {
                foreach (Folder taskFolder in _taskFolderToItems.Keys)
                {
                    var spaceKeyOftask = (string)taskFolder.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty);
                    // String.Compare here is case-sensitive, so names differing only in case count
                    // as different folders.
                    if ((spaceKey == spaceKeyOftask) && (String.Compare(taskFolder.Name, taskFoldername) == 0))
                    {
                        return taskFolder;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Builds a link tree for page down to depth levels; depth 0 or less gives a single link
        /// without fetching children.
        /// </summary>
        private UrlBase GetChildren(RemotePageSummary page, int depth, string sortParameter)
        {
            RemotePageSummary[] children = null;
            UrlBase compositeUrl = null;
            if (depth > 0)
            {
                children = _service.GetChildren(page.id);
            }
            if (children == null || children.Length == 0)
            {
                //It does not have children. Create single link
                compositeUrl = new SingleUrl(page.title, page.url);
                return compositeUrl;
            }

            //It has children. create composite link and recursively fill it.

            if (sortParameter == "creation")
            {
                // Sorting by date fetches each compared page through GetPage inside the comparer;
                // a missing date counts as today.
                Array.Sort(children, (page1, page2) =>
                {
                    return DateTime.Compare(GetPage(page1.id).created ?? DateTime.Today,
                        GetPage(page2.id).created ?? DateTime.Today);
                });
            }
            else if (sortParameter == "modified")
            {
                Array.Sort(children, (page1, page2) =>
                {
                    return DateTime.Compare(GetPage(page1.id).modified ?? DateTime.Today,
                        GetPage(page2.id).modified ?? DateTime.Today);
                });
            }
            else
            {
                // Default order is by title using culture-sensitive CompareTo.
                Array.Sort(children, (page1, page2) =>
                {
                    return page1.title.CompareTo(page2.title);
                });
            }

            // Trace: with depth 1 the page's children are fetched and each child is called with
            // depth 0, so each child becomes a leaf link.
            depth--;
            compositeUrl = new CompositeUrl(page.title, page.url);
            for (int i = 0; i < children.Length; i++)
            {
                compositeUrl.Add(GetChildren(children[i], depth, sortParameter));
            }

            return compositeUrl;
        }

        /// <summary>
        /// Adds pages to parent recursively: pages without children become single links, pages with
        /// children become nested composite links.
        /// </summary>
        private void CreateTree(RemotePageSummary[] pages, CompositeUrl parent)
        {
            if (pages.Length == 0) return;
            foreach (RemotePageSummary page in pages)
            {
                // Children are fetched once per page; a page that has children but parentId 0 is
                // not added to the tree at all.
                RemotePageSummary[] children = _service.GetChildren(page.id);
                //if it does not have children, we can compose url here

                if (children.Length == 0)
                {
                    //It does not have children. Create single link
                    var url = new SingleUrl(page.title, page.GetItemUrl(_service.BaseUrl));
                    //We need to add single url to composite url
                    //If we do not create tree here, we can add single url to its parent.
                    parent.Add(url);
                }
                //If page has children, We need to create compositeUrl and recursively
                //get (call CreateTree((RemotePageSummary[]) children, (CompositeUrl) compositeUrl) to get tree of url.
                //Here parent should be the page which opened pagetree macro and children should be direct decendants of the parent
                else if (page.parentId != 0)
                {

                    //Create url for the item
                    var url = new CompositeUrl(page.title, page.GetItemUrl(_service.BaseUrl));
                    //We need to add composite url to its parent
                    parent.Add(url);
                    // Recursion continues until a level with no children, with no depth limit.
                    CreateTree(children, url);
                }
            }
        }

        /// <summary>
        /// Collects every match of the macro, each with its enclosing &lt;p&gt;, under one root
        /// element named after the macro, so several matches load as one XML document. Returns an
        /// empty string when nothing matches, which callers use to skip the page. The "structured-"
        /// prefix is used only for server version 5.3 and later.
        /// </summary>
        private string ConvertMacroTagToXml(string pageContent, string macroName)
        {
            string macroText = string.Empty;
            if (_service.MajorVersion > 5 || (_service.MajorVersion == 5 && _service.MinorVersion >= 3))
            {
                macroText = "structured-";
            }

            // Matches the macro in both self-closing and body form, wrapped in <p>; without
            // RegexOptions.Singleline, '.' does not cross line breaks, so only macros written on
            // one line match.
            Regex findBlusPostMacro = new Regex(string.Format(@"<p><ac-{0}macro ac-name=""{1}""(.*?/>|>(?<ParameterNodes>.*?)</ac-{0}macro>)?</p>", macroText, macroName));
            StringBuilder xmlContent = new StringBuilder();
            if (findBlusPostMacro.IsMatch(pageContent))
            {
                xmlContent.AppendFormat("<{0}>", macroName);
                foreach (Match blogpost in findBlusPostMacro.Matches(pageContent))
                {
                    xmlContent.Append(blogpost.Groups[0].Value);
                }

                xmlContent.AppendFormat("</{0}>", macroName);
            }

            return xmlContent.ToString();
        }

        private void SetBlogsLinkUsingBlogMacro(StringBuilder pageContent, string spaceKey)
        {
            // An empty result means the page has no blog-posts macro and is returned unchanged.
            string xmlContent = ConvertMacroTagToXml(pageContent.ToString(), "blog-posts");
            if(string.IsNullOrEmpty(xmlContent))
            {
                return;
            }

            Dictionary<string, RemoteBlogEntrySummary[]> spacekeyToBlogs = new Dictionary<string, RemoteBlogEntrySummary[]>();
            RemoteBlogEntrySummary[] blogEntries = null;
            // The loop below runs i from 0 to numberOfBlogs inclusive, so up to eleven entries are
            // listed.
            const int numberOfBlogs = 10;
            XmlDocument doc = new XmlDocument();
            // With no resolver set, loading does not fetch external entities or DTDs.
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(xmlContent);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get BlogEntries, Failed to load the Xml content", ex);
                return;
            }

            string macroName = string.Empty;
            if (_service.MajorVersion > 5 || (_service.MajorVersion == 5 && _service.MinorVersion >= 3))
            {
                macroName = "structured-";
            }

            // The XPath element name must use the same prefix rule as ConvertMacroTagToXml, or no
            // nodes are found.
            var macroPath = string.Format("//ac-{0}macro", macroName);

            foreach (XmlNode macroNode in doc.SelectNodes(macroPath))
            {
                string spaceKeyOfTheBlog = string.Empty;
                // A macro without a space parameter lists blogs from the page's own space.
                XmlNode space = macroNode.SelectSingleNode("ac-parameter/ri-space");
                if (space != null)
                {
                    spaceKeyOfTheBlog = space.Attributes["ri-space-key"].InnerText;
                }

                spaceKeyOfTheBlog = string.IsNullOrEmpty(spaceKeyOfTheBlog) ? spaceKey : spaceKeyOfTheBlog;



                // Blog lists are cached per space key for this call only, so several macros on one
                // page for the same space cost one fetch.
                spacekeyToBlogs.TryGetValue(spaceKeyOfTheBlog, out blogEntries);
                try
                {
                    if (blogEntries == null)
                    {
                        blogEntries = GetBlogEntries(spaceKeyOfTheBlog);
                        spacekeyToBlogs.Add(spaceKeyOfTheBlog, blogEntries);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed to get BlogEntries, BlogPostMacro links could not be resolved ", ex);
                    continue;
                }

                if (blogEntries == null || blogEntries.Length == 0)
                {
                    continue;
                }
                StringBuilder link = new StringBuilder();
                link.Append("<div style=\"Border: solid #ddd;\">");
                link.Append(@"<h2> Blog Links </h2>");
                link.Append("<ul style=\"list-style-type:square\">");
                for (int i = 0; i <= numberOfBlogs; i++)
                {
                    if (i >= blogEntries.Length)
                    {
                        break;
                    }

                    RemoteBlogEntrySummary blogEntry = blogEntries[i];

                    // '+' in the stored URL is turned back into a space before HTML-encoding the
                    // link.
                    var url = blogEntry.url.Replace("+", " ");
                    link.AppendFormat(@"<li> <a href=""{0}"" style=""font-size: 15px;"">{1}</a></li>", WebUtility.HtmlEncode(url), WebUtility.HtmlEncode(blogEntry.title));

                }

                link.Append("</ul></div>");
                // The replacement only happens where the node's OuterXml text is identical to the
                // page markup; otherwise the macro stays as it is.
                pageContent.Replace(macroNode.OuterXml, link.ToString());

            }
        }

        private void SetPageLinksUsingPageTreeMacro(StringBuilder pageContent, string spaceKey)
        {
            // Replaces each pagetree macro with a nested list of links under its root page, or
            // under a top-level page of the space when no root is given.
            string xmlContent = ConvertMacroTagToXml(pageContent.ToString(), "pagetree");
            if (string.IsNullOrEmpty(xmlContent))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xmlContent);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get PageLinks, Failed to load the Xml content{1} ", xmlContent, ex);
                return;
            }

            string macroName = string.Empty;
            if (_service.MajorVersion > 5 || (_service.MajorVersion == 5 && _service.MinorVersion >= 3))
            {
                macroName = "structured-";
            }

            var macroPath = string.Format("//ac-{0}macro", macroName);

            XmlNodeList macroList = doc.SelectNodes(macroPath);
            // Children are cached by page id for this call, so macros sharing a root fetch its
            // children once.
            Dictionary<long, RemotePageSummary[]> pageIdToRemotePageSummaries = new Dictionary<long, RemotePageSummary[]>();

            foreach (XmlNode macroNode in macroList)
            {
                string spaceKeyOfThePage = string.Empty;
                string pagetitle = string.Empty;
                XmlNode space = macroNode.SelectSingleNode("ac-parameter/ri-space");
                if (space != null)
                {
                    spaceKeyOfThePage = space.Attributes["ri-space-key"].InnerText;
                }
                spaceKeyOfThePage = string.IsNullOrEmpty(spaceKeyOfThePage) ? spaceKey : spaceKeyOfThePage;

                // The root page is named by its title through the macro's ac-link parameter.
                XmlNode page = macroNode.SelectSingleNode("ac-parameter/ac-link/ri-page");
                if (page != null)
                {
                    pagetitle = page.Attributes["ri-content-title"].InnerText;
                }
                try
                {
                    CompositeUrl compositeUrl = null;
                    RemotePageSummary[] childrenPages = null;
                    if (string.IsNullOrEmpty(pagetitle))
                    {
                        var pages = GetPages(spaceKeyOfThePage);
                        RemotePageSummary root = null;
                        foreach (var remotePageSummary in pages)
                        {
                            // Without a named root, the first top-level page whose title and URL
                            // contain no underscore is used as root.
                            if (remotePageSummary.parentId == 0 && !remotePageSummary.title.Contains("_") && !remotePageSummary.url.Contains("_"))
                            {
                                root = remotePageSummary;
                                break;
                            }
                        }

                        pageIdToRemotePageSummaries.TryGetValue(root.id, out childrenPages);
                        if (childrenPages == null)
                        {
                            childrenPages = _service.GetChildren(root.id);
                            pageIdToRemotePageSummaries.Add(root.id, childrenPages);
                        }

                        compositeUrl = new CompositeUrl(root.title, root.GetItemUrl(_service.BaseUrl));
                    }
                    else
                    {
                        // With a named root, the page is resolved by space key and title.
                        var pageToBeSearched = GetPageBySpacekeyAndPageTitle(spaceKeyOfThePage, pagetitle);
                        pageIdToRemotePageSummaries.TryGetValue(pageToBeSearched.id, out childrenPages);
                        if (childrenPages == null)
                        {
                            childrenPages = _service.GetChildren(pageToBeSearched.id);
                            pageIdToRemotePageSummaries.Add(pageToBeSearched.id, childrenPages);
                        }

                        compositeUrl = new CompositeUrl(pageToBeSearched.title, pageToBeSearched.GetItemUrl(_service.BaseUrl));
                    }

                    if (compositeUrl != null && childrenPages != null)
                    {

                        // Fills the composite link from the cached children, fetching each deeper
                        // level again inside CreateTree.
                        CreateTree(childrenPages, compositeUrl);
                        StringBuilder link = new StringBuilder();

                        link.Append("<div style=\"Border: solid #ddd; width:400px;\">");


                        link.Append(@"<h2> PageTree Macro Links </h2>");

                        // Only the root's children are rendered; the root page itself gets no link
                        // in the output.
                        UrlBase[] urls = compositeUrl.Children();

                        link.AppendLine("<ul>");
                        foreach (UrlBase row in urls)
                        {

                            row.Display(link);
                        }
                        link.AppendLine("</ul>");
                        link.AppendLine("</div>");

                        // As with blogs, replacement depends on OuterXml text matching the page
                        // markup exactly.
                        pageContent.Replace(macroNode.OuterXml, link.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed to get PageEntries, PageTreeMacro links could not be resolved ", ex);
                }
            }
        }

        private void SetSpaceLinksUsingSpaceListMacro(StringBuilder pageContent, string spaceKey)
        {
            // Replaces each spaces macro with a table of every space GetSpaces returns; the
            // macro's own parameters are not read.
            string xmlContent = ConvertMacroTagToXml(pageContent.ToString(), "spaces");
            if (string.IsNullOrEmpty(xmlContent))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xmlContent);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get space links, Failed to load the xml content {1} ", xmlContent, ex);
                return;
            }

            string macroName = string.Empty;
            if (_service.MajorVersion > 5 || (_service.MajorVersion == 5 && _service.MinorVersion >= 3))
            {
                macroName = "structured-";
            }

            // Same prefix rule as the other macro rewriters.
            var macroPath = string.Format("//ac-{0}macro", macroName);
            XmlNodeList macroList = doc.SelectNodes(macroPath);
            foreach (XmlNode macroNode in macroList)
            {
                try
                {
                    // Spaces are fetched again for each macro node; nothing is cached here.
                    var spaces = GetSpaces();
                    StringBuilder link = new StringBuilder();

                    link.Append("<table>");
                    link.Append(" <caption style =\"font-weight: bold; font-size: 14px;\" > Space Macro</caption>");
                    link.Append("<tr><th>Name</th><th>Type</th></tr>");

                    foreach (var remoteSpaceSummary in spaces)
                    {

                        link.Append("<tr>");
                        // The name and URL are HTML-encoded before being written into the link
                        // markup.
                        var remoteSpace = string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(remoteSpaceSummary.url),
                            WebUtility.HtmlEncode(remoteSpaceSummary.name));
                        link.AppendFormat("<td>{0}</td><td>{1}</td>", remoteSpace, WebUtility.HtmlEncode(remoteSpaceSummary.type));
                        link.Append("</tr>");
                    }
                    link.Append("</table>");

                    // A failure for one macro is logged and the loop moves on to the next macro
                    // node.
                    pageContent.Replace(macroNode.OuterXml, link.ToString());
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed to get Spaces, SpaceList Macro links could not be created ", ex);
                }
            }
        }
        #endregion

        #endregion
    }
}
