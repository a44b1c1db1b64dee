/*
 * Exposes service operations that read and change SharePoint web and list item property bags, and
 * that move files or folders, for remote callers. Most web-level entries are a serialized
 * SourceXmlGeneratorCollection keyed by list Guid: writers deserialize it, add, replace or remove
 * one entry, then serialize it back and save. Several public operations hand their work to a
 * ThreadHelper thread, wait for it, and rethrow its exception. Each public operation opens its own
 * SPWeb, disposes it in a finally block, and turns any failure into a logged
 * FaultException<ExceptionDetail> carrying the original message.
 */
using System;
using System.Xml;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.SPHelper;
using System.DirectoryServices;
using System.Reflection;
using Talnelio.Common.Threading;
using System.Collections.Generic;
using Microsoft.SharePoint.Taxonomy;
using System.IO;
using CalneNia;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.Net3;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		#region IRedirectorServiceProxy Members

        /// <summary>
        /// Stores value under list uid subKey inside the collection kept at keyToAdd; the worker
        /// reads only keyToAdd, and keyToRemove appears here only in the error log.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ReplaceSubkeyInWebPropertyBag(
           string webUrl,
           string keyToRemove,
           string keyToAdd,
           Guid subKey,
           SourceXmlGenerator value)
        {
            try
            {
                // The worker runs on a separate thread, and WaitForThread blocks until it ends, so
                // the call stays synchronous for the caller.
                var threadHelper = new ThreadHelper((Action<string, string, string, Guid, SourceXmlGenerator>)this.ReplaceSubkeyWorker, webUrl, keyToRemove, keyToAdd, subKey, value);
                threadHelper.Start();
                threadHelper.WaitForThread();
                // Rethrows any exception captured on the worker thread so that the catch below can
                // log it and wrap it as a fault.
                threadHelper.ThrowException();
            }
            catch (Exception error)
            {
                LogHelper.WriteInfoLog("Error in ReplaceSubkeyInWebPropertyBag for old key '{0}'.\r\nurl='{1}'\r\nerror: {2}", keyToRemove, webUrl,
                               error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
        }

        /// <summary>
        /// Opens the web on the worker thread so the SPWeb is created, used and disposed on that
        /// same thread.
        /// </summary>
        private void ReplaceSubkeyWorker(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, SourceXmlGenerator value)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWeb(webUrl);
                this.UpdateSubkeyInWebPropertyBag(spWeb, keyToAdd, subKey, value);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// Calls the upsert, which already saves the property bag, then saves the bag and the web
        /// again.
        /// </summary>
        private void UpdateSubkeyInWebPropertyBag(SPWeb spWeb, string majorKey, Guid uid, SourceXmlGenerator value)
        {
            this.UpsertValueInWebPropertyBag(spWeb, majorKey, uid, value);
            spWeb.Properties.Update();
            spWeb.Update();
        }

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AppendToExistingKeyInWebPropertyBag(
			   string webUrl,
			   string key,
			   string value)
		{
			// Adds value to the XML stored at key as a new last child of its root, or creates the
			// key with value unchanged if it is absent.
			XmlNode newNode;
			XmlNode currentNode;
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWeb(webUrl);

				LogHelper.WriteInfoLog("Try to append value '{1}' to key '{0}' at webUrl {2}", key, value, webUrl);

				// On a missing key the raw value is stored as is, not wrapped in any root element.
				if (spWeb.Properties.ContainsKey(key) == false)
				{
					LogHelper.WriteInfoLog("Failed to append value to key '{1}' at webUrl {0}. Key does not exists. Add new key with attached value.", webUrl, key);
					spWeb.Properties.Add(key, value);
					spWeb.Properties.Update();
					LogHelper.WriteInfoLog("Value '{1}' appended to key '{0}' at webUrl {2}", key, value, webUrl);
					return;
				}

				LogHelper.WriteInfoLog("Key '{1}' exists at webUrl {0} with value '{2}'.", webUrl, key, spWeb.Properties[key]);

				XmlDocument xmlDoc = new XmlDocument();
				// A null resolver keeps LoadXml from fetching external DTDs or entities named in
				// either string.
				xmlDoc.XmlResolver = null;

				// Loads value first and keeps its root; loading the stored XML into the same
				// document afterwards replaces the content but leaves newNode owned by xmlDoc, so
				// AppendChild accepts it without ImportNode.
				xmlDoc.LoadXml(value);
				newNode = (XmlNode)xmlDoc.DocumentElement;

				xmlDoc.LoadXml(spWeb.Properties[key]);
				currentNode = (XmlNode)xmlDoc.DocumentElement;

				// For example, stored "<items><a/></items>" and value "<b/>" give
				// "<items><a/><b/></items>"; either string not being well-formed XML makes LoadXml
				// throw and nothing is saved.
				currentNode.AppendChild(newNode);
				spWeb.Properties[key] = currentNode.OuterXml;

				// Only the property bag is saved here; spWeb.Update is not called on this path.
				spWeb.Properties.Update();

				LogHelper.WriteInfoLog("Value '{1}' appended to key '{0}' at webUrl {2}", key, value, webUrl);
			}
			catch (Exception error)
			{
				LogHelper.WriteInfoLog("Error in AppendToExistingKeyInWebPropertyBag {0}, {1}.\r\nurl='{2}'\r\nerror: {3}", key, value, webUrl, error);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
			}
			finally
			{
				SharePointUtils.DisposeWeb(spWeb);
			}
		}


		/// <summary>
		/// Unlike the thread-based operations, this one runs the upsert directly on the calling
		/// thread.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddValueToWebPropertyBag(
			   string webUrl,
			   string majorKey,
               Guid listUid,
			   SourceXmlGenerator value)
		{
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWeb(webUrl);
                this.UpsertValueInWebPropertyBag(spWeb, majorKey, listUid, value);
			}
			catch (Exception error)
			{
				LogHelper.WriteInfoLog("Error in AddValueToWebPropertyBag {0}, {1}.\r\nurl='{2}'\r\nerror: {3}", majorKey, value, webUrl, error);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
			}
			finally
			{
				SharePointUtils.DisposeWeb(spWeb);
			}
		}

        /// <summary>
        /// An absent majorKey starts an empty collection, so the first call for a key creates it
        /// with one entry.
        /// </summary>
        private void UpsertValueInWebPropertyBag(SPWeb spWeb, string majorKey, Guid uid, SourceXmlGenerator value)
        {
            var containskey = spWeb.Properties.ContainsKey(majorKey);

            SourceXmlGeneratorCollection source;
            if (containskey == false)
            {
                source = new SourceXmlGeneratorCollection();
            }
            else
            {
                source = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(spWeb.Properties[majorKey]);
            }

            SourceXmlGenerator data;
            // An existing uid gets its generator replaced; a new uid is added, so each uid holds
            // at most one entry.
            if (source.TryGetValue(uid, out data))
            {
                LogHelper.WriteInfoLog("Update existing list uid '{0}' with value '{1} at web '{2}'", spWeb.Url, uid, data);
                source[uid] = value;
            }
            else
            {
                LogHelper.WriteInfoLog("Add new list uid '{0}' with value '{1}' at web '{2}'", spWeb.Url, uid, value);
                source.Add(uid, value);
            }

            // The whole collection is serialized back over the old value, for example two entries
            // plus one new uid saves three.
            spWeb.Properties[majorKey] = WCFUtils.Serialize(source);
            spWeb.Properties.Update();
        }

		/// <summary>
		/// Removes the entry for listId from the collection stored at the fixed
		/// TalnelioWebPropertyBagKey, on a ThreadHelper worker thread.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void RemoveValueFromWebListsPropertyBag(
				string webUrl,
				Guid listId)
		{
			try
			{
				var threadHelper = new ThreadHelper((Action<string, Guid>)this.RemoveValueFromWebListsPropertyBagWorker, webUrl, listId);
				threadHelper.Start();
				threadHelper.WaitForThread();
				threadHelper.ThrowException();
			}
			catch (Exception error)
			{
				LogHelper.WriteInfoLog("Error in RemoveValueFromWebListsPropertyBag {0}.\r\nurl='{1}'\r\nerror: {2}", listId, webUrl, error);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
			}
		}

		private void RemoveValueFromWebListsPropertyBagWorker(string webUrl, Guid listId)
		{
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWeb(webUrl);
				RemoveListEntryFromPropertyBag(spWeb, listId);
			}
			finally
			{
				SharePointUtils.DisposeWeb(spWeb);
			}
		}
        
		/// <summary>
		/// Writes the collection back only when listId was present; a missing key or a missing list
		/// only logs.
		/// </summary>
		private void RemoveListEntryFromPropertyBag(SPWeb spWeb, Guid listId)
		{
			int propertyBagCounter = spWeb.Properties.Count;
			LogHelper.WriteInfoLog("Searching in webApp for List GUID {0} from weburl: {1}, PropertyBagCounter: {2}", listId, spWeb.Url, propertyBagCounter);
			if (spWeb.Properties.ContainsKey(Constants.TalnelioWebPropertyBagKey))
			{
				SourceXmlGeneratorCollection generators = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(spWeb.Properties[Constants.TalnelioWebPropertyBagKey]);
				
				if (generators.ContainsKey(listId))
				{
					LogHelper.WriteInfoLog("found spListRecord: '{1}' webUrl: '{0}'", spWeb.Url, listId);
					generators.Remove(listId);
					spWeb.Properties[Constants.TalnelioWebPropertyBagKey] = WCFUtils.Serialize(generators);
					spWeb.Properties.Update();
				}
				else
				{
					LogHelper.WriteInfoLog("spListRecord: '{1}' webUrl: '{0}' not found in webApp", spWeb.Url, listId);
				}
			}
			else
			{
				LogHelper.WriteInfoLog("spListRecord not found. Missing WebApplication.Properties[{0}]", spWeb.Url);
			}

			// The web is updated on every path, including when nothing was removed.
			spWeb.Update();
		}

		/// <summary>
		/// Sets one property on a list item and saves it; an existing key is overwritten, and an
		/// unknown list or item id throws from the lookup and becomes a fault.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddValueToListItemPropertyBag(
			   string webUrl,
			   Guid listUid,
			   int itemId,
			   string key,
			   string value)
		{
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWeb(webUrl);

				SPListItem spListItem = spWeb.Lists[listUid].Items.GetItemById(itemId);

				spListItem.Properties[key] = value;
				spListItem.Update();
			}
			catch (Exception error)
			{
				LogHelper.WriteInfoLog("Error in AddValueToListItemPropertyBag {1}, {2}. {3}, {4}.\r\nurl='{0}'\r\nerror: {5}", webUrl, listUid, itemId, key, value, error);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
			}
			finally
			{
				SharePointUtils.DisposeWeb(spWeb);
			}
		}


		/// <summary>
		/// Clears key from the web property bag on a ThreadHelper worker thread, following the same
		/// wait-then-rethrow pattern as the other thread-based operations.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void RemoveValueFromWebPropertyBag(string webUrl, string key)
		{
			try
			{
				var threadHelper = new ThreadHelper((Action<string, string>)this.RemoveValueFromWebPropertyBagWorker, webUrl, key);
				threadHelper.Start();
				threadHelper.WaitForThread();
				threadHelper.ThrowException();
			}
			catch (Exception error)
			{
				LogHelper.WriteInfoLog("Error in RemoveValueFromWebPropertyBag {0}.\r\nurl='{1}'\r\nerror: {2}", key, webUrl, error);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
			}
		}

        #endregion

        #region members

        /// <summary>
        /// Moves a file or folder to newItemUrl, then applies propsToSet to its list item; returns
        /// false without error for any other object type.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RenameFileOrFolder(TSPFileSystemObjectType typeFileOrFolder, string itemUrl, string newItemUrl, Dictionary<string, object> propsToSet)
        {
            bool movedSuccessful = false;
            SPWeb spWeb = null;
            try
            {
                // The site and web are opened from itemUrl, so the move runs in the web that
                // contains the item.
                using (SPSite site = new SPSite(itemUrl))
                using (spWeb = site.OpenWeb())
                {
                    if (spWeb != null)
                    {
                        SPListItem resultedItem = null;
                        switch (typeFileOrFolder)
                        {
                            case TSPFileSystemObjectType.File:
                                SPFile spFile = spWeb.GetFile(itemUrl);
                                spFile.MoveTo(newItemUrl);
                                resultedItem = spFile.Item;
                                movedSuccessful = true;
                                break;
                            case TSPFileSystemObjectType.Folder:
                                SPFolder spFolder = spWeb.GetFolder(itemUrl);
                                spFolder.MoveTo(newItemUrl);
                                resultedItem = spFolder.Item;
                                movedSuccessful = true;
                                break;
                            default:
                                break;
                        }


                        // Properties are set only after a successful move, on the item taken from
                        // the moved file or folder.
                        if (movedSuccessful) { SetListItemProperties(resultedItem, null, null, null, null, propsToSet); }
                    }
                }
            }
            catch (Exception error)
            {
                LogHelper.WriteInfoLog("Error in IsDocumentExists {0}", error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
            return movedSuccessful;
        }

        private void RemoveValueFromWebPropertyBagWorker(string webUrl, string key)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWeb(webUrl);
                RemoveKeyFromWebPropertyBag(spWeb, key);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// Assigns null to the entry when it exists; property counts logged before and after show
        /// whether the entry left the bag.
        /// </summary>
        private void RemoveKeyFromWebPropertyBag(SPWeb spWeb, string key)
        {
            int keyElements = spWeb.Properties.Count;
            LogHelper.WriteInfoLog("RemoveKeyFromWebPropertyBag keyValue: '{0}', webUrl: '{1}', WebPropertiesCount: {2}", key, spWeb.Url, keyElements);

            if (spWeb.Properties.ContainsKey(key))
            {
                LogHelper.WriteInfoLog("Removing the '{1}' key from webapp: '{0}' with value: '{2}'.", spWeb.Url, key, spWeb.Properties[key]);
                spWeb.Properties[key] = null;
            }
            else
            {
                LogHelper.WriteInfoLog("The '{1}' key don't exists, webapp: '{0}'.", spWeb.Url, key);
            }

            // Both saves run even when the key was absent.
            spWeb.Properties.Update();
            spWeb.Update();

            keyElements = spWeb.Properties.Count;
            LogHelper.WriteInfoLog("The '{0}' key removal done, webapp: '{1}', WebPropertiesCount: {2}.", key, spWeb.Url, keyElements);
        }

        /// <summary>
        /// Scans every web property whose key ends in "." plus TalnelioWebPropertyBagKey, ignoring
        /// case, and returns the part of the first matching key before '#', or an empty string when
        /// none matches.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetList(string webUrl,
                        string requiredSourceListGuid)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWeb(webUrl);

                if (spWeb != null)
                {
                    LogHelper.WriteInfoLog("Searching in webApp: '{0}' for List GuuID: '{1}') Migration Infomration.", webUrl, requiredSourceListGuid);

                    LogHelper.WriteInfoLog("attempt to enumerate over web '{0}':: webApp recordsCount {1}", webUrl, spWeb.Properties.Count);

                    this.DumpPropertyBagToLog(webUrl);

                    foreach (System.Collections.DictionaryEntry row in spWeb.Properties)
                    {
                        var key = row.Key.ToString();
                        if (!key.EndsWith("." + Constants.TalnelioWebPropertyBagKey, StringComparison.InvariantCultureIgnoreCase)) continue;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        // Each matching value must be well-formed XML; a bad one throws and ends
                        // the whole search as a fault.
                        xmlDoc.LoadXml(row.Value.ToString());

                        var dataNode = xmlDoc.DocumentElement.SelectSingleNode(Constants.SPListConst);
                        if (dataNode != null)
                        {
                            // A list node without the id attribute throws here when Value is read,
                            // which also becomes a fault.
                            var listIDStr = dataNode.Attributes[Constants.SPIDConst].Value;

                            LogHelper.WriteInfoLog("WEB: '{0}' Found webApp record '{1}'.", webUrl, key);
                            // Ids are compared as case-insensitive strings, so
                            // requiredSourceListGuid must use the same Guid format as the stored
                            // attribute.
                            if (0 != String.Compare(listIDStr, requiredSourceListGuid, true)) continue;

                            LogHelper.WriteInfoLog("WEB: '{0}' Found matching List in webApp. ", webUrl);
                            // For example, key "abc#x." plus the bag key returns "abc"; a key with
                            // no '#' makes IndexOf return -1 and Substring throw.
                            return key.Substring(0, key.IndexOf('#'));
                        }
                        LogHelper.WriteInfoLog("No list value found in webApp record '{0}'. Data: {1}", key, row.Value.ToString());
                    }
                    return string.Empty;
                }
                // A null web is raised as an exception so that it reaches the caller as a fault,
                // not as an empty result.
                throw new NullReferenceException(string.Format("Web [{0}] not found", webUrl));
            }
            catch (Exception error)
            {
                LogHelper.WriteInfoLog("GetMatchingTargetList error for web '{0}'.\r\nerror:\r\n{1}", webUrl, error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
        }


        /// <summary>
        /// Looks up the collection at TalnelioWebPropertyBagKey for an
        /// SPS2003BaseListSourceXmlGenerator whose Uid equals requiredSourceListGuid, and returns
        /// its key and XML joined as "key#xml", or an empty string.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetListPropertyBag(string webUrl,
                                        string requiredSourceListGuid)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWeb(webUrl);
                if (spWeb != null)
                {
                    LogHelper.WriteInfoLog("Searching in webApp: '{0}' for List GuuID: '{1}') Migration Infomration.", webUrl, requiredSourceListGuid);
                    LogHelper.WriteInfoLog("Web '{0}' property bag recordsCount {1}", webUrl, spWeb.Properties.Count);
                    this.DumpPropertyBagToLog(webUrl);
                    if (spWeb.Properties.ContainsKey(Constants.TalnelioWebPropertyBagKey))
                    {
                        string value = spWeb.Properties[Constants.TalnelioWebPropertyBagKey];
                        // A string that is not a valid Guid throws FormatException here, which is
                        // returned as a fault.
                        var searchGuid = new Guid(requiredSourceListGuid);
                        var dic = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(value);
                        // Values and keys are copied into two lists and paired by index, which
                        // relies on Keys and Values enumerating in the same order.
                        var values = new List<SourceXmlGenerator>(dic.Count);
                        values.AddRange(dic.Values);
                        var keys = new List<Guid>(dic.Count);
                        keys.AddRange(dic.Keys);
                        // Scans from the end, so if several entries match, the one enumerated last
                        // is returned.
                        for (var i = values.Count - 1; i >= 0; --i)
                        {
                            var current = values[i];
                            {
                                // Entries of other generator types are skipped even if they hold
                                // the same Guid.
                                if ((current is SPS2003BaseListSourceXmlGenerator)
                                    &&
                                     (((SPS2003BaseListSourceXmlGenerator)current).Uid == searchGuid)
                                    )
                                {
                                    var guidKey = keys[i];

                                    // The "#" separator gives the same key-before-'#' layout that
                                    // GetMatchingTargetList splits apart.
                                    return guidKey + "#" + Utils.SerializeToXml(current);
                                }
                            }
                        }
                    }

                    return string.Empty;
                }
                throw new NullReferenceException(string.Format("Web [{0}] not found", webUrl));
            }
            catch (Exception error)
            {
                LogHelper.WriteInfoLog("GetMatchingTargetList error for web '{0}'.\r\nerror:\r\n{1}", webUrl, error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(spWeb);
            }
        }

        #endregion
    }
}
