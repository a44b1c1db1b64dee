/*
 * Serves WCF operations that read and write a SharePoint list's RSS settings, fetch folder and
 * metadata defaults, and list a list's items for deployment. The RSS get, RSS set and
 * deployment-item operations each open the web from a URL through SharePointHelper, look the list
 * up by Guid, and dispose the web in a finally block. The two RSS methods log failures instead of
 * throwing, so callers get default or partly written state. GetDeploymentItems instead turns any
 * failure into a FaultException. The two defaults methods share a pair of instance flags set on
 * first call, then delegate to an IUtilities resolved through DataUtils.GetIOC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using Talnelio.Common;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007Handler.RssSettings;
using Talnelio.Common.SPS2007LinkResolverService;
using Microsoft.SharePoint;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Provides the RemoteDeployer service.
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {



        #region IRemoteDeployer Members

        /// <summary>
        /// Gets a list RSS settings.
        /// </summary>
        /// <param name="siteUrl">The URL of the site.</param>
        /// <param name="listId">The ID of the list.</param>
        /// <returns>The list RSS setting.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPRssSettings GetListRssSettings(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            SPList list = null;
            // The settings object is created before the try, so a failure still returns it with
            // the fields filled before the exception and defaults for the rest.
            SPRssSettings listRssSetting = new SPRssSettings();
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // A null web is turned into an exception so the catch below logs it with the site
                // URL; the method then returns the unfilled settings object rather than faulting.
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(Constants.SITE_CANNT_FOUND_IN_THIS_COLLECTION, siteUrl));
                }
                list = web.Lists[listId];
                LogHelper.LogMessage(Constants.FETCH_LIST_RSS_SETTINGS, new object[] { list.Title });
                // Every setting but EnableSyndication is read from the root folder's property bag;
                // a key absent from the bag leaves the matching field at its default.
                if (list.RootFolder != null)
                {
                    // fetch enable rss settings
                    listRssSetting.EnableSyndication = list.EnableSyndication;

                    // fetch remaining rss settings
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_LIMIT_DESCRIPTION] != null)
                    {
                        // Numeric settings are stored as text and parsed with int.Parse; a value
                        // such as "abc" throws FormatException into the outer catch, which skips
                        // every setting read after it, including the view columns.
                        listRssSetting.LimitDescriptionLength =
                            int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_LIMIT_DESCRIPTION].ToString());
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_TITLE] != null)
                    {
                        listRssSetting.ChannelTitle = list.RootFolder.Properties[Constants.CACHE_RSS_TITLE].ToString();
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DESCRIPTION] != null)
                    {
                        listRssSetting.ChannelDescription =
                            list.RootFolder.Properties[Constants.CACHE_RSS_DESCRIPTION].ToString();
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_IMAGE_URL] != null)
                    {
                        listRssSetting.ChannelImageUrl = list.RootFolder.Properties[Constants.CACHE_RSS_IMAGE_URL].ToString();
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DOCUMENT_ENCLOSURE_SETTINGS] != null)
                    {
                        listRssSetting.DocumentAsEnclosure = int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_DOCUMENT_ENCLOSURE_SETTINGS].ToString());
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DOCUMENT_LINK_SETTINGS] != null)
                    {
                        listRssSetting.DocumentAsLink = int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_DOCUMENT_LINK_SETTINGS].ToString());
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_MAX_ITEM] != null)
                    {
                        listRssSetting.ItemLimit = int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_MAX_ITEM].ToString());
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_MAX_DAYS] != null)
                    {
                        listRssSetting.DayLimit = int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_MAX_DAYS].ToString());
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_RSS_ICON] != null)
                    {
                        listRssSetting.DisplayRssIcon = int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_RSS_ICON].ToString());
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_IN_PAGE_LISTING] != null)
                    {
                        listRssSetting.DisplayOnQuickLaunch = int.Parse(list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_IN_PAGE_LISTING].ToString());
                    }
                    // The column lookup has its own try, so a missing RSS view only loses
                    // ViewFieldColumns; the settings already read are kept and completion is still
                    // logged.
                    try
                    {
                        // fetch the column fields
                        SPView view = list.Views[Constants.RSS_FIELD_COLUMN_VIEW_NAME];
                        // Field names are copied in the view's order, the same order
                        // AddListRssSettings replays when it rebuilds the view.
                        List<string> viewFields = new List<string>(view.ViewFields.Count);
                        string columnName;
                        for (int i = 0; i < view.ViewFields.Count; ++i)
                        {
                            columnName = view.ViewFields[i];
                            viewFields.Add(columnName);
                        }
                        listRssSetting.ViewFieldColumns = viewFields;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage(Constants.FETCH_RSS_FIELD_COLUMN,
                                             new object[] { (list != null) ? list.Title : listId.ToString(), siteUrl, ex });
                    }
                }
                LogHelper.LogMessage(Constants.FETCH_LIST_RSS_SETTINGS_COMPLETED, new object[] { list.Title });
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Constants.FETCH_RSS_SETTINGS_LIST,
                                     new object[] { (list != null) ? list.Title : listId.ToString(), siteUrl, ex });
            }
            finally
            {
                // Runs on every path, including when OpenWeb gave null and web is still null.
                SharePointHelper.DisposeWebAndSite(web);
            }
            return listRssSetting;
        }


        /// <summary>
        /// Sets a list RSS settings.
        /// </summary>
        /// <param name="siteUrl">The URL of the site.</param>
        /// <param name="listId">The ID of the list.</param>
        /// <param name="rssSettings">The RSS settings.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddListRssSettings(string siteUrl, Guid listId, SPRssSettings rssSettings)
        {
            // Failures are logged and not rethrown, so this method returns normally whether or not
            // the settings were written.
            SPWeb web = null;
            SPList list = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(Constants.SITE_CANNT_FOUND_IN_THIS_COLLECTION, siteUrl));
                }
                list = web.Lists[listId];
                LogHelper.LogMessage(Constants.ADD_LIST_RSS_SETTINGS, new object[] { list.Title });
                if (list.RootFolder != null)
                {
                    // EnsureRssSettings runs before the property checks below; only keys then
                    // present in the root folder's bag are overwritten, and absent keys are not
                    // created by these checks.
                    list.EnsureRssSettings();
                    // fetch remaining RSS settings
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_LIMIT_DESCRIPTION] != null)
                    {
                        // Values are stored as the typed values from rssSettings;
                        // GetListRssSettings reads them back through ToString and int.Parse.
                        list.RootFolder.Properties[Constants.CACHE_RSS_LIMIT_DESCRIPTION] =
                            rssSettings.LimitDescriptionLength;
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_TITLE] != null)
                    {
                        list.RootFolder.Properties[Constants.CACHE_RSS_TITLE] = rssSettings.ChannelTitle;
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DESCRIPTION] != null)
                    {
                        list.RootFolder.Properties[Constants.CACHE_RSS_DESCRIPTION] = rssSettings.ChannelDescription;
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_MAX_ITEM] != null)
                    {
                        list.RootFolder.Properties[Constants.CACHE_RSS_MAX_ITEM] = rssSettings.ItemLimit;
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_MAX_DAYS] != null)
                    {
                        list.RootFolder.Properties[Constants.CACHE_RSS_MAX_DAYS] = rssSettings.DayLimit;
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_RSS_ICON] != null)
                    {
                        list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_RSS_ICON] = rssSettings.DisplayRssIcon;
                    }
                    if (list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_IN_PAGE_LISTING] != null)
                    {
                        list.RootFolder.Properties[Constants.CACHE_RSS_DISPLAY_IN_PAGE_LISTING] =
                            rssSettings.DisplayOnQuickLaunch;
                    }

                    // Everything in this block shares one swallowing catch: a failure at any step
                    // skips the rest of the block, but RootFolder.Update below still saves the
                    // property changes made before it.
                    try
                    {
                        // Unlike the keys above, the enclosure and link settings are assigned
                        // whether or not they already exist in the bag.
                        list.RootFolder.Properties[Constants.CACHE_RSS_DOCUMENT_ENCLOSURE_SETTINGS] =
                            rssSettings.DocumentAsEnclosure;
                        list.RootFolder.Properties[Constants.CACHE_RSS_DOCUMENT_LINK_SETTINGS] = rssSettings.DocumentAsLink;

                        // remove the columns
                        SPView view = list.Views[Constants.RSS_FIELD_COLUMN_VIEW_NAME];
                        // The view is cleared and saved first, then rebuilt from ViewFieldColumns;
                        // with a null or empty list the view ends with no columns.
                        view.ViewFields.DeleteAll();
                        view.Update();

                        // update the columns
                        if (rssSettings.ViewFieldColumns != null && rssSettings.ViewFieldColumns.Count > 0)
                        {
                            for (int i = 0; i < rssSettings.ViewFieldColumns.Count; ++i)
                            {
                                try
                                {
                                    // A name the view rejects is skipped silently, so the
                                    // remaining columns are still added in their given order.
                                    view.ViewFields.Add(rssSettings.ViewFieldColumns[i]);
                                }
                                catch
                                {
                                }
                            }
                            // This second Update persists the added columns; it runs only when at
                            // least one name was supplied.
                            view.Update();
                        }
                        // Only the file name of the supplied image URL is used, grafted onto the
                        // folder of the URL already stored. Example: stored "/a/b/old.png" and
                        // supplied "c/new.png": LastIndexOf gives 1, rssImage is "new.png", the
                        // stored path is cut to "/a/b", and "/a/b/new.png" is saved.
                        if (list.RootFolder.Properties[Constants.CACHE_RSS_IMAGE_URL] != null)
                        {
                            var imageVirtulUrl = list.RootFolder.Properties[Constants.CACHE_RSS_IMAGE_URL].ToString();
                            // An empty ChannelImageUrl leaves the stored image URL unchanged; a
                            // null one throws into the block's catch with the same result.
                            if (!rssSettings.ChannelImageUrl.Equals(string.Empty))
                            {
                                int i = rssSettings.ChannelImageUrl.LastIndexOf('/');
                                String rssImage = rssSettings.ChannelImageUrl.Substring(i + 1, rssSettings.ChannelImageUrl.Length - i - 1);
                                imageVirtulUrl = imageVirtulUrl.Substring(0, imageVirtulUrl.LastIndexOf('/'));
                                list.RootFolder.Properties[Constants.CACHE_RSS_IMAGE_URL] = (imageVirtulUrl + "/" + rssImage);
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Saves all property bag changes in one call; it runs even when the inner
                    // block stopped part way.
                    list.RootFolder.Update();
                }

                LogHelper.LogMessage(Constants.ADD_LIST_RSS_SETTINGS_COMPLETED, new object[] { list.Title });
            }
            catch (Exception ex)
            {
                // The log message depends on whether the list had been found before the failure.
                if (list != null)
                {
                    LogHelper.LogMessage(Constants.ADD_LIST_RSS_SETTINGS_COMPLETED_FAIL,
                                         new object[] { list.Title, siteUrl, ex });
                }
                else
                {
                    LogHelper.LogMessage(Constants.ADD_RSS_SETTINGS_LIST,
                                         new object[] { listId.ToString(), siteUrl, ex });
                }
                
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Gets list folders default values.
        /// </summary>
        /// <param name="siteUrl">The URL of the site.</param>
        /// <param name="listId">The ID of the list.</param>
        /// <returns>The list folder default values.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
        {
            // IUtilities is resolved from the container on every call rather than held in a field.
            IUtilities Utilities = DataUtils.GetIOC<IUtilities>();
           
            // foldersInitialized and isDisposed are shared with GetListMetaDataDefaults: whichever
            // runs first stores Utilities.SharepointIsWSSVersion once, and later calls on this
            // instance reuse it without asking again.
            if (!foldersInitialized)
            {
                isDisposed = Utilities.SharepointIsWSSVersion; 
                foldersInitialized = true;            

            }
            // When the stored value is true the result is null, not an empty list, so callers must
            // check for null.
            if (isDisposed)
                return null;



            // Otherwise the work is done entirely by IUtilities with the same three arguments.
            return Utilities.GetListFoldersDefaultValues(siteUrl, listId, folderName);
        }

        /// <summary>
        /// Returns list metadata defaults through IUtilities, gated by the same cached check as
        /// GetListFoldersDefaultValues, and null when that check is true.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            IUtilities Utilities = DataUtils.GetIOC<IUtilities>();
            if (!foldersInitialized)
            {
                isDisposed = Utilities.SharepointIsWSSVersion;
                foldersInitialized = true;
            }
            if (isDisposed)
                return null;
            return Utilities.GetListMetaDataDefaults(siteUrl, listId);

           
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ProvisionDocumentSet(string siteUrl, Guid listGuid, string listItemId)
        {
        }

        /// <summary>
        /// Pulls one embedded value out of the item's EXPARSED_FIELD text: it skips past
        /// SDC_LINK_INFO_TAG, then past the first '|', keeps the text up to FIELD_SEPARATOR and
        /// strips every URL_PREFIX. Returns null when the field is null, the tag is absent or any
        /// Substring call throws.
        /// </summary>
        private static string ExtractLookupValue(SPListItem item)
        {
            try
            {
                object fieldValue = item[Constants.EXPARSED_FIELD];
                if (fieldValue == null)
                {
                    return null;
                }
                var result = fieldValue.ToString();
                int pos = result.IndexOf(Constants.SDC_LINK_INFO_TAG);
                if (pos == -1)
                {
                    return null;
                }
                int start = pos + Constants.SDC_LINK_INFO_TAG.Length;
                result = result.Substring(start);
                // With no '|' after the tag, IndexOf gives -1 and adding 1 makes it 0, so the
                // whole remainder is kept.
                result = result.Substring(result.IndexOf('|') + 1);
                // A missing FIELD_SEPARATOR gives -1 here, Substring throws, and the catch returns
                // null.
                return result.Substring(0, result.IndexOf(Constants.FIELD_SEPARATOR)).Replace(Constants.URL_PREFIX, "");
            }
            catch(Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Gets deployment items.
        /// </summary>
        /// <param name="siteURL">The site URL.</param>
        /// <param name="listId">The folder list ID.</param>
        /// <param name="options">The deployer options.</param>
        /// <returns>The list of deployment items.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<DeploymentListItem> GetDeploymentItems(string siteURL, string listId, DeployerOptionsValues options)
        {
            SPQuery query;
            // The duplicate-check field comes from options when set, else TARGET_FEILD_PATH; it
            // only feeds ItemValue, while ItemName always reads TARGET_FEILD_PATH.
            string targetFieldParam =
                String.IsNullOrEmpty(options.OptionTargetFieldToCheckForDuplicates) == false
                    ? options.OptionTargetFieldToCheckForDuplicates
                    : Constants.TARGET_FEILD_PATH;
            // Slashes are trimmed from both ends of the site URL before it is joined to item
            // paths.
            string siteUrlWithOutSlash = siteURL.Trim('/');
            SPWeb web = null;
            try
            {
                if (string.IsNullOrEmpty(siteURL))
                {
                    throw new ArgumentOutOfRangeException(Constants.ERROR_FETCH_FOLDERS_TO_DEPLOY);
                }
                web = SharePointHelper.OpenWeb(siteURL);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(Constants.SITE_CANNT_FOUND_IN_THIS_COLLECTION, siteURL));
                }
                // The CAML text and the view attributes both come from constants, so which items
                // are returned depends entirely on them.
                StringBuilder camlQuery = new StringBuilder();
                camlQuery.Append(Constants.CAML_RECURSIVE_QUERY_PATTERN);
                query = new SPQuery();
                query.ViewAttributes = Constants.CAML_RECURSIVE_LIST_PATTERN;
                query.Query = camlQuery.ToString();

                // listId is parsed as a Guid here, so a malformed value throws FormatException and
                // reaches the fault below.
                SPListItemCollection allItems = web.Lists[new Guid(listId)].GetItems(query);
                List<DeploymentListItem> itemsList = new List<DeploymentListItem>();

                foreach (SPListItem item in allItems)
                {
                    string columnName = String.Empty;
                    string parentUrl = String.Empty;
                    string spItemUrl = String.Empty;
                    // Read outside the inner try: an item without a target path value throws to
                    // the outer catch, and the whole call fails with a fault.
                    columnName = item[Constants.TARGET_FEILD_PATH].ToString();
                    string itemValue = String.Empty;
                    try
                    {
                        // Built as trimmed site URL, SEPARATOR, the item's folder path (item.Url
                        // up to its last '/'), SEPARATOR, then the target path value. For site
                        // "/s/", Url "Docs/F/x.doc" and name "T": "s" + SEPARATOR + "Docs/F" +
                        // SEPARATOR + "T".
                        spItemUrl = siteUrlWithOutSlash + Constants.SEPARATOR + item.Url.Substring(0, item.Url.LastIndexOf('/')) +
                                      Constants.SEPARATOR + columnName;
                        // Assigned after spItemUrl, so a missing duplicate-check value leaves
                        // ItemValue empty but keeps the target URL already built.
                        itemValue = item[targetFieldParam].ToString();
                    }
                    catch (Exception)
                    {
                    }
                    // If spItemUrl stayed empty, LastIndexOf gives -1, Substring throws, and the
                    // whole call fails with a fault.
                    parentUrl = spItemUrl.Substring(0, spItemUrl.LastIndexOf('/'));
                    string itemGuid = item[Constants.CAML_ITEM_GUID_QUERY_PATTERN].ToString();
                    string sourceUrl = String.Empty;
                    string lookupValue = ExtractLookupValue(item);
                    if (lookupValue != null)
                    {
                        try
                        {
                            XmlDocument lookupXml = new XmlDocument();
                            // Clearing XmlResolver stops the parser from fetching external DTDs or
                            // entities while loading the field text.
                            lookupXml.XmlResolver = null;
                            lookupXml.LoadXml(lookupValue);
                            XmlNode sourceNode = lookupXml.DocumentElement.SelectSingleNode(Constants.SOURCE_URL_NODE_XPATH);
                            // Unparseable XML or a missing node leaves SourceUrl empty instead of
                            // failing the item.
                            sourceUrl = sourceNode == null ? "" : sourceNode.InnerText;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // ParentUrl is lowercased while TargetUrl keeps its original case. IsLeaf is
                    // false only for the DOCUMENT_X_RECORD_CONTENT_TYPE content type, matched
                    // ignoring case.
                    DeploymentListItem dataItem = new DeploymentListItem
                    {
                        SourceUrl = sourceUrl,
                        ParentUrl = parentUrl.ToLower(),
                        IsLeaf = String.Equals(item.ContentType.Name, Constants.DOCUMENT_X_RECORD_CONTENT_TYPE, StringComparison.OrdinalIgnoreCase) == false,
                        ItemId = item.ID.ToString(),
                        ItemName = columnName,
                        ItemValue = itemValue,
                        ItemGuid = itemGuid,
                        ListId = listId,
                        TargetUrl = spItemUrl,
                    }; 

                    itemsList.Add(dataItem);
                }
                // The list is returned only when every item succeeded; any failure above is
                // passed on to the caller as a fault rather than a partial list.
                return itemsList;
            }
            catch (Exception ex)
            {
                // The original exception is wrapped in ExceptionDetail so the client receives its
                // type, message and stack trace in the fault instead of a generic error.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs whether the list is returned or the fault is thrown.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        private static bool EqualsIgnoreCase(string strA, string strB)
        {
            // Compares with invariant-culture rules ignoring case, so the result does not vary
            // with the server's current culture; two null arguments compare equal.
            CompareInfo myComp = CultureInfo.InvariantCulture.CompareInfo;
            return myComp.Compare(strA, strB, CompareOptions.IgnoreCase) == 0;
        }

        /// <summary>
        /// Gets web properties.
        /// </summary>
        /// <param name="web">The web.</param>
        private static string BuildWebXml(SPWeb web)
        {
            // Writes one element named PROPERTIES_TAG with title, URL, description, language and
            // theme attributes; no XML declaration is emitted because WriteStartDocument is not
            // called.
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    writer.WriteStartElement(Constants.PROPERTIES_TAG);
                    writer.WriteAttributeString(Constants.PROPERTIES_ATTRIBUTE_TITLE_NAME, web.Title);
                    writer.WriteAttributeString(Constants.PROPERTIES_ATTRIBUTE_SITEURL_NAME, web.Url);
                    writer.WriteAttributeString(Constants.PROPERTIES_ATTRIBUTE_DESCRIPTION_NAME, web.Description);
                    // Language is written as its numeric value through ToString.
                    writer.WriteAttributeString(Constants.PROPERTIES_ATTRIBUTE_LANGUAGE_NAME, web.Language.ToString());
                    writer.WriteAttributeString(Constants.PROPERTIES_ATTRIBUTE_THEME_NAME, web.Theme);
                    writer.WriteEndElement();
                    writer.Close();
                }
            }
            // The builder is read only after the writer has been closed, so all buffered output is
            // already in it.
            return sb.ToString();
        }
        #endregion

    }
}
