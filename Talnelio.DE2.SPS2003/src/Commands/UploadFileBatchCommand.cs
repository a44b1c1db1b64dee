/*
 * Uploads the files of several CreateSPS2003FileCommand objects in one call to
 * ISPSContentsManager.PutVersionsInBatch, then writes the results back onto the local SPS2003File
 * versions. ConvertSpsFileToListItem turns each command's version chain into one
 * ListItemCollection, oldest version first, while collecting the matching versions newest first.
 * ConcreteExecute sends all collections together and walks the results in the same command order.
 * Each command's BatchCommitSucceedStatus is cleared before the upload and set only after its
 * results are applied. For discussion board replies, the topic's reply count is then re-read
 * through the contents manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.Common;
using Talnelio.Common.Commands;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;

namespace Talnelio.DE2.SPS2003.Commands
{
    /// <summary>
    /// This command is used to batch upload SPS2003 files.
    /// It collects the versions of all files of the given create commands,
    /// uploads them in one batch and then updates the properties of every uploaded version.
    /// </summary>
    public class UploadFileBatchCommand : Command
    {
        #region Fields
        /// <summary>
        /// Compared against the parent list's BaseType to choose the discussion board handling
        /// below.
        /// </summary>
        private const int DiscussionBoardBaseType = 3;
        /// <summary>
        /// One entry per file; its index matches the index of its collection in the batch request
        /// and in the upload results.
        /// </summary>
        private readonly List<CreateSPS2003FileCommand> _createSPS2003FileCommands;
        private readonly ISPSContentsManager _contentsManager;
        private readonly InfoStore _infoStore;
        #endregion Fields
        #region Constructors
        public UploadFileBatchCommand(List<CreateSPS2003FileCommand> cmds, ISPSContentsManager contentsManager, InfoStore infoStore)
        {
            // All three arguments are required; a null one stops construction with an exception.
            if (cmds == null)
                throw new NullReferenceException("cmd");
            if (contentsManager == null)
                throw new NullReferenceException("contentsManager");
            if (infoStore == null)
                throw new NullReferenceException("infoStore");

            _createSPS2003FileCommands = cmds;
            _contentsManager = contentsManager;
            _infoStore = infoStore;        
        }
        #endregion Constructors

        #region ICommand Implementation

        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }


        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        protected override bool ConcreteExecute()
        {
            LiteExportItemInfo filesManager = null;
            // versionsList[i] and itemsCollection[i] both belong to _createSPS2003FileCommands[i].
            var versionsList = new List<List<SPS2003File>>();
            bool ismodernpage = false;
            var itemsCollection = new List<ListItemCollection>();
            try
            {
                foreach (var cmd in _createSPS2003FileCommands)
                {
                    var versions = new List<SPS2003File>();
                    var itemCollection = ConvertSpsFileToListItem(versions, cmd, filesManager, ref ismodernpage);
                    versionsList.Add(versions);
                    itemsCollection.Add(itemCollection);
                    // Cleared up front so that any command whose results are skipped or fail below
                    // ends with false.
                    cmd.BatchCommitSucceedStatus = false;
                }

                List<ListItemCollection> uploadResults = _contentsManager.PutVersionsInBatch(itemsCollection);

                for (int i = 0; i < _createSPS2003FileCommands.Count; i++)
                {
                    var cmd = _createSPS2003FileCommands[i];
                    // A null result set leaves every command's status false.
                    if (uploadResults == null)
                        continue;
                    var uploadRes = uploadResults[i];

                    // A first result without a URL marks the whole command as not uploaded: its
                    // status stays false and its versions are left unchanged.
                    if (uploadRes.First().Url == null)
                    {
                        Log.WriteLine("Failed to perform commit of item using Batch: '{0}'. Will be retried using single commit process.",
                                      cmd.CommitInfoItem.Url);
                        continue;
                    }
                    var list = new List<SPS2003File>();
                    bool versionFailed = false;
                    // The request list was reversed to oldest first, while currVersions is newest
                    // first, so k counts down. With three versions, result 0 pairs with
                    // currVersions[2] and result 2 with currVersions[0].
                    int k = uploadRes.Count - 1;
                    var currVersions = versionsList[i];
                    foreach (var res in uploadRes)
                    {
                        try
                        {
                            // A skipped null result still decrements k in the finally block, which
                            // keeps later results aligned with their versions.
                            if (res == null)
                                continue;
                            var version = currVersions[k];
                            version.GetParentList().ParserDisabled = res.List.ParserDisabled;
                            version.SpsId = res.Id;
                            version.Name = res.Name;
                            version.Version = res.Version;
                            version.VersionComments = res.VersionComments;
                            foreach (var property in res.Properties)
                            {
                                try
                                {
                                    if (property.Name == "FileLeafRef") // Use the one from OMR and not mine..
                                        continue;
                                    var ipd = version.PropertySet[property.Name];
                                    if (ipd == null)
                                        continue;
                                    var deployedValue = version.Properties[ipd]; //Value from Stage after regular parsing.
                                    bool skipSetting = false;



                                    // Worked cases: a stored null with an incoming null or empty
                                    // string is skipped. A stored 'Draft' against an incoming
                                    // 'draft' is skipped as a case-insensitive match. A stored
                                    // value with an incoming null is not skipped, so null gets
                                    // written.
                                    if (deployedValue == null)
                                        skipSetting = property.DirectValue == null ||
                                            (property.DirectValue is string && (string)property.DirectValue == string.Empty);
                                    if (deployedValue != null && property.DirectValue != null)
                                    {
                                        skipSetting = string.Compare(property.DirectValue.ToString(), deployedValue.ToString(), true) == 0;
                                    }

                                    if (!skipSetting && deployedValue != null && property.DirectValue != null)
                                    {
                                        if (property.Type == PropertyType.User)
                                        {
                                            // For person-or-group (User) fields, the stored value is mapped
                                            // through ResolveDnstoNetBiosMapping before it is
                                            // compared again, so a name written another way but
                                            // meaning the same is not counted as a change.
                                            string reVal = ((SPSContentsManager)_contentsManager).ResolveDnstoNetBiosMapping(deployedValue.ToString());
                                            Log.WriteLine(LogLevel.Debug, this, "Resolve managerProperty.DirectValue = {0} , reVal = {1} ", property.DirectValue, reVal);
                                            skipSetting = string.Compare(property.DirectValue.ToString(), reVal, true) == 0;
                                        }
                                    }

                                    // Only values that count as changed are written back to the
                                    // version.
                                    if (!skipSetting)
                                    {
                                        version.SetPropertyValue(ipd, property.DirectValue, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Warning, this, "Error while reading value of property '{0}' of uploaded file", property.DisplayName, ex);
                                }
                            }

                            version.RaiseModified();
                            if (res.ReCommitProperties)
                            {
                                // When the result asks for it, the version's properties are
                                // committed again at once by a synchronous retry command.
                                Command uploadCommand = new UpdateSPS2003FilePropertiesCommand(version);
                                uploadCommand.IsRetryCommand = true;
                                uploadCommand.Execute();
                            }
                            if (version.PropertySet["ID"] != null)
                            {
                                // The ID property takes the list item id returned by the upload,
                                // using the descriptor from the new file's property set.
                                version.SetPropertyValue(cmd.NewFile.PropertySet["ID"], res.Id, true);
                            }
                            // An empty returned URL never overwrites the existing one.
                            if (version.Url != res.Url && !string.IsNullOrEmpty(res.Url))
                            {
                                version.Url = res.Url;
                            }
                            if (res.IsWelcomePage)
                            {
                                version.GetParentList().GetParentSite().WelcomePageUrl = version.Url;
                            }
                            // An older version gets a version-specific URL when _UIVersion is set
                            // and _IsCurrentVersion is missing or parses as false. Pages get
                            // ?pageversion=<ver> appended, and other files get /_vti_history/<ver>
                            // inserted right after the parent site URL.
                            if (!version.IsLastVersion)
                            {
                                var ver = version.Properties["_UIVersion"];
                                var isCurrVer = version.Properties["_IsCurrentVersion"];
                                if (ver != null && (isCurrVer == null || (bool.TryParse(isCurrVer.ToString(), out bool isCurrVerBool) && !isCurrVerBool)))
                                {
                                    string parentUrl = ((InfoItem)version.GetParentList().GetParentSite()).Url;
                                    // Spaces are encoded as %20 so that the Replace below searches
                                    // version.Url for the encoded form of the parent URL.
                                    parentUrl = parentUrl.Replace(" ", "%20");
                                    string url = string.Empty;
                                    if (version.IsPage)
                                    {
                                        url = version.Url + "?pageversion=" + ver;
                                    }
                                    else
                                    {
                                        url = version.Url.Replace(parentUrl, parentUrl + "/_vti_history/" + ver);
                                    }

                                    version.Url = url;
                                }
                            }
                            // Errors in this discussion board step are swallowed, so they never
                            // mark the version as failed.
                            try
                            {
                                if (version.GetParentList().BaseType == DiscussionBoardBaseType)
                                {
                                    if (version.Properties["ItemChildCount"] != null)
                                    {
                                        // Only the last segment after splitting on
                                        // StringSplits.Hash is kept, and only if it parses as an
                                        // integer; otherwise the stored value stays as it was.
                                        string[] ItemChildCount = version.Properties["ItemChildCount"].ToString().Split(StringSplits.Hash);
                                        int ir;
                                        if (Int32.TryParse(ItemChildCount[ItemChildCount.Length - 1], out ir))
                                            version.Properties["ItemChildCount"] = ir;
                                    }
                                    if (version.ParentItem != null)
                                    {
                                        // Climbs ParentItem links up to the topmost file, stopping
                                        // at an item that is its own parent, and queues that topic
                                        // once for the reply count refresh.
                                        SPS2003File ownerFile = version.ParentItem as SPS2003File;
                                        while (ownerFile != null && ownerFile.ParentItem != null && ownerFile.ParentItem != ownerFile)
                                            ownerFile = ownerFile.ParentItem as SPS2003File;
                                        if (ownerFile != null && ownerFile.ParentItem != ownerFile && !list.Contains(ownerFile))
                                            list.Add(ownerFile);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Warning, this, "Error while processing uploaded version of file '{0}'", cmd.CommitInfoItem.Url, ex);
                            // A failure in one version marks the command's batch status false,
                            // while the loop goes on with the remaining versions.
                            versionFailed = true;
                        }
                        finally
                        {
                            k--;
                        }
                    }

                    // Each queued topic's ItemChildCount is re-read through the contents manager.
                    // A failure here is only logged at debug level and does not change the
                    // command's status.
                    foreach (var ownerFile in list)
                    {
                        try
                        {
                            Item fileManager = SPS2003Converter.GetFileManager(ownerFile);
                            fileManager = _contentsManager.GetListItem(fileManager);
                            var itemChildCount = fileManager.GetProperty("ItemChildCount");
                            int rr;
                            if (itemChildCount != null && Int32.TryParse(itemChildCount.DirectValue.ToString(), out rr))
                                ownerFile.Properties["ItemChildCount"] = rr;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Debug, this, "Failed updating the Replies (ItemChildCount) property of topic of reply '{0}'",
                                                ownerFile.Url, ex);
                        }
                    }
                    cmd.BatchCommitSucceedStatus = !versionFailed;
                }
                
                return true;
            }
            catch (Exception ex)
            {
               // On any unexpected error the whole batch returns false. The log names the
               // _parentUrl of the first request item, which is filled only when that item was
               // found to be a modern page.
               var firstItem = itemsCollection.FirstOrDefault()?.FirstOrDefault();
               Log.WriteLine("Failed to perform batch operation '{0}'", firstItem != null ? firstItem._parentUrl : null, ex);
               return false;
            }
        }

        /// <summary>
        /// Builds the upload request for one command by walking PrevVersion down from the last
        /// version, so versions ends up newest first. It then reverses the request list so it runs
        /// oldest first. Passing ismodernpage by ref lets a modern page found here set the flag for
        /// the caller.
        /// </summary>
        private ListItemCollection ConvertSpsFileToListItem(List<SPS2003File> versions, CreateSPS2003FileCommand _createSPS2003FileCommand, LiteExportItemInfo filesManager, ref bool ismodernpage)
        {
            string username = null;
            string password = null;

            ListItemCollection list = new ListItemCollection();

            SPS2003File version = (SPS2003File)_createSPS2003FileCommand.NewFile.LastVersion;
            bool first = true;
            // Walking runs from newest to oldest and this variable is overwritten only by a
            // positive id, so an ExistingItemID found on a newer version carries over to every
            // older version after it.
            int existingItemID = 0;
            while (version != null)
            {
                ListItem manager = SPS2003Converter.GetFileManager(version, true);
                if (version.ExistingItemID > 0)
                    existingItemID = version.ExistingItemID;
                manager.ExistingItemID = existingItemID;
                if (filesManager != null)
                {
                    var mainFile = filesManager.GetMainFile(version.DeploySource);
                    if (mainFile != null)
                    {
                                               
                        manager.SourceItem = new ListItem(mainFile.Title, mainFile.Href, mainFile.Id);
                        if(version.DeploySource is SPS2003File)
                        {
                            manager.SourceItem.ProgId = (version.DeploySource as SPS2003File).ProgId;
                            manager.SourceItem.PageZones = (version.DeploySource as SPS2003File).PageZones;
                        }
                    }
                    if (username != null && password != null)
                    {
                        manager.SourceItem.Credential = UserImpersonation.CreateCredential(username, password);
                    }
                    var attachments = filesManager.GetAttachments(version.DeploySource);
                    if (attachments != null && attachments.Count > 0)
                    {
                        manager.Attachments = attachments;
                    }
                }

                // For older versions of an .aspx source, the source URL is replaced by that of
                // list[0], which holds the newest version before the reversal.
                if (version.DeploySource is SPS2003File && manager.SourceItem != null && manager.SourceItem.Url.EndsWith(".aspx") && !first)
                {
                    manager.SourceItem.Url = list[0].SourceItem.Url;
                }

                // -- Start Telligent migration sub
                try
                {
                    var sourcePage = _createSPS2003FileCommand.SourceFile;

                    // A non-empty CanvasContent1 marks a modern page. The request then gets the
                    // items of the WikiPageComments list under the created item's grandparent
                    // whose parentId equals the source page's Id, along with the target folder's
                    // parent URL. Any exception in this step is swallowed, and the item then goes
                    // up without comments.
                    if (version.Properties.GetPropertyValueByName("CanvasContent1") != null &&
                        version.Properties.GetPropertyValueByName("CanvasContent1").ToString() != string.Empty)
                    {
                        int sourcepageId = Convert.ToInt32(sourcePage.Properties.GetPropertyValueByName("Id"));
                        ismodernpage = true;
                        var pagecomment = ((SPS2003List)((InfoItem)_createSPS2003FileCommand.CreatedItem.Parent).Parent.Children
                                           .Find(s => s.Name == "WikiPageComments")).Children.Where
                                           (p => Convert.ToInt32(p.Properties.GetPropertyValueByName("parentId"))
                                           == sourcepageId).ToList();
                        manager._pagecomment = pagecomment;
                        manager._ismodernpage = ismodernpage;
                        manager._parentUrl = ((InfoItem)_createSPS2003FileCommand.TargetFolder.Parent).Url;
                    }
                }
                catch (Exception) { }

                // -- End Telligent migration sub

                manager.SourceXml = version.SourceXml;
                list.Add(manager);
                versions.Add(version);
                version = version.PrevVersion as SPS2003File; 
                first = false;
            }

            // The reversal puts the oldest version first in the request, while versions keeps
            // newest first; the caller's countdown index relies on that pairing.
            list.Reverse();

            return list;
        }

        #endregion // ICommand Implementation
    }
}
