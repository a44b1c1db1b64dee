/*
 * Exposes WCF operations that read and change SharePoint data: the version history of a list item,
 * a site group's name, description and owner, localized resource strings for each farm language,
 * URL existence, item deletion, a dump of a web's property bag, and a property-bag subkey
 * replacement run on a helper thread. Most operations open an SPWeb through
 * SharePointHelper.OpenWeb into a local that starts as null, and pass it to
 * SharePointHelper.DisposeWebAndSite in a finally block, so the web is handed back even when a
 * step throws. Failures reach the caller as FaultException<ExceptionDetail> carrying the original
 * message, with the exception written to LogHelper first in most methods. DeleteListItemById calls
 * UrlExists repeatedly to find a free file name before moving a welcome page.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.ServiceModel;
	using System.Collections.Generic;
	using System.Collections;
    using CalneNia;
	using System.IO;
    using System.Globalization;
	using Talnelio.Common;
	using Talnelio.Common.Net3;
	using Microsoft.SharePoint;
    using Talnelio.Common.Threading;
    
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Public methods
        /// <summary>
        /// Returns one ItemMetadata for the current version first, then one for each non-current
        /// version. The input checks sit inside the outer try, so an ArgumentException for a
        /// missing URL, list ID or item ID reaches the caller as a fault like any other error.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest)
        {
            SPListItem sPListItem;
			// Starts as null so that the finally block receives null when the method fails before
			// OpenWeb returns.
			Microsoft.SharePoint.SPWeb sPWeb = null;

			try
			{
				string webUrl = itemRequest.WebUrl;
				Guid listId = itemRequest.ListId;
				int itemId = itemRequest.ItemId;

				// Bad input handling
				if (String.IsNullOrEmpty(webUrl))
					throw new ArgumentException($"192.c :GetItemVersions - Missing web URL!");
				// An empty Guid counts as a missing list ID, and any item ID of zero or below is
				// rejected.
				if (listId.Equals(Guid.Empty))
					throw new ArgumentException($"192.d :GetItemVersions - Missing list ID!");
				if (itemId <= 0)
					throw new ArgumentException($"192.e: GetItemVersions - Missing item ID!");

				LogHelper.LogInfo("1930 :GetItemVersions - fetching details for item {0} in list {1} in web {2}...", itemId, listId, webUrl);

				sPWeb = SharePointHelper.OpenWeb(webUrl);
				// The list is looked up through the web's Lists indexer by its Guid, then the item
				// is fetched by ID through GetItemElevated.
				sPListItem = SharePointHelper.GetItemElevated(sPWeb.Lists[listId], itemId);

				if (sPListItem == null)
					throw new DeployerException($"196.10 :GetItemVersions - Failed obtaining file info : SPListItem is null!");

				// Stays null unless the item has a file and more than one version. The lookup
				// further down only runs under the same File != null check, inside the same Count
				// > 1 branch that fills it.
				Dictionary<string, SPFileVersion> versionMap = null;

				// The capacity is only an initial size: the current version is added on its own
				// and the loop below skips the current entry of Versions.
				ItemVersionsResponse response = new ItemVersionsResponse
				{
					ItemVersionsMetadata = new List<ItemMetadata>(sPListItem.Versions.Count +1)
				};
				// Items without a file, such as plain list rows, report size 0 and an empty
				// check-in comment.
				bool bFile = (sPListItem.File != null);
				// Get CURRENT version
				var urlToCurrrentVersion = sPListItem.Web.Site.MakeFullUrl((sPListItem[Microsoft.SharePoint.SPBuiltInFieldId.FileRef]).ToString());

				// The label comes from the _UIVersionString field, for example "3.0" for the third
				// major version.
				var currMetaData = new ItemMetadata(sPListItem.ID, urlToCurrrentVersion,
													sPListItem["_UIVersionString"] as string,
													bFile ? sPListItem.File.Length : 0)
				{
					ModerationStatus = SharePointHelper.GetModerationStatus(sPListItem),
					CheckInComment = bFile ? sPListItem.File.CheckInComment : string.Empty,
					Properties = SharePointHelper.GetItemFieldValues(sPListItem)
				};
				// The current entry is added before the inner try, so the response still holds at
				// least this entry if version enumeration fails.
				response.ItemVersionsMetadata.Add(currMetaData);

				// Additional verion handling, in case of multiple versions...
				try
				{
					// With a single version only the current one exists, and it has already been
					// added.
					if (sPListItem.Versions.Count > 1)
					{
						var sPListItemVersionCollection = sPListItem.Versions;

						LogHelper.LogInfo("396 :GetItemVersions - found list item versions: {0}", sPListItemVersionCollection.Count);

						if (sPListItem.File != null)
						{
							// Add additional information for this item
							versionMap = new Dictionary<string, SPFileVersion>();
							// The file's versions are indexed by VersionLabel so that each
							// list-item version can find its file version. A duplicate label makes
							// Add throw, which the inner catch logs, and no further versions are
							// added.
							foreach (SPFileVersion fileVersion in sPListItem.File.Versions)
							{
								versionMap.Add(fileVersion.VersionLabel, fileVersion);
							}
						}

						// Format version response
						foreach (SPListItemVersion listItemVersion in sPListItemVersionCollection)
						{
							// bypass CURRENT version always keeps the HIGHEST version number...
							if (!listItemVersion.IsCurrentVersion)
							{
								// Normalize field caps
								var props = SharePointHelper.GetVersionFieldValues(listItemVersion);
								// Each field name is overwritten with its "_Name" companion value
								// only when both keys exist, for example Author takes the value
								// under Author_Name. No key is ever added.
								if (props.ContainsKey("ID"))
								{
									if (props.TryGetValue("ID_Name", out var value))
										props["ID"] = value;
								}
								if (props.ContainsKey("Modified"))
								{
									if (props.TryGetValue("Modified_Name", out var value))
										props["Modified"] = value;
								}
								if (props.ContainsKey("Created"))
								{
									if (props.TryGetValue("Created_Name", out var value))
										props["Created"] = value;
								}
								if (props.ContainsKey("Author"))
								{
									if (props.TryGetValue("Author_Name", out var value))
										props["Author"] = value;
								}

								// A default URL built from the version's FileRef. It is replaced
								// below when a matching file version is found.
								var url = sPListItem.Web.Site.MakeFullUrl((listItemVersion[Microsoft.SharePoint.SPBuiltInFieldId.FileRef]).ToString());
								long fileSize = 0;
								// Size 0 and an empty comment stay in place when the item has no
								// file, when the label is not in versionMap, or when reading the
								// file version throws.
								string checkInComment = string.Empty;

								if (sPListItem.File != null)
								{
									try
									{
										// Find file version by version lable
										if (!versionMap.TryGetValue(listItemVersion.VersionLabel, out SPFileVersion fileVersion))
										{
											LogHelper.LogInfo("1964 :GetItemVersions - Failed obtaining file version number '{0}': {1}", listItemVersion.VersionLabel, new DeployerException("version not found!"));
										}
										else
										{
											fileSize = fileVersion.Size;
											// Any trailing slash is trimmed from the web URL so
											// that exactly one slash joins it to the file
											// version's relative Url.
											url = sPListItem.Web.Url.TrimEnd(StringSplits.Slash) + "/" + fileVersion.Url;

											checkInComment = fileVersion.CheckInComment;
											// Only keys already present in props are overwritten
											// with the file version's comment and size.
											if (props.ContainsKey("CheckinComment"))
											{
												props["CheckinComment"] = checkInComment;
											}
											if (props.ContainsKey("File_x0020_Size"))
											{
												props["File_x0020_Size"] = fileSize;
											}
											if (props.ContainsKey("File_x0020_Size_x0020_For_x0020_Ran"))
											{
												props["File_x0020_Size_x0020_For_x0020_Ran"] = fileSize;
											}
										}
									}
									catch (Exception ex)
									{
										// This catch covers one version only, so the loop moves on
										// to the next version with the defaults.
										LogHelper.LogInfo("1978 :Failed to get size using sPWeb.GetFileVersion('{0}'). {1}", listItemVersion.VersionLabel, ex);
									}
								}
								var itemMetadata = new ItemMetadata(sPListItem.ID, url, listItemVersion.VersionLabel, fileSize)
								{
									ModerationStatus = SharePointHelper.GetModerationStatusVersion(listItemVersion),
									CheckInComment = checkInComment,
									Properties = props
								};
								response.ItemVersionsMetadata.Add(itemMetadata);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Logs any failure while enumerating versions and returns the entries
					// collected so far, rather than failing the whole call.
					LogHelper.LogInfo("1987 :GetVersions :Failed to get version number {0}! {1}", sPListItem.Url, ex);
				}
				return response;
			}
			catch (Exception exp)
			{
				// Wraps every error, including the input checks, so the service returns a typed
				// fault.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exp), exp.Message);
			}
			finally
			{
				// Runs on success and on failure.
				SharePointHelper.DisposeWebAndSite(sPWeb);
			}
        }

        /// <summary>
        ///  Update group name, it's description and owner...
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="groupId"></param>
        /// <param name="newName"></param>
        /// <param name="newDescription"></param>
        /// <param name="newOwnerId"></param>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void UpdateGroupData(string siteUrl, int groupId, string newName, string newDescription, int newOwnerId)
        {
            // Renames the group, sets a description with HTML tags stripped, tries to assign a new
            // owner, and saves. It then writes the unstripped description to the Notes field of
            // the user info list item with the same ID.
            Microsoft.SharePoint.SPGroupCollection groups = null;
            Microsoft.SharePoint.SPUserCollection users = null;
            Microsoft.SharePoint.SPGroup sPGroup = null;
            Microsoft.SharePoint.SPWeb sPWeb = null;
            try
            {
                LogHelper.LogInfo("22.e :UpdateGroupData - updating group meta data...SiteID:'{0}', GrpID:'{1}' ", siteUrl, groupId);
                sPWeb = SharePointHelper.OpenWeb(siteUrl);
                groups = sPWeb.SiteGroups;
                sPGroup = groups.GetByID(groupId);
                users = sPWeb.AllUsers;

                // A null group from GetByID is turned into a DeployerException, which the catch
                // below wraps as a fault.
                if (sPGroup == null)
                    throw new DeployerException("_No group with an id: '{0}' in site collection : '{0}'", groupId);
                LogHelper.LogInfo("22.63 - HERE U ARE TALNELIO!! '{0}' ", sPGroup.Name);

                // The name and stripped description are only saved by the sPGroup.Update call
                // further down.
                sPGroup.Name = newName;
                //supports rich text from wysiwyg editor!!! need to clean the description field
                sPGroup.Description = TextUtils.StripHtmlTags(newDescription);

                SPMember member = null;

                // The owner is first looked up among all users of the site. The site groups are
                // tried only when that lookup throws, so a null user result does not lead to the
                // group lookup.
                try
                {
                    member = users.GetByID(newOwnerId);
                    if (member != null)
                    {
                        LogHelper.LogInfo("_group owner {0} found in site users", newOwnerId); ;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        member = groups.GetByID(newOwnerId);
                        if (member != null)
                        {
                            LogHelper.LogInfo("_group owner {0} found in site groups", newOwnerId);
                        }
                    }
                    catch (Exception)
                    {
                        //  attempt to find user and group failed nothing to do...ignoring...
                    }
                }
                // With no user or group found, the group keeps its existing owner.
                if (member == null)
                {
                    LogHelper.LogInfo("_group owner not found in users or group ! Default admin is system!! keeping group.owner ? ! ");
                }
                else
                {
                    sPGroup.Owner = member;
                }
                // One Update call commits the name, description and owner together.
                sPGroup.Update();
                
                // The group ID is used as the item ID in the site user info list. If no item is
                // found the method only logs, and the group changes made above still stand.
                var sl = SharePointHelper.GetItemElevated(sPWeb.SiteUserInfoList, groupId);
                if (sl == null)
                {
                    LogHelper.LogInfo("_could not find group in user info list");
                }
                else
                {
                    // The raw newDescription, not the HTML-stripped text, is written here.
                    sl[Microsoft.SharePoint.SPBuiltInFieldId.Notes] = newDescription; //this goes to the "About Me", but we need description in the group..
                    sl.Update();
                }

                
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("__failed to changed group {0} ID and OWNER {1}  ", groupId, ex);
				// On a SharePoint exception the ID and name of every site group are logged to help
				// check the requested ID. The error is then rethrown as a fault in every case.
				if (ex is SPException)
				{
	                if (null != sPWeb)
	                {
	                    LogHelper.LogInfo("#### Groups in site: {0} ", siteUrl);
	                    foreach (Microsoft.SharePoint.SPGroup group in sPWeb.SiteGroups)
	                    {
	                        LogHelper.LogInfo("#     Group ID:'{0}' Group Name:'{1}' ", group.ID, group.Name);
	                    }

	                }
				}
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message); 
            }finally
            {
				SharePointHelper.DisposeWebAndSite(sPWeb);
            }
        }

        /// <summary>
        /// Builds a table of localized strings: every key in languageKeys is resolved for every
        /// language returned by GetLanguages.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public SPStringResource GetStringResources()
        {
			// The trailing numbers give each key's position in the array. SPStringResource is
			// sized from the number of languages and this array's length.
			string[] languageKeys = new string[] 
			{
				Talnelio.Resources.BadgeId,										// 0
				Talnelio.Resources.FormattingWizard,								// 1
				Talnelio.Resources.FormattingWizard_ColorSelectButton,			// 2
				Talnelio.Resources.FormattingWizard_ColorClassScope_Header,		// 3
				Talnelio.Resources.FormattingWizard_ColorClassScope_Range,		// 4
				Talnelio.Resources.FormattingWizard_Alert,						// 5
				Talnelio.Resources.FormattingWizard_ColorSelectPrefix,			// 6
				Talnelio.Resources.FormattingWizard_ColorSelectSuffix,			// 7
				Talnelio.Resources.FormattingWizard_HorizLineSelectPrefix,		// 8
				Talnelio.Resources.FormattingWizard_HorizLineSelectSuffix,		// 9
				Talnelio.Resources.MD_FieldsWithFixedTypes_Resource,				// 10
				Talnelio.Resources.O2KShimUrlPattern,							// 11
				Talnelio.Resources.CannotUnpublishError_UnavailableParent,		// 12
				Talnelio.Resources.O2KPageBreadcrumbUrlPattern,					// 13
				Talnelio.Resources.WorkflowDataNotAvailable_Caption,				// 14
				Talnelio.Resources.O2KShimCaption								// 15
			};

			try
            {
	            LogHelper.LogInfo("828.b :GetStringResources - reading string resources and languages in farm...");
                var languages = GetLanguages();


                // For example, 2 languages and these 16 keys give 32 Add calls, each storing the
                // key, its localized text and the language LCID.
                SPStringResource spStringResource = new SPStringResource(languages.Count, languageKeys.Length);
                foreach (TSPLanguage spLanguage in languages)
                {
                    int i = 0;
                    string key = null;
                    // GetCultureInfo throws for an LCID it does not know, and the catch turns that
                    // into a fault.
                    CultureInfo cultureInfo = CultureInfo.GetCultureInfo(spLanguage.LCID);
                    for (i = 0; i < languageKeys.Length; i++)
                    {
                        key = languageKeys[i];
                        // Each lookup passes the culture built from the language's LCID to
                        // SPResource.GetString.
                        spStringResource.Add(key, Microsoft.SharePoint.SPResource.GetString(cultureInfo, key), spLanguage.LCID);
                    }
                }

                return spStringResource;


            }
            catch (Exception exp)
            {
                LogHelper.LogInfo("__GetStringResources - failed reading resources {0}", exp);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exp), exp.Message);
            }
        }

        /// <summary>
        /// Never throws: it returns true only when GetObject finds something at the URL, and false
        /// on a null or empty URL, on FileNotFoundException, or on any other error.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool UrlExists(string url)
        {
            Microsoft.SharePoint.SPWeb sPWeb = null;
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    LogHelper.LogInfo("__UrlExists - Missing item url!");
                    // This exception is caught by the general catch below, so the caller sees
                    // false rather than an error.
                    throw new System.ArgumentNullException("url");
                }
                sPWeb = SharePointHelper.OpenWeb(url);
                if (sPWeb.GetObject(url) != null)
                    return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                LogHelper.LogInfo("_URL was not found :'{0}'", url);
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("_error occured in URL exists {0} {1}", url ?? "NULL!", ex);
                return false;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(sPWeb);
            }

            // Reached when GetObject returned null.
            return false;

        }
		/// <summary>
        /// A method that deleted the item id.
        /// </summary>
        /// <param name="webUrl">The url of the current web.</param>
        /// <param name="listId">The id of the list.</param>
        /// <param name="itemId">The id of an item.</param>
        /// <param name="isWelcomePage">Indicates if the item is a welkome page.</param>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void DeleteListItemById(string webUrl, Guid listId, int itemId, bool isWelcomePage)
        {
            // Deletes the item, except for a welcome page. A welcome page is renamed instead and
            // stays the root folder's welcome page. Known "already gone" SharePoint errors, and
            // argument errors raised after the list was found, end the call without a fault.
            SPListItem sPListItem;
            SPList sPList = null;
            Microsoft.SharePoint.SPWeb sPWeb = null;
            try
            {
                LogHelper.LogWithLevel(LogLevel.Debug, "DeleteListItemById:start - id:'{0}', lid:'{1}' w:'{2}'", itemId, listId, webUrl ?? "NULL!");
                if (string.IsNullOrEmpty(webUrl))
                    throw new System.ArgumentNullException("No item URl");
                sPWeb = SharePointHelper.OpenWeb(webUrl);
                // sPList stays null if opening the web or finding the list fails, and the catch
                // blocks use that to choose a message without item details.
                sPList = sPWeb.Lists[listId];
                sPListItem = SharePointHelper.GetItemElevated(sPList, itemId);
                // A checked-out file has its checkout undone before the move or delete. A failure
                // to undo is ignored.
                if (sPListItem.File != null)
                {
                    //if it is checked out here and now do undo - bacground migration - ref US 330
                    if (!(sPListItem.File.CheckOutStatus == SPFile.SPCheckOutStatus.None))
                    {
                        try
                        {
                            sPListItem.File.UndoCheckOut();
                        }
                        catch { }
                    }
                }
                // The page counts as a welcome page if the caller says so, or if the root folder's
                // WelcomePage matches the item URL in a case-insensitive compare.
                if (isWelcomePage || (sPWeb.RootFolder != null && String.Compare(sPWeb.RootFolder.WelcomePage, sPListItem.Url, true) == 0))
                {
                    var spFile = sPWeb.GetFile(sPListItem.Url);
                    var tmpFilePath = sPWeb.Url + "/" + sPListItem.Url;
                    // Everything from the first ".aspx" onward is cut off, for example web URL +
                    // "/Pages/Home.aspx" becomes web URL + "/Pages/Home". This IndexOf is
                    // case-sensitive, and without a match the whole path is kept.
                    int signPos = tmpFilePath.IndexOf(".aspx");
                    if (signPos != -1)
                    {
                        tmpFilePath = tmpFilePath.Substring(0, signPos);
                    }
                    int counter = 1;

                    // The counter is post-incremented, so the first candidate ends in
                    // "_Default_1.aspx", then "_Default_2.aspx", and so on.
                    var newPath = tmpFilePath + "_Default_" + counter++ + ".aspx";
                    // Each UrlExists call opens and disposes its own web, and any error there
                    // counts as "free", which ends the search.
                    while (UrlExists(newPath))
                    {
                        newPath = tmpFilePath + "_Default_" + counter++ + ".aspx";
                    }
                    LogHelper.LogWithLevel(LogLevel.Debug, "MoveTo:'{0}' - '{1}?", tmpFilePath, newPath);
                    spFile.MoveTo(newPath);

                    Microsoft.SharePoint.SPFolder folder = sPWeb.RootFolder;
                    // The root folder's welcome page is set to the moved file's Url, so the site
                    // keeps its welcome page.
                    folder.WelcomePage = spFile.Url;
                    folder.Update();
                }
                else
                {
                    sPListItem.Delete();
                }
            }
            catch (Microsoft.SharePoint.SPException spExp)
            {
                // Without a resolved list the message can only name the list ID and the web.
                if (null == sPList)
                {
                    var msg = string.Format("_Cant delete item in list:'{0}' in web:'{1}' - '{2}'", listId, webUrl, spExp.Message);
                    LogHelper.LogInfo(msg, spExp);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(spExp), msg);
                }
                // Names the list by its root folder's server-relative URL when there is one,
                // otherwise by its ID.
                var message = string.Format("_Cant delete item:'{0}' in list:'{1}' - because of '{2}'", itemId, sPList.RootFolder != null ? sPList.RootFolder.ServerRelativeUrl : listId.ToString(), spExp.Message);
                LogHelper.LogInfo(message, spExp);
                // Messages starting with "Item does not exist" or "File not found", in any letter
                // case, are taken to mean nothing is left to delete, and the method returns
                // normally.
                if (spExp.Message.StartsWith("Item does not exist", true, CultureInfo.InvariantCulture) || spExp.Message.StartsWith("File not found", true, CultureInfo.InvariantCulture))
                {
                    LogHelper.LogInfo("_item could not be deleted, ignoring - '{0}' {1}", spExp.Message, spExp);
                    return;
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(spExp), message);
            }
            catch (Exception exp)
            {
                // An ArgumentNullException from the URL check also ends up here, because sPList is
                // still null at that point.
                if (null == sPList)
                {
                    var msg = string.Format("_Cant delete item in list:'{0}' in web:'{1}' - '{2}'", listId, webUrl, exp.Message);
                    LogHelper.LogInfo(msg, exp);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exp), msg);
                }
                // An ArgumentException raised after the list was found is logged and swallowed so
                // the caller continues.
                if (exp is System.ArgumentException)
                {

                    LogHelper.LogInfo("___document library failed to migrate - because of migration issue or because of weird wiki page?  directing to continue");
                    return;
                }
                var message = string.Format("_Cant delete item:'{0}' in list:'{1}' - because of '{2}'", itemId, sPList.RootFolder != null ? sPList.RootFolder.ServerRelativeUrl : listId.ToString(), exp.Message);
                LogHelper.LogInfo(message, exp);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exp), message);

            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(sPWeb);

            }
        }

        /// <summary>
        /// Logs the number of entries in the web's property bag, then each key and value, then an
        /// end marker. Failures are logged and rethrown as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void DumpPropertyBagToLog(string webUrl)
        {
            Microsoft.SharePoint.SPWeb sPWeb = null;
            try
            {
                sPWeb = SharePointHelper.OpenWeb(webUrl);
                LogHelper.LogInfo("_dumping web '{0}' properties: {1} ", webUrl, sPWeb.Properties.Count);

                foreach (System.Collections.DictionaryEntry propery in sPWeb.Properties)
                {
                    LogHelper.LogInfo("__ '{0}'-'{1}'", propery.Key, propery.Value);
                }
                LogHelper.LogInfo("_END of - '{0}' properties dump", webUrl);
                
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo("_dumping of web '{0}' failed with an error {1}! ", webUrl, exp);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exp), exp.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(sPWeb);
            }

        }
		
        /// <summary>
        /// Runs SaveSourceXmlGeneratorByUrl with the five arguments on a ThreadHelper. Start,
        /// WaitForThread and ThrowException are called in that order, so anything ThrowException
        /// raises comes only after the wait has returned. Any exception is logged with the key and
        /// web, then wrapped as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void ReplaceSubkeyInWebPropertyBag(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, SourceXmlGenerator value)
        {
            try
            {
                var threadHelper = new ThreadHelper(new SubkeyReplacementDelegate(SaveSourceXmlGeneratorByUrl), 
                    webUrl, keyToRemove, keyToAdd, subKey, value);
                threadHelper.Start();
                threadHelper.WaitForThread();
                threadHelper.ThrowException();
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo("_replacing of key '{0}' in web property bag failed! - web '{1}' error \t'{2}'", keyToRemove, webUrl, exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }
		#endregion
    }
}
