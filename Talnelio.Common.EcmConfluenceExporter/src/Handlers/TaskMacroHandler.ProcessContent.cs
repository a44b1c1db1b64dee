/*
 * Rewrites Confluence task macros in the handler's HTML document and records each task as a
 * TaskMacroItem in the Tasks collection. ProcessContent makes two passes. First, each structured
 * tasklist macro loses its title and width parameters, and its plain-text body, one pipe-separated
 * task per line, is parsed by CreateTaskItem and replaced with an HTML list. Then every task
 * element is read for id, body, due date, assignees and status, and all of them are written as
 * links into the first task-list element. Body conversion and assignee lookup go through Service,
 * so that field must be set first for user names to resolve. Failures are swallowed or logged, and
 * the base processing runs at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Converts task list and task macros into HTML lists and collects their task items.
    /// </summary>
    public class TaskMacroHandler : HandlerBase
    {
        /// <summary>
        /// Source name for the warnings written by the helper methods; CreateTaskItem logs under
        /// its own literal instead.
        /// </summary>
        private const string LogName = "TaskMacroHandler";

        /// <summary>
        /// Used by GetAssignnee and FixUserMacro to look users up by key; when it is unset, those
        /// calls throw inside their own catch blocks, so assignees come back empty and user links
        /// are not converted.
        /// </summary>
        public ConfluenceService Service;

        #region Public Methods

        public override void ProcessContent()
        {
            try
            {
                const string xPath = "//" + ConfluenceConstants.AcStructuredMacroTag +
                                "[@" + ConfluenceConstants.AcName + "=\"tasklist\"]";
                var tasklists = Document.DocumentNode.SelectNodes(xPath);
                var taskListCounter = 0;
                var numOfTasklists = tasklists == null ? 0 : tasklists.Count;
                // Acts as a guarded if: the final break means the body runs at most once, and the
                // counter check only stops it when the list is empty.
                while (tasklists != null)
                {
                    if (taskListCounter > numOfTasklists - 1) break;
                    foreach (var taskList in tasklists)
                    {
                        try
                        {
                            //GetTitle
                            var titleNode = taskList.SelectSingleNode(ConfluenceConstants.AcParameterTag +
                             "[@" + ConfluenceConstants.AcName + "=\"title\"]");
                            // Name and Width live on the one shared collection, so with several
                            // tasklist macros the last one processed wins. A missing title
                            // parameter throws here, and the catch below skips the whole macro,
                            // leaving it unchanged.
                            Tasks.Name = titleNode.InnerHtml;
                            //GetWidth
                            var widthNode = taskList.SelectSingleNode(ConfluenceConstants.AcParameterTag +
                                "[@" + ConfluenceConstants.AcName + "=\"width\"]");
                            if(widthNode != null)
                            {
                                Tasks.Width = widthNode.InnerHtml;
                            }
                            else
                            {
                                Tasks.Width = "100%";
                            }
                            //GetTasksItems
                            var tasksInnerItems = taskList.SelectSingleNode(ConfluenceConstants.AcPlainTextBodyTag);

                            // Splitting on each newline character rather than on the whole
                            // sequence turns a CRLF into an empty entry between lines; those
                            // entries are dropped by the IsNullOrEmpty check below.
                            var lines = tasksInnerItems.InnerHtml.Split(Environment.NewLine.ToCharArray());
                            var taskBodyUpdate = "<div><h3>" + Tasks.Name + "</h3> <ul>";

                            // Starts at index 1, so the first line of the body never becomes a
                            // task.
                            for (var i = 1; i < lines.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(lines[i]))
                                {

                                    var taskItem = CreateTaskItem(lines[i]);
                                    Tasks.Add(taskItem);
                                    if (taskItem.PropertyPairs.Count > 0)
                                    {
                                        // Only the third property pair's value goes into the list
                                        // item; which property that is depends on the order of
                                        // TaskPropertySet and on which earlier values
                                        // CreateTaskItem managed to fill.
                                        taskBodyUpdate = taskBodyUpdate + "<li>" +
                                                         taskItem.PropertyPairs[2].Value?.ToString() +
                                                         "</li>";
                                    }
                                }
                            }
                            taskBodyUpdate += "</ul></div>";

                            //Removing Title From Body
                            titleNode.ParentNode.ReplaceChild(HtmlNode.CreateNode(String.Empty), titleNode);
                            //Removing Width Parameter
                            if (widthNode != null)
                            {
                                // The width parameter is removed only when present; the title was
                                // replaced unconditionally because reaching this point means it
                                // existed.
                                widthNode.ParentNode.ReplaceChild(HtmlNode.CreateNode(String.Empty), widthNode);
                            }
                            //Inserting New Body Content
                            tasksInnerItems.ParentNode.ReplaceChild(HtmlNode.CreateNode(taskBodyUpdate), tasksInnerItems);
                        }
                        catch
                        {
                        }
                        
                    }

                    break;
                }




                //Extracted Task Item From Task Macro
                var xPathTask = "//" + ConfluenceConstants.AcTaskTag;
                // Selects every task element in the document, whether or not the first pass
                // touched its surroundings.
                var tasks = Document.DocumentNode.SelectNodes(xPathTask);
                var taskCounter = 0;
                var numOfTasks = tasks == null ? 0 : tasks.Count;
                var innertext = string.Empty;


                // Like the first loop, this runs once: after the foreach, taskCounter equals
                // numOfTasks, so the check below breaks on the second pass, after the file name
                // has been recomputed.
                while (tasks != null)                {
                    var title =  ConfluenceUtils.GetValidSPSFileName(Item.Title());
                    // Drops one trailing period before adding the suffix, so "Plan." becomes "Plan
                    // TaskItems" and "Plan" also becomes "Plan TaskItems".
                    var titleFileFormat = title.Substring(title.Length - 1, 1) == "." ? title.Remove(title.Length - 1, 1) + " TaskItems" : title.Insert(title.Length, " TaskItems");
                    var itemhref = Item.Parent.Href;
                    var parentHref = itemhref.Split('/');
                    // Swaps the last path segment of the parent href for that name, so
                    // ".../pages/Home" gives ".../pages/Plan TaskItems"; Replace changes every
                    // occurrence of that segment text, not only the final one.
                    var childItemFileName = Item.Parent.Href.Replace(parentHref[parentHref.Length - 1], titleFileFormat);

                    if (taskCounter > numOfTasks - 1) break;
                    // Opening of the list markup that collects a link for every task and is
                    // written once after the loop.
                    var tempBodyUpdate = "<div> <ul>";
                    foreach (var task in tasks)
                    {
                        // A fresh item per task; it is added to Tasks even if reading fails
                        // partway, holding whatever properties were set before the exception.
                        var taskItem = new TaskMacroItem();
                        try
                        {
                            var taskIdNode = task.SelectNodes(ConfluenceConstants.AcTaskIdTag).FirstOrDefault();
                            if (taskIdNode != null)
                                taskItem.Add(new PropertyValuePair(ConfluenceProperties.IdProperty, taskIdNode.InnerHtml));

                            var taskBodyNode = task.SelectNodes(ConfluenceConstants.AcTaskBodyTag).FirstOrDefault();
                            if (taskBodyNode != null)
                            {
                                // Works on a clone, so removing nested task lists and converting
                                // macros does not alter the document, while due date and assignees
                                // are read from the untouched original.
                                var tempNode = taskBodyNode.Clone();

                                // A path without a leading slash matches only a direct child, so
                                // only the first child task list is removed, keeping its tasks out
                                // of this task's title and body.
                                var tasklistNode = tempNode.SelectSingleNode(ConfluenceConstants.AcTaskList);
                                if (tasklistNode != null)
                                    tempNode.RemoveChild(tasklistNode);

                                // The title is the clone's text, trimmed and with "&nbsp;"
                                // sequences removed; the same text is used as the link label.
                                innertext = tempNode.InnerText.Trim().Replace("&nbsp;", "");
                                
                                tempBodyUpdate = tempBodyUpdate + "<li><a href='" + childItemFileName + "'>" + innertext + "</a></li>";

                                taskItem.Add(new PropertyValuePair(ConfluenceProperties.TitleProperty, innertext));

                                var dueDate = ExtractDueDate(taskBodyNode);
                                // DateTime.MaxValue is ExtractDueDate's sentinel for no date, so
                                // the property is added only when a time element was parsed.
                                if (dueDate != DateTime.MaxValue)
                                    taskItem.Add(new PropertyValuePair(ConfluenceProperties.DueDateProperty, dueDate));

                                var assignedUser = GetAssignnee(taskBodyNode);
                                if (assignedUser != null)
                                    taskItem.Add(new PropertyValuePair(ConfluenceProperties.AssignedToProperty, assignedUser));

                                //If Node text is Html then use the following function
                                SetTimeMacroToHtml(tempNode);
                                //If Node text is User Macro then use the following function
                                SetUserMacroToHtmlLink(tempNode);

                                // Read after both conversions, so the body holds plain paragraphs
                                // and anchors in place of time and user macros.
                                taskItem.Add(new PropertyValuePair(ConfluenceProperties.BodyProperty,tempNode.InnerHtml.Trim()));
                            
                            }

                            // A task without a status element throws here, which skips the status
                            // and Created properties but still keeps the item.
                            var taskmacrostatusNode = task.SelectNodes(ConfluenceConstants.AcTaskStatusTag).FirstOrDefault();
                            taskItem.Add(new PropertyValuePair(ConfluenceProperties.StatusProperty,
                                ResolveTaskStatusFromTaskMacroStatusString(taskmacrostatusNode.InnerHtml)));

                            // Created is copied from the page item, not taken from the task.
                            taskItem.Add(new PropertyValuePair(ConfluenceProperties.CreatedProperty, Item.GetPropertyValue(ConfluenceProperties.CreatedProperty)));
                        }
                        catch
                        {
                        }

                        Tasks.Add(taskItem);
                        taskCounter++;
                    }

                    tempBodyUpdate += "</ul></div>";

                    HtmlNode taskListNode;
                    {
                        var xPathTaskList = "//" + ConfluenceConstants.AcTaskList;
                        // Only the first task-list element in the whole document receives the
                        // list, which holds links for every task found; if there is none, the null
                        // reference ends the loop through the outer catch.
                        taskListNode = Document.DocumentNode.SelectSingleNode(xPathTaskList);
                        //If we dont remove children then it will attach tempBodyUpdate twice 
                        taskListNode.RemoveAllChildren();
                        taskListNode.AppendChild(HtmlNode.CreateNode(tempBodyUpdate));
                    }

                    
                }
            }
            catch (Exception)
            {
                //ignore
            }
            // Called after the try block, so it runs even when task processing failed.
            base.ProcessContent();
        }

        /// <summary>
        /// Returns null when the node has no user elements under link elements; otherwise returns
        /// the account names looked up through Service. On a failed lookup it logs and returns the
        /// names gathered so far, which may be an empty array.
        /// </summary>
        string[] GetAssignnee(HtmlNode assigneeNode)
        {
            var users = new List<string>();
            try
            {
                //1.find all of the user names linked to this task
                var usernodes = assigneeNode.SelectNodes(string.Format(".//{0}/{1}",
                    ConfluenceConstants.AcLinkTag, ConfluenceConstants.RiUserTag));
                // if not exit
                if (usernodes == null)
                    return null;

                foreach (var usernode in usernodes)
                    users.Add(Service.GetUserByKey(usernode.Attributes[ConfluenceConstants.RiUserKey].Value).name);

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to convert user macro to html in task macro", ex);
            }

            return users.ToArray();
        }

        /// <summary>
        /// Returns the earliest datetime attribute among the time elements in the node, or
        /// DateTime.MaxValue when there are none; times on the 5th and the 3rd give the 3rd. A
        /// value that fails to parse logs a warning and returns the earliest date found before it.
        /// </summary>
        DateTime ExtractDueDate(HtmlNode taskNode)
        {
            var maxDate = DateTime.MaxValue;
            try
            {
                var findtimenode = string.Format(".//{0}", "time");
                var timenodes = taskNode.SelectNodes(findtimenode);
                if (timenodes == null)
                    return maxDate;

                if (timenodes != null)
                {
                    foreach (var timenode in timenodes)
                    {
                        var dueDate = DateTime.Parse(timenode.Attributes[ConfluenceConstants.DateTime].Value);
                        if (maxDate >= dueDate)
                        {
                            maxDate = dueDate;
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                Log.WriteLine(LogLevel.Warning, LogName, "Failed to set Time macro to html", ex);
            }

            return maxDate;
        }

        /// <summary>
        /// Replaces each user link, the link element holding a user element, with the anchor built
        /// by FixUserMacro. The query is rerun after every replacement because the earlier node
        /// list no longer matches the tree. Each successful replacement removes one match, and the
        /// counter caps the loop at one more pass than the starting count in case a replacement
        /// leaves a match in place.
        /// </summary>
        private void SetUserMacroToHtmlLink(HtmlNode bodyNode)
        {
            try
            {
                var selxpathuser = string.Format(".//{0}/{1}", ConfluenceConstants.AcLinkTag,ConfluenceConstants.RiUserTag);
                var templist = bodyNode.SelectNodes(selxpathuser);

                if (templist == null)
                    return;
                
                var count = 0;
                var templength = templist.Count;

                while (templist != null)
                {
                    if (count > templength)
                        break;

                    var userNode = bodyNode.SelectSingleNode(selxpathuser);
                    // The user element's parent is the link element, and that whole link is what
                    // gets replaced within its own parent.
                    var tempnode = FixUserMacro(userNode.ParentNode);

                    if (tempnode != null)
                        userNode.ParentNode.ParentNode.ReplaceChild(tempnode, userNode.ParentNode);

                    templist = bodyNode.SelectNodes(selxpathuser);

                    count++;
                }
            }

            catch (Exception)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to retrieve user macro link in task macro");
            }

        }

        /// <summary>
        /// Builds an anchor whose href is the user's full name and whose content is a paragraph "F
        /// - (N)", for full name F and account name N. With no user child it returns an empty
        /// anchor; if the lookup throws, it returns the original link node instead.
        /// </summary>
        HtmlNode FixUserMacro(HtmlNode linkNode)
        {

            var tempNode = HtmlNode.CreateNode("<a></a>");
            try
            {
                var userNode = linkNode.SelectSingleNode(ConfluenceConstants.RiUserTag);

                if (userNode != null)
                {
                    var user = Service.GetUserByKey(userNode.Attributes[ConfluenceConstants.RiUserKey].Value);
                    tempNode.Attributes.Add(ConfluenceConstants.Href, user.fullname);
                    tempNode.InnerHtml = string.Format("<p>{0} - ({1})</p>", user.fullname, user.name);

                }


            }
            catch (Exception)
            {
                return linkNode;
            }

            return tempNode;
        }

        /// <summary>
        /// Uses the same re-query loop as SetUserMacroToHtmlLink, replacing each time element with
        /// the paragraph from FixTimeMacro; any failure logs a warning and leaves the remaining
        /// time elements as they are.
        /// </summary>
        private void SetTimeMacroToHtml(HtmlNode bodyNode)
        {
            try
            {
                var selxpathtime = string.Format(".//{0}", "time");
                var templist = bodyNode.SelectNodes(selxpathtime);

                if (templist != null)
                {
                    var count = 0;
                    var templength = templist.Count;

                    while (templist != null)
                    {
                        if (count > templength)
                            break;

                        var timeNode = bodyNode.SelectSingleNode(selxpathtime);
                        var tempnode = FixTimeMacro(timeNode);

                        if (tempnode != null)
                            timeNode.ParentNode.ReplaceChild(tempnode, timeNode);

                        templist = bodyNode.SelectNodes(selxpathtime);

                        count++;
                    }
                }


            }

            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to set Time macro to html", ex);
            }
        }

        /// <summary>
        /// Wraps the time element's datetime attribute in a paragraph, keeping the raw attribute
        /// string rather than a parsed date; a missing attribute is logged and leaves newNode null.
        /// </summary>
        HtmlNode FixTimeMacro(HtmlNode timeMacroNode)
        {
            string newNode = null;
            try
            {
                newNode = string.Format("<p>{0}</p>", timeMacroNode.Attributes[ConfluenceConstants.DateTime].Value);

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to convert Time macro to html", ex);
            }

            return HtmlNode.CreateNode(newNode);
        }

        /// <summary>
        /// The single collection that both passes add to; it is created with the handler, so
        /// repeated ProcessContent calls keep adding to the same items.
        /// </summary>
        public TaskMacroCollection Tasks { get { return _collection; } }

        #endregion //Public Methods

        #region Private Fields

        private readonly TaskMacroCollection _collection = new TaskMacroCollection();

        #endregion //Private Fields

        #region Private Methods

        /// <summary>
        /// Parses one pipe-separated line, using index 1 for status, 2 for priority, 4 for created
        /// in Unix milliseconds, 6 for assignee and 7 for title, and adds a pair for each
        /// TaskPropertySet property it can fill. Each property has its own try, so a short line or
        /// an unparsable number skips just that property; the item is returned even if it is empty.
        /// </summary>
        private TaskMacroItem CreateTaskItem(string taskItemContent)
        {
            var taskItem = new TaskMacroItem();
            try
            {
                var propSet = taskItemContent.Split('|');
                var properties = ConfluencePropertySets.TaskPropertySet.Properties;
                object val = null;
                foreach (var property in properties)
                {
                    try
                    {

                        switch (property.Id)
                        {
                            case "title":
                                val = propSet[7];
                                break;
                            case "created":
                                if (propSet[4] != null)
                                {
                                    DateTime initalDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                    // Milliseconds since the Unix epoch in UTC; "86400000" gives
                                    // 1970-01-02 00:00 UTC.
                                    val = initalDate.AddMilliseconds(Convert.ToInt64(propSet[4]));
                                }
                                break;
                            case "assignedTo":
                                // Wrapped in an array, matching the string array that GetAssignnee
                                // produces for the same property in the second pass.
                                val = new[] { propSet[6] };
                                break;
                            case "priority":
                                val = propSet[2];
                                break;
                            case "status":
                                val = ResolveTaskStatusFromTaskMacroStatusString(propSet[1]);
                                break;

                            default:
                                // Any other property id logs a warning.
                                Log.WriteLine(LogLevel.Warning, "Task Macro Handler", "Failed to get value for propertyId {0}", property.Id);
                                break;
                        }

                        if (val != null)
                        {
                            taskItem.Add(new PropertyValuePair(property, val));
                        }
                        

                    }
                    catch
                    {
                    }

                }
            }
            catch (Exception)
            {
                
            }

            return taskItem;
        }

        #endregion //Private Methods

        #region Public Methods

        public override string ToString()
        {
            return "Task Macro Handler";
        }

        #endregion

        /// <summary>
        /// Maps Confluence task states to display text, "complete" to "Completed" and "incomplete"
        /// to "In Process"; any other string, including null, is returned unchanged.
        /// </summary>
        public string ResolveTaskStatusFromTaskMacroStatusString(string statusString)
        {
            switch (statusString)
            {
                case "complete":
                    return "Completed";
                case "incomplete":
                    return "In Process";
                default:
                    return statusString;
            }
        }
    }
}
