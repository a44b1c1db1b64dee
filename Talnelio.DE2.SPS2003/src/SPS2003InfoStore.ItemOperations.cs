/*
 * Item-level operations for the SharePoint 2003 store: whether items can be renamed, removed or
 * copied, whether names are valid, how items are removed or reset after a commit, how existence in
 * SharePoint is judged, how property types are mapped, and how changes are pushed back out. Most
 * decisions read the store's state flags (IsReady, IsReading, IsRefreshing, IsCommitting,
 * IsLoading and others), so the same call can give a different answer depending on what the store
 * is doing. Changes on a target store are not applied here directly; each event handler builds a
 * command object and executes it at once. Property-set changes reach lists by walking every root
 * in _roots and descending through sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Represents the SPS 2003 file system.
	/// </summary>
	public partial class SPS2003InfoStore : InfoStore
	{
		#region Commit

		/// <summary>
		/// Indicates if this item or the new url of this item (if any) exists in the source.
		/// </summary>
		/// <param name="allItemOptions"></param>
		/// <param name="itemOption"></param>
		/// <param name="url"></param>
		/// <returns></returns>
		public bool IsSameOrEquivalentUrlExist(DeployItemsOptions allItemOptions, CompositeDeploymentOptions itemOption, string url)
		{
			// Null options, a parent without options, or no matching sibling all leave the result
			// false.
			bool result = false;
			if (allItemOptions != null && itemOption != null)
			{
				// Only siblings of the item, found through its parent's options, are compared;
				// items elsewhere in the tree never collide.
				CompositeDeploymentOptions compositeParentSourceOptions = allItemOptions[itemOption.Item.Parent];
				if (compositeParentSourceOptions != null)
				{
					foreach (InfoItem child in compositeParentSourceOptions.Item)
					{
						// The item's own options are skipped, so an item never matches its own
						// url.
						if (child is CompositeInfoItem && child != itemOption.Item)
						{
							CompositeDeploymentOptions childDeploymentOptions = allItemOptions[(CompositeInfoItem)child];
							// Siblings that have no target type, or are set not to deploy, cannot
							// take up a url and are ignored.
							if (childDeploymentOptions != null && childDeploymentOptions.TargetType != null && childDeploymentOptions.TargetType != typeof(IDoNotDeployOption))
							{
								// An exact match of the sibling's new url with the candidate url
								// counts first.
								if (childDeploymentOptions.NewUrl == url)
								{
									result = true;
									break;
								}
								// For two lists, only the last url segment is compared, so lists
								// under different paths still collide. For example "/a/Docs" and
								// "/b/Docs" both yield "Docs" and the method returns true.
								if (childDeploymentOptions.TargetType.BaseType == typeof(SPS2003BaseList) && 
                                    itemOption.TargetType.BaseType == typeof(SPS2003BaseList))
								{
									// When the url holds no separator, LastIndexOf returns -1 and
									// the +1 makes Substring keep the whole string.
									string childNewName = childDeploymentOptions.NewUrl.Substring(childDeploymentOptions.NewUrl.LastIndexOf(UrlSeparator) + 1);
									string itemNewName  = url.Substring(url.LastIndexOf(UrlSeparator) + 1);
									if (childNewName == itemNewName)
									{
										result = true;
										break;
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		#endregion //Commit

		#region Miscellaneous

		/// <summary>
		///  Indicates if the specified item can be renamed in the store, and retrieves an appropriate text, if it cannot be renamed.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		protected override bool CanRenameItem(InfoItem item, out string reason)
		{
			// The base store's checks run first; its reason is passed through unchanged when it
			// refuses.
			if (!base.CanRenameItem(item, out reason))
			{
				return false;
			}

			// Renaming is refused while the store is busy, whatever the item type.
			if (!IsReady)
			{
				reason = "Cannot rename item at this time";
				return false;
			}

			// Only files look up their parent list; for every other type this stays null and the
			// file clause below is skipped.
			SPS2003BaseList parentSourceList = (item is SPS2003File) ? ((SPS2003File)item).GetParentList() : null;

			// Because && binds tighter than ||, this accepts areas, folders that are neither area
			// listings nor list templates, files whose parent list is not an area listing, and Wss
			// items; everything else is refused.
			if (item is SPS2003Area || (((item is SPS2003Folder) && !(item is SPS2003AreaListing) && !(item is SPS2003ListTemplate)) || (item is SPS2003File) && !(parentSourceList is SPS2003AreaListing)
				|| item is SPS2003Wss ))
			{
				// A null reason signals success to callers.
				reason = null;
				return true;
			}

			reason = "Cannot rename item";
			return false;
		}

		/// <summary>
		/// Indicates if the specified item can be renamed to the specified name in this store, and retrieves an appropriate text, if it cannot be renamed.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="newName"></param>
		/// <param name="reason"></param>
		/// <returns></returns>
		public override bool CanRenameItem(InfoItem item, string newName, out string reason)
		{
			// Unlike the item-only overload, this one does not restrict by item type; the name
			// itself is judged by the base store.
			if (!base.CanRenameItem(item, newName, out reason))
			{
				return false;
			}

			if (!IsReady)
			{
				reason = "Cannot rename item at this time";
				return false;
			}

			// Reaching here means both the base store and the readiness check accepted the new
			// name.
			reason = null;
			return true;
		}

		/// <summary>
		/// Checks if the specified items can be removed from ths store.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public override bool CanRemoveItems(InfoItemCollection items)
		{
            // Removal is refused outright unless the store is ready, reading or deploying.
            if (!IsReady && !IsReading && !IsDeploying)
            {
                return false;
            }

			// During a refresh every requested removal is allowed, skipping the type checks below.
			if (IsRefreshing)
			{
				return true;
			}

			// A single blocked item refuses the whole batch: the home area, virtual servers, and,
			// except while reading, list templates and lists whose CanListBeDeleted is false.
			if (items.AsParallel().Any(item =>
			{
				if (item is SPS2003HomeArea ||
					item is SPS2003VirtualServer ||
					((item is SPS2003ListTemplate) && !(IsReading)) ||
					((item is SPS2003BaseList) && !((SPS2003BaseList)item).CanListBeDeleted && !(IsReading)))
					return true;
				else
					return false;
			}))
			{
				return false;
			}

			// Finally every item must pass RemovableItems; if even one is dropped, the counts
			// differ and removal is refused.
			InfoItemCollection itemsCapableOfBeingRemoved = RemovableItems(items);
			return (itemsCapableOfBeingRemoved != null && itemsCapableOfBeingRemoved.Count == items.Count);
		}

		internal static void RemoveDeletedItemAfterCommit(InfoItem item)
		{
			// The public entry treats the given item as the root, so only it is detached from its
			// parent.
			RemoveDeletedItemAfterCommit(item, true);
		}

		private static void RemoveDeletedItemAfterCommit(InfoItem item, bool rootItem)
		{
			if (item is CompositeInfoItem)
			{
				// Children are walked from a copied list, so changes to the child collection
				// during the walk do not disturb the enumeration.
				foreach (InfoItem child in new List<InfoItem>(((CompositeInfoItem)item).Children))
				{
					// Descendants are reset but not detached; they leave the tree together with
					// the root.
					RemoveDeletedItemAfterCommit(child, false);
				}
			}

			// Every version loses its SharePoint identity: files and folders clear SpsId, lists
			// and sites reset Guid to empty. Lists are tested before folders, so an item matching
			// both gets its Guid reset.
			foreach (InfoItem version in item.Versions)
			{
				if (version is SPS2003File)
				{
					((SPS2003File)version).SpsId = null;
				}
				else if (version is SPS2003BaseList)
				{
					((SPS2003BaseList)version).Guid = Guid.Empty;
				}
				else if (version is SPS2003Folder)
				{
					((SPS2003Folder)version).SpsId = null;
				}
				else if (version is SPS2003Site)
				{
					((SPS2003Site)version).Guid = Guid.Empty;
				}
			}

			// The parent is checked first so an already detached root is not removed a second
			// time.
			if (rootItem && item.Parent.Children.Contains(item))
			{
				RemoveItemFromComposite(item.Parent, item);
			}
		}

		protected override void ConcreteRemoveItem(InfoItem item)
		{
			// No list of handled items is passed along from this overload.
			ConcreteRemoveItem(item, null);
		}

		protected override void ConcreteRemoveItem(InfoItem item, List<InfoItem> handledItems)
		{
			// Items already marked deleted are left untouched, so repeated calls have no effect.
			if (item.IsDeleted)
			{
				return;
			}
			if (item is CompositeInfoItem)
			{
				// Composites announce their removal before any branch runs, including the one that
				// only marks them deleted.
				RaiseCompositeItemRemoved(this, new InfoItemModifiedEventArgs(item, string.Empty));
			}

			// An item that is not a deploy copy and already exists in SharePoint is kept in the
			// tree and only marked deleted; the branch falls through to detaching only while the
			// store is both reading and refreshing.
			if (item.DeploySource == null && ExistsInSPS2003(item))
			{
				if (!IsReading || !IsRefreshing)
				{
					MarkItemAsDeleted(item);
					return;
				}
			}

			// Items still listed under their parent are detached, and the commands built for their
			// whole hierarchy are handed to RemoveCommandExecuted.
			if (item.Parent.Children.Contains(item))
			{
				RemoveItemFromComposite(item.Parent, item);
				var result = GetItemHierarchyCommands(item);
				RemoveCommandExecuted(result);
				return;
			}
			// An item no longer under its parent only raises the removal event for the "Children"
			// property.
			RaiseItemRemoved(this, new InfoItemModifiedEventArgs(item, "Children"));
		}

		// Provide the default way to check if item exist in Sharepoint 2003
		public override bool ItemExists(InfoItem item)
		{
			// Existence is decided from identifiers held on the item, without querying the server.
			return ExistsInSPS2003(item);
		}

		public bool ExistsInSPS2003(InfoItem item)
		{
			return ExistsInSPS2003(item, false);
		}

		private bool ExistsInSPS2003(InfoItem item, bool checkDescendants)
		{
			bool rtn;
			// Virtual servers and sites count as existing when their Guid is not empty, which is
			// the value RemoveDeletedItemAfterCommit resets for sites.
			if (item is SPS2003VirtualServer)
			{
				rtn = ((SPS2003VirtualServer)item).Guid != Guid.Empty;
			}
			else if (item is SPS2003Site)
			{
				rtn = ((SPS2003Site)item).Guid != Guid.Empty;
			}
			else if (item is SPS2003BaseList)
			{
				rtn = ((SPS2003BaseList)item).IsInSps;
			}
			else if (item is SPS2003Folder)
			{
				rtn = ((SPS2003Folder)item).IsInSps;
			}
			else if (item is SPS2003File)
			{
				rtn = ((SPS2003File)item).IsInSps;
			}
			else
			{
				// Any other item type is unexpected for this store and throws rather than
				// returning false.
				throw new DEUnexpectedException("item");
			}

			if (rtn || !checkDescendants || !(item is CompositeInfoItem))
			{
				return rtn;
			}

            return (((CompositeInfoItem) item).Children.AsParallel().Any(c => ExistsInSPS2003(c, true)));
		}

		#endregion //Miscellaneous

		#region Properties

		protected override void ConcreteRemoveProperty(PropertyItem property)
		{
			// The lookup list is removed by the SharePoint,
			// Thus there is no need to save it as metadata to the
			// SharePoint and delete it through the list object.
			property.InfoItemPropertySet.Remove(property.InfoItemProperty);
			// Without a list for this property set, nothing is sent to SharePoint and the removal
			// stays local.
			SPS2003BaseList list = GetListUsingPropertySet(property.InfoItemPropertySet, true);
			// don't do this for internal property set on which there is no list. Not all the lists are represented by a metadata
			if(list != null)
				new RemovePropertyCommand(property, list).Execute();
		}

		// Always returns the standard types that are valid in sps
		private PropertyType GetValidSpsType(PropertyType propertyType)
		{
			switch (propertyType)
			{
				// The two user-defined types are sent to SharePoint as Text and Note respectively;
				// all other types pass through unchanged.
				case PropertyType.UserDefined1:  return PropertyType.Text;
				case PropertyType.UserDefined2:  return PropertyType.Note;
				default:                         return propertyType;
			}
		}

		public override PropertyType GetBestMatchPropertyType(InfoItemCollection sourceItems, InfoItemProperty property, out int maxTextLength)
		{
			// Ignore types that are supported by SPS
			if (property.PropertyType == PropertyType.DateTime ||
				property.PropertyType == PropertyType.Boolean ||
				property.PropertyType == PropertyType.Boolean ||
				property.PropertyType == PropertyType.Options)
			{
				// Date, boolean, true/false and option columns keep their own type with no text
				// length limit.
				maxTextLength = -1;
				return property.PropertyType;
			}
			else if (property.PropertyType == PropertyType.Undefined ||
					 property.PropertyType == PropertyType.FloatingPoint)
			{
				// Undefined and floating-point properties are stored as text limited to 256
				// characters.
				maxTextLength = 256;
				return PropertyType.Text;
			}

			// Handle unsupported types
			else if (!(property.PropertyType == PropertyType.Text ||
				property.PropertyType == PropertyType.UserDefined1 ||
				property.PropertyType == PropertyType.UserDefined2) || sourceItems == null)
			{
				// Any type other than Text, UserDefined1 and UserDefined2, or a call without
				// source items, is resolved by the base store, which also sets the length.
				return base.GetBestMatchPropertyType(sourceItems, property, out maxTextLength);
			}

			// Check if property can be mapped to a standard type and handle default value if necessary
			if (property.PropertyType == PropertyType.Text ||
				property.PropertyType == PropertyType.UserDefined1 ||
				property.PropertyType == PropertyType.UserDefined2 ||
                property.PropertyType == PropertyType.Note)
			{
				// UserDefined1 becomes Text with a 256-character limit; UserDefined2 becomes Note
				// with no limit (-1).
				PropertyType spsType = GetValidSpsType(property.PropertyType);
				if (property.PropertyType == PropertyType.Text ||
					property.PropertyType == PropertyType.UserDefined1)
				{
					maxTextLength = 256;
				}
				else
				{
					maxTextLength = -1;
				}
				return spsType;
			}

			// Analyze Data
			maxTextLength = -1;
			int type = 0;

			Queue<CompositeInfoItem> childrenQueue = new Queue<CompositeInfoItem>();
			do
			{
				foreach (InfoItem itm in (List<InfoItem>)sourceItems)
				{
					if(itm.IsBroken || itm.IsDeleted)
						continue;

                    if (itm is CompositeInfoItem)
                        childrenQueue.Enqueue((CompositeInfoItem) itm);

					var val = itm.Properties[property];

					if (val == null)
						continue;

					int valLen = val.ToString().Length; // In DB we store strings by length, so we can't have a string which is actual length is 8, but the database length is 10 or something

					// Search for max length
					if (valLen > maxTextLength)
						maxTextLength = valLen;

					// Search for type
					int currType;
					if (valLen < 256)
						currType = 1;
					else
						currType = 2;
					if (currType > type)
						type = currType;

					if (type == 2)
						break;
				}
				if (type == 2) break;
				var currentQueue = childrenQueue.Count > 0 ? childrenQueue.Dequeue() : null;
				sourceItems = currentQueue == null ? null : currentQueue.Children;
			} while (sourceItems != null);
			PropertyType spsPropertyType;


			switch (type)
			{
				case 0:
					spsPropertyType = GetValidSpsType(property.PropertyType);
					break;
				case 1:
					spsPropertyType = PropertyType.Text;
					break;
				case 2:
					spsPropertyType = PropertyType.Note;
					break;
				default:
					throw new DEUnexpectedException("propertyType");
			}
			return spsPropertyType;
		}

		/// <summary>
		/// Indicates whether the specified version of the specified item is approved.
		/// </summary>
		/// <param name="item">The item whose version is to be checked.</param>
		/// <returns></returns>
		public override bool IsApprovedVersion(InfoItem item)
		{
			try
			{
				// Moderation status is approved
				object moderationStatus = item.Properties["_ModerationStatus"];
				// An item with no moderation status is not treated as approved.
				if (moderationStatus != null)
				{
					string moderationStatusString = moderationStatus.ToString();
					int moderationStatusInt;
					// A plain number is compared directly with 0.
					if (int.TryParse(moderationStatusString, out moderationStatusInt))
					{
						return moderationStatusInt == 0; // 0 means approved
					}
					else
					{
						// In some strange cases, it came formatted like '0;0'. Solve this here.
						int semicolonIndex = moderationStatusString.LastIndexOf(';');
						// Only the part before the last semicolon is parsed: "0;0" gives "0" and
						// is approved, while "2;0" gives "2" and is not.
						if (semicolonIndex != -1)
						{
							moderationStatusString = moderationStatusString.Substring(0, semicolonIndex);
						}
						else
						{
							// A non-numeric value without any semicolon is not approved.
							return false;
						}
						if (int.TryParse(moderationStatusString, out moderationStatusInt))
						{
							return moderationStatusInt == 0; // 0 means approved
						}
						else
						{
							return false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception while reading or parsing is logged as a warning and the method
				// returns false.
				Log.WriteLine(LogLevel.Warning, this, "Failed checking if version is approved for item '{0}'", item != null ? item.Url : "items is null", ex);
			}
			return false;
		}

		protected override bool IsValidName(InfoItem item, string newName, out string reason)
		{
			reason = null;

            //DE3671
			if (!(item is SPS2003Site) && !(item is SPS2003BaseList))
            {
				// Sites, lists and non-document files skip the folder and base-store checks and go
				// straight to the length and duplicate checks below.
				if (!(item is SPS2003File) || ((SPS2003File) item).IsDocument)
                {
					if (item is SPS2003Folder)
					{
						// The maximum length depends on the folder type and its parent, and is
						// only used for folders nested inside other folders.
						int maxNameLen = GetMaxNameLen(item.GetType(), item.Parent);
						SPS2003Folder sameNameFolder = null;

						if (item.Parent != null)
						    sameNameFolder = item.Parent[newName] as SPS2003Folder;

						// A sibling folder with the new name blocks the rename unless it is this
						// same item or shares its LastVersion.
						if (sameNameFolder != null && sameNameFolder != item && sameNameFolder.LastVersion != item.LastVersion)
							reason = "A folder with the same name already exists. Specify a different folder name.";
						else if ((item.Parent is SPS2003Folder) && newName.Length > maxNameLen && (Options.OptionAutoTruncateLongFolders))
							reason = string.Format("The folder name exceeds {0} characters. Folder name length is set to be {0} characters on Deployer Options. Specify a shorter folder name.", maxNameLen);

						// A folder-specific reason returns at once, before the base store can
						// replace it.
						if (!string.IsNullOrEmpty(reason))
							return false;
					}

					// Now that the input is valid we get any other reason.
					if (!base.IsValidName(item, newName, out reason))
						return false;
				}
			}

            //DE2618
            if ( Utils.TypeIsOrDerivedFrom(item.GetType(), typeof(SPS2003Folder))
                 || item is SPS2003Site
                 || (item is SPS2003File && !((SPS2003File)item).IsDocument))
            {
                // The 255-character limit applies only to items already in SharePoint, so names of
                // items not yet deployed are not limited here.
                if (((SPS2003InfoStore) item.InfoStore).ExistsInSPS2003(item) && newName.Length > 255)
                {
                    reason = "Name of item exceeds 255 characters";
                    return false;
                }
            }

            // Lists compare against sibling list titles, leaving out list templates; areas compare
            // against sibling area titles.
            if (item is SPS2003BaseList)
			{
				if (item.Parent.Children.OfType<SPS2003BaseList>().Any(i => i.Title == newName && !(i is SPS2003ListTemplate)))
				{
					reason = "Duplicate list name";
					return false;
				}
			}
			else if (item is SPS2003Area)
			{
				if (item.Parent.Children.OfType<SPS2003Area>().Any(i => i.Title == newName))
				{
					reason = "Duplicate area name";
					return false;
				}
			}
			return true;
		}

		public override bool IsValidName(Type itemType, string newName)
		{
			// Checking by type alone accepts every name.
			return true;
		}

		#endregion //Properties

		#region Copy

		protected override bool CanCopyItem(InfoItem item)
		{
			// Only items from a source store can be copied, and virtual servers are excluded even
			// there.
			return base.CanCopyItem(item) && item.InfoStore.Location == InfoStoreLocation.Source && !(item is SPS2003VirtualServer);
		}

		public override void ConcreteLinkItemsToTarget(InfoItemCollection source, InfoItem target)
		{
			// Only the first source item is inspected; linking a property set onto a list starts
			// the column-set wizard, and any other pairing throws.
			if (source[0] is PropertySetItem && target is SPS2003BaseList)
			{
				// The visual manager is disposed as soon as the wizard command has run.
				using (var visualManager = CreateVisualManager())
				{
					new StartAssignColumnSetToListWizardCommand(visualManager, ((PropertySetItem)source[0]).BaseInfoItemPropertySet,
						(SPS2003BaseList)target).Execute();
				}
			}
			else
			{
				throw new DEUnexpectedDbOperationException();
			}
		}

		public override void ConcreteCopyItemsToTarget(InfoItemCollection source, InfoItem target)
		{
			if (!(target is CompositeInfoItem))
			{
				// Only composites can receive copies, since deployed items become their children.
				throw new ArgumentException("target");
			}

			// The copy runs as a deploy of the whole source collection into the target.
			new StartDeployToSPSCommand(source, (CompositeInfoItem)target).Execute();
		}

		#endregion //Copy

        #region Events

        public void ModifyAllDoclibsPropertySet(InfoItemPropertySet propertySet, List<InfoItemProperty> missingProperties)
        {
            // Every root in _roots is walked, so all lists using the set anywhere in the store
            // receive the properties.
            foreach (CompositeInfoItem composite in _roots)
            {
                UpdatePropertySetOfAllDoclibsInUse(composite, missingProperties, propertySet);
            }
        }

		public override void UpdatePropertySetInAllComposites(InfoItemPropertySet propertySet, List<InfoItemProperty> newProperties)
		{
			// Same walk as ModifyAllDoclibsPropertySet, called here with the newly added
			// properties.
			foreach (CompositeInfoItem composite in _roots)
			{
				UpdatePropertySetOfAllDoclibsInUse(composite, newProperties, propertySet);
			}
		}

		private static void UpdatePropertySetOfAllDoclibsInUse(CompositeInfoItem composite, List<InfoItemProperty> infoItemProperties, InfoItemPropertySet propertySet)
        {
            foreach (InfoItem childItem in composite)
            {
                // Files and broken items are skipped; only lists and sites are examined.
                if (childItem is SPS2003File || childItem.IsBroken)
                {
                    continue;
                }

                if (childItem is SPS2003BaseList && !childItem.IsDeleted)
                {
                    // Only lists whose children use this very property set are changed.
                    if (((SPS2003BaseList)childItem).ChildrenPropertySet == propertySet)
                    {
                        // The properties are split in two: external lookups go to
                        // CreateLookupPropertyCommand, everything else, including internal
                        // lookups, goes to ModifySPS2003PropertySetCommand. For example a text
                        // column, an external lookup and an internal lookup give two properties to
                        // modify and one to create.
                        List<InfoItemProperty> lookupPropertiesToAdd = infoItemProperties.FindAll(property => property.IsLookupProperty && !property.IsInternalLookupProperty);
                        List<InfoItemProperty> propertiesToAdd = infoItemProperties.FindAll(property => (!property.IsLookupProperty || property.IsInternalLookupProperty));
                        if (propertiesToAdd.Count > 0)
                        {
                            new ModifySPS2003PropertySetCommand((SPS2003BaseList)childItem, propertiesToAdd, false).Execute();
                        }
                        if (lookupPropertiesToAdd.Count > 0)
                        {
                            new CreateLookupPropertyCommand((SPS2003BaseList)childItem, lookupPropertiesToAdd).Execute();
                        }
                    }
                }
                // Recursion descends only into sites, so lists inside a list are not visited.
                if (childItem is SPS2003Site)
                {
                    UpdatePropertySetOfAllDoclibsInUse((CompositeInfoItem)childItem, infoItemProperties, propertySet);
                }
            }
        }

        protected override void OnItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            base.OnItemModified(sender, e);

            // While the store itself is changing items, their modifications are not pushed back
            // out.
            if (IsCommitting || IsReading || IsRefreshing || IsLoading || IsDisconnecting || IsSaving)
                return;

            bool raiseEvent = true;

            // A change to only the name, url or open-command url suppresses the file update below;
            // the list, site and folder branches do not read this flag.
            if (e.ModifiedProperties != null && e.ModifiedProperties.Count == 1)
            {
                if (e.ModifiedProperties[0] == InfoItemProperty.NamePropertyName ||
                    e.ModifiedProperties[0] == InfoItemProperty.UrlPropertyName ||
                    e.ModifiedProperties[0] == InfoItemProperty.UrlForOpenCommandPropertyName)
                    raiseEvent = false;
            }

            #region Files
            //Undo check-out in Source is not reflected in Target after repeated Update
            if (sender is SPS2003File && (Location == InfoStoreLocation.Target) && raiseEvent)
            {
                SPS2003File file = (SPS2003File)sender;
                // Only files already identified in SharePoint, with an SpsId that is neither null
                // nor "0", are updated.
                if ((file.SpsId != null && file.SpsId != "0") && !IsCommitting && !IsLoading && !IsReading)
                {
                    // A change limited to "Parent" or "propertySet" alone does not trigger a file
                    // update.
                    if (e.ModifiedProperties == null || e.ModifiedProperties.Count != 1 || ((e.ModifiedProperties[0] != "Parent" && e.ModifiedProperties[0] != "propertySet")))
                    {
                        if (((InfoItem)sender).RaiseUrlModifyCommand)
                        {
                            new UpdateSPS2003FilePropertiesCommand(file).Execute();
                        }
                    }
                }
            }
            #endregion //Files

            #region Lists
            // The site and folder branches are else-branches of this one, so a list that changes
            // nothing here never reaches them.
            if (sender is SPS2003BaseList && Location == InfoStoreLocation.Target && !((SPS2003BaseList)sender).IsBroken && !((SPS2003BaseList)sender).Initializing)
            {
                bool modified = false;

                SPS2003BaseList list = (SPS2003BaseList)sender;
                // Lists created automatically are updated even before they exist in SharePoint.
                if (ExistsInSPS2003(list) || list.IsAutomaticallyCreated)
                {
                    if (e.ModifiedProperties != null)
                    {
                        foreach (string propertyName in e.ModifiedProperties)
                        {
                            //DE2598
                            if (propertyName == SPS2003InfoStore.SupportsVersionsProperty.Name ||
                                propertyName == SPS2003InfoStore.ContentApprovalProperty.Name ||
                                propertyName == SPS2003InfoStore.DescriptionProperty.Name ||
                                propertyName == SPS2003InfoStore.AllowMultiResponsesProperty.Name ||
                                propertyName == SPS2003InfoStore.SupportAttachmentsProperty.Name ||
                                propertyName == SPS2003InfoStore.SupportContentTypeProperty.Name ||
                                propertyName == SPS2003InfoStore.RequireCheckOutProperty.Name ||
                                propertyName == SPS2003InfoStore.ListTitleProperty.Name ||
                                propertyName == SPS2003InfoStore.SupportFoldersProperty.Name ||
                                propertyName == SPS2003InfoStore.EnableMinorVersionProperty.Name ||
                                propertyName == SPS2003InfoStore.EnableQuickLaunchProperty.Name ||
                                propertyName == SPS2003InfoStore.DraftVersionVisibilityProperty.Name)
                            {
                                modified = true;
                                break;
                            }
                        }
                    }
                }
                if (modified)
                {
                    // Returning here ends the handler once the list properties command has run.
                    new ModifyListPropertiesCommand((SPS2003BaseList)sender).Execute();
                    return;
                }
            }
            #endregion //Lists

			#region Sites
			else if (sender is SPS2003Site && Location == InfoStoreLocation.Target && !((SPS2003Site)sender).IsBroken && !((SPS2003Site)sender).Initializing)
			{
				var item = (SPS2003Site)sender;
				if (ExistsInSPS2003(item))
				{
					var modified = false;
					//non deployed item
					if (e.ModifiedProperties != null && e.ModifiedProperties.Count > 0)
					{
						// Only a change to the site title or description sends the site properties
						// command.
						modified = e.ModifiedProperties.Any(propertyName => propertyName == SiteTitleProperty.Name || propertyName == SiteDescriptionProperty.Name);
					}

					if (modified)
					{
						new ModifySitePropertiesCommand(item).Execute();
						return;
					}
				}
			}
			#endregion //Sites

			#region Folders
			else if (sender is SPS2003Folder && !(sender is SPS2003BaseList) && Location == InfoStoreLocation.Target &&
				!((SPS2003Folder) sender).IsBroken && !((SPS2003Folder) sender).Initializing &&
				ExistsInSPS2003(sender as SPS2003Folder))
			{
				bool modified = false;
				if (e.ModifiedProperties != null)
				{
					//in case of only 'DummyModifiedPropertyForGui' should not try update generics for this modification
                    modified = e.ModifiedProperties.Any(propertyName => propertyName != "DummyModifiedPropertyForGui");
				}
				if (modified && (sender as SPS2003Folder).RaiseUrlModifyCommand)
				{
					new ModifyFolderPropertiesCommand((SPS2003Folder)sender)
					{
                        // The command receives just the first modified property name from the
                        // list.
                        ModifiedProperty = e.ModifiedProperties.FirstOrDefault()
					}.Execute();
				}
			}
			#endregion //Folders
		}

        #endregion //Events

        #region Misc

        protected override void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
		{
			base.OnPropertyModified(sender, e);

			// Property changes made while the store is committing, loading or reading are not sent
			// to SharePoint.
			if (IsCommitting || IsLoading || IsReading)
				return;

			// The change is sent only when a list uses the property's set.
			SPS2003BaseList list = GetListUsingPropertySet(e.PropertySet, true);
			if (list != null)
				new ModifySPS2003PropertyCommand(list, e.Property).Execute();
		}

		public override InfoItemPropertySet CreateMinimalPropertySet(string name, string description, InfoStore infoStore, int compositeType)
		{
			// The set can only be built for this store; another store or a zero composite type
			// throws.
			if (infoStore != this)
				throw new DEUnexpectedException("infoStore");
			if (compositeType == 0)
				throw new NullReferenceException("compositeType");
			int serverTemplate;
			int baseType;
			// The server template found for the composite type decides which default properties
			// are copied.
			GetPropertySetBaseTypeAndServerTemplate(compositeType, out baseType, out serverTemplate);

			InfoItemPropertySet result = new InfoItemPropertySet(name, description, infoStore, false, false, compositeType);

			// taking only tack the properties for the different type of PropertySets
			// we must search exactly because if we are in footer and decide to make
			// the list an area listing with default properties the property already exist
			// and deploys nothing to sps and makes an exception
			InfoItemPropertySet propertiesSource;
			if (serverTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary) // Document library
			{
				propertiesSource = DefaultDocumentLibraryChildrenPropertySet;
			}
			else if (serverTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary) // Picture library
			{
				propertiesSource = DefaultImageLibraryChildrenPropertySet;
			}
			else
			{
				// Any template other than a document or picture library returns the new set empty.
				return result;
			}

			// The base store's default template set is used when no default set is available for
			// this library type.
			if (propertiesSource == null || propertiesSource == result)
			{
				propertiesSource = base.GetDefaultTemplatePropertySet(compositeType);
			}
			
			if (propertiesSource != null)
			{
				foreach (InfoItemProperty p in propertiesSource)
				{
					// Name, url, version and open-command url properties and non-built-in
					// properties are never copied; the rest are added as clones.
					if (p.Name == InfoItemProperty.NamePropertyName ||
						p.Name == InfoItemProperty.UrlPropertyName || 
                        p.Name == InfoItemProperty.VersionPropertyName ||
						p.Name == InfoItemProperty.UrlForOpenCommandPropertyName ||
						!p.BuiltInProperty)
						continue;
					result.Add(p.Clone());
				}
			}
			return result;
		}

		#endregion //Misc
	}
}
