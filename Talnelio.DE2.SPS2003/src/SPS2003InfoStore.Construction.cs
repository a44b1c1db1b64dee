/*
 * Sets up an InfoStore over SharePoint-style sites: fixed property and property-set names,
 * construction, closing, connecting-user lookup and a table of built-in property rules. The
 * constructor sets base flags, initializes string resources, clears the SqlDbBoundary cache, then
 * creates a global site template repository and registers it as a root item. ConcreteCloseStore
 * reverses that registration before handing off to the base close. GetConnectingUser builds an
 * identity string from the network configuration's target credentials, falling back to the process
 * identity. FillBuiltInPropertyRules is not called during construction, so SPSBuiltInPropertyRules
 * stays empty until something invokes it.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.Collection;
using Talnelio.Common.Db;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003InfoStore : InfoStore
    {
        #region Area Listing Constants

        #region Public Constants

        /// <summary>
        /// Eight of these values (ID, Author, Last Modified, Created Date, FileLeafRef,
        /// FileSizeDisplay, Owner, SPSDescription) are also the keys that FillBuiltInPropertyRules
        /// registers, so changing a value here changes which property those rules match.
        /// </summary>
        public const string DocLibAuthorPropertyName = "Author";
        public const string DocLibFileSizeDisplayName = "FileSizeDisplay";
        public const string DocLibLastModifiedPropertyName = "Last Modified";
        public const string DocLibCreatedPropertyName = "Created Date";
        public const string DocLibTitlePropertyName = "Title";
        public const string DocLibFileLeafRefPropertyName = "FileLeafRef";
        public const string DocLibIdPropertyName = "ID";
        public const string DocLibOwnerPropertyName = "Owner";
        public const string DocLibSPSDescriptionPropertyName = "SPSDescription";
        public const string DocLibLinkTitlePropertyName = "LinkTitle";
        public const string AreaListingUrlName = "url";
        public const int MaxCompleteUrlLen = 260;

        #endregion

        private List<string> _areaListingTypeValues;
        private List<string> _areaListingStatusValues;
        private SPS2003InfoItemProperty AreaListingTitle;
        private SPS2003InfoItemProperty AreaListingUrl;
        private SPS2003InfoItemProperty AreaListingType;
        private SPS2003InfoItemProperty AreaListingStatus;
        private SPS2003InfoItemProperty AreaListingSmallIconUrl;
        private SPS2003InfoItemProperty AreaListingDescription;
        private SPS2003InfoItemProperty AreaListingPersonGuid;
        private SPS2003InfoItemProperty AreaListingPersonEmail;
        private SPS2003InfoItemProperty AreaListingPersonSID;
        private SPS2003InfoItemProperty AreaListingPersonPreferredName;
        private SPS2003InfoItemProperty AreaListingAppearanceDate;
        private SPS2003InfoItemProperty AreaListingExpirationDate;
        private SPS2003InfoItemProperty AreaListingCreationDate;
        private SPS2003InfoItemProperty AreaListingLastModified;
        private SPS2003InfoItemProperty AreaListingLargeIconUrl;
        private SPS2003InfoItemProperty AreaListingOrder;
        private SPS2003InfoItemProperty AreaListingGroupId;
        private SPS2003InfoItemProperty AreaListingBool1;
        private SPS2003InfoItemProperty AreaListingBool2;
        private SPS2003InfoItemProperty AreaListingBool3;
        private SPS2003InfoItemProperty AreaListingNVarChar1;
        private SPS2003InfoItemProperty AreaListingNVarChar2;
        private SPS2003InfoItemProperty AreaListingNVarChar3;
        private SPS2003InfoItemProperty AreaListingNVarChar4;
        private SPS2003InfoItemProperty AreaListingInt1;
        private SPS2003InfoItemProperty AreaListingInt2;
        private SPS2003InfoItemProperty AreaListingInt3;
        private SPS2003InfoItemProperty AreaListingDatetime1;
        private SPS2003InfoItemProperty AreaListingNText1;
        private SPS2003InfoItemProperty AreaListingBestBet;
        private SPS2003InfoItemProperty AreaListingLastModifiedBy;

        #endregion

        #region Events

        public event EventHandler<SPS2003SiteTemplateEventArgs> SiteTemplateAdded;
        public event EventHandler<SPS2003SiteTemplateEventArgs> SiteTemplateRemoved;
        public event EventHandler<SPS2003SiteTemplateEventArgs> SiteTemplateModified;

        public event EventHandler<SPS2003LanguageEventArgs> LanguageAdded;
        public event EventHandler<SPS2003LanguageEventArgs> LanguageRemoved;

        public event NetworkConfigurationEventHandler NetworkConfigurationModified;
        public event NetworkConfigurationEventHandler NetworkConfigurationRemoved;

        #endregion

        #region Properties

        private SPS2003NetworkConfigurationWrapper _networkConfigurationWrapper;
        /// <summary>
        /// Created and registered in the constructor; ConcreteCloseStore unregisters it and sets it
        /// to null, so a null value here means the store has been closed.
        /// </summary>
        private SPS2003GlobalSiteTemplateRepository _siteTemplateRepository;
        #endregion


        #region Overrides of InfoStore

        /// <summary>
        /// Chains with InfoStoreType.SPS2003, which later makes FillBuiltInPropertyRules take its
        /// shorter SPS2003 branch.
        /// </summary>
        public SPS2003InfoStore()
            : this(InfoStoreType.SPS2003)
        {
        }

        /// <summary>
        /// Any type other than SPS2003 makes FillBuiltInPropertyRules take the branch that adds
        /// per-number rules for Last Modified and Created Date.
        /// </summary>
        public SPS2003InfoStore(InfoStoreType type)
            : base(type)
        {
            _autoCalcNameUrl = false;
            StringResource.Initialize();
            // Called on the type rather than on an instance, so what it clears is not tied to this
            // store object.
            SqlDbBoundary.ClearCache();
            _supportsVersions = true;
            // Runs last, after the base constructor and the flag and resource setup, because the
            // repository is handed this store as it is created.
            InitSiteTemplateRepository();
        }

        #region Internal

        /// <summary>
        /// These seven identifiers share one prefix and differ only in their final digit, so an
        /// edit that repeats a digit would give two property sets the same name.
        /// </summary>
        internal const string DocLibPropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264600}";
        internal const string ImgLibPropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264601}";
        internal const string ListPropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264602}";
        internal const string SitePropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264603}";
        internal const string SiteChildrenPropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264604}";
        internal const string FolderPropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264605}";
        internal const string VirtualServerPropertySetName = "{B3F1DADC-88FE-46f5-9963-08DEEA264606}";
        /// <summary>
        /// Unlike the neighbouring names, the two area listing set names are private and are not
        /// visible to other types in the assembly.
        /// </summary>
        private const string AreaListingsPropertySetName = "Area Listing Property Set";
        internal const string SurveyPropertySetName = "Survey Property Set";
        internal const string ListWithAttachmentsPropertySetName = "List with attachments Property Set";
        internal const string ListWithAttachmentsAndNoFoldersPropertySetName = "List with attachments and no folders Property Set";
        internal const string ListWithAttachmentsAndNoContentTypePropertySetName = "List with attachments and no ContentType Property Set";
        internal const string DocLibAndNoContentTypePropertySetName = "Document Library and no ContentType Property Set";
        internal const string DocLibNoFolderAndNoContentTypePropertySetName = "Document Library, no Folder and no ContentType Property Set";
        private const string AreaListingsCompositePropertySetName = "Area Listing Composite Property Set";
        internal const string DiscussionBoardPropertySetName = "Discussion Board Property Set";
        internal const string MeetingSiteDocLibPropertySetName = "Meeting Site Document Library Property Set";
        internal const string MeetingSiteImgLibPropertySetName = "Meeting Site Image Library Property Set";
        internal const string MeetingSiteListPropertySetName = "Meeting Site List Property Set";
        internal const string MeetingSiteSurveyPropertySetName = "Meeting Site Survery Property Set";
        internal const string MeetingSiteListWithAttachmentsPropertySetName = "Meeting Site List with attachments Property Set";
        internal const string MeetingSiteListWithAttachmentsAndNoFoldersPropertySetName = "Meeting Site List with attachments and no folders Property Set";
        internal const string MeetingSiteListWithAttachmentsAndNoContentTypePropertySetName = "Meeting Site List with attachments and no ContentType Property Set";
        internal const string MeetingSiteDocLibAndNoContentTypePropertySetName = "Meeting Site Document Library and no ContentType Property Set";
        internal const string MeetingSiteDocLibNoFolderAndNoContentTypePropertySetName = "Meeting Site Document Library, no Folder, no Content Type Property Set";
        internal const string MeetingSiteDiscussionBoardPropertySetName = "Meeting Site Discussion Board Property Set";
        #endregion

        #region Public

        public List<FindAndReplace> FindAndReplaceList = new List<FindAndReplace>();
        private readonly List<SPS2003SiteTemplate> _siteTemplates = new List<SPS2003SiteTemplate>();
        private readonly List<SPS2003Language> _languages = new List<SPS2003Language>();
        /// <summary>
        /// Starts as the shared empty instance from EmptyArray&lt;string&gt; rather than a newly
        /// allocated array; being readonly, it can only be reassigned inside a constructor.
        /// </summary>
        private readonly string[] _blockedExtensions = EmptyArray<string>.Instance;
        /// <summary>
        /// Holds one entry per Add call made in FillBuiltInPropertyRules: a property name, an
        /// integer, and four BoolIgnore values.
        /// </summary>
        internal SPSBuiltInPropertyRuleCollection SPSBuiltInPropertyRules = new SPSBuiltInPropertyRuleCollection();
        public const string DefaultAreaTemplateName = "SPSTOPIC#0";
        #endregion

        #region Protected

        public const string EDIT_MENU_START_PROPERTY_NAME = "_EditMenuTableStart";
        public const string EDIT_MENU_START_PROPERTY_NAME2 = "_EditMenuTableStart2";
        public const string EDIT_MENU_FINISH_PROPERTY_NAME = "_EditMenuTableEnd";

        #endregion

        /// <summary>
        /// The security object gets this store and a false flag; the base class decides when this
        /// factory is called.
        /// </summary>
        protected override InfoStoreSecurity CreateInfoStoreSecurity()
        {
            return new SPS2003InfoStoreSecurity(this,false);
        }

        /// <summary>
        /// The null check means a second close skips the unregister step, and the repository is
        /// removed from the root items before the base close runs.
        /// </summary>
        protected override void ConcreteCloseStore()
        {
            if (_siteTemplateRepository != null)
            {
                UnregisterRootItem(_siteTemplateRepository);
                _siteTemplateRepository = null;
            }
            base.ConcreteCloseStore();
        }

        public override string GetConnectingUser()
        {
            if (NetworkConfiguration?.TargetCredentials == null)
                return null;
            
            if (!string.IsNullOrEmpty(NetworkConfiguration.TargetCredentials.UserName))
            {
                // SP2007 and SP2010 are the only types that can get the membership form; any other
                // SharePointType goes straight to the domain backslash user form.
                if (NetworkConfiguration.SharePointType == SharePointType.SP2007
                    || NetworkConfiguration.SharePointType == SharePointType.SP2007
                    || NetworkConfiguration.SharePointType == SharePointType.SP2010)
                {
                    // A separator of exactly "//" skips the membership form and falls through to
                    // the domain backslash user form even for SP2007 and SP2010.
                    if (!NetworkConfiguration._sps2003NetworkConfiguration.DomainNameSeparator.Equals("//"))
                        return "i:0#.f|membership|" + NetworkConfiguration.TargetCredentials.UserName + "@"
                               + NetworkConfiguration.TargetCredentials.Domain;
                }

                // String concatenation turns a null Domain into an empty string, so a null domain
                // yields a result that begins with the backslash.
                return NetworkConfiguration.TargetCredentials.Domain + "\\" + NetworkConfiguration.TargetCredentials.UserName;
            }
            // Reached only when credentials exist but their user name is null or empty; the
            // identity comes from the running process, not from the configuration.
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// The null second argument is passed as given; registering as a root item is what
        /// ConcreteCloseStore later undoes.
        /// </summary>
        private void InitSiteTemplateRepository()
        {
            _siteTemplateRepository = new SPS2003GlobalSiteTemplateRepository(this, null);
            RegisterRootItem(_siteTemplateRepository);
        }

        /// <summary>
        /// Appends rules without clearing the collection first, so each call adds a full set of
        /// entries again. Every name gets an entry with -1 as its integer, and a few names also get
        /// entries for specific integers (0, 1, 3, 4 and 5), one rule per name and number pair.
        /// Which entries are added for Last Modified, Created Date and LinkCheckedOutTitle depends
        /// on InfoStoreType, which is fixed by the constructor.
        /// </summary>
        protected void FillBuiltInPropertyRules()
        {
            SPSBuiltInPropertyRules.Add(DocLibIdPropertyName, -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add(DocLibAuthorPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("Editor", -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("_ModerationStatus", -1, BoolIgnore.FALSE, BoolIgnore.IGNORE, BoolIgnore.IGNORE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("_ModerationComments", -1, BoolIgnore.TRUE, BoolIgnore.IGNORE, BoolIgnore.IGNORE, BoolIgnore.FALSE);
            // SPS2003 gets only the -1 entries for Last Modified and Created Date, and
            // LinkCheckedOutTitle has FALSE as its last flag.
            if (InfoStoreType == InfoStoreType.SPS2003)
            {
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE);
                SPSBuiltInPropertyRules.Add(DocLibCreatedPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
                SPSBuiltInPropertyRules.Add("LinkCheckedOutTitle", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            }
            else
            {
                // Outside SPS2003, LinkCheckedOutTitle has TRUE as its last flag and is added
                // before the date rules instead of after them.
                SPSBuiltInPropertyRules.Add("LinkCheckedOutTitle", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE);
                // The numbered entries for Last Modified use IGNORE as the last flag for 0, 3 and
                // 4. Entry 5 flips the pattern to FALSE, TRUE, TRUE, TRUE, and entry 1 is FALSE,
                // FALSE, FALSE, TRUE.
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, 0, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.IGNORE);
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, 3, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.IGNORE);
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, 4, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.IGNORE);
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, 5, BoolIgnore.FALSE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE);
                SPSBuiltInPropertyRules.Add(DocLibLastModifiedPropertyName, 1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
                // Created Date follows Last Modified's numbering for 0, 3, 4 and 5, but its second
                // and third flags are FALSE except at 5, and it has no entry for 1.
                SPSBuiltInPropertyRules.Add(DocLibCreatedPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
                SPSBuiltInPropertyRules.Add(DocLibCreatedPropertyName, 0, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
                SPSBuiltInPropertyRules.Add(DocLibCreatedPropertyName, 3, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
                SPSBuiltInPropertyRules.Add(DocLibCreatedPropertyName, 4, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
                SPSBuiltInPropertyRules.Add(DocLibCreatedPropertyName, 5, BoolIgnore.FALSE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE);
            }

            // The rules from here on are added for every store type, after the type-specific date
            // rules.
            SPSBuiltInPropertyRules.Add(DocLibFileLeafRefPropertyName, -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
            SPSBuiltInPropertyRules.Add("LinkFilenameNoMenu", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
            SPSBuiltInPropertyRules.Add("LinkFilename", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
            SPSBuiltInPropertyRules.Add("Edit", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
            SPSBuiltInPropertyRules.Add("DocIcon", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
            SPSBuiltInPropertyRules.Add(DocLibFileSizeDisplayName, -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add(DocLibOwnerPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add(DocLibSPSDescriptionPropertyName, -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("Status", -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("FileType", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("ImageSize", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("ImageWidth", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("ImageHeight", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("SelectedFlag", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("NameOrTitle", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("Thumbnail", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("Preview", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            // Modified and Created are different keys from Last Modified and Created Date; each
            // gets only a -1 entry and an entry for 1.
            SPSBuiltInPropertyRules.Add("Modified", -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("Modified", 1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
            SPSBuiltInPropertyRules.Add("Created", -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            // Created at 1 ends with TRUE, while Modified at 1 ends with IGNORE, so the two names
            // are not handled alike for that number.
            SPSBuiltInPropertyRules.Add("Created", 1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.TRUE);
            SPSBuiltInPropertyRules.Add("Workspace", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("WorkspaceLink", -1, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.FALSE);
            // ContentTypeId and ContentType are the only names with IGNORE as their first flag.
            SPSBuiltInPropertyRules.Add("ContentTypeId", -1, BoolIgnore.IGNORE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
            SPSBuiltInPropertyRules.Add("ContentType", -1, BoolIgnore.IGNORE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
            SPSBuiltInPropertyRules.Add("PublishingPageLayout", -1, BoolIgnore.TRUE, BoolIgnore.FALSE, BoolIgnore.FALSE, BoolIgnore.IGNORE);
            // These three checkout properties are the only ones using TRUE, TRUE, FALSE, FALSE,
            // and they are added last.
            SPSBuiltInPropertyRules.Add("CheckedOutUserId", -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE , BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("IsCheckedoutToLocal", -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE , BoolIgnore.FALSE);
            SPSBuiltInPropertyRules.Add("CheckoutUser", -1, BoolIgnore.TRUE, BoolIgnore.TRUE, BoolIgnore.FALSE , BoolIgnore.FALSE);
        }

        #endregion
    }
}
