/*
 * Exposes WCF operations that read and change SharePoint web and list item property bags. Each
 * public operation opens the web by URL, does its work, and passes the web to DisposeWebAndSite in
 * a finally block. Per-list SourceXmlGenerator objects are kept as one serialized
 * SourceXmlGeneratorCollection under a single web property key, keyed by list Guid; upsert and
 * removal deserialize it, change it, and write the whole collection back. Failures in public
 * operations are logged and rethrown as FaultException<ExceptionDetail> so they reach the WCF
 * client. Two removal operations run their work on a ThreadHelper and wait for it before
 * returning.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Taxonomy;
    using Talnelio.Common.Threading;
    using CalneNia;

#region SPS2013 Provider
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Opens the web for the URL, stores the generator under the list Guid through
        /// SaveSourceXmlGeneratorToWeb, and disposes the web and site even when saving throws; no
        /// exception is wrapped here, so callers see the raw SharePoint error.
        /// </summary>
        void SaveSourceXmlGeneratorByUrl(string webUrl,
            string context,
            string majorKey,
            Guid listUid,
            SourceXmlGenerator value)
        {
            // Starting at null gives the finally block a defined value to pass when OpenWeb throws
            // before assignment.
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);
                SaveSourceXmlGeneratorToWeb(web,
                   majorKey,
                   listUid,
                   value);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// The upsert already writes and commits the property collection; Properties.Update and
        /// web.Update follow so the web itself is committed as well.
        /// </summary>
        void SaveSourceXmlGeneratorToWeb(SPWeb web,
            string majorKey,
            Guid listUid,
            SourceXmlGenerator value)
        {
            UpsertSourceXmlGeneratorInPropertyBag(web, majorKey, listUid, value);
            web.Properties.Update();
            web.Update();
        }

        /// <summary>
        /// When the key exists, both the stored string and the new value must be well-formed XML:
        /// the new value's root element becomes the last child of the stored root. For example,
        /// stored "&lt;a&gt;&lt;x/&gt;&lt;/a&gt;" plus value "&lt;y/&gt;" gives
        /// "&lt;a&gt;&lt;x/&gt;&lt;y/&gt;&lt;/a&gt;". When the key is absent, the value is added
        /// unparsed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AppendToExistingKeyInWebPropertyBag(string webUrl, string key, string value)
        {
            XmlNode additionalNode;
            XmlNode masterNode;
            SPWeb web = null;

            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);

                global::LogHelper.LogInfo(StringTable.zm(16618), key, value, webUrl);

                if (web.Properties.ContainsKey(key))
                {
                    global::LogHelper.LogInfo(StringTable.zm(16593), webUrl, key, web.Properties[key] as string);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, loading caller-supplied XML does not fetch external DTDs
                    // or entities.
                    doc.XmlResolver = null;
                    doc.LoadXml(value);
                    additionalNode = doc.DocumentElement;

                    // Reloading the same XmlDocument keeps additionalNode's owner document equal
                    // to masterNode's, which lets AppendChild accept it without ImportNode.
                    doc.LoadXml(web.Properties[key] as string);
                    masterNode = doc.DocumentElement;

                    masterNode.AppendChild(additionalNode);
                    web.Properties[key] = masterNode.OuterXml;
                }
                else
                {
                    global::LogHelper.LogInfo(StringTable.zm(16404), webUrl, key);
                    web.Properties.Add(key, value);
                }

                // Only the property collection is committed here; web.Update is not called on this
                // path.
                web.Properties.Update();
                global::LogHelper.LogInfo(StringTable.zm(16453), key, value, webUrl);
            }
            catch (Exception ex)
            {
                // The original exception is logged before wrapping, and ExceptionDetail carries
                // its type and message to the WCF client.
                global::LogHelper.LogInfo(StringTable.zm(16775), key, value, webUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Upserts one list's generator into the collection stored under majorKey. The commit comes
        /// from the upsert's Properties.Update. The error log prefers web.Url once the web is open
        /// and falls back to the requested URL if OpenWeb failed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddValueToWebPropertyBag(string webUrl,
            string majorKey,
            Guid listUid,
            SourceXmlGenerator value)
        {

            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);

                UpsertSourceXmlGeneratorInPropertyBag(web,
                    majorKey,
                    listUid,
                    value);
            }
            catch (Exception exc)
            {
                global::LogHelper.LogInfo(StringTable.zm(16837), majorKey, value, web != null ? web.Url : webUrl, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Reads the collection stored at majorKey, or starts an empty one, then replaces or adds
        /// the entry for listUid and serializes the entire collection back. For example, a
        /// collection holding list A upserted with B ends with two entries. Upserting A again
        /// replaces A's generator and still leaves two.
        /// </summary>
        void UpsertSourceXmlGeneratorInPropertyBag(SPWeb web,
            string majorKey,
            Guid listUid,
            SourceXmlGenerator value)
        {
            SourceXmlGeneratorCollection fields;
            if (web.Properties.ContainsKey(majorKey))
            {
                fields = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[majorKey]);
            }
            else
            {
                fields = new SourceXmlGeneratorCollection();
            }

            SourceXmlGenerator xml;
            // TryGetValue lets the old generator be logged before it is overwritten; both branches
            // leave exactly one entry for listUid.
            if (fields.TryGetValue(listUid, out xml))
            {
                global::LogHelper.LogInfo(StringTable.zm(16653), web.Url, listUid, xml);
                fields[listUid] = value;
            }
            else
            {
                global::LogHelper.LogInfo(StringTable.zm(16717), web.Url, listUid);
                fields.Add(listUid, value);
            }
            web.Properties[majorKey] = WCFUtils.Serialize(fields);
            web.Properties.Update();
        }

        /// <summary>
        /// The removal runs on a ThreadHelper: Start, then WaitForThread blocks until it finishes,
        /// then ThrowException is called so the catch block below can log and wrap what it raises.
        /// The argument array order must match RemoveListFromPropertyBagByUrl's parameters (webUrl,
        /// listId).
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveValueFromWebListsPropertyBag(string webUrl, Guid listId)
        {
            try
            {
                ThreadHelper th = new ThreadHelper(
                    new GuidNotifier(
                        RemoveListFromPropertyBagByUrl), new object[] { webUrl, listId });

                th.Start();
                th.WaitForThread();
                th.ThrowException();
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(StringTable.zm(18101), listId, webUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Thread entry point for RemoveValueFromWebListsPropertyBag; it opens and disposes its own
        /// web, so no SPWeb crosses threads.
        /// </summary>
        void RemoveListFromPropertyBagByUrl(string webUrl, Guid listId)
        {
            SPWeb web = null;

            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);
                RemoveListFromPropertyBag(web, listId);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Works only on the generator collection under the fixed key StringTable.zm(6791), the
        /// same key GetMatchingTargetListPropertyBag reads. If that key or the list's entry is
        /// missing, it only logs. web.Update runs in every case.
        /// </summary>
        void RemoveListFromPropertyBag(SPWeb web, Guid listId)
        {
            int count = web.Properties.Count;

            global::LogHelper.LogInfo(StringTable.zm(18167), listId, web.Url, count);

            if (web.Properties.ContainsKey(StringTable.zm(6791)))
            {
                SourceXmlGeneratorCollection collection =
                    WCFUtils.Deserialize<SourceXmlGeneratorCollection>(
                        (string)web.Properties[StringTable.zm(6791)]);

                // The collection is re-serialized and committed only when an entry was actually
                // removed.
                if (collection.ContainsKey(listId))
                {
                    global::LogHelper.LogInfo(StringTable.zm(17969), web.Url, listId);
                    collection.Remove(listId);
                    web.Properties[StringTable.zm(6791)] = WCFUtils.Serialize(collection);
                    web.Properties.Update();
                }
                else
                {
                    global::LogHelper.LogInfo(StringTable.zm(18021), web.Url, listId);
                }
            }
            else
            {
                global::LogHelper.LogInfo(StringTable.zm(18012), web.Url);
            }
            web.Update();
        }

        /// <summary>
        /// Sets one property on a list item. Looking up a list Guid or item id that does not exist
        /// raises an exception, which is logged with all arguments and returned as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddValueToListItemPropertyBag(string webUrl,
            Guid listUid,
            int itemId,
            string key,
            string value)
        {
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);
                SPListItem listItem = web.Lists[listUid].Items.GetItemById(itemId);
                // The indexer both adds a new key and overwrites an existing one; listItem.Update
                // persists the change.
                listItem.Properties[key] = value;
                listItem.Update();
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(StringTable.zm(18327), webUrl, listUid, itemId, key, value, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Follows the same thread pattern as RemoveValueFromWebListsPropertyBag, with webUrl and
        /// key passed in parameter order to RemoveKeyFromWebPropertyBagByUrl.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveValueFromWebPropertyBag(string webUrl, string key)
        {
            try
            {
                ThreadHelper th = new ThreadHelper(
                    new KeyRemovalDelegate(
                        RemoveKeyFromWebPropertyBagByUrl), new object[] { webUrl, key });

                th.Start();
                th.WaitForThread();
                th.ThrowException();
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(StringTable.zm(18196), key, webUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        void RemoveKeyFromWebPropertyBagByUrl(string webUrl, string key)
        {
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);
                RemoveKeyFromPropertyBag(web, key);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Clears the key by assigning null. The property count is logged before and after the
        /// commit, so the log shows whether the bag shrank. A missing key is only logged, and both
        /// commits still run.
        /// </summary>
        void RemoveKeyFromPropertyBag(SPWeb web, string key)
        {
            int count = web.Properties.Count;

            global::LogHelper.LogInfo(StringTable.zm(17578), key, web.Url, count);

            if (web.Properties.ContainsKey(key))
            {
                global::LogHelper.LogInfo(StringTable.zm(17658), web.Url, key, web.Properties[key]);
                web.Properties[key] = null;
            }
            else
            {
                global::LogHelper.LogInfo(StringTable.zm(18021), web.Url, key);
            }

            web.Properties.Update();
            web.Update();
            global::LogHelper.LogInfo(StringTable.zm(17443), key, web.Url, web.Properties.Count);
        }

        /// <summary>
        /// Moves a file or folder from itemUrl to newItemUrl, then applies propsToSet to the moved
        /// item's list item through SetListItemProperties, with its other arguments null. Any other
        /// object type does nothing and returns false, so true means a move happened.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RenameFileOrFolder(TSPFileSystemObjectType typeFileOrFolder, string itemUrl, string newItemUrl, Dictionary<string, object> propsToSet)
        {
            bool movedFile = false;
            SPWeb web = null;
            try
            {
                // The site is opened from the item URL, and the parameterless OpenWeb opens the
                // web that URL falls in, so no separate web URL is needed.
                using (SPSite site = new SPSite(itemUrl))
                {
                    using (web = site.OpenWeb())
                    {
                        if (web != null)
                        {
                            SPListItem item = null;
                            if (typeFileOrFolder == TSPFileSystemObjectType.File)
                            {
                                SPFile file = web.GetFile(itemUrl);
                                file.MoveTo(newItemUrl);
                                // Item is read after MoveTo, so the properties are set on the item
                                // at its new location.
                                item = file.Item;
                                movedFile = true;
                            }
                            else if (typeFileOrFolder == TSPFileSystemObjectType.Folder)
                            {
                                SPFolder folder = web.GetFolder(itemUrl);
                                folder.MoveTo(newItemUrl);
                                item = folder.Item;
                                movedFile = true;
                            }

                            if (movedFile)
                            {
                                SetListItemProperties(item, null, null, null, null, propsToSet);
                            }
                        }
                    }
                }
                return movedFile;
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(StringTable.zm(18244), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Scans every property whose key ends with the suffix StringTable.zm(17864), compared
        /// case-insensitively. It parses each value as XML and compares a selected node's attribute
        /// against requiredSourceListGuid. The first match returns the key's text before '#'; for
        /// example, a key "Docs#…" yields "Docs". If nothing matches, it returns an empty string.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetList(string webUrl, string requiredSourceListGuid)
        {
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);
                if (web != null)
                {
                    global::LogHelper.LogInfo(StringTable.zm(17482), webUrl, requiredSourceListGuid);

                    global::LogHelper.LogInfo(StringTable.zm(17843), webUrl, web.Properties.Count);
                    DumpPropertyBagToLog(webUrl);
                    foreach (DictionaryEntry item in web.Properties)
                    {
                        var key = item.Key.ToString();
                        if (key.EndsWith(StringTable.zm(17864), true, CultureInfo.InvariantCulture))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            // A value under a matching key that is not well-formed XML throws here
                            // and ends the whole search as a fault.
                            doc.LoadXml(item.Value.ToString());
                            XmlNode generatorsNode = doc.DocumentElement.SelectSingleNode(StringTable.zm(17696));
                            if (generatorsNode != null)
                            {
                                string guid = generatorsNode.Attributes[StringTable.zm(2158)].Value;
                                global::LogHelper.LogInfo(StringTable.zm(17713), webUrl, key);
                                // This is a case-insensitive string comparison, not a Guid
                                // comparison, so both sides must use the same Guid text format;
                                // for example, braced and unbraced forms do not match.
                                if (string.Compare(guid, requiredSourceListGuid, true) == 0)
                                {
                                    global::LogHelper.LogInfo(StringTable.zm(17790), webUrl);
                                    // The key must contain '#'. Otherwise IndexOf returns -1,
                                    // Substring throws ArgumentOutOfRangeException, and the catch
                                    // turns it into a fault.
                                    return key.Substring(0, key.IndexOf('#'));
                                }
                            }
                            else
                            {
                                global::LogHelper.LogInfo(StringTable.zm(47783), key, item.Value.ToString());
                            }
                        }
                    }
                    return string.Empty;
                }
                else
                {
                    // A null web is turned into an exception here so the catch block logs and
                    // wraps it like any other failure.
                    throw new NullReferenceException(string.Format(StringTable.zm(47868), webUrl));
                }
            }
            catch (Exception exc)
            {
                global::LogHelper.LogInfo(StringTable.zm(47813), webUrl, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Searches the generator collection under StringTable.zm(6791) for an
        /// SPS2003BaseListSourceXmlGenerator whose Uid equals requiredSourceListGuid. It returns
        /// that entry's collection key, the separator StringTable.zm(7371), and the generator's
        /// XML. A missing property key or no match returns an empty string; a malformed Guid string
        /// makes the Guid constructor throw FormatException, which becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetListPropertyBag(string webUrl, string requiredSourceListGuid)
        {
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(webUrl);
                if (web != null)
                {
                    global::LogHelper.LogInfo(StringTable.zm(8035), webUrl, requiredSourceListGuid);
                    global::LogHelper.LogInfo(StringTable.zm(7353), webUrl, web.Properties.Count);
                    DumpPropertyBagToLog(webUrl);

                    if (web.Properties.ContainsKey(StringTable.zm(6791)))
                    {
                        string action = web.Properties[StringTable.zm(6791)];
                        Guid guid = new Guid(requiredSourceListGuid);
                        SourceXmlGeneratorCollection fields =
                            WCFUtils.Deserialize<SourceXmlGeneratorCollection>(action);

                        List<Guid> keys;
                        List<SourceXmlGenerator> values;
                        // Index i pairs keys[i] with values[i], which relies on the collection
                        // enumerating Keys and Values in matching order.
                        values = new List<SourceXmlGenerator>(fields.Values);
                        keys = new List<Guid>(fields.Keys);
                            
                        // The search runs from the end, so when several generators share the Uid,
                        // the last one in enumeration order is returned.
                        for (int i = values.Count - 1; i >= 0; i--)
                        {
                            SourceXmlGenerator current = values[i];

                            // Generators of other types are skipped, because only this type
                            // exposes the Uid being matched.
                            if (current is SPS2003BaseListSourceXmlGenerator)
                            {
                                if (((SPS2003BaseListSourceXmlGenerator)current).Uid == guid)
                                {
                                    Guid key = keys[i];
                                    string getUidAndXml = key.ToString() + StringTable.zm(7371) + Utils.SerializeToXml(current);
                                    return getUidAndXml;
                                }
                            }
                        }
                    }
                    return string.Empty;
                }
                else
                {
                    throw new NullReferenceException(string.Format(StringTable.zm(47868), webUrl));
                }
            }
            catch (Exception exc)
            {
                global::LogHelper.LogInfo(StringTable.zm(7373), webUrl, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }
    }
#endregion
}
