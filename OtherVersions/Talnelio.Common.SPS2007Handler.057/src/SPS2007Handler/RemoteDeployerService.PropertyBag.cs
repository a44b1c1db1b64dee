/*
 * Reads and writes SharePoint web property bags and list item properties for a WCF service, and
 * looks up stored list mappings in them. Each public operation opens the web from a URL, does its
 * work, turns any exception into a FaultException<ExceptionDetail> for the client, and disposes
 * the web in a finally block. Generators are stored as a serialized SourceXmlGeneratorCollection
 * under a major key, with one entry per list Guid; each write deserializes the collection, changes
 * one entry and serializes it back. The two removal operations run their work on a ThreadHelper
 * worker and wait for it before returning. The two lookup operations search the bag for the stored
 * entry that refers to a given source list.
 */
using System;
using System.Xml;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using SharePoint = Microsoft.SharePoint;
using CalneNia;
using System.Xml.Serialization;
using Talnelio.Common.LinkResolver.SDC;
using System.ServiceModel.Description;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.ServiceClientManager.LinkResolver;
using Talnelio.Common.ServiceClientManager.LinkResolver.SDC;
using Talnelio.Common.ServiceClientManager.SPOMigration;
using System.Net.Mail;
using Microsoft.SharePoint.Taxonomy;
using System.Linq;
using System.Web;
using Talnelio.Common.Net3;
using System.DirectoryServices;
using Talnelio.Common.Threading;
using System.Collections.Generic;
using Microsoft.Office.DocumentManagement.DocumentSets;
using System.Xml.Linq;
using Microsoft.Office.InfoPath.Server.Administration;
using System.Security.Principal;
using System.Collections;
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common.SPS2007RH.SDP;

namespace Talnelio.Common.SPS2007Handler
{
    #region RemoteDeployerService

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Opens the web, stores the generator through StoreGeneratorInWeb and disposes the web
        /// even when storing throws; there is no catch, so exceptions reach the caller as they are,
        /// not as faults.
        /// </summary>
        private void SetGeneratorForWebUrl(
                                          string webUrl,
                                          string reserved,
                                          string majorKey,
                                          Guid listUid,
                                          SourceXmlGenerator value)
        {
            // Initialised to null so the variable is definitely assigned when the finally block
            // passes it to DisposeWebAndSite.
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                StoreGeneratorInWeb(web, majorKey, listUid, value);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// StoreGeneratorInPropertyBag already calls Properties.Update; this calls it again and
        /// then web.Update, so the web object is saved as well as its bag.
        /// </summary>
        private void StoreGeneratorInWeb(
                                        SPWeb web,
                                        string majorKey,
                                        Guid listUid,
                                        SourceXmlGenerator value)
        {
            StoreGeneratorInPropertyBag(web, majorKey, listUid, value);
            web.Properties.Update();
            web.Update();
        }

        /// <summary>
        /// With an existing key, both the stored value and the new value must be well-formed XML,
        /// and the new root element is added as the last child of the stored root; for example a
        /// stored "&lt;a/&gt;" and a value "&lt;b/&gt;" become "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;".
        /// With no existing key the raw value is stored as it is.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AppendToExistingKeyInWebPropertyBag(
            string webUrl, string key, string value)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                LogHelper.LogInfo("در وب '{2}' بايد کليد درون وب '{0}' به اين مقدار تغيير يابد '{1}' ", new object[] { key, value, webUrl });

                if (web.Properties.ContainsKey(key))
                {
                    XmlNode oldNode, newNode;

                    LogHelper.LogInfo("کلید مورد نظر '{1}' در url: '{0}' ‌وب وجود دارد و مقدار آن '{2}' است", new object[] { webUrl, key, web.Properties[key] });
                    // One XmlDocument is used for both parses on purpose: LoadXml replaces the
                    // content but newNode keeps this document as its owner, and AppendChild
                    // accepts only nodes from the same owner document, so a second XmlDocument
                    // would need ImportNode.
                    var doc = new XmlDocument();
                    doc.LoadXml(value);
                    newNode = doc.DocumentElement;
                    doc.LoadXml(web.Properties[key]);
                    oldNode = doc.DocumentElement;
                    oldNode.AppendChild(newNode);
                    // The whole merged XML text replaces the old value; calling this again with
                    // another value adds one more child under the same root.
                    web.Properties[key] = oldNode.OuterXml;
                }
                else
                {
                    LogHelper.LogInfo("کلید مورد ‌‌نظر '{1}' در وب '{0}' قرار ندارد", new object[] { webUrl, key });
                    web.Properties.Add(key, value);
                }

