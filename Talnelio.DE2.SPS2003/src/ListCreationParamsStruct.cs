/*
 * Gathers the settings for creating a list into one mutable struct of public fields. These run
 * from info store, parent site and GUIDs to template numbers and flags for versioning, approval,
 * folders and quick launch.
 */
using System;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.SPS2003
{
    public struct ListCreationParamsStruct
    {
        public SPS2003InfoStore infoStore;
        public SPS2003Site parent;
        public string url;
        public string name;
        public Guid guid;
        public InfoItemPropertySet propertySet;
        public InfoItemPropertySet childrenPropertySet;
        public bool automaticallyCreated;
        public int serverTemplate;
        public int baseType;
        public bool canListBeDeleted;
        public bool supportsAttachments;
        public bool contentApproval;
        public bool supportsVersions;
        public bool allowMultipleResponses;
        public bool supportFolders;
        public bool enableMinorVersion;
        public Guid featureId;
        public bool enableQuickLaunch;
        public string description;
        public bool requireCheckout;
        public bool supportContentType;
        public int draftVersionVisibility;
        public string displayName;
        public bool allowFolderCreation;
        public string title;
        public int language;
        /// <summary>
        /// Being a struct, each copy shares this list reference, and a default value leaves it
        /// null, like every reference field here.
        /// </summary>
        public List<string> ContentTypesId;
        public Guid RootFolderId;
    }
}
