/*
 * Adapts the SharePoint 2003 info store to SharePoint 2007. It overrides the base factory methods,
 * the title and capability flags, and the catalogue of property sets that describe editable
 * metadata for each kind of list, library, site and web application. CreatePropertySets adds only
 * the sets whose names are still missing from PropertySets, then calls FillBuiltInPropertyRules.
 * Removing a discussion-board file goes through ConcreteRemoveItem, which may first call
 * RemoveAllRepliesBelongingToItem; that method calls ConcreteRemoveItem back for each reply, and
 * both share one handledItems list that records what has been removed.
 * GetAvaliableShowFieldForLookupList filters a lookup target list's properties by type and by
 * ShouldBeCountRelated.
 */
using System;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2007InfoStore : SPS2003InfoStore
    {
        #region Constructors
        /// <summary>
        /// Parameterless construction fixes the store type to InfoStoreType.SPS2007; the overload
        /// below passes any caller-chosen type straight to the base constructor.
        /// </summary>
        public SPS2007InfoStore()
            : this(InfoStoreType.SPS2007)
        {}

        public SPS2007InfoStore(InfoStoreType type)
            : base(type)
        {
        }
        #endregion Constructors

        /// <summary>
        /// Wraps the server name and credentials and sets SharePointType to SP2007 in the object
        /// initializer, so every network configuration this store creates carries that server kind.
        /// </summary>
        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
        {
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password) { SharePointType = SharePointType.SP2007 };
        }

        /// <summary>
        /// Returns an SPS2007InfoStoreSecurity bound to this store in place of the base security
        /// object.
        /// </summary>
        protected override InfoStoreSecurity CreateInfoStoreSecurity()
        {
            return new SPS2007InfoStoreSecurity(this, false);
        }

        /// <summary>
        /// Fills the store's property sets, one per list, library, site or server kind, each with
        /// clones of the static template properties on SPS2003InfoStore. Every block is guarded by
        /// a null lookup on its name, so a set that already exists is left untouched and a repeated
        /// call adds no second set under the same name. Nothing here stores a new set in
        /// PropertySets; the only link between a set and the store is the this argument to its
        /// constructor.
        /// </summary>
        protected override void CreatePropertySets()
        {
            // This is applied to the shared ListTitleProperty template before any Clone call
            // below, so the 255 text-length entry is already on the template when each set takes
            // its copy of the list title.
            SPS2003InfoStore.ListTitleProperty.SetExtraData("PropertyMaxTextLengthEntry", "255");
            if (this.PropertySets[FolderPropertySetName] == null)
            {
                // Folder items get only the four audit properties: creator, modifier and the two
                // timestamps.
                InfoItemPropertySet folderPropertySet = new InfoItemPropertySet(FolderPropertySetName, "General properties", this, true, true, true);
                folderPropertySet.Add(SPS2003InfoStore.CreatedByProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.ModifiedByProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.CreatedProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.ModifiedProperty.Clone());
            }
            if (this.PropertySets[DocLibPropertySetName] == null)
            {
                // This is the full document library set and the only one carrying
                // DraftVersionVisibilityProperty. The 101 passed last is shared by every document
                // library variant below; picture library sets pass 109, and list, survey, site and
                // server sets omit the argument.
                InfoItemPropertySet docLibPropertySet = new InfoItemPropertySet(DocLibPropertySetName, "Document Library properties", this, true, true, true, 101);
                docLibPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.EnableQuickLaunchProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.EnableMinorVersionProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.RequireCheckOutProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.DraftVersionVisibilityProperty.Clone());
            }
            if (this.PropertySets[MeetingSiteDocLibPropertySetName] == null)
            {
                // Holds the document library properties except EnableQuickLaunchProperty and
                // DraftVersionVisibilityProperty. Every meeting site variant in this method leaves
                // out EnableQuickLaunchProperty compared with its ordinary counterpart.
                InfoItemPropertySet docLibPropertySet = new InfoItemPropertySet(MeetingSiteDocLibPropertySetName, "Meeting Site Document Library properties", this, true, true, true, 101);
                docLibPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.EnableMinorVersionProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.RequireCheckOutProperty.Clone());
                docLibPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[DocLibAndNoContentTypePropertySetName] == null)
            {
                // A document library without content types uses the full set minus
                // SupportContentTypeProperty and DraftVersionVisibilityProperty.
                InfoItemPropertySet docLibAndNoContentTypePropertySet = new InfoItemPropertySet(DocLibAndNoContentTypePropertySetName, "Document Library properties", this, true, true, true, 101);
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.EnableQuickLaunchProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.EnableMinorVersionProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.RequireCheckOutProperty.Clone());
            }
            if (this.PropertySets[MeetingSiteDocLibAndNoContentTypePropertySetName] == null)
            {
                InfoItemPropertySet docLibAndNoContentTypePropertySet = new InfoItemPropertySet(MeetingSiteDocLibAndNoContentTypePropertySetName, "Meeting Site Document Library properties", this, true, true, true, 101);
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.EnableMinorVersionProperty.Clone());
                docLibAndNoContentTypePropertySet.Add(SPS2003InfoStore.RequireCheckOutProperty.Clone());
            }
            if (this.PropertySets[DocLibNoFolderAndNoContentTypePropertySetName] == null)
            {
                // Holds the same nine properties as the set without content types; it differs only
                // in the folder lock below.
                InfoItemPropertySet docLibNoFolderAndNoContentTypePropertySet =
                    new InfoItemPropertySet(DocLibNoFolderAndNoContentTypePropertySetName, "Document Library properties", this, true, true, true, 101) {
                    SPS2003InfoStore.SupportsVersionsProperty.Clone(),
                  SPS2003InfoStore.ContentApprovalProperty.Clone(),
                  SPS2003InfoStore.DescriptionProperty.Clone(),
                  SPS2003InfoStore.ListTitleProperty.Clone(),
                  SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                  SPS2003InfoStore.EnableQuickLaunchProperty.Clone(),
                  SPS2003InfoStore.SupportFoldersProperty.Clone(),
                  SPS2003InfoStore.EnableMinorVersionProperty.Clone(),
                  SPS2003InfoStore.RequireCheckOutProperty.Clone(),
                };
                // Looks up this set's entry by the template's Name and clears CanChangeValue on
                // that entry, not on the SupportFoldersProperty template. The survey, no-folders
                // and discussion board sets below do the same.
                docLibNoFolderAndNoContentTypePropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[MeetingSiteDocLibNoFolderAndNoContentTypePropertySetName] == null)
            {
                InfoItemPropertySet docLibNoFolderAndNoContentTypePropertySet =
                    new InfoItemPropertySet(MeetingSiteDocLibNoFolderAndNoContentTypePropertySetName, "Meeting Site Document Library properties", this, true, true, true, 101)
                    {
                        SPS2003InfoStore.SupportsVersionsProperty.Clone(),
                        SPS2003InfoStore.ContentApprovalProperty.Clone(),
                        SPS2003InfoStore.DescriptionProperty.Clone(),
                        SPS2003InfoStore.ListTitleProperty.Clone(),
                        SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                        SPS2003InfoStore.SupportFoldersProperty.Clone(),
                        SPS2003InfoStore.EnableMinorVersionProperty.Clone(),
                        SPS2003InfoStore.RequireCheckOutProperty.Clone(),
                    };
                docLibNoFolderAndNoContentTypePropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[ImgLibPropertySetName] == null)
            {
                // Picture library sets hold the full document library properties except
                // DraftVersionVisibilityProperty.
                InfoItemPropertySet imgLibPropertySet = new InfoItemPropertySet(ImgLibPropertySetName, "Picture Library properties", this, true, true, true, 109);
                imgLibPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.EnableQuickLaunchProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.EnableMinorVersionProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.RequireCheckOutProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[MeetingSiteImgLibPropertySetName] == null)
            {
                InfoItemPropertySet imgLibPropertySet = new InfoItemPropertySet(MeetingSiteImgLibPropertySetName, "Meeting Site Picture Library properties", this, true, true, true, 109);
                imgLibPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.EnableMinorVersionProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.RequireCheckOutProperty.Clone());
                imgLibPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[ListPropertySetName] == null)
            {
                // Plain list sets drop the minor-version and check-out properties that the library
                // sets carry.
                InfoItemPropertySet listPropertySet = new InfoItemPropertySet(ListPropertySetName, "List properties", this, true, true, true);
                listPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.EnableQuickLaunchProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[MeetingSiteListPropertySetName] == null)
            {
                InfoItemPropertySet listPropertySet = new InfoItemPropertySet(MeetingSiteListPropertySetName, "Meeting Site List properties", this, true, true, true);
                listPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                listPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[SurveyPropertySetName] == null)
            {
                // Surveys carry AllowMultiResponsesProperty and neither ContentApprovalProperty
                // nor SupportsVersionsProperty.
                var surveyPropertySet = new InfoItemPropertySet(SurveyPropertySetName, "Survey Properties", this, true, true, true) {
                  SPS2003InfoStore.DescriptionProperty.Clone(),
                  SPS2003InfoStore.ListTitleProperty.Clone(),
                  SPS2003InfoStore.AllowMultiResponsesProperty.Clone(),
                  SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                  SPS2003InfoStore.EnableQuickLaunchProperty.Clone(),
                  SPS2003InfoStore.SupportFoldersProperty.Clone(),
                };
                surveyPropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[MeetingSiteSurveyPropertySetName] == null)
            {
                var meetingSiteSurveyPropertySet = new InfoItemPropertySet(MeetingSiteSurveyPropertySetName, "Meeting Site Survey Properties", this, true, true, true) {
                    SPS2003InfoStore.DescriptionProperty.Clone(),
                    SPS2003InfoStore.ListTitleProperty.Clone(),
                    SPS2003InfoStore.AllowMultiResponsesProperty.Clone(),
                    SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                    SPS2003InfoStore.SupportFoldersProperty.Clone(),
                };
                meetingSiteSurveyPropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[ListWithAttachmentsPropertySetName] == null)
            {
                // Lists with attachments add SupportAttachmentsProperty to the plain list
                // properties.
                InfoItemPropertySet surveyPropertySet = new InfoItemPropertySet(ListWithAttachmentsPropertySetName, "List with attachments Properties", this, true, true, true);
                surveyPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportAttachmentsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.EnableQuickLaunchProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[MeetingSiteListWithAttachmentsPropertySetName] == null)
            {
                InfoItemPropertySet surveyPropertySet = new InfoItemPropertySet(MeetingSiteListWithAttachmentsPropertySetName, "Meeting Site List with attachments Properties", this, true, true, true);
                surveyPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportAttachmentsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportContentTypeProperty.Clone());
            }
            if (this.PropertySets[ListWithAttachmentsAndNoContentTypePropertySetName] == null)
            {
                // Same as the set with attachments, minus SupportContentTypeProperty.
                InfoItemPropertySet surveyPropertySet = new InfoItemPropertySet(ListWithAttachmentsAndNoContentTypePropertySetName, "List with attachments and no ContentType Properties", this, true, true, true);
                surveyPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportAttachmentsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.EnableQuickLaunchProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
            }
            if (this.PropertySets[MeetingSiteListWithAttachmentsAndNoContentTypePropertySetName] == null)
            {
                InfoItemPropertySet surveyPropertySet = new InfoItemPropertySet(MeetingSiteListWithAttachmentsAndNoContentTypePropertySetName, "Meeting Site List with attachments and no ContentType Properties", this, true, true, true);
                surveyPropertySet.Add(SPS2003InfoStore.ContentApprovalProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.DescriptionProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListTitleProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportAttachmentsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.ListBaseTypeProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportsVersionsProperty.Clone());
                surveyPropertySet.Add(SPS2003InfoStore.SupportFoldersProperty.Clone());
            }
            if (this.PropertySets[ListWithAttachmentsAndNoFoldersPropertySetName] == null)
            {
                // Same nine properties as the list with attachments set; only the folder lock
                // below sets it apart.
                var surveyPropertySet = new InfoItemPropertySet(ListWithAttachmentsAndNoFoldersPropertySetName, "List with attachments and no folders Properties", this, true, true, true) {
                    SPS2003InfoStore.ContentApprovalProperty.Clone(),
                    SPS2003InfoStore.DescriptionProperty.Clone(),
                    SPS2003InfoStore.ListTitleProperty.Clone(),
                    SPS2003InfoStore.SupportAttachmentsProperty.Clone(),
                    SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                    SPS2003InfoStore.EnableQuickLaunchProperty.Clone(),
                    SPS2003InfoStore.SupportsVersionsProperty.Clone(),
                    SPS2003InfoStore.SupportFoldersProperty.Clone(),
                    SPS2003InfoStore.SupportContentTypeProperty.Clone(),
                };
                surveyPropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[MeetingSiteListWithAttachmentsAndNoFoldersPropertySetName] == null)
            {
                var surveyPropertySet = new InfoItemPropertySet(MeetingSiteListWithAttachmentsAndNoFoldersPropertySetName, "Meeting Site List with attachments and no folders Properties", this, true, true, true) {
                    SPS2003InfoStore.ContentApprovalProperty.Clone(),
                    SPS2003InfoStore.DescriptionProperty.Clone(),
                    SPS2003InfoStore.ListTitleProperty.Clone(),
                    SPS2003InfoStore.SupportAttachmentsProperty.Clone(),
                    SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                    SPS2003InfoStore.SupportsVersionsProperty.Clone(),
                    SPS2003InfoStore.SupportFoldersProperty.Clone(),
                    SPS2003InfoStore.SupportContentTypeProperty.Clone(),
                };
                surveyPropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[DiscussionBoardPropertySetName] == null)
            {
                // The discussion board set holds the same properties as the list with attachments
                // and no folders set, with folder support locked the same way.
                var surveyPropertySet = new InfoItemPropertySet(DiscussionBoardPropertySetName, "DiscussionBoard Property Set", this, true, true, true) {
                    SPS2003InfoStore.ContentApprovalProperty.Clone(),
                    SPS2003InfoStore.DescriptionProperty.Clone(),
                    SPS2003InfoStore.ListTitleProperty.Clone(),
                    SPS2003InfoStore.SupportAttachmentsProperty.Clone(),
                    SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                    SPS2003InfoStore.EnableQuickLaunchProperty.Clone(),
                    SPS2003InfoStore.SupportsVersionsProperty.Clone(),
                    SPS2003InfoStore.SupportFoldersProperty.Clone(),
                    SPS2003InfoStore.SupportContentTypeProperty.Clone(),
                };
                surveyPropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[MeetingSiteDiscussionBoardPropertySetName] == null)
            {
                var surveyPropertySet = new InfoItemPropertySet(MeetingSiteDiscussionBoardPropertySetName, "Meeting Site DiscussionBoard Property Set", this, true, true, true) {
                    SPS2003InfoStore.ContentApprovalProperty.Clone(),
                    SPS2003InfoStore.DescriptionProperty.Clone(),
                    SPS2003InfoStore.ListTitleProperty.Clone(),
                    SPS2003InfoStore.SupportAttachmentsProperty.Clone(),
                    SPS2003InfoStore.ListBaseTypeProperty.Clone(),
                    SPS2003InfoStore.SupportsVersionsProperty.Clone(),
                    SPS2003InfoStore.SupportFoldersProperty.Clone(),
                    SPS2003InfoStore.SupportContentTypeProperty.Clone(),
                };
                surveyPropertySet[SPS2003InfoStore.SupportFoldersProperty.Name].CanChangeValue = false;
            }
            if (this.PropertySets[SitePropertySetName] == null)
            {
                // Site sets use the site-level templates instead of the list ones.
                InfoItemPropertySet folderPropertySet = new InfoItemPropertySet(SitePropertySetName, "Site properties", this, true, true, true);
                folderPropertySet.Add(SPS2003InfoStore.SiteTitleProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.SiteDescriptionProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.SiteIsMeetingSiteProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.SiteIsDocumentWorkspaceSiteProperty.Clone());
                folderPropertySet.Add(SPS2003InfoStore.SiteTemplateNameProperty.Clone());
            }
            if (this.PropertySets[VirtualServerPropertySetName] == null)
            {
                // Created with no properties; the set carries only its name and display text.
                InfoItemPropertySet folderPropertySet = new InfoItemPropertySet(VirtualServerPropertySetName, "Web Application properties", this, true, true, true);
            }
            if (this.PropertySets[SiteChildrenPropertySetName] == null)
            {
                InfoItemPropertySet folderPropertySet = new InfoItemPropertySet(SiteChildrenPropertySetName, "Site items properties", this, true, true, true);
                folderPropertySet.Add(SPS2003InfoStore.SiteChildrenDescriptionProperty.Clone());
            }
            // Runs on every call after all the blocks above, whether or not any of them created a
            // set.
            FillBuiltInPropertyRules();
        }

        #region Overrides
        public override string Title
        {
            get
            {
                // With no project loaded, Location is not consulted and the store counts as
                // Source; otherwise any Location other than Source yields Target. Example: a null
                // _infoProject gives "Source SharePoint 2007", and a project whose Location is
                // Target gives "Target SharePoint 2007".
                return (((_infoProject == null ? InfoStoreLocation.Source : Location) == InfoStoreLocation.Source) ? "Source" : "Target") + " SharePoint 2007";
            }
        }

        /// <summary>
        /// This flag and the two that follow are constant true for every instance, whatever server
        /// or project the store is attached to.
        /// </summary>
        public override bool SupportsContentTypes
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsAssignFolderMetadata
        {
            get { return true; }
        }

        public override bool AllowMultiUserProperties
        {
            get { return true; }
        }

        /// <summary>
        /// The committer here and the reader below are the 2007 types, each bound to this store.
        /// </summary>
        protected override ICommitter CreateCommitter()
        {
            return new SPS2007Committer(this);
        }

        public override IReader CreateReader()
        {
            return new SPS2007Reader(this);
        }

        /// <summary>
        /// Does nothing when no NetworkConfiguration is set. Otherwise it creates a fresh reader,
        /// asks the remote service to collect three times in a row, and the using block disposes
        /// the reader afterwards.
        /// </summary>
        public override void CallGCCollect()
        {
            if (NetworkConfiguration == null)
                return;
            // Relies on CreateReader returning an SPS2007Reader, as the override above does; the
            // as cast gives null for any other type, and the calls in the loop would then throw.
            var reader = CreateReader() as SPS2007Reader;
            using (reader)
            {
                for (int i = 0; i < 3; i++)
                    reader.RemoteServiceGCCollect();
            }
        }

        /// <summary>
        /// For a file whose parent list has the discussion-board base type, replies may be removed
        /// before the item itself. base.ConcreteRemoveItem then removes the item in every case,
        /// board or not.
        /// </summary>
        protected override void ConcreteRemoveItem(InfoItem item, System.Collections.Generic.List<InfoItem> handledItems)
        {
            if (item is SPS2003File && ((SPS2003File)item).GetParentList().BaseType == (int)Microsoft.SharePoint.Client.BaseType.DiscussionBoard)
            {
                var discussionBoardList = item.Parent;
                // A file with no DeploySource that ExistsInSPS2003 cascades only when it has no
                // ParentItem; a file with a DeploySource, or one that does not exist there, always
                // cascades. Example: post P with reply R, both existing and without DeploySource.
                // Removing P also removes R, while removing R removes only R.
                if (item.DeploySource == null && ExistsInSPS2003(item))
                {
                    if (((SPS2003File)item).ParentItem == null)
                        RemoveAllRepliesBelongingToItem(discussionBoardList, item, handledItems);
                }
                else
                    RemoveAllRepliesBelongingToItem(discussionBoardList, item, handledItems);
            }
            base.ConcreteRemoveItem(item, handledItems);
        }

        /// <summary>
        /// Removes every child of the board whose ParentItem chain reaches item or an already
        /// handled reply, and records each removal in handledItems.
        /// </summary>
        private void RemoveAllRepliesBelongingToItem(CompositeInfoItem discussionBoardList, InfoItem item, System.Collections.Generic.List<InfoItem> handledItems)
        {
            // Iterates a copy so the loop never enumerates Children while ConcreteRemoveItem runs
            // for a reply; if that call changes Children, enumerating the live list would throw.
            var childrenListCopy = new System.Collections.Generic.List<InfoItem>(discussionBoardList.Children);
            // The foreach casts every child to SPS2003File, so the board must hold only such
            // files; any other child type throws InvalidCastException.
            foreach (SPS2003File child in childrenListCopy)
            {
                if (child == item)
                    continue;
                // Walks up ParentItem links until one is null or not an SPS2003File. Example: with
                // post A, reply B to A and reply C to B, removing A matches B at its first parent.
                // C matches either at B, once B is in handledItems, or two steps up at A.
                for (SPS2003File parentItem = child.ParentItem as SPS2003File; parentItem != null; parentItem = parentItem.ParentItem as SPS2003File)
                {
                    if (parentItem == item || handledItems.Contains(parentItem))
                    {
                        // The removal recurses through ConcreteRemoveItem, so the reply gets the
                        // same discussion-board handling as its post. Adding it to handledItems
                        // lets later children whose chain passes through it match as well.
                        ConcreteRemoveItem(child, handledItems);
                        handledItems.Add(child);
                        // One match is enough; the rest of the chain is not inspected.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports no property as read-only for any item collection; both arguments are ignored.
        /// </summary>
        public override bool PropertyIsReadOnly(InfoItemCollection items, InfoItemProperty prop)
        {
            return false;
        }

        public override System.Collections.Generic.IEnumerable<SPS2003InfoItemProperty> GetAvaliableShowFieldForLookupList(SPS2003BaseList lookupToList, SPS2003BaseList ownerList, string[] excludedShowFields)
        {
            var result = new System.Collections.Generic.List<SPS2003InfoItemProperty>(0);
            // Only SPS2003InfoItemProperty entries of the target list's children set are
            // considered. Hidden fields are skipped, and so are fields named in
            // excludedShowFields; a null array excludes nothing, and Array.IndexOf matches names
            // exactly and case-sensitively.
            foreach (InfoItemProperty prop in lookupToList.ChildrenPropertySet.Properties)
                if (prop is SPS2003InfoItemProperty)
                {
                    var sps2003Prop = (SPS2003InfoItemProperty)prop;
                    if (!sps2003Prop.IsHiddenField)
                        if (excludedShowFields == null || Array.IndexOf(excludedShowFields, sps2003Prop.Name) < 0)
                        {
                            // Lookup and LookUpMulti fields always qualify and Lookup2007 fields
                            // only when EnableLookup is set. Computed fields qualify only when
                            // their OutputType extra data names LookUpMulti. Any other type can
                            // enter only through the count-related test below.
                            PropertyType t = GetPropertyType(prop);
                            switch (t)
                            {
                                case PropertyType.Lookup:
                                case PropertyType.LookUpMulti:
                                    result.Add(sps2003Prop);
                                    break;
                                case PropertyType.Lookup2007:
                                    if (sps2003Prop.EnableLookup)
                                        result.Add(sps2003Prop);
                                    break;
                                case PropertyType.Computed:
                                    string outpuType;
                                    // ToString on the enum gives its member name, so the stored
                                    // OutputType must be exactly "LookUpMulti", case included; a
                                    // missing entry leaves the field out.
                                    if (sps2003Prop.ExtraDataCloned.TryGetValue("OutputType", out outpuType))
                                        if (outpuType == PropertyType.LookUpMulti.ToString())
                                            result.Add(sps2003Prop);
                                    break;
                            }
                            // Applied independently of the switch; a field that matched a case
                            // above and also passes this test is added twice.
                            if (ShouldBeCountRelated(sps2003Prop, lookupToList, ownerList))
                                result.Add(sps2003Prop);
                        }
                }
            return result;
        }


        /// <summary>
        /// Decides whether a field of lookupToList points back at ownerList as a single-valued
        /// lookup that is not yet count-related. The result is true only when the field's target id
        /// matches the owner list and lookupToList is another list, or has an empty Guid or empty
        /// name. CountRelated and AllowMultipleValues must both be unset.
        /// </summary>
        static bool ShouldBeCountRelated(SPS2003InfoItemProperty field, SPS2003BaseList lookupToList, SPS2003BaseList ownerList)
        {
            bool shouldBeCountRelated = false;
            string idOfListLookingAt = field.IdOfListLookingAt;
            // IdOfListLookingAt must not be null, since IndexOf is called on it directly.
            // Everything up to and including the first slash is dropped, so "x/y/z" becomes "y/z";
            // an id without a slash is kept whole.
            int index = idOfListLookingAt.IndexOf('/');
            if (index != -1)
                idOfListLookingAt = idOfListLookingAt.Substring(index + 1);
            // When the owner list has no Guid, a non-empty target id on a field that is not an
            // internal lookup is replaced by the owner's name. Unless that name is taken as a
            // GUID, the name comparison below then matches the owner by construction.
            if (ownerList.Guid == Guid.Empty &&
                !string.IsNullOrEmpty(idOfListLookingAt) &&
                !field.IsInternalLookupProperty)
            {
                idOfListLookingAt = ownerList.Name;
            }
            // A GUID-shaped id is compared with ownerList.Guid; anything else falls to
            // case-insensitive name comparisons. Example: lookupToList "Orders", ownerList
            // "Customers", and a single-valued, non-count-related field whose id is "customers".
            // The list names differ and the id matches the owner ignoring case, so the result is
            // true.
            if (Utils.IsGuid(idOfListLookingAt))
            {
                if (idOfListLookingAt != null)
                    shouldBeCountRelated =
                        (!lookupToList.Guid.Equals(ownerList.Guid) || lookupToList.Guid == Guid.Empty) &&
                        (new Guid(idOfListLookingAt).Equals(ownerList.Guid) && !field.CountRelated) &&
                        !field.AllowMultipleValues;
            }
            else
                shouldBeCountRelated = (string.Compare(lookupToList.Name, ownerList.Name, true) != 0 || lookupToList.Name == string.Empty) &&
                                       (string.Compare(idOfListLookingAt, ownerList.Name, true) == 0 && !field.CountRelated) &&
                                       !field.AllowMultipleValues;

            return shouldBeCountRelated;
        }

        /// <summary>
        /// Web applications get their own label here; every other item type gets the base store's
        /// text.
        /// </summary>
        public override string GetItemTypeText(InfoItem item)
        {
            if (item is SPS2003VirtualServer)
                return "Web Application";
            return base.GetItemTypeText(item);
        }
        #endregion
    }
}
