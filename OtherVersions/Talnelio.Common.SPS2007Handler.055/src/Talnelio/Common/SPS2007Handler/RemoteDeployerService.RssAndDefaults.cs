namespace Talnelio.Common.SPS2007Handler
{
    using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.ServiceModel;
	using System.Text;
	using System.Xml;
	using Microsoft.SharePoint;
	using SPS2007RH.Common.Net;
    using Talnelio.Common.SPS2007RH.SDC;
    using SPS2007LicenseService.ServiceAndDataContract;
    using SPS2007RH.Common.Diagnostics;
	using System.Linq;
    using Microsoft.SharePoint.Administration;
    using Talnelio.Common.SPS2007Handler.RssSettings;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using Talnelio.Common.SPS2007LinkResolverService;

	/// <summary>
	/// Service implementation class.
	/// </summary> 
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
        /// <summary>
        /// Gets the specified source list rss settings 
        /// </summary>
        /// <param name="siteUrl">The site absolute url which includes the list.</param>
        /// <param name="listId">The source list identifier</param>
        /// <returns>The settings object</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public SPRssSettings GetListRssSettings(string siteUrl, Guid listId)
		{
			List<string> viewFieldsInternalNames = null;
			int index = 0;
			SPWeb web = null;
			SPList list = null;
		   
			var settings = new SPRssSettings();

			try
			{
				web = SharePointUtils.OpenWeb(siteUrl);

				if (web == null)
					throw new NullReferenceException(string.Format(StringResources.ServiceSiteNotFound, siteUrl));

				list = web.Lists[listId];
				
				LogHelper.WriteInfoLog(StringResources.ServiceGetListRssSettingsStarted, new object[] { list.Title });

				if (list.RootFolder != null)
				{
					//Set the EnableSyndication for the settings object since it is a top level list property
					// and BY SHP2007's design will not be included in the RootFolder properties collection
					settings.EnableSyndication = list.EnableSyndication;
					
					// Get the RSS settings from the specified list RootFolder object.
					if (list.RootFolder.Properties["vti_RSSLimitDescriptionLength"] != null)
						settings.LimitDescriptionLength = int.Parse(list.RootFolder.Properties["vti_RSSLimitDescriptionLength"].ToString());
					if (list.RootFolder.Properties["vti_RSSChannelTitle"] != null)
						settings.ChannelTitle = list.RootFolder.Properties["vti_RSSChannelTitle"].ToString();
					if (list.RootFolder.Properties["vti_RSSChannelDescription"] != null)
						settings.ChannelDescription = list.RootFolder.Properties["vti_RSSChannelDescription"].ToString();
					if (list.RootFolder.Properties["vti_RSSChannelImageUrl"] != null)
						settings.ChannelImageUrl = list.RootFolder.Properties["vti_RSSChannelImageUrl"].ToString();
					if (list.RootFolder.Properties["vti_RSSDocumentAsEnclosure"] != null)
						settings.DocumentAsEnclosure = int.Parse(list.RootFolder.Properties["vti_RSSDocumentAsEnclosure"].ToString());
					if (list.RootFolder.Properties["vti_RSSDocumentAsLink"] != null)
						settings.DocumentAsLink = int.Parse(list.RootFolder.Properties["vti_RSSDocumentAsLink"].ToString());
					if (list.RootFolder.Properties["vti_RSSItemLimit"] != null)
						settings.ItemLimit = int.Parse(list.RootFolder.Properties["vti_RSSItemLimit"].ToString());
					if (list.RootFolder.Properties["vti_RSSDayLimit"] != null)
						settings.DayLimit = int.Parse(list.RootFolder.Properties["vti_RSSDayLimit"].ToString());
					if (list.RootFolder.Properties["vti_RSSDisplayRSSIcon"] != null)
						settings.DisplayRssIcon = int.Parse(list.RootFolder.Properties["vti_RSSDisplayRSSIcon"].ToString());
					if (list.RootFolder.Properties["vti_RSSDisplayOnQuickLaunch"] != null)
						settings.DisplayOnQuickLaunch = int.Parse(list.RootFolder.Properties["vti_RSSDisplayOnQuickLaunch"].ToString());
					try
					{
						// Gets all the user's defined columns names in the RSS feed view
						SPView view = list.Views["RSS feed"];
						viewFieldsInternalNames = new List<string>(view.ViewFields.Count);
						for (; index < view.ViewFields.Count; index++)
						{
							//Adds the column internal name
							viewFieldsInternalNames.Add(view.ViewFields[index]);
						}
						settings.ViewFieldColumns = viewFieldsInternalNames;
					}
					catch (Exception ex)
					{
						LogHelper.WriteInfoLog(StringResources.ServiceGetListRssSettingsViewWarning, new object[] { (list != null) ? list.Title : listId.ToString(), siteUrl, ex });
					}
				}

				LogHelper.WriteInfoLog(StringResources.ServiceGetListRssSettingsFinished, new object[] { list.Title });
			}
			catch (Exception ex)
			{
				// Errors are only logged; the caller still gets a settings object, which may be
				// partly filled or empty.
				LogHelper.WriteInfoLog(StringResources.ServiceGetListRssSettingsException, new object[] { (list != null) ? list.Title : listId.ToString(), siteUrl, ex });
			}
			finally
			{
				// Runs on both paths; DisposeWeb is given null when OpenWeb did not return a site.
				SharePointUtils.DisposeWeb(web);
			}
			return settings;
		}
		
        /// <summary>
        /// Tries to add an existing RSS feed to a SharePoint list (safe - no-throw)
        /// </summary>
        /// <param name="siteUrl">The site absolute url which contains the list.</param>
        /// <param name="listId">The destination list identifier.</param>
        /// <param name="rssSettings">The existing RSS settings.</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddListRssSettings(string siteUrl, Guid listId, SPRssSettings rssSettings)
		{
			SPView view;
			string url;
			SPWeb web = null;
			SPList list = null;
			
			try
			{
				// Gets the relevant site and list
				web = SharePointUtils.OpenWeb(siteUrl);

				if (web == null)
					throw new NullReferenceException(string.Format(StringResources.ServiceSiteNotFound, siteUrl));

				list = web.Lists[listId];
				
				LogHelper.WriteInfoLog(StringResources.ServiceAddListRssSettingsStarted, new object[] { list.Title });

				if (list.RootFolder != null)
				{
					// Makes sure the RSS properties exist, since most writes below run only for
					// properties that are already present.
					list.EnsureRssSettings();

					// Configures the tomigrate list
					if (list.RootFolder.Properties["vti_RSSLimitDescriptionLength"] != null)
						list.RootFolder.Properties["vti_RSSLimitDescriptionLength"] = rssSettings.LimitDescriptionLength;

					if (list.RootFolder.Properties["vti_RSSChannelTitle"] != null)
						list.RootFolder.Properties["vti_RSSChannelTitle"] = rssSettings.ChannelTitle;

					if (list.RootFolder.Properties["vti_RSSChannelDescription"] != null)
						list.RootFolder.Properties["vti_RSSChannelDescription"] = rssSettings.ChannelDescription;

					if (list.RootFolder.Properties["vti_RSSItemLimit"] != null)
						list.RootFolder.Properties["vti_RSSItemLimit"] = rssSettings.ItemLimit;

					if (list.RootFolder.Properties["vti_RSSDayLimit"] != null)
						list.RootFolder.Properties["vti_RSSDayLimit"] = rssSettings.DayLimit;

					if (list.RootFolder.Properties["vti_RSSDisplayRSSIcon"] != null)
						list.RootFolder.Properties["vti_RSSDisplayRSSIcon"] = rssSettings.DisplayRssIcon;

					if (list.RootFolder.Properties["vti_RSSDisplayOnQuickLaunch"] != null)
						list.RootFolder.Properties["vti_RSSDisplayOnQuickLaunch"] = rssSettings.DisplayOnQuickLaunch;

					try
					{
						// Written without an existence check, unlike the properties above.
						list.RootFolder.Properties["vti_RSSDocumentAsEnclosure"] = rssSettings.DocumentAsEnclosure;
						list.RootFolder.Properties["vti_RSSDocumentAsLink"] = rssSettings.DocumentAsLink;
						

						// Sets user's defined fields
						view = list.Views["RSS feed"];
						// Clears the existing columns and saves, so the view keeps no columns when
						// the settings bring none.
						view.ViewFields.DeleteAll();
						view.Update();
						if (rssSettings.ViewFieldColumns != null && rssSettings.ViewFieldColumns.Count > 0)
						{
							for (int index = 0; index < rssSettings.ViewFieldColumns.Count; index++)
							{
								// Names that the list cannot resolve are skipped one at a time, so
								// one bad column does not drop the rest.
								try
								{
									view.ViewFields.Add(rssSettings.ViewFieldColumns[index]);
								}
								catch { }
							}
							// Perform the changes
							view.Update();
						}

						// Configures the channel image URL by removing the incorrect file name (without the complete path) from the property
						if (list.RootFolder.Properties["vti_RSSChannelImageUrl"] != null)
						{
							url = list.RootFolder.Properties["vti_RSSChannelImageUrl"].ToString();
							// Throws if ChannelImageUrl is null; the surrounding catch then skips
							// only the rest of this block, and the root folder is still saved.
							if (!rssSettings.ChannelImageUrl.Equals(string.Empty))
							{
								//Extract the actual file name: "/Images/image.jpg" = "image.jpg"
								int indexPath = rssSettings.ChannelImageUrl.LastIndexOf('/');
								string fileName = rssSettings.ChannelImageUrl.Substring(indexPath + 1, rssSettings.ChannelImageUrl.Length - indexPath - 1);

								//Works on the destination URL
								url = url.Substring(0, url.LastIndexOf('/'));

								// Sets the URL
								list.RootFolder.Properties["vti_RSSChannelImageUrl"] = url + "/" + fileName;
							}
						}
					}
					catch { } //Safely continue

					// Save changes in the root folder and update the list in the database
					list.RootFolder.Update();
				}

				LogHelper.WriteInfoLog(StringResources.ServiceAddListRssSettingsFinished, new object[] { list.Title });
			}
			catch (Exception ex)
			{
				// A failure before the list is found is logged with the id in place of the title.
				if (list != null)
					LogHelper.WriteInfoLog(StringResources.ServiceAddListRssSettingsException, new object[] { list.Title, siteUrl, ex });
				else
					LogHelper.WriteInfoLog(StringResources.ServiceAddListRssSettingsNullException, new object[] { listId.ToString(), siteUrl, ex });
			}
			finally
			{
				SharePointUtils.DisposeWeb(web);
			}
		}

		/// <summary>
        /// Retrieve the default destination column value after copying the specified source folder to a destination list.
        /// </summary>
        /// <param name="siteUrl">The site absolute URL where the list resides.</param>
        /// <param name="listId">The list identifier.</param>
        /// <param name="folderName">The newly created folders name of the source folder.</param>
        /// <returns>List of the destination column with its new default setting after copying the given folders to
        /// the destination list.</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
		{
			IUtilities ioc = DataUtils.GetIOC<IUtilities>();

			// The edition check runs once per service instance and is cached in these fields.
			if (!this.hasSettings)
			{
				this.isEnabled = ioc.SharepointIsWSSVersion;
				this.hasSettings = true;
			}

			// When isEnabled is set, the server reports a WSS edition and null is returned instead
			// of any defaults.
			if (this.isEnabled)
				return null;

			return ioc.GetListFoldersDefaultValues(siteUrl, listId, folderName);
		}

		/// <summary>
		/// Get the MetaData Defaults for a given list.
		/// </summary>
		/// <param name="siteUrl">The site Url</param>
		/// <param name="listId">The list Id.</param>
		/// <returns>A list of MetaDataDefaults</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
		{
			IUtilities ioc = DataUtils.GetIOC<IUtilities>();

			if (!this.hasSettings)
			{
				this.isEnabled = ioc.SharepointIsWSSVersion;
				this.hasSettings = true;
			}

			// Same cached edition check as GetListFoldersDefaultValues; a WSS edition returns
			// null.
			if (this.isEnabled)
				return null;

			return ioc.GetListMetaDataDefaults(siteUrl, listId);
		}
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void ProvisionDocumentSet(string siteUrl, Guid listGuid, string listItemId)
		{
			return;
		}

		/// <summary>
		/// Returns the text after ", Image" and the next '|' up to the first '&gt;', quotes
		/// removed. Returns null when the field is empty, the marker is absent, or parsing throws.
		/// </summary>
		private static string ParseFieldValue(SPListItem firstListItem)
		{
			try
			{
				string docSetImage = null;
				object fieldValue = (object)firstListItem["HTML_x0020_File_x0020_Type"];
				if (fieldValue == null)
					return null;

				string standardContentValue = fieldValue.ToString();
				string startString = ", Image";
				string endString = ">";
				int indexOfStart = standardContentValue.IndexOf(startString);
				if (indexOfStart != -1)
				{
					int startIndex = indexOfStart + startString.Length;
					docSetImage = standardContentValue.Substring(startIndex);
					// Skips past the first '|' after the ", Image" marker; if there is none,
					// IndexOf gives -1 and the whole remainder is kept.
					docSetImage = docSetImage.Substring(docSetImage.IndexOf('|') + 1);
					// Cuts at the first '>' and strips double quotes; a missing '>' makes
					// Substring throw, which the catch turns into a null result.
					docSetImage = docSetImage.Substring(0, docSetImage.IndexOf(endString)).Replace("\"", "");
				}
				return docSetImage;
			}

			catch (Exception)
			{
				return null;
			}
		}


		/// <summary>
        /// Get the list items with all the information required for the source deployment.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public IEnumerable<DeploymentListItem> GetDeploymentItems(string siteURL, string listId, DeployerOptionsValues options)
		{
			//Set the requested Field name to retrieve from the list items when the setting 
			// option for the original GUIDS not checked.
			string fieldCheckName = string.IsNullOrEmpty(options.OptionTargetFieldToCheckForDuplicates)
				? SPStrings.SPInternalUniqueIdField
				: options.OptionTargetFieldToCheckForDuplicates;

			// Base url used to build the target url of each item.
			string baseUrl = siteURL.Trim('/');
			SPWeb web = null;

			try
			{
				if (string.IsNullOrEmpty(siteURL))
					throw new ArgumentOutOfRangeException(StringResources.UrlParameterNull);

				web = SharePointUtils.OpenWeb(siteURL);
				if (web == null)
					throw new NullReferenceException(string.Format(StringResources.ServiceSiteNotFound, siteURL));

				// CAML Query that retrieves only the lead's Folder Leafs
				SPQuery query = new SPQuery();
				StringBuilder queryBuild = new StringBuilder();
				queryBuild.Append(@"
					<Where>
						<Eq><FieldRef Name='FSObjType' /><Value Type='Lookup'>0</Value></Eq>
					</Where>");
				query.Query = queryBuild.ToString();

				query.ViewAttributes = "Scope=\"RecursiveAll\" IncludeAttachmentUrls=\"FALSE\"";

				SPListItemCollection listItems = web.Lists[new Guid(listId)].GetItems(query);

				List<DeploymentListItem> deploymentItems = new List<DeploymentListItem>();
				foreach (SPListItem listItem in listItems)
				{
					string itemName = string.Empty;
					string targetUrl = string.Empty;
					// Throws when the unique id field is missing, which also ends the whole call
					// with a fault.
					itemName = listItem[SPStrings.SPInternalUniqueIdField].ToString();

					string itemValue = string.Empty;
					try
					{
						targetUrl = baseUrl + "/" + listItem.Url.Substring(0, listItem.Url.LastIndexOf('/')) + "/" + itemName;
						itemValue = listItem[fieldCheckName].ToString();
					}
					catch (Exception) { }

					// If the try above failed, targetUrl is still empty, LastIndexOf returns -1
					// and Substring throws; the outer catch then turns the whole call into a
					// fault.
					string parentUrl = targetUrl.Substring(0, targetUrl.LastIndexOf('/'));
					int itemId = listItem.ID;
					string itemGuid = listItem[StringResolver.GetString(61071)].ToString();
					string sourceUrl = string.Empty;
					string fieldXml = ParseFieldValue(listItem);

					if (fieldXml != null)
					{
						try
						{
							XmlDocument document = new XmlDocument();
							document.XmlResolver = null;
							document.LoadXml(fieldXml);
							XmlNode sourceNode = document.DocumentElement.SelectSingleNode(StringResolver.GetString(61078));
							sourceUrl = sourceNode == null ? "" : sourceNode.InnerText;
						}
						catch (Exception) { }
					}

					deploymentItems.Add(new DeploymentListItem
					{
						SourceUrl = sourceUrl,
						ParentUrl = parentUrl.ToLower(),
						IsLeaf = !string.Equals(listItem.ContentType.Name, "Document Set", StringComparison.OrdinalIgnoreCase),
						ItemId = itemId.ToString(),
						ItemName = itemName,
						ItemValue = itemValue,
						ItemGuid = itemGuid,
						ListId = listId,
						TargetUrl = targetUrl
					});
				}

				return deploymentItems;
			}
			catch (Exception ex)
			{
				// Any failure, including a bad list id or a missing site, is passed on to the
				// caller as a fault.
				LogHelper.WriteInfoLog("GetDeploymentItems({0}, {1}) failed. {2}", siteURL, listId, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointUtils.DisposeWeb(web);
			}
		}

		/// <summary>
		/// Case-insensitive comparer for two strings.
		/// </summary>
		/// <param name="one">The first string.</param>
		/// <param name="two">The second stirng.</param>
		/// <returns>True, if the both strings are equals.</returns>
		private static bool AreEqualIgnoreCase(string one, string two)
		{
			// The comparison ignores case under the invariant culture, so it gives the same result
			// on every server locale.
			CompareInfo comparer = CultureInfo.InvariantCulture.CompareInfo;
			return (comparer.Compare(one, two, CompareOptions.IgnoreCase) == 0);
		}

        /// <summary>
        /// Builds one SPWeb element with the site's title, url, description, language and theme as
        /// attributes.
        /// </summary>
        private static string BuildWebXml(SPWeb web)
        {
            StringBuilder strBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(strBuilder))
            {
                using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                {
                    writer.WriteStartElement("SPWeb");
                    writer.WriteAttributeString("Title", web.Title);
                    writer.WriteAttributeString("Url", web.Url);
                    writer.WriteAttributeString("Description", web.Description);
                    writer.WriteAttributeString("Language", web.Language.ToString());
                    writer.WriteAttributeString("Theme", web.Theme);
                    writer.WriteEndElement();
                    // The XML is only fully written to strBuilder once the writer is closed, so
                    // the builder must not be read before this call.
                    writer.Close();
                }
            }
            return strBuilder.ToString();
        }
    }
}
