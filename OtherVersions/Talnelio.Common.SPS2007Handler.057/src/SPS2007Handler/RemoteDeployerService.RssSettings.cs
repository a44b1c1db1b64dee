/*
 * Reads and writes list RSS settings, returns folder and metadata defaults, and lists the items of
 * a list for deployment, plus small helpers. The RSS and deployment operations each open an SPWeb
 * by URL and release it through SharePointUtils.DisposeWebAndSite in a finally block.
 * GetListRssSettings copies a list's root-folder property bag and RSS view columns into an
 * SPRssSettings, and AddListRssSettings writes such an object onto another list. The two defaults
 * methods share instance flags that hold, after the first call, whether SharePoint is the WSS
 * edition. GetDeploymentItems uses GetItemFieldValue to pull a derivative fragment out of each
 * item.
 */
namespace Talnelio.Common.SPS2007Handler
{
	using Microsoft.SharePoint;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.ServiceModel;
	using System.Text;
	using System.Xml;
	using Talnelio.Common;
	using Talnelio.Common.Classes;
	using Talnelio.Common.SPS2007RH.SDC;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using Talnelio.Common.SPS2007LinkResolverService;

	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Never returns null and never throws to the caller. Any failure is logged and the
		/// settings object is returned as filled so far. For example, a non-numeric item limit
		/// leaves the item limit, the day limit and all later fields at their defaults.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public RssSettings.SPRssSettings GetListRssSettings(string siteUrl, Guid listId)
		{
			List<string> viewFields = null;
			int index = 0;
			SPWeb web = null;
			SPList list = null;
			var rssSettings = new RssSettings.SPRssSettings();
			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				if (web == null)
				{
					throw new NullReferenceException(string.Format(Resource.NullSpweb,siteUrl));
				}
				
				list = web.Lists[listId];
				LogHelper.LogInfo(Resource.GetRssSettingsBegin, new object[] { list.Title });
				if (list.RootFolder != null)
				{
					rssSettings.EnableSyndication = list.EnableSyndication;

					// Each setting is copied only when its key exists in the root folder's
					// property bag, so absent keys keep the SPRssSettings defaults. The numeric
					// ones are parsed with int.Parse.
					if (list.RootFolder.Properties[Resource.RssLimitDescriptionLength] != null)
					{
						rssSettings.LimitDescriptionLength = int.Parse(list.RootFolder.Properties[Resource.RssLimitDescriptionLength].ToString());
					}
					if (list.RootFolder.Properties[Resource.RssChannelTitle] != null)
					{
						rssSettings.ChannelTitle = list.RootFolder.Properties[Resource.RssChannelTitle].ToString();
					}
					if (list.RootFolder.Properties[Resource.RssChannelDescription] != null)
					{
						rssSettings.ChannelDescription = list.RootFolder.Properties[Resource.RssChannelDescription].ToString();
					}
					if (list.RootFolder.Properties[Resource.RssChannelImageUrl] != null)
					{
						rssSettings.ChannelImageUrl = list.RootFolder.Properties[Resource.RssChannelImageUrl].ToString();
					}
					if (list.RootFolder.Properties[Resource.RssDocumentAsEnclosure] != null)
					{
						rssSettings.DocumentAsEnclosure = int.Parse(list.RootFolder.Properties[Resource.RssDocumentAsEnclosure].ToString());
					}
					if (list.RootFolder.Properties[Resource.RssDocumentAsLink] != null)
					{
						rssSettings.DocumentAsLink = int.Parse(list.RootFolder.Properties[Resource.RssDocumentAsLink].ToString());
					}
					if (list.RootFolder.Properties[Resource.RssItemLimit] != null)
					{
						rssSettings.ItemLimit = int.Parse(list.RootFolder.Properties[Resource.RssItemLimit].ToString());
					}
					if (list.RootFolder.Properties[Resource.RssDayLimit] != null)
					{
						rssSettings.DayLimit = int.Parse(list.RootFolder.Properties[Resource.RssDayLimit].ToString());
					}
					if (list.RootFolder.Properties[Resource.RssDisplayRssIcon] != null)
					{
						rssSettings.DisplayRssIcon = int.Parse(list.RootFolder.Properties[Resource.RssDisplayRssIcon].ToString());
					}
					if (list.RootFolder.Properties[Resource.RssDisplayOnQuickLaunch] != null)
					{
						rssSettings.DisplayOnQuickLaunch = int.Parse(list.RootFolder.Properties[Resource.RssDisplayOnQuickLaunch].ToString());
					}
					// The view columns are read in their own try, so a missing RSS view is logged
					// but the property values already read are kept.
					try
					{
						SPView spView = list.Views[(Resource.GetRssSettingsArgs)];
						viewFields = new List<string>(spView.ViewFields.Count);
						for (index = 0; index < spView.ViewFields.Count; index++)
						{
							viewFields.Add(spView.ViewFields[index]);
						}
						rssSettings.ViewFieldColumns = viewFields;
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo(Resource.GetRssViewFieldsError, new object[] { (list != null ? list.Title : listId.ToString()), siteUrl, ex });
					}					
				}
				LogHelper.LogInfo(Resource.GetRssSettingsEnd, new object[] { list.Title });
			}
			catch (Exception error)
			{
				LogHelper.LogInfo(Resource.GetRssSettingsError, new object[] { (list != null ? list.Title : listId.ToString()), siteUrl, error });
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
			return rssSettings;
		}

