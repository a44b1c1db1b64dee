/*
 * Describes a list template and the settings of a list made from it as one data contract: naming
 * and URLs, owning feature, field XML, numeric template and type codes, visibility, versioning,
 * moderation, folder and content type options.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class RSListTemplate
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool MultipleDataList { get; set; }
        [DataMember]
        public string QuickLaunchUrl { get; set; }
        /// <summary>
        /// Holds Guid.Empty unless set, because Guid is a value type and cannot be null.
        /// </summary>
        [DataMember]
        public Guid FeatureId { get; set; }
        [DataMember]
        public string FieldsXml { get; set; }
        [DataMember]
        public bool IsHiddenList { get; set; }
        /// <summary>
        /// ServerTemplate, BaseType, Language and DraftVisibilityType are plain integers and stay 0
        /// when neither set in code nor present in the message.
        /// </summary>
        [DataMember]
        public int ServerTemplate { get; set; }
        [DataMember]
        public int BaseType { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public bool IsHidden { get; set; }
        [DataMember]
        public bool IsCustom { get; set; }
        [DataMember]
        public string ImageUrl { get; set; }
        [DataMember]
        public int Language { get; set; }
        [DataMember]
        public bool EnableQuickLaunch { get; set; }
        [DataMember]
        public bool AllowFolderCreation { get; set; }
        [DataMember]
        public bool IsUnique { get; set; }
        [DataMember]
        public bool RootWebOnly { get; set; }
        [DataMember]
        public bool IsCatalog { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public bool RequireCheckOut { get; set; }
        [DataMember]
        public bool EnableVersioning { get; set; }
        [DataMember]
        public bool EnableMinorVersion { get; set; }
        [DataMember]
        public bool DisableAttachments { get; set; }
        [DataMember]
        public bool EnableModeration { get; set; }
        /// <summary>
        /// FolderCreation is serialized separately from AllowFolderCreation; nothing in the
        /// contract keeps the two in step.
        /// </summary>
        [DataMember]
        public bool FolderCreation { get; set; }
        [DataMember]
        public bool EnableContentTypes { get; set; }
        [DataMember]
        public bool AllowMultipleResponses { get; set; }
        [DataMember]
        public int DraftVisibilityType { get; set; }
        /// <summary>
        /// The only collection member here; it is null unless assigned or sent, so readers should
        /// check it before enumerating.
        /// </summary>
        [DataMember]
        public List<string> ContentTypesId { get; set; }
    }
}
