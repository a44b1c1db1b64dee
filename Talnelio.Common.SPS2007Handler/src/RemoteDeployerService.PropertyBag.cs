/*
 * Exposes WCF operations that read and change SharePoint property bags on webs and list items, and
 * one that moves a file or folder and then sets properties on its item. Several web keys hold a
 * serialized CalneNia.SourceXmlGeneratorCollection keyed by Guid; writers deserialize it with
 * WCFUtils, change one entry, reserialize it and store it back under the same key. Three
 * operations run their worker through ThreadHelper by calling Start, WaitForThread and then
 * ThrowException. Each public operation logs a failure and rethrows it as
 * FaultException<ExceptionDetail>, and each passes the web it opened to DisposeWebAndSite in a
 * finally block. Two lookups search a web's bag for a source list Guid and return the matching
 * target key, or an empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;

using Talnelio.Common;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Moves the entry for subKey from the collection stored under keyToRemove into the
        /// collection stored under keyToAdd. The argument array must list values in the same order
        /// as ReplaceSubkeyWorker's parameters. ThrowException is called only after WaitForThread
        /// returns, so whatever it raises reaches the catch below.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public void ReplaceSubkeyInWebPropertyBag(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, CalneNia.SourceXmlGenerator value)
        {
            try
            {
                ThreadHelper helper = new ThreadHelper(new ReplaceSubkeyDelegate(ReplaceSubkeyWorker), new object[] { webUrl, keyToRemove, keyToAdd, subKey, value });
                helper.Start();
                helper.WaitForThread();

                helper.ThrowException();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("ReplaceSubkeyInWebPropertyBag(String keyToRemove={0}, String webUrl={1}). ERROR = {2}", new object[] { keyToRemove, webUrl, ex });
                // Wrapping the exception in FaultException<ExceptionDetail> sends a typed WCF
                // fault to the client that carries the original message and details.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Worker run on the helper thread, which opens and disposes its own web. If keyToRemove is
        /// missing, or its collection has no subKey, nothing is removed, but the value is still
        /// written under keyToAdd.
        /// </summary>
        void ReplaceSubkeyWorker(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, CalneNia.SourceXmlGenerator value)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);

                // The subKey entry is removed from the collection under keyToRemove, then written
                // under keyToAdd.
                if (web.Properties.ContainsKey(keyToRemove))
                {
                    CalneNia.SourceXmlGeneratorCollection removeDic = Talnelio.Common.WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(web.Properties[keyToRemove]);
                    if (removeDic.ContainsKey(subKey))
                    {
                        removeDic.Remove(subKey);
                        // This assignment only changes the in-memory bag. It is persisted together
                        // with the keyToAdd change by the Properties.Update reached through
                        // UpdateWebPropertyBag. If keyToRemove equals keyToAdd, the next step
                        // reads this reduced collection and adds the entry back.
                        web.Properties[keyToRemove] = Talnelio.Common.WCFUtils.Serialize(removeDic);
                    }
                }
                UpdateWebPropertyBag(web, keyToAdd, subKey, value);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Adds or replaces the entry through AddOrUpdateCollectionValue, which already updates the
        /// bag, and then updates the bag and the web again.
        /// </summary>
        void UpdateWebPropertyBag(SPWeb web, string majorKey, Guid listUid, CalneNia.SourceXmlGenerator value)
        {
            AddOrUpdateCollectionValue(web, majorKey, listUid, value);
            //for force saving

            web.Properties.Update();
            web.Update();
        }

        /// <summary>
        /// Appends XML to an existing bag value. For a missing key, value is stored as given.
        /// Otherwise the root element of value becomes the last child of the stored root: a stored
        /// value of &lt;a&gt;&lt;b/&gt;&lt;/a&gt; plus &lt;c/&gt; gives
        /// &lt;a&gt;&lt;b/&gt;&lt;c/&gt;&lt;/a&gt;. Both strings must be well-formed XML, or an
        /// XmlException is logged and turned into a fault. Only the bag is updated, not the web.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public void AppendToExistingKeyInWebPropertyBag(string webUrl, string key, string value)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);
                LogHelper.LogMessage("Started AppendToExistingKeyInWebPropertyBag for the key={0}, value={1}, url={2}", new object[] { key, value, webUrl });

                if (!web.Properties.ContainsKey(key))
                {
                    LogHelper.LogMessage("The propertybag for the url {0} doesn't contain the key {1}, so we will just add it", new object[] { webUrl, key });
                    web.Properties.Add(key, value);
                }
                else
                {
                    LogHelper.LogMessage("The propertybag for the url {0} contains the key {1} with the value {2}, so we will append to it", new object[] { webUrl, key, web.Properties[key] });

                    XmlNode valueNode, currNode;

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(value);
                    valueNode = doc.DocumentElement;

                    // The same XmlDocument is loaded again on purpose. valueNode stays owned by
                    // doc after the reload, so AppendChild accepts it. A node from a separate
                    // document would have to be imported first.
                    doc.LoadXml(web.Properties[key]);
                    currNode = doc.DocumentElement;
                    currNode.AppendChild(valueNode);
                    web.Properties[key] = currNode.OuterXml;
                }

                web.Properties.Update();
                LogHelper.LogMessage("Finished AppendToExistingKeyInWebPropertyBag for the key={0}, value={1}, url={2}", new object[] { key, value, webUrl });
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("AppendToExistingKeyInWebPropertyBag({0},{1},{2}). ERROR = {3}", new object[] { key, value, webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Adds or replaces one entry in the collection under majorKey and calls the worker
        /// directly, with no helper thread. Unlike UpdateWebPropertyBag, it updates only the
        /// property bag, not the web.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public void AddValueToWebPropertyBag(string webUrl, string majorKey, Guid listUid, CalneNia.SourceXmlGenerator value)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);
                AddOrUpdateCollectionValue(web, majorKey, listUid, value);

            }
            catch (Exception ex)
            {
                // The log uses the opened web's Url when OpenWeb succeeded, and otherwise the URL
                // the caller passed in.
                LogHelper.LogMessage("AddValueToWebPropertyBag({0},{1}). ErrorUrl = {2} ERROR = {3}", new object[] { majorKey, value, web != null ? web.Url : webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Shared by the write paths. A missing majorKey starts an empty collection. The listUid
        /// entry is then replaced or added, and the whole collection is reserialized over the key.
        /// For example, {A:x} with B gives {A:x, B:value}, and with A gives {A:value}. Existing
        /// entries for other Guids are kept.
        /// </summary>
        void AddOrUpdateCollectionValue(SPWeb web, string majorKey, Guid listUid, CalneNia.SourceXmlGenerator value)
        {
            //Get the dictionary from the main key if exist
            CalneNia.SourceXmlGeneratorCollection currentDic = web.Properties.ContainsKey(majorKey) ? Talnelio.Common.WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(web.Properties[majorKey]) : new CalneNia.SourceXmlGeneratorCollection();

            CalneNia.SourceXmlGenerator outputValue;
            // TryGetValue is used instead of ContainsKey so that the replaced value can be written
            // to the log.
            if (currentDic.TryGetValue(listUid, out outputValue))
            {
                LogHelper.LogMessage("Replacing old value {2} for current Upper list : {1}, WebUrl = {0}", new object[] { web.Url, listUid, outputValue });
                currentDic[listUid] = value;
            }
            else
            {
                LogHelper.LogMessage("Couldn't find old value . Trying to add the new value - WebUrl = {0}, Current List Guid = {1}", new object[] { web.Url, listUid });
                currentDic.Add(listUid, value);
            }

            web.Properties[majorKey] = Talnelio.Common.WCFUtils.Serialize(currentDic);
            web.Properties.Update();
        }

        /// <summary>
        /// Removes the listId entry from the collection stored under ConstValues.LISTS. The work
        /// runs on a helper thread in the same way as the replace operation.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public void RemoveValueFromWebListsPropertyBag(string webUrl, Guid listId)
        {
            try
            {
                ThreadHelper helper = new ThreadHelper(new RemoveListEntryDelegate(RemoveListEntryWorker), new object[] { webUrl, listId });
                helper.Start();
                helper.WaitForThread();

                helper.ThrowException();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("RemoveValueFromWebListsPropertyBag({0},{1}). ERROR = {2}", new object[] { listId, webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        void RemoveListEntryWorker(string webUrl, Guid listId)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);
                RemoveListEntryFromBag(web, listId);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Logs the number of bag pairs first. If the LISTS key or the listId entry is missing, it
        /// only logs. When the entry exists, the collection is rewritten without it and the bag is
        /// updated. web.Update runs in every case.
        /// </summary>
        void RemoveListEntryFromBag(SPWeb web, Guid listId)
        {
            int amountOfPairs = web.Properties.Count;
            LogHelper.LogMessage("Iterating on - {0}.Url = {1}, amountOfPairs = {2}", new object[] { listId, web.Url, amountOfPairs });

            //Get the dictionary from the main key if exist
            if (web.Properties.ContainsKey(ConstValues.LISTS))
            {
                CalneNia.SourceXmlGeneratorCollection currentDic = Talnelio.Common.WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(web.Properties[ConstValues.LISTS]);

                if (currentDic.ContainsKey(listId))
                {
                    LogHelper.LogMessage("In the propertybag- Removing from the web {0} the listId {1}", new object[] { web.Url, listId });

                    currentDic.Remove(listId);//remove the old value
                    web.Properties[ConstValues.LISTS] = Talnelio.Common.WCFUtils.Serialize(currentDic);//save the actual value
                    web.Properties.Update();
                }
                else
                {
                    LogHelper.LogMessage("In the propertybag- The webUrl = {0} doesn't contains the listId {1} so that we won't do anything", new object[] { web.Url, listId });
                }
            }
            else
            {
                LogHelper.LogMessage("In the propertybag-The webUrl = {0} doesn't contains the lists key", new object[] { web.Url });
            }

            web.Update();
        }

        /// <summary>
        /// Writes to the property bag of a single list item, replacing any existing value for key,
        /// and item.Update persists it. A list Guid or item id that cannot be resolved raises an
        /// exception, which is logged and wrapped as a fault.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public void AddValueToListItemPropertyBag(string webUrl, Guid listUid, int itemId, string key, string value)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);

                SPListItem item = web.Lists[listUid].Items.GetItemById(itemId);
                item.Properties[key] = value;
                item.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("AddValueToListItemPropertyBag({0},{1},{2},{3},{4}). ERROR = {5}", new object[] { webUrl, listUid, itemId, key, value, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Clears one web bag key on a helper thread through RemoveWebPropertyWorker, using the
        /// same start, wait and ThrowException sequence.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public void RemoveValueFromWebPropertyBag(string webUrl, string key)
        {
            try
            {
                ThreadHelper helper = new ThreadHelper(new RemoveWebPropertyDelegate(RemoveWebPropertyWorker), new object[] { webUrl, key });
                helper.Start();
                helper.WaitForThread();
                helper.ThrowException();

            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("RemoveValueFromWebPropertyBag({0},{1}). ERROR = {2}", new object[] { key, webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// The site and web are opened from itemUrl itself, so itemUrl must be a full URL inside
        /// the target web. A File is moved with GetFile and a Folder with GetFolder. Any other type
        /// moves nothing and returns false. After a move, propsToSet is applied to the moved
        /// object's item, and true is returned.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public bool RenameFileOrFolder(TSPFileSystemObjectType typeFileOrFolder, string itemUrl, string newItemUrl, Dictionary<string, object> propsToSet)
        {
            bool isFound = false;
            SPWeb web = null;

            try
            {
                using (SPSite site = new SPSite(itemUrl))
                using (SPWeb targetWeb = web = site.OpenWeb())
                {
                    if (web != null)
                    {

                        SPListItem oItem = null;

                        if (typeFileOrFolder == TSPFileSystemObjectType.File)
                        {

                            SPFile oFile = web.GetFile(itemUrl);

                            oFile.MoveTo(newItemUrl);
                            oItem = oFile.Item;

                            isFound = true;

                        }

                        // isFound is set by the file branch, so the folder branch runs only when
                        // the file branch did not.
                        if (!isFound)
                        {

                            if (typeFileOrFolder == TSPFileSystemObjectType.Folder)
                            {
                                SPFolder oFolder = web.GetFolder(itemUrl);

                                oFolder.MoveTo(newItemUrl);

                                oItem = oFolder.Item;


                                isFound = true;

                            }

                        }

                        if (isFound)
                        {
                            SetListItemProperties(oItem, null, null, null, null, propsToSet);
                        }
                    }

                    return isFound;

                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("RenameFileOrFolder. ERROR = {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Worker run on the helper thread. It opens the web, clears the key and disposes the web
        /// even when clearing fails.
        /// </summary>
        private void RemoveWebPropertyWorker(string webUrl, string key)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);

                RemoveWebPropertyValue(web, key);

            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Clears the key by assigning null, then updates both the bag and the web. A missing key
        /// is only logged, and the updates still run. The pair count is logged before and after, so
        /// the log shows whether the entry disappeared.
        /// </summary>
        private void RemoveWebPropertyValue(SPWeb web, string key)
        {
            int amountOfPairs = web.Properties.Count;
            LogHelper.LogMessage("Iterating on - {0}, webUrl = {1}, amountOfPairs = {2}", new object[] { key, web.Url, amountOfPairs });

            if (web.Properties.ContainsKey(key))
            {
                LogHelper.LogMessage("Removing or at least trying to do, webUrl = {0}, key = {1} we ran into this pair {2}", new object[] { web.Url, key, web.Properties[key] });
                web.Properties[key] = null;
            }
            else
            {
                LogHelper.LogMessage("In RemoveValueFromWebPropertyBagExact - The propertyBag doesn't have this key. webUrl = {0}, key = {1}", new object[] { web.Url, key });
            }
            web.Properties.Update();
            web.Update();

            amountOfPairs = web.Properties.Count;
            LogHelper.LogMessage("In RemoveValueFromWebPropertyBagExact, after the deletion operation - The amendments of propertybag were updated. key = {0}, webUrl {1}, amountOfPairs = {2}", new object[] { key, web.Url, amountOfPairs });
        }

        [OperationBehavior(
         Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetList(string webUrl, string requiredSourceListGuid)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);
                // A failed open is turned into an explicit exception that names the URL, which the
                // catch then converts into a fault.
                if (web == null)
                    throw new NullReferenceException(String.Format("The object wasn't found by webUrl = {0}", webUrl));
                LogHelper.LogMessage("In GetMatchingTargetListExact(webUrl = {0}, requiredSourceListGuid = {1}. Started", new object[] { webUrl, requiredSourceListGuid });
                LogHelper.LogMessage("In GetMatchingTargetListExact(webUrl = {0}) - The propertybag holds {1} pairs", new object[] { webUrl, web.Properties.Count });

                DumpPropertyBagToLog(webUrl);

                // Returns on the first match in the bag's enumeration order. Keys are matched
                // against SOURCE_XML_GENERATOR by suffix, ignoring case, using the invariant
                // culture.
                foreach (DictionaryEntry item in web.Properties)
                {
                    string key = item.Key.ToString();
                    if (!key.EndsWith(ConstValues.SOURCE_XML_GENERATOR, true, CultureInfo.InvariantCulture))
                        continue;
                    XmlDocument retDoc = new XmlDocument();
                    retDoc.LoadXml(item.Value.ToString());

                    // Entries whose XML has no MIGRATION_COLLECTION child under the root are
                    // logged and skipped. A stored value that is not valid XML throws instead and
                    // fails the whole lookup.
                    XmlNode currNode = retDoc.DocumentElement.SelectSingleNode(ConstValues.MIGRATION_COLLECTION);

                    if (currNode != null)
                    {
                        // The node must carry the ID attribute; without it, reading Value throws.
                        // The Guid is compared as text, ignoring case, so upper and lower case
                        // forms of the same Guid match.
                        string Uid = currNode.Attributes[ConstValues.ID_ATTRIBUTE].Value;

                        LogHelper.LogMessage("In GetMatchingTargetListExact(webUrl = {0}, key = {1}) - Checking the xml", new object[] { webUrl, key });

                        if (String.Compare(Uid, requiredSourceListGuid, true) == 0)
                        {
                            LogHelper.LogMessage("Pair is found. url = {0}", new object[] { webUrl });

                            // The matched key must contain '#'. The text before the first '#' is
                            // returned, so a key of the form prefix#suffix yields prefix.
                            return key.Substring(0, key.IndexOf('#'));
                        }
                    }
                    else
                    {
                        LogHelper.LogMessage("In GetMatchingTargetListExact(key = {0} - The xml element migrationColleciton doesn't exist! The xml is = {1}", new object[] { key, item.Value.ToString() });
                        continue;
                    }
                }

                //If not found at all - return empty string
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetMatchingTargetList(String webUrl = {0}). ERROR = {1}", new object[] { webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            // Reached only when no bag entry matched, after the web has been disposed.
            return string.Empty;
        }

        /// <summary>
        /// Looks up the source list in the Guid-keyed collection under ConstValues.LISTS.
        /// requiredSourceListGuid must parse as a Guid, or the FormatException is returned as a
        /// fault. The result is the entry's key, FILTER_NAME_KEY_SEPERATOR and the entry's XML
        /// serialization joined together. An empty string is returned when the key is absent or
        /// nothing matches.
        /// </summary>
        [OperationBehavior(
          Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetListPropertyBag(string webUrl, string requiredSourceListGuid)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);
                if (web == null)
                    throw new NullReferenceException(String.Format("The object wasn't found by webUrl = {0}", webUrl));
                LogHelper.LogMessage("in GetMatchingTargetListExact(webUrl = {0}, requiredSourceListGuid = {1}. Started", new object[] { webUrl, requiredSourceListGuid });
                LogHelper.LogMessage("in GetMatchingTargetListExact(webUrl = {0}) - The propertybag holds {1} pairs", new object[] { webUrl, web.Properties.Count });

                DumpPropertyBagToLog(webUrl);

                if (web.Properties.ContainsKey(ConstValues.LISTS))
                {
                    string propertyBagExtResValue = web.Properties[ConstValues.LISTS];

                    Guid requiredSourceList = new Guid(requiredSourceListGuid);

                    CalneNia.SourceXmlGeneratorCollection sourceXmlGeneratorCollection = Talnelio.Common.WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(propertyBagExtResValue);

                    List<CalneNia.SourceXmlGenerator> sourceXmlGeneratorCollectionValuesList = new List<CalneNia.SourceXmlGenerator>(sourceXmlGeneratorCollection.Count);
                    // Values and keys are copied into two index-aligned lists. Pairing index i in
                    // both relies on the collection enumerating Keys and Values in the same order.
                    sourceXmlGeneratorCollectionValuesList.AddRange(sourceXmlGeneratorCollection.Values);

                    List<Guid> extResXmlGeneratorCollectionKeysList = new List<Guid>(sourceXmlGeneratorCollection.Count);
                    extResXmlGeneratorCollectionKeysList.AddRange(sourceXmlGeneratorCollection.Keys);

                    //Going backward as we want the most recent list to match first
                    for (int i = sourceXmlGeneratorCollectionValuesList.Count - 1; i >= 0; i--)
                    {
                        CalneNia.SourceXmlGenerator extRemoteContent = sourceXmlGeneratorCollectionValuesList[i];

                        // Only SPS2003BaseListSourceXmlGenerator entries carry a Uid to compare,
                        // so entries of any other type are skipped.
                        if (!(extRemoteContent is CalneNia.SPS2003BaseListSourceXmlGenerator))
                            continue;

                        if (((CalneNia.SPS2003BaseListSourceXmlGenerator)extRemoteContent).Uid != requiredSourceList)
                            continue;

                        Guid wantedKey = extResXmlGeneratorCollectionKeysList[i];

                        // For key k and separator s, the result is k as a string, then s, then the
                        // serialized generator. The caller must split on the separator to recover
                        // both parts.
                        return wantedKey.ToString() + ConstValues.FILTER_NAME_KEY_SEPERATOR + Talnelio.Common.Utils.SerializeToXml(extRemoteContent);
                    }
                }

                //If not found at all - return empty string
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetMatchingTargetList(String webUrl = {0}). ERROR = {1}", new object[] { webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return string.Empty;
        }
    }
}
