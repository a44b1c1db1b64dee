/*
 * Defines four serializable snapshot classes holding the settings of SPS2003 site templates, site
 * template lists and virtual servers. Each class has a parameterless constructor for serializers
 * and a constructor that copies fields from its source object. Reference values such as arrays and
 * lists are assigned, not copied, so they are shared with the source.
 */
using System;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.Collections.Generic;

namespace Talnelio.DE2.SPS2003
{

    #region Site Template Extra Data

    [Serializable]
    public class SPS2003SiteTemplateExtraData
    {
        public uint LanguageID = 1033;
        public bool IsPortal = false;
        public Guid[] AssociatedSiteFeatures;
        public string WebTemplateFeatureId = null;
        public int ConfigurationId = 0;
        public List<SPContentTypeData> ContentTypes;
        public string BaseTemplateName = null;
        public List<Guid> WebFeatures;
        public SPS2003SiteTemplateExtraData()
        {
        }
        public SPS2003SiteTemplateExtraData(SPS2003SiteTemplate template)
        {
            // A null template leaves the defaults, for example LanguageID 1033, IsPortal false and
            // null feature lists.
            if (template != null)
            {
                IsPortal = template.IsPortal;
                LanguageID = template.LanguageID;
                AssociatedSiteFeatures = template.AssociatedSiteFeatures;
                WebTemplateFeatureId = template.WebTemplateFeatureId;
                ConfigurationId = template.ConfigurationId;
                ContentTypes = template.ContentTypes;
                BaseTemplateName = template.BaseTemplateName;
                WebFeatures = template.WebFeatures;
            }

        }
    }
    #endregion

    #region SPS2003SiteTemplateListExtraData
    [Serializable]
    public class SPS2003SiteTemplateListExtraData
    {
        public int BaseType;
        public bool SupportsVersions = false;
        public bool AllowAttachments = false;
        public bool  ContentApproval = false;
        public bool AllowMultipleResponses = false;
        public bool RequireCheckOut = false;
        public bool SupportContentType = false;
        public List<string> contentTypesId;
        public SPS2003SiteTemplateListExtraData()
        {
        }
        /// <summary>
        /// There is no null check, so listTemplate must be non-null.
        /// </summary>
        public SPS2003SiteTemplateListExtraData(SPS2003SiteTemplateList listTemplate)
        {
            BaseType = listTemplate.BaseType;
            SupportsVersions = listTemplate.SupportsVersions;
            AllowAttachments = listTemplate.AllowAttachments;
            ContentApproval = listTemplate.ContentApproval;
            AllowMultipleResponses = listTemplate.AllowMultipleResponses;
            RequireCheckOut = listTemplate.RequireCheckOut;
            this.SupportContentType = listTemplate.SupportContentType;
        }
    }
    #endregion

    #region SPS2003SiteTemplateListExtraDataNew
    [Serializable]
    [System.Xml.Serialization.XmlRoot("SPS2003SiteTemplateListExtraData")]
    public class SPS2003SiteTemplateListExtraDataNew
    {
        public int BaseType;
        public bool SupportsVersions;
        public bool AllowAttachments;
        public bool ContentApproval;
        public bool AllowMultipleResponses;
        /// <summary>
        /// Defaults to true when this object is built by the parameterless constructor or filled by
        /// a serializer.
        /// </summary>
        public bool CanBeDeleted = true;

        public bool SupportFolders;
        public bool CanSupportFolders;
        public bool IsCatalog;
        public Guid FeatureId;
        public bool SupportMinorVersions;
        public bool EnableQuickLaunch;
        public bool RequireCheckOut = false;
        public bool SupportContentType = false;
        /// <summary>
        /// Stored as a plain int copied from the list template.
        /// </summary>
        public int DraftVersionVisibility;
        public List<string> ContentTypesId;

        public SPS2003SiteTemplateListExtraDataNew()
        {
        }
        public SPS2003SiteTemplateListExtraDataNew(SPS2003SiteTemplateList listTemplate)
        {
            BaseType = listTemplate.BaseType;
            SupportsVersions = listTemplate.SupportsVersions;
            AllowAttachments = listTemplate.AllowAttachments;
            ContentApproval = listTemplate.ContentApproval;
            AllowMultipleResponses = listTemplate.AllowMultipleResponses;
            CanBeDeleted =  listTemplate.CanBeDeleted; 
            SupportFolders = listTemplate.SupportFolders;
            CanSupportFolders = listTemplate.CanSupportFolders;
            IsCatalog = listTemplate.IsCatalog;
            FeatureId = listTemplate.FeatureId;
            SupportMinorVersions = listTemplate.SupportMinorVersions;
            EnableQuickLaunch = listTemplate.EnableQuickLaunch;
            this.RequireCheckOut = listTemplate.RequireCheckOut;
            this.SupportContentType = listTemplate.SupportContentType;
            this.DraftVersionVisibility = listTemplate.DraftVersionVisibility;
            this.ContentTypesId = listTemplate.ContentTypesId;
        }
    }
    #endregion

    #region SPS2003VirtualServerExtraData
    [Serializable]
    public class SPS2003VirtualServerExtraData
    {
        public string[] BlockedExtensions = null;
        public long MaxFileSize;
        public SPS2003VirtualServerExtraData()
        {
        }
        public SPS2003VirtualServerExtraData(SPS2003VirtualServer virtualServer)
        {
            // A null server leaves BlockedExtensions null and MaxFileSize 0.
            if (virtualServer != null)
            {
                MaxFileSize = virtualServer.MaxFileSize;
                BlockedExtensions = virtualServer.BlockedExtensions;
            }
        }
    }
    #endregion
}
