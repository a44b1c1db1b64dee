/*
 * Reads and writes a SharePoint list's RSS settings, fetches folder and list metadata defaults,
 * and builds a flat list of deployment items from a list. Each method that touches SharePoint
 * directly opens an SPWeb with DeployerHelpers.OpenWebByUrl and hands it to
 * DeployerHelpers.DisposeWeb in a finally block. The two RSS methods mirror each other: one copies
 * root-folder property-bag entries and the RSS view's fields into an SPRssSettings, the other
 * writes such an object back, and both log failures instead of throwing. The defaults methods
 * delegate to an IUtilities from DataUtils.GetIOC and share the isConfigured and
 * isDiagnosticsEnabled fields, so whichever runs first sets the flag for both. GetDeploymentItems
 * relies on ReadItemTextField to pull embedded XML from each item and turns any failure into a
 * FaultException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007Handler.RssSettings;
using Talnelio.Common.SPS2007LinkResolverService;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer
    {

        #region Module Endpoints


        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public SPRssSettings GetListRssSettings(string siteUrl, Guid listId)
        {
            // Created before the try so the caller always gets an object; on failure it carries
            // defaults plus whatever fields were set before the exception.
            SPRssSettings rSetting = new SPRssSettings();
            SPWeb web = null;
            SPList list = null;
            try
            {

                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // This exception is caught below and only logged, so an unreachable site yields an
                // unpopulated settings object rather than an error.
                if (web == null) throw new NullReferenceException(string.Format(SR.GetErrString(SR.ERR_NULL_SPWEB), siteUrl));
                // Any failure in the lookup leaves list null, which is why the catch below logs
                // listId instead of a title.
                list = web.Lists[listId];
                LogHelper.LogInfo(SR.GetErrString(SR.LOG_GET_RSS_SETTING), new object[] { list.Title });
                if (list.RootFolder != null)
                {
                        // Syndication comes from the list itself, not from the root folder's
                        // property bag like the values below.
                        rSetting.EnableSyndication = list.EnableSyndication;
                        // Each key is read only when present, so absent keys keep SPRssSettings
                        // defaults; a key holding "25" for RSS_ITEM_LIMIT gives ItemLimit 25,
                        // while a non-numeric value makes Int32.Parse throw, skipping every later
                        // read and logging through the outer catch.
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_LIMIT_DESC] != null)
                            rSetting.LimitDescriptionLength = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_LIMIT_DESC].ToString());
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_TITLE] != null)
                            rSetting.ChannelTitle = list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_TITLE].ToString();
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_DESCRIPTION] != null)
                            rSetting.ChannelDescription = list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_DESCRIPTION].ToString();
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_IMAGE_URL] != null)
                            rSetting.ChannelImageUrl = list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_IMAGE_URL].ToString();
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DOCUMENTS_AS_ENCLOSURE] != null)
                            rSetting.DocumentAsEnclosure = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_DOCUMENTS_AS_ENCLOSURE].ToString());
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DOCUMENTS_AS_LINK] != null)
                            rSetting.DocumentAsLink = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_DOCUMENTS_AS_LINK].ToString());
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_ITEM_LIMIT] != null)
                            rSetting.ItemLimit = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_ITEM_LIMIT].ToString());
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DAY_LIMIT] != null)
                            rSetting.DayLimit = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_DAY_LIMIT].ToString());
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_RSS_ICON] != null)
                            rSetting.DisplayRssIcon = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_RSS_ICON].ToString());
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_ON_QUICK_LAUNCH] != null)
                            rSetting.DisplayOnQuickLaunch = Int32.Parse(list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_ON_QUICK_LAUNCH].ToString());
                        // Kept in its own try so that a missing RSS view only logs and leaves
                        // ViewFieldColumns unset, while the property values already read are still
                        // returned.
                        try
                        {
                            SPView view = list.Views[ResourceReferenceMap.RSS_VIEW_FIELD_COLUMNS];
                            List<string> columns = new List<string>(view.ViewFields.Count);
                            for (int i = 0;i < view.ViewFields.Count;i++)
                            {
                                columns.Add(view.ViewFields[i]);
                            }
                            rSetting.ViewFieldColumns = columns;
                        }
                        catch (Exception exRss)
                        {
                            LogHelper.LogInfo(SR.GetErrString(SR.ERR_GET_RSS_VIEW_FIELD_COLUMN), new object[] { list == null ? listId.ToString() : list.Title, siteUrl, exRss });
                        }
                }
                LogHelper.LogInfo(SR.GetErrString(SR.LOG_GET_RSS_SETTING_DONE), new object[] { list.Title });
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(SR.GetErrString(SR.ERR_GET_RSS_SETTING), new object[] { list == null ? listId.ToString() : list.Title, siteUrl, ex });
            }
            finally
            {
                // Runs on every path, including when OpenWebByUrl returned null and web is still
                // null.
                DeployerHelpers.DisposeWeb(web);
            }
            return rSetting;
        }

        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void AddListRssSettings(string siteUrl, Guid listId, SPRssSettings rssSettings)
        {
            SPView view = null;
            string channelImg = null;
            string imageFile = null;
            SPWeb web = null;
            SPList list = null;
            try
            {
                // Assigned to web only after the null check, so a failed open reaches DisposeWeb
                // with web still null.
                SPWeb currentWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                if (currentWeb == null) throw new NullReferenceException(string.Format(SR.GetErrString(SR.ERR_NULL_SPWEB), siteUrl));
                web = currentWeb;
                list = web.Lists[listId];
                LogHelper.LogInfo(SR.GetErrString(SR.LOG_ADD_RSS_SETTINGS), new object[] { list.Title });
                if (list.RootFolder != null)
                {
                    // Runs before the presence checks below, which overwrite only keys already in
                    // the property bag; no key is created by those checks and EnableSyndication is
                    // never written back.
                    list.EnsureRssSettings();
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_LIMIT_DESC] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_LIMIT_DESC] = rssSettings.LimitDescriptionLength;
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_TITLE] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_TITLE] = rssSettings.ChannelTitle;
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_DESCRIPTION] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_DESCRIPTION] = rssSettings.ChannelDescription;
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_ITEM_LIMIT] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_ITEM_LIMIT] = rssSettings.ItemLimit;
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DAY_LIMIT] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_DAY_LIMIT] = rssSettings.DayLimit;
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_RSS_ICON] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_RSS_ICON] = rssSettings.DisplayRssIcon;
                    if (list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_ON_QUICK_LAUNCH] != null)
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_DISPLAY_ON_QUICK_LAUNCH] = rssSettings.DisplayOnQuickLaunch;
                    // Failures inside this block are swallowed silently, and execution still
                    // reaches RootFolder.Update, so the property values assigned above are kept.
                    try
                    {
                        // Unlike the earlier keys, these two are assigned without a presence
                        // check.
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_DOCUMENTS_AS_ENCLOSURE] = rssSettings.DocumentAsEnclosure;
                        list.RootFolder.Properties[ResourceReferenceMap.RSS_DOCUMENTS_AS_LINK] = rssSettings.DocumentAsLink;
                        view = list.Views[ResourceReferenceMap.RSS_VIEW_FIELD_COLUMNS];
                        // Existing fields are cleared and saved first, so the view ends up with
                        // only the requested columns that Add accepted; a null or empty column
                        // list leaves the view with no fields.
                        view.ViewFields.DeleteAll();
                        view.Update();
                        if (rssSettings.ViewFieldColumns != null && rssSettings.ViewFieldColumns.Count > 0)
                        {
                            for (int i = 0; i < rssSettings.ViewFieldColumns.Count; i++)
                            {
                                try
                                {
                                    // Each column gets its own try, so a name Add rejects is
                                    // skipped: for ["Title", "Bogus", "Modified"] with "Bogus"
                                    // rejected, the view gets Title and Modified.
                                    view.ViewFields.Add(rssSettings.ViewFieldColumns[i]);
                                }
                                catch 
                                {
                                }
                            }
                            view.Update();
                        }
                        if (list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_IMAGE_URL] != null)
                        {
                            channelImg = list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_IMAGE_URL].ToString();
                            // A null ChannelImageUrl throws here, which the surrounding catch
                            // absorbs, leaving the stored image URL unchanged; an empty one keeps
                            // the existing URL on purpose.
                            if (!rssSettings.ChannelImageUrl.Equals(String.Empty))
                            {
                                // Only the file name of the incoming URL is kept and grafted onto
                                // the existing folder: incoming "a/b/logo.gif" gives imageFile
                                // "logo.gif", existing "x/y/old.png" becomes "x/y", and the stored
                                // value is "x/y" joined with ResourceReferenceMap.SLASH and
                                // "logo.gif". An incoming URL without '/' gives img -1, so the
                                // whole string is the file name.
                                int img = rssSettings.ChannelImageUrl.LastIndexOf('/');
                                imageFile = rssSettings.ChannelImageUrl.Substring(img + 1, rssSettings.ChannelImageUrl.Length - img - 1);
                                // If the existing URL has no '/', LastIndexOf returns -1 and
                                // Substring throws, which the inner catch swallows.
                                channelImg = channelImg.Substring(0, channelImg.LastIndexOf('/'));
                                list.RootFolder.Properties[ResourceReferenceMap.RSS_CHANNEL_IMAGE_URL] = channelImg + ResourceReferenceMap.SLASH + imageFile;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Persists every property-bag change made above, even when the inner block
                    // failed partway.
                    list.RootFolder.Update();
                }
                LogHelper.LogInfo(SR.GetErrString(SR.LOG_ADD_RSS_SETTINGS_DONE), new object[] { list.Title });
            }
            catch (Exception ex)
            {
                // The message differs depending on whether the list was resolved before the
                // failure.
                if (list != null)
                    LogHelper.LogInfo(SR.GetErrString(SR.ERR_ADD_RSS_SETTINGS), new object[] { list.Title, siteUrl, ex });
                else LogHelper.LogInfo(ResourceStrings.zm(59886), new object[] { listId.ToString(), siteUrl, ex });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }


        /// <summary>
        /// The first call on this instance stores SharepointIsWSSVersion in isDiagnosticsEnabled
        /// and sets isConfigured, so later calls skip the check; when the flag is true the method
        /// returns null, not an empty list, and callers must handle null.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
            public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
            {

                // Resolved on every call, even when the cached flag makes the method return null
                // without using it.
                IUtilities obj = DataUtils.GetIOC<IUtilities>();
                if (isConfigured == false)
                {
                    isDiagnosticsEnabled = obj.SharepointIsWSSVersion;
                    isConfigured = true;
                }
                if (isDiagnosticsEnabled == true) return null;

                return obj.GetListFoldersDefaultValues(siteUrl, listId, folderName);
            }

        /// <summary>
        /// Uses the same two fields as GetListFoldersDefaultValues, so the first call to either one
        /// fixes the flag for both.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {

            IUtilities obj = DataUtils.GetIOC<IUtilities>();
            if (isConfigured == false)
            {
                isDiagnosticsEnabled = obj.SharepointIsWSSVersion;
                isConfigured = true;
            }
            if (isDiagnosticsEnabled == true) return null;

            return obj.GetListMetaDataDefaults(siteUrl, listId);
        }
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void ProvisionDocumentSet(string siteUrl, Guid listGuid, string listItemId)
        {
        }



        /// <summary>
        /// Pulls a value out of the item's properties column text and returns null when the marker
        /// is absent or any step throws. It skips past WSSCOLUMN_PROP_CTYPE, then past the next
        /// '|', takes text up to WSSCOLUMN_PROP_WITHSPACE, and removes each WSSCOLUMN_PROP_WITH.
        /// GetDeploymentItems parses the result as XML.
        /// </summary>
        static string ReadItemTextField(SPListItem spListItem)
        {
            string ctype = null;
            try
            {
                // A missing column value makes ToString throw; the empty catch turns that into a
                // null result.
                string propertiesTemp = spListItem[ResourceReferenceMap.WSSCOLUMN_PROPERTIES_ITEMS].ToString();
                int index = propertiesTemp.IndexOf(ResourceReferenceMap.WSSCOLUMN_PROP_CTYPE);
                if (index != -1)
                {
                    int valueIndx = index + ResourceReferenceMap.WSSCOLUMN_PROP_CTYPE.Length;
                    propertiesTemp = propertiesTemp.Substring(valueIndx);
                    // With no '|' after the marker, IndexOf gives -1 and the +1 makes it 0, so the
                    // whole remainder is kept.
                    propertiesTemp = propertiesTemp.Substring(propertiesTemp.IndexOf('|') + 1);
                    // If WSSCOLUMN_PROP_WITHSPACE is absent, IndexOf gives -1, Substring throws
                    // and the method returns null.
                    ctype = propertiesTemp.Substring(0, propertiesTemp.IndexOf(ResourceReferenceMap.WSSCOLUMN_PROP_WITHSPACE)).Replace(ResourceReferenceMap.WSSCOLUMN_PROP_WITH,string.Empty);
                }
            }
            catch (Exception )
            { }

            return ctype;
        }




        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public IEnumerable<Common.SPOMigration.ServiceAndDataContract.DeploymentListItem> GetDeploymentItems(string siteURL, string listId, DeployerOptionsValues options)

        {
            SPQuery query = null;
            string targetUrlForList, targetUrlForItem, targetValue, SourceUrl;
            // A null or empty option makes the content type column serve as the compared field.
            bool validateFileParentFolder = string.IsNullOrEmpty(options.OptionTargetFieldToCheckForDuplicates);
            string duplicateField = validateFileParentFolder ? ResourceReferenceMap.WSSCOLUMN_ITEM_CTYPE : options.OptionTargetFieldToCheckForDuplicates;
            // This runs before the try, so a null siteURL throws NullReferenceException here
            // unwrapped, and a null options object already throws on the line above.
            targetUrlForList = siteURL.Trim('/');
            int itemId;
            string ctype,  parentUrl;
            string proper;
            string itemGuid;


                SPWeb web = null;
                try
                {
                    if (string.IsNullOrEmpty(siteURL))
                        throw new ArgumentOutOfRangeException("siteURL");

                    web = DeployerHelpers.OpenWebByUrl(siteURL);

                    if (web == null) throw new NullReferenceException(string.Format(SR.GetErrString(SR.ERR_NULL_SPWEB), siteURL));

                    StringBuilder queryElement = new StringBuilder();
                    // The CAML filter keeps only items whose Version field is null, and the
                    // recursive scope set next also reaches items in subfolders.
                    queryElement.Append("<Where><IsNull><FieldRef Name='Version' /></IsNull></Where>");
                    query = new Microsoft.SharePoint.SPQuery();
                    query.ViewAttributes = ResourceReferenceMap.SCOPE_ATTRIBUTE_RECURSSIVE_ALL;
                    query.Query = queryElement.ToString();
                    List<Common.SPOMigration.ServiceAndDataContract.DeploymentListItem> items = new List<Common.SPOMigration.ServiceAndDataContract.DeploymentListItem>();
                    foreach (SPListItem item in web.Lists[new Guid(listId)].GetItems(query))
                    {
                        targetUrlForItem = string.Empty;
                        // A null content type value throws here, outside the inner try, so the
                        // whole call fails as a fault.
                        ctype = item[ResourceReferenceMap.WSSCOLUMN_ITEM_CTYPE].ToString();
                        targetValue = string.Empty;
                        try
                        {
                            // With targetUrlForList "site/web", item.Url "Docs/Folder/file.docx"
                            // and ctype "Doc", this gives "site/web", "Docs/Folder" and "Doc"
                            // joined by ResourceReferenceMap.SLASH. If reading the duplicate field
                            // throws afterwards, the target URL stays set and only targetValue
                            // stays empty.
                            targetUrlForItem = targetUrlForList + ResourceReferenceMap.SLASH + item.Url.Substring(0, item.Url.LastIndexOf('/')) + ResourceReferenceMap.SLASH + ctype;
                            targetValue = item[duplicateField].ToString();
                        }
                        catch (Exception)
                        {
                        }
                        // If the try above failed, targetUrlForItem is empty, LastIndexOf returns
                        // -1 and Substring throws; that drops into the outer catch and the whole
                        // call returns a fault, not a partial list.
                        parentUrl = targetUrlForItem.Substring(0, targetUrlForItem.LastIndexOf('/'));
                        itemId = item.ID;
                        // The column name comes from the resource table; a null value throws and
                        // fails the whole call.
                        itemGuid = item[ResourceStrings.zm(59701)].ToString();
                        SourceUrl = string.Empty;
                        proper = ReadItemTextField(item);
                        if (proper != null)
                        {
                            try
                            {
                                XmlDocument document = new XmlDocument();
                                // With no resolver, loading does not fetch external DTDs or
                                // entities referenced by the item's text.
                                document.XmlResolver = null;
                                document.LoadXml(proper);
                                // A missing node gives an empty SourceUrl, and a parse failure
                                // leaves it empty through the empty catch.
                                XmlNode sourceNode = document.DocumentElement.SelectSingleNode(ResourceStrings.zm(59682));
                                SourceUrl = sourceNode == null ? "" : sourceNode.InnerText;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // ParentUrl is lowercased while TargetUrl keeps its case, and IsLeaf is
                        // false only when the content type name equals the resource string,
                        // ignoring case.
                        items.Add(new Common.SPOMigration.ServiceAndDataContract.DeploymentListItem
                        {
                            SourceUrl = SourceUrl,
                            ParentUrl = parentUrl.ToLower(),
                            IsLeaf = !string.Equals(item.ContentType.Name, ResourceStrings.zm(59688), StringComparison.OrdinalIgnoreCase),
                            ItemId = itemId.ToString(),
                            ItemName = ctype,
                            ItemValue = targetValue,
                            ItemGuid = itemGuid,
                            ListId = listId,
                            TargetUrl = targetUrlForItem
                        });
                    }
                    // Returned only after every item succeeded, since any failure in the loop
                    // skips this line.
                    return items;
                }
                catch (Exception ex)
                {
                    // Any failure, including a bad listId Guid or an empty siteURL, is passed on
                    // to the caller as a fault.
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
                finally
                {
                    DeployerHelpers.DisposeWeb(web);
                }
        }
        /// <summary>
        /// Returns true when the invariant-culture comparison with IgnoreCase gives 0;
        /// CompareInfo.Compare treats two nulls as equal and a null as less than any string.
        /// </summary>
        static bool EqualsIgnoreCase(string str1, string str2)
        {
            //  handle invariant casing all over
            var cmp = CultureInfo.InvariantCulture.CompareInfo;

            return cmp.Compare(str1, str2,
                       CompareOptions.IgnoreCase) == 0;
        }

        /// <summary>
        /// Writes one WebTemplate element with five attributes taken from the web; no XML
        /// declaration is written because WriteStartDocument is never called.
        /// </summary>
        static string SerializeWebToXml(SPWeb web)
        {

            StringBuilder sb = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(sb))
            using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
            {

                writer.WriteStartElement("WebTemplate");
                writer.WriteAttributeString("Title", web.Title);
                writer.WriteAttributeString("Url", web.Url);
                writer.WriteAttributeString("Description", web.Description);
                // Language is the numeric locale ID, written as a decimal string.
                writer.WriteAttributeString("Language", web.Language.ToString());
                writer.WriteAttributeString("Theme", web.Theme);
                writer.WriteEndElement();
            }
            // Read only after both writers are disposed, which ensures all output has been flushed
            // into sb.
            return sb.ToString();
        }
        #endregion

    }
}
