/*
 * Supplies the child items of a Confluence folder to the exporter and builds email documents from
 * the Confluence database. GetFolderItems reads the folder's item type and picks a branch: it
 * fetches pages, blog posts, attachments, comments or emails remotely, or it passes on child items
 * already attached to the folder. During a partial migration it first narrows the work to what the
 * re-export list names, and it adds descendant folders to childFoldersToExport, which later
 * filters use. Emails are loaded by GetEmailItemsFromDataBase and kept in Emails;
 * SaveEmailOnFolder later writes one of them to disk as an .eml with its attachments.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using RestSharp;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter.Mapping;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Returns the items to export under parent, and marks comment, task, calendar and macro
        /// folders (and for attachment folders the owning page folder) as Exported once their items
        /// are taken. numberOfItems and useORcondtion are not read here; filters is passed on to
        /// the create helpers.
        /// </summary>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems)
        {
            if (parent == null)
            {
                return new Item[0];
            }

            var itemType = (ItemType)parent.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);

            // The re-export state is read and childFoldersToExport is extended under
            // lockCurrentlyReExportingFolder, so concurrent calls do not interleave these updates.
            if (IsPartialMigration)
            {
                lock (lockCurrentlyReExportingFolder)
                {
                    if (_itemsToReExport.FailedItemCount <= 0)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "No failed items found to re-export.");
                        return new Item[0];
                    }

                    // A folder counts as a page to re-export when any entry in the re-export list
                    // has the same name; the match is by name only, not by path.
                    var itemIsPage = _itemsToReExport.FoldersToRexport.Any(x => x.Name.Equals(parent.Name));

                    // Folders that are neither listed pages nor one of these container types hold
                    // nothing to re-export, so they yield an empty array here.
                    if (!itemIsPage && itemType != ItemType.TaskFolder && itemType != ItemType.MacroItemFolder &&
                        itemType != ItemType.CalendarFolder &&
                        itemType != ItemType.AttachmentFolder && itemType != ItemType.BlogPageCommentFolder &&
                        itemType != ItemType.WikiPageCommentFolder)
                    {
                        return new Item[0];
                    }

                    if (itemIsPage)
                    {
                        var currentlyReExportingFolder =
                            _itemsToReExport.FoldersToRexport.Where(x => x.Name.Equals(parent.Name)).FirstOrDefault();

                        // The lookup cannot return null here, because itemIsPage just found an
                        // entry by the same name. When only part of the page is re-exported,
                        // whole-export descendants are queued: for page path "S/Home", entries
                        // such as "S/Home/Child" and "S/Home Attachments/x" are added.
                        if (!currentlyReExportingFolder.ExportWhole)
                        {
                            childFoldersToExport.AddRange(_itemsToReExport.FoldersToRexport.Where(x =>
                                (x.Path.Contains(currentlyReExportingFolder.Path + "/") ||
                                x.Path.Contains(currentlyReExportingFolder.Path + " Attachments/")) && x.ExportWhole).ToList());
                        }
                    }
                }
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Retrieving items of folder '{0}' Handle: {1}", parent.Name, parent.Href);

            // A space folder has no items of its own, so an empty array is returned even after the
            // partial-migration checks above.
            if (itemType == ItemType.Space)
            {
                return new Item[0];
            }

            var resultItems = new List<Item>();
            var spaceKey = parent.GetPropertyValue("spaceKey");

            //Handle email
            if (itemType == ItemType.MailFolder && _customOptions.ExportEmails)
            {
                try
                {
                    if (_customOptions != null && !_customOptions.ExportEmails)
                    {
                        return null;
                    }
                    var emailDocument = GetEmailItemsFromDataBase(parent, spaceKey.ToString()).ToArray();
                    resultItems.AddRange(emailDocument);

                    return resultItems.ToArray();
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed reading emails in space '{0}'", spaceKey.ToString(), ex);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading emails in space '{0}'. See logs for details.", spaceKey.ToString());
                }
            }

            if (itemType == ItemType.WikiPagesFolder)
            {
                // When the configured CSV file exists it replaces spaceIds. Because spaceIds is a
                // field, ids loaded by an earlier call still apply when the file is later absent.
                var pageIdFilePath = ConfigurationManager.AppSettings["ConfluenceIdsCsvFilePath"];
                if (!string.IsNullOrEmpty(pageIdFilePath) && File.Exists(pageIdFilePath))
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Found CSV file to filter items");
                    spaceIds = ReadSpaceKeyAndIdsFromCsvFile(pageIdFilePath);
                }
                if (spaceIds != null && spaceIds.Count > 0)
                {
                    // Only ids listed for this space key are used; a space with no listed ids gets
                    // no pages while the CSV filter is active.
                    var idList = GetIdListOfSpace(spaceKey.ToString());
                    if (idList.Any())
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Applying filter using CSV file");
                        var items = CreateWikiUsingIds(idList, parent, filters);
                        resultItems.AddRange(items);
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "No any wiki page found using csv file.");
                    }
                }
                else
                {
                    Log.WriteLine(LogLevel.Info, LogName, "No any CSV file supplied to filter items. Getting all pages.");
                    var remotePageSummaries = GetPages(spaceKey.ToString());

                    // With a partial re-export, a page is kept when its sanitized title names a
                    // queued child folder, or otherwise when the re-export file list holds that
                    // title plus ".aspx".
                    if (IsPartialMigration && !IsExportWholeFolder(parent))
                    {
                        remotePageSummaries = remotePageSummaries.Where(
                            x => {
                                var validFileName = x.title.GetValidSPSFileName();
                                var folder = childFoldersToExport.FirstOrDefault(y => y.Name.Equals(validFileName));

                                if (folder == null)
                                {
                                    return _itemsToReExport.FilesToReExport.Any(y => y.Name.Equals(validFileName + ".aspx"));
                                }
                                return folder.Name.Equals(validFileName);
                            }).ToArray();
                    }

                    if (remotePageSummaries.Length > 0)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Total number of pages found in '{0}' are {1}", parent.Name, remotePageSummaries.Length);

                        var items = CreateWiki(remotePageSummaries, parent, filters);
                        resultItems.AddRange(items);
                    }
                }
            }
            else if (itemType == ItemType.BlogPagesFolder)
            {
                var remoteBlogEntrySummaries = GetBlogEntries(spaceKey.ToString());

                if (IsPartialMigration && !IsExportWholeFolder(parent))
                {
                    // Same filter as for wiki pages, except that the file list is matched on the
                    // bare sanitized title with no ".aspx" suffix.
                    remoteBlogEntrySummaries = remoteBlogEntrySummaries.Where(x =>
                    {
                        var validFileName = x.title.GetValidSPSFileName();

                        var folder = childFoldersToExport.FirstOrDefault(y => y.Name == validFileName);

                        if (folder == null)
                        {
                            return _itemsToReExport.FilesToReExport.Any(y => y.Name.Equals(validFileName));
                        }
                        return folder.Name.Equals(validFileName);
                    }).ToArray();
                }

                Log.WriteLine(LogLevel.Error, LogName, "Total number of Posts found in '{0}' are {1}", parent.Name, remoteBlogEntrySummaries.Length);

                if (remoteBlogEntrySummaries.Length > 0)
                {
                    var items = CreateBlog(remoteBlogEntrySummaries, parent, filters);
                    resultItems.AddRange(items);
                }
            }
            else if (itemType == ItemType.AttachmentFolder)
            {
                // Children already attached to the folder are carried over when they are .svg
                // documents or link to the Lucidchart or attachment-thumbnail servlets; any other
                // existing child is not returned.
                if (parent?.ChildItems != null)
                {
                    foreach (var child in parent.ChildItems)
                    {
                        if (child is Document)
                        {
                            if ((child as Document).PhysicalPath?.EndsWith(".svg") ?? false)
                            {
                                resultItems.Add(child);
                            }
                        }
                        if (child.Href.Contains("/plugins/servlet/lucidchart/") || child.Href.Contains("plugins/servlet/attachmentThumb"))
                        {
                            resultItems.Add(child);
                        }
                    }
                }

                // The attachment folder stores the id of its owning page, and the attachments are
                // fetched by that id.
                var confluencepageId = (long)parent.GetPropertyValue(ConfluenceProperties.ParentPageIdProperty);
                var remoteAttachments = GetAttachments(confluencepageId);

                    if (remoteAttachments.Length > 0)
                    {
                        var items = CreateAttachmentDocument(parent, remoteAttachments.ToList(), filters);
                        resultItems.AddRange(items);
                    }

                    else
                    {
                        var items = CreateAttachmentDocument(parent, null, filters);
                        resultItems.AddRange(items);
                    }


                // The page folder that owns this attachment folder is marked exported, not the
                // attachment folder itself.
                parent.Parent.Exported = true;
            }
            else if (itemType == ItemType.CommentFolder)
            {
                resultItems.AddRange(parent.ChildItems);
                parent.Exported = true;
            }
            else if (itemType == ItemType.WikiPageCommentFolder)
            {
                resultItems.AddRange(parent.ChildItems);
                parent.Exported = true;
            }
            else if (itemType == ItemType.BlogPageCommentFolder)
            {
                // From major version 5 the blog comments are already child items; older servers
                // need one comment request per blog id recorded for the space key.
                if (_service.MajorVersion >= 5)
                    resultItems.AddRange(parent.ChildItems);
                else
                {
                    if (_spaceKeyToBlogIds.TryGetValue(parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString(), out List<long> blogIds))
                    {
                        foreach (var blogId in blogIds)
                        {
                            var comments = GetComments(blogId);
                            var items = CreateComment(parent, comments, blogId);
                            resultItems.AddRange(items);
                        }
                    }
                }

                parent.Exported = true;
            }
            else if (itemType == ItemType.MacroItemFolder)
            {
                var items = GetItemFromMacroFolder(parent);
                if (items != null)
                {
                    resultItems.AddRange(items);
                    parent.Exported = true;
                }
            }
            else if (itemType == ItemType.TaskFolder)
            {
                // Below version 5 task items are built from the folder, and the existing child
                // items are still appended afterwards, so both sources end up in the result.
                if (_service.MajorVersion < 5)
                {
                    var items = GetItemFromTaskFolder(parent);
                    if (items != null)
                    {
                        resultItems.AddRange(items);
                        parent.Exported = true;
                    }
                }

                if (parent != null)
                {
                    resultItems.AddRange(parent.ChildItems);
                    parent.Exported = true;
                }
            }
            else if (itemType == ItemType.CalendarFolder)
            {
                if (parent != null)
                {
                    resultItems.AddRange(parent.ChildItems);
                    parent.Exported = true;
                }
            }
            return resultItems.ToArray();
        }


        /// <summary>
        /// Returns true for folders absent from the re-export list, so callers apply no title
        /// filtering to them; listed folders report their own ExportWhole flag.
        /// </summary>
        private bool IsExportWholeFolder(Folder parent)
        {
            var currentlyReExportingFolder =
                            _itemsToReExport.FoldersToRexport.Where(x => x.Name.Equals(parent.Name)).FirstOrDefault();
            if(currentlyReExportingFolder == null)
            {
                return true;
            }
            return currentlyReExportingFolder.ExportWhole;
        }

        /// <summary>
        /// Builds the placeholder document for one email: the sanitized name plus ".eml" and an
        /// href of parent href, "/" and the page id. The .eml file itself is written later by
        /// SaveEmailOnFolder.
        /// </summary>
        private Document CreateEmailItem(Folder parent, ConfluenceEmail mail, string emlFileName)
        {
            var fileName = FileUtil.GetValidFileSystemName(emlFileName + ".eml");
            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Creating email : {0}", mail.PageTitle);
            var emailDocument = new Document(parent, fileName, parent.Href + "/" + mail.PageId.ToString(), ConfluencePropertySets.MailPropertySet, "", "", string.Empty, false, false);
            emailDocument.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.MailItem);
            emailDocument.AddPropertyValue(ConfluenceProperties.IdProperty, mail.PageId);
            emailDocument.AddPropertyValue(ConfluenceProperties.SubjectProperty, mail.PageTitle);
            return emailDocument;
        }

        /// <summary>
        /// Dots are removed and an empty name becomes "Untitled". Counters are then tried until the
        /// name is unused: "Re. Notes" becomes "Re Notes", then "Re Notes 1", "Re Notes 2" once
        /// those are taken. List.Contains compares case-sensitively.
        /// </summary>
        public string GetUnusedName(string name, List<string> usedNames)
        {
            var sourceName = string.IsNullOrEmpty(name) ? "Untitled" : name.Replace(".", string.Empty);
            var postfix = 1;
            var currentName = sourceName;
            while (usedNames.Contains(currentName))
            {
                currentName = sourceName + " " + postfix++;
            }
            return currentName;
        }
        /// <summary>
        /// Emails loaded by GetEmailItemsFromDataBase; each call appends to it and nothing in this
        /// code clears it.
        /// </summary>
        private List<ConfluenceEmail> Emails { get; set; }
        /// <summary>
        /// Writes the mail body to a temporary .eml, loads it into a CDO message through an ADODB
        /// stream, adds attachments, and saves the result to folderLocationToHoldEmails\fileName,
        /// overwriting any existing file. Sender, received time and file size are then recorded on
        /// item, and the saved path is returned.
        /// </summary>
        private string SaveEmailOnFolder(Item item, string folderLocationToHoldEmails, ConfluenceEmail mail, string fileName)
        {
            var tempUserDir = System.IO.Path.GetTempPath();
            var msgAttachmentLocation = "";
            // The temporary file gets a GUID name, so concurrent saves do not collide on the same
            // path.
            var newTempDir = tempUserDir + Guid.NewGuid() + ".eml";
            string emlDir;
            try
            {
                if (System.IO.File.Exists(newTempDir))
                {
                    System.IO.File.Delete(newTempDir);
                }

                System.IO.File.WriteAllText(newTempDir, mail.PageContent);


                var msgObj = new CDO.Message();

                var objStream = new ADODB.Stream();
                // Load the EML file via an ADODB Stream into the CDO.Message
                objStream.Open();
                objStream.LoadFromFile(newTempDir);
                msgObj.DataSource.OpenObject(objStream, "_Stream");
                msgAttachmentLocation = AddAttachmentsToEmailMessage(mail, tempUserDir, msgObj);
                // Writes the message, now with its attachments, back into the bound stream before
                // the stream is saved to disk.
                msgObj.DataSource.Save();


                emlDir = (folderLocationToHoldEmails + "\\" + fileName);
                objStream.SaveToFile(emlDir, ADODB.SaveOptionsEnum.adSaveCreateOverWrite);
                item.AddPropertyValue(ConfluenceProperties.SenderProperty, msgObj.From);
                item.AddPropertyValue(ConfluenceProperties.ReceivedProperty, msgObj.ReceivedTime);
                var fileLength = new System.IO.FileInfo(emlDir);
                item.AddPropertyValue(ConfluenceProperties.FileSizeProperty, fileLength.Length);
                objStream.Flush();
                objStream.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {

                // Cleanup removes the temporary .eml and the per-mail attachment directory. Any
                // error here is swallowed, so a cleanup failure does not hide the result or the
                // original exception.
                try
                {


                    if (newTempDir != "")
                    {
                        if (System.IO.File.Exists(newTempDir))
                        {
                            System.IO.File.Delete(newTempDir);
                        }
                    }
                    // An empty location means the mail had no attachments and no directory was
                    // created.
                    if (msgAttachmentLocation != "")
                    {
                        if (System.IO.Directory.Exists(msgAttachmentLocation))
                        {
                            foreach (string file in System.IO.Directory.GetFiles(msgAttachmentLocation))
                            {
                                System.IO.File.Delete(file);
                            }
                            System.IO.Directory.Delete(msgAttachmentLocation, true);

                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return emlDir;
        }

        /// <summary>
        /// Copies each attachment's stored file into a per-mail temporary directory and attaches it
        /// to msg. Returns that directory, or an empty string when the mail has no attachments.
        /// </summary>
        private string AddAttachmentsToEmailMessage(ConfluenceEmail mail, string tempLocation, CDO.Message msg)
        {
            var attachmentLocation = "";
            if (mail.Attachments.Count > 0)
            {
                attachmentLocation = System.IO.Path.
                    Combine(tempLocation, mail.PageId.ToString());

                // Leftovers from an earlier run for the same page id are removed, so only this
                // mail's files end up in the directory.
                if (System.IO.Directory.Exists(attachmentLocation))
                {
                    //Delete  before inserting
                    System.IO.Directory.Delete(attachmentLocation, true);
                }

                System.IO.Directory.CreateDirectory(attachmentLocation);
                foreach (var mailAtt in mail.Attachments)
                {
                    // Stored attachments are found by searching AttachmentFolderPath recursively
                    // for a directory named after the attachment id; only the first matching
                    // directory and its first file are used, and attachments with no match are
                    // skipped.
                    var dir = System.IO.Directory.GetDirectories
                        (AttachmentFolderPath, mailAtt.AttachmentId.ToString(),
                        SearchOption.AllDirectories);

                    if (dir.Length > 0)
                    {
                        var files = System.IO.Directory.GetFiles(dir[0]);
                        if (files != null)
                        {
                            if (files.Length > 0)
                            {
                                // Only the file-name part of the title is kept, and the full-path
                                // check skips any title that would still resolve outside
                                // attachmentLocation.
                                var attachmentName = System.IO.Path.GetFileName(mailAtt.Title);
                                var filePath = System.IO.Path.GetFullPath(System.IO.Path.
                                    Combine(attachmentLocation, attachmentName));
                                if (!string.Equals(System.IO.Path.GetDirectoryName(filePath),
                                    System.IO.Path.GetFullPath(attachmentLocation), StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                // Copy overwrites, so two attachments of one mail that share a
                                // title each get attached in turn.
                                System.IO.File.Copy(files[0], filePath, true);

                                msg.AddAttachment(filePath, null, null);

                            }
                        }
                    }
                }
            }
            return attachmentLocation;
        }

        /// <summary>
        /// Loads every MAIL content row of the space with its body and attachment metadata, then
        /// returns one email document per row and adds each mail to Emails.
        /// </summary>
        private List<Document> GetEmailItemsFromDataBase(Folder parent,
            string spaceKey)
        {
            var wrapperDocument = new List<Document>();
            // Names are made unique only within this call, so two mails with the same title become
            // "Title" and "Title 1".
            var usedNames = new List<string>();

            try
            {
                var mails = new List<ConfluenceEmail>();
                if (Emails == null)
                {
                    Emails = new List<ConfluenceEmail>();
                }
                using (var con = new SqlConnection(ConnectionString))
                {
                    using (var cmd = new SqlCommand(
                        "select c.TITLE,c.CONTENTID,bc.BODY ,c.SPACEID  from dbo.CONTENT as c " +
                        " right join dbo.BODYCONTENT as bc on c.CONTENTID=bc.CONTENTID  " +
                        " right join dbo.SPACES as sp on sp.SPACEID=c.SPACEID where " +
                        " CONTENTTYPE='MAIL' and sp.SPACEKEY=@spaceKey", con))
                    {
                        // A null space key is sent as an empty string, so the query still runs but
                        // matches no space with a real key.
                        cmd.Parameters.AddWithValue("@spaceKey", spaceKey ?? string.Empty);
                        con.Open();
                        using (var responce = cmd.ExecuteReader())
                        {
                            if (responce.HasRows)
                            {
                                // All mails are read into memory first, so this reader is closed
                                // before the attachment queries run on the same connection, which
                                // allows only one open reader at a time unless multiple active
                                // result sets are enabled.
                                while (responce.Read())
                                {
                                    var mail = new ConfluenceEmail();
                                    mail.PageId = Convert.ToInt32(responce["CONTENTID"]);
                                    mail.PageTitle = responce["TITLE"].ToString();
                                    mail.PageContent = responce["BODY"].ToString();
                                    mails.Add(mail);
                                }
                            }
                        }
                    }
                    foreach (var mail in mails)
                    {
                        using (var attachmentCmd = new SqlCommand("select * from " +
                            " dbo.ATTACHMENTS where PAGEID=@pageId", con))
                        {
                            // Attachments are fetched with one query per mail, keyed on the mail's
                            // content id as PAGEID.
                            attachmentCmd.Parameters.AddWithValue("@pageId", mail.PageId);
                            using (var responce = attachmentCmd.ExecuteReader())
                            {
                                if (responce.HasRows)
                                {
                                    while (responce.Read())
                                    {
                                        var att = new ConfluenceEmailAttachment();
                                        att.AttachmentId = Convert.ToInt32(responce["ATTACHMENTID"]);
                                        att.Title = responce["TITLE"].ToString();
                                        att.ContentType = responce["CONTENTTYPE"].ToString();
                                        mail.Attachments.Add(att);
                                    }
                                }
                            }
                        }
                        var emlFileName = GetUnusedName(mail.PageTitle, usedNames);
                        wrapperDocument.Add(CreateEmailItem(parent, mail, emlFileName));
                        Emails.Add(mail);
                        usedNames.Add(emlFileName);
                    }
                }
                return wrapperDocument;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a new array holding every property set in
        /// ConfluencePropertySets.AllPropertySets.
        /// </summary>
        public PropertySet[] GetPropertiesSets()
        {
            var propertySets = new List<PropertySet>(ConfluencePropertySets.AllPropertySets.Values);
            return propertySets.ToArray();
        }

        /// <summary>
        /// No views are provided; callers receive null, not an empty array.
        /// </summary>
        public EcmView[] GetViews()
        {
            return null;
        }
    }
}
