/*
 * Turns eRoom file, link and mail items into export items (Document or DataItem) under a given
 * parent folder, copying creator, modifier, owner, dates, IDs, URLs, paths and custom fields onto
 * each through SetItemPropertyValue. Each Create method returns null when its export option rules
 * the item out, an empty array when creation fails, and otherwise the created items, each recorded
 * in _itemToERoomItem against the eRoom object it came from. Loops over versions and topic
 * children check _psi.PausedSignaled and call WaitOne, so a pause request blocks the export
 * between items. Failures are logged with any COM error code and added as warnings to the
 * ExecutionReport instead of being thrown. Static helpers release COM objects and map item types
 * to tree icon indexes and display names.
 */
using System;
using eRoom.eRoomAPI;
using System.IO;
using System.ComponentModel;
using System.Web;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Globalization;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmERoomExporter
{
    /// <summary>
    /// Main formula class handling the export of eRoom's objects.
    /// </summary>
    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {

        #region Static Functions & Variables

        /// <summary>
        /// Nullify and collect a COM object.
        /// </summary>
        /// <param name="o">The object to nullify and release.</param>
        public static void NAR(object o)
        {
            // The outer try swallows every exception, so NAR never throws and can be called from
            // cleanup code on any object, including null.
            try
            {
                try
                {
                    // Closable objects are closed first; a failure while closing is ignored so the
                    // COM release below still runs.
                    if (o is IERUClosable)
                        (o as IERUClosable).CloseObject();
                }
                catch { }

                // FinalReleaseComObject drops every reference the runtime wrapper holds at once;
                // the IsComObject test lets null and plain managed objects pass through untouched.
                if (o != null && Marshal.IsComObject(o))
                    Marshal.FinalReleaseComObject(o);

                return;
            }
            catch { }
            finally
            {
                o = null;
            }
        }

        /// <summary>
        /// Use the type of the given item to determine its icon index on the explorer tree.
        /// </summary>
        /// <param name="item">The item to determine the icon index for.</param>
        /// <returns>The icon index of the given item.</returns>
        /// <seealso cref="ERoomExplorer.CreateImageList()"/>
        private static int GetItemIconType(object item)
        {
            // The returned numbers index the explorer tree's image list. Items are tested before
            // facilities and rooms, so an object that is both an item and a room gets its item
            // index.
            if (item is IERUItem)
                switch ((item as IERUItem).Type)
                {
                    // Several types share an index: poll entries and DB entries use 4; topics,
                    // folder pages and agenda summaries use 6; links and shortcuts use 8; both
                    // kinds of versions use 9. Item types not listed fall to 0, the same as
                    // unknown.
                    case ERUItemType.eRUItemUnknown: { return 0; }
                    case ERUItemType.eRUItemPoll: { return 3; }
                    case ERUItemType.eRUItemPollEntry: { return 4; }
                    case ERUItemType.eRUItemDBEntry: { return 4; }
                    case ERUItemType.eRUItemNote: { return 5; }
                    case ERUItemType.eRUItemTopic: { return 6; }
                    case ERUItemType.eRUItemFolderPage: { return 6; }
                    case ERUItemType.eRUItemAgendaSummary: { return 6; }
                    case ERUItemType.eRUItemFile: { return 7; }
                    case ERUItemType.eRUItemLink: { return 8; }
                    case ERUItemType.eRUItemShortcut: { return 8; }
                    case ERUItemType.eRUItemVersions: { return 9; }
                    case ERUItemType.eRUItemIssueVersions: { return 9; }
                    default: { return 0; }
                }

            // Facilities get 1 and rooms 2; any other object, including null, ends at 0.
            if (item is IERUFacility) return 1;
            if (item is IERURoom) return 2;

            return 0;
        }

        /// <summary>
        /// Convert eRUItemType into a friendly string.
        /// </summary>
        /// <param name="item">Item to convert.</param>
        /// <returns>Item's type.</returns>
        private static string GetItemType(object item)
        {
            // Rooms are tested first, so a room is named "Room" even if it also implements
            // IERUItem.
            if (item is IERURoom)
                return "Room";
            else if (item is IERUItem)
            {
                switch ((item as IERUItem).Type)
                {
                    case ERUItemType.eRUItemUnknown: return "Unknown";
                    case ERUItemType.eRUItemFolderPage: return "Folder";
                    case ERUItemType.eRUItemDiscussionBoardPage: return "Discussion Board";
                    case ERUItemType.eRUItemPoll: return "Poll";
                    case ERUItemType.eRUItemNote: return "Note";
                    case ERUItemType.eRUItemVersions: return "Versions";
                    case ERUItemType.eRUItemTopic: return "Topic";
                    case ERUItemType.eRUItemFile: return "File";
                    case ERUItemType.eRUItemLink: return "Link";
                    case ERUItemType.eRUItemComment: return "Comment";
                    // Issue entries share the "Poll Entry" label with poll entries.
                    case ERUItemType.eRUItemPollEntry: case ERUItemType.eRUItemIssueEntry: return "Poll Entry";
                    case ERUItemType.eRUItemInbox: return "Inbox";
                    case ERUItemType.eRUItemMail: return "Mail";
                    case ERUItemType.eRUItemList: return "List";
                    case ERUItemType.eRUItemDBEntry: return "DB Entry";
                    case ERUItemType.eRUItemDB: return "DataBase";
                    // Issues, issue versions and SQL databases break out of the switch and reach
                    // the empty-string return below, the same result as the default case.
                    case ERUItemType.eRUItemIssue: break;
                    case ERUItemType.eRUItemCalendarPage: return "Calendar";
                    case ERUItemType.eRUItemIssueVersions: break;
                    // Enterprise databases, shared value lists and shared values all get the
                    // single label "Enterprise Database".
                    case ERUItemType.eRUItemEnterpriseDB: case ERUItemType.eRUItemSharedValueList: case ERUItemType.eRUItemSharedValue:  return "Enterprise Database";
                    case ERUItemType.eRUItemProcessDB: return "Process DataBase";
                    case ERUItemType.eRUItemSQLDB: break;
                    case ERUItemType.eRUItemRecycleBin: return "RecycleBin";
                    case ERUItemType.eRUItemTemplatesFolder: return "Templates Folder";
                    case ERUItemType.eRUItemProject: return "Project";
                    case ERUItemType.eRUItemTask: return "Task";
                    default: return "";
                }

                return "";
            }

            // Objects that are neither rooms nor items, such as facilities, get an empty string.
            return "";
        }

        #endregion



        #region Complex Items

        /// <summary>
        /// Create eCM Item from eRoom File Items
        /// </summary>
        /// <param name="fileItem">eRoom File Item</param>
        /// <param name="parent">eCM File Item Parent</param>
        /// <returns>eCM Item</returns>
        private Item[] CreateFiles(IERUItem fileItem, Folder parent)
        {
            // Only one of ExportFiles and ExportContainerFiles needs to be on for the file to go
            // further; non-file items always return null.
            if (!(fileItem is IERUFile) || (_customOptions != null && !_customOptions.ExportFiles && !_customOptions.ExportContainerFiles)) return (null);

            #region Attachment & Meta Data Parent Check

            // With only container files enabled, a file is exported only when the target folder is
            // an attachments folder or inbox, or some eRoom ancestor is a container other than a
            // folder page, link or file while the paired type is not a topic.
            if (_customOptions.ExportContainerFiles && !_customOptions.ExportFiles)
            {
                // Check if file is attachment 
                IERUItem parentItem = fileItem.Parent;
                ERUItemType currentType = fileItem.Type;
                // parentType comes from the target export folder and never changes inside the
                // loop, so an "AttachmentsFolder" or "Inbox" parent makes the first pass succeed.
                string parentType = parent.GetPropertyValue(ERoomProperties.ItemTypeProperty).ToString();

                bool attachmentsCheck = false;

                // The first pass pairs the file's direct parent with the file's own type; after
                // each step up, currentType becomes the type of the new ancestor itself.
                do
                {
                    if (_psi.PausedSignaled) WaitOne();
                    
                    // && binds tighter than ||, so the whole container test is a single
                    // alternative to the two folder-type names.
                    if (parentType == "AttachmentsFolder" || parentType == "Inbox" || parentItem != null && parentItem is IERUContainer 
                        && !(parentItem is IERUFolderPage) && !(parentItem is IERULink) && !(parentItem is IERUFile) && currentType != ERUItemType.eRUItemTopic)
                    {
                        attachmentsCheck = true;
                        break;
                    }

                    parentItem = parentItem.Parent;
                    if (parentItem != null) currentType = parentItem.Type;


                } while (parentItem != null);

                // A file with no qualifying ancestor is dropped with null, the same result as a
                // disabled option.
                if (!attachmentsCheck) return null;
            }

            #endregion

            // items gathers the output Documents plus anything SetItemPropertyValueRichText adds;
            // vItems holds the eRoom versions to export and starts with the file itself.
            List<Item> items = new List<Item>();
            List<IERUItem> vItems = new List<IERUItem>();

            vItems.Add(fileItem);

            bool trackVersions = (fileItem as IERUFile).TrackVersions;
            bool bAttachments = true;
            string createdBy = string.Empty;


            // Under an attachments folder, older versions are exported only when
            // ExportAttachmentsVersions is set; elsewhere bAttachments stays true.
            if (parent.GetPropertyValue(ERoomProperties.ItemTypeProperty) != null && string.Compare(parent.GetPropertyValue(ERoomProperties.ItemTypeProperty).ToString(), "AttachmentsFolder") == 0)
            {
                bAttachments = _customOptions.ExportAttachmentsVersions;
            }


            // Only non-current versions are added, because the current one is already in vItems as
            // fileItem.
            if (trackVersions && _customOptions.ExportVersions && bAttachments)
            {
                try
                {
                    foreach (IERUItem version in (IERUCollection)((IERUContainer)(fileItem as IERUFile).VersionPage).Items)
                    {
                        if (_psi.PausedSignaled) WaitOne();

                        if (!version.Version.IsCurrentVersion)
                        {
                            vItems.Add(version);
                        }
                        // The creator of version 1 is kept in createdBy and later written as the
                        // creator of every exported version of a tracked file.
                        if ((version as IERUVersion).VersionNumber == 1)
                        {
                            SecurityEntity firstCreator = GetUser(version.Creator, version.Room);
                            if (firstCreator != null) createdBy = firstCreator.Id;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // hResult stays -1 for non-COM exceptions, which leaves the error code out of
                    // the log text. Versions gathered before the failure stay in vItems and export
                    // continues.
                    int hResult = -1;
                    if (ex is ExternalException) hResult = (ex as ExternalException).ErrorCode;

                    Log.WriteLine(LogLevel.Warning, this, "Failed retrieving file's versions{0}: {1}", hResult != -1 ? " (Error Code: " + hResult + ")" : "", fileItem.Name, ex);
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving file's versions: {0}. See logs for details.", fileItem.Name);
                }
            }

            vItems.Sort(new SortItemsByCreationDate());
            // After this, vItems[0] is the newest entry, whose type is tested below, and the
            // running counter numbers versions from the newest.
            vItems.Reverse(); // latest version first like in eRoom

            // WORKAROUND: determine the file name here, not per version in case of some versions have different names than the latest one. 
            string currentName = parent.GetUnusedName(fileItem.Name);
            // The current file's extension is the reference each version's extension is compared
            // against.
            string extension = fileItem.File.Extension;

            // An issue-versions entry gets " Attachments" added to the shared name.
            if (vItems[0].Type == ERUItemType.eRUItemIssueVersions)
                currentName = currentName + " Attachments";

            // Fallback number for versions that are not IERUVersion; it advances only for versions
            // whose URL was read, since a failed read skips the increment.
            int versionNumber = 1;

            // Topic comments are fetched once and reused; isLastVersion marks the single version
            // that receives them and is cleared at the end of each pass.
            string lastTopicCommentsText = null;
            string lastTopicCommentsHtml = null;
            bool isLastVersion = false;

            foreach (IERUItem version in vItems)
            {
                string path;

                try
                {
                    if (_psi.PausedSignaled) WaitOne();

                    // The principal item's URL becomes the document path; a version whose URL
                    // cannot be read is skipped entirely.
                    path = version.PrincipalItem.URL;
                }
                catch (Exception ex)
                {
                    int hResult = -1;
                    if (ex is ExternalException) hResult = (ex as ExternalException).ErrorCode;

                    Log.WriteLine(LogLevel.Warning, this, "Failed reading file's version{0}: {1}", hResult != -1 ? " (Error Code: " + hResult + ")" : "", version.Name, ex);
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading file's version: {0}. See logs for details.", version.Name);
                    continue;
                }

                string versionNumberString = versionNumber++.ToString();
                // True when either comment option is on; the topic and last-version tests below
                // decide whether comments are actually fetched.
                bool addCommentAsComment = _customOptions != null && (_customOptions.ExportVersionsCommentsAsComments || _customOptions.ExportVersionsCommentsAsMetadata);

                try
                {
                    if (trackVersions && version is IERUVersion)
                    {
                        // For tracked versions the real eRoom number replaces the counter. A
                        // version is the last one when its number equals vItems.Count: with the
                        // current file plus two older versions, Count is 3 and the version
                        // numbered 3 matches. A failed parse leaves 0, which never matches.
                        versionNumberString = (version as IERUVersion).VersionNumber.ToString();
                        int validVersion = 0;
                        Int32.TryParse(versionNumberString, out validVersion);

                        if (addCommentAsComment && fileItem.VersionPage is IERUTopic && validVersion == vItems.Count)
                        {
                            isLastVersion = true;
                            if (String.IsNullOrEmpty(lastTopicCommentsText))
                            {
                                lastTopicCommentsText = eRoomCommentsUtils.GetTopicCommentsText(fileItem.VersionPage as IERUTopic);
                            }
                            if (String.IsNullOrEmpty(lastTopicCommentsHtml))
                            {
                                lastTopicCommentsHtml = eRoomCommentsUtils.GetTopicCommentsHtml(fileItem.VersionPage as IERUTopic);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This failure is only logged; the version keeps the counter number and is
                    // still exported.
                    Log.WriteLine(LogLevel.Warning, this, "Failed reading version comments & number: {0}", version.Name, ex);
                }

                bool addTopicCommentAsComment = _customOptions != null && _customOptions.ExportVersionsCommentsAsComments;
                bool addTopicCommentsMetadata = _customOptions != null && _customOptions.ExportVersionsCommentsAsMetadata;

                Document vItem;

                try
                {
                    string versionName = version.Name;
                    string versionExtension = version.File.Extension;
                    // The Document's own comments field is filled only for the last version and
                    // only with ExportVersionsCommentsAsComments on.
                    string comments = isLastVersion && addTopicCommentAsComment ? lastTopicCommentsText : String.Empty;

                    // This is not supposed to happen but an eRoom customer has issues with this logic
                    if (String.Compare(extension, versionExtension, true) != 0)
                    {
                        // A mismatched extension is only logged and reported as an Advanced entry;
                        // the version is still exported under currentName.
                        Log.WriteLine(LogLevel.Warning, this, "Version {0} of item '{1}' (eRoom Id: '{2}') has a different extension than the latest version", versionNumberString, currentName, fileItem.ID);
                        this.ExecutionReport.AddEntry(ExecutionReportEntryType.Advanced, "Version '{0}' of item '{1}' (eRoom Id: '{2}') has a different extension than the latest version. Version name: '{3}'", versionNumberString, currentName, fileItem.ID, versionName);
                    }

                    // A facility-specific property set takes priority, with the default file set
                    // as fallback.
                    PropertySet filePropertySet = GetPropertySetByFacility(fileItem.Room.Facility.URLName, ItemType.File) ?? ERoomPropertySets.FilePropertySet;
                    // Every version shares currentName and is told apart by versionNumberString.
                    vItem = new Document(parent, currentName, path, filePropertySet, null, versionNumberString, comments, false, false);

                    try
                    {
                        // The size comes from the server-side file on disk; any failure, such as a
                        // missing file, is ignored and leaves the size unset.
                        IERUFile traits = version.File;
                        if (traits != null)
                        {
                            FileInfo fileInfo = new FileInfo(traits.ServerFilePath);
                            vItem.Size = fileInfo.Length;
                            SetItemPropertyValue(vItem, ERoomProperties.FileSizeProperty, vItem.Size);
                        }
                    }
                    catch
                    {
                    }

                    IERURoom room = version.Room;
                    SetItemPropertyValue(vItem, ERoomProperties.ItemTypeProperty, "File");
                    SetItemPropertyValue(vItem, ERoomProperties.TitleProperty, versionName);
                    SetItemPropertyValue(vItem, ERoomProperties.IdProperty, version.ID);

                    // Tracked files with a known first creator use that user for every version;
                    // otherwise each version's own creator is used.
                    if (trackVersions && !String.IsNullOrEmpty(createdBy))
                    {
                        SetItemPropertyValue(vItem, ERoomProperties.CreatedByProperty, createdBy);
                    }
                    else 
                    {
                        SecurityEntity creator = GetUser(version.Creator, room);
                        if (creator != null)
                        {
                            SetItemPropertyValue(vItem, ERoomProperties.CreatedByProperty, creator.Id);
                        }
                    }

                    // Custom fields are read from fileItem, not the version, so every version gets
                    // the current item's field values.
                    SetCustomFieldPropertyValue(fileItem, vItem, filePropertySet);

                    SecurityEntity modifier = GetUser(version.Modifier, room);
                    if (modifier != null) SetItemPropertyValue(vItem, ERoomProperties.ModifiedByProperty, modifier.Id);
                    SetItemPropertyValue(vItem, ERoomProperties.OwnerProperty, GetOwners(version));
                    SetItemPropertyValue(vItem, ERoomProperties.CreatedProperty, version.CreateDate);
                    SetItemPropertyValue(vItem, ERoomProperties.ModifiedProperty, version.ModifyDate);

                    // On the last version, text comments go in when ExportCommentsAsText is set
                    // and HTML when ExportCommentsAsHtml is set; with neither format chosen, the
                    // text is written as a fallback.
                    if (addTopicCommentsMetadata && isLastVersion)
                    {
                        if (!String.IsNullOrEmpty(lastTopicCommentsText) && _customOptions.ExportCommentsAsText)
                        {
                            SetItemPropertyValue(vItem, ERoomProperties.CommentsProperty, lastTopicCommentsText);
                        }
                        if (!String.IsNullOrEmpty(lastTopicCommentsHtml) && _customOptions.ExportCommentsAsHtml)
                        {
                            // The rich-text helper receives items and may add entries to it, and
                            // those entries are returned along with the versions.
                            SetItemPropertyValueRichText(fileItem, vItem, ERoomProperties.CommentsHtmlProperty, lastTopicCommentsHtml, items);
                        }

                        if (!String.IsNullOrEmpty(lastTopicCommentsText) && !_customOptions.ExportCommentsAsHtml && !_customOptions.ExportCommentsAsText)
                        {
                            SetItemPropertyValue(vItem, ERoomProperties.CommentsProperty, lastTopicCommentsText);
                        }
                    }

                    try
                    {
                        // A URL that cannot be read leaves the URL property unset without failing
                        // the version.
                        SetItemPropertyValue(vItem, ERoomProperties.UrlProperty, GetValidUrlValue(version.PrincipalItem.URL, version.Name));
                    }
                    catch { }

                    SetItemPropertyValue(vItem, ERoomProperties.ItemPath, GetItemPath(version));
                    SetItemPropertyValue(vItem, ERoomProperties.ParentFolderName, parent.Name);
                }
                catch (Exception ex)
                {
                    // A failure here skips the version without adding it; its number has already
                    // been consumed.
                    int hResult = -1;
                    if (ex is ExternalException) hResult = (ex as ExternalException).ErrorCode;

                    Log.WriteLine(LogLevel.Warning, this, "Failed creating file's version{0}: {1}", hResult != -1 ? " (Error Code: " + hResult + ")" : "", version.Name, ex);
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed creating file's version: {0}. See logs for details.", version.Name);

                    continue;
                }

                try
                {
                    // Only versions that are also comments carry a comment body, copied as plain
                    // text.
                    if (version is IERUComment && version.Comment != null && version.Comment.Body != null)
                    {
                        SetItemPropertyValue(vItem, ERoomProperties.CommentProperty, version.Comment.Body.Text);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Failed reading version comment: {0}", version.Name, ex);
                }

                // Each exported Document is mapped to the eRoom version it came from.
                _itemToERoomItem[vItem] = version;

                items.Add(vItem);
                // Reset so that only one version ever carries the topic comments.
                isLastVersion = false;
            }

            return (items.ToArray());
        }

        /// <summary>
        /// Create eCM Item from eRoom Link Item
        /// </summary>
        /// <param name="link">eRoom Link Item</param>
        /// <param name="parent">eCM Link Item Parent</param>
        /// <returns>eCM Item</returns>
        private Item[] CreateLink(IERULink link, Folder parent)
        {
            // Returns null when link export is disabled.
            if (_customOptions != null && !_customOptions.ExportLinks) return (null);

            IERUItem item = (IERUItem)link;

            try
            {
                PropertySet linkPropertySet = GetPropertySetByFacility(item.Room.Facility.URLName, ItemType.Link) ?? ERoomPropertySets.LinkPropertySet;
                string currentName;
                Item vItem;

                // A link becomes either a Document file (.aspx or .html) or a DataItem. "ASPX" is
                // matched case-sensitively; any other value, including "aspx", produces an .html
                // file.
                if (_customOptions.ExportAsAspxOrHtml)
                {
                    if (String.Compare(_customOptions.ExportLinkAsAspxOrHtmlFile, "ASPX") == 0)
                    {
                        // The second argument is the pattern used when the plain name is taken.
                        // The path drops the last five characters, exactly ".aspx": "Report" gives
                        // "Report.aspx" with path parent path + "/Report", and a name from the
                        // pattern loses its suffix the same way.
                        currentName = parent.GetUnusedName(item.Name + ".aspx", item.Name + " {0}.aspx");
                        string filePath = parent.Path.Trim() + "/" + currentName.Substring(0, currentName.Length - 5);

                        vItem = new Document(parent, currentName, filePath, linkPropertySet, null, string.Empty, string.Empty, false, false);
                        SetItemPropertyValue(vItem, ERoomProperties.ItemTypeProperty, "LinkFile");
                    }
                    else
                    {
                        currentName = parent.GetUnusedName(item.Name + ".html", item.Name + " {0}.html");
                        // ".html" is also five characters, so the same cut removes the extension.
                        string filePath = parent.Path.Trim() + "/" + currentName.Substring(0, currentName.Length - 5);

                        vItem = new Document(parent, currentName, filePath, linkPropertySet, null, string.Empty, string.Empty, false, false);
                        SetItemPropertyValue(vItem, ERoomProperties.ItemTypeProperty, "LinkFile");
                    }

                }
                else
                {
                    currentName = parent.GetUnusedName(item.Name);

                    string filePath = parent.Path.Trim() + "/" + currentName;
                    // As a DataItem, the link keeps its unused name without an extension in both
                    // name and path.
                    vItem = new DataItem(parent, currentName, filePath, linkPropertySet, null, null);
                    SetItemPropertyValue(vItem, ERoomProperties.ItemTypeProperty, "Link");
                }

                IERURoom room = item.Room;

                SecurityEntity creator = GetUser(item.Creator, room);
                if (creator != null) SetItemPropertyValue(vItem, ERoomProperties.CreatedByProperty, creator.Id);

                SecurityEntity modifier = GetUser(item.Modifier, room);
                if (modifier != null) SetItemPropertyValue(vItem, ERoomProperties.ModifiedByProperty, modifier.Id);

                SetItemPropertyValue(vItem, ERoomProperties.OwnerProperty, GetOwners(item));
                SetItemPropertyValue(vItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(vItem, ERoomProperties.ModifiedProperty, item.ModifyDate);
                SetItemPropertyValue(vItem, ERoomProperties.IdProperty, item.ID);
                SetCustomFieldPropertyValue(item, vItem, linkPropertySet);

                try
                {
                    SetItemPropertyValue(vItem, ERoomProperties.UrlProperty, GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }

                SetItemPropertyValue(vItem, ERoomProperties.ItemPath, GetItemPath(item));
                SetItemPropertyValue(vItem, ERoomProperties.ParentFolderName, parent.Name);

                try
                {
                    // Any failure to read the target stores "Invalid URL"; the message prefix test
                    // only chooses which log text is written.
                    SetItemPropertyValue(vItem, ERoomProperties.TargetUrlProperty, GetValidUrlValue(link.TargetURL, item.Name));
                }
                catch (Exception ex)
                {
                    if (ex.Message.StartsWith("This link is no longer valid. Please update the URL."))
                    {
                        Log.WriteLine(LogLevel.Warning, this, "Failed reading link's target URL: {0}\r\nThis link is no longer valid. Please update the URL.", vItem.Name, ex);
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Warning, this, "Failed reading link's target URL: {0}", vItem.Name, ex);
                    }

                    SetItemPropertyValue(vItem, ERoomProperties.TargetUrlProperty, "Invalid URL");
                }

                // The created item is mapped back to the eRoom link.
                _itemToERoomItem[vItem] = link;
                return new Item[] { vItem };
            }
            catch (Exception ex)
            {
                int hResult = -1;
                if (ex is ExternalException) hResult = (ex as ExternalException).ErrorCode;

                Log.WriteLine(LogLevel.Warning, this, "Failed creating link item{0}: {1}", hResult != -1 ? " (Error Code: " + hResult + ")" : "", item.Name, ex);
                this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed creating link item: {0}. See logs for details.", item.Name);
            }

            // Reached only after a failure, returning an empty array rather than null.
            return (new Item[0]);
        }

        /// <summary>
        /// Create eCM Item from eRoom Mail Item
        /// </summary>
        /// <param name="mail">eRoom Mail Item</param>
        /// <param name="parent">eCM Mail Item Parent</param>
        /// <returns>eCM Item</returns>
        private Item[] CreateMail(IERUMailPage mail, Folder parent)
        {
            // Returns null when mail export is disabled.
            if (_customOptions != null && !_customOptions.ExportMails) return (null);

            List<Item> items = new List<Item>();

            Item vItem;
            IERUItem item = (IERUItem)mail;
            try
            {
                if (_psi.PausedSignaled) WaitOne();

                // The name and path use item.Name directly, without GetUnusedName.
                vItem = new DataItem(parent, item.Name, parent.Path.Trim() + "/" + item.Name, ERoomPropertySets.MailPropertySet, null, null);

                IERURoom room = item.Room;

                SetItemPropertyValue(vItem, ERoomProperties.ItemTypeProperty, "Mail");

                SecurityEntity creator = GetUser(item.Creator, room);
                if (creator != null) SetItemPropertyValue(vItem, ERoomProperties.CreatedByProperty, creator.Id);

                SecurityEntity modifier = GetUser(item.Modifier, room);
                if (modifier != null) SetItemPropertyValue(vItem, ERoomProperties.ModifiedByProperty, modifier.Id);

                SetItemPropertyValue(vItem, ERoomProperties.TitleProperty, item.Name);
                SetItemPropertyValue(vItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(vItem, ERoomProperties.ModifiedProperty, item.ModifyDate);
                SetItemPropertyValue(vItem, ERoomProperties.SenderProperty, mail.Sender);

                SetItemPropertyValue(vItem, ERoomProperties.BodyTextProperty, mail.Description.Text);
                // The rich-text helper may add items to the list, which end up ahead of the mail
                // item in the result.
                SetItemPropertyValueRichText(item, vItem, ERoomProperties.BodyHtmlProperty, mail.Description.Html, items);
                SetItemPropertyValue(vItem, ERoomProperties.IdProperty, item.ID);
                try
                {
                    SetItemPropertyValue(vItem, ERoomProperties.UrlProperty, GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }

                SetItemPropertyValue(vItem, ERoomProperties.ItemPath, GetItemPath(item));
                SetItemPropertyValue(vItem, ERoomProperties.ParentFolderName, parent.Name);
            }
            catch (Exception ex)
            {
                int hResult = -1;
                if (ex is ExternalException) hResult = (ex as ExternalException).ErrorCode;

                Log.WriteLine(LogLevel.Warning, this, "Failed creating mail item{0}: {1}", hResult != -1 ? " (Error Code: " + hResult + ")" : "", item.Name, ex);
                this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed creating mail item: {0}. See logs for details.", item.Name);

                // A failure while building the core properties returns an empty array and skips
                // comments and attachments.
                return (new Item[0]);
            }

            try
            {
                // For topic mails, only poll children are counted, so the index passed on numbers
                // polls from 1: children note, poll, poll give indexes 1 and 2.
                if(item is IERUTopic)
                {
                    IERUTopic thisTopic = item as IERUTopic;
                    
                    int i = 0;
                    foreach (IERUItem topicChild in (IERUCollection)thisTopic.TopicItems)
                    {
                        if (_psi.PausedSignaled) WaitOne();

                        if (topicChild is IERUPoll)
                        {
                            i++;
                            CreateAndSetItemPoll(vItem, items, item, topicChild, i);
                        }
                    }
                    // The two comment formats are set independently by their flags; a failure in
                    // this block is only logged and the mail is still returned.
                    if (_customOptions.ExportCommentsAsText)
                    {
                        SetItemPropertyValue(vItem, ERoomProperties.CommentsProperty, eRoomCommentsUtils.GetTopicCommentsText(item as IERUTopic));
                    }
                    if (_customOptions.ExportCommentsAsHtml)
                    {
                        SetItemPropertyValue(vItem, ERoomProperties.CommentsHtmlProperty, eRoomCommentsUtils.GetTopicCommentsHtml(item as IERUTopic));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed reading mail item's comments: {0}", item.Name, ex);
            }



            // The mapping is recorded even when reading comments failed.
            _itemToERoomItem[vItem] = mail;

            List<Item> attachmentItems;
            // The result is ordered as rich-text extras, then the mail item, then its attachments.
            GetItemAttachments(vItem, item, out attachmentItems);

            items.Add(vItem);
            items.AddRange(attachmentItems);

            return items.ToArray();
        }

        #endregion

    }

}
