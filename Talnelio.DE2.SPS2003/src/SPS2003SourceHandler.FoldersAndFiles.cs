/*
 * Deploys folders and files into an SPS2003 target hierarchy, recording every outcome through
 * AddDeployReportEntry and the shared _failedFiles list. CreateNewFolder first settles a folder
 * name through title, truncation, reserved-name, blocked-extension and "Forms" rules. It then
 * either reuses a matching existing folder, rebuilds one recorded in the migration database, or
 * runs CreateSPS2003FolderCommand and aligns the list's content types with the new folder. The
 * three file deployers share a prelude: blocked-extension check, alternative extension, filter
 * check, fallback name, flat-deploy naming and version settings. DeployFileSystemFile then creates
 * the file itself, while the other two adjust list settings and pass the item to
 * DeploySourceItemVersions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Utilities;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
	{
		/// <summary>
		/// Returns the folder to deploy into, or null when the reserved name has no mapping, when
		/// HandleExistingItem skips the item, or when the create command fails. An existing or
		/// rebuilt folder is returned with IsExistingItem set and no create command run.
		/// </summary>
		private SPS2003Folder CreateNewFolder(CompositeInfoItem composite, SPS2003Folder target, DeployItemsOptions options)
		{

			// Per-composite options; a non-empty Title replaces the display name, and FoundInLRS,
			// FoundInLRSId and NewUrl drive the migration-record shortcut further down.
			CompositeDeploymentOptions deploymentOptions = options[composite];

            // A failure while registering content types on the list is only logged, so folder
            // creation still goes ahead.
            try
            {
				if (target is SPS2003BaseList)
				{
					SetAddContentTypesToListCommand(deploymentOptions, target as SPS2003BaseList, (target as SPS2003BaseList).ContentTypes, target.ChildrenPropertySet, options.Mappings);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogName, "Failed adding contenttype to list '{0}' during folder deployment.", new object[] { target.Url, ex });
			}

			// Kept unchanged so the final report can tell whether the deployed name differs from
			// the source name.
			string originalName = composite.DisplayName;
			string folderName = deploymentOptions.Title;
			if (string.IsNullOrEmpty(folderName))
			{
				folderName = originalName;
			}

			// Truncate filenames beyond MaxFileOrFolderNameLen 
			if (Options.OptionAutoTruncateLongFolders)
            {
				// When IsProblematicOnly is false every name is truncated, not only those whose
				// URL would exceed the maximum length. For example, a short name is still cut down
				// to OptionMaxFileOrFolderNameLength.
				if (SharepointUrlUtility.GetUrlLengthForValidation(target.Url, folderName) > this.InfoStore.GetMaxAllowedUrlLength(true) || !Options.IsProblematicOnly)
				{
					folderName = FileUtil.TruncateFilename(folderName, Options.OptionMaxFileOrFolderNameLength, true);
				}
			}

			// An empty result means no replacement is mapped for a reserved name. That case is
			// reported and added to the failed list below, and no folder is then created.
			folderName = GetValidReserveName(folderName, composite, target);

			if (string.IsNullOrEmpty(folderName))
			{
				Log.WriteLine("Commands", "{0}\t{1}\tItem cannot be deployed Please Set the value for Reserve Names. Go to Options -> Auto Fixes -> Map Reserve Names", new object[] { GetType().Name, composite.SourceItem.Url });
				AddDeployReportEntry(null, composite.SourceItem, target, false, DeploymentErrorLevel.Error, "Item cannot be deployed Please Set the value for Reserve Names. Go to Options -> Auto Fixes -> Map Reserve Names");
				// The failed-files list is locked on itself while this entry is appended.
				lock (_failedFiles)
				{
					_failedFiles.Add(string.Format("Error: {0} was not deployed: Item cannot be deployed Please Set the value for Reserve Names. Go to Options -> Auto Fixes -> Map Reserve Names", composite.SourceItem.Url));
				}
				return null;
			}

			// Sanitizes the name against the blocked extensions held by the root virtual server of
			// the target.
			folderName = InfoStore.GetValidSPSFolderName(folderName, (target.RootItem as SPS2003VirtualServer).BlockedExtensions);

			// Applies only when the target is a list type derived from SPS2003Folder, not a plain
			// folder. A top-level folder named "Forms" in any letter case becomes "Forms_", so it
			// does not clash with the Forms folder SharePoint lists use for their form pages.
			if (target is SPS2003BaseList && target.GetType() != typeof(SPS2003Folder))
			{
				if (string.Compare(folderName, "Forms", true) == 0)
				{
					folderName = "Forms_";
				}
			}

			// A record from the migration data overrides every earlier rule: the raw Title is used
			// without truncation, reserved-name mapping or sanitizing.
			if (deploymentOptions.FoundInLRS == true)
			{
				folderName = deploymentOptions.Title;
			}

			// Reuse loop. The first pass matches children on the configured duplicate-check
			// fields; later passes look up by name only. When both fields are "Name", a found
			// folder is returned only if its name equals the candidate name. Otherwise the loop
			// tries "Docs 1", "Docs 2" and so on for a folder named "Docs", and it ends once no
			// folder is found.
			if (Options.OptionDeployUseExistingContainers)
			{
				string folderNameToUse = folderName;
				int i = 1;

				bool isChildItemsLoadedOnLibCreation = true;
				SPS2003Folder f;

				while (true)
				{
					if (isChildItemsLoadedOnLibCreation)
					{
						object sourceItemVal;
						// With a property other than Name, the source value comes from the
						// composite's properties and falls back to the candidate name when it is
						// null or an empty string.
						if (_sourceFieldToCheckForDuplicates == "Name")
						{
							sourceItemVal = folderNameToUse;
						}
						else
						{
							sourceItemVal = composite.Properties[_sourceFieldToCheckForDuplicates];
							if (sourceItemVal == null || (sourceItemVal is string && string.IsNullOrEmpty(sourceItemVal.ToString())))
							{
								sourceItemVal = folderNameToUse;
							}
						}

						// Deleted children are ignored. Values are compared case-insensitively by
						// their string form, with the target side falling back to the child's name
						// in the same way as the source side.
						f = target.Children.OfType<SPS2003Folder>().FirstOrDefault(child =>
						{
							if (child.IsDeleted)
                            {
								return false;
                            }

							object targetValue;
							if (_targetFieldToCheckForDuplicates == "Name")
							{
								targetValue = child.Name;
							}
							else
							{
								targetValue = child.Properties[_targetFieldToCheckForDuplicates];
								if (targetValue == null || (targetValue is string && string.IsNullOrEmpty(targetValue.ToString())))
								{
									targetValue = child.Name;
								}
							}
							return string.Compare(sourceItemVal.ToString(), targetValue.ToString(), true) == 0;
						});

						if(f == null)
						{
							// With no field match, the name indexer of the target is tried
							// directly.
							f = target[folderNameToUse] as SPS2003Folder;
						}
					}
                    else
                    {
						f = target[folderNameToUse] as SPS2003Folder;
					}

					if (f == null)
					{
						break;
					}

					// The flag is set on any found folder, including one that is then passed over
					// for a numbered name.
					f.IsExistingItem = true;
					if (_sourceFieldToCheckForDuplicates == "Name" && _targetFieldToCheckForDuplicates == "Name")
					{
						if (string.Compare(f.Name, folderNameToUse, true) == 0)
						{
							AddDeployReportEntry(null, composite, target, true, DeploymentErrorLevel.Nothing, "Used existing item");
							return f;
						}
					}
					else
					{
						// With a non-Name duplicate field, the first match is reused whatever its
						// name.
						return f;
					}

					// Suffixes count up from 1 on each pass. Only the first pass uses the
					// field-based match.
					folderNameToUse = string.Format("{0} {1}", folderName, i++);
					isChildItemsLoadedOnLibCreation = false;
				}

				// No existing child matched. A migration record then yields an in-memory folder
				// built from the stored title, URL and id, and no server call is made.
				if (deploymentOptions.FoundInLRS)
				{
					Talnelio.Common.SPS2003Handler.Folder prevFolder = new Talnelio.Common.SPS2003Handler.Folder(deploymentOptions.Title, deploymentOptions.NewUrl, deploymentOptions.FoundInLRSId);
					var preFolder = new SPS2003Folder(target as CompositeInfoItem, prevFolder);
					preFolder.IsExistingItem = true;
					return preFolder;
				}

				// The migration database is consulted only outside delta migration, when it is not
				// ignored, and when ExistsInSPS2003 reports the target as present.
				bool isExists = target.InfoStore.ExistsInSPS2003(target);
				if (!Options.OptionDeployAsDeltaMigration && !Options.OptionIgnoreMigrationDBDuringDeployment && isExists)
				{
					MigrationDataHelper dataHelper = null;

					string targetMappingKey;
					targetMappingKey = (target.Url).ToLower();

					// Helpers are cached per lowercased target URL, so the database is queried at
					// most once per target as long as the fetch succeeds.
					_lrsDataHelperForCompositeAndNonCompositeCollection.TryGetValue(targetMappingKey, out dataHelper);

					if(dataHelper == null)
					{
						try
						{
							Guid sourceListId = target.GetParentList().Guid;

							Log.WriteLine(LogLevel.Message, this, "SPS2003SourceHandle - CreateNewFolder: Fetching data from Migration Database.");

							MigrationDataHelper dataHelperForComposite = new MigrationDataHelper(_deploymentItemFetchingKey, target.Url.ToLower(), sourceListId.ToString(), target.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online, target.InfoStore.NetworkConfiguration._sps2003NetworkConfiguration);
							dataHelperForComposite.FetchTargetURLs();
							_lrsDataHelperForCompositeAndNonCompositeCollection[target.Url.ToLower()] = dataHelperForComposite;
							Log.WriteLine(LogLevel.Message, this, "SPS2003SourceHandle - CreateNewFolder: Successfully collected data from Migration Database.");

							_lrsDataHelperForCompositeAndNonCompositeCollection.TryGetValue(targetMappingKey, out dataHelper);
						}
						catch (Exception fetchEx)
						{
							// On a fetch error dataHelper stays null and the method falls through
							// to normal creation.
							Log.WriteLine(LogLevel.Message, this, "SPS2003SourceHandle - CreateNewFolder: Problem Fetching data from Migration Database.", fetchEx.ToString());
						}
					}

					// A name found in the migration data turns into a folder object carrying the
					// stored target URL, item id and item GUID, and it is marked as existing.
					if (f == null && dataHelper != null && dataHelper.CheckForNameMatch(folderName))
					{
						DeploymentListItem deployedItem = dataHelper.GetItemByName(folderName);
						if (deployedItem != null)
						{
							Talnelio.Common.SPS2003Handler.Folder folder = new Talnelio.Common.SPS2003Handler.Folder(folderName, deployedItem.TargetUrl, deployedItem.ItemId);

							f = new SPS2003Folder(target as CompositeInfoItem, folder);
							f.InfoItemUniqueId = deployedItem.ItemGuid;
							
							f.IsExistingItem = true;
							return f;
						}
					}
				}
			}

			//According to the check box settings
			if (!HandleExistingItem(target, ref folderName, true, options, composite))
			{
				// HandleExistingItem may rename folderName through ref; a false result means the
				// deploy options say to skip the item.
				AddDeployReportEntry(null, composite, target, true, DeploymentErrorLevel.Warning, "Item was skipped according to deploy options - another file with the same name already exist");
				return null;
			}

			CreateSPS2003FolderCommand command = new CreateSPS2003FolderCommand(target, folderName, composite);
			// The create command runs as a child of the thread's current command.
			command.Parent = CommandManager.ThreadCommand;
			command.Execute();
			if (!command.Succeeded)
			{
				AddDeployReportEntry(null, composite, target, false, DeploymentErrorLevel.Error, command.FailureMessage);
				return null;
			}
			// Links the created folder back to the composite it came from.
			command.NewFolder.DeploySource = composite;


			// Log report entry
			if (string.Compare(originalName, folderName) != 0)
			{
				// The comparison is case-sensitive, so a rename such as "Forms" to "Forms_" or a
				// truncation is reported as a warning.
				AddDeployReportEntry(command.NewFolder, composite, target, true, DeploymentErrorLevel.Warning,
									 "Item was deployed with a different name");
			}
			else
			{
				AddDeployReportEntry(command.NewFolder, composite, target, true, DeploymentErrorLevel.Nothing,
									 "Item was deployed successfully");
			}

			// Runs only when the new folder carries a content type other than "Folder" and the
			// target is a list. The list's parent is cast to SPS2003Wss.
			if (command.NewFolder.Properties["ContentType"] != null &&
				!command.NewFolder.Properties["ContentType"].ToString().Equals("Folder")
				&& target is SPS2003BaseList)
			{
				var compositeItemParentList = target as SPS2003BaseList;
				var sourceParent = (SPS2003Wss)target.Parent;
				if (sourceParent.ContentTypes != null &&
					sourceParent.ContentTypes.Count > 0 &&
					compositeItemParentList.ContentTypesId != null &&
					compositeItemParentList.ContentTypesId.Count > 0)
				{
					// If the list has content type ids but no loaded content types, they are
					// rebuilt by matching those ids against the parent web's content types.
					var itemCount = compositeItemParentList.ContentTypes.Count;
					if ((itemCount).Equals(0))
					{
						var contentTypeListTemp = new List<SPS2007ContentType>();
						foreach (var item in compositeItemParentList.ContentTypesId)
						{
							foreach (var contentType in sourceParent.ContentTypes)
							{
								if (contentType.Id.Equals(item))
								{
									contentTypeListTemp.Add(contentType);
								}
							}
						}

						compositeItemParentList.ContentTypes = contentTypeListTemp;
					}
				}
				var contentTypeList = new List<SPS2007ContentType>(0);
				//Add Content Type to list
				var contentIdToNameDictionary = new Dictionary<string, string>();
				string targetMappingCT = command.NewFolder.Properties["ContentType"].ToString();



				// Finds list content types whose name equals the folder's content type, using an
				// exact, case-sensitive comparison.
				List<SPS2007ContentType> contentTypesSourceInstance = compositeItemParentList.ContentTypes.Where(n => n.Name == targetMappingCT).ToList();

				var sourceListContentTypesMap = new Dictionary<string, List<string>>();
				//if mapped content type is not present in the source content type then send parent , else send existing source content type
				if (contentTypesSourceInstance.Count == 0)
				{
					// With no match, the content type is fetched from the parent. A map from its
					// name to its field names is built and passed with it to
					// AddContentTypesToListCommand, which runs as a child of the thread's current
					// command.
					var ct = GetContentTypesFromParentForList(compositeItemParentList, targetMappingCT);
					if (ct != null && !contentTypeList.Contains(ct))
					{
						foreach (var column in ct.Fields)
						{
							if (!(sourceListContentTypesMap.ContainsKey(ct.Name)))
							{
								sourceListContentTypesMap.Add(ct.Name, new List<string>());
							}
							sourceListContentTypesMap[ct.Name].Add(column.Name);
						}
						contentTypeList.Add(ct);
						var addContentTypesToListCommand = new AddContentTypesToListCommand(
						compositeItemParentList, true, contentTypeList, contentIdToNameDictionary, sourceListContentTypesMap, command.NewFolder.InfoStore.InfoStoreType.ToString());
						addContentTypesToListCommand.Parent = CommandManager.ThreadCommand;
						addContentTypesToListCommand.Execute();
					}
				}
				//If content type is Present properly map the columns
				else if (contentTypesSourceInstance.Count == 1)
				{
					// With exactly one match, any folder property is removed if it belongs to
					// another of the list's content types but not to the matched one. For example,
					// a "Status" field defined only on another content type is dropped. With more
					// than one match, nothing changes.
					HashSet<string> fieldsExistingOnSrcInstance = new HashSet<string>();

					HashSet<string> fieldsToAddOnTargetInstance = new HashSet<string>();

					Dictionary<InfoItemProperty, object> sourceProperties = command.NewFolder.Properties;

					foreach (var prop in sourceProperties)
					{
						fieldsToAddOnTargetInstance.Add(prop.Key.Name);
					}
					foreach (var ct in compositeItemParentList.ContentTypes)
					{
						if (ct.Name == contentTypesSourceInstance[0].Name)
						{
							continue;
						}
						foreach (var column in ct.Fields)
						{
							fieldsExistingOnSrcInstance.Add(column.Name);
						}
					}


					foreach (string requiredProp in fieldsToAddOnTargetInstance)
					{
						if (fieldsExistingOnSrcInstance.Contains(requiredProp))
						{
							if (!contentTypesSourceInstance[0].Fields.Any(requiredCTField => requiredCTField.Name == requiredProp))
							{
								// "Modified" is always kept, and the key is looked up by property
								// name.
								if (requiredProp != "Modified")
									command.NewFolder.Properties.Remove(command.NewFolder.Properties.Keys.First(prop => prop.Name == requiredProp));
							}
						}
					}
				}
			}



			return command.NewFolder;
		}

		/// <summary>
		/// Deploys a plain file directly with CreateSPS2003FileCommand and returns true on success.
		/// The blocked-extension check runs on the name before the alternative extension is
		/// appended.
		/// </summary>
		private bool DeployFileSystemFile(InfoItem sourceFile, SPS2003Folder target, DeployItemsOptions options, string targetName)
		{
			SPS2003BaseList parentList = target.GetParentList();

			if (!DeployBlockedExtension(sourceFile, target, targetName))
			{
				return false;
			}
			targetName = AppendAlternativeExtensionToBlockedExtension(target, targetName);

			// Skip over filtered items
			if (sourceFile.IsFiltered)
			{
				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, "File was filtered");
				_failedFiles.Add(string.Format("Warning: {0} was not deployed: File was filtered", sourceFile.Url));

                return false;
            }

			//Zero file size failed to deploy due to target validation
			if (sourceFile.Size == 0)
			{
				// A zero-byte file is rejected before any server call is made.
				string message = "Item with 0KB file size was not deployed. Target SharePoint doesn't allow file with 0KB to be uploaded.";

				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Error, message);
				_failedFiles.Add(string.Format("Warning: {0} was not deployed: File is zero byte", sourceFile.Url));

				return false;
			}

			if (string.IsNullOrEmpty(targetName))
			{
				targetName = sourceFile.Name;
			}

			// Flat deploy set on either the target or its parent replaces any name with one
			// derived from the source URL.
			if (options[target] != null && options[target].FlatDeploy
				|| options[target.Parent] != null && options[target.Parent].FlatDeploy)
			{
				// Flatten directory structure on deployment
				targetName = NormalizeFileName(sourceFile.Url);
			}

            // Change the list on the target to support major/minor versions
            ChangeListToSupportVersionsIfNeeded(parentList, sourceFile, options);

			CreateSPS2003FileCommand cmd = new CreateSPS2003FileCommand(target, sourceFile, targetName);
			cmd.Parent = CommandManager.ThreadCommand;
			cmd.Execute();

			if (cmd.Succeeded == false)
			{
				// Called only on failure here, and before the failure is reported.
				LogDeployedFile(sourceFile, target, cmd.Succeeded);
			}
			if (!cmd.Succeeded)
			{
				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Error, cmd.FailureMessage);
				_failedFiles.Add(string.Format("Error: {0} failed to deploy: {1}", sourceFile.Url, cmd.FailureMessage));
				return false;
			}

			// For example, a renamed file whose command also returned "x" gets Warning with "Item
			// was deployed with a different name\r\nx". With only an error message, the text
			// begins with the line break.
			DeploymentErrorLevel level = DeploymentErrorLevel.Nothing;
			string message2 = "";
			if (string.Compare(sourceFile.DisplayName, cmd.NewFile.DisplayName) != 0)
			{
				level = DeploymentErrorLevel.Warning;
				message2 = "Item was deployed with a different name";
			}
			if (cmd.ErrorMessage.Length > 0)
			{
				level = DeploymentErrorLevel.Warning;
				message2 += "\r\n" + cmd.ErrorMessage;
			}
			if (level == DeploymentErrorLevel.Nothing)
			{
				message2 = "Item was deployed successfully";
			}
			AddDeployReportEntry(cmd.NewFile, sourceFile, target, true, level, message2);
			// A successful file is registered for later security settings and recorded against its
			// composite target.
			AddNewSPS2007ItemsForSecuritySettings(cmd.NewFile);

			_deployNonComposites.UpdateCompositeTargetToDictionaryOfItems(cmd.NewFile, target);
			return true;
		}

		/// <summary>
		/// Checks and prepares an SPS2003 item, adjusts settings on the target list, and then hands
		/// the item to DeploySourceItemVersions, which performs the deployment.
		/// </summary>
		private bool DeploySPS2003Item(SPS2003File sourceFile, SPS2003Folder target, DeployItemsOptions options, string targetName)
		{
			SPS2003BaseList parentList = target.GetParentList();
			if (!DeployBlockedExtension(sourceFile, target, targetName))
			{
				return false;
			}
			targetName = AppendAlternativeExtensionToBlockedExtension(target, targetName);

			// Skip over filtered items
			if (sourceFile.IsFiltered)
			{
				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, "File was filtered");
				_failedFiles.Add(string.Format("Warning: {0} was not deployed: File was filtered", sourceFile.Url));
				return false;
			}

			// Prevent deployment of Workflow Tasks and List Data Items to document libraries
			if (sourceFile.GetParentList() is SPS2003AreaListing && (parentList).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
			{
				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, DeployFailReasonNonDocumentItem);
				_failedFiles.Add(string.Format("Warning: {0} was not deployed: Data items cannot be deployed into libraries", sourceFile.Url));

				return false;
			}
            if (string.IsNullOrEmpty(targetName))
			{
				// The fallback name is sanitized by the target store with the site-page flag and
				// then passed through GetValidName.
				targetName = GetValidName(target.InfoStore.GetValidSPSFileName(sourceFile.DisplayName, SPSUtils.IsSitePage(target, typeof(SPS2003DocumentLibrary))));
			}

			if (options[target] != null && options[target].FlatDeploy
				 || options[target.Parent] != null && options[target.Parent].FlatDeploy)
			{
				// Flatten directory structure on deployment
				targetName = NormalizeFileName(sourceFile.Url);
			}
			// Every final name, flat or not, goes through GetValidSPSFileName once more.
			var isTargetForm = SPSUtils.IsSitePage(target, typeof(SPS2003DocumentLibrary));
			targetName = target.InfoStore.GetValidSPSFileName(targetName, isTargetForm);

			// In discussion boards a name longer than 128 characters is cut to its first 127. A
			// name still ending in a blocked extension gets a space and a random number from 0 to
			// 9999, so "a.exe" could become "a.exe 4821".
			if (parentList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
			{
				if (targetName.Length > 128)
				{
					targetName = targetName.Substring(0, 127);
				}

				foreach (string badExtention in (target.RootItem as SPS2003VirtualServer).BlockedExtensions)
				{
					if (targetName.EndsWith("." + badExtention))
					{
						Random randomGenerator = new Random();
						targetName = targetName + " " + randomGenerator.Next(10000).ToString();
						break;
					}
				}
			}

            // Change the list on the target to support major/minor versions
            ChangeListToSupportVersionsIfNeeded(parentList, sourceFile, options);

			if (options.SupportAttachments)
			{
				// Attachments are enabled only for an SPS2003List target, and only when the source
				// item has an attachment.
				if (sourceFile.HasAttachment && parentList is SPS2003List && !(parentList as SPS2003List).SupportAttachments)
				{
					(parentList as SPS2003List).SupportAttachments = true;
				}
			}
			// Content approval is turned on when some versions are unapproved. Image libraries
			// qualify only when this handler's store is SPS2003 or SPS2007.
			if (options.RequireContentApproval && sourceFile.NumApprovedVersions != sourceFile.NumVersions)
			{
				if ((parentList is SPS2003List) ||
					(parentList is SPS2003DocumentLibrary) ||
					((parentList is SPS2003ImageLibrary) && (this.InfoStore.InfoStoreType == InfoStoreType.SPS2003 || this.InfoStore.InfoStoreType == InfoStoreType.SPS2007)))
				{
					if (!parentList.ContentApproval)
						parentList.ContentApproval = true;
				}
			}
			if (options.AllowMultiResponse)
			{

				if (parentList is SPS2003List)
				{
					// Only survey lists get multiple responses enabled.
					if (parentList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey)
					{
						if (!(parentList as SPS2003List).AllowMultipleResponses)
						{
							(parentList as SPS2003List).AllowMultipleResponses = true;
						}
					}
				}
			}
			// Content types are enabled on the target list when the source list uses them.
			if (sourceFile.GetParentList().SupportContentType && !parentList.SupportContentType)
			{
				parentList.SupportContentType = true;
			}

			// Determine the deployment operation for the item
			return DeploySourceItemVersions(options, sourceFile, target, targetName);
		}

		/// <summary>
		/// Turns on versioning for items with more than one version when the options ask for it.
		/// Under ModifiedDate this happens only if versions or minor versions are not yet enabled.
		/// With DeployOnlyApprovedVersions, more than one approved version is required and minor
		/// versions are never switched on.
		/// </summary>
		private void ChangeListToSupportVersionsIfNeeded(SPS2003BaseList targetParentList, InfoItem sourceFile, DeployItemsOptions options)
		{
			// Change the list on the target to support major/minor versions
			if (options.ChangeListsToSupportMajorVersions && sourceFile.NumVersions > 1)
			{
				if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.Last
					|| options.NumVersionsToDeploy > 1
					|| options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor
					|| (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.ModifiedDate
						&& (!targetParentList.SupportVersions || !targetParentList.EnableMinorVersion)))
				{
					if (options.DeployOnlyApprovedVersions)
					{
						if (sourceFile.NumApprovedVersions > 1)
						{
							targetParentList.SupportVersions = true;
						}
					}
					else
					{
						targetParentList.SupportVersions = true;

						// VersionNumber field with minor has to be supported in order to deploy all versions. 
						if (SourceItemHasAnyMinorVersions(sourceFile) && options.ChangeListsToSupportMinorVersions)
						{
							targetParentList.EnableMinorVersion = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Like DeploySPS2003Item, but data items are blocked from libraries as an error, and the
		/// name gets no final sanitizing pass. Content approval and content type support on the
		/// list are left unchanged here.
		/// </summary>
		private bool DeployXmlItem(InfoItem sourceFile, SPS2003Folder target, DeployItemsOptions options, string targetName)
		{
            SPS2003BaseList parentList = target.GetParentList();
			if (!DeployBlockedExtension(sourceFile, target, targetName))
			{
				return false;
			}
			targetName = AppendAlternativeExtensionToBlockedExtension(target, targetName);

			// Skip over filtered items
			if (sourceFile.IsFiltered)
			{
				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, "File was filtered");
				_failedFiles.Add(string.Format("Warning: {0} was not deployed: File was filtered", sourceFile.Url));
				return false;
			}

			// Prevent deployment of Workflow Tasks and List Data Items to document libraries
			if (sourceFile.IsDataItem && (parentList).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
			{
				AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Error, DeployFailReasonNonDocumentItem);
				_failedFiles.Add(string.Format("Warning: {0} was not deployed: Data items cannot be deployed into libraries", sourceFile.Url));
				return false;
			}

			if (string.IsNullOrEmpty(targetName))
			{
				targetName = GetValidName(InfoStore.GetValidSPSFileName(sourceFile.DisplayName, SPSUtils.IsSitePage(target, typeof(SPS2003DocumentLibrary))));
			}

			if (options[target] != null && options[target].FlatDeploy
				 || options[target.Parent] != null && options[target.Parent].FlatDeploy)
			{
				// Flatten directory structure on deployment
				targetName = NormalizeFileName(sourceFile.Url);
			}

            // Change the list on the target to support major/minor versions
            ChangeListToSupportVersionsIfNeeded(parentList, sourceFile, options);

			// Support attachments requires to set parent list with appropriate settings.
			if (options.SupportAttachments)
			{
				// Attachments are enabled when the item has at least one. Otherwise, for an
				// SPS2003 source, a generic Links list gets them enabled regardless of the item.
				if (sourceFile.Attachments != null && sourceFile.Attachments.Length > 0
					&& parentList is SPS2003List && !(parentList as SPS2003List).SupportAttachments)
				{
					// check if list supports attachments
					(parentList as SPS2003List).SupportAttachments = true;
				}
				else if (sourceFile.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
				{
					if(parentList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList &&
					   parentList.ServerTemplate == (int)SPListTemplateType.Links && !parentList.SupportAttachments)
					{
						parentList.SupportAttachments = true;
					}
				}
			}

			if (options.AllowMultiResponse)
			{
				if (parentList is SPS2003List)
				{
					if (parentList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey)
					{
						if (!(parentList as SPS2003List).AllowMultipleResponses)
						{
							(parentList as SPS2003List).AllowMultipleResponses = true;
						}
					}
				}
			}

			// Determine the deployment operation for the item
			return DeploySourceItemVersions(options, sourceFile, target, targetName);
		}

		/// <summary>
		/// Returns false after reporting when the option is on and the name ends with any blocked
		/// extension, ignoring case. For example, "exe" blocks "setup.EXE". When
		/// OptionIsTargetOnPremiseAsOnline is set, the extension is matched without a leading dot.
		/// With the option off, the result is always true.
		/// </summary>
		private bool DeployBlockedExtension(InfoItem sourceFile, SPS2003Folder target, string targetName)
		{
			if (Options.OptionDoNotDeployBlockedExtension)
			{
				foreach (string extension in (target.RootItem as SPS2003VirtualServer).BlockedExtensions)
				{
					if (targetName.EndsWith((Options.OptionIsTargetOnPremiseAsOnline ? extension : "." + extension), StringComparison.InvariantCultureIgnoreCase))
					{
						AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, "Item ends with a blocked extension. Cannot be deployed.");
						_failedFiles.Add(string.Format("Warning: {0} was not deployed: Item ends with a blocked extension {1}. Cannot be deployed.", sourceFile.Name, extension));
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// If the name of the file to deployed contain blocked extension as its file extension then implement deployment of such file by Appending
		/// required extension.
		/// </summary>
		internal static string AppendAlternativeExtensionToBlockedExtension(InfoItem target, string name)
		{
			// Uses the blocked-extension list of the item's root virtual server.
			return SPSUtils.AppendAlternativeExtensionToBlockedExtension((target.RootItem as SPS2003VirtualServer).BlockedExtensions, name);
		}

		/// <summary>
		/// Checks if the migrated version failed to indicate if item has any minor versions. Most folders don't have versions, and therefore
		/// will fail the check. For these folders - we should still try assuming they do have minor versions.
		/// </summary>
		private static bool SourceItemHasAnyMinorVersions(InfoItem sourceItem)
		{
			// A version counts as major when its second part after splitting on
			// StringSplits.Period is "0", or when it has a single part. A null or empty version
			// leaves the flag false and so counts as minor. For example, "2.0" and "3" are major,
			// while "2.1" and "" are minor. An item with no versions returns false.
			bool hasMinorVersion = false;
			foreach (InfoItem versionedSourceItem in sourceItem.Versions)
			{
				bool isMajorVersion = false;
				if (!string.IsNullOrEmpty(versionedSourceItem.Version))
				{
					string[] versionParts = versionedSourceItem.Version.Split(StringSplits.Period);
					if (versionParts.Length >= 2)
					{
						isMajorVersion = versionParts[1] == "0";
					}
					else
					{
						isMajorVersion = true;
					}
				}

				if (!isMajorVersion)
				{
					hasMinorVersion = true;
					break;
				}
			}

			return hasMinorVersion;
		}
	}
}
