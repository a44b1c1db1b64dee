/*
 * Copies the settings of an SPS2003 list or list template into a serializable holder of public
 * fields. Its one working constructor reads an SPS2003BaseList and copies some values only for
 * certain subtypes: RelativePath, IsUnique, Language and CanSupportFolders for
 * SPS2003ListTemplate, AllowMultiResponses for SPS2003List too, and DraftVersionVisibility only
 * for SPS2003DocumentLibrary. Fields that have no source value keep the defaults set here, for
 * example Language 1033 and EnableMinorVersion true.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.RssSettings;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Every field is public, so a snapshot keeps only what is assigned here or by a serializer.
	/// </summary>
	[Serializable]
	public class SPS2003ListExtraData
	{
        public Guid OldGuid = Guid.Empty;
	    public bool IsMigrationAPIMigratedItem;
		public string SourceXml;
		public string RelatedProeprtyMapping = string.Empty;
		public string RelativePath = "";
		public string ManagerXml = "";				
		public bool CanBeDeleted = false;
		public bool MultipleDataList = true;
		public bool AllowMultiResponses = false;
	    public bool EnableMinorVersion = true;
		public bool IsCatalog = false;
		public bool IsUnique = false;
		public bool RootSiteOnly = false;
		public bool IsHidden = false;
		public bool SupportFolders = false;
		public bool CanSupportFolders = false;
		public Guid FeatureId;
		public bool EnableQuickLaunch = false;
		public bool RequireCheckOut = false;
		public bool SupportContentType = false;
		public string CreateDescription = string.Empty;
		
		public SPHandlerViewCollection Views = null;
		public ListHandleViews HandleViews = ListHandleViews.Nothing;

		public int Language = 1033;
		public FeatureScopeEnum FeatureScope = FeatureScopeEnum.ScopeInvalid;
		
		public List<InfoPathTemplate> Templates = null;
		public InfoPathTemplateHandling TemplatesHandling = InfoPathTemplateHandling.None;
		
		public List<string> ContentTypeOrder = null;
		public List<String> ContentTypesId;
//Draft Version
		public DraftVisibilityType DraftVersionVisibility;
//RSS
		public SPRssSettings RssSettings;
//Default MetaData
		public List<MetaDataDefaults> MetaDataDefault = null;
		public Guid RootFolderId;
		/// <summary>
		/// Leaves every field at its initializer, giving serializers an instance they can fill.
		/// </summary>
		public SPS2003ListExtraData()
		{
		}
		
		public SPS2003ListExtraData(SPS2003BaseList list)
		{
			this.CanBeDeleted = list.CanListBeDeleted;

			// Template-only values; for any other list type these keep their defaults, for example
			// Language stays 1033 and IsUnique false.
			if (list is SPS2003ListTemplate)
			{
				this.RelativePath = ((SPS2003ListTemplate) list).RelativePath;
				this.IsUnique = list.IsUnique;
				this.RootSiteOnly = list.RootSiteOnly;
				this.IsHidden = list.IsHidden;
				this.AllowMultiResponses = ((SPS2003ListTemplate)list).AllowMultipleResponses;
				this.IsCatalog = ((SPS2003ListTemplate)list).IsCatalog;
				this.Language = ((SPS2003ListTemplate)list).Language;
			}
			else if (list is SPS2003List)
			{
				// A plain list carries only the multiple-response flag from this group, so
				// RelativePath stays an empty string.
				this.AllowMultiResponses = ((SPS2003List)list).AllowMultipleResponses;
			}

            this.ContentTypesId = list.ContentTypesId;
			this.ManagerXml = list.ManagerXml;
			this.MultipleDataList = list.MultipleDataList;
			this.FeatureScope = list.FeatureScope;
			this.SupportFolders = list.SupportFolders;
			this.EnableMinorVersion = list.EnableMinorVersion;
            this.EnableQuickLaunch = list.EnableQuickLaunch;
            this.RequireCheckOut = list.RequireCheckOut;
            this.SupportContentType = list.SupportContentType;
			
			// Only templates supply CanSupportFolders; every other list type keeps false.
			if (list is SPS2003ListTemplate)
			{
				this.CanSupportFolders = list.CanSupportFolders;
			}
			
			this.FeatureId = list.FeatureId;
			// Reference type fields like Views and ContentTypesId are assigned, not copied, so
			// this object and the list share those instances.
			this.Views = list.Views;
			this.HandleViews = list.HandleViewsOption;
			// The source XML object is turned into a string so this field can be stored as text.
			if (list.SourceXml != null)
			{
				this.SourceXml = Talnelio.Common.Utils.SerializeToXml(list.SourceXml);
			}
			
			if (!string.IsNullOrEmpty(list.RelatedPropertyMapping))
			{
				this.RelatedProeprtyMapping = list.RelatedPropertyMapping;
			}

            // An empty source Guid keeps the field's Guid.Empty default, so no Guid is ever stored
            // twice.
            if (list.OldGuid != Guid.Empty)
            {
                this.OldGuid = list.OldGuid; 
            }

			// Copies the items into a new list, so later adds or removes on the source list do not
			// show here; list.Templates must be non-null, because the List constructor throws on
			// null.
			this.Templates = new List<InfoPathTemplate>(list.Templates);
			this.TemplatesHandling = list.TemplatesHandlingOption;
			
			if (list.ContentTypeOrder != null)
			{
				this.ContentTypeOrder = new List<string>(list.ContentTypeOrder);
			}
			
			// Only document libraries carry draft visibility; for other lists the field keeps its
			// enum default.
			if (list is SPS2003DocumentLibrary)
			{
				this.DraftVersionVisibility = list.DraftVersionVisibility;
			}
			
			if(list.RssSettings!=null)
			{
				this.RssSettings=list.RssSettings;
			}

            if (list.MetaDataDefaults!=null)
            {
                //MetaDataDefaults
                this.MetaDataDefault = list.MetaDataDefaults;
            }

            if (list.RootFolderId != Guid.Empty)
            {
                this.RootFolderId = list.RootFolderId; 
            }


             // Copied with no condition, unlike the guarded fields above it.
             IsMigrationAPIMigratedItem = list.IsMigrationAPIMigratedItem;

		}
	}
}
