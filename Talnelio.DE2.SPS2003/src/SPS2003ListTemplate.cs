/*
 * Represents a list template item. The constructor copies title, display name, response setting,
 * language and the folder-creation flag from the creation parameters while Initializing is held
 * true. Folder support is then derived from the info store type, the base type and that flag, and
 * DisplayName and Language return the values captured at construction.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003ListTemplate : SPS2003BaseList
    {
        private readonly bool _canSupportFolders;
        private readonly int _language;

        private readonly string _displayName = "";

        public SPS2003ListTemplate(ListCreationParamsStruct listCreationParams)
            : base(listCreationParams)
        {
            Initializing = true;

            Title = listCreationParams.title;
            _displayName = listCreationParams.displayName;
            // Assigned through the setter, so the value is dropped when the property set lacks the
            // property.
            AllowMultipleResponses = listCreationParams.allowMultipleResponses;
            _language = listCreationParams.language;

            // Kept separately because CanSupportFolders uses it only as the last fallback.
            _canSupportFolders = listCreationParams.allowFolderCreation;

            Initializing = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can have multiple user responses.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can have multiple user responses; otherwise, <c>false</c>.
        /// </value>
        public bool AllowMultipleResponses
        {
            get
            {
                if (PropertySet[SPS2003InfoStore.AllowMultiResponsesProperty.Name] == null) return false;
                return (bool)Properties[SPS2003InfoStore.AllowMultiResponsesProperty.Name];
            }
            set
            {
                if (PropertySet[SPS2003InfoStore.AllowMultiResponsesProperty.Name] == null) return;
                object currentValue = Properties[SPS2003InfoStore.AllowMultiResponsesProperty.Name];
                if (currentValue == null || ((bool)currentValue != value))
                {
                    SetPropertyValue(SPS2003InfoStore.AllowMultiResponsesProperty.Name, value);
                }
            }
        }


        /// <summary>
        /// List templates never report support for assigning folder metadata.
        /// </summary>
        public override bool SupportsAssignFolderMetadata
        {
            get { return false; }
        }

        public string RelativePath { get; set; }

        /// <summary>
        /// Fixed at construction; the base DisplayName is not consulted.
        /// </summary>
        public override string DisplayName { get { return _displayName; } }

        public override bool CanSupportFolders
        {
            get
            {
                // For an SPS2003 info store this check alone decides: document libraries support
                // folders and every other base type does not.
                if (_infoStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    if (BaseType == (int)SPBaseType.DocumentLibrary)
                        return true;
                    else
                        return false;
                }

                if (_infoStore.InfoStoreType == InfoStoreType.SPS2003
                    && ServerTemplate == (int)SPListTemplateType.GanttTasks)
                {
                    return true;
                }

                if (_infoStore.InfoStoreType == InfoStoreType.SPS2003
                    && ServerTemplate == (int)SPListTemplateType.WebPageLibrary)
                {
                    return true;
                }
                else if (_infoStore.InfoStoreType == InfoStoreType.SPS2003
                    && ServerTemplate == (int)SPListTemplateType.Events)
                {
                    return false;
                }

                // For other store types the SPS2003 checks above do not match, so discussion
                // boards return false and any other list returns the allowFolderCreation value
                // given at construction.
                if (BaseType == (int)SPBaseType.DiscussionBoard)
                {
                    return false;
                }

                return _canSupportFolders;
            }
        }

        /// <summary>
        /// Indicates if this list is a site catalog list
        /// </summary>
        public bool IsCatalog { get; set; }

        /// <summary>
        /// The language ID of the site this list belongs to.
        /// </summary>
        public int Language
        {
            get
            {
                return _language;
            }
        }
    }
}