                // Only the bag is saved here; web.Update is not called in this method.
                web.Properties.Update();

                LogHelper.LogInfo("در  url وب '{2}' کليد '{0}' به مقدار '{1}' تغيير يافت", new object[] { key, value, webUrl });
            }
            catch (Exception e)
            {
                // Any failure, including an XmlException from a malformed value or stored string,
                // is logged and sent back to the client as a fault that carries the exception
                // detail.
                LogHelper.LogInfo("إشکال در هنگام اضافه نمودن مقدار '{0}' به خصوصيات وب '{1}' --- '{2}' ", new object[] { key, value, webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Does the same work as SetGeneratorForWebUrl, but reports failures as faults and leaves
        /// saving to the Properties.Update inside StoreGeneratorInPropertyBag, with no web.Update.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddValueToWebPropertyBag(
                                            string webUrl,
                                            string majorKey,
                                            Guid listUid,
                                            SourceXmlGenerator value)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                StoreGeneratorInPropertyBag(web, majorKey, listUid, value);
            }
            catch (Exception e)
            {
                // Logs web.Url when the web was opened, and falls back to the URL it was given
                // when opening itself failed.
                LogHelper.LogInfo("throwing SOAP fault for AddValueToWebPropertyBag for majorKey '{0}' value '{1}' webUrl '{2}' with Exception ==> '{3}'", new object[] { majorKey, value, web != null ? web.Url : webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Read-modify-write of one collection entry: for example, a bag holding {A→g1} under
        /// majorKey becomes {A→g1, B→g2} after storing B→g2, and storing A→g3 afterwards replaces
        /// g1. When majorKey is absent, a new empty collection is created, so the first call
        /// creates the key.
        /// </summary>
        private void StoreGeneratorInPropertyBag(
                                          SPWeb web,
                                          string majorKey,
                                           Guid listUid,
                                          SourceXmlGenerator value)
        {
            SourceXmlGeneratorCollection list;

            if (web.Properties.ContainsKey(majorKey))
            {
                list = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[majorKey]);
            }
            else
            {
                list = new SourceXmlGeneratorCollection();
            }

            SourceXmlGenerator temp;

            // TryGetValue only decides which message is logged; both branches leave value stored
            // under listUid.
            if (!list.TryGetValue(listUid, out temp))
            {
                LogHelper.LogInfo("at URL '{0}' adding value with key '{1}' to Web properties", new object[] { web.Url, listUid });
                list.Add(listUid, value);
            }
            else
            {
                LogHelper.LogInfo("at URL '{0}' key '{1}' is already in Web properties overwritting it", new object[] { web.Url, listUid, temp });
                list[listUid] = value;
            }

            // The whole collection is serialized again and replaces the previous string, so every
            // other entry under majorKey is written back as well.
            web.Properties[majorKey] = WCFUtils.Serialize(list);

            web.Properties.Update();
        }

        /// <summary>
        /// Start, WaitForThread and ThrowException are called in that order, so this call blocks
        /// until the worker has finished; any exception that reaches this thread, including one
        /// raised by ThrowException, is logged and returned as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveValueFromWebListsPropertyBag(
                                                    string webUrl,
                                                    Guid listId)
        {
            try
            {
                // The object array must match RemoveListFromWebUrl's parameters in order and type,
                // a string and then a Guid, because the handler is invoked with these values.
                var tx = new ThreadHelper(new GuidActionHandler(RemoveListFromWebUrl), new object[] { webUrl, listId });
                tx.Start();
                tx.WaitForThread();
                tx.ThrowException();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("throwing SOAP fault for RemoveValueFromWebListsPropertyBag for listId '{0}' webUrl '{1}' with Exception ==> '{2}'", new object[] { listId, webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread; it opens and disposes its own web, and exceptions propagate
        /// to the ThreadHelper.
        /// </summary>
        private void RemoveListFromWebUrl(
    string webUrl,
    Guid listId)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                RemoveListFromWebPropertyBag(web, listId);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Works only on the fixed key "NRListsWithPermInfo", whatever major key was used when
        /// storing. It removes the listId entry and serializes the collection again; a missing key
        /// or a missing entry is only logged. web.Update runs in every case.
        /// </summary>
        private void RemoveListFromWebPropertyBag(
                                                    SPWeb web,
                                                    Guid listId)
        {
            // The count is read before any change so that the log records the bag's size at the
            // start.
            int len = web.Properties.Count;

            LogHelper.LogInfo(">>>>>Start remove list field security for List:'{0}' on Web '{1}', PropertiesCount='{2}'", new object[] { listId, web.Url, len });

            if (web.Properties.ContainsKey("NRListsWithPermInfo"))
            {
                SourceXmlGeneratorCollection list = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties["NRListsWithPermInfo"]);
                if (list.ContainsKey(listId))
                {
                    // The format string uses index {1}, which is listId; web.Url at {0} is passed
                    // but not printed.
                    LogHelper.LogInfo("Found Permissions for List '{1}', removing....", new object[] { web.Url, listId });
                    list.Remove(listId);

                    web.Properties["NRListsWithPermInfo"] = WCFUtils.Serialize(list);
                    web.Properties.Update();
                }
                else
                {
                    LogHelper.LogInfo("Unable to remove the key '{1}' at the Web '{0}' because it does not exist at the web property bag", new object[] { web.Url, listId });
                }
            }
            else
            {
                LogHelper.LogInfo("At Web '{0}' there is no lists entry in the web property bag", new object[] { web.Url });
            }

            web.Update();
        }
        /// <summary>
        /// Adds the specified value to SPListItem PropertyBag with the specified key
        /// </summary>
        /// <param name="webUrl"></param>
        /// <param name="listUid"></param>
        /// <param name="itemId"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddValueToListItemPropertyBag(
                                            string webUrl,
                                            Guid listUid,
                                            int itemId,
                                            string key,
                                            string value)
        {
            // Initialised to null so the finally block can always reference it.
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);
                // The list is found by its Guid and the item by its integer ID; if either lookup
                // throws, the exception is raised inside the try and reaches the client as a
                // fault.
                SPListItem item = web.Lists[listUid].Items.GetItemById(itemId);
                // The indexer assigns the value, overwriting any existing value for the key; the
                // change is saved only by the item.Update that follows.
                item.Properties[key] = value;

                item.Update();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("throwing SOAP fault for AddValueToListItemPropertyBag:: '{0}', '{1}', '{2}', '{3}', '{4}' with Exception ==> '{5}'", new object[] { webUrl, listUid, itemId, key, value, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }



        #region removing web property bag

        /// <summary>
        /// Uses the same worker pattern as RemoveValueFromWebListsPropertyBag, with
        /// PropertyRemovalDelegate running RemovePropertyFromWebUrl on the arguments webUrl and
        /// key, in that order.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveValueFromWebPropertyBag(string webUrl, string key)
        {
            try
            {

                var tx = new ThreadHelper(new PropertyRemovalDelegate(RemovePropertyFromWebUrl), new object[] { webUrl, key });
                tx.Start();
                tx.WaitForThread();
                tx.ThrowException();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("throwing SOAP fault for RemoveValueFromWebPropertyBag for key '{0}' webUrl '{1}' with Exception ==> '{2}'", new object[] { key, webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread, opening and disposing its own web around
        /// RemoveKeyFromPropertyBag.
        /// </summary>
        private void RemovePropertyFromWebUrl(string webUrl, string key)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                RemoveKeyFromPropertyBag(web, key);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// The key is cleared by assigning null rather than by calling Remove. The bag and the web
        /// are saved whether or not the key existed, and the counts logged before and after show
        /// whether the entry left the bag.
        /// </summary>
        private void RemoveKeyFromPropertyBag(SPWeb web, string key)
        {

            int len = web.Properties.Count;

            LogHelper.LogInfo(">>>>>Start remove property from PropertyBag at URL '{1}' for key '{0}', PropertiesCount='{2}'", new object[] { key, web.Url, len });

            if (web.Properties.ContainsKey(key))
            {
                LogHelper.LogInfo("found property '{1}' in property bag for site '{0}', value of key is '{2}' ", new object[] { web.Url, key, web.Properties[key] });
                web.Properties[key] = null;
            }
            else
            {
                LogHelper.LogInfo("Unable to remove the key '{1}' at the Web '{0}' because it does not exist at the web property bag", new object[] { web.Url, key });
            }
            web.Properties.Update();
            web.Update();

            int count = web.Properties.Count;
            LogHelper.LogInfo("removed key '{0}' from property bag for site '{1}' , bagcount='{2}' ", new object[] { key, web.Url, count });
        }

        #endregion
        #region renaming to a new url

        /// <summary>
        /// Opens the site from itemUrl itself, so itemUrl must be a full URL that SPSite can
        /// resolve. The file or folder is moved to newItemUrl, and propsToSet is then applied to
        /// its list item through SetListItemProperties. Returns true only for tFile or tFolder; any
        /// other type value changes nothing and returns false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RenameFileOrFolder(
            TSPFileSystemObjectType typeFileOrFolder,
            string itemUrl,
            string newItemUrl,
            Dictionary<string, object> propsToSet)
        {
            bool moved = false;
            SPWeb web = null;

            try
            {
                using (SPSite site = new SPSite(itemUrl))
                using (web = site.OpenWeb())
                {
                    // The item is taken from the moved object after MoveTo, so the properties are
                    // applied to the item at its new location.
                    SPListItem item = null;
                    if (web != null)
                    {
                        switch (typeFileOrFolder)
                        {
                            case TSPFileSystemObjectType.tFile:
                                {
                                    SPFile file = web.GetFile(itemUrl);
                                    file.MoveTo(newItemUrl);
                                    item = file.Item;
                                    moved = true;
                                    break;
                                }
                            case TSPFileSystemObjectType.tFolder:
                                {
                                    SPFolder folder = web.GetFolder(itemUrl);
                                    folder.MoveTo(newItemUrl);
                                    item = folder.Item;
                                    moved = true;
                                    break;
                                }
                        }

                        if (moved)
                        {
                            // The four nulls are passed in the positions before propsToSet, so
                            // only the dictionary supplies values here.
                            SetListItemProperties(item,
                                                  null, null, null, null,
                                                  propsToSet);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures from the move or from setting properties are logged and returned to the
                // client as a fault.
                LogHelper.LogInfo("throwing SOAP fault for RenameFileOrFolder with Exception ==> '{0}'", new object[] { e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return moved;
        }

        #endregion

        #region migrated to statless

        /// <summary>
        /// Scans every bag entry whose key ends with PropertyBagPostFix, ignoring case, parses its
        /// value as XML, and compares the PropertyNameAttribute of the PropertyNameForDest node to
        /// requiredSourceListGuid without regard to case. On the first match it returns the key
        /// text before the first '#'; with no match it returns an empty string.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetList(string webUrl, string requiredSourceListGuid)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                // if the requiredSourceListGuid is specified
                // we are looking for the match
                if (web != null)
                {
                    LogHelper.LogInfo("searching for matching {1} in the web propertie bag", new object[] { webUrl, requiredSourceListGuid });

                    LogHelper.LogInfo("dumping web = '{0}' Web Propertie Bag of {1} items", new object[] { webUrl, web.Properties.Count });
                    // The whole bag is written to the log before the search, using the URL only,
                    // not the web already opened here.
                    DumpPropertyBagToLog(webUrl);

                    // for dest : 
                    // search for matching source list URL OR GUID in the destination web Property Bag

                    foreach (DictionaryEntry entry in web.Properties)
                    {
                        string s = entry.Key.ToString();
                        if (!s.EndsWith(SPS2007Handler.PropertyBagPostFix, StringComparison.InvariantCultureIgnoreCase))
                            continue;

                        XmlDocument xd = new XmlDocument();
                        // An entry with a matching suffix whose value is not well-formed XML
                        // throws here and ends the whole lookup with a fault, rather than being
                        // skipped.
                        xd.LoadXml(entry.Value.ToString());

                        XmlNode node = xd.DocumentElement.SelectSingleNode(SPS2007Handler.PropertyNameForDest);
                        if (node != null)
                        {
                            // If the node exists but has no such attribute, reading Value throws,
                            // and the lookup ends with a fault.
                            string fromProp = node.Attributes[SPS2007Handler.PropertyNameAttribute].Value;
                            LogHelper.LogInfo("URL '{0}' Key '{1}' in propbag", new object[] { webUrl, s });
                            if (string.Compare(fromProp, requiredSourceListGuid, true) == 0)
                            {
                                LogHelper.LogInfo("found target list name = '{0}' for web prop bag", new object[] { webUrl });
                                // For a key "Docs#..." this returns "Docs"; a matching key that
                                // contains no '#' makes IndexOf return -1, which Substring rejects
                                // by throwing.
                                return s.Substring(0, s.IndexOf('#'));

                            }
                        }
                        else
                        {
                            LogHelper.LogInfo("Node does not exist in '{0}':'{1}'", new object[] { s, entry.Value.ToString() });
                        }
                    }

                    return string.Empty;
                }
                // A null web is turned into an explicit exception, which the catch below converts
                // into a fault like any other error.
                throw new NullReferenceException(string.Format(
                    "Unable to open the web from the url [{0}], possibly bad or non existing url.", webUrl));
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("throwing SOAP fault for GetMatchingTargetList for webUrl '{0}' with Exception ==> '{1}'", new object[] { webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Reads the "NRListsWithPermInfo" collection and returns "&lt;key&gt;##&lt;serialized
        /// generator&gt;" for the SPS2003BaseListSourceXmlGenerator whose Uid equals
        /// requiredSourceListGuid. It returns an empty string when the key or a match is absent.
        /// requiredSourceListGuid must parse as a Guid, or the resulting exception becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetMatchingTargetListPropertyBag(string webUrl, string requiredSourceListGuid)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                // if the requiredSourceListGuid is specified
                // we are looking for the match
                if (web != null)
                {
                    LogHelper.LogInfo("searching for matching {1} in the web propertie bag", new object[] { webUrl, requiredSourceListGuid });

                    LogHelper.LogInfo("dumping web = '{0}' Web Propertie Bag of {1} items", new object[] { webUrl, web.Properties.Count });
                    DumpPropertyBagToLog(webUrl);

                    // for dest : 
                    // search for matching source list URL OR GUID in the destination web Property Bag

                    if (web.Properties.ContainsKey("NRListsWithPermInfo"))
                    {
                        string propbagRaw = web.Properties["NRListsWithPermInfo"];
                        Guid reqGuid = new Guid(requiredSourceListGuid);

                        var propbagObj = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(propbagRaw);
                        List<SourceXmlGenerator> sgl = new List<SourceXmlGenerator>(propbagObj.Count);
                        List<Guid> guids = new List<Guid>(propbagObj.Count);

                        // Values and Keys are copied into parallel lists, so index i pairs a
                        // generator with its collection key only when both enumerate in the same
                        // order.
                        sgl.AddRange(propbagObj.Values);
                        guids.AddRange(propbagObj.Keys);

                        // Searches from the last entry to the first, so if several generators
                        // share the Uid, the one enumerated last wins.
                        for (int i = sgl.Count - 1; i >= 0; i--)
                        {
                            SourceXmlGenerator generator = sgl[i];
                            if (generator is SPS2003BaseListSourceXmlGenerator)
                            {

                                // The comparison uses the generator's own Uid, not the collection
                                // key it was stored under with StoreGeneratorInPropertyBag.
                                if (((SPS2003BaseListSourceXmlGenerator)generator).Uid == reqGuid)
                                {
                                    Guid g = guids[i];
                                    // The key is the listUid the generator was stored under,
                                    // printed in the default hyphenated Guid format, followed by
                                    // "##" and the generator's XML; for example
                                    // "1b4e28ba-2fa1-11d2-883f-0016d3cca427##<xml…>".
                                    string s = g.ToString() + "##" + Talnelio.Common.Utils.SerializeToXml(generator);
                                    return s;
                                }
                            }
                        }
                    }
                    return string.Empty;
                }
                throw new NullReferenceException(string.Format(
                    "Unable to open the web from the url [{0}], possibly bad or non existing url.", webUrl));
            }
            catch (Exception e)
            {
                // Errors from parsing the Guid, deserializing the bag or serializing the generator
                // are logged and returned as faults.
                LogHelper.LogInfo("throwing SOAP fault for GetMatchingTargetListPropertyBag for webUrl '{0}' with Exception ==> '{1}'", new object[] { webUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        #endregion




    }

    #endregion
}
