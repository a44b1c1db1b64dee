/*
 * Reads and writes the RSS syndication settings of a SharePoint list, which are stored as root
 * folder properties plus the columns of a view named "Talnelio_RSS". It also passes metadata
 * default lookups through to an IUtilities taken from a container, and lists a list's items with
 * computed target and parent URLs and a page layout taken from each item's wiki field. The methods
 * that open a web get it from SharePointHelper.OpenWeb and release it with DisposeWebAndSite in a
 * finally block. The two RSS methods log failures and return normally. GetDeploymentItems rethrows
 * every failure inside its try as a FaultException.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2007Handler.RssSettings;
using Talnelio.Common.SPS2007LinkResolverService;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        // ### READ RSS settings ### //

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPRssSettings GetListRssSettings(string siteUrl, Guid listId)
        {
            List<string> fieldCollection = null;
            int i = 0; 
            SPWeb web = null;
            SPList list = null;
            // The result object is created before the try, so the caller always gets one back. If
            // opening the web fails, every setting keeps its default; if a later step fails, the
            // settings read before the failure are kept.
            SPRssSettings aRss = new SPRssSettings();
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    // Thrown only to reach the outer catch below, which logs it; the caller still
                    // receives the empty settings object.
                    throw new System.NullReferenceException(String.Format(ErrGettingObject, siteUrl));
                }

                // An unknown list id throws here, and list stays null, so the catch logs the id
                // instead of a title.
                list = web.Lists[listId];
                LogHelper.LogInfo("In GetListRssSettings", new object[] { list.Title });
                if (list.RootFolder != null)
                {
                    // Each property below is copied only when its key exists; otherwise the
                    // SPRssSettings default is kept. Int32.Parse throws on non-numeric text, which
                    // jumps to the outer catch and skips every later read. For example, a
                    // non-numeric item limit leaves DayLimit, DisplayRssIcon, DisplayOnQuickLaunch
                    // and ViewFieldColumns unread.
                    aRss.EnableSyndication = list.EnableSyndication;
                    if (list.RootFolder.Properties["vti_rootfolderlimitdescriptionlength"] != null)
                        aRss.LimitDescriptionLength = Int32.Parse(list.RootFolder.Properties["vti_rootfolderlimitdescriptionlength"].ToString());

                    if (list.RootFolder.Properties["vti_rootfolderchanneltitle"] != null)
                        aRss.ChannelTitle = list.RootFolder.Properties["vti_rootfolderchanneltitle"].ToString();

                    if (list.RootFolder.Properties["vti_rootfolderchanneldescription"] != null)
                        aRss.ChannelDescription = list.RootFolder.Properties["vti_rootfolderchanneldescription"].ToString();

                    if (list.RootFolder.Properties["vti_rootfolderchannelimageurl"] != null)
                        aRss.ChannelImageUrl = list.RootFolder.Properties["vti_rootfolderchannelimageurl"].ToString();

                    if (list.RootFolder.Properties["vti_rootfolderdocumentasenclosure"] != null)
                        aRss.DocumentAsEnclosure = Int32.Parse(list.RootFolder.Properties["vti_rootfolderdocumentasenclosure"].ToString());

                    if (list.RootFolder.Properties["vti_rootfolderaslink"] != null)
                        aRss.DocumentAsLink = Int32.Parse(list.RootFolder.Properties["vti_rootfolderaslink"].ToString());

                    if (list.RootFolder.Properties["vti_rootfolderitemlimit"] != null)
                        aRss.ItemLimit = Int32.Parse(list.RootFolder.Properties["vti_rootfolderitemlimit"].ToString());

                    if (list.RootFolder.Properties["vti_rootfolderdaylimit"] != null)
                        aRss.DayLimit = Int32.Parse(list.RootFolder.Properties["vti_rootfolderdaylimit"].ToString());

                    if (list.RootFolder.Properties["vti_rootfolderdisplayrssicon"] != null)
                        aRss.DisplayRssIcon = Int32.Parse(list.RootFolder.Properties["vti_rootfolderdisplayrssicon"].ToString());

                    if (list.RootFolder.Properties["vti_rootfolderdisplayonquicklaunch"] != null)
                        aRss.DisplayOnQuickLaunch = Int32.Parse(list.RootFolder.Properties["vti_rootfolderdisplayonquicklaunch"].ToString());

                    // A missing "Talnelio_RSS" view or unreadable columns is only logged;
                    // ViewFieldColumns then stays unset while the other settings are still
                    // returned.
                    try
                    {
                        SPView view = list.Views["Talnelio_RSS"];

                        // Copies the view's column names in view order, with the capacity set to
                        // the column count.
                        fieldCollection = new List<string>(view.ViewFields.Count);
                        for (i = 0; i < view.ViewFields.Count; i++)
                        {
                            fieldCollection.Add(view.ViewFields[i]);
                        }

                        aRss.ViewFieldColumns = fieldCollection;
                    }
                    catch (System.Exception ex)
                    {
                        LogHelper.LogInfo("GetListRSSSettings() Error listing RSS View Column information: List=", new object[] { list != null ? list.Title : listId.ToString(), siteUrl, ex });
                    }
                }

                LogHelper.LogInfo("Leaving GetListRSSSettings() From ", new object[] { list.Title });
            }
            catch (System.Exception ex)
            {
                // Uses the list title when the list was resolved, else the list id.
                LogHelper.LogInfo("GetListRSSSettings() Error getting list/library RSS Setting: List=", new object[] { list != null ? list.Title : listId.ToString(), siteUrl, ex });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            return aRss;
        }

        // ### ADD RSS settings ### //

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddListRssSettings(string siteUrl, Guid listId, SPRssSettings rssSettings)
        {
            SPView aView = null;
            string imageFileName;
            SPWeb web = null;
            SPList list = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    throw new System.NullReferenceException(String.Format(ErrGettingObject, siteUrl));
                }

                list = web.Lists[listId];
                LogHelper.LogInfo("In AddListRssSettings()", new object[] { list.Title });

                if (list.RootFolder != null)
                {
                    //To make sure collection exists
                    list.EnsureRssSettings();

                    // Each of these seven properties is written only when its key already exists,
                    // so a key that is still absent after EnsureRssSettings is not created by this
                    // method.
                    if (list.RootFolder.Properties["vti_rootfolderlimitdescriptionlength"] != null)
                        list.RootFolder.Properties["vti_rootfolderlimitdescriptionlength"] = rssSettings.LimitDescriptionLength;

                    if (list.RootFolder.Properties["vti_rootfolderchanneltitle"] != null)
                        list.RootFolder.Properties["vti_rootfolderchanneltitle"] = rssSettings.ChannelTitle;

                    if (list.RootFolder.Properties["vti_rootfolderchanneldescription"] != null)
                        list.RootFolder.Properties["vti_rootfolderchanneldescription"] = rssSettings.ChannelDescription;

                    if (list.RootFolder.Properties["vti_rootfolderitemlimit"] != null)
                        list.RootFolder.Properties["vti_rootfolderitemlimit"] = rssSettings.ItemLimit;

                    if (list.RootFolder.Properties["vti_rootfolderdaylimit"] != null)
                        list.RootFolder.Properties["vti_rootfolderdaylimit"] = rssSettings.DayLimit;

                    if (list.RootFolder.Properties["vti_rootfolderdisplayrssicon"] != null)
                        list.RootFolder.Properties["vti_rootfolderdisplayrssicon"] = rssSettings.DisplayRssIcon;

                    if (list.RootFolder.Properties["vti_rootfolderdisplayonquicklaunch"] != null)
                        list.RootFolder.Properties["vti_rootfolderdisplayonquicklaunch"] = rssSettings.DisplayOnQuickLaunch;

                    // The enclosure and link flags are written without a key check, which creates
                    // them if absent. Any exception in this block is swallowed, so the Update
                    // after it still saves the property writes made before the failure.
                    try
                    {
                        list.RootFolder.Properties["vti_rootfolderdocumentasenclosure"] = rssSettings.DocumentAsEnclosure;

                        list.RootFolder.Properties["vti_rootfolderaslink"] = rssSettings.DocumentAsLink;

                        aView = list.Views["Talnelio_RSS"];

                        // Clearing and saving the view first makes it end up with exactly the
                        // requested columns. A null or empty ViewFieldColumns leaves the view with
                        // no columns.
                        aView.ViewFields.DeleteAll();
                        aView.Update();
                        if (rssSettings.ViewFieldColumns != null)
                        {
                            if (rssSettings.ViewFieldColumns.Count > 0)
                            {
                                for (int i = 0; i < rssSettings.ViewFieldColumns.Count; i++)
                                {
                                    try
                                    {
                                        // A column name that Add rejects is skipped silently, and
                                        // the remaining names are still added.
                                        aView.ViewFields.Add(rssSettings.ViewFieldColumns[i]);
                                    }
                                    catch
                                    {
                                    }
                                }
                                aView.Update();
                            }
                        }

                        // Keeps the folder part of the stored image URL and swaps in only the file
                        // name from the incoming URL. For example, stored "/sites/a/img/old.png"
                        // and incoming "/other/new.png" give "/sites/a/img/new.png". An empty
                        // incoming URL leaves the stored value unchanged. An incoming URL with no
                        // '/' gives count -1, so the whole string is used as the file name. A null
                        // ChannelImageUrl throws, and the catch below swallows it.
                        if (list.RootFolder.Properties["vti_rootfolderchannelimageurl"] != null)
                        {
                            imageFileName = list.RootFolder.Properties["vti_rootfolderchannelimageurl"].ToString();
                            if (!rssSettings.ChannelImageUrl.Equals(String.Empty))
                            {
                                int count = rssSettings.ChannelImageUrl.LastIndexOf('/');
                                imageFileName = imageFileName.Substring(0, imageFileName.LastIndexOf('/'));
                                string restOfPath = rssSettings.ChannelImageUrl.Substring(count + 1, rssSettings.ChannelImageUrl.Length - count - 1);
                                list.RootFolder.Properties["vti_rootfolderchannelimageurl"] = imageFileName + '/' + restOfPath;
                            }
                        } //end if this has an image set
                    }
                    catch
                    {
                    }

                    // Saves all root folder property writes; the view changes were already saved
                    // through aView.Update.
                    list.RootFolder.Update();
                }
                LogHelper.LogInfo("Exiting AddListRssSettings()", new object[] { list.Title });
            }
            catch (System.Exception ex)
            {
                // Failures are logged and the method returns normally, so the caller gets no
                // fault.
                if (list != null)
                {
                    LogHelper.LogInfo("AddListRSSSettings(): list=", new object[] { list.Title, siteUrl, ex });
                    return;
                }

                LogHelper.LogInfo("AddListRSSSettings() Error adding list/library RSS Setting: List=", new object[] { listId.ToString(), siteUrl, ex });
                return;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
        {
            // isDisposed and isInitialized are instance fields shared with
            // GetListMetaDataDefaults. The first call of either method stores
            // SharepointIsWSSVersion in isInitialized and sets isDisposed, so later calls reuse
            // that result. While isInitialized is true, both methods return null instead of
            // delegating.
            IUtilities utilities = DataUtils.GetIOC<IUtilities>();
            if (!isDisposed)
            {
                this.isInitialized = utilities.SharepointIsWSSVersion;
                isDisposed = true;
            }
            if (isInitialized) return null;

            return utilities.GetListFoldersDefaultValues(siteUrl, listId, folderName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            // Uses the same one-time check and the same shared flags as
            // GetListFoldersDefaultValues.
            IUtilities utilities = DataUtils.GetIOC<IUtilities>();
            if (!isDisposed)
            {
                this.isInitialized = utilities.SharepointIsWSSVersion;
                isDisposed = true;
            }
            if (isInitialized) return null;

            return utilities.GetListMetaDataDefaults(siteUrl, listId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ProvisionDocumentSet(string siteUrl, Guid listGuid, string listItemId)
        {
        }

        /// <summary>
        /// Takes the text after the first "&lt;a href=" and after the first '|' that follows it, up
        /// to the first "&lt;/a&gt;", then removes single quotes. For example, "&lt;a
        /// href='x'&gt;a|b&lt;/a&gt;" yields "b". If there is no '|', IndexOf gives -1, so the +1
        /// keeps the whole remainder. The result is null when the field is empty, when it has no
        /// link, or when any step throws, for instance when "&lt;/a&gt;" is missing.
        /// </summary>
        private static string ReadDefaultValue(SPListItem di)
        {
            int ipos, vpos;
            string strURL;
            string strUrlVal;
            try
            {
                string strWikiLink = null;
                if (di["WikiField"] != null)
                {
                    strUrlVal = di["WikiField"].ToString();
                    ipos = strUrlVal.IndexOf("<a href=");
                    if (ipos != -1)
                    {
                        vpos = ipos + "<a href=".Length;
                        strUrlVal = strUrlVal.Substring(vpos);
                        strUrlVal = strUrlVal.Substring(strUrlVal.IndexOf('|') + 1);
                        strWikiLink = strUrlVal.Substring(0, strUrlVal.IndexOf("</a>")).Replace("'", "");
                    }
                }
                strURL = strWikiLink;
            }
            catch (System.Exception)
            {
                strURL = null;
            }
            return strURL;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<Talnelio.Common.SPOMigration.ServiceAndDataContract.DeploymentListItem> GetDeploymentItems(string siteURL, string listId, DeployerOptionsValues options)
        {
            // Names the field whose value becomes ItemValue; it falls back to FileLeafRef. options
            // and siteURL are used before the try, so a null in either throws directly rather than
            // as a FaultException; only an empty siteURL reaches the check below.
            string docLocOption = string.IsNullOrEmpty(options.OptionTargetFieldToCheckForDuplicates)
                                 ? "FileLeafRef"
                                 : options.OptionTargetFieldToCheckForDuplicates;
            string trimmedSiteUrl = siteURL.Trim('/');
            SPWeb web = null;
            try
            {
                if (string.IsNullOrEmpty(siteURL))
                {
                    throw new ArgumentOutOfRangeException("siteURL");
                }
                web = SharePointHelper.OpenWeb(siteURL);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(ErrGettingObject, siteURL));
                }

                var sb = new System.Text.StringBuilder();
                // Items are ordered by file name. The recursive scope includes items in
                // subfolders.
                sb.Append("<OrderBy><FieldRef Name='FileLeafRef' Ascending='TRUE' /></OrderBy>");

                var query = new SPQuery();
                query.ViewAttributes = "Scope='Recursive'";
                query.Query = sb.ToString();
                // A malformed listId makes the Guid constructor throw, which is returned to the
                // caller as a fault.
                SPListItemCollection items = web.Lists[new Guid(listId)].GetItems(query);
                var list = new List<Talnelio.Common.SPOMigration.ServiceAndDataContract.DeploymentListItem>();
                foreach (SPListItem item in items)
                {
                    string strFileLeafRef = item["FileLeafRef"].ToString();
                    string strNewDocLocUrl = String.Empty;
                    string strDocLocVal = String.Empty;
                    try
                    {
                        // The target URL is the trimmed site URL plus the item's folder path plus
                        // the file name. For example, siteURL "/sites/a/" and item.Url
                        // "Docs/F1/report.docx" give "sites/a/Docs/F1/report.docx". Any exception
                        // leaves both the target URL and the duplicate-check value empty.
                        strNewDocLocUrl = trimmedSiteUrl + '/' + item.Url.Substring(0, item.Url.LastIndexOf("/")) + '/' + strFileLeafRef;
                        strDocLocVal = item[docLocOption] != null ? ((object)item[docLocOption]).ToString() : String.Empty;
                    }
                    catch (System.Exception)
                    {
                    }

                    // The parent URL drops the last segment, for example giving "sites/a/Docs/F1".
                    // An empty target URL makes LastIndexOf return -1, so Substring throws and the
                    // whole call ends in a fault.
                    var strWikiUrl = strNewDocLocUrl.Substring(0, strNewDocLocUrl.LastIndexOf("/"));
                    string sourceUrl = String.Empty;
                    string strWikiLink = ReadDefaultValue(item);

                    if (strWikiLink != null)
                    {
                        try
                        {

                            // The extracted link text is parsed as XML with no resolver, so
                            // external references are not fetched. SourceUrl becomes the inner
                            // text of the first PageLayout element; text that does not parse
                            // leaves SourceUrl empty.
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(strWikiLink);
                            XmlNode pageLayout = doc.DocumentElement.SelectSingleNode(@"//PageLayout");
                            XmlNode docContentLink = doc.DocumentElement.SelectSingleNode(@"//PublishingPageContent");
                            sourceUrl = pageLayout == null ? "" : pageLayout.InnerText;
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    // IsLeaf is false only for items whose content type is named "Folder",
                    // compared without case. ParentUrl is lowercased, and ItemGuid comes from the
                    // UniqueId field.
                    var listItem = new Talnelio.Common.SPOMigration.ServiceAndDataContract.DeploymentListItem
                    {
                        SourceUrl = sourceUrl,
                        ParentUrl = strWikiUrl.ToLower(),
                        IsLeaf = !string.Equals(item.ContentType.Name, "Folder", StringComparison.OrdinalIgnoreCase),
                        ItemId = item.ID.ToString(),
                        ItemName = strFileLeafRef,
                        ItemValue = strDocLocVal,
                        ItemGuid = ((object)item["UniqueId"]).ToString(),
                        ListId = listId,
                        TargetUrl = strNewDocLocUrl 
                    };
                    list.Add(listItem);
                }
                // The whole list is built before returning, so no item is read after the finally
                // block disposes the web.
                return list;
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller as a fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Compares with the invariant culture, ignoring case; the result is true only when Compare
        /// returns 0.
        /// </summary>
        private static bool EqualsIgnoreCase(String first, String second)
        {
            CompareInfo myComp = CultureInfo.InvariantCulture.CompareInfo;
            int result = myComp.Compare(first, second, CompareOptions.IgnoreCase);
            if (result == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a single Web element with Title, Url, Description, Language and Theme attributes,
        /// and returns it as a string. Language is the numeric locale id written as text, and the
        /// writer escapes attribute values.
        /// </summary>
        private static string SerializeWebXml(SPWeb web)
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            using (XmlTextWriter writer = new XmlTextWriter(sw))
            {
                writer.WriteStartElement("Web");
                writer.WriteAttributeString("Title", web.Title);
                writer.WriteAttributeString("Url", web.Url);
                writer.WriteAttributeString("Description", web.Description);
                writer.WriteAttributeString("Language", web.Language.ToString());
                writer.WriteAttributeString("Theme", web.Theme);
                writer.WriteEndElement(); // EndWeb
                writer.Close();
            }
            return sb.ToString();
        }
    }
} //End namespace
