/*
 * Deploys a source list as a document or picture library on a target site, then copies list
 * settings, content types and column renames onto it. Each create method picks one path: reuse a
 * template list the site creates by itself, reuse a matching existing list, or create a new list
 * through a command run under the current thread command. Either create method then builds lookup
 * commands from the shared _mapper field and records a report entry. For most targets it also adds
 * mapped content types through SetAddContentTypesToListCommand and applies column renames through
 * RenameContentTypeFields, in that order. The Name-or-property duplicate test in GetExistingItem
 * reads the _sourceFieldToCheckForDuplicates and _targetFieldToCheckForDuplicates fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.XmlStore;
using System.Xml;
using System.Collections;
using Microsoft.SharePoint.Client;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
	{
		#region Create Item

		/// <summary>
		/// Returns null after writing a report entry when the library can't be found, is skipped or
		/// fails to be created. For a meeting-site target it can return the list's folder "1"
		/// instead of the library. Otherwise it returns the reused or new library after its content
		/// types and renamed columns are handled.
		/// </summary>
		private SPS2003Folder CreateNewDocLib(CompositeInfoItem composite, SPS2003Site targetSite, DeployItemsOptions options, InfoItemPropertySet targetSet)
		{
			// The per-item deploy options supply the title, URL, template, description and renamed
			// columns used below.
			CompositeDeploymentOptions compositeDeploymentOptions = options[composite];
			InfoItemPropertySet newSet;
			SPS2003DocumentLibrary docLib;
			List<SPS2007ContentType> currentContentTypes = new List<SPS2007ContentType>();
			// A site-template list marked AutoCreated already exists on the target, so it is
			// looked up instead of created.
			if (compositeDeploymentOptions.ListTemplate is SPS2003SiteTemplateList && ((SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate).AutoCreated)
			{
				SPS2003SiteTemplateList template = (SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate;

				newSet = template.PropertySet;
				// The path is the site URL, the store's URL separator and the template URL. If
				// nothing is found there, the template title is tried in the same form.
				docLib = (SPS2003DocumentLibrary)targetSite[targetSite.Url + targetSite.InfoStore.UrlSeparator + template.Url];
				if (docLib == null)
					docLib = (SPS2003DocumentLibrary)targetSite[targetSite.Url + targetSite.InfoStore.UrlSeparator + template.Title];
				if (docLib == null)
				{
					AddDeployReportEntry(null, composite, targetSite, false, DeploymentErrorLevel.Error, "Could not find auto-created Documents Library");
					return null;
				}

				// Only folder sources copy their property bag into the found library. The new-list
				// branch below does not do this.
				if (composite is SPS2003Folder)
					UpdateSitePropertyBag(composite, targetSite, targetSet, docLib);
			}
			else
			{
				string title = composite.DisplayName;

				// With this option on, a matching list already on the site is returned as is, and
				// none of the later settings, content type or rename steps run for it.
				if (Options.OptionDeployUseExistingContainers)
				{
					var existingItem = GetExistingItem(composite, targetSite, compositeDeploymentOptions, targetSet);
					if (existingItem != null)
					{
						// A match that failed to load is not reused or replaced, and the item is
						// skipped with a warning.
						if (existingItem.IsBroken)
						{
							Log.WriteLine(LogName,"Existing item is not loaded, Skipping deploy '{0}'", existingItem.Name);
							AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Warning, "Item was skipped according to deploy options - Existing item is not loaded");
							return null;
						}
						return existingItem;
					}
				}

				// The options title replaces the display name assigned above. HandleExistingItem
				// may change it through ref before the list is created.
				title = compositeDeploymentOptions.Title;

				// A false result means deploy options say to skip when the name is taken, so no
				// list is created.
				if (!HandleExistingItem(targetSite, ref title, true, options, composite))
				{					
					AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Warning, "Item was skipped according to deploy options - another item with the same name already exist");
					return null;
				}

				SPS2003ListTemplate template2 = null;
				if (compositeDeploymentOptions.ListTemplate is SPS2003ListTemplate)
				{
					template2 = compositeDeploymentOptions.ListTemplate as SPS2003ListTemplate;
				}
				else if (compositeDeploymentOptions.ListTemplate is SPS2003SiteTemplateList)
				{
					// The source's template type is matched to a creatable document-library
					// template on the target by title or server template type. The first match
					// wins, and if none matches template2 stays null.
					foreach (SPS2003ListTemplate lst in targetSite.GetCreatableLists((int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary))
					{
						if (lst.Title == ((SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate).Title || lst.ServerTemplate == ((SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate).Type)
						{
							template2 = lst;
							break;
						}
					}
				}

				char separator = targetSite.InfoStore.UrlSeparator;
				// The list URL is the last segment of NewUrl. For example, "sites/team/Reports"
				// with '/' as the separator gives "Reports". If NewUrl has no separator,
				// LastIndexOf returns -1, so the whole string is used.
				CreateSPS2003DocumentLibraryCommand createSPS2003DocumentLibrary = new CreateSPS2003DocumentLibraryCommand(targetSite, title, compositeDeploymentOptions.Description, targetSet, compositeDeploymentOptions.NewUrl.Substring(compositeDeploymentOptions.NewUrl.LastIndexOf(separator) + 1), template2, compositeDeploymentOptions.EnableQuickLaunch);
				createSPS2003DocumentLibrary.SourceItem = composite;
				if (composite is SPS2003Folder)
				{
					SPS2003Folder folder = composite as SPS2003Folder;
					// A stored mapping from the folder's child properties to the target set is
					// used first, and a default mapping is created only when none is stored.
					PropertyMapping mapping = InfoStore.GetPropertyMapper(folder.ChildrenPropertySet, targetSet);
					if (mapping == null)
						mapping = InfoStore.CreateDefaultPropertyMapping(folder.ChildrenPropertySet, targetSet);
					if (mapping != null)
					{
						createSPS2003DocumentLibrary.PropertyMapper = mapping;
						// The mapping is kept in _mapper for CreateLookupCommands below. When this
						// branch doesn't set it, _mapper keeps whatever value it already held.
						_mapper = mapping;
					}
				}

				// The command runs as a child of the current thread's command.
				createSPS2003DocumentLibrary.Parent = CommandManager.ThreadCommand;
				createSPS2003DocumentLibrary.Execute();
				if (!createSPS2003DocumentLibrary.Succeeded)
				{
					AddDeployReportEntry(null, composite, targetSite, false, DeploymentErrorLevel.Error, createSPS2003DocumentLibrary.FailureMessage);
					return null;
				}
				docLib = createSPS2003DocumentLibrary.NewDocumentLibrary;
				// The template's child property set is preferred over the new library's own set as
				// the set that lookup commands are built against.
				newSet = template2 != null ? template2.ChildrenPropertySet : docLib.ChildrenPropertySet;
				
			}

			// This runs on all three paths, including the auto-created path where _mapper was not
			// set in this call.
			CreateLookupCommands(_mapper, docLib, newSet, targetSet);

			if (composite is SPS2003DocumentLibrary)
			{
				SPS2003DocumentLibrary srcLib = (SPS2003DocumentLibrary)composite;
				currentContentTypes = srcLib.ContentTypes;
				docLib.SupportVersions = srcLib.SupportVersions;
				docLib.SupportAttachments = srcLib.SupportAttachments;
				docLib.ContentApproval = srcLib.ContentApproval;
				docLib.SupportFolders = srcLib.SupportFolders;
				docLib.MultipleDataList = srcLib.MultipleDataList;
				docLib.ManagerXml = srcLib.ManagerXml;
				docLib.RequireCheckOut = srcLib.RequireCheckOut;

				// Content types, RSS settings, metadata defaults, minor versions and draft
				// visibility are copied only when both source and target stores are SharePoint
				// 2007 or later.
				if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(composite.InfoStore.InfoStoreType) && InfoStoreUtility.IsInfoStoreTypeSps2007Plus(docLib.InfoStore.InfoStoreType))
				{
					docLib.SupportContentType = srcLib.SupportContentType;
					CopyContentTypesToList(srcLib.ContentTypes, srcLib.ContentTypeOrder, docLib);
					CopyRssSettingsToList(srcLib.RssSettings, docLib);
					docLib.MetaDataDefaults = (composite as SPS2003DocumentLibrary).MetaDataDefaults;
					docLib.EnableMinorVersion = (composite as SPS2003DocumentLibrary).EnableMinorVersion;
					docLib.DraftVersionVisibility = srcLib.DraftVersionVisibility;
				}
			}
			// Success is reported before the value-mapper, meeting-site and content-type steps, so
			// a failure in those steps is not reflected in this entry.
			AddDeployReportEntry(docLib, composite, targetSite, true, DeploymentErrorLevel.Info, "Item was deployed successfully");
			//map new field names for view columns map new field names for view columns
			if (docLib.ChildrenPropertySet != compositeDeploymentOptions.ChildrenPropertySet)
				InfoStore.CreateNewValueMappers(compositeDeploymentOptions.ChildrenPropertySet, docLib.ChildrenPropertySet);

			//Meeting Set
			if (composite is SPS2003BaseList && ((SPS2003BaseList)composite).GetParentSite().IsMeetingSite && !((SPS2003BaseList)composite).IsCatalog)
			{
				// A non-catalog list taken from a meeting site returns here, before content types
				// are added and columns renamed.
				return docLib;
			}
			// On a meeting-site target, a non-catalog library that supports folders returns its
			// child "1" instead of the library.
			if (targetSite.IsMeetingSite && !docLib.IsCatalog && docLib.SupportFolders)
				return (SPS2003Folder)docLib["1"];

			// Content types go on first so that RenameContentTypeFields can find their fields.
			SetAddContentTypesToListCommand(compositeDeploymentOptions, docLib, currentContentTypes, targetSet, options.Mappings);
			return RenameContentTypeFields(compositeDeploymentOptions, docLib, targetSet);
		}

		/// <summary>
		/// Adds to the target list each content type named in its ContentType column values, with
		/// fields taken from the parent or from the site template. It also passes the renamed
		/// content types and, for each one, the column names its fields will have after renaming.
		/// </summary>
		private void SetAddContentTypesToListCommand(CompositeDeploymentOptions compositOptions, SPS2003BaseList targetLib, IEnumerable<SPS2007ContentType> currentCT, InfoItemPropertySet targetSet, IEnumerable<PropertyMapping> mappingProp)
		{
			// The store-type name goes to the add command. It comes from the source item's store,
			// or from the target's store when no options are given.
			var ctWSCandidate = (compositOptions == null) ? targetLib.InfoStore.InfoStoreType.ToString() : compositOptions.Item.InfoStore.InfoStoreType.ToString();

			// Nothing is done unless the target set gained its ContentType property during
			// property mapping.
			if (!targetSet.IsCTAddedDuringPropertyMapping) return;

			// This holds the list values of the "ContentType" property in the list's first child
			// property set. Only the first entry is used below.
			var columsConcat = targetLib.ChildrenPropertySets[0].Properties.Where(n => n.Name == "ContentType").Select(s => s.ListValues).ToList();
			if (columsConcat[0] != null)
			{
				Dictionary<string, string> contentTypeMapper = new Dictionary<string, string>();
				Dictionary<string, List<string>> changedContentTypeColumns = new Dictionary<string, List<string>>();
				InfoItemProperty mapping = targetLib.ChildrenPropertySet.GetPropertyByName("ContentType");
				// Only renamed content types are kept. For example, a pair "Doc" to "Report" is
				// kept, while "Doc" to "Doc" is dropped.
				foreach (DictionaryEntry map in InfoStore.GetPropertyValueMapping(mapping))
				{
					var key = map.Key.ToString();
					var val = map.Value.ToString();
					if (!key.Equals(val))
						contentTypeMapper[key] = val;
				}

				List<RenamedColumnInfo> renamedColumns = compositOptions == null ? null : compositOptions.RenamedColumns;
				// This collects, under each source content type's new name, its field names, with
				// renamed columns replacing the old name when both name and type match. For
				// example, "Doc" mapped to "Report" with a field "Owner" renamed to "Manager"
				// gives the entry "Report" with ["Manager"].
				foreach (var ct in currentCT)
				{
					String ctLocation;
					if (ct == null || !contentTypeMapper.TryGetValue(ct.Name, out ctLocation)) continue;
					foreach (var field in ct.Fields)
					{
						if (!changedContentTypeColumns.ContainsKey(ctLocation))
							changedContentTypeColumns.Add(ctLocation, new List<string>());

						bool isAdded = false;
						// The first rename whose old name and type both match is used. Otherwise
						// the field keeps its own name.
						if (renamedColumns != null && renamedColumns.Count > 0)
						{
							foreach (var renameInfo in renamedColumns)
							{
								if (field.Name.Equals(renameInfo.OldName))
								{
									if (field.Type.Equals(renameInfo.Type))
									{
										changedContentTypeColumns[ctLocation].Add(renameInfo.NewName);
										isAdded = true;
										break;
									}
								}
							}
						}

						if (!isAdded)
						{
							changedContentTypeColumns[ctLocation].Add(field.Name);
						}
					}

				}
				var newCTs = new List<SPS2007ContentType>();

				// Each content type value listed on the target ContentType column becomes one
				// content type to add, if it can be found.
				for (var i = 0; i < columsConcat[0].Count; i++)
				{
					var ctName = columsConcat[0][i];
					// Content types found among the parent's content types are used as they are.
					// The site template is tried only when this returns null.
					var ctl = GetContentTypesFromParentForList(targetLib, ctName);
					if (ctl != null)
						newCTs.Add(ctl);
					else if (((SPS2003Site)targetLib.Parent).Template != null && ((SPS2003Site)targetLib.Parent).Template.ContentTypes != null)
					{
						// The first template content type with this name supplies the group,
						// parent ID and schema XML. Its fields are matched to store properties.
						var webTemplates = ((SPS2003Site)targetLib.Parent).Template.ContentTypes.Where(n => n.Name == ctName).ToList();
						if (webTemplates.Count > 0)
						{
							SPS2007ContentType ct = new SPS2007ContentType();
							ct.Name = ctName;
							ct.Group = webTemplates[0].Group;
							ct.ParentContentTypeId = webTemplates[0].ParentContentTypeId;
							ct.SchemaXml = webTemplates[0].SchemaXml;
							Dictionary<string, InfoItemProperty> spsIdFieldMapping = new Dictionary<string, InfoItemProperty>();
							Dictionary<string, InfoItemProperty> NameFieldMapping = new Dictionary<string, InfoItemProperty>();
							// Lookup tables for every property in every store property set, by
							// name and by SPID. A later set overwrites an earlier entry with the
							// same key. They are rebuilt for each template content type.
							foreach (InfoItemPropertySet propSets in _infoStore.PropertySets)
							{
								foreach (InfoItemProperty prop in propSets)
								{
									NameFieldMapping[prop.Name] = prop;
									if (prop is SPS2003InfoItemProperty)
									{
										SPS2003InfoItemProperty spsProp = prop as SPS2003InfoItemProperty;
										if (spsProp.SPID != null)
											spsIdFieldMapping[spsProp.SPID] = spsProp;
									}
								}
							}
							foreach (SPFieldData fieldData in webTemplates[0].Fields)
							{
								InfoItemProperty prp;
								// The field's internal name is tried first, then its ID as a
								// string when the ID is not the empty GUID.
								if (!NameFieldMapping.TryGetValue(fieldData.InternalName, out prp))
								{
									if (!fieldData.Id.Equals(Guid.Empty))
										spsIdFieldMapping.TryGetValue(fieldData.Id.ToString(), out prp);
								}
								if (prp != null)
								{
									var srcFieldProp = prp.Clone();
									// The matched property is cloned and only the clone is changed
									// here. CanBeEmpty is the inverse of Required, so for example
									// Required true with CanBeEmpty true counts as different and
									// sets CanBeEmpty false.
									if (srcFieldProp.CanBeEmpty != !fieldData.Required || srcFieldProp.IsHidden != fieldData.Hidden)
									{
										var extraAttributesEntry = srcFieldProp.GetExtraData("PropertyExtraAttributesEntry");
										var propExtraAttributes = new XmlDocument();
										// An empty entry leaves the document without a root
										// element, so the Hidden and CanBeEmpty attribute updates
										// below are skipped. The flags on the clone are still
										// changed.
										if (!extraAttributesEntry.Equals(string.Empty))
											propExtraAttributes.LoadXml(extraAttributesEntry);
										if (srcFieldProp.IsHidden != fieldData.Hidden)
										{
											srcFieldProp.IsHidden = fieldData.Hidden;
											if (propExtraAttributes.DocumentElement != null)
											{
												if (propExtraAttributes.DocumentElement.Attributes["Hidden"] == null)
												{
													XmlAttribute isHidden = propExtraAttributes.CreateAttribute("Hidden");
													isHidden.Value = Convert.ToString(fieldData.Hidden);
													propExtraAttributes.DocumentElement.Attributes.Append(isHidden);
												}
												else
												{
													propExtraAttributes.DocumentElement.Attributes["Hidden"].Value = Convert.ToString(fieldData.Hidden);
												}
												// The original property also gets a "Hidden" extra
												// value, but only when the attributes XML had a root
												// element.
												prp.SetExtraData("Hidden", Convert.ToString(fieldData.Hidden));
											}
										}

										if (srcFieldProp.CanBeEmpty != !fieldData.Required)
										{
											srcFieldProp.CanBeEmpty = !fieldData.Required;
											if (propExtraAttributes.DocumentElement != null)
											{
												if (propExtraAttributes.DocumentElement.Attributes["CanBeEmpty"] == null)
												{
													XmlAttribute canBeEmpty = propExtraAttributes.CreateAttribute("CanBeEmpty");
													canBeEmpty.Value = Convert.ToString(!fieldData.Required);
													propExtraAttributes.DocumentElement.Attributes.Append(canBeEmpty);
												}
												else
												{
													propExtraAttributes.DocumentElement.Attributes["CanBeEmpty"].Value = Convert.ToString(!fieldData.Required);
												}
											}
											// "Required" is set on the original property whether
											// or not the attributes XML had a root element.
											prp.SetExtraData("Required", Convert.ToString(fieldData.Required));
										}
										// The edited or empty XML is written back to the clone's
										// extra data.
										srcFieldProp.SetExtraData("PropertyExtraAttributesEntry", propExtraAttributes.InnerXml);
									}
									ct.AddField((SPS2003InfoItemProperty)srcFieldProp);
								}
							}
							newCTs.Add(ct);
						}
					}
				}
				// For an XML-store deploy source, every source property name in every mapping is
				// listed under the empty-string key. Add throws if that key is already present.
				if (targetLib.DeploySource != null && targetLib.DeploySource.InfoStore is XmlInfoStore)
				{
					changedContentTypeColumns.Add(string.Empty, new List<string>());
					foreach (PropertyMapping propMapping in mappingProp)
					{
						foreach (PropertyPair mProperty in propMapping.Pairs)
							changedContentTypeColumns[string.Empty].Add(mProperty.Source.Name);
					}
				}
				

				if (newCTs.Count > 0)
				{
					// The second argument tells the command whether the list has a deploy source.
					// Nothing runs when no content type was resolved.
					Command cmd = new AddContentTypesToListCommand(targetLib, (targetLib.DeploySource != null), newCTs, contentTypeMapper, changedContentTypeColumns, ctWSCandidate) as Command;
					cmd.Parent = CommandManager.ThreadCommand;
					cmd.Execute();
				}
			}
		}

		/// <summary>
		/// Works like CreateNewDocLib for picture libraries. It reports "Picture Library" when the
		/// auto-created list is missing. It matches the site template only by title, among the
		/// creatable document-library templates. It copies a smaller set of settings: no
		/// RequireCheckOut or draft visibility.
		/// </summary>
		private SPS2003Folder CreateNewImgLib(CompositeInfoItem composite, SPS2003Site targetSite, DeployItemsOptions options, InfoItemPropertySet targetSet)
		{

			CompositeDeploymentOptions compositeDeploymentOptions = options[composite];
			SPS2003ImageLibrary imageLibrary;
			InfoItemPropertySet newSet;
			List<SPS2007ContentType> currentContentTypes = new List<SPS2007ContentType>();
			// A site-template list marked AutoCreated is looked up on the target by template URL,
			// then by template title, instead of being created.
			if (compositeDeploymentOptions.ListTemplate is SPS2003SiteTemplateList && ((SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate).AutoCreated)
			{
				SPS2003SiteTemplateList template = (SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate;
				imageLibrary = (SPS2003ImageLibrary)targetSite[targetSite.Url + targetSite.InfoStore.UrlSeparator + template.Url];
				if (imageLibrary == null)
					imageLibrary = (SPS2003ImageLibrary)targetSite[targetSite.Url + targetSite.InfoStore.UrlSeparator + template.Title];
				if (imageLibrary == null)
				{
					AddDeployReportEntry(null, composite, targetSite, false, DeploymentErrorLevel.Error, "Could not find auto-created Picture Library");
					return null;
				}

				if (composite is SPS2003Folder)
					UpdateSitePropertyBag(composite, targetSite, targetSet, imageLibrary);

				newSet = template.PropertySet;
			}
			else
			{
				string title = composite.DisplayName;

                if (Options.OptionDeployUseExistingContainers)
                {
                    var existingItem = GetExistingItem(composite, targetSite, compositeDeploymentOptions, targetSet);
                    if (existingItem != null)
                    { 
                        if (existingItem.IsBroken)
                        {
                            Log.WriteLine(LogName, "Existing item is not loaded, Skipping deploy '{0}'", existingItem.Name);
                            AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Warning, "Item was skipped according to deploy options - Existing item is not loaded");
                            return null;
                        }
                        return existingItem;
                    }
                }

				title = compositeDeploymentOptions.Title;

				if (!HandleExistingItem(targetSite, ref title, true, options, composite))
				{
					AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Warning, "Item was skipped according to deploy options - another file with the same name already exist");
					return null;
				}

				SPS2003ListTemplate template2 = null;
				if (compositeDeploymentOptions.ListTemplate is SPS2003ListTemplate)
				{
					template2 = compositeDeploymentOptions.ListTemplate as SPS2003ListTemplate;
				}
				else if (compositeDeploymentOptions.ListTemplate is SPS2003SiteTemplateList)
				{
					// Unlike the document-library path, the server template type is not compared.
					foreach (SPS2003ListTemplate lst in targetSite.GetCreatableLists((int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary))
					{
						if (lst.Title == ((SPS2003SiteTemplateList)compositeDeploymentOptions.ListTemplate).Title)
						{
							template2 = lst;
							break;
						}
					}
				}

				char separator = targetSite.InfoStore.UrlSeparator;
				CreateSPS2003ImageLibraryCommand createImageLib = new CreateSPS2003ImageLibraryCommand(targetSite, title, compositeDeploymentOptions.Description, targetSet, compositeDeploymentOptions.NewUrl.Substring(compositeDeploymentOptions.NewUrl.LastIndexOf(separator) + 1), template2, compositeDeploymentOptions.EnableQuickLaunch);
				createImageLib.SourceItem = composite;
				if (composite is SPS2003Folder)
				{
					SPS2003Folder folder = composite as SPS2003Folder;
					PropertyMapping mapping = InfoStore.GetPropertyMapper(folder.ChildrenPropertySet, targetSet);
					if (mapping == null)
						mapping = InfoStore.CreateDefaultPropertyMapping(folder.ChildrenPropertySet, targetSet);
					if (mapping != null)
					{
						createImageLib.PropertyMapper = mapping;
						_mapper = mapping;
					}
				}

				createImageLib.Parent = CommandManager.ThreadCommand;
				createImageLib.Execute();
				if (!createImageLib.Succeeded)
				{
					AddDeployReportEntry(null, composite, targetSite, false, DeploymentErrorLevel.Error, createImageLib.FailureMessage);
					return null;
				}
				imageLibrary = createImageLib.NewImageLibrary;
				newSet = template2 != null ? template2.ChildrenPropertySet : imageLibrary.ChildrenPropertySet;
			}

			CreateLookupCommands(_mapper, imageLibrary, newSet, targetSet);
			if (composite is SPS2003ImageLibrary)
			{
				SPS2003ImageLibrary srcLib = (SPS2003ImageLibrary)composite;
				currentContentTypes = srcLib.ContentTypes;
				imageLibrary.SupportVersions = srcLib.SupportVersions;
				imageLibrary.SupportFolders = srcLib.SupportFolders;
				imageLibrary.SupportAttachments = srcLib.SupportAttachments;
				imageLibrary.ContentApproval = srcLib.ContentApproval;
				imageLibrary.MultipleDataList = srcLib.MultipleDataList;
				imageLibrary.ManagerXml = srcLib.ManagerXml;
				// As for document libraries, content types, RSS settings, metadata defaults and
				// minor versions are copied only between two SharePoint 2007-or-later stores.
				if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(composite.InfoStore.InfoStoreType) && InfoStoreUtility.IsInfoStoreTypeSps2007Plus(imageLibrary.InfoStore.InfoStoreType))
				{
					imageLibrary.SupportContentType = srcLib.SupportContentType;
					CopyContentTypesToList(srcLib.ContentTypes, srcLib.ContentTypeOrder, imageLibrary);
					CopyRssSettingsToList(srcLib.RssSettings, imageLibrary);
					imageLibrary.MetaDataDefaults = srcLib.MetaDataDefaults;
					imageLibrary.EnableMinorVersion = srcLib.EnableMinorVersion;
				}
			}

			AddDeployReportEntry(imageLibrary, composite, targetSite, true, DeploymentErrorLevel.Info, "Item was deployed successfully");
			//map new field names for view columns map new field names for view columns
			if (imageLibrary.ChildrenPropertySet != compositeDeploymentOptions.ChildrenPropertySet)
				InfoStore.CreateNewValueMappers(compositeDeploymentOptions.ChildrenPropertySet, imageLibrary.ChildrenPropertySet);

			//Meeting Set
			if (composite is SPS2003BaseList && ((SPS2003BaseList)composite).GetParentSite().IsMeetingSite && !((SPS2003BaseList)composite).IsCatalog)
				return imageLibrary;
			// Same meeting-site rule as for document libraries: the folder "1" is returned and
			// content types are neither added nor renamed.
			if (targetSite.IsMeetingSite && !imageLibrary.IsCatalog && imageLibrary.SupportFolders)
				return (SPS2003Folder)imageLibrary["1"];

			SetAddContentTypesToListCommand(compositeDeploymentOptions, imageLibrary, currentContentTypes, targetSet, options.Mappings);
			return RenameContentTypeFields(compositeDeploymentOptions, imageLibrary, targetSet);
		}

		/// <summary>
		/// Searches the target site for a list that matches the deploy title, returning it or null.
		/// The first pass compares a source value with each child folder. Later passes only try
		/// indexer lookups on numbered titles, and the loop ends at the first title with no item.
		/// </summary>
		private SPS2003Folder GetExistingItem(CompositeInfoItem composite, SPS2003Site targetSite, CompositeDeploymentOptions compositeDeploymentOptions, InfoItemPropertySet targetSet)
        { 

			Log.WriteLine(LogName,"Try to get Existing item - '{0}'", compositeDeploymentOptions.Title);
			SPS2003Folder existingItem;
            string title = compositeDeploymentOptions.Title;
            string displayTitle = title;
            int counter = 1;

            bool shouldIterateExistingList = true;
            
            while (true)
            {
				if (shouldIterateExistingList)
                {
					object sourceItemVal;
                    // A field other than "Name" still uses the title first. The source property is
                    // read only when the title is null or empty, and an empty property falls back
                    // to the title again.
                    if (_sourceFieldToCheckForDuplicates == "Name")
                    {
						sourceItemVal = title;
                    }
                    else
                    {
						sourceItemVal = title;
                        if (sourceItemVal == null || string.IsNullOrEmpty(sourceItemVal.ToString()))
                            sourceItemVal = composite.Properties[_sourceFieldToCheckForDuplicates];

                        if (sourceItemVal == null || (sourceItemVal is string && string.IsNullOrEmpty(sourceItemVal.ToString())))
							sourceItemVal = title;
                    }
					
                    // This finds the first non-deleted child folder whose Name, or chosen
                    // property, equals the source value ignoring case. An empty target property
                    // falls back to the folder's Name.
                    existingItem = targetSite.Children.OfType<SPS2003Folder>().FirstOrDefault(i =>
                    {
                        if (i.IsDeleted) return false;
                        object targetItemVal;
                        if (_targetFieldToCheckForDuplicates == "Name")
						    targetItemVal = i.Name;
                        else
                        {
                            targetItemVal = i.Properties[_targetFieldToCheckForDuplicates];
                            if (targetItemVal == null || (targetItemVal is string && string.IsNullOrEmpty(targetItemVal.ToString())))
                                targetItemVal = i.Name;
                        }
                        
						return string.Compare(sourceItemVal.ToString(), targetItemVal.ToString(), true) == 0;
                    });
                    // When no child matches, the site indexer is tried with the title.
                    if (existingItem == null)
                    {
                        existingItem = targetSite[displayTitle] as SPS2003Folder;
                    }
                }
                else
                {
                    // From the second pass onward, only the indexer is tried, with the numbered
                    // title.
                    existingItem = targetSite[displayTitle] as SPS2003Folder;
                }
                if (existingItem == null)
                    break;

                // When both sides compare by Name, a hit counts only if the item's Name equals the
                // current title ignoring case. Otherwise the next numbered title is tried.
                if(_sourceFieldToCheckForDuplicates == "Name" && _targetFieldToCheckForDuplicates == "Name")
                {
                    if (string.Compare(existingItem.Name, displayTitle, true) == 0)
                    { 
                        AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Info, "Used existing item");
						Log.WriteLine(LogName,"Existing item found, Used existing item", existingItem.Name);
						return existingItem;
                    }
                }
                else
                {
					Log.WriteLine(LogName,"Existing item found, Used existing item", existingItem.Name);
					return existingItem;
				}

                    
                // This builds the next title to try. For example, "Docs" found by the indexer
                // under the Name "Shared Documents" is rejected, then "Docs 1" is tried. If
                // nothing exists at "Docs 1", the loop ends and null is returned.
                displayTitle = string.Format("{0} {1}", title, counter++);
                shouldIterateExistingList = false;
            }
			Log.WriteLine(LogName,"Existing item not found");
			return null;
        }

		/// <summary>
		/// Applies every renamed column to the list's fields and the target set, editing field XML
		/// through ModifyFieldXml, and returns the same list. It is used for both document and
		/// picture libraries.
		/// </summary>
		private SPS2003BaseList RenameContentTypeFields(CompositeDeploymentOptions compositOptions, SPS2003BaseList imageLibrary, InfoItemPropertySet targetSet)
		{
			List<RenamedColumnInfo> renamedColumns = compositOptions.RenamedColumns;
			if (renamedColumns != null && renamedColumns.Count > 0)
			{
				foreach (RenamedColumnInfo colInfo in renamedColumns)
				{
					// A rename tied to a content type changes only the first field in that type
					// whose display name and type match. It also changes the target-set property
					// with that display name.
					if (colInfo.ContentTypeName.Length > 0)
					{
						var currCt = imageLibrary.GetContentTypeByName(colInfo.ContentTypeName);
						if (currCt != null)
						{
							foreach (SPS2003InfoItemProperty fieldData in currCt.Fields)
							{
								if (colInfo.OldName.Equals(fieldData.DisplayName))
								{
									if (colInfo.Type.Equals(fieldData.Type))
									{
										// Both the target-set property and the content type's own
										// field get the new name.
										ModifyFieldXml(targetSet.GetPropertyByDisplayName(fieldData.DisplayName), colInfo.NewName);
										ModifyFieldXml(fieldData, colInfo.NewName);
										break;
									}
								}
							}
						}
					}
					else
					{
						// A rename without a content type needs a target-set property whose
						// internal name and type match. It then renames the first field with the
						// same name and type in each content type of the list.
						var field = targetSet.GetPropertyByName(colInfo.OldName);
						if (field != null && colInfo.OldName.Equals(field.Name))
						{
							if (colInfo.Type.Equals(field.Type))
							{
								ModifyFieldXml(field, colInfo.NewName);
								// Each content type is checked on its own, so the same column is
								// renamed in every type that contains it.
								foreach (SPS2007ContentType ct in imageLibrary.ContentTypes)
								{
									foreach (SPS2003InfoItemProperty fieldData in ct.Fields)
									{
										if (colInfo.OldName.Equals(fieldData.Name))
										{
											if (colInfo.Type.Equals(fieldData.Type))
											{
												ModifyFieldXml(fieldData, colInfo.NewName);
												break;
											}
										}
									}
								}
							}
						}

					}

				}
			}
			return imageLibrary;
		}

		
		#endregion
	}
}
