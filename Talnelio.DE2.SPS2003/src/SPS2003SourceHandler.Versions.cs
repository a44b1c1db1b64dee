/*
 * Deploys one source item's versions into a SharePoint target, then records the outcome in the
 * deploy report. DeploySourceItemVersions walks the version chain from newest to oldest. It drops
 * versions that fail the modified-date filter from GetVersionsToSkipBasedOnModifiedFilter or the
 * version-count, approval, major/minor and zero-size rules. It creates the target file from the
 * first surviving version and adds each later one to that file, with labels from GetVersionString.
 * CanDeployItem and HandleExistingItem settle, before deployment, whether an item may go to a
 * target and under what name. LogDeployedFile writes a per-file log line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.Common;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.XmlStore;
using Talnelio.Common.License;
using System.Linq;
using System.Security.Permissions;
using HtmlAgilityPack;
using Microsoft.SharePoint.Client;
using System.IO;

using spSchemaTypes = Talnelio.Common.SPS2003Handler.SPSchema.SPSchemaTypes;
using Talnelio.DE2.SPS2003.Helper_classes;
using System.Linq.Expressions;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
	{
        /// <summary>
        /// Returns the version strings of the chain starting at ptr that fail the incremental
        /// modified-date filter. The array is empty unless the versions option is ModifiedDate. The
        /// counter argument only presizes the list.
        /// </summary>
        private static string[] GetVersionsToSkipBasedOnModifiedFilter(InfoItem ptr, DeployItemsOptions options, int minorAsMajorVersionCounter)
        {
            var filterCondition = options.IncrementalDeploymentCondition;
            var param1 = options.IncrementalDeploymentDateTime1;
            var param2 = options.IncrementalDeploymentDateTime2;

            // A date that fails to parse leaves its filter value at DateTime.MinValue, and that
            // value is still passed to the filter check.
            DateTime.TryParse(param1, out DateTime filter1);
            DateTime.TryParse(param2, out DateTime filter2);
            var versionsToSkip = new List<string>(minorAsMajorVersionCounter);

            // Any other versions option applies no date filtering, so no version is skipped.
            if (options.ItemVersionsOption != DeployItemsOptions.ItemVersionsDeployment.ModifiedDate)
            {
                return versionsToSkip.ToArray();
            }

            // Walks backward through PrevVersion until the chain ends, so every older version is
            // tested, not just the one passed in.
            while (ptr != null)
            {
                DateTime itemModifiedDate;

                // XML-backed stores keep the date under a lower-case "modified" key and other
                // stores under "Modified". Convert.ToDateTime turns a missing (null) value into
                // DateTime.MinValue.
                if (InfoStoreUtility.GetInfoStoreGenericType(ptr.InfoStore) == InfoStoreGenericType.Xml)
                {
                    itemModifiedDate = Convert.ToDateTime(ptr.Properties["modified"]);
                }
                else
                {
                    itemModifiedDate = Convert.ToDateTime(ptr.Properties["Modified"]);
                }
                // A version is skipped when the filter rejects its date. Matching is later done by
                // version string, so any version sharing that string is skipped too.
                if (!SPSUtils.FilterItemBasedOnModified(itemModifiedDate, new[] {filter1, filter2}, filterCondition))
                {
                    versionsToSkip.Add(ptr.Version);
                }

                ptr = ptr.PrevVersion;
            }
            return versionsToSkip.ToArray();
        }

        /// <summary>
        /// Deploys the versions of sourceFile into target under targetName, newest first. The first
        /// version that passes every rule creates the file through CreateSPS2003FileCommand, and
        /// each later one is added with SPS2003File.CreateFile. A single report entry follows:
        /// success with notes, or failure with a reason. The method returns true in every path that
        /// does not throw.
        /// </summary>
        private bool DeploySourceItemVersions(DeployItemsOptions options, InfoItem sourceFile, SPS2003Folder target, string targetName)
		{
			InfoItem deployedItem = null;
            

            // Iteration starts at the newest version and moves to older ones through PrevVersion.
            InfoItem version = sourceFile.LastVersion;
            var deployMajorVersionCount = 0;
            var deployMinorVersionCount = 0;
            var deployedMajorVersionCounter = 0;
            var minorAsMajorCounter = 0;
            float majorVersion = 0f;
            float value = 0f;

            if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor)
            {
                // The option holds "major;#minor" counts. Index 1 must exist, otherwise the split
                // throws. A part that does not parse leaves its count at 0.
                var minorandMajorValues = Talnelio.Common.Options.OptionDeployNumMajorAndMinorVersions;
                int.TryParse(minorandMajorValues.Split(new[] { ";#" }, StringSplitOptions.None)[0], out deployMajorVersionCount);
                // A major count of -1 means every major version: the integer part of the newest
                // version plus one, e.g. newest "3.2" gives 3 + 1 = 4.
                if (deployMajorVersionCount == -1)
                {
                    float sourceFileVersion = 0f;
                    float.TryParse(version.Version, out sourceFileVersion);
                    deployMajorVersionCount = (int)sourceFileVersion + 1;
                }
                int.TryParse(minorandMajorValues.Split(new[] { ";#" }, StringSplitOptions.None)[1], out deployMinorVersionCount);
            }
            if (version == null)
				throw new NullReferenceException("version");

			bool anyVersionCreated = false;
            bool zeroSizedFiles = false;
			SPS2003BaseList targetParentList;

			if (target is SPS2003BaseList)
				targetParentList = (SPS2003BaseList)target;
			else
				targetParentList = target.GetParentList();

			int counter = 0;
			// Approval filtering is switched off for items from web page libraries, whatever the
			// option says.
			bool deployOnlyApproved = options.DeployOnlyApprovedVersions;

			// exception: webpart pages are not supported
			if (sourceFile is SPS2003File && ((SPS2003File)sourceFile).GetParentList().BaseType == (int)spSchemaTypes.BaseTypes.WebPageLibrary)
				deployOnlyApproved = false;

			bool sourceItemHasAttachments = false;

			StringBuilder error = new StringBuilder();

            // With the Last option and more versions than requested, only NumVersionsToDeploy
            // count. E.g. 10 versions and 3 requested give 3, while any other option keeps 10.
            // Because of operator precedence, the & combines the two comparisons.
            int versionCountMin = version.CountVersions > options.NumVersionsToDeploy & options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.Last ? options.NumVersionsToDeploy : version.CountVersions;

            var versionsToSkip = GetVersionsToSkipBasedOnModifiedFilter(version, options, versionCountMin);

            // Date-filtered versions are removed from the count. At zero or below, the loop is
            // bypassed and the item is reported as not deployed.
            versionCountMin -= versionsToSkip.Length;
            if (versionCountMin > 0)
			{
                try
                {
                    // Deletes the pending existing target item once, unless its store already
                    // holds a DeleteItemCommand for it. When deletion must precede commit, the
                    // command first gets the item's name, URL, site URL, id and list id. Any
                    // exception here is swallowed and deployment carries on.
                    if (tempExistingItem != null && !tempExistingItem.InfoStore.GetSpecificCommand<DeleteItemCommand>().Any(s => s.GetType() == typeof(DeleteItemCommand) && s.CommitInfoItem == tempExistingItem))
                    {
                        var deleteCommand = new DeleteItemCommand(tempExistingItem);
                        if (tempExistingItem.ExecuteDeleteBeforeCommit)
                        {
                            deleteCommand.DeploymentExecutedDeleteCommand = tempExistingItem.ExecuteDeleteBeforeCommit;
                            deleteCommand.DeploymentItemName = tempExistingItem.Name;
                            deleteCommand.DeploymentItemUrl = tempExistingItem.Url;
                            deleteCommand.DeploymentSiteUrl = (tempExistingItem as SPS2003File).GetParentList().GetParentSite().Url;
                            deleteCommand.DeploymentItemId = (tempExistingItem as SPS2003File).SpsId;
                            deleteCommand.DeploymentItemListID = (tempExistingItem as SPS2003File).ParentListGUID;
                        }
                        deleteCommand.Execute();
                    }
                }
                catch (Exception)
                {
                }
                // Each pass decides whether this version is deployed, then always moves to the
                // previous version, except where a break ends the walk.
                while (version != null)
				{
                    if (versionsToSkip.Contains(version.Version))
                    {
                        version = version.PrevVersion;
                        continue;
                    }
                    
                    bool deployVersion = true;

					// A target list without versioning receives one version only: the latest one,
					// or the latest approved one when only approved versions are deployed.
					if (!target.GetParentList().SupportVersions)
					{
						if (deployOnlyApproved == false && !version.IsLastVersion)
							deployVersion = false;
						else if (deployOnlyApproved && version != version.LastApprovedVersion)
							deployVersion = false;
					}

                    // The Last option stops once counter, the number of versions actually
                    // deployed, reaches the requested count.
                    if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.Last && counter >= options.NumVersionsToDeploy)
                        break;
                    
                    if (deployOnlyApproved)
					{
						if (version.InfoStore.IsApprovedVersion(version) == false)
							deployVersion = false;
					}
                    // Stops once the requested number of major versions is deployed, or at once
                    // when the major count is below 1.
                    if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor && (deployedMajorVersionCounter >= deployMajorVersionCount || deployMajorVersionCount < 1))
                        break;

                    // When the minor quota for the current major is used up (-1 means no limit),
                    // non-major versions are skipped until the next major version, which resets
                    // the quota.
                    if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor && minorAsMajorCounter >= deployMinorVersionCount && deployMinorVersionCount != -1)
                    {
                        float.TryParse(version.Version, out majorVersion);
                        if (deployedMajorVersionCounter >= deployMajorVersionCount || !version.IsMajorVersion)
                        {
                            version = version.PrevVersion;
                            continue;
                        }
                        else if(version.IsMajorVersion)
                        {
                            minorAsMajorCounter = 0;
                        }
                    }

                    // If the whole string does not parse, the first three characters are tried,
                    // e.g. a longer dotted label whose leading "1.2" parses.
                    float.TryParse(version.Version, out value);
                    if (value == 0 && version.Version.Length >= 3)
                        float.TryParse(version.Version.Substring(0, 3), out value);
                    // majorVersion still holds the previously deployed version's value. A change
                    // in integer part starts a new major, so the minor quota restarts.
                    if (((int)majorVersion) != (int)value)
                        minorAsMajorCounter = 0;
                    try
                    {
                        // Zero-byte versions are skipped and flagged for the report. XML items use
                        // their fileSize property if present, else the length of the physical
                        // file. SharePoint files that are not data items use Size.
                        if (version is XmlFile)
                        {
                            if (version.Properties["fileSize"] != null)
                            {
                                long singleFileSize;
                                long.TryParse(version.Properties["fileSize"].ToString(), out singleFileSize);
                                if (singleFileSize == 0)
                                {
                                    deployVersion = false;
                                    zeroSizedFiles = true;
                                    Log.WriteLine(LogLevel.Error, LogName, "Skipped to deploy item '{0}' with version number '{1}' because of zero byte size.", string.IsNullOrEmpty(version.DisplayName) ? version.Name : version.DisplayName, version.Version);
                                }
                            }
                            else
                            {
                                string fileUrl = ((XmlFile)version).PhysicalPath;
                                if (System.IO.File.Exists(fileUrl))
                                {
                                    System.IO.FileInfo fileInfo1 = new System.IO.FileInfo(fileUrl);
                                    if (fileInfo1.Length.Equals(0L))
                                    {
                                        deployVersion = false;
                                        zeroSizedFiles = true;
                                        Log.WriteLine(LogLevel.Error, LogName, "Skipped to deploy item '{0}' with version number '{1}' because of zero byte size.", string.IsNullOrEmpty(version.DisplayName) ? version.Name : version.DisplayName, version.Version);
                                    }
                                }
                            }
                        }
                        else if (version is SPS2003File && ((SPS2003File)version).IsDataItem == false && version.Size == 0)
                        {
                            deployVersion = false;
                            zeroSizedFiles = true;
                            Log.WriteLine(LogLevel.Error, LogName, "Skipped to deploy item '{0}' with version number '{1}' because of zero byte size.", string.IsNullOrEmpty(version.DisplayName) ? version.Name : version.DisplayName, version.Version);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the size check is only logged, so the version is still
                        // deployed unless another rule excluded it.
                        Log.WriteLine(LogLevel.Error, LogName, "Failed to deploy item '{0}' with version number '{1}'.", string.IsNullOrEmpty(version.DisplayName) ? version.Name : version.DisplayName, version.Version, ex);
                    }
                    // A display name of exactly "." is rejected before any creation is tried.
                    if (version.DisplayName == ".")
                    {
                        deployVersion = false;
                        Log.WriteLine(LogLevel.Error, LogName, "Skipped to deploy item '" + version.Name + "' with Display Name . because, Display Name cannot be '.'");
                    }
                    if (deployVersion)
					{
                        
						if (sourceFile.Attachments != null && sourceFile.Attachments.Length > 0)
							sourceItemHasAttachments = true;

						// The first deployable version creates the target file. deployedItem is
						// taken from this command and later drives the report and the event-date
						// checks.
						if (anyVersionCreated == false)
						{
                            CompositeDeploymentOptions subOptions = options[sourceFile.Parent];

                            // Temporary handling is used only for the three incremental migration
                            // modes.
                            bool useTemps = options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigration ||
                                            options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationAddVersion ||
                                            options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationUpdateProperties ;
                            // The version inherits the source item's unique id only when it has
                            // none, and always takes its existing-item id.
                            if (string.IsNullOrEmpty(version.InfoItemUniqueId))
                            {
                                version.InfoItemUniqueId = sourceFile.InfoItemUniqueId;
                            }
                            version.ExistingItemID = sourceFile.ExistingItemID;

							// This first call passes DeployLastMinorAsMajorVersion, so only this
							// version can be rounded up to a whole number. Later versions pass
							// false.
							var createSPS2003FileCommand = new CreateSPS2003FileCommand(target, version, targetName, subOptions, GetVersionString(version.Version, versionCountMin, options.DeployMinorAsMajorVersions, options.DeployLastMinorAsMajorVersion), useTemps);
							createSPS2003FileCommand.Parent = CommandManager.ThreadCommand;
                            createSPS2003FileCommand.Execute();

                            // Marks the new file as replacing an existing item when a pending
                            // existing item was handled above.
                            createSPS2003FileCommand.NewFile.IsExistingItem = tempExistingItem != null;
                            deployedItem = createSPS2003FileCommand.NewFile;
							_deployNonComposites?.UpdateCompositeTargetToDictionaryOfItems(deployedItem, target);
							if (createSPS2003FileCommand.ErrorMessage.Length > 0)
								error.Append(createSPS2003FileCommand.ErrorMessage);

							LogDeployedFile(version, target);

							// Web parts are copied only for pages that carry at least one web part
							// and only when the target store is neither SPO nor O365Directory.
							if (options.DeployWebParts && (_infoStore.InfoStoreType != InfoStoreType.SPO && _infoStore.InfoStoreType != InfoStoreType.O365Directory) && deployedItem != null && version is SPS2003File && ((SPS2003File)version).IsPage && ((SPS2003File)version).TzSPWebPartCollection != null && ((SPS2003File)version).TzSPWebPartCollection.Count > 0 )
							{
								// For a welcome page, web parts are added only if the source
								// parent has no deploy targets. Otherwise the nearest SPS2003Wss
								// ancestor must have none. If the parent is itself an SPS2003Wss,
								// the loop below does not run and nothing is added.
								if (((SPS2003File)version).IsWelcomePage) //welcome page handling is addded here to avoid the unintended overwriting on welcome page 
								{
									InfoItemCollection targets = ((InfoItem)sourceFile.Parent).DeployTargets;
									if (targets == null || targets.Count == 0)
									{
										var addWebPartsCommand = new AddWebPartsCommand(deployedItem, version);
										addWebPartsCommand.Parent = CommandManager.ThreadCommand;
										addWebPartsCommand.Execute();
									}
									else 
									{
										CompositeInfoItem parentSite = sourceFile.Parent;

										// Climbs one parent at a time and tests each ancestor as
										// soon as it is reached. The loop exits after the first
										// SPS2003Wss.
										while (!(parentSite is SPS2003Wss)) 
										{
											parentSite = parentSite.Parent;

											if (parentSite is SPS2003Wss)
											{
												if (parentSite.DeployTargets == null || parentSite.DeployTargets.Count == 0)
												{
													var addWebPartsCommand = new AddWebPartsCommand(deployedItem, version);
													addWebPartsCommand.Parent = CommandManager.ThreadCommand;
													addWebPartsCommand.Execute();
												}
											}								
										}
									}
								}
								else
								{
									var addWebPartsCommand = new AddWebPartsCommand(deployedItem, version);
									addWebPartsCommand.Parent = CommandManager.ThreadCommand;
									addWebPartsCommand.Execute();
								}							
							}
						}
						else
						{
                            // Later versions are added to the file at target URL + separator + a
                            // valid file name built from targetName. A SharePoint source version
                            // without a unique id gets a new GUID after the call.
                            var fileName = InfoStore.GetValidSPSFileName(targetName, SPSUtils.IsSitePage(target, typeof(SPS2003DocumentLibrary)));
							var newItemUrl = target.Url + target.InfoStore.UrlSeparator + fileName;
							SPS2003File.CreateFile(target, newItemUrl, fileName, version, GetVersionString(version.Version, versionCountMin, options.DeployMinorAsMajorVersions, false));
                            if (InfoStoreUtility.GetInfoStoreGenericType(version.InfoStore) == InfoStoreGenericType.SharePoint && string.IsNullOrEmpty(version.InfoItemUniqueId))
                            {
                                version.InfoItemUniqueId = Guid.NewGuid().ToString();
                            }
						}

						anyVersionCreated = true;
						counter++;
                        versionCountMin--;
                        // Records this version as the previous one for the major-change test
                        // above. If the string does not parse, its first character is used.
                        float.TryParse(version.Version, out majorVersion);
                        if (majorVersion == 0)
                            float.TryParse(version.Version.Substring(0, 1), out majorVersion);
                        // The classification uses value parsed earlier in this pass. E.g. "2.0"
                        // gives 2 == 2 and counts as a major, while "2.1" counts toward the minor
                        // quota.
                        if (value == (int)value)
                            deployedMajorVersionCounter++;
                        else
                            minorAsMajorCounter++;
                    }
					version = version.PrevVersion;
				}
			}
			try
			{
				bool fileHasAttachmentsButTargetDoesNotSupportThem = false;
				if (sourceItemHasAttachments && target is SPS2003BaseList && ((SPS2003BaseList)target).SupportAttachments == false)
				{
					fileHasAttachmentsButTargetDoesNotSupportThem = true;
				}

				// Exactly one report entry is added, with the reason chosen in this order:
				// zero-size, modified-date filter, approved-only, specific major/minor, else an
				// empty reason at Warning level.
				if (anyVersionCreated == false)
				{
                    try
                    {
                        bool modificationFilterIsApplied = options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.ModifiedDate;
                        var deployFailReason = "";
                        if (zeroSizedFiles)
                        {
                            deployFailReason = "Item wasn't deployed. Item with 0KB file size was not deployed. Target SharePoint doesn't allow file with 0KB to be uploaded.";
                            AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, deployFailReason);
                        }
                        else if (modificationFilterIsApplied)
                        {
                            deployFailReason = "Item wasn't deployed. Not a single version was valid based on filter made on modification date.";
                            AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Info, deployFailReason);
                        }
                        else if (deployOnlyApproved)
                        {
                            deployFailReason = "Item wasn't deployed. No approved version found";
                            AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Info, deployFailReason);
                        }
                        else if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor)
                        {
                            deployFailReason = "Item wasn't deployed. Item with Major version wasn't found.";
                            AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Info, deployFailReason);
                        }
                        else
                        {
                            AddDeployReportEntry(null, sourceFile, target, false, DeploymentErrorLevel.Warning, deployFailReason);
                        }
                        // Items excluded by the date filter are not listed as failed. Other items
                        // are added as "URL<tab>reason".
                        if (!modificationFilterIsApplied)
                            _failedFiles.Add(sourceFile.SourceItem.Url + "\t" + deployFailReason);
                       error.Append(deployFailReason);
                    }
                    catch (Exception ex)
                    {

                        Log.WriteLine(LogLevel.Error, LogName, "Failed creating Deploy Report entry for item '{0}'", sourceFile.Url, ex);
                    }
                }
				else
				{
					try
					{
						StringBuilder errorMsg = new StringBuilder();
						DeploymentErrorLevel errorLevel = DeploymentErrorLevel.Success;

						// A partial deployment caused by zero-byte versions is reported at Info,
						// with the success sentence included in the text.
						if (counter > 0 && counter != sourceFile.NumVersions && zeroSizedFiles)
						{
							errorLevel = DeploymentErrorLevel.Info;
							errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + "Item was deployed successfully" + "\r\n" + "Some versions with 0KB size of item was not deployed. Target SharePoint doesn't allow file with 0KB to be uploaded.");
						}

						// A single deployed version out of several is noted only when all or more
						// than one version were requested and the target list lacks versioning.
						if (counter == 1 && sourceFile.NumVersions > 1)
						{
							if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.All || options.NumVersionsToDeploy > 1)
							{
								if (target.GetParentList().SupportVersions == false)
								{
									errorLevel = DeploymentErrorLevel.Info;
									errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + "Only one version of item was deployed");
								}
							}
						}

						string sourceItemNameOrDisplayName = string.Empty;
						InfoStoreGenericType genericType = InfoStoreUtility.GetInfoStoreGenericType(sourceFile.InfoStore);
						// The expected name is Name for file system items and non-data XML items,
						// and DisplayName for SharePoint items and XML data items. Composites keep
						// an empty string, so they always show as renamed.
						if (!(sourceFile is CompositeInfoItem))
						{							
							if (genericType == InfoStoreGenericType.FileSystem || (genericType == InfoStoreGenericType.Xml && !sourceFile.IsDataItem))
							{
								sourceItemNameOrDisplayName = sourceFile.Name;
							}
							else if (genericType == InfoStoreGenericType.SharePoint ||
								(genericType == InfoStoreGenericType.Xml && sourceFile.IsDataItem))
							{
								sourceItemNameOrDisplayName = sourceFile.DisplayName;
							}
						}

						// string.Compare is case-sensitive here, so a change in letter case alone
						// is reported as a different name.
						if (0 != string.Compare(sourceItemNameOrDisplayName, deployedItem.DisplayName))
						{
							errorLevel = DeploymentErrorLevel.Info;
							errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + "Item was deployed with a different name");
						}

						if (fileHasAttachmentsButTargetDoesNotSupportThem)
						{
							errorLevel = DeploymentErrorLevel.Info;
							errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + "Item attachments were not deployed: target does not support attachments");
						}
						else if (sourceItemHasAttachments && !Talnelio.Common.Options.OptionAutoTruncateLongFiles)
						{
							// Each attachment title over 128 characters gets its own note, except
							// for O365Directory targets. The success sentence is written once,
							// before the first of them.
							bool isFirstMessage = false;
							foreach (FileDetails att in sourceFile.Attachments)
							{
								if (att.Title.Length > 128 && _infoStore.InfoStoreType != InfoStoreType.O365Directory)
								{
									errorLevel = DeploymentErrorLevel.Info;
									if (!isFirstMessage)
										errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + string.Format("Item was deployed successfully"));
									isFirstMessage = true;
									errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + string.Format("The attachment file name '{0}' exceeds 128 characters", att.Title));
								}
							}
						}
						// Errors collected from the create command are appended last.
						if (error.Length > 0)
						{
							errorLevel = DeploymentErrorLevel.Info;
							errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + error);
						}
						// For items in an Events list, a missing EventDate or EndDate is replaced
						// by a marker value. A warning follows only when the source content type
						// id begins with the six-character prefix checked below.
						if (deployedItem.Parent is SPS2003List && ((SPS2003List)deployedItem.Parent).ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Events)
						{
							DateTime eventStartDate;
							DateTime eventEndDate;
							if (deployedItem.Properties["EventDate"] == null)
								eventStartDate = Utils.DateTimeTodayValueIndication;
							else
								eventStartDate = (DateTime)deployedItem.Properties["EventDate"];
							if (deployedItem.Properties["EndDate"] == null)
								eventEndDate = Utils.DateTimeTodayValueIndication;
							else
								eventEndDate = (DateTime)deployedItem.Properties["EndDate"];
							var e_ID = sourceFile.Properties.GetPropertyValueByDisplayName("Content Type ID");
							// Each later check overwrites errorLevel, so a Warning here replaces
							// an earlier Info.
							if ((eventStartDate == Utils.DateTimeTodayValueIndication || eventEndDate == Utils.DateTimeTodayValueIndication) &&
								(e_ID != null && e_ID.ToString().Length >= 6 && e_ID.ToString().Substring(0, 6).Equals("0x0102")))
							{
								string resultMsg = "";
								if (eventStartDate == Utils.DateTimeTodayValueIndication && eventEndDate == Utils.DateTimeTodayValueIndication)
								{
									resultMsg = "The event item does not have start date and end date or they are not mapped to start date and end date in the target.";
								}
								else if (eventStartDate == Utils.DateTimeTodayValueIndication)
								{
									resultMsg = "The event item does not have a start date or it is not mapped to the start date in the target.";
								}
								else
								{
									resultMsg = "The event item does not have an end date or it is not mapped to the end date in the target.";
								}
								errorLevel = DeploymentErrorLevel.Warning;
								errorMsg.Append(((errorMsg.Length == 0) ? "" : "\r\n") + resultMsg);

							}
						}
						// The plain success sentence is used only when no note lowered the level.
						// Otherwise the joined notes form the message.
						if (errorLevel == DeploymentErrorLevel.Success)
							errorMsg.Append("Item was deployed successfully");
						AddDeployReportEntry(deployedItem, sourceFile, target, true, errorLevel, errorMsg.ToString());
					}
					catch (Exception ex)
					{
						Log.WriteLine(LogLevel.Error, LogName, "Failed creating Deploy Report entry for item '{0}'", sourceFile.Url, ex);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, LogName, "Failed creating Deploy Report entry for item '{0}'", sourceFile.Url, ex);
			}
			// Runs after reporting whether or not any version was created, with the list resolved
			// at the start (the target itself, or its parent list).
			AddContentTypeToList(targetParentList, sourceFile);
			return true;
		}

		/// <summary>
		/// Builds the version label for the target. With all minors as majors, the remaining count
		/// becomes the label, counting down as versions deploy. With last-minor-as-major, a decimal
		/// label is rounded up, e.g. "1.5" becomes "2". A label that does not parse is returned
		/// unchanged.
		/// </summary>
		private string GetVersionString(string version, int versionCounts, bool allMinorToMajor, bool isLastMinorToMajor)
		{
			if (allMinorToMajor)
				return versionCounts.ToString();

			decimal versionDecimal;
			if (isLastMinorToMajor && decimal.TryParse(version, out versionDecimal))
				return Math.Ceiling(versionDecimal).ToString();

			return version;
		}

		/// <summary>
		/// Returns a failure reason string, or null when the item may be deployed. Checks run in
		/// order: already deployed in any version, data item to a document library, name rejected
		/// by the target store, and not checked in (only when that option is set, for SharePoint
		/// files and XML items).
		/// </summary>
		static public string CanDeployItem(InfoItem item, CompositeInfoItem target)
		{
            if (item.HasDeployTargetsForAnyVersion)
            {
                return DeployFailReasonItemAlreadyDeployed;
            }
            if (item.IsDataItem && target is SPS2003BaseList && ((SPS2003BaseList)target).BaseType == (int)spSchemaTypes.BaseTypes.DocumentLibrary)
				return DeployFailReasonNonDocumentItem;
			if (target.InfoStore.IsValidName(typeof(SPS2003File), item.SourceItem.Name) == false)
				return DeployFailReasonBlockedType;

            if (Talnelio.Common.Options.OptionDoNotUploadFilesWithoutCheckIn)
            {
                if ((item is SPS2003File || item is XmlItem))
                {
                    if (!IsItemCheckIn(item))
                    {
                        return DeployFailCheckOutItem;
                    }

                }
            }

			return null;
		}

		/// <summary>
		/// Looks for an item in target that conflicts with the source and applies the existing-item
		/// rule, possibly changing name through the ref parameter. Returns false only when the item
		/// should be skipped.
		/// </summary>
		private bool HandleExistingItem(CompositeInfoItem target, ref string name, bool sourceIsComposite, DeployItemsOptions options, Talnelio.DE2.BusinessLogic.InfoItem sourceItem)
		{
            object sourceItemVal;
            bool nameInLookupTable = false;
            InfoItem existingTarget;
            if (_sourceFieldToCheckForDuplicates == "Name" && _targetFieldToCheckForDuplicates == "Name")
            {
                existingTarget = target[name];
            }
            else
            {
                // When either duplicate field is not Name, the source value comes from the
                // configured property, with the item's Name used when that value is null or an
                // empty string.
                sourceItemVal = sourceItem.Properties[_sourceFieldToCheckForDuplicates];
                if (sourceItemVal == null || (sourceItemVal is string && string.IsNullOrEmpty(sourceItemVal.ToString())))
                {
                    sourceItemVal = sourceItem.Name;
                }
                // Only non-deleted SPS2003Folder children are compared, using the same Name
                // fallback on the target side. The match uses object.Equals, so the types must
                // also match. With no match, the lookup falls back to the name.
                existingTarget = target.Children.OfType<SPS2003Folder>().FirstOrDefault(i =>
                {
                    if (i.IsDeleted) { return false; }
                    object value;
                    if (_targetFieldToCheckForDuplicates == "Name")
                    {
                        value = i.Name;
                    }
                    else
                    {
                        value = i.Properties[_targetFieldToCheckForDuplicates];
                        if (value == null || (value is string && string.IsNullOrEmpty(value.ToString())))
                        {
                            value = i.Name;
                        }
                    }
                    return object.Equals(sourceItemVal, value);
                });
                if (existingTarget == null)
                {
                    existingTarget = target[name];
                }
            }
            MigrationDataHelper nameCollectionObj = null;
            // The name table is keyed by the lower-cased target URL and is consulted only when no
            // existing item was found.
            _lrsDataHelperForCompositeAndNonCompositeCollection.TryGetValue(target.Url.ToLower(), out nameCollectionObj);
            if (existingTarget == null && nameCollectionObj != null)
            {
                nameInLookupTable = nameCollectionObj.CheckForNameMatch(name);
            }
            if (existingTarget != null || nameInLookupTable)
			{
				DeployItemsOptions.ExistingItemsHandling action = options.HandleExisting;

				// composites (sites in fs, partitions in documentum) always add extension to new
				if (sourceIsComposite)
					action = DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew;

				// Overwrite deletes the existing item, or only removes an automatically created
				// list from the store. It then recomputes a legal name, passing the lookup table's
				// names for composite sources when a table exists.
				if (action == DeployItemsOptions.ExistingItemsHandling.Overwrite)
				{
					if (existingTarget is SPS2003BaseList && ((SPS2003BaseList)existingTarget).IsAutomaticallyCreated)
					{
						// cannot remove list, removing it from store
						InfoStore.RemoveItem(existingTarget);
					}
					else if (existingTarget != null)
					{
						new DeleteItemCommand(existingTarget).Execute();
					}

					if (target is SPS2003Folder)
					{
						if(sourceItem is CompositeInfoItem && nameCollectionObj != null)
                        {
							name = _infoStore.GetLegalNameForItem(typeof(SPS2003Folder), target, name, false, nameCollectionObj.GetItemNames());
						}
						else
						name = _infoStore.GetLegalNameForItem(typeof(SPS2003File), target, name, false, null);
					}
					else if (sourceItem is CompositeInfoItem)
					{
						CompositeDeploymentOptions subOptions = options[(CompositeInfoItem)sourceItem];
						name = _infoStore.GetLegalNameForItem(subOptions.TargetType, target, name, false, null);
					}
				}
				else if (action == DeployItemsOptions.ExistingItemsHandling.Skip)
				{
					// Skip tells the caller not to deploy this item.
					return false;
				}
				else if (action == DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew)
				{
					// AddExtensionToNew keeps the existing item and obtains a legal name for the
					// new one. Folder targets are renamed only if the name is still taken or found
					// in the lookup table.
					if (target is SPS2003Folder)
					{
						if (target[name] != null || nameInLookupTable)
						{
							if(sourceItem is CompositeInfoItem && nameCollectionObj != null)
                            {
								name = _infoStore.GetLegalNameForItem(typeof(SPS2003Folder), target, name, true, nameCollectionObj.GetItemNames());
							}
							else
							name = _infoStore.GetLegalNameForItem(typeof(SPS2003File), target, name, true, null);
						}
					}
					else if (sourceItem is CompositeInfoItem)
					{
						CompositeDeploymentOptions subOptions = options[(CompositeInfoItem)sourceItem];
						name = _infoStore.GetLegalNameForItem(subOptions.TargetType, target, name, true, null);
					}
				}
			}
			// No conflict, or a handling mode not listed above, proceeds with name unchanged.
			return true;
		}

		protected void LogDeployedFile(InfoItem item, InfoItem target)
		{
			LogDeployedFile(item, target, true);
		}

		/// <summary>
		/// Writes one log line per deployed file, with a type label taken from the item's store.
		/// XML store types not listed leave the label empty.
		/// </summary>
		protected void LogDeployedFile(InfoItem item, InfoItem target, bool succeeded)
		{
			string itemType = string.Empty;
			// A generic store type other than file system, XML or SharePoint throws.
			switch (InfoStoreUtility.GetInfoStoreGenericType(item.InfoStore))
			{
				case InfoStoreGenericType.FileSystem:
					itemType = "FileSystemFile";
					break;
				case InfoStoreGenericType.Xml:
					switch (item.InfoStore.InfoStoreType)
					{
						case InfoStoreType.Documentum:
							itemType = "DocumentumItem";
							break;
						case InfoStoreType.eRoom:
							itemType = "eRoomItem";
							break;
						case InfoStoreType.Exchange:
							itemType = "ExchangeItem";
							break;
						case InfoStoreType.LiveLink:
							itemType = "LiveLinkItem";
							break;
						case InfoStoreType.LotusNotes:
							itemType = "LotusNotesItem";
							break;
						case InfoStoreType.SPS2001:
							itemType = "SharePoint2001File";
							break;
						case InfoStoreType.DocuShare:
							itemType = "DocuShareItem";
							break;
						case InfoStoreType.HummingbirdDM:
							itemType = "HummingbirdDMItem";
							break;
						case InfoStoreType.UnknownFileSystemType:
							itemType = "Unknown XmlItem";
							break;
					}
					break;
				case InfoStoreGenericType.SharePoint:
					itemType = "SharePoint2003File";
					break;
				default:
					throw new DEUnexpectedException("item");
			}
			// Written at Error level whether the deployment succeeded or failed, with only the
			// prefix word changing.
			Log.WriteLine(LogLevel.Error, this, (succeeded ? "Succeed" : "Failed") + " deploying {0}: {1}\r\nTarget: {2}", itemType, item.Url, target.Url);
		}
	}
}
