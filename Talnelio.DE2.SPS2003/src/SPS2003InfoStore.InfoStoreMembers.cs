/*
 * Supplies the SharePoint 2003 store's side of the shared InfoStore contract. It reads
 * find-and-replace rules from an XML configuration, maps each list base type and template to a
 * named property set, and decides what may be removed, renamed or edited based on Source/Target
 * location and the reading, loading and refreshing flags. It also keeps the store's site templates
 * and languages, raising an event on each add, and holds one network configuration wrapper whose
 * Modified events it forwards. Property-set lookups read the shared _propertySets collection under
 * _propertySetsRWLock. Composite types pack a base type and a server template into one integer
 * that can be split apart again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.ServiceClientManager;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.FileSystem;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003InfoStore : InfoStore
	{
		#region methods


		/// <summary>
		/// Add FindReplace nodes from XMLDoc provided to result, used to handle possible FindAndReplace section
		/// on the config file. If there are issues reading the list, it will return an empty list and an error message.
		/// </summary>
		/// <param name="errorMessage"> Error message that will be set if the format of the list is invalid, or regex string is incorrect ie: "*?//" -> not allowed.</param>
		/// <param name="result"> Add the FindAndReplace strings in XMLDoc to Result, if there is an error the list should be empty. </param>
		/// <param name="xmlDoc">XmlDocument object to read FindReplace Lists <see cref="AddFindAndReplaceFromNode"/> </param>
		/// <param name="findReplaceNodeType">node type to search, this should be in the following format
		/// Document - FindReplaceList/Document/FindReplace
		/// Folder - FindReplaceList/Folder/FindReplace
		/// Any - FindReplaceList/FindReplace (Blank)
		/// </param>
		private void AddFindAndReplaceFromNode(ref string errorMessage, ref List<FindAndReplace> result, XmlDocument xmlDoc, string findReplaceNodeType)
		{
			// Get all the lists that are direct children of the FindReplaceList -> /FindReplaceList/FindReplace
			XmlNodeList xNode = xmlDoc.SelectNodes("//FindReplaceList" + (String.IsNullOrEmpty(findReplaceNodeType) ? "" : "/" + findReplaceNodeType) + "/FindReplace");
			// The node list is walked only when the XPath query returned one; no matches gives an
			// empty list and adds nothing.
			if (xNode != null)
			{
				foreach (XmlElement xFindReplace in xNode)
				{
					// Trim runs before the quote handling, so a value written inside quotes can
					// keep spaces at its ends once the quotes are taken off.
					string find = xFindReplace.SelectSingleNode("Find").InnerText.Trim();
					find = Utils.TrimStringIfExistOnBothEnd(find, "\"");

					//If find is equals to "" or empty we ignore it. 
					if (String.IsNullOrEmpty(find)) continue;

					// Convert.ToBoolean accepts "true" or "false" in any letter case and throws
					// FormatException on other text, so the RegEx and MatchCase attributes must
					// hold one of those words.
					bool isRegex = Convert.ToBoolean(xFindReplace.Attributes["RegEx"].Value);
					string replace = xFindReplace.SelectSingleNode("Replace").InnerText.Trim();
					replace = Utils.TrimStringIfExistOnBothEnd(replace, "\"");
					bool matchCase = Convert.ToBoolean(xFindReplace.Attributes["MatchCase"].Value);
					try
					{
						// Matching against an empty string only forces the pattern to be parsed,
						// so an invalid pattern throws here, before the rule is added.
						if (isRegex) Regex.IsMatch("", find);
					}
					catch (Exception ex)
					{
						Log.WriteLine(LogLevel.Error, this, "Regex string \"{0}\" provided on file is invalid.", ex);
						errorMessage = String.Format("Regex string \"{0}\" provided on file is invalid.", find);
						// Because result is passed by ref, this empty list also drops every rule
						// added by earlier calls that share the same list, not only the ones from
						// this node type.
						result = new List<FindAndReplace>();
						return;
					}
					// IsDocument has three states: "Document" gives true, "Folder" gives false,
					// and any other value, including the blank "any" case, gives null.
					result.Add(new FindAndReplace
					{
						IsRegex = isRegex,
						Find = find,
						Replace = replace,
						MatchCase = matchCase,
						IsDocument = findReplaceNodeType == "Document" ? true : findReplaceNodeType == "Folder" ? false : (Nullable<bool>)null
					});
				}
			}
		}


		/// <summary>
		/// A property set can be removed only for a SharePoint 2003 list. If the list exists on the
		/// server, this is allowed only while refreshing, and only when no composite still uses the
		/// list's children property set.
		/// </summary>
		public override bool CanRemoveCompositePropertySet(CompositeInfoItem composite)
		{
			if (!(composite is SPS2003BaseList)) return false;

			if (ExistsInSPS2003(composite) && !IsRefreshing) return false; // Metada only can be removed on Target

			// Only the first children property set is checked, so the composite must have at least
			// one.
			var propSet = composite.ChildrenPropertySets[0];
			return !GetCompositesUsingChildrenPropertySet(propSet).Any();
		}

		/// <summary>
		/// Renaming is the reverse of removal: the list must already exist in SPS2003, and its
		/// first children property set must not be used by any composite.
		/// </summary>
		public override bool CanRenamePropertySet(CompositeInfoItem composite)
		{
			if (!(composite is SPS2003BaseList)) return false;

			if (!ExistsInSPS2003(composite)) return false;

			var propSet = composite.ChildrenPropertySets[0];
			return !GetCompositesUsingChildrenPropertySet(propSet).Any();
		}

		public override bool CanDeployViewsFromSource(InfoItem sourceItem)
		{
			return (sourceItem is SPS2003Folder); // ATTENTION! Folders and Subfolders can deploy Views too 
		}


		/// <summary>
		/// The base removal runs first. For a list, its entry is then also dropped from the parent
		/// site's property-bag list info.
		/// </summary>
		public override void RemoveItem(InfoItem item)
		{
			base.RemoveItem(item);

			if (item is SPS2003BaseList)
			{
				var list = item as SPS2003BaseList;
				SPS2003Site parentSite = list.GetParentSite();
				if (parentSite != null)
				{
					// A list whose Guid is still empty is removed by its OldGuid instead.
					var guid = list.Guid == Guid.Empty ? list.OldGuid : list.Guid;
					parentSite.RemoveFromPropertyBagListInfo(guid);
				}
			}
		}
		#endregion

		#region InfoStore members

		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new SPS2003InfoStoreVisualManager(this);
		}

		public override string Title
		{
			get
			{
				// The store counts as the target only when a project is attached and its location
				// is not Source; with no project it always reports as the source.
				if (_infoProject != null && Location != InfoStoreLocation.Source)
					return "Target SharePoint 2003";
				else
					return "Source SharePoint 2003";
			}
		}

		public override InfoStoreDbHandler CreateDbHandler()
		{
			return new SPS2003DbHandler(this);
		}

		public override InfoStoreSourceHandler CreateSourceHandler()
		{
			return new SPS2003SourceHandler(this);
		}

		public override bool AllowsModifications
		{
			get
			{
				// A source store still accepts changes while it is being read or refreshed, so
				// data can be loaded into it.
				return (Location == InfoStoreLocation.Target) || IsReading || IsRefreshing;
			}
		}

		public override bool CanUpdateMetadata
		{
			get { return (Location == InfoStoreLocation.Target); }
		}

		public override bool CanUpdateSecurity
		{
			// Security can be updated only when a security object exists, and then during reading
			// or loading or on the target store.
			get { return (InfoStoreSecurity != null && (IsReading || IsLoading || Location == InfoStoreLocation.Target)); }
		}

		private InfoItemPropertySet DefaultImageLibraryChildrenPropertySet
		{
			get
			{
				// The default set is found by the packed composite type of a document library base
				// type with the picture-library template.
				int compositeType = CreatePropertySetCompositeType((int)SPBaseType.DocumentLibrary, (int)SPListTemplateType.PictureLibrary);
				return GetDefaultPropertySet(compositeType);
			}
		}

		private InfoItemPropertySet DefaultDocumentLibraryChildrenPropertySet
		{
			get
			{
				int compositeType = CreatePropertySetCompositeType((int)SPBaseType.DocumentLibrary, (int)SPListTemplateType.DocumentLibrary);
				return GetDefaultPropertySet(compositeType);
			}
		}

		#region Property methods

		public InfoItemPropertySet DocumentLibraryPropertySet
		{
			get { return GetPropertySetByName(DocLibPropertySetName); }
		}

		public InfoItemPropertySet MeetingSiteDocumentLibraryPropertySet
		{
			get { return GetPropertySetByName(MeetingSiteDocLibPropertySetName); }
		}

		public InfoItemPropertySet ImageLibraryPropertySet
		{
			get { return GetPropertySetByName(ImgLibPropertySetName); }
		}

		public InfoItemPropertySet MeetingSiteImageLibraryPropertySet
		{
			get { return GetPropertySetByName(MeetingSiteImgLibPropertySetName); }
		}

        public InfoItemPropertySet AreaListingsPropertySet
		{
			get { return GetPropertySetByName(AreaListingsPropertySetName); }
		}

		/// <summary>
		/// Returns the named property set for a list's base type and template. The checks run in
		/// order and the first match wins, so a GenericList with the Events template skips the
		/// with-attachments set and gets the no-folders set.
		/// </summary>
		public InfoItemPropertySet ListPropertySet(SPBaseType baseType, SPListTemplateType type, bool isMeetingSite)
		{
			if (isMeetingSite)
			{
				InfoItemPropertySet set;
				if (baseType == SPBaseType.Survey)
					set = GetPropertySetByName(MeetingSiteSurveyPropertySetName);
				else if (baseType == SPBaseType.DiscussionBoard)
					set = GetPropertySetByName(MeetingSiteDiscussionBoardPropertySetName);
				else if (baseType == SPBaseType.GenericList
						 && type == SPListTemplateType.UserInformation)
					set = GetPropertySetByName(MeetingSiteListWithAttachmentsAndNoContentTypePropertySetName);
				else if (baseType == SPBaseType.Issue
						 || baseType == SPBaseType.GenericList
						 && type != SPListTemplateType.TextBox
						 && type != SPListTemplateType.Events)
					set = GetPropertySetByName(MeetingSiteListWithAttachmentsPropertySetName);
				else if (baseType == SPBaseType.GenericList
						 && type == SPListTemplateType.Events)
					set = GetPropertySetByName(MeetingSiteListWithAttachmentsAndNoFoldersPropertySetName);
				else if (baseType == SPBaseType.DocumentLibrary
						 && (type == SPListTemplateType.ListTemplateCatalog || type == SPListTemplateType.WebPartCatalog || type == SPListTemplateType.WebTemplateCatalog || type == SPListTemplateType.WebPageLibrary))
					set = GetPropertySetByName(MeetingSiteDocLibNoFolderAndNoContentTypePropertySetName);
				else if (baseType == SPBaseType.DocumentLibrary)
					set = GetPropertySetByName(MeetingSiteDocLibPropertySetName);
				else 
					set = GetPropertySetByName(MeetingSiteListPropertySetName);

				// When the meeting-site set of that name does not exist in the store, the same
				// list falls back to the ordinary mapping.
				if (set == null) set = ListPropertySet(baseType, type, false);

				return set;
			}

            // not MeetingSite
			if (baseType == SPBaseType.Survey)
				return GetPropertySetByName(SurveyPropertySetName);
			if (baseType == SPBaseType.DiscussionBoard)
				return GetPropertySetByName(DiscussionBoardPropertySetName);
			if (baseType == SPBaseType.GenericList &&
				type == SPListTemplateType.UserInformation)
				return GetPropertySetByName(ListWithAttachmentsAndNoContentTypePropertySetName);
			// && binds tighter than ||, so every Issue list gets the with-attachments set whatever
			// its template.
			if (baseType == SPBaseType.Issue ||
				(baseType == SPBaseType.GenericList &&
					type != SPListTemplateType.TextBox &&
					type != SPListTemplateType.Events &&
					type != SPListTemplateType.LanguageAndTranslators))
				return GetPropertySetByName(ListWithAttachmentsPropertySetName);
			if (baseType == SPBaseType.GenericList)
			{
				if (type == SPListTemplateType.Events ||
					type == SPListTemplateType.LanguageAndTranslators)
					return GetPropertySetByName(ListWithAttachmentsAndNoFoldersPropertySetName);
			}
			// Catalog and web-page-library templates get the set without folders and content
			// types; other document libraries fall through to the check below.
			if (baseType == SPBaseType.DocumentLibrary)
			{
				if (type == SPListTemplateType.ListTemplateCatalog ||
				    type == SPListTemplateType.WebPartCatalog || 
					type == SPListTemplateType.WebTemplateCatalog || 
					type == SPListTemplateType.WebPageLibrary)
					return GetPropertySetByName(DocLibNoFolderAndNoContentTypePropertySetName);
			}
			if (baseType == SPBaseType.DocumentLibrary)
				return GetPropertySetByName(DocLibPropertySetName);
			// Any base type not matched above, such as a GenericList with the TextBox template,
			// gets the plain list set.
			return GetPropertySetByName(ListPropertySetName);
		}

		public InfoItemPropertySet AreaListingCompositePropertySet
		{
			get { return GetPropertySetByName(AreaListingsCompositePropertySetName); }
		}

		public InfoItemPropertySet SitePropertySet
		{
			get { return GetPropertySetByName(SitePropertySetName); }
		}

		public InfoItemPropertySet VirtualServerPropertySet
		{
			get
			{
				InfoItemPropertySet result = GetPropertySetByName(VirtualServerPropertySetName)
				                             ??
				                             // Use the old one in old migration-projects that does not have the children list
				                             DefaultCompositePropertySet;

				return result;
			}
		}

		public InfoItemPropertySet SiteChildrenPropertySet
		{
			get { return GetPropertySetByName(SiteChildrenPropertySetName); }
		}

		/// <summary>
		/// The reader lock waits with no timeout (-1) and is released in finally even if the query
		/// throws. The first set with an exactly equal name is returned, or null when none has it.
		/// </summary>
		private InfoItemPropertySet GetPropertySetByName(string name)
		{
			try
			{
				_propertySetsRWLock.AcquireReaderLock(-1);

				return (from propertySet in _propertySets where propertySet.Name == name select propertySet).FirstOrDefault();
			}
			finally
			{
				_propertySetsRWLock.ReleaseReaderLock();
			}
		}
		#endregion

		public override Type StartDeleteItemCommandType
		{
			get { return typeof (StartDeleteSPS2003ItemCommand); }
		}


		public override Type StartRenameItemCommandType
		{
			get { return typeof (StartRenameSPS2003ItemCommand); }
		}

		public override IEnumerable<String> ValidHyperLinkProtocols
		{
			get { return Constants.SPSHyperLinkAllowedProtocols; }
		}

		public override bool EnableMetaDataEditor
		{
			get
			{
				// The editor is enabled when the store has items, or when any composite below a
				// root is not a site and is neither broken nor deleted.
				if (NumItems > 0) return true;

				foreach (CompositeInfoItem root in _roots)
				foreach (CompositeInfoItem compositeInfoItem in root.AllCompositeDescendants)
					if (!(compositeInfoItem is SPS2003Site) && !compositeInfoItem.IsBroken && !compositeInfoItem.IsDeleted) return true;
				return false;
			}
		}

		#endregion

		#region site templates

		private void RaiseSiteTemplateAdded(object sender, SPS2003SiteTemplateEventArgs e)
		{
			// The event is raised only when someone has subscribed.
			if (SiteTemplateAdded != null) SiteTemplateAdded.Invoke(sender, e);
		}

		internal void AddSiteTemplate(SPS2003SiteTemplate siteTemplate)
		{
			if (siteTemplate == null) throw new NullReferenceException("siteTemplate");

			// A template already in the collection is rejected before it is added, so the added
			// event fires once for each distinct template.
			if (_siteTemplates.Contains(siteTemplate)) throw new DEUnexpectedException("siteTemplate");

			_siteTemplates.Add(siteTemplate);

			RaiseSiteTemplateAdded(this, new SPS2003SiteTemplateEventArgs(siteTemplate));
		}

		public IEnumerable<SPS2003SiteTemplate> SiteTemplates
		{
			get { return _siteTemplates; }
		}

		public SPS2003SiteTemplate GetSiteTemplateByName(string name, bool areaTemplate, int languageId)
		{
			// Hidden templates are skipped, a languageId of -1 matches any language, and
			// areaTemplate picks portal templates when true and WSS templates when false; the
			// first match or null is returned.
			return (from template in _siteTemplates where !template.IsHidden where languageId == -1 || template.LanguageID == languageId where template.Name == name where template.IsPortal && areaTemplate || !template.IsPortal && !areaTemplate select template).FirstOrDefault();
		}

		public IEnumerable<SPS2003SiteTemplate> WssSiteTemplates
		{
			get { return from template in _siteTemplates where !template.IsHidden where !template.IsPortal select template; }
		}

		public IEnumerable<SPS2003SiteTemplate> PortalSiteTemplates
		{
			get { return from template in _siteTemplates where !template.IsHidden where template.IsPortal select template; }
		}

		/// <summary>
		/// Returns the Global Site Template to use with the passed <c>site</c>.
		/// </summary>
		internal SPS2003GlobalSiteTemplate GetGlobalSiteTemplate(SPS2003Site site)
		{
			// With no template or an empty feature id, the feature id becomes Guid.Empty. new Guid
			// throws FormatException on a string that is not a Guid.
			var webTemplateFeatureId = (site.Template == null || String.IsNullOrEmpty(site.Template.WebTemplateFeatureId)) ? Guid.Empty : new Guid(site.Template.WebTemplateFeatureId);
			var configurationId = (site.Template == null) ? 0 : site.Template.ConfigurationId;
			var languageId = (site.Language == null) ? -1 : site.Language.LanguageId;
			// getBaseTemplate is true, so only the template id, configuration id and language
			// decide the match; the name and feature id are not used on that path.
			return GetGlobalSiteTemplate(site.TemplateId, configurationId, site.Name, webTemplateFeatureId, languageId, true);
		}

		/// <summary>
		/// Returns the global site template for the given tempalte given arguments.
		/// </summary>
		internal SPS2003GlobalSiteTemplate GetGlobalSiteTemplate(int templateId, int configurationId, string templateName, Guid webTemplateFeatureId, int languageId, bool getBaseTemplate)
		{
			SPS2003GlobalSiteTemplate result = null;

			// Repository order matters, because ties are settled by which template is met first or
			// last.
			foreach (var siteTemplate in _siteTemplateRepository.OfType<SPS2003GlobalSiteTemplate>())
			{
				if (getBaseTemplate)
				{
					if (siteTemplate.TemplateId == templateId && (languageId == -1 || siteTemplate.LanguageId == languageId || siteTemplate.LanguageId == -1))
					{
						result = siteTemplate;
						// In base mode the result is replaced on every id and language match and
						// the loop stops at one whose configuration also matches. For templates A
						// (id 1, config 0) and B (id 1, config 2), config 2 gives B, and config 5
						// also gives B, the last match.
						if (siteTemplate.ConfigurationId == configurationId) break;
					}
				}
				else
				{
					// Without a feature id the match needs the template id, the name and the
					// language. With a feature id, only the feature id and the language are
					// compared. Both paths stop at the first match.
					if (webTemplateFeatureId == Guid.Empty)
					{
						if (siteTemplate.TemplateId == templateId && siteTemplate.Name == templateName && (languageId == -1 || siteTemplate.LanguageId == languageId || siteTemplate.LanguageId == -1))
						{
							result = siteTemplate;
							break;
						}
					}
					else if (siteTemplate.WebTemplateFeatureId == webTemplateFeatureId &&
					         (languageId == -1 || siteTemplate.LanguageId == languageId || siteTemplate.LanguageId == -1))
					{
						result = siteTemplate;
						break;
					}
				}
			}
			// A null result is logged, and callers receive null.
			if (result == null) Log.WriteLine(this, "No global site template found for Template ID:'{0}' - Language:'{1}'", templateId, languageId);

			return result;
		}

		/// <summary>
		/// A repository containing the global site templates.
		/// </summary>
		internal SPS2003GlobalSiteTemplateRepository SiteTemplateRepository
		{
			get { return _siteTemplateRepository; }
		}

		public virtual bool IsCreatableListType(int type)
		{
			return true;
		}
		#endregion

		#region languages


		private void RaiseLanguageAdded(object sender, SPS2003LanguageEventArgs e)
		{
			if (LanguageAdded != null) LanguageAdded.Invoke(sender, e);
		}

		internal void AddLanguage(SPS2003Language language)
		{
			// As with site templates, null and duplicate languages are rejected, so LanguageAdded
			// fires once per distinct language.
			if (language == null) throw new NullReferenceException("language");

			if (_languages.Contains(language)) throw new DEUnexpectedException("language");

			_languages.Add(language);

			RaiseLanguageAdded(this, new SPS2003LanguageEventArgs(language));
		}

		public IEnumerable<SPS2003Language> LanguageCollection
		{
			// ToArray hands out a copy, so callers can enumerate it while languages are still
			// being added.
			get { return _languages.ToArray(); }
		}

		public SPS2003Language GetLanguageById(int id)
		{
			// Returns the first language with that id, or null.
			return _languages.FirstOrDefault(language => language.LanguageId == id);
		}
		#endregion

		#region network configurations

		internal virtual SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
		{
			// The wrapper is marked as SharePoint 2003 before it is returned; the method is
			// virtual so derived stores can create their own.
			return new SPS2003NetworkConfigurationWrapper(serverName, userName, password){SharePointType = SharePointType.SP2003};
		}

		internal void SetNetworkConfiguration(SPS2003NetworkConfigurationWrapper networkConfigurationWrapper)
		{
			// A null argument with no stored wrapper does nothing.
			if (networkConfigurationWrapper == null)
			{
				// A null argument clears the stored wrapper and tells any listener of its
				// removal.
				if (_networkConfigurationWrapper != null)
				{
					// The removed event is raised before the handler is detached and the field
					// cleared, so listeners still see the old wrapper in the event args.
					RaiseNetworkConfigurationRemoved(this, new NetworkConfigurationEventArgs(_networkConfigurationWrapper));
					_networkConfigurationWrapper.Modified -= OnNetworkConfigurationWrapperModified;
					_networkConfigurationWrapper = null;
				}
				return;
			}

			// Replacing an existing wrapper only detaches it; NetworkConfigurationRemoved is
			// raised only by the null-argument path.
			if (_networkConfigurationWrapper != null)
			{
				_networkConfigurationWrapper.Modified -= OnNetworkConfigurationWrapperModified;
				_networkConfigurationWrapper = null;
			}

			_networkConfigurationWrapper = networkConfigurationWrapper;
			// Subscribing here is what makes edits to the wrapper reach
			// NetworkConfigurationModified subscribers through
			// OnNetworkConfigurationWrapperModified.
			_networkConfigurationWrapper.Modified += OnNetworkConfigurationWrapperModified;
		}

		private void OnNetworkConfigurationWrapperModified(object sender, NetworkConfigurationEventArgs e)
		{
			if (NetworkConfigurationModified != null) NetworkConfigurationModified.Invoke(sender, e);
		}

		private void RaiseNetworkConfigurationRemoved(object sender, NetworkConfigurationEventArgs e)
		{
			if (NetworkConfigurationRemoved != null) NetworkConfigurationRemoved.Invoke(sender, e);
		}

		public SPS2003NetworkConfigurationWrapper NetworkConfiguration
		{
			get { return _networkConfigurationWrapper; }
		}
		#endregion

		#region properties

		/// <summary>
		/// Lists undeletable properties that would be lost (in the current set but not the assigned
		/// one) and those newly brought in (in the assigned set but not the current one), compared
		/// with ContainSimilar. Each loop has its own try, so a failure is logged, the other loop
		/// still runs, and the partly filled lists are kept.
		/// </summary>
		public void GetUndeletedPropertiesOnAssign(InfoItemPropertySet currentSet, InfoItemPropertySet assignedSet, out List<InfoItemProperty> currentUndeletableProperties, out List<InfoItemProperty> additionalUndeletableAssignedProperties)
		{
			currentUndeletableProperties = new List<InfoItemProperty>();
			additionalUndeletableAssignedProperties = new List<InfoItemProperty>();
			try
			{
				foreach (InfoItemProperty currentProp in currentSet)
				{
					if (!currentProp.CanBeDeleted && !assignedSet.ContainSimilar(currentProp))
						currentUndeletableProperties.Add(currentProp);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed collecting undeletable properties that exists in the current set, {0}, but not in the assigned set, {1}", currentSet.Name, assignedSet.Name, ex);
			}

			try
			{
				foreach (InfoItemProperty assignedProp in assignedSet)
				{
					if (!assignedProp.CanBeDeleted && !currentSet.ContainSimilar(assignedProp))
						additionalUndeletableAssignedProperties.Add(assignedProp);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed collecting undeletable properties that are assigned to the current set, {0}, assigned set, {1}", currentSet.Name, assignedSet.Name, ex);
			}
		}

		public InfoItemPropertySet CreatePropertySet(SPS2003SiteTemplateList templateList)
		{
			return CreatePropertySet(templateList, String.Empty);
		}

		public InfoItemPropertySet CreatePropertySet(SPS2003SiteTemplateList templateList, string listUrl)
		{
			// The template's property set is duplicated, so the new set does not share property
			// objects with the template; the template's composite type is kept.
			return base.CreatePropertySet(templateList.PropertySet.DuplicatePropertySet(), templateList.PropertySet.CompositeType, listUrl);
		}

		public static int CreatePropertySetCompositeType(int baseType, int serverTemplate)
		{
			// The base type fills the digits above 10^8 and the server template the lower eight.
			// Base type 1 with template 101 gives 100000101. An int overflows once the base type
			// goes past 21.
			return baseType * Convert.ToInt32(Math.Pow(10, 8)) + serverTemplate;
		}

		public static void GetPropertySetBaseTypeAndServerTemplate(int compositeType, out int baseType, out int serverTemplate)
		{
			// Splits the value back with division and remainder: 100000101 gives base type 1 and
			// template 101. This holds only when the server template is between 0 and 99999999.
			baseType = compositeType / Convert.ToInt32(Math.Pow(10, 8));
			serverTemplate = compositeType % Convert.ToInt32(Math.Pow(10, 8));
		}


		internal static InfoItemPropertySet GetFolderPropertySet(CompositeInfoItem parent)
		{
			// Items inside a folder use the children property set of the folder's parent list; any
			// other parent gives null.
			if (parent is SPS2003Folder)
				return ((SPS2003Folder)parent).GetParentList().ChildrenPropertySet;

			return null;
		}
		#endregion

		public override bool PropertyIsReadOnly(InfoItemCollection items, InfoItemProperty prop)
		{
			bool isProtected = false;
			// The selection counts as protected when any item is a folder that is not also a list.
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i] is SPS2003Folder && !(items[i] is SPS2003BaseList))
				{
					isProtected = true;
					break;
				}
			}

			// For a protected selection every property is read-only except author, created,
			// "Editor" and last modified. Unprotected selections leave all properties editable.
			if (isProtected
			    && (prop.Name != DocLibAuthorPropertyName)
			    && (prop.Name != DocLibCreatedPropertyName)
			    && (prop.Name != "Editor")
			    && (prop.Name != DocLibLastModifiedPropertyName)) return true;

			return false;
		}
	}
}
