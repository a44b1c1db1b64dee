/*
 * Turns a list of Confluence page ids into export items, and writes the repository's roles, users
 * and groups to an XML security file. CreateWikiUsingIds first makes sure the shared wiki-page
 * property set holds the content properties the chosen target library needs. It then fetches each
 * page, drops pages from other spaces or pages that fail the filters, and wraps the rest in
 * WikiPage objects. Those objects share one attachment, one comment and one macro folder, handed
 * on from page to page and appended after all pages. ExportGlobalAcl draws on GetAllRoles and
 * GetAllSecurityEntities; the latter asks for user details through REST or the older call,
 * depending on the server version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using Newtonsoft.Json;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Attachment = Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2.RemoteAttachment;
using Permission = Talnelio.Common.EcmExporter.Permission;


namespace Talnelio.Common.EcmConfluenceExporter
{
    using System.Net.Http;
    using System.Web;

	public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        private IEnumerable<Item> CreateWikiUsingIds(IEnumerable<string> idList, Folder parent, PropertyValuePair[] filters)
        {
            // The parent folder's space key; a fetched page whose space differs is skipped further
            // down.
            var spaceKey = parent.GetPropertyValue("spaceKey");            
            var checkSpaceWiki = new Dictionary<long, RemotePage>();
            var items = new List<Item>();
            // These folders start null and go to every WikiPage; after each page, any folder the
            // page exposes replaces the local one, so later pages reuse the same folders.
            Folder attachmentFolder = null;
            Folder commentFolder = null;
            Folder macroFolder = null;
            var answersEmoticonList = new List<string>();
            var chartImages = new List<string>();

            // The property set is shared static state and is changed in place, so the lookup and
            // the additions happen under one lock; the Contains checks keep each property from
            // being added twice on repeated calls.
            lock (ConfluencePropertySets.AllPropertySets)
            {
                PropertySet allPropertySet;
                // Falls back to WikiPagePropertySet when no set is stored under the "WikiPage"
                // key; additions then go into that fallback set.
                if (!ConfluencePropertySets.AllPropertySets.TryGetValue(ItemType.WikiPage.ToString(), out allPropertySet))
                {
                    allPropertySet = ConfluencePropertySets.WikiPagePropertySet;
                }

                if (_customOptions.ExportedWikiPageLibraryList == LibraryType.EnterpriseWikiLibrary)
                {
                    if (!allPropertySet.Contains(ConfluenceProperties.PageLayoutProperty))
                    {
                        allPropertySet.AddProperty(ConfluenceProperties.PageLayoutProperty);
                    }
                    if (!allPropertySet.Contains(ConfluenceProperties.PageContentProperty))
                    {
                        allPropertySet.AddProperty(ConfluenceProperties.PageContentProperty);
                    }
                }
                else if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                {
                    // Need to go through page layout to get out the canvas controls.
                    if (!allPropertySet.Contains(ConfluenceProperties.PageLayoutProperty))
                    {
                        allPropertySet.AddProperty(ConfluenceProperties.PageLayoutProperty);
                    }
                    if (!allPropertySet.Contains(ConfluenceProperties.CanvasContent1))
                    {
                        allPropertySet.AddProperty(ConfluenceProperties.CanvasContent1);
                    }
                    if (!allPropertySet.Contains(ConfluenceProperties.PageLayoutProperty))
                    {
                        allPropertySet.AddProperty(ConfluenceProperties.PageLayoutProperty);
                    }
                }
                else
                {
                    // Any library type other than the enterprise and modern ones gets the plain
                    // wiki field property.
                    if (!allPropertySet.Contains(ConfluenceProperties.WikiFieldProperty))
                    {
                        allPropertySet.AddProperty(ConfluenceProperties.WikiFieldProperty);
                    }
                }
            }
            foreach (var id in idList)
            {
                // The parse runs outside the try below, so ids must be numeric; a non-numeric id
                // ends the whole call with a FormatException instead of skipping one page.
                var pageId = long.Parse(id);

                // Stopping ends the loop, but the folders gathered so far are still appended and
                // returned below.
                if (_psi.StopSignaled)
                {
                    break;
                }

                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                // On servers below major version 5, every id is skipped. With no page created, the
                // three folders stay null, so the method returns an empty array.
                if (_confluenceVersion.MajorVersion < 5)
                    continue;

                try
                {
                    var pageData = GetPage(pageId);

                    // A page that cannot be fetched is recorded as an error in the execution
                    // report, logged at info level, and skipped.
                    if (pageData == null)
                    {
                        _executionReport.AddEntry(ExecutionReportEntryType.Error, "Unable to get page of ID: '" + pageId + "' of space: '" + spaceKey + "'");
                        Log.WriteLine(
                             LogLevel.Inf,
                             LogName,
                           "Skipped page with page id '" + pageId + "' of space: '" + spaceKey + "'");
                        continue;
                    }

                    if (pageData.space != spaceKey.ToString()) {
                        continue;
                    }

                    // Get the attachments and comments before filtering, as we will want to change the modified date if these are newer.
                    var comments = _service.GetComments(pageId);
                    // Fetched before filtering so the newest comment or attachment date can raise
                    // the page's modified date that the filter compares.
                    var attachments = _service.GetAttachments(pageId);

                    // default(DateTime) is DateTime.MinValue, not null, so WikiPage receives
                    // MinValue whenever there are no filters or no comments or attachments.
                    DateTime? modifiedDateOveride = default(DateTime);

                    WikiPage page;

                    if (filters != null && filters.Length > 0)
                    {
                        // Each filter property gets this page's value through
                        // SetFilterPropertyValue, and properties yielding null are dropped; an
                        // itemType filter is answered with WikiPage.
                        var listParentPropertyValuePair = filters.Select(itemProperty => SetFilterPropertyValue(itemProperty.Property, pageData)).Where(pair => pair != null).ToList();
                        var typeProperty = filters.FirstOrDefault(x => x.Property.Id == "itemType");
                        if (typeProperty != null)
                            listParentPropertyValuePair.Add(new PropertyValuePair(typeProperty.Property, ItemType.WikiPage));

                        DateTime? commentDate = default(DateTime);
                        DateTime? attachDate = default(DateTime);

                        if (comments.Length > 0)
                        {
                            commentDate = (comments.OrderByDescending(x => x.modified).First()).modified;
                        }

                        if (attachments.Length > 0)
                        {
                            attachDate = (attachments.OrderByDescending(x => x.created).First()).created;
                        }

                        // Comments are date based, attachments are creation date.
                        if (comments.Length > 0 || attachments.Length > 0)
                        {
                            // Example: newest comment modified 10 Mar and newest attachment
                            // created 12 Mar gives 12 Mar. With only comments, the attachment date
                            // stays MinValue, so the comment date wins; on a tie the comment date
                            // is taken.
                            modifiedDateOveride = (attachDate > commentDate) ? attachDate : commentDate;

                            var modifiedDate = listParentPropertyValuePair
                                .Where(x => x.Property.Id.ToLower().ToString() == "modified")
                                .FirstOrDefault();

                            if (modifiedDate != null)
                            {
                                // The page's own modified value is replaced only when older. For
                                // example, a page modified on 1 Mar with the 12 Mar override is
                                // filtered as modified on 12 Mar.
                                var propModDate = Convert.ToDateTime(modifiedDate.Value);

                                if (propModDate < modifiedDateOveride)
                                    listParentPropertyValuePair
                                    .Where(x => x.Property.Id.ToLower().ToString() == "modified")
                                    .First().Value = modifiedDateOveride;
                            }
                        }
                        // A page rejected by ApplyFilter is skipped without any log or report
                        // entry.
                        if (!ApplyFilter(listParentPropertyValuePair, filters))
                            continue;
                    }

                    Log.WriteLine(LogLevel.Inf, LogName, "Creating Wiki page : {0}", pageData.title);
                    _executionReport.AddEntry(ExecutionReportEntryType.Detail, "Creating Wiki Page: {0}", pageData.title);

                    if (_customOptions.ExportVersions == true)
                        _executionReport.AddEntry(ExecutionReportEntryType.Detail, "Processing version ({0}/{1}) of page: {2}", pageData.version, pageData.version, pageData.title);

                    // On the first page, all three folders in this list can still be null.
                    page = new WikiPage(_confluenceVersion, _service, pageData, _customOptions, new List<Folder>() { attachmentFolder, commentFolder, macroFolder }, parent, comments, attachments, modifiedDateOveride);

                    if (page != null && page.AttachmentFolder != null)
                        attachmentFolder = page.AttachmentFolder;
                    if (page != null && page.CommentFolder != null)
                        commentFolder = page.CommentFolder;
                    if (page != null && page.MacroFolder != null)
                        macroFolder = page.MacroFolder;

                    // Runs after the shared folders have been taken from the page.
                    page.SetPageItem();

                    if (page != null && page.EmoticonImages.Count > 0)
                    {
                        // Gather all of the EmoticonImages together
                        foreach (var emo in page.EmoticonImages)
                        {
                            // The Contains check keeps each emoticon name once across all pages;
                            // these names feed the emoticon document built after the loop.
                            if (!answersEmoticonList.Contains(emo))
                                answersEmoticonList.Add(emo);
                        }
                    }

                    if (page != null && page.ChartImages.Count > 0)
                    {
                        // Gather all of the ChartImages together
                        foreach (var chart in page.ChartImages)
                        {
                            if (!chartImages.Contains(chart))
                                chartImages.Add(chart);
                        }
                    }

                    // Entries are grouped by key; within each key, the values (each a sequence)
                    // are grouped by their first element, and each distinct first element is
                    // recorded as a string.
                    var crosspages = page.CrossPageAttachments.GroupBy(x => x.Key).AsEnumerable();
                    var uniqueCrossPageAttachment = new List<string>();
                    foreach(var itemCrossLinks in crosspages)
                    {
                        var groupedPages = itemCrossLinks.Select(x => x.Value).GroupBy(x => x.First());
                        foreach(var pageGroup in groupedPages)
                        {
                            uniqueCrossPageAttachment.Add(pageGroup.Key.ToString());
                        }
                    }
                    // The entries of all keys are stored together under the page id. A
                    // non-numeric Id throws into the catch below.
                    if (uniqueCrossPageAttachment.Count > 0)
                        _itemIdToCrossAttachments.TryAdd(long.Parse(page.GetPropertyValue("Id").ToString()), uniqueCrossPageAttachment);


                    // The page goes in before its tasks, calendars and versions, which follow in
                    // that order.
                    items.Add(page);

                    items.AddRange(page.Tasks);
                    items.AddRange(page.Calendars);
                    items.AddRange(page.Versions);
                }
                catch (Exception ex)
                {
                    // An exception skips only the current page. Because items are added at the end
                    // of the try, a failing page adds nothing, though any folder it already set is
                    // kept.
                    Log.WriteLine(LogLevel.Err, LogName, "Exception occured while processing the and page id : '{0}'", pageId, ex);
                }
            }
          
            // The attachment and comment folders are included only when their export options are
            // on, while the macro folder is always included. The emoticon document is created in
            // the macro folder before it is added.
            if (_confluenceVersion.MajorVersion >= 5)
            {
                if (answersEmoticonList.Count > 0 && macroFolder != null)
                    CreateEmoticonImageDocument(macroFolder, answersEmoticonList);

                if (_customOptions.ExportAttachments == true && attachmentFolder != null)
                    items.Add(attachmentFolder);

                if (_customOptions.ExportComments == true && commentFolder != null)
                    items.Add(commentFolder);

                if (macroFolder != null)
                    items.Add(macroFolder);

                return items.ToArray();
            }

            // Reached only below major version 5, where the loop creates no pages.
            checkSpaceWiki.Clear();
            if (attachmentFolder != null)
                items.Add(attachmentFolder);

            if (commentFolder != null)
                items.Add(commentFolder);

            if (macroFolder != null)
                items.Add(macroFolder);

            return items.ToArray();
        }

        public void ExportGlobalAcl(string filename)
        {
            // FileMode.Create overwrites an existing file of the same name.
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                // Encoding.Unicode writes the XML as UTF-16.
                var xw = new XmlTextWriter(fs, Encoding.Unicode) { Formatting = System.Xml.Formatting.Indented };

                xw.WriteStartDocument();
                xw.WriteStartElement("exportData");
                xw.WriteAttributeString("exportSpec", ExportSpecData);
                {
                    // --- Information about ECM
                    xw.WriteStartElement("ecm");
                    xw.WriteAttributeString("type", Name);
                    // This is the running application's product version, not the Confluence
                    // server's.
                    xw.WriteAttributeString("version", System.Windows.Forms.Application.ProductVersion);
                    xw.WriteEndElement();

                    // --- All permissions available in the ECM repository
                    xw.WriteStartElement("roles");
                    {
                        // Each role and entity writes its own element into the open writer, so the
                        // nesting depends on the start and end calls around these loops.
                        foreach (Role r in GetAllRoles())
                            r.WriteXml(xw);
                    }
                    xw.WriteEndElement();

                    // --- Users and groups in the ECM repository
                    xw.WriteStartElement("entities");
                    {
                        foreach (SecurityEntity e in GetAllSecurityEntities())
                            e.WriteXml(xw);
                    }
                    xw.WriteEndElement(); // entities
                }
                xw.WriteEndElement(); // exportData element
                xw.WriteEndDocument();

                // Closing the writer flushes it while the using block still holds the file stream
                // open.
                xw.Close();
            }
        }

        /// <summary>
        /// Retrieve all entities, i.e. users and groups.
        /// </summary>
        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            var entities = new List<SecurityEntity>();

            // Each name returned here is looked up again to get its display name and email.
            var activeUsers = GetActiveUsers(true);

            foreach (var user in activeUsers)
            {
                // The version check picks the REST lookup or the older one; since it does not
                // depend on the user, every user takes the same path.
                if (_confluenceVersion.IsRestSupported())
                {
                    var currentUser = GetUserByName(user);

                    // The account name serves as the entity id, followed by the name, full name
                    // and email returned by the lookup.
                    var remoteUser = new User(user, currentUser.name, currentUser.fullname, currentUser.email);

                    entities.Add(remoteUser);
                } 
                else {
                    var currentUser = GetUser(user);

                    var remoteUser = new User(user, currentUser.name, currentUser.fullname, currentUser.email);

                    entities.Add(remoteUser);
                }
            }

            foreach (var group in GetGroups())
            {
                // The group name serves as both id and display name, with an empty third value.
                var remoteGroup = new Group(group, group, "");
                entities.Add(remoteGroup);
            }

            return entities;
        }

        /// <summary>
        /// Lists all of the groups in the confluence server.
        /// </summary>
        /// <returns></returns>
        public string[] GetGroups()
        {
            try
            {
                // Any failure is logged at info level and answered with an empty array, so the
                // entity list then holds users only.
                return _service.GetGroups();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Inf, "Confluence API Service", "Failed to retrieve RemoteConfluenceGroups", ex);
                return new string[0];
            }
        }

        /// <summary>
        /// Retrieve all available roles
        /// </summary>
        public IEnumerable<Role> GetAllRoles()
        {
            // Delegates to GetRoles; ExportGlobalAcl writes these under the roles element.
            return GetRoles();
        }

        /// <summary>
        /// The different types for putting an image icon next to the list item type
        /// </summary>
		public enum ItemType
        {
            /// <summary>
            /// Members take values from 0 in the order listed, so inserting one shifts the numbers
            /// of those after it.
            /// </summary>
            Confluence,
            Space,
            WikiPagesFolder,
            BlogPagesFolder,
            BookMarksFolder,
            /// <summary>
            /// Its name string is the key under which CreateWikiUsingIds looks up the wiki-page
            /// property set, so renaming it changes that lookup.
            /// </summary>
            WikiPage,
            BlogPage,
            BookMark,
            Comment,
            Attachment,
            AttachmentFolder,
            CommentFolder,
            WikiPageCommentFolder,
            PersonalSpacesFolder,
            Folder,
            MacroItem,
            MacroItemFolder,
            Task,
            TaskFolder,
            BlogPageCommentFolder,
            MailFolder,
            MailItem,
            Calendar, 
            CalendarEvent, 
            CalendarFolder,
            File
        }

        /// <summary>
        /// Pause and Resume functionality for slides show and  rendition instance
        /// </summary>
        public void PauseAndResumeDelegate() {
            // Invokes the event only when a handler is attached; otherwise it does nothing.
            pauseAndResumeEvent?.Invoke();
        }

        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            // The explicit interface member forwards to SetMRE, so callers holding the interface
            // reach the same reset event.
            SetMRE(mre);
        }

    }
}
