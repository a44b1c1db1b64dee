/*
 * Maps lookup-field values onto the lists of a deploy target, puts the executed commit commands
 * into a dependency-safe order, and creates the store's property and I/O helper objects.
 * GetRealPropValuesForLookupProperty finds the list and column that a lookup points at, using
 * GetCorrectTargetProperty to rename columns, and fills a mapping from old lookup values to new
 * ones. OrderCommands sorts each CommitCommand into one of many buckets and joins the buckets in a
 * fixed order. Along the way it calls AddSecurityCommand, OrderRenameItemCommands,
 * OrderSecurityEntityCommands and OrderUploadCommands to sort within buckets. The remaining
 * members build SPS2003 properties, list the columns a lookup can show, and return a new committer
 * or reader bound to this store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.DE2.SPS2003.Utilities;
using Talnelio.DE2.XmlStore;
using CalneNia;
using Utils = Talnelio.Common.Utils;
using WCFUtils = Talnelio.Common.WCFUtils;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003InfoStore : InfoStore
    {
        #region Lookup fields

        /// <summary>
        /// Returns the column that the lookup points at, and rewrites currentTargetProp.ListValues
        /// to that column's current values in the form "id;#value" or "id;*value". It also records
        /// old-to-new value pairs in lookupValueMappings. Targets that are not a site, virtual
        /// server or list come back unchanged. Inside that branch the result can be null when the
        /// pointed-at list or column is not found. Any exception returns currentTargetProp.
        /// </summary>
        public override InfoItemProperty GetRealPropValuesForLookupProperty(InfoItemProperty lookupProp, InfoItemProperty currentTargetProp, CompositeInfoItem targetItem, Dictionary<InfoItemProperty, Dictionary<string, string>> lookupValueMappings)
        {
            try
            {
                // Only these three target kinds are remapped; every other kind falls through to
                // the unchanged return further down.
                if (targetItem is SPS2003Site ||
                    targetItem is SPS2003VirtualServer ||
                    targetItem is SPS2003BaseList)
                {
                    string oldListIdLookingAt = string.Empty;
                    string propertyLookingAt = string.Empty;
                    SPS2003Site lookupSite = null;
                    SPS2003BaseList lookupList = null;

                    // For a site or virtual server, the lookup's own property says which list and
                    // column it points at. For a list target, currentTargetProp says so, and the
                    // site is looked up by web id.
                    if (lookupProp.IsLookupProperty && (targetItem is SPS2003Site || targetItem is SPS2003VirtualServer))
                    {

                        // A lookup property of any other class carries no list id or column name,
                        // so nothing can be remapped.
                        if (!(lookupProp is SPS2003InfoItemProperty))
                        {
                            return currentTargetProp;
                        }
                        // The as-cast leaves lookupSite null for a virtual server, so lookupList
                        // stays null. GetCorrectTargetProperty then returns null, and so does this
                        // method.
                        lookupSite = targetItem as SPS2003Site;
                        oldListIdLookingAt = ((SPS2003InfoItemProperty)lookupProp).IdOfListLookingAt;
                        propertyLookingAt = ((SPS2003InfoItemProperty)lookupProp).PropertyLookingAt;
                        if (lookupSite != null)
                        {
                            lookupList = LookupUtils.GetMatchingListLookingAt(lookupSite, oldListIdLookingAt);
                        }
                    }
                    else if (targetItem is SPS2003BaseList)
                    {
                        // This cast assumes an SPS2003InfoItemProperty; any other class throws,
                        // and the outer catch returns currentTargetProp.
                        string webId = ((SPS2003InfoItemProperty)currentTargetProp).GetIdOfWebLookingAt();
                        ISPS2003RootSite rootSite = ((SPS2003BaseList)targetItem).GetParentSite().GetRootSite();
                        // The web id must be a non-empty GUID; otherwise lookupSite stays null and
                        // no list is matched.
                        if (!string.IsNullOrEmpty(webId) && Utils.IsGuid(webId))
                        {
                            lookupSite = rootSite.GetSiteByWebID(new Guid(webId));
                        }

                        oldListIdLookingAt = ((SPS2003InfoItemProperty)currentTargetProp).IdOfListLookingAt;
                        propertyLookingAt = ((SPS2003InfoItemProperty)currentTargetProp).PropertyLookingAt;
                        if (lookupSite != null)
                        {
                            foreach (SPS2003BaseList currentList in lookupSite.Children.OfType<SPS2003BaseList>())
                            {
                                // Guid.ToString("b") gives lowercase hex inside braces, and ==
                                // compares ordinally and case-sensitively. A stored id in
                                // uppercase or without braces therefore never matches.
                                if (currentList.Guid.ToString("b") == oldListIdLookingAt)
                                {
                                    lookupList = currentList;
                                    break;
                                }
                            }
                        }
                    }

                    // Null when lookupList is null or when the resolved column name is not found
                    // on the list.
                    InfoItemProperty correctTargetProperty = GetCorrectTargetProperty(propertyLookingAt, lookupList);
                    // The inner mapping is keyed by currentTargetProp and created only on first
                    // use. Later calls for the same property add to the same dictionary that the
                    // caller owns.
                    if(!lookupValueMappings.ContainsKey(currentTargetProp))
                    {
                        lookupValueMappings[currentTargetProp] = new Dictionary<string, string>();
                    }
                    Dictionary<string, string> lookupValueMapping = lookupValueMappings[currentTargetProp];

                    // Collects distinct values in the order the list's items give them. It
                    // replaces ListValues only when a column was found.
                    List<string> validValues = new List<string>();
                    if (correctTargetProperty != null)
                    {
                        // Leaf items only: composite children are skipped, and so are items whose
                        // value for the column is null.
                        foreach (InfoItem currentItem in ((IEnumerable<InfoItem>)lookupList.Children))
                        {
                            
                            if (currentItem is CompositeInfoItem) continue;

                            object currentValue = currentItem.Properties[correctTargetProperty];

                            if (currentValue == null) continue;

                            // We need to add the ID property as part of the value.
                            bool searchedMatchingFile = false;
                            string sourceId = string.Empty;
                            // The id comes from the item itself when it is a file with an SpsId.
                            // Otherwise it falls back to the deploy source's SpsId, and
                            // searchedMatchingFile marks that fallback even when the deploy source
                            // is not a file and the id stays empty.
                            if (currentItem is SPS2003File)
                            {
                                sourceId = ((SPS2003File)currentItem).SpsId;
                            }
                            InfoItem deploySource = currentItem.DeploySource;
                            if (string.IsNullOrEmpty(sourceId))
                            {
                                searchedMatchingFile = true;
                                if (deploySource != null && deploySource is SPS2003File)
                                {
                                    sourceId = ((SPS2003File)deploySource).SpsId;
                                }
                            }

                            // Worked example with value "Alpha": a file with SpsId "7" gives
                            // "7;#Alpha". A fallback to a deploy source with SpsId "12" gives
                            // "12;*Alpha". A fallback with no file source gives ";*Alpha".
                            string value = !searchedMatchingFile ? sourceId + ";#" + (currentValue != null ? currentValue.ToString() : null) : sourceId + ";*" + (currentValue != null ? currentValue.ToString() : null);

                            // A mapping entry is built only when the item has SourceXml and its
                            // deploy source is a file. SourceXml is cast to
                            // SPS2003FileSourceXmlGenerator, and a different generator type throws
                            // into the outer catch.
                            if (currentItem.SourceXml != null)
                            {
                                string matchingFileSourceId = string.Empty;
                                if (deploySource != null && deploySource is SPS2003File)
                                {
                                    matchingFileSourceId = ((SPS2003FileSourceXmlGenerator)currentItem.SourceXml).SpsId;
                                }

                                if (!string.IsNullOrEmpty(matchingFileSourceId))
                                {
                                    string targetValue = string.Empty;
                                    // Takes the first old value that starts with the source id
                                    // plus ";#", trimmed. The separator keeps id "5" from matching
                                    // "50;#Beta". With no match, the key stays the empty string.
                                    foreach (string id in lookupProp.ListValues)
                                    {
                                        if (id.StartsWith(matchingFileSourceId + ";#"))
                                        {
                                            targetValue = id.Trim();
                                            break;
                                        }
                                    }
                                    // A key already in the mapping keeps its first value, for
                                    // example the empty string when two items find no matching
                                    // old value.
                                    if (!lookupValueMapping.ContainsKey(targetValue))
                                    {
                                        lookupValueMapping.Add(targetValue, value);
                                    }
                                }

                            }
                            // Each value appears once even when several items produce the same id
                            // and text.
                            if (!validValues.Contains(value))
                            {
                                validValues.Add(value);
                            }
                        }
                        // Reached only when a column was found, so a failed match leaves the old
                        // ListValues in place.
                        currentTargetProp.ListValues = validValues;
                    }
                    return correctTargetProperty;
                }
                return currentTargetProp;

            }
            catch (Exception)
            {
                return currentTargetProp;
            }
        }

        /// <summary>
        /// Turns a column name into the matching column of targetList. It starts with the given
        /// name and applies a rename from the list's RelatedPropertyMapping XML, read as child
        /// elements with "source" and "target" attributes. Returns null for a null list or when any
        /// step throws, such as bad XML or a missing attribute.
        /// </summary>
        private static InfoItemProperty GetCorrectTargetProperty(string currentTargetPropName, SPS2003BaseList targetList)
        {
            try
            {
                if (targetList == null) return null;
                InfoItemProperty correctTargetProperty = null;
                string correctTargetPropertyName = currentTargetPropName;
                if (!string.IsNullOrEmpty(targetList.RelatedPropertyMapping))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(targetList.RelatedPropertyMapping);
                    foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
                    {
                        // The third argument makes the comparison ignore case; the first matching
                        // node wins, and the loop stops there.
                        if (string.Compare(childNode.Attributes["source"].Value, currentTargetPropName, true) == 0)
                        {
                            correctTargetPropertyName = childNode.Attributes["target"].Value;
                            break;
                        }
                    }
                    // Some commands from Talnelio.DE.SPS2007 are encoding property names
                    // Check if there is encoded property name
                    foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
                    {
                        // Compares the XML-encoded source name, where a space becomes "_x0020_",
                        // with the given name. A match here runs after the first loop, so it
                        // overrides any rename found there and decodes the target.
                        if (string.Compare(XmlConvert.EncodeName(childNode.Attributes["source"].Value), currentTargetPropName, true) == 0)
                        {
                            // The target property name is encoded, thus we want to decode it.
                            correctTargetPropertyName = XmlConvert.DecodeName(childNode.Attributes["target"].Value);
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(correctTargetPropertyName))
                {
                    // The final name is looked up among the columns that the list's items carry.
                    correctTargetProperty = targetList.ChildrenPropertySet[correctTargetPropertyName];
                }
                return correctTargetProperty;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the list in site that stands for a given source list GUID. Relation data in the
        /// property bag can map the source list to a different key, and the search then uses that
        /// key. Returns null when nothing matches; any exception is logged at Information level and
        /// also returns null.
        /// </summary>
        private SPS2003BaseList GetMatchingTargetList(string requiredSourceListGuid, SPS2003Site site)
        {
            try
            {
                SPS2003BaseList targetList = null;
                // Without a relation entry, lists are matched directly by the required GUID.
                string realLookingAtListIdOfTarget = requiredSourceListGuid;
                if (site.PropertyBag != null && site.PropertyBag.Count > 0)
                {
                    foreach (KeyValuePair<string, string> current in site.PropertyBag)
                    {
                        // Only property bag entries whose key ends with this GUID suffix, compared
                        // without regard to case, hold serialized relation collections.
                        if (current.Key.EndsWith(@"{DFC8691F-2432-4741-B780-3CAE3235A612}", true, CultureInfo.InvariantCulture))//relations
                        {
                            SourceXmlGeneratorCollection list =
                                WCFUtils.Deserialize<SourceXmlGeneratorCollection>(current.Value);
                            foreach (KeyValuePair<Guid, SourceXmlGenerator> currentItem in list)
                            {
                                SourceXmlGenerator currentNode = currentItem.Value;
                                if (currentNode is SPS2003BaseListSourceXmlGenerator)
                                {
                                    // Both sides are compared in "B" format without regard to
                                    // case. There is no break, so when several generators match,
                                    // the last one's key wins.
                                    if (string.Compare(((SPS2003BaseListSourceXmlGenerator)currentNode).Uid.ToString("B"), requiredSourceListGuid, true) == 0)
                                    {
                                        realLookingAtListIdOfTarget = currentItem.Key.ToString("B");
                                    }
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(realLookingAtListIdOfTarget))
                {
                    foreach (SPS2003BaseList currentList in site.Children.OfType<SPS2003BaseList>())
                    {
                        // A list whose Guid is empty is matched by its OldGuid instead.
                        string listGuid = currentList.Guid == Guid.Empty ? currentList.OldGuid.ToString("B") : currentList.Guid.ToString("B");
                        if (string.Compare(listGuid, realLookingAtListIdOfTarget, true) == 0)
                        {
                            targetList = currentList;
                            break;
                        }
                    }
                }
                return targetList;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Information, this, "Failed getting matching target list", ex);
                return null;
            }
        }

        #endregion

        #region Command reordering
        /// <summary>
        /// Buckets executed commit commands by type and appends the buckets in a fixed dependency
        /// order. Virtual servers, deletes, renames, sites, columns and security come before lists and
        /// items, uploads come after lists, and checkout, publishing and event-receiver deletion
        /// come last. Any command type not handled here throws DEUnexpectedException, so a new type
        /// needs its own bucket.
        /// </summary>
        protected override IEnumerable<Command> OrderCommands(IExecutionReport executionReport)
        {
            // The logged count covers all executed commands, but only CommitCommand instances are
            // sorted into buckets below and returned.
            Log.WriteLine(LogLevel.Information, this, "Start ordering {0} executed commands", ExecutedCommandsCount);

            //// Prepare the command collections and temporarily separate the upload commands from the rest of the commands, so we can later sort them by the commit item.(if the command doesn't have associated commit item, i.e, to uploading file version - we separate it in uploadResiduals)
            List<Command> virtualServerCommands = new List<Command>();
            List<Command> deleteCommands = new List<Command>();
            List<Command> siteCommands = new List<Command>();
            List<Command> renameItemCommands = new List<Command>();
            List<Command> columnCommands = new List<Command>();
            // Receives upload commands whose classification threw. The folder, document, data and
            // page uploads are appended to it later, and the whole list is ordered together.
            List<Command> uploadResiduals = new List<Command>();
            List<Command> securityEntityCommands = new List<Command>();
            List<Command> securityGroupCommands = new List<Command>();
            List<Command> listCommands = new List<Command>();
            List<Command> textListFormCommands = new List<Command>();
            List<Command> otherCommands = new List<Command>();
            List<Command> createListCommands = new List<Command>();
            List<Command> createListItemCommands = new List<Command>();
            List<Command> uploadFolderCommands = new List<Command>();
            List<Command> uploadPageCommands = new List<Command>();
            List<Command> uploadDocumentCommands = new List<Command>();
            List<Command> uploadDataCommands = new List<Command>();
            List<Command> profilePageCommands = new List<Command>();
            List<Command> webPartCommands = new List<Command>();
            List<Command> itemFilesCommands = new List<Command>();
            List<Command> customDevelopmentPageCommands = new List<Command>();
            List<Command> eventReceiverCommands = new List<Command>();
            List<Command> eventReceiverDataCommands = new List<Command>();
            List<Command> checkedOutItemCommands = new List<Command>();
            List<Command> setMetadataDefaultsCommands = new List<Command>();
            List<Command> updateVisibilityRolesCommands = new List<Command>();
            List<Command> uploadListformCommands = new List<Command>();
            List<Command> publishVersioningFilesCommands = new List<Command>();
            List<Command> deleteEventReceiverCommands = new List<Command>();
            List<Command> securityCommands = new List<Command>();

            // Each command goes to the first bucket whose test it passes, and continue skips the
            // rest. The order of tests therefore decides where SecurityInheritance and SecurityAcl
            // land: the test for lists and other items comes before the later one that catches
            // folders and files. An unmatched type throws and aborts the whole ordering.
            foreach (CommitCommand commitCommand in ExecutedCommands.OfType<CommitCommand>())
            {
                if (commitCommand.CommandType == CommitCommandType.VirtualServer)
                {
                    virtualServerCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.RenameItem)
                {
                    renameItemCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.CreateSite)
                {
                    siteCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.ColumnSchema)
                {
                    columnCommands.Add(commitCommand);
                    continue;
                }
                // These commands are later regrouped by OrderSecurityEntityCommands before they
                // are appended.
                if (commitCommand.CommandType == CommitCommandType.GroupMember || commitCommand.CommandType == CommitCommandType.SecurityPreUpload)
                {
                    securityEntityCommands.Add(commitCommand);
                    continue;
                }
                // Groups made, changed or made in the root site (Edit Users & Groups, the deploy's security) are ordered with the other security entities.
                if (commitCommand.CommandType == CommitCommandType.SecurityEntity || commitCommand.CommandType == CommitCommandType.CreateGroupInRootSite || commitCommand.CommandType == CommitCommandType.SecurityPreUpload)
                {
                    securityEntityCommands.Add(commitCommand);
                    continue;
                }
                // Inheritance and permissions of sites and lists (Edit Permissions) come after the lists are made, in the order they were planned (a break before its item's permissions);
                // a folder's or a file's come after the uploads (below).
                if ((commitCommand.CommandType == CommitCommandType.SecurityInheritance || commitCommand.CommandType == CommitCommandType.SecurityAcl) &&
                    (commitCommand.CommitInfoItem is SPS2003BaseList || !(commitCommand.CommitInfoItem is SPS2003Folder || commitCommand.CommitInfoItem is SPS2003File)))
                {
                    AddSecurityCommand(securityCommands, commitCommand);
                    continue;
                }
                // A column set given to a list (ChangeContents) comes with the list commands.
                if (commitCommand.CommandType == CommitCommandType.ChangeContents)
                {
                    listCommands.Add(commitCommand);
                    continue;
                }
                // Enterprise commands form their own bucket, which is appended just before the
                // security entities.
                if (commitCommand.CommandType == CommitCommandType.Enterprise)
                {
                    securityGroupCommands.Add(commitCommand);
                    continue;
                }
                // Views come after the lists' fields.
                if (commitCommand.CommandType == CommitCommandType.CreateExplicitList || commitCommand.CommandType == CommitCommandType.AddViewsToList)
                {
                    createListCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.PublishVersioningItem)
                {
                    publishVersioningFilesCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.UpdateListVisibilityRoles)
                {
                    updateVisibilityRolesCommands.Add(commitCommand);
                    continue;
                }
                // Item property updates share a bucket with folder creation and are appended
                // before the uploads.
                if (commitCommand.CommandType == CommitCommandType.UpdateItemsProperties)
                {
                    createListItemCommands.Add(commitCommand);
                    continue;
                }
                // Appended with list commands, so unique permissions come after sites, columns and
                // security entities.
                if (commitCommand.CommandType == CommitCommandType.UpdateUniquePermissions)
                {
                    listCommands.Add(commitCommand);
                    continue;
                }
                // Appended right after the security entities and before the visibility-role and
                // list commands.
                if (commitCommand.CommandType == CommitCommandType.UpdateListContent)
                {
                    textListFormCommands.Add(commitCommand);
                    continue;
                }
                // Property changes of lists and sites (ModifyProperty), their fields, form templates and
                // navigation come with the list commands.
                if (commitCommand.CommandType == CommitCommandType.ModifyProperty || commitCommand.CommandType == CommitCommandType.CreateLookupProperty ||
                    commitCommand.CommandType == CommitCommandType.UpdateLookupProperty || commitCommand.CommandType == CommitCommandType.RemoveProperty ||
                    commitCommand.CommandType == CommitCommandType.LookupUpdate || commitCommand.CommandType == CommitCommandType.AssignContentTypes ||
                    commitCommand.CommandType == CommitCommandType.CreateInfoPathFormTemplates || commitCommand.CommandType == CommitCommandType.AddQuickLaunch ||
                    commitCommand.CommandType == CommitCommandType.AddQuickLaunchNavigation)
                {
                    listCommands.Add(commitCommand);
                    continue;
                }
                // Folders (CreateFolder commands) are made before the documents uploaded into them.
                if (commitCommand.CommandType == CommitCommandType.CreateFolder)
                {
                    createListItemCommands.Add(commitCommand);
                    continue;
                }
                // Deletes (Structure) come first, as the optimizer orders them: an overwrite's delete runs before the upload replacing it.
                if (commitCommand.CommandType == CommitCommandType.Structure)
                {
                    deleteCommands.Add(commitCommand);
                    continue;
                }
                // Document and folder property updates and item security come after the uploads.
                if (commitCommand.CommandType == CommitCommandType.ModifyFileProperties || commitCommand.CommandType == CommitCommandType.ModifyFolderProperties ||
                    commitCommand.CommandType == CommitCommandType.SecurityInheritance || commitCommand.CommandType == CommitCommandType.SecurityAcl)
                {
                    AddSecurityCommand(otherCommands, commitCommand);
                    continue;
                }
                // Document commands name their kind CREATE_NEW_FILE (Upload).
                if (commitCommand.CommandType == CommitCommandType.UploadItem || commitCommand.CommandType == CommitCommandType.CREATE_NEW_FILE)
                {
                    // Every upload is put into a bucket here. If anything throws, the command goes
                    // to uploadResiduals once, a warning is logged, and ordering goes on.
                    try
                    {
                        SPS2003BaseList parentList = null;
                        // Null for any other command class. parentList then stays null, and such a
                        // command throws at the page test below and lands in uploadResiduals.
                        CreateSPS2003FileCommand createFileCommand = commitCommand as CreateSPS2003FileCommand;
                        if (createFileCommand != null)
                        {
                            parentList = createFileCommand.NewFile.GetParentList();
                        }

                        // Items from a page whose URL ends with "lstman.aspx" (case-sensitive)
                        // become list-form uploads when their ListingContent is non-empty. When it
                        // is empty, they run with the property updates after the uploads.
                        if (commitCommand.CommitInfoItem.DeploySource != null && commitCommand.CommitInfoItem.DeploySource.Parent != null && ((InfoItem)commitCommand.CommitInfoItem.DeploySource.Parent).Url.EndsWith("lstman.aspx"))
                        {
                            object tableContent = commitCommand.CommitInfoItem.SourceItem.Properties["ListingContent"];
                            if (tableContent != null && !string.IsNullOrEmpty(tableContent.ToString()))
                            {
                                uploadListformCommands.Add(commitCommand);
                            }
                            else
                            {
                                otherCommands.Add(commitCommand);
                            }
                        }
                        else if (parentList != null && parentList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Links)
                        {
                            setMetadataDefaultsCommands.Add(commitCommand);
                        }
                        // Sort by pages/documents(items)
                        else if (((SPS2003File)createFileCommand.CreatedItem).IsPage)
                        {
                            uploadPageCommands.Add(commitCommand);
                        }
                        else if (((SPS2003File)createFileCommand.CreatedItem).IsDocument)
                        {
                            uploadDocumentCommands.Add(commitCommand);
                        }
                        else if (createFileCommand.CreatedItem.IsDataItem)
                        {
                            uploadDataCommands.Add(commitCommand);
                        }
                        else
                        {
                            createListItemCommands.Add(commitCommand);
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        if (!uploadResiduals.Contains(commitCommand))
                            uploadResiduals.Add(commitCommand);
                        Log.WriteLine(LogLevel.Warning, this, "Error while adding upload command in the list.", ex);
                        continue;
                    }
                }
                if (commitCommand.CommandType == CommitCommandType.WebParts)
                {
                    webPartCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.ItemFiles)
                {
                    itemFilesCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.CustomDevelopmentPage)
                {
                    customDevelopmentPageCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.UpdateProfilePage)
                {
                    profilePageCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.CreateOrUpdateEventReceiver)
                {
                    eventReceiverCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.SetEventReceiverData)
                {
                    eventReceiverDataCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.CheckoutItem)
                {
                    checkedOutItemCommands.Add(commitCommand);
                    continue;
                }
                if (commitCommand.CommandType == CommitCommandType.DeleteEventReceivers)
                {
                    deleteEventReceiverCommands.Add(commitCommand);
                    continue;
                }
                throw new DEUnexpectedException("CommandType");
            }

            // Buckets are appended in the order they must run: structure first, then security
            // entities, then lists, then items and uploads, and finally post-upload fixes,
            // checkout, publishing and event-receiver deletion.
            CommandCollection orderedCommands = new CommandCollection();
            orderedCommands.AddRange(virtualServerCommands);
            orderedCommands.AddRange(deleteCommands);
            // Renames are reordered only when at least two RenameSPS2003ItemCommand instances
            // exist; otherwise they keep their bucket order.
            if (renameItemCommands.Count((x) => x is RenameSPS2003ItemCommand) > 1)
            {
                renameItemCommands = OrderRenameItemCommands(renameItemCommands).ToList();
            }
            orderedCommands.AddRange(renameItemCommands);
            orderedCommands.AddRange(siteCommands);
            orderedCommands.AddRange(columnCommands);
            orderedCommands.AddRange(securityGroupCommands);

            // Reorders the list in place, so the same list is appended afterwards.
            OrderSecurityEntityCommands(securityEntityCommands);
            orderedCommands.AddRange(securityEntityCommands);

            orderedCommands.AddRange(textListFormCommands);
            orderedCommands.AddRange(updateVisibilityRolesCommands);
            orderedCommands.AddRange(listCommands);
            orderedCommands.AddRange(createListCommands);
            orderedCommands.AddRange(securityCommands);
            orderedCommands.AddRange(profilePageCommands);
            orderedCommands.AddRange(webPartCommands);
            orderedCommands.AddRange(eventReceiverCommands);
            orderedCommands.AddRange(createListItemCommands);

            // After any residuals come folders, then documents, then data items, then pages;
            // CommandOrderManager then reorders the whole upload set.
            uploadResiduals.AddRange(uploadFolderCommands);
            uploadResiduals.AddRange(uploadDocumentCommands);
            uploadResiduals.AddRange(uploadDataCommands);
            uploadResiduals.AddRange(uploadPageCommands);
            
            // Replaces the contents of uploadResiduals in place with the sorted commands.
            OrderUploadCommands(uploadResiduals, executionReport);
            orderedCommands.AddRange(uploadResiduals);
            orderedCommands.AddRange(uploadListformCommands);
            orderedCommands.AddRange(setMetadataDefaultsCommands);
            orderedCommands.AddRange(otherCommands);
            orderedCommands.AddRange(itemFilesCommands);
            orderedCommands.AddRange(customDevelopmentPageCommands);
            orderedCommands.AddRange(eventReceiverDataCommands);
            orderedCommands.AddRange(checkedOutItemCommands);
            orderedCommands.AddRange(publishVersioningFilesCommands);
            orderedCommands.AddRange(deleteEventReceiverCommands);

            Log.WriteLine(LogLevel.Information, this, "End ordering {0} executed commands", ExecutedCommandsCount);
            return orderedCommands;
        }
        /// <summary>
        /// Adds an inheritance or permissions command; a "Use unique permissions" goes before the permissions commands of its item that
        /// came after the item's last other command there: its own (BreakInheritance runs it inside the break, so it ends, and is
        /// recorded, first) and any since. A target refuses permissions of an item that still inherits them.
        /// </summary>
        private static void AddSecurityCommand(List<Command> commands, CommitCommand command)
        {
            // Any command except a break is appended at the end, because the loop condition is
            // false from the start. For a break, the scan walks back over the item's own
            // SecurityAcl commands, skips other items' commands, and stops at the item's first
            // other command. Example: for [ModifyFile(X), Acl(Y), Acl(X)], a break for X goes in
            // at index 1.
            int at = commands.Count;
            for (int i = commands.Count - 1; i >= 0 && command is Talnelio.DE2.BusinessLogic.Security.BreakSecurityInheritanceCommand; i--)
            {
                // The cast holds because OrderCommands only passes CommitCommand instances into
                // these lists.
                CommitCommand earlier = (CommitCommand)commands[i];
                if (earlier.CommitInfoItem != command.CommitInfoItem)
                    continue;
                if (earlier.CommandType != CommitCommandType.SecurityAcl)
                    break;
                at = i;
            }
            commands.Insert(at, command);
        }
        /// <summary>
        /// Checks lengths 0 through maxLoopLength - 2, where length i means the start node is
        /// reached again after i + 1 steps. With maxLoopLength 3, that covers one step and two
        /// steps; a value of 1 or less always gives false.
        /// </summary>
        private static bool ThereIsALoopOfAnyLength(Guid possibleLoopHeader, OneToListMap<Guid, Guid> listToLookupPropertySourceList, int maxLoopLength)
        {
            for (int i = 0; i < maxLoopLength - 1; i++)
            {
                if (ThereIsALoopOfLength(i, possibleLoopHeader, listToLookupPropertySourceList))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts from the direct successors of possibleLoopHeader and expands the frontier length
        /// times, keeping duplicates. It then reports whether the header is in the final frontier.
        /// Example: with A→B and B→A, length 1 expands [B] to [A], so it returns true. A header
        /// with no entry gives an empty frontier and false.
        /// </summary>
        private static bool ThereIsALoopOfLength(int length, Guid possibleLoopHeader, OneToListMap<Guid, Guid> listToLookupPropertySourceList)
        {
            List<Guid> tempList = new List<Guid>();
            List<Guid> possibleLookedAtLists = new List<Guid>();
            if (listToLookupPropertySourceList.ContainsKey(possibleLoopHeader))
                possibleLookedAtLists = new List<Guid>(listToLookupPropertySourceList[possibleLoopHeader]);
            for (int i = 0; i < length; i++)
            {
                foreach (Guid possibleList in possibleLookedAtLists)
                {
                    if (listToLookupPropertySourceList.ContainsKey(possibleList))
                    {
                        tempList.AddRange(listToLookupPropertySourceList[possibleList]);
                    }
                }
                possibleLookedAtLists.Clear();
                possibleLookedAtLists.AddRange(tempList);
                tempList.Clear();
            }
            return possibleLookedAtLists.Any(possibleList => possibleList == possibleLoopHeader);
        }

        /// <summary>
        /// Splits the commands into three groups, adding users to the root site first, then
        /// creating root-site groups, then the rest. Each group keeps its original order, and the
        /// caller's list is rewritten in place.
        /// </summary>
        private static void OrderSecurityEntityCommands(List<Command> securityEntityCommands)
        {
            List<Command> addUserToSiteCommands = new List<Command>();
            List<Command> createGroupCommands = new List<Command>();
            List<Command> otherCommands = new List<Command>();
            foreach (Command command in securityEntityCommands)
            {
                if (command is AddUserToRootSiteCommand)
                {
                    addUserToSiteCommands.Add(command);
                }
                else if (command is CreateGroupInRootSiteCommand)
                {
                    createGroupCommands.Add(command);
                }
                else
                {
                    otherCommands.Add(command);
                }
            }
            securityEntityCommands.Clear();
            securityEntityCommands.AddRange(addUserToSiteCommands);
            securityEntityCommands.AddRange(createGroupCommands);
            securityEntityCommands.AddRange(otherCommands);
        }

        /// <summary>
        /// CommandOrderManager takes the commands and the execution report. Its SortedCommands
        /// replace the list's contents, so the caller's list reference stays valid.
        /// </summary>
        private static void OrderUploadCommands(List<Command> uploadCommands,
            IExecutionReport executionReport)
        {
            CommandOrderManager commandOrderManager = new CommandOrderManager(uploadCommands, executionReport);
            commandOrderManager.OrderCommandsForItemsInLists();
            uploadCommands.Clear();
            uploadCommands.AddRange(commandOrderManager.SortedCommands);
        }

        /// <summary>
        /// Each rename is inserted before the first already-placed rename whose item it is an
        /// ancestor of; otherwise it goes at the end. Example: with input [rename child C, rename
        /// parent P], P is an ancestor of C and goes before it, giving [P, C]. Other commands are
        /// appended in their original order.
        /// </summary>
        private IEnumerable<Command> OrderRenameItemCommands(IEnumerable<Command> commands)
        {
            LinkedList<Command> orderedCommands = new LinkedList<Command>();
            foreach (Command command in commands)
            {
                if (command is CommitCommand && command is RenameSPS2003ItemCommand)
                {
                    InfoItem current = ((CommitCommand)command).CommitInfoItem;
                    LinkedListNode<Command> commandToinsertBelowHim = null;
                    foreach (Command currentOrderedCommand in orderedCommands)
                    {
                        if (currentOrderedCommand is RenameSPS2003ItemCommand)
                        {
                            InfoItem currentOrderedInfoItem = ((CommitCommand)currentOrderedCommand).CommitInfoItem;
                            if (current.IsAncestorOf(currentOrderedInfoItem))
                            {
                                // Find returns the first node equal to the command, which is the
                                // node reached by this enumeration when no command appears twice.
                                commandToinsertBelowHim = orderedCommands.Find(currentOrderedCommand);
                                break;
                            }
                        }
                    }
                    if (commandToinsertBelowHim != null)
                    {
                        orderedCommands.AddBefore(commandToinsertBelowHim, command);
                        continue;
                    }
                }
                orderedCommands.AddLast(command);
            }
            return orderedCommands;
        }
        #endregion

        #region Property creation
        /// <summary>
        /// Creates an empty property with the specified name, type and WSS schema.
        /// </summary>
        /// <param name="name">The name of the property, or <b>null</b> to leave the name blank.</param>
        /// <param name="type">The type of the property.</param>
        /// <returns>An new empty property with the specified name, type and WSS schema.</returns>
        public override InfoItemProperty CreateProperty(string name, string displayName, string description,
            PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue,
            bool isList, List<string> listValues, bool canAddValues, bool canBeEmpty,
            bool builtInProperty, bool isHidden, object defaultValue)
        {
            // Passes every argument straight to the SPS2003InfoItemProperty constructor, so
            // callers get the store-specific property class.
            return new SPS2003InfoItemProperty(name, displayName, description, type, canBeDeleted, canBeModified,
                canChangeValue, isList, listValues, canAddValues, canBeEmpty, builtInProperty, isHidden, defaultValue);
        }

        /// <summary>
        /// Gets all fields later supported as Additional fields of Lookup list.(The List might be sloved by radio button/dropdown lst/mutiple selection/single selection)
        /// </summary>
        /// <param name="lookupToList">List that detrmines on whitch attributes will be considered.</param>
        /// <returns>List of InfoItemPropertyCollection</returns>
        public virtual IEnumerable<SPS2003InfoItemProperty> GetAvaliableShowFieldForLookupList(SPS2003BaseList lookupToList, SPS2003BaseList ownerList, string[] excludedShowFields)
        {
            // Scans the columns of the looked-up list. It drops hidden columns and names found in
            // excludedShowFields, where Array.IndexOf matches names exactly and case-sensitively.
            // From the rest it keeps only the types that a lookup can display.
            List<SPS2003InfoItemProperty> avaliableAdditionalFields = new List<SPS2003InfoItemProperty>(0);

            foreach (InfoItemProperty current in lookupToList.ChildrenPropertySet.Properties)
            {
                if (current is SPS2003InfoItemProperty)
                {
                    SPS2003InfoItemProperty currentSpsProperty = (SPS2003InfoItemProperty)current;
                    if (currentSpsProperty.IsHiddenField)
                    {
                        continue;
                    }
                    if (excludedShowFields != null && Array.IndexOf(excludedShowFields, currentSpsProperty.Name) >= 0)
                    {
                        continue;
                    }
                    PropertyType type = GetPropertyType(current);
                    switch (type)
                    {
                        // Plain text and combo-box text columns are always offered.
                        case PropertyType.ComboBoxTextField:
                        case PropertyType.Text:
                            avaliableAdditionalFields.Add(currentSpsProperty);
                            break;
                        case PropertyType.Choice:
                            // A choice column is offered only when EnableLookup is set; continue
                            // moves on to the next column.
                            if (!currentSpsProperty.EnableLookup)
                            {
                                continue;
                            }

                            avaliableAdditionalFields.Add(currentSpsProperty);
                            break;
                        case PropertyType.Computed:
                            string outputType;
                            // A computed column is offered only when its OutputType extra data is
                            // present and equals the enum name "Text", compared case-sensitively.
                            if (currentSpsProperty.ExtraDataCloned.TryGetValue("OutputType", out outputType))
                            {
                                if (outputType == PropertyType.Text.ToString())
                                {
                                    avaliableAdditionalFields.Add(currentSpsProperty);
                                }
                            }
                            break;
                    }
                }
            }
            return avaliableAdditionalFields;
        }

        /// <summary>
        /// Prefers the type read from the column's XML. It falls back to the base PropertyType only
        /// when that type is Undefined and the "PropertyExtraAttributesEntry" extra data is empty,
        /// so Undefined with extra attributes stays Undefined. The cast throws for a property of
        /// any other class.
        /// </summary>
        protected PropertyType GetPropertyType(InfoItemProperty prop)
        {
            PropertyType propertyType = ((SPS2003InfoItemProperty)prop).PropertyTypeFromXml;
            if (propertyType == PropertyType.Undefined && string.IsNullOrEmpty(prop.GetExtraData("PropertyExtraAttributesEntry")))
            {
                propertyType = prop.PropertyType;
            }
            return propertyType;
        }
        #endregion

        /// <summary>
        /// Each call builds a new committer bound to this store.
        /// </summary>
        protected override ICommitter CreateCommitter()
        {
            return new SPS2003Committer(this);
        }

        /// <summary>
        /// Each call builds a new reader bound to this store.
        /// </summary>
        public override IReader CreateReader()
        {
            return new SPS2003Reader(this);
        }
    }
}