		/// <summary>
		/// Applies settings that GetListRssSettings read from another list. Failures are logged,
		/// not rethrown, so the caller gets no signal that the write failed.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddListRssSettings(string siteUrl, Guid listId, RssSettings.SPRssSettings rssSettings)
		{
			SPView spView;
			string channelImageUrl;
			string cannelImageName;
			int index;
			SPWeb web = null;
			SPList list = null;
			try
			{

				web = SharePointUtils.OpenWebByUrl(siteUrl);
				if (web == null)
				{
					throw new NullReferenceException(string.Format(Resource.NullSpweb, siteUrl));
				}

				
				list = web.Lists[listId];
				LogHelper.LogInfo(Resource.AddRssSettingsBegin, new object[] { list.Title });
				if (list.RootFolder != null)
				{
					// Makes sure the RSS keys exist before the checks below. Those checks
					// overwrite only keys already present in the property bag and never add new
					// ones.
					list.EnsureRssSettings();

					if (list.RootFolder.Properties[Resource.RssLimitDescriptionLength] != null)
					{
						list.RootFolder.Properties[Resource.RssLimitDescriptionLength] = rssSettings.LimitDescriptionLength;
					}
					if (list.RootFolder.Properties[Resource.RssChannelTitle] != null)
					{
						list.RootFolder.Properties[Resource.RssChannelTitle] = rssSettings.ChannelTitle;
					}
					if (list.RootFolder.Properties[Resource.RssChannelDescription] != null)
					{
						list.RootFolder.Properties[Resource.RssChannelDescription] = rssSettings.ChannelDescription;
					}
					if (list.RootFolder.Properties[Resource.RssItemLimit] != null)
					{
						list.RootFolder.Properties[Resource.RssItemLimit] = rssSettings.ItemLimit;
					}
					if (list.RootFolder.Properties[Resource.RssDayLimit] != null)
					{
						list.RootFolder.Properties[Resource.RssDayLimit] = rssSettings.DayLimit;
					}
					if (list.RootFolder.Properties[Resource.RssDisplayRssIcon] != null)
					{
						list.RootFolder.Properties[Resource.RssDisplayRssIcon] = rssSettings.DisplayRssIcon;
					}
					if (list.RootFolder.Properties[Resource.RssDisplayOnQuickLaunch] != null)
					{
						list.RootFolder.Properties[Resource.RssDisplayOnQuickLaunch] = rssSettings.DisplayOnQuickLaunch;
					}
					// Failures in this block are swallowed. The values set before the failure are
					// still saved by the RootFolder.Update call after the block.
					try
					{
						list.RootFolder.Properties[Resource.RssDocumentAsEnclosure] = rssSettings.DocumentAsEnclosure;
						list.RootFolder.Properties[Resource.RssDocumentAsLink] = rssSettings.DocumentAsLink;
						spView = list.Views[Resource.GetRssSettingsArgs];
						// Clears the view's columns and saves before re-adding them, so the view
						// ends with exactly the source columns that this list accepts.
						spView.ViewFields.DeleteAll();
						spView.Update();
						if (rssSettings.ViewFieldColumns != null && rssSettings.ViewFieldColumns.Count > 0)
						{
							for (index = 0; index < rssSettings.ViewFieldColumns.Count; index++)
							{
								try
								{
									// A column that cannot be added, such as a field name missing
									// on this list, is skipped so the remaining columns are still
									// added.
									spView.ViewFields.Add(rssSettings.ViewFieldColumns[index]);
								}
								catch { }
							}
							spView.Update();
						}
						// Keeps this list's image folder and takes only the file name from the
						// source. For example, a current value "images/old.png" and a source
						// "x/y/new.png" become "images/new.png". An empty source URL leaves the
						// value unchanged.
						if ((list.RootFolder.Properties[Resource.RssChannelImageUrl]) != null)
						{
							channelImageUrl = list.RootFolder.Properties[Resource.RssChannelImageUrl].ToString();
							if (rssSettings.ChannelImageUrl.Equals(string.Empty) == false)
							{
								int tmp = rssSettings.ChannelImageUrl.LastIndexOf('/');
								cannelImageName = rssSettings.ChannelImageUrl.Substring(tmp + 1, (rssSettings.ChannelImageUrl.Length - tmp - 1));
								channelImageUrl = channelImageUrl.Substring(0, channelImageUrl.LastIndexOf('/'));

								list.RootFolder.Properties[Resource.RssChannelImageUrl] = channelImageUrl + "/" + cannelImageName;
							}
						}
					}
					catch { }
					list.RootFolder.Update();
				}
				LogHelper.LogInfo(Resource.AddRssSettingsEnd, new object[] { list.Title });
			}
			catch (Exception error)
			{
				// If the list was never resolved, a different message is logged that names the
				// list id instead of the title.
				if (list != null)
				{
					LogHelper.LogInfo(Resource.AddRssSettingsError, new object[] { list.Title, siteUrl, error });
				}
				else
				{
					LogHelper.LogInfo(Resource.GetParentSpListError, new object[] { listId.ToString(), siteUrl, error });
				}
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
		{
			// On the first call, the WSS-edition check is stored in isLoggingEnabled and
			// isRoleSyncEnabled is set, so later calls reuse the stored answer. On WSS the method
			// returns null instead of defaults.
			IUtilities objUtils = DataUtils.GetIOC<IUtilities>();
			if (!isRoleSyncEnabled)
			{
				isLoggingEnabled = objUtils.SharepointIsWSSVersion;
				isRoleSyncEnabled = true;
			}
			if (isLoggingEnabled) return null;
			return objUtils.GetListFoldersDefaultValues(siteUrl, listId, folderName);
		}
		
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
		{
			// Uses the same one-time WSS check as GetListFoldersDefaultValues and returns null on
			// WSS.
			IUtilities objUtils = DataUtils.GetIOC<IUtilities>();
			if (!isRoleSyncEnabled)
			{
				isLoggingEnabled = objUtils.SharepointIsWSSVersion;
				isRoleSyncEnabled = true;
			}
			if (isLoggingEnabled) return null;
			return objUtils.GetListMetaDataDefaults(siteUrl, listId);
		}

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ProvisionDocumentSet(string siteUrl, Guid listGuid, string listItemId)
        {
           
        }

        /// <summary>
        /// Cuts the text after the first "&lt;Derivatives&gt;" and after the first '|' that follows
        /// it, up to "&lt;/Derivative&gt;", and strips any "&lt;Derivative&gt;" tags. For example,
        /// "&lt;Derivatives&gt;&lt;Derivative&gt;k|v&lt;/Derivative&gt;" yields "v". If no '|'
        /// follows, the whole remainder is used. A missing field, a missing start tag or a missing
        /// end tag gives null.
        /// </summary>
        private static string GetItemFieldValue(SPListItem pItem)
        {
            try
            {
                int start = 0;
                int finish = 0;

                object value = pItem["DerivativeStatus"];

                if (value == null) return null;

                string s = value.ToString();

                start = s.IndexOf("<Derivatives>");
                if (start == -1) return null;
                finish = start + "<Derivatives>".Length;
                s = s.Substring(finish);
                s = s.Substring(s.IndexOf('|') + 1);

                return s.Substring(0, s.IndexOf("</Derivative>")).Replace("<Derivative>", "");
            }
            catch (Exception)
            {
                return null;
            }
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<DeploymentListItem> GetDeploymentItems(string siteURL, string listId, DeployerOptionsValues options)
        {
            // The field compared for duplicates defaults to "ID" when the options leave it empty.
            var targetFieldForDuplicationCheck = string.IsNullOrEmpty(options.OptionTargetFieldToCheckForDuplicates) ? "ID" : options.OptionTargetFieldToCheckForDuplicates;

            SPWeb web = null;

            // Trim removes slashes at both ends, so "/sites/a/" becomes "sites/a" before paths are
            // appended.
            var destinationBaseUrl = siteURL.Trim('/');

            try
            {
                if (string.IsNullOrEmpty(siteURL))
                {
                    throw new ArgumentOutOfRangeException(@"Site Url is empty");
                }

                web = SharePointUtils.OpenWebByUrl(siteURL);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(Resource.NullSpweb, siteURL));
                }
                StringBuilder sb = new StringBuilder();

                // Sorts by ID ascending and overrides any view ordering. The recursive scope also
                // returns items inside subfolders.
                sb.Append("<OrderBy Override='TRUE'><FieldRef Name='ID' Ascending='TRUE'/></OrderBy>");

                SPQuery qry = new SPQuery();
                qry.ViewAttributes = "Scope=\"Recursive\"";
                qry.Query = sb.ToString();
                var items = web.Lists[new Guid(listId)].GetItems(qry);
                var result = new List<DeploymentListItem>();
                foreach (SPListItem currentItem in items)
                {
                    var itemId = currentItem.ID;
                    string targetUrl = string.Empty;
                    string fileName = string.Empty;
                    fileName = currentItem["ID"].ToString();
                    string itemValue = string.Empty;
                    try
                    {
                        // The URL is built from the item's folder path plus its ID, not its file
                        // name. For example, base "sites/a" and item URL "Lists/Docs/Sub/f.txt"
                        // with ID 7 give "sites/a/Lists/Docs/Sub/7". The URL is set before the
                        // field read, so a missing duplicate-check field only leaves itemValue
                        // empty.
                        targetUrl = destinationBaseUrl + "/" + currentItem.Url.Substring(0, currentItem.Url.LastIndexOf('/')) + "/" + fileName;
                        itemValue = currentItem[targetFieldForDuplicationCheck].ToString();
                    }
                    catch (Exception)
                    {
                    }

                    // If targetUrl was left empty above, there is no '/' and Substring throws. The
                    // outer catch then turns this into a fault for the whole call.
                    string destinationUrl = targetUrl.Substring(0, targetUrl.LastIndexOf('/'));
                    var itemGuid = currentItem["UniqueId"].ToString();

                    string serializedProperties = GetItemFieldValue(currentItem);
                    string thumbnailUrl = string.Empty;
                    if (serializedProperties != null)
                    {
                        try
                        {
                            // The extracted fragment is parsed as XML with external resolution
                            // turned off. The text of a "Derivative" child of the root becomes the
                            // source URL, and it stays empty if parsing fails.
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(serializedProperties);
                            var el_serializedProperties = xmlDoc.DocumentElement.SelectSingleNode("Derivative");
                            var el_id = xmlDoc.DocumentElement.SelectSingleNode("NameInLibrary");
                            thumbnailUrl = el_serializedProperties == null ? "" : el_serializedProperties.InnerText;
                        }
                        catch (Exception)
                        {
                        }

                    }

                    // The value is true for every item whose content type is not named "Folder",
                    // compared case-insensitively, and it is stored as IsLeaf.
                    var isFolder = !string.Equals(currentItem.ContentType.Name, "Folder", StringComparison.OrdinalIgnoreCase);

                    var item22 = new DeploymentListItem()
                    {
                        SourceUrl = thumbnailUrl,
                        ParentUrl = destinationUrl.ToLower(),
                        IsLeaf = isFolder,
                        ItemId = itemId.ToString(),
                        ItemName = fileName,
                        ItemValue = itemValue,
                        ItemGuid = itemGuid,
                        ListId = listId,
                        TargetUrl = targetUrl
                    };
                    result.Add(item22);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad list id Guid, is passed on to the caller as a
                // fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Compares with the invariant culture and ignores case, so the result does not depend on
        /// the server's culture.
        /// </summary>
        private static bool EqualsIgnoreCase(string s1, string s2)
        {
            CompareInfo ci = CultureInfo.InvariantCulture.CompareInfo;
            return ci.Compare(s1, s2, CompareOptions.IgnoreCase) == 0;
        }

        /// <summary>
        /// Writes a single element with the web's title, URL, description, language and theme as
        /// attributes. There is no XML declaration, and the markup is returned as a string.
        /// </summary>
        private static string BuildWebXml(SPWeb web)
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(sb))
            {
                using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                {
                    writer.WriteStartElement(StringTable.zm(42514));
                    writer.WriteAttributeString(StringTable.zm(12749), web.Title);
                    writer.WriteAttributeString(StringTable.zm(63621), web.Url);
                    writer.WriteAttributeString(StringTable.zm(24830), web.Description);
                    writer.WriteAttributeString(StringTable.zm(42526), web.Language.ToString());
                    writer.WriteAttributeString(StringTable.zm(42501), web.Theme);
                    writer.WriteEndElement();
                    writer.Close();
                }
            }
            return sb.ToString();
        }
	}
}
