/*
 * Builds this store's catalogue of named property sets for SharePoint containers: document and
 * picture libraries, lists, surveys, discussion boards, sites, area listings and the virtual
 * server. It also supplies the commands and lookups the InfoStore base class asks this store for.
 * CreatePropertySets builds only the sets that PropertySets does not already hold. It fills each
 * one with Clone() results of template properties kept on the store, then always finishes with
 * FillBuiltInPropertyRules. GetListUsingPropertySet walks the site tree from _roots breadth-first
 * to find the live list that owns a given property set. Unless told otherwise, it consults
 * ExecutedCommands to decide whether an uncommitted replacement has made that match stale. The
 * other overrides hand out new command objects or a fixed array of owner types.
 */
using Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui;
using Talnelio.Common.Commands;
using System;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003.MetaData;
using SPClient = Microsoft.SharePoint.Client;
using Talnelio.Common.SPS2003Handler;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003InfoStore : InfoStore
	{
        /// <summary>
        /// Each block looks a set up in PropertySets by name and builds it only when the lookup
        /// returns null, so a repeated call leaves existing sets and their entries untouched. A new
        /// set is kept here only in a local variable, with the store passed to its constructor as
        /// owner. Most sets come in pairs: a plain variant and a "Meeting Site" variant with the
        /// same entries, except that a meeting-site variant never receives
        /// EnableQuickLaunchProperty.
        /// </summary>
        protected override void CreatePropertySets()
        {
            // This runs before every ListTitleProperty.Clone() in this method, so every clone
            // taken below comes from the property after this extra-data entry has been set,
            // whichever branches run.
            ListTitleProperty.SetExtraData("PropertyMaxTextLengthEntry", "255");

            // The AreaListing* fields and both value lists are assigned only inside this branch.
            // If the area-listings set already exists, those fields keep whatever they held before
            // this call.
            if (PropertySets[AreaListingsPropertySetName] == null)
            {
                // These two lists become the allowed values of the Type and Status choice
                // properties below, passed in exactly the order written here.
                _areaListingTypeValues = new List<string>(new[] { "Keyword", "Site", "TeamSite", "News", "ExternalUrl", "Person" });
                _areaListingStatusValues = new List<string>(new[] { "Pending", "Approved", "Rejected", "Archived" });

                // Both the name and the display name come from DocLibTitlePropertyName, so the
                // listing title shares the document-library title constant instead of having its
                // own.
                AreaListingTitle = new SPS2003InfoItemProperty(DocLibTitlePropertyName, DocLibTitlePropertyName,
                    null, PropertyType.Text);
                AreaListingUrl = new SPS2003InfoItemProperty(AreaListingUrlName, AreaListingUrlName, null,
                    PropertyType.Text);

                // Type and Status are the only Choice properties in the listing set. They are also
                // the only ones built with the four extra flag arguments and a value list; every
                // other listing property uses the short four-argument form.
                AreaListingType = new SPS2003InfoItemProperty("Type", "Listing Type", null, PropertyType.Choice,
                    true, true, true, false, _areaListingTypeValues);
                AreaListingStatus = new SPS2003InfoItemProperty("Status", "Listing Status", null, PropertyType.Choice,
                    true, true, true, false, _areaListingStatusValues);
                AreaListingSmallIconUrl = new SPS2003InfoItemProperty("SmallIconUrl", "SmallIconUrl", null,
                    PropertyType.Text);
                AreaListingDescription = new SPS2003InfoItemProperty("Description", "Description", null,
                    PropertyType.Text);
                // The person GUID is declared as a Lookup property, while the other person fields
                // (email, SID, preferred name) are plain Text.
                AreaListingPersonGuid = new SPS2003InfoItemProperty("PersonGuid", "Person Guid", null, PropertyType.Lookup);
                AreaListingPersonEmail = new SPS2003InfoItemProperty("PersonEmail", "Person Email", null,
                    PropertyType.Text);
                AreaListingPersonSID = new SPS2003InfoItemProperty("PersonSID", "Person SID", null,
                    PropertyType.Text);
                AreaListingPersonPreferredName = new SPS2003InfoItemProperty("PersonPreferredName", "Person Preferred Name", null, PropertyType.Text);
                AreaListingAppearanceDate = new SPS2003InfoItemProperty("AppearanceDate", "Appearance Date", null,
                    PropertyType.DateTime);
                AreaListingExpirationDate = new SPS2003InfoItemProperty("ExpirationDate", "Expiration Date", null,
                    PropertyType.DateTime);
                AreaListingCreationDate = new SPS2003InfoItemProperty("CreationDate", "Creation Date", null,
                    PropertyType.DateTime);
                // The internal name is the literal "LastModified", but the display name is the
                // shared DocLibLastModifiedPropertyName constant.
                AreaListingLastModified = new SPS2003InfoItemProperty("LastModified", DocLibLastModifiedPropertyName, null, PropertyType.DateTime);
                AreaListingLargeIconUrl = new SPS2003InfoItemProperty("LargeIconUrl", "LargeIconUrl", null,
                    PropertyType.Text);
                // Order and GroupID are Number properties, like the three Int fields further down.
                AreaListingOrder = new SPS2003InfoItemProperty("Order", "Order", null, PropertyType.Number);
                AreaListingGroupId = new SPS2003InfoItemProperty("GroupID", "GroupID", null, PropertyType.Number);
                AreaListingBool1 = new SPS2003InfoItemProperty("Bool1", "Bool1", null, PropertyType.Boolean);
                AreaListingBool2 = new SPS2003InfoItemProperty("Bool2", "Bool2", null, PropertyType.Boolean);
                AreaListingBool3 = new SPS2003InfoItemProperty("Bool3", "Bool3", null, PropertyType.Boolean);
                // The four NVarChar fields and NText1 are declared as Note, not Text, even though
                // the names suggest short strings for the NVarChar ones.
                AreaListingNVarChar1 = new SPS2003InfoItemProperty("NVarChar1", "NVarChar1", null,
                    PropertyType.Note);
                AreaListingNVarChar2 = new SPS2003InfoItemProperty("NVarChar2", "NVarChar2", null,
                    PropertyType.Note);
                AreaListingNVarChar3 = new SPS2003InfoItemProperty("NVarChar3", "NVarChar3", null,
                    PropertyType.Note);
                AreaListingNVarChar4 = new SPS2003InfoItemProperty("NVarChar4", "NVarChar4", null,
                    PropertyType.Note);
                AreaListingInt1 = new SPS2003InfoItemProperty("Int1", "Int1", null, PropertyType.Number);
                AreaListingInt2 = new SPS2003InfoItemProperty("Int2", "Int2", null, PropertyType.Number);
                AreaListingInt3 = new SPS2003InfoItemProperty("Int3", "Int3", null, PropertyType.Number);
                AreaListingDatetime1 = new SPS2003InfoItemProperty("Datetime1", "Datetime1", null,
                    PropertyType.DateTime);
                AreaListingNText1 = new SPS2003InfoItemProperty("NText1", "NText1", null, PropertyType.Note);
                AreaListingBestBet = new SPS2003InfoItemProperty("BestBet", "BestBet", null, PropertyType.Boolean);
                AreaListingLastModifiedBy = new SPS2003InfoItemProperty("LastModifiedBy", "LastModifiedBy", null, PropertyType.Text);

                // Unlike every other set in this method, this one passes false as its second flag
                // and an explicit integer literal as its last argument, in the position where the
                // library sets pass a list template value.
                var areaListingPropertySet = new InfoItemPropertySet(AreaListingsPropertySetName, "Area Listings Property Set", this,
                    true, false, true, 2147483390);
                // Entries go into the set in this order. The set receives Clone() results, not the
                // AreaListing* fields themselves, so the fields stay available as templates.
                areaListingPropertySet.Add(AreaListingTitle.Clone());
                areaListingPropertySet.Add(AreaListingUrl.Clone());

                areaListingPropertySet.Add(AreaListingType.Clone());
                areaListingPropertySet.Add(AreaListingStatus.Clone());
                areaListingPropertySet.Add(AreaListingSmallIconUrl.Clone());
                areaListingPropertySet.Add(AreaListingDescription.Clone());
                areaListingPropertySet.Add(AreaListingPersonGuid.Clone());
                areaListingPropertySet.Add(AreaListingPersonEmail.Clone());
                areaListingPropertySet.Add(AreaListingPersonSID.Clone());
                areaListingPropertySet.Add(AreaListingPersonPreferredName.Clone());
                areaListingPropertySet.Add(AreaListingAppearanceDate.Clone());
                areaListingPropertySet.Add(AreaListingExpirationDate.Clone());
                areaListingPropertySet.Add(AreaListingCreationDate.Clone());
                areaListingPropertySet.Add(AreaListingLastModified.Clone());
                areaListingPropertySet.Add(AreaListingLargeIconUrl.Clone());
                areaListingPropertySet.Add(AreaListingOrder.Clone());
                areaListingPropertySet.Add(AreaListingGroupId.Clone());
                areaListingPropertySet.Add(AreaListingBool1.Clone());
                areaListingPropertySet.Add(AreaListingBool2.Clone());
                areaListingPropertySet.Add(AreaListingBool3.Clone());
                areaListingPropertySet.Add(AreaListingNVarChar1.Clone());
                areaListingPropertySet.Add(AreaListingNVarChar2.Clone());
                areaListingPropertySet.Add(AreaListingNVarChar3.Clone());
                areaListingPropertySet.Add(AreaListingNVarChar4.Clone());
                areaListingPropertySet.Add(AreaListingInt1.Clone());
                areaListingPropertySet.Add(AreaListingInt2.Clone());
                areaListingPropertySet.Add(AreaListingInt3.Clone());
                areaListingPropertySet.Add(AreaListingDatetime1.Clone());
                areaListingPropertySet.Add(AreaListingNText1.Clone());
                areaListingPropertySet.Add(AreaListingBestBet.Clone());
                areaListingPropertySet.Add(AreaListingLastModifiedBy.Clone());
            }

            // The folder set holds only the four created/modified properties and is built without
            // a list template argument.
            if (PropertySets[FolderPropertySetName] == null)
            {
	            // Its display text is the generic "General properties", not a folder-specific
	            // title.
	            var folderPropertySet = new InfoItemPropertySet(FolderPropertySetName, "General properties", this,
                    true, true, true);
	            folderPropertySet.Add(CreatedByProperty.Clone());
	            folderPropertySet.Add(ModifiedByProperty.Clone());
	            folderPropertySet.Add(CreatedProperty.Clone());
	            folderPropertySet.Add(ModifiedProperty.Clone());
            }

            if (PropertySets[DocLibPropertySetName] == null)
            {
	            // Document-library sets pass (int)ListTemplateType.DocumentLibrary from the
	            // SharePoint client object model as the last constructor argument. The plain list,
	            // survey and discussion sets further down pass no such value.
	            var docLibPropertySet = new InfoItemPropertySet(DocLibPropertySetName, "Document Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.DocumentLibrary);
	            // The entry order is versions, content approval, description, title, base type and
	            // then quick launch. The other library sets keep the same order for their shared
	            // entries.
	            docLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            docLibPropertySet.Add(ContentApprovalProperty.Clone());
	            docLibPropertySet.Add(DescriptionProperty.Clone());
	            docLibPropertySet.Add(ListTitleProperty.Clone());
	            docLibPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                docLibPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site counterpart of the DocLibPropertySetName set: the same five
            // entries, without EnableQuickLaunchProperty.
            if (PropertySets[MeetingSiteDocLibPropertySetName] == null)
            {
	            var docLibPropertySet = new InfoItemPropertySet(MeetingSiteDocLibPropertySetName, "Meeting Site Document Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.DocumentLibrary);
	            docLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            docLibPropertySet.Add(ContentApprovalProperty.Clone());
	            docLibPropertySet.Add(DescriptionProperty.Clone());
	            docLibPropertySet.Add(ListTitleProperty.Clone());
	            docLibPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            
            // Entries, template value and display text "Document Library properties" all match the
            // DocLibPropertySetName set. Only the set name tells the two apart.
            if (PropertySets[DocLibAndNoContentTypePropertySetName] == null)
            {
	            var docLibPropertySet = new InfoItemPropertySet(DocLibAndNoContentTypePropertySetName, "Document Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.DocumentLibrary);
	            docLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            docLibPropertySet.Add(ContentApprovalProperty.Clone());
	            docLibPropertySet.Add(DescriptionProperty.Clone());
	            docLibPropertySet.Add(ListTitleProperty.Clone());
	            docLibPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                docLibPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site counterpart of the no-content-type library set, again without the
            // quick-launch entry.
            if (PropertySets[MeetingSiteDocLibAndNoContentTypePropertySetName] == null)
            {
	            var docLibPropertySet = new InfoItemPropertySet(MeetingSiteDocLibAndNoContentTypePropertySetName, "Meeting Site Document Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.DocumentLibrary);
	            docLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            docLibPropertySet.Add(ContentApprovalProperty.Clone());
	            docLibPropertySet.Add(DescriptionProperty.Clone());
	            docLibPropertySet.Add(ListTitleProperty.Clone());
	            docLibPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            
            // The third plain document-library variant. Its entries and display text are identical
            // to the two above, so again only the name distinguishes it.
            if (PropertySets[DocLibNoFolderAndNoContentTypePropertySetName] == null)
            {
	            var docLibPropertySet = new InfoItemPropertySet(DocLibNoFolderAndNoContentTypePropertySetName, "Document Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.DocumentLibrary);
	            docLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            docLibPropertySet.Add(ContentApprovalProperty.Clone());
	            docLibPropertySet.Add(DescriptionProperty.Clone());
	            docLibPropertySet.Add(ListTitleProperty.Clone());
	            docLibPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                docLibPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }
            // The meeting-site counterpart of the no-folder, no-content-type variant: five
            // entries, no quick launch.
            if (PropertySets[MeetingSiteDocLibNoFolderAndNoContentTypePropertySetName] == null)
            {
	            var docLibPropertySet = new InfoItemPropertySet(MeetingSiteDocLibNoFolderAndNoContentTypePropertySetName, "Meeting Site Document Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.DocumentLibrary);
	            docLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            docLibPropertySet.Add(ContentApprovalProperty.Clone());
	            docLibPropertySet.Add(DescriptionProperty.Clone());
	            docLibPropertySet.Add(ListTitleProperty.Clone());
	            docLibPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            

            // Picture-library sets pass ListTemplateType.PictureLibrary instead of DocumentLibrary
            // but otherwise carry the same entries as the document-library set.
            if (PropertySets[ImgLibPropertySetName] == null)
            {
	            var imgLibPropertySet = new InfoItemPropertySet(ImgLibPropertySetName, "Picture Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.PictureLibrary);
	            imgLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            imgLibPropertySet.Add(ContentApprovalProperty.Clone());
	            imgLibPropertySet.Add(DescriptionProperty.Clone());
	            imgLibPropertySet.Add(ListTitleProperty.Clone());
	            imgLibPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                imgLibPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }
            


            // The meeting-site picture library gets the same five entries without quick launch.
            if (PropertySets[MeetingSiteImgLibPropertySetName] == null)
            {
	            var imgLibPropertySet = new InfoItemPropertySet(MeetingSiteImgLibPropertySetName, "Meeting Site Picture Library properties", this,
                    true, true, true,
                    (int)SPClient.ListTemplateType.PictureLibrary);
	            imgLibPropertySet.Add(SupportsVersionsProperty.Clone());
	            imgLibPropertySet.Add(ContentApprovalProperty.Clone());
	            imgLibPropertySet.Add(DescriptionProperty.Clone());
	            imgLibPropertySet.Add(ListTitleProperty.Clone());
	            imgLibPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            

            // The generic list set drops SupportsVersionsProperty and passes no template value. It
            // keeps content approval, description, title, base type and quick launch.
            if (PropertySets[ListPropertySetName] == null)
            {
	            var listPropertySet = new InfoItemPropertySet(ListPropertySetName, "List properties", this,
                    true, true, true
                    );
	            listPropertySet.Add(ContentApprovalProperty.Clone());
	            listPropertySet.Add(DescriptionProperty.Clone());
	            listPropertySet.Add(ListTitleProperty.Clone());
	            listPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                listPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site list set holds the same four list entries, with no quick launch.
            if (PropertySets[MeetingSiteListPropertySetName] == null)
            {
	            var listPropertySet = new InfoItemPropertySet(MeetingSiteListPropertySetName, "Meeting Site List properties", this,
                    true, true, true
                    );
	            listPropertySet.Add(ContentApprovalProperty.Clone());
	            listPropertySet.Add(DescriptionProperty.Clone());
	            listPropertySet.Add(ListTitleProperty.Clone());
	            listPropertySet.Add(ListBaseTypeProperty.Clone());

            }

            // The survey set has neither ContentApprovalProperty nor SupportsVersionsProperty. It
            // inserts AllowMultiResponsesProperty between the title and base type entries.
            if (PropertySets[SurveyPropertySetName] == null)
            {
	            var surveyPropertySet = new InfoItemPropertySet(SurveyPropertySetName, "Survey Properties", this
                    , true, true, true
                    );
	            surveyPropertySet.Add(DescriptionProperty.Clone());
	            surveyPropertySet.Add(ListTitleProperty.Clone());
	            surveyPropertySet.Add(AllowMultiResponsesProperty.Clone());
	            surveyPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                surveyPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site survey set holds the same four survey entries, without quick
            // launch.
            if (PropertySets[MeetingSiteSurveyPropertySetName] == null)
            {
	            var surveyPropertySet = new InfoItemPropertySet(MeetingSiteSurveyPropertySetName, "Meeting Site Survey Properties", this
                    , true, true, true
                    );
	            surveyPropertySet.Add(DescriptionProperty.Clone());
	            surveyPropertySet.Add(ListTitleProperty.Clone());
	            surveyPropertySet.Add(AllowMultiResponsesProperty.Clone());
	            surveyPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            

            // The list-with-attachments set holds the generic list entries plus
            // SupportAttachmentsProperty, placed just before ListBaseTypeProperty.
            if (PropertySets[ListWithAttachmentsPropertySetName] == null)
            {
	            var listWithAttachmentsPropertySet = new InfoItemPropertySet(ListWithAttachmentsPropertySetName,
		            "List with attachments Properties", this
		            , true, true, true
	            );
	            listWithAttachmentsPropertySet.Add(ContentApprovalProperty.Clone());
	            listWithAttachmentsPropertySet.Add(DescriptionProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListTitleProperty.Clone());
	            listWithAttachmentsPropertySet.Add(SupportAttachmentsProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                listWithAttachmentsPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site list-with-attachments set holds the five attachment-list entries,
            // with no quick launch.
            if (PropertySets[MeetingSiteListWithAttachmentsPropertySetName] == null)
            {
	            var listWithAttachmentsPropertySet = new InfoItemPropertySet(MeetingSiteListWithAttachmentsPropertySetName,
		            "Meeting Site List with attachments Properties", this
		            , true, true, true
	            );
	            listWithAttachmentsPropertySet.Add(ContentApprovalProperty.Clone());
	            listWithAttachmentsPropertySet.Add(DescriptionProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListTitleProperty.Clone());
	            listWithAttachmentsPropertySet.Add(SupportAttachmentsProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            

            // This set has the same entries as ListWithAttachmentsPropertySetName, including quick
            // launch. Only its name and display text differ.
            if (PropertySets[ListWithAttachmentsAndNoContentTypePropertySetName] == null)
            {
	            var listWithAttachmentsPropertySet = new InfoItemPropertySet(
		            ListWithAttachmentsAndNoContentTypePropertySetName,
		            "List with attachments and no ContentType Properties", this
		            , true, true, true
	            );
	            listWithAttachmentsPropertySet.Add(ContentApprovalProperty.Clone());
	            listWithAttachmentsPropertySet.Add(DescriptionProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListTitleProperty.Clone());
	            listWithAttachmentsPropertySet.Add(SupportAttachmentsProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                listWithAttachmentsPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site counterpart of the no-content-type attachment list, without quick
            // launch.
            if (PropertySets[MeetingSiteListWithAttachmentsAndNoContentTypePropertySetName] == null)
            {
	            var listWithAttachmentsPropertySet = new InfoItemPropertySet(
		            MeetingSiteListWithAttachmentsAndNoContentTypePropertySetName,
		            "Meeting Site List with attachments and no ContentType Properties", this
		            , true, true, true
	            );
	            listWithAttachmentsPropertySet.Add(ContentApprovalProperty.Clone());
	            listWithAttachmentsPropertySet.Add(DescriptionProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListTitleProperty.Clone());
	            listWithAttachmentsPropertySet.Add(SupportAttachmentsProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            

            // A third attachment-list variant with the same entries and quick launch as the two
            // plain ones above. Only its name and display text differ.
            if (PropertySets[ListWithAttachmentsAndNoFoldersPropertySetName] == null)
            {
	            var listWithAttachmentsPropertySet = new InfoItemPropertySet(ListWithAttachmentsAndNoFoldersPropertySetName,
		            "List with attachments and no folders Properties", this
		            , true, true, true
	            );
	            listWithAttachmentsPropertySet.Add(ContentApprovalProperty.Clone());
	            listWithAttachmentsPropertySet.Add(DescriptionProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListTitleProperty.Clone());
	            listWithAttachmentsPropertySet.Add(SupportAttachmentsProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                listWithAttachmentsPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site counterpart of the no-folders attachment list, without quick
            // launch.
            if (PropertySets[MeetingSiteListWithAttachmentsAndNoFoldersPropertySetName] == null)
            {
	            var listWithAttachmentsPropertySet = new InfoItemPropertySet(MeetingSiteListWithAttachmentsAndNoFoldersPropertySetName,
		            "Meeting Site List with attachments and no folders Properties", this
		            , true, true, true
	            );
	            listWithAttachmentsPropertySet.Add(ContentApprovalProperty.Clone());
	            listWithAttachmentsPropertySet.Add(DescriptionProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListTitleProperty.Clone());
	            listWithAttachmentsPropertySet.Add(SupportAttachmentsProperty.Clone());
	            listWithAttachmentsPropertySet.Add(ListBaseTypeProperty.Clone());
            }
            
            // The discussion-board set has exactly the entries of the list-with-attachments set,
            // SupportAttachmentsProperty included, in the same order.
            if (PropertySets[DiscussionBoardPropertySetName] == null)
            {
	            var discussionBoardPropertySet = new InfoItemPropertySet(DiscussionBoardPropertySetName,
		            "DiscussionBoard Property Set", this
		            , true, true, true
	            );

	            discussionBoardPropertySet.Add(ContentApprovalProperty.Clone());
	            discussionBoardPropertySet.Add(DescriptionProperty.Clone());
	            discussionBoardPropertySet.Add(ListTitleProperty.Clone());
	            discussionBoardPropertySet.Add(SupportAttachmentsProperty.Clone());
	            discussionBoardPropertySet.Add(ListBaseTypeProperty.Clone());

                // start quick launch
                discussionBoardPropertySet.Add(EnableQuickLaunchProperty.Clone());
                // done quick launch
            }

            // The meeting-site discussion board holds the same five entries, with no quick launch.
            if (PropertySets[MeetingSiteDiscussionBoardPropertySetName] == null)
            {
	            var discussionBoardPropertySet = new InfoItemPropertySet(MeetingSiteDiscussionBoardPropertySetName,
		            "Meeting Site DiscussionBoard Property Set", this
		            , true, true, true
	            );
	            discussionBoardPropertySet.Add(ContentApprovalProperty.Clone());
	            discussionBoardPropertySet.Add(DescriptionProperty.Clone());
	            discussionBoardPropertySet.Add(ListTitleProperty.Clone());
	            discussionBoardPropertySet.Add(SupportAttachmentsProperty.Clone());
	            discussionBoardPropertySet.Add(ListBaseTypeProperty.Clone());
            }

	            
            // This composite area-listings set is separate from the AreaListingsPropertySetName
            // set built at the top. It carries only the list title and is created whether or not
            // that other set existed.
            if (PropertySets[AreaListingsCompositePropertySetName] == null)
            {
	            var areaListingsPropertySet = new InfoItemPropertySet(AreaListingsCompositePropertySetName,
		            "Area Listings Property properties", this
		            , true, true, true
	            );
	            areaListingsPropertySet.Add(ListTitleProperty.Clone());
            }
            

            // The site set uses site-specific title and description properties rather than the
            // list ones. It adds the meeting-site and document-workspace flags and the template
            // name.
            if (PropertySets[SitePropertySetName] == null)
            {
	            var sitePropertySet = new InfoItemPropertySet(SitePropertySetName, "Site properties", this
                   , true, true, true
                   );
	            sitePropertySet.Add(SiteTitleProperty.Clone());
	            sitePropertySet.Add(SiteDescriptionProperty.Clone());
	            sitePropertySet.Add(SiteIsMeetingSiteProperty.Clone());
	            sitePropertySet.Add(SiteIsDocumentWorkspaceSiteProperty.Clone());
	
	            sitePropertySet.Add(SiteTemplateNameProperty.Clone());
            }
            

            // The virtual-server set is constructed with the store as owner and no entries are
            // added to it here.
            if (PropertySets[VirtualServerPropertySetName] == null)
            {
	            var vsPropertySet = new InfoItemPropertySet(VirtualServerPropertySetName, "Virtual Server properties", this
		            , true, true, true
	            );
            }
            

            // The set for a site's child items receives a single entry,
            // SiteChildrenDescriptionProperty.
            if (PropertySets[SiteChildrenPropertySetName] == null)
            {
	            var childrenPropertySet = new InfoItemPropertySet(SiteChildrenPropertySetName, "Site items properties", this
		            , true, true, true
	            );
	            childrenPropertySet.Add(SiteChildrenDescriptionProperty.Clone());

            }
            

            // This is called last, after every set above exists, whether a set was built in this
            // call or earlier. It runs on each call, even when every lookup found an existing set.
            FillBuiltInPropertyRules();
        }

		/// <summary>
		/// Builds a fresh visual manager for this store as the deployment target and one for
		/// sourceStore as the source. sourceStore must not be null, because CreateVisualManager is
		/// called on it directly.
		/// </summary>
		public override InfoItemCommand GetEditDeploymentRuleCommand(InfoStore sourceStore)
		{

			InfoStoreVisualManager targetStoreVisualManager = CreateVisualManager();

			InfoStoreVisualManager sourceStoreVisualManager = sourceStore.CreateVisualManager();

			// The command receives the target manager first and the source manager second,
			// matching the order in which they were built above.
			return new StartEditDeploymentRulesCommand(targetStoreVisualManager, sourceStoreVisualManager);
		}

        //---------------------------------------
        public override ConcreteCommitCommand GetCommitCommand()
        {
            // Each call returns a new commit command bound to this store; no command is kept or
            // reused between calls.
            return new CommitToSPS2003Command(this);
        } // GetCommitCommand()


        public override Type[] GetDocumentPropertySetOwnerType()
        {
            // A new array is created on each call, so changing the returned array does not affect
            // later calls. Only these three library and list types are reported as owners of
            // document property sets.
            return new[] { typeof(SPS2003DocumentLibrary), typeof(SPS2003ImageLibrary), typeof(SPS2003List) };
        }

        //---------------------------------------
        internal SPS2003BaseList GetListUsingPropertySet(InfoItemPropertySet propertySet, bool returnUnCommittedAssignPropertySet)
        {
            // This is a breadth-first search seeded with every root. Each dequeued composite's
            // direct children are tested, and only SPS2003Site children are queued for further
            // descent. The first qualifying list in that visiting order is returned, or null if
            // none qualifies.
            var queue = new Queue<CompositeInfoItem>();
            foreach (CompositeInfoItem child in _roots)
            {
                queue.Enqueue(child);
            }
            
            // The loop ends only by returning a match or by emptying the queue. The tree is walked
            // at most once per call, with each site enqueued when its parent is visited.
            while (queue.Count != 0)
            {
                CompositeInfoItem compositeItem = queue.Dequeue();
                foreach (InfoItem child in compositeItem)
                {
                    // Only lists and sites are considered. Children of any other InfoItem type are
                    // ignored and never expanded.
                    if (child is SPS2003BaseList)
                    {
                        // A deleted list is skipped even when it still holds the property set, so
                        // a deleted owner can never be returned.
                        if (child.IsDeleted)
                        {
                            continue;
                        }
                        var listChild = (SPS2003BaseList)child;

                        // BaseType and ServerTemplate are read from the list as it stands now, so
                        // the composite type below reflects the list's current settings rather
                        // than those in place when the set was assigned.
                        int baseType = listChild.BaseType;
                        int serverTemplate = listChild.ServerTemplate;
                        // A match needs two things: the same property-set reference on the list,
                        // and this recomputed composite type equal to propertySet.CompositeType. A
                        // list holding the set under a template that no longer maps to that
                        // composite type is passed over.
                        int createCompositeType = CreatePropertySetCompositeType(baseType, serverTemplate);

                        if ((listChild.ChildrenPropertySet == propertySet) &&
                            (createCompositeType == propertySet.CompositeType))
                        {
                            // we have found the list that contains the property set


                            #region Validate that the propertyset to be returned is not an updated one --- Happens when AssignNewPropertyCommand is executed in a scense such as "UploadXmlMetaDataSetToListCommand"

                            bool isPropertySetLegit = true;

                            // When the caller passes true, the command history is not consulted
                            // and the first list that matches is returned immediately.
                            if (returnUnCommittedAssignPropertySet == false)
                            {
                                //Go over executed commmand, The propertyset may have been updated, but not comitted
                                foreach (Command command in ExecutedCommands)
                                {
                                    // Every executed command is visited in order, and each
                                    // relevant command overwrites the flag, so the last one wins.
                                    // For example, an AssignNewPropertySetCommand for this list
                                    // followed by a TaxKeyword modification leaves the flag true;
                                    // the reverse order leaves it false.
                                    if (command is AssignNewPropertySetCommand)
                                    {
                                        // The command's List is compared by reference with the
                                        // list currently being examined, so assignments to other
                                        // lists do not affect this one.
                                        if (((AssignNewPropertySetCommand)command).List == (SPS2003BaseList)child)
                                        {
                                            isPropertySetLegit = false; // propertyset is not legit since a newer version of if created
                                        }
                                    }

                                    if (command is ModifySPS2003PropertyCommand)
                                    {
                                        ModifySPS2003PropertyCommand propCommand = (ModifySPS2003PropertyCommand)command;
                                        InfoItemProperty property = propCommand.InfoItemProperty;

                                        // The test looks only at the property itself: managed
                                        // metadata named TaxKeyword in any letter case, via
                                        // InvariantCultureIgnoreCase. The command's list is not
                                        // checked, so such a command resets the flag for whichever
                                        // list is being examined.
                                        if (property.IsManagedMetadataProperty && property.Name.Equals("TaxKeyword", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            isPropertySetLegit = true; // propertyset was changed, and now valid again
                                        }
                                    }
                                }
                            }

                            #endregion

                            #region Return the propertyset      

                            // When the flag ends false, this list is not returned and the search
                            // continues. A later list with the same property set and composite
                            // type can still be returned, or null if none follows.
                            if (isPropertySetLegit)
                            {
                                // Return the propertyset
                                return (SPS2003BaseList)child;
                            }

                            #endregion
                        }
                    }
                    else if (child is SPS2003Site)
                    {
                        // Only sites are queued, so lists below a site are reached when that site
                        // is dequeued and its children are tested. The item is cast to SPS2003Site
                        // and then to CompositeInfoItem for the queue.
                        queue.Enqueue((SPS2003Site)child as CompositeInfoItem);
                    }
                }
            }
            // This is reached when the queue empties with no returned match, including when _roots
            // is empty or every matching list was deleted or judged stale.
            return null;
        }
    }
}
