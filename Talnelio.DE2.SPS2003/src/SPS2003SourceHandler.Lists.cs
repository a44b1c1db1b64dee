/*
 * Creates, or reuses, the list that a source container is deployed into on a target site, and
 * patches field XML when a property is renamed. CreateNewList first resolves the list template. It
 * then takes one of several paths: look up a list already made by the site template, return an
 * existing container, hand off to the document or picture library creators, or run a list-creation
 * command. On the paths that continue, it copies list settings, adds lookup columns and content
 * types, and returns the folder that the children go into. The `_mapper` field carries the
 * property mapping between those steps, and CreateLookupCommands reads it after CreateNewList sets
 * it. GetContentTypesFromParentForList and UpdateSitePropertyBag are helpers for looking up
 * content types and recording the deploy source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.Common;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.XmlStore;
using CalneNia;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
	{
		/// <summary>
		/// Renames the property, then rewrites the Name, StaticName and DisplayName attributes of
		/// the root element of its stored field XML, but only those attributes that are present.
		/// Each rewritten attribute is also mirrored into its own extra-data key. Any exception,
		/// such as malformed XML thrown by LoadXml, is logged and not rethrown, so DisplayName and
		/// the name may already have changed when the failure happens.
		/// </summary>
		private static void ModifyFieldXml(InfoItemProperty property, string newPropertyName)
		{
			try
			{
				property.DisplayName = newPropertyName;
				property.SetName(newPropertyName);

				if (property.ExtraDataCloned.ContainsKey("PropertyExtraAttributesEntry"))
				{
					string value = property.ExtraDataCloned["PropertyExtraAttributesEntry"];

					var doc = new System.Xml.XmlDocument();
					if (value != null)
					{
						doc.LoadXml(value);

						if (doc.DocumentElement != null)
						{
							if (doc.DocumentElement.Attributes["Name"] != null)
							{
								doc.DocumentElement.Attributes["Name"].Value = newPropertyName;
								property.SetExtraData("Name", newPropertyName);
							}

							if (doc.DocumentElement.Attributes["StaticName"] != null)
							{
								doc.DocumentElement.Attributes["StaticName"].Value = newPropertyName;
								property.SetExtraData("StaticName", newPropertyName);
							}

							if (doc.DocumentElement.Attributes["DisplayName"] != null)
							{
								doc.DocumentElement.Attributes["DisplayName"].Value = newPropertyName;
								property.SetExtraData("DisplayName", newPropertyName);
							}
						}

						// The XML is written back whether or not any of the three attributes was
						// found.
						property.SetExtraData("PropertyExtraAttributesEntry", doc.InnerXml);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, LogName, "Failed to modify field xml. New field name: " + newPropertyName, new object[] {ex});
			}


		}

		/// <summary>
		/// Reuses the stored property mapping from the source folder's child set to the target set,
		/// or builds a default one. If the target list has source XML, the mapping XML is attached
		/// to it and stored in the site property bag under the list's OldGuid.
		/// </summary>
		private static void UpdateSitePropertyBag(CompositeInfoItem composite, SPS2003Site targetSite,
		                                          InfoItemPropertySet targetSet, SPS2003BaseList targetList)
		{
			var sourceFolder = composite as SPS2003Folder;

			var mapping = targetSite.InfoStore.GetPropertyMapper(sourceFolder.ChildrenPropertySet, targetSet) ??
			              targetSite.InfoStore.CreateDefaultPropertyMapping(sourceFolder.ChildrenPropertySet, targetSet);

			if (composite != null)
			{
				targetList.DeploySource = composite;
			}

			if (targetList.SourceXml != null)
			{
				SourceXmlGenerator originalSourceXml = targetList.SourceXml;
				originalSourceXml.RelatedPropertyMapping = mapping.GetXml();

				targetSite.AddValueToPropertyBagListInfo(targetList.OldGuid, originalSourceXml);
			}
		}

        /// <summary>
        /// Returns the folder that the source's children are deployed into, or null after adding a
        /// report entry when the item is skipped or cannot be placed. It throws
        /// DEUnexpectedException when the list-creation command fails.
        /// </summary>
        private SPS2003Folder CreateNewList(CompositeInfoItem composite, SPS2003Site targetSite, DeployItemsOptions options, InfoItemPropertySet targetSet)
		{
            // The deploy options hold the per-item target settings used below: template, title,
            // description, new URL and quick-launch flag.
            var composite2 = options[composite];
            var template = (SPS2003ListTemplate)null;
			var contentTypesToAdd = new List<SPS2007ContentType>();
			SPS2003BaseList newBaseList;

            // A template that is not an SPS2003ListTemplate is cast to SPS2003SiteTemplateList and
            // matched against the site's supported templates. The match needs the same
            // ServerTemplate id, and the first candidate whose RelativePath equals the Url, or
            // whose DisplayName equals the DisplayName or the Title, wins. These string
            // comparisons are case-sensitive.
            if (composite2.ListTemplate is SPS2003ListTemplate)
            {
                template = composite2.ListTemplate as SPS2003ListTemplate;
            }
            else
            {
                var supportedTemplates = targetSite.SupportedListTemplates;
                int templateId = ((SPS2003SiteTemplateList)composite2.ListTemplate).Type;
                foreach (var item in supportedTemplates)
                {
                    if (item.ServerTemplate == templateId)
                    {
                        if (
                            String.Compare(item.RelativePath, ((SPS2003SiteTemplateList)composite2.ListTemplate).Url) == 0
                            || String.Compare(item.DisplayName, ((SPS2003SiteTemplateList)composite2.ListTemplate).DisplayName) == 0
                            || String.Compare(item.DisplayName, ((SPS2003SiteTemplateList)composite2.ListTemplate).Title) == 0
                        )
                        {
                            template = item;
                            break;
                        }
                    }
                }
                // Falls back to the first supported template with the same id. The template can
                // still be null here, but it is reported as unsupported only on the
                // non-auto-created path.
                if (template == null)
                {
                    template = supportedTemplates.FirstOrDefault(x => x.ServerTemplate == templateId);
                }
            }

            // A list that the site template created already exists on the target. It is found by
            // its URL under the site, or failing that by its title, instead of being created.
            if (composite2.ListTemplate is SPS2003SiteTemplateList && ((SPS2003SiteTemplateList)composite2.ListTemplate).AutoCreated)
            {
                var siteTemplateList = (SPS2003SiteTemplateList)composite2.ListTemplate;
				newBaseList = (SPS2003List)targetSite[targetSite.Url + targetSite.InfoStore.UrlSeparator + siteTemplateList.Url];
				if (newBaseList == null)
				{
					newBaseList = (SPS2003List) targetSite[targetSite.Url + targetSite.InfoStore.UrlSeparator + siteTemplateList.Title];
				}
                
				if (newBaseList == null)
				{
					AddDeployReportEntry(null, composite, targetSite, false, DeploymentErrorLevel.Error, "Could not find auto-created list");
					return null;
				}

                // Storing the mapping in `_mapper` is what lets CreateLookupCommands, called
                // further down, match lookup properties by their source names.
                if (composite is SPS2003Folder)
                {
                    SPS2003Folder composite2Folder = composite as SPS2003Folder;
                    var mapping = InfoStore.GetPropertyMapper(composite2Folder.ChildrenPropertySet, targetSet) ??
                        InfoStore.CreateDefaultPropertyMapping(composite2Folder.ChildrenPropertySet, targetSet);

                    if (mapping != null)
                        _mapper = mapping;

                    UpdateSitePropertyBag(composite, targetSite, targetSet, newBaseList);
                }
            }
            else
            {
                string Title = composite2.Title;
				
				// When existing containers are reused, a found item is returned straight away, so
				// none of the settings copying below runs for it. An existing item that failed to
				// load is skipped with a warning instead.
				if (Options.OptionDeployUseExistingContainers)
				{
				    var existingItem = this.GetExistingItem(composite, targetSite, composite2, targetSet);
				    if (existingItem != null)
					{
					    if (existingItem.IsBroken)
						{
						    Log.WriteLine(LogName, "Existing item is not loaded, Skipping deploy '{0}'", existingItem.Name);
							AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Warning,
							                     "Item was skipped according to deploy options - Existing item is not loaded");
							return null;
						}
						
						return existingItem;
					}
				}
                

                // HandleExistingItem may change Title through ref before the list is created. A
                // false result means the deploy options say to skip the item.
                if (!HandleExistingItem(targetSite, ref Title, true, options, composite))
				{
                    AddDeployReportEntry(null, composite, targetSite, true, DeploymentErrorLevel.Warning, "Item was skipped according to deploy options - another file with the same name already exist");
					return null;
				}

				// The template is checked only after the existing-item handling, so a reused
				// container never needs a supported template.
				if (template == null)
				{
					AddDeployReportEntry(null, composite, targetSite, false, DeploymentErrorLevel.Error, "List template is not supported on the target site");
					return null;
				}

				// Document and picture libraries return from their own creators, so the lookup,
				// settings and content-type steps below do not run for them here.
				if (template.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary)
				{   //Document library
					return CreateNewDocLib(composite, targetSite, options, template.PropertySet);
				}


				if (template.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary)
				{   //Img
					return CreateNewImgLib(composite, targetSite, options, template.PropertySet);
				}


                if (targetSet.DisplayNameProperty == null)
                {
                    targetSet.DisplayNameProperty = SPS2003InfoStore.GetDisplayNameProperty(targetSet);
                }
                char urlSeparator = targetSite.InfoStore.UrlSeparator;
                // The list's URL name is the text after the last separator in NewUrl. For example,
                // "sites/a/Lists/Tasks" with '/' gives "Tasks". When there is no separator,
                // LastIndexOf returns -1 and the whole string is used.
                var cmd = new CreateSPS2003ListCommand(targetSite, Title, composite2.Description,
                                                       composite2.NewUrl.Substring(composite2.NewUrl.LastIndexOf(urlSeparator) + 1),
                                                       template, targetSet, composite2.EnableQuickLaunch, composite2.NewUrl);

                cmd.SourceItem = composite;
                if (composite is SPS2003Folder)
                {
                    SPS2003Folder fldr = composite as SPS2003Folder;
                    var mapping = InfoStore.GetPropertyMapper(fldr.ChildrenPropertySet, targetSet) ?? InfoStore.CreateDefaultPropertyMapping(fldr.ChildrenPropertySet, targetSet);

                    if (mapping != null)
                    {
                        cmd.PropertyMapper = mapping;
                        _mapper = mapping;
                    }
                }

                // The command is parented to the current thread command before Execute.
                cmd.Parent = CommandManager.ThreadCommand;
                cmd.Execute();
                if (!cmd.Succeeded)
                {
                    AddDeployReportEntry(null, composite, targetSite, false,
                                         DeploymentErrorLevel.Error, cmd.FailureMessage);
                    // The failure is added to the deploy report and also thrown, which stops
                    // deployment of this container.
                    throw new DEUnexpectedException("Failed to create new list");
                }
                newBaseList = cmd.NewList;
                
            }
            
            
            // Lookup columns are added only when a template was resolved, which may not be the
            // case for an auto-created list.
            if (template != null)
                CreateLookupCommands(_mapper, newBaseList, template.ChildrenPropertySet, targetSet);

            newBaseList.Description = composite2.Description ?? "";

            // Basic list settings are copied when the source is a list. The content-type, RSS,
            // folder, minor-version and metadata-default settings are copied only when both the
            // source store and the target store are 2007 or later.
            if (composite is SPS2003List)
            {
                SPS2003List list = composite as SPS2003List;
                contentTypesToAdd = list.ContentTypes;

                if (newBaseList is SPS2003List)
                {
                    (newBaseList as SPS2003List).AllowMultipleResponses = list.AllowMultipleResponses;
                }
                newBaseList.SupportAttachments = list.SupportAttachments;
                newBaseList.ContentApproval = list.ContentApproval;
                newBaseList.SupportVersions = list.SupportVersions;
                newBaseList.MultipleDataList = list.MultipleDataList;
                newBaseList.ManagerXml = list.ManagerXml;

                if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(composite.InfoStore.InfoStoreType) &&
                    InfoStoreUtility.IsInfoStoreTypeSps2007Plus(newBaseList.InfoStore.InfoStoreType))
                {
                    newBaseList.SupportContentType = list.SupportContentType;
                    CopyContentTypesToList(list.ContentTypes, list.ContentTypeOrder, newBaseList);
                    CopyRssSettingsToList(list.RssSettings, newBaseList);
                    newBaseList.SupportFolders = list.SupportFolders;
                    newBaseList.EnableMinorVersion = list.EnableMinorVersion;
                    newBaseList.MetaDataDefaults = list.MetaDataDefaults;
                }
            }
            
            AddDeployReportEntry(newBaseList, composite, targetSite, true, DeploymentErrorLevel.Ok,
                                 "Item was deployed successfully");

            // When the new list's child property set differs from the source's, value mappers are
            // created between the two sets.
            if (newBaseList.ChildrenPropertySet != composite2.ChildrenPropertySet)
            {
                InfoStore.CreateNewValueMappers(composite2.ChildrenPropertySet, newBaseList.ChildrenPropertySet);
            }

			// On a meeting site, a non-catalog list that supports folders returns its item "1" as
			// the target folder when that item exists. This return also skips the content-type
			// steps below.
			if (targetSite.IsMeetingSite && newBaseList.SupportFolders && !newBaseList.IsCatalog)
			{
				var fld = (SPS2003Folder) newBaseList["1"];
				if (fld != null)
					return fld;
			}

            // Content types are added before their fields are renamed, and the result of
            // RenameContentTypeFields is what the method returns.
            SetAddContentTypesToListCommand(composite2, newBaseList, contentTypesToAdd, targetSet, options.Mappings);
            return RenameContentTypeFields(composite2, newBaseList, targetSet);
        }

        /// <summary>
        /// Walks from the list's parent site up through ancestors that are SPS2003Wss and returns
        /// the first content type whose name matches exactly, or null if none does. The walk stops
        /// at the first ancestor that is not an SPS2003Wss.
        /// </summary>
        private Talnelio.DE2.SPS2003.MetaData.SPS2007ContentType GetContentTypesFromParentForList(SPS2003BaseList currentList, string ctName)
        {
            var parentSite = currentList.GetParentSite();
            do
            {
                var result =
                    ((SPS2003Wss)parentSite).ContentTypes.FirstOrDefault(n => n.Name == ctName);

                if (result != null)
                {
                    return result;
                }
                parentSite = (((InfoItem)parentSite).Parent as SPS2003Wss);
            } while (parentSite != null);
            return null;
        }

		/// <summary>
		/// Collects the target properties that are custom, visible, non-internal lookups and not
		/// already in the template's property set. Such a property is kept when its looked-at list
		/// resolves, or otherwise when the mapper's source set has a property with the same name.
		/// All of them are created by one command, and nothing runs when none qualify or the
		/// template set is null.
		/// </summary>
		private static void CreateLookupCommands(PropertyMapping mapper, SPS2003BaseList targetList, InfoItemPropertySet templatePropertySet, InfoItemPropertySet targetSet)
        {
            
            var operations = new List<InfoItemProperty>(0);
            if (templatePropertySet != null)
            {
                foreach (var targetProp in targetSet)
                {
                    if (targetProp is SPS2003InfoItemProperty &&
                        !targetProp.BuiltInProperty
						&& !targetProp.IsHidden
                        && !templatePropertySet.ContainsKey(targetProp.Name)
						&& targetProp.IsLookupProperty
                        && !targetProp.IsInternalLookupProperty)
                    {
                        if (((SPS2003InfoItemProperty)targetProp).GetLookingAtList() != null)
                        {
                            operations.Add(targetProp);
                        }
                        else if (mapper != null)
                        {
                            foreach (var sourceProp in mapper.SourceSet)
                            {
                                if (sourceProp.Name == targetProp.Name)
                                {
                                    operations.Add(targetProp);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (operations.Count > 0)
            {
                Command cmd = new CreateLookupPropertyCommand(targetList, operations);
				cmd.Parent = CommandManager.ThreadCommand;
                cmd.Execute();
            }
        }
    }
}
