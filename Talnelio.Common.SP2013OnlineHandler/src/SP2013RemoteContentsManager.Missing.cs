using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Client;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.SP2013Online.Utils;
using Folder = Talnelio.Common.SPS2003Handler.Folder;
using Item = Talnelio.Common.SPS2003Handler.Item;
using ItemCollection = Talnelio.Common.SPS2003Handler.ItemCollection;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
using ListItemCollection = Talnelio.Common.SPS2003Handler.ListItemCollection;
using Property = Talnelio.Common.SPS2003Handler.Property;
using PropertyCollection = Talnelio.Common.SPS2003Handler.PropertyCollection;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Members the other parts of the manager call and no file held: list fields and items built from
    /// what the client object model reads, the update overloads, the read steps of
    /// GetItemsAndPropertiesCore, version uploads.
    /// </summary>
    public partial class SP2013RemoteContentsManager
    {
        /// <summary>The list's fields from its schema XML.</summary>
        public PropertyCollection GetPropertiesFromNode(SPList list, XmlNode listXml)
        {
            return SharePointApiHandler.GetPropertiesFromNode(list.ParentSite.Url, list.ParentSite.LCID, listXml);
        }

        /// <summary>The list's fields, read from the target list's schema.</summary>
        public PropertyCollection GetProperties(SPList list, bool useCache)
        {
            if (useCache && list.Properties != null && list.Properties.Count > 0)
                return list.Properties;
            return GetPropertiesFromNode(list, SharePointApiHandler.GetListXml(list.ParentSite.Url, list.Guid.ToString()));
        }

        /// <summary>
        /// An item of the partial item's list from the field values the client object model read
        /// (converted for the Deployer): a folder when FSObjType says so, else a list item; each value
        /// goes into a copy of the list's field of that name.
        /// </summary>
        public Item CreateListItemFromDictionary(Item partialItem, Dictionary<string, object> fieldValues)
        {
            SPList list = partialItem.List;
            var properties = new PropertyCollection(fieldValues.Count);
            foreach (KeyValuePair<string, object> pair in fieldValues)
            {
                Property listProperty = list == null || list.Properties == null ? null : list.Properties.GetPropertyByName(pair.Key);
                Property property = listProperty != null
                    ? (Property)listProperty.Clone()
                    : new Property(pair.Key, pair.Key, PropertyType.Text, null);
                property.DirectValue = DERemoteUtilityInternal.ConvertSPFieldValueForDeployer(pair.Value);
                properties.Add(property);
            }

            string id = fieldValues.TryGetValue("ID", out object idValue) && idValue != null ? idValue.ToString() : partialItem.Id;
            string name = fieldValues.TryGetValue("FileLeafRef", out object leaf) && leaf != null ? leaf.ToString()
                : fieldValues.TryGetValue("Title", out object title) && title != null ? title.ToString() : partialItem.Name;
            string url = partialItem.Url;
            if (fieldValues.TryGetValue("FileRef", out object fileRef) && fileRef != null && list != null && list.ParentSite != null
                && !string.IsNullOrEmpty(list.ParentSite.Url))
            {
                url = new Uri(new Uri(list.ParentSite.Url), fileRef.ToString()).ToString();
            }

            bool isFolder = fieldValues.TryGetValue("FSObjType", out object objType) && objType != null && objType.ToString() == "1";
            Item item = isFolder
                ? (Item)new Folder(name, url, id, list, properties)
                : new ListItem(name, url, id, list, properties);
            if (fieldValues.TryGetValue("_UIVersionString", out object version) && version != null)
                item.Version = version.ToString();
            return item;
        }

        /// <summary>One of the item's versions as the version history gives it.</summary>
        private Item CreateItemFromVersionData(Item listItem, ItemMetadata version)
        {
            Item item = CreateListItemFromDictionary(new ListItem(listItem.Name, version.ItemUrl, listItem.Id, listItem.List),
                version.Properties ?? new Dictionary<string, object>());
            item.Url = version.ItemUrl;
            item.Version = version.VersionNumber;
            item.VersionComments = version.CheckInComment;
            return item;
        }

        /// <summary>The update of a file the client object model just uploaded (no retry).</summary>
        public void UpdateItemProperties(MSOList spList, Microsoft.SharePoint.Client.ListItem spItem, ClientRuntimeContext clientContext, Dictionary<string, object> properties, string webUrl, FileSystemObjectType itemType, string propertyBagMetaInfo, bool uselinkresolverservice, bool overrite, out bool reCommitProperties)
        {
            UpdateItemProperties(spList, spItem, clientContext, properties, webUrl, itemType, propertyBagMetaInfo, uselinkresolverservice, overrite, out reCommitProperties, false);
        }

        /// <summary>The update of the properties of the list's item with the id.</summary>
        private void UpdateItemProperties(string webUrl, Item item, int id, Dictionary<string, object> properties, bool uselinkresolverservice, bool overrite)
        {
            MSOList spList = SharePointApiHandler.ReadList(webUrl, item.List.Guid.ToString());
            using (ClientContext clientContext = Admin.GetAuthenticatedClientContext(webUrl))
            {
                Microsoft.SharePoint.Client.ListItem spItem = clientContext.Web.Lists.GetById(item.List.Guid).GetItemById(id);
                clientContext.Load(spItem);
                clientContext.ExecuteQueryWithIncrementalRetry();
                UpdateItemProperties(spList, spItem, clientContext, properties, webUrl,
                    item is Folder ? FileSystemObjectType.Folder : FileSystemObjectType.File, null, uselinkresolverservice, overrite, out bool reCommitProperties);
            }
        }

        /// <summary>
        /// Each version of a document, oldest first; all but the last are uploaded as versions. Only the first takes the
        /// overwrite (its upload deletes what stands at the URL); the later ones go onto it as its versions.
        /// </summary>
        private void UploadDocumentVersions(ListItemCollection destItems, ListItemCollection returnedItems, bool overwrite, int maximumUploadTime)
        {
            for (int i = 0; i < destItems.Count; i++)
            {
                ListItem destItem = destItems[i];
                returnedItems.Add(UploadDocument(destItem.SourceItem, destItem, overwrite && i == 0, maximumUploadTime, i < destItems.Count - 1));
            }
        }

        #region Read steps of GetItemsAndPropertiesCore
        /// <summary>The folder being read is not one of its own items.</summary>
        private bool IncludeFolderDuringRead(string listUrl, Item item, Folder folder)
        {
            return folder == null || !string.Equals(item.Url, folder.Url, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps the item read by its id; a discussion reply (its ordering longer than a root post's)
        /// is kept aside for DiscussionRelatedHandlingDuringRead.
        /// </summary>
        private bool PostProcessingOfReadedItem(SPList list, bool readVersions, Dictionary<string, Dictionary<string, int>> createdBy,
            Dictionary<string, ItemCollection> readIssuesItems, List<string> vargetUsers, Dictionary<string, Item> huge,
            bool isTargetVersioned, bool userSkipLookupColumns, Dictionary<string, DiscussionItem> repliesToDiscussionItems, Item item)
        {
            var discussionItem = item as DiscussionItem;
            if (discussionItem != null && (discussionItem.Ordering ?? string.Empty).Length > DiscussionItem.OrderingBasicLength)
                repliesToDiscussionItems[item.Id] = discussionItem;
            else
                huge[item.Id] = item;
            return readVersions;
        }

        /// <summary>The issue items kept aside by the read (none: issues are read as plain items).</summary>
        private void IssueRelatedHandlingDuringRead(Dictionary<string, ItemCollection> readIssuesItems, List<string> vargetUsers, bool isTargetVersioned)
        {
            foreach (ItemCollection issueItems in readIssuesItems.Values)
            {
                foreach (Item issue in issueItems)
                    Log.WriteLine(LogLevel.Debug, "SPRemoteHandler", "Issue item '{0}' read", issue.Url);
            }
        }

        /// <summary>Hangs each reply under its parent (by ordering) among the items read, else keeps it as an item.</summary>
        private void DiscussionRelatedHandlingDuringRead(SPList list, bool readVersions, Dictionary<string, Item> huge, Dictionary<string, DiscussionItem> repliesToDiscussionItems)
        {
            var candidates = huge.Values.Concat(repliesToDiscussionItems.Values.Cast<Item>()).ToList();
            foreach (DiscussionItem reply in repliesToDiscussionItems.Values)
            {
                var mossReply = reply as MOSSDiscussionItem;
                MOSSDiscussionItem parent = mossReply == null ? null : mossReply.FindParentInList(candidates);
                if (parent != null)
                    parent.AddChild(reply);
                else
                    huge[reply.Id] = reply;
            }
        }
        #endregion

        /// <summary>
        /// A lookup whose list has no match on the target becomes a choice column holding the values the
        /// target knows.
        /// </summary>
        private void FallBackToChoiceProperty(string reason, Property sourceProp, string srcListId, XmlElement ndField, XmlDocument xmlDoc, List<string> targetChoices)
        {
            LogERWarning("Lookup column '{0}' is created as a choice column: " + reason, sourceProp.Name, srcListId);
            SetNodeAttr(ndField, "Type", sourceProp.AllowMultipleValues ? "MultiChoice" : "Choice");
            ndField.RemoveAttribute("List");
            ndField.RemoveAttribute("ShowField");
            ndField.RemoveAttribute("WebId");
            XmlElement ndChoices = (XmlElement)ndField.AppendChild(xmlDoc.CreateElement("CHOICES"));
            foreach (string choice in targetChoices)
            {
                XmlElement ndChoice = xmlDoc.CreateElement("CHOICE");
                ndChoice.InnerText = choice;
                ndChoices.AppendChild(ndChoice);
            }
        }

        #region Target list matching (the list sources the web's property bag keeps)
        /// <summary>
        /// The most recent list of the web created from the source list: "target list id#source XML",
        /// empty when there is none.
        /// </summary>
        private string GetMatchingTargetListPropertyBag(string webUrl, string requiredSourceListGuid)
        {
            var collection = DERemoteUtilityInternal.GetWebPropertyBagInfo<CalneNia.SourceXmlGeneratorCollection>(webUrl, "{DFC8691F-2432-4741-B780-3CAE3235A612}");
            if (collection == null)
                return string.Empty;
            Guid requiredSourceList = new Guid(requiredSourceListGuid);
            foreach (KeyValuePair<Guid, CalneNia.SourceXmlGenerator> pair in collection.Reverse())
            {
                var listSource = pair.Value as CalneNia.SPS2003BaseListSourceXmlGenerator;
                if (listSource != null && listSource.Uid == requiredSourceList)
                    return pair.Key.ToString() + "#" + Talnelio.Common.Utils.SerializeToXml(listSource);
            }
            return string.Empty;
        }

        /// <summary>Whether the web holds the list with this id.</summary>
        private static bool IsListOfWeb(string webUrl, string listId)
        {
            try
            {
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(webUrl);
                clientContext.Load(clientContext.Web.Lists.GetById(new Guid(listId)), l => l.Id);
                clientContext.ExecuteQueryWithIncrementalRetry();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The same for a target list known by its id.</summary>
        private string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid)
        {
            var collection = DERemoteUtilityInternal.GetWebPropertyBagInfo<CalneNia.SourceXmlGeneratorCollection>(webUrl, "{DFC8691F-2432-4741-B780-3CAE3235A612}");
            CalneNia.SourceXmlGenerator source;
            if (collection == null || !collection.TryGetValue(new Guid(requiredTargetListGuid), out source))
                return string.Empty;
            return requiredTargetListGuid + "#" + Talnelio.Common.Utils.SerializeToXml(source);
        }
        #endregion

        #region Item writes over the client object model
        /// <summary>
        /// A new item (or folder) in the parent folder, its properties written as for an upload, then
        /// its attachments (within the web application's size and extension limits when problematic
        /// attachments are skipped).
        /// </summary>
        private Microsoft.SharePoint.Client.ListItem AddSPListItem(MSOList spList, string parentFolderUrl, int parentId, string itemName,
            FileSystemObjectType objectType, Dictionary<string, object> properties, IList<ItemAttachment> attachments,
            bool ignoreProblematicAttachments, bool useLinkResolverService, out bool reCommitProperties)
        {
            ClientContext clientContext = Admin.GetAuthenticatedClientContext(spList.ParentSiteUrl);
            List list = clientContext.Web.Lists.GetById(spList.ID);
            Microsoft.SharePoint.Client.ListItem newItem = ClientContextHandler.CreateListItem(list, clientContext, parentFolderUrl, itemName, objectType);
            clientContext.Load(newItem);
            clientContext.ExecuteQueryWithIncrementalRetry();

            UpdateItemProperties(spList, newItem, clientContext, properties, spList.ParentSiteUrl, objectType, null, useLinkResolverService, true, out reCommitProperties);

            if (attachments != null && attachments.Count > 0)
            {
                var virtualServer = GetVirtualServers().FirstOrDefault();
                long maxFilePostSize = virtualServer.Value.MaxFilePostSize * 1024L * 1024L;
                var blockedExtensions = virtualServer.Value.BlockedFileExtensions == null
                    ? new List<string>() : virtualServer.Value.BlockedFileExtensions.Cast<string>().ToList();
                AddAttachmentToListItem(spList, newItem, attachments, clientContext, ignoreProblematicAttachments, maxFilePostSize, blockedExtensions);
            }

            clientContext.Load(newItem);
            clientContext.ExecuteQueryWithIncrementalRetry();
            return newItem;
        }

        /// <summary>A discussion item's properties, written as any item's.</summary>
        private Microsoft.SharePoint.Client.ListItem UpdateDiscussionItemProperties(MSOList spList, Microsoft.SharePoint.Client.ListItem spItem,
            FileSystemObjectType itemType, Dictionary<string, object> properties, bool overWrite, bool isRetryItem, bool useLinkResolverService)
        {
            UpdateItemProperties(spList, spItem, spItem.Context, properties, spList.ParentSiteUrl, itemType, null, useLinkResolverService, overWrite, out bool reCommitProperties, isRetryItem);
            return spItem;
        }

        /// <summary>
        /// A page's properties from the upload's metadata, with the Deployer's property bag entry
        /// (propertyBagValue) as the item's meta information.
        /// </summary>
        private void UpdatePageProperties(object propertyBagValue, Dictionary<string, object> properties, Microsoft.SharePoint.Client.ListItem pageItem,
            ClientContext clientContext, MSOList spList, bool isCreatedNewFile, bool isCanvasPage, out bool forceCommit)
        {
            UpdateItemProperties(spList, pageItem, clientContext, properties, spList.ParentSiteUrl, FileSystemObjectType.File,
                propertyBagValue == null ? null : Convert.ToString(propertyBagValue), true, true, out forceCommit);
        }
        #endregion
    }
}
