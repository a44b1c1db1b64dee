/*
 * Builds and maintains SharePoint 2003 lists. The static CreateList dispatcher picks the concrete
 * list class and a default property set from the server template and base type, then constructs
 * it. Plain list instances add an AllowMultipleResponses property backed by the property set and a
 * document-library condition on copy acceptance. For discussion boards only, the child modified
 * and removed events drive a map of deployed discussion files, so a copy's parent link is fixed
 * whether the parent or the child is deployed first.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// SharePoint list that contains multiple items.
	/// </summary>    
	public class SPS2003List : SPS2003BaseList
    {
        #region Ctor

        /// <summary>
        /// Creates a new SPS2003List object. This object can belong to a list, survey or discussion board site.
        /// </summary>
        /// <param name="parameters">The list creation parameters.</param>
        public SPS2003List(ListCreationParamsStruct parameters) : base(parameters)
        {            
            //// List-specific
            Initializing = true;

            // Both assignments run while Initializing is true, and it is cleared only after the
            // last one, so any further parameter-driven assignment belongs between these two flag
            // lines.
            AllowMultipleResponses = parameters.allowMultipleResponses;
            FeatureId = parameters.featureId;

            Initializing = false;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Key is a source-side parent item, such as the post a discussion reply answers; value
        /// holds the deployed copies in this list whose source has that parent. Entries are added
        /// on deploy and removed once emptied on undeploy or removal.
        /// </summary>
        private readonly Dictionary<InfoItem, InfoItemCollection> _sourceDiscussionItemToChildrenItems = new Dictionary<InfoItem, InfoItemCollection>();

        #endregion

        protected override void OnChildModified(object sender, InfoItemModifiedEventArgs e)
        {
            // The base handling runs first, and discussion hierarchy tracking is added only when
            // this list is a discussion board.
            base.OnChildModified(sender, e);
            if (BaseType == (int)SPBaseType.DiscussionBoard)
            {
                HandleChildModified(e);
            }
        }

        protected override void OnChildRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            base.OnChildRemoved(sender, e);
            if (BaseType == (int)SPBaseType.DiscussionBoard)
            {
                HandleChildRemoved(e);
            }
        }

        public override bool CanAcceptCopyOfItem(InfoItem item)
        {
            // A document library accepts a copy only when the base check passes and it is a
            // catalog, is not on a meeting site, or is not a multiple-data list. Example: a
            // multiple-data, non-catalog library on a meeting site gives (false || false || false)
            // and refuses every copy.
            if (BaseType == (int)SPBaseType.DocumentLibrary)
            {
                return (IsCatalog || !GetParentSite().IsMeetingSite || !MultipleDataList) &&
                       base.CanAcceptCopyOfItem(item);
            }
            return base.CanAcceptCopyOfItem(item);
        }

        #region Properties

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
                // When the list's property set does not define the property, it reads as false
                // instead of being looked up.
                if (PropertySet[SPS2003InfoStore.AllowMultiResponsesProperty.Name] == null) return false;
                return (bool)Properties[SPS2003InfoStore.AllowMultiResponsesProperty.Name];
            }
            set
            {
                // Writes are ignored when the property set lacks the property; otherwise
                // SetPropertyValue is called only when the stored value is unset or differs, so
                // setting the same value again leaves the property untouched.
                if (PropertySet[SPS2003InfoStore.AllowMultiResponsesProperty.Name] == null) return;
                object currentValue = Properties[SPS2003InfoStore.AllowMultiResponsesProperty.Name];
                if (currentValue == null || ((bool)currentValue != value))
                {
                    SetPropertyValue(SPS2003InfoStore.AllowMultiResponsesProperty.Name, value);
                }
            }
        }
        #endregion

        #region Static helper functions

        /// <summary>
        /// Chooses the concrete class mainly by server template, and consults the base type only
        /// for templates not listed. Each branch fills in a default property set only when the
        /// caller passed none, and picks that default from the base type and template fields inside
        /// paramsStruct, not from the two int arguments.
        /// </summary>
        public static SPS2003BaseList CreateList(ListCreationParamsStruct paramsStruct, int baseType, int serverTemplate)
        {
            // need a specific type of list
            SPS2003InfoStore infoStore = paramsStruct.infoStore;

            switch (serverTemplate)
            {
                case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary:
                case (int)SPListTemplateType.WebTemplateCatalog:
                case (int)SPListTemplateType.WebPartCatalog:
                case (int)SPListTemplateType.ListTemplateCatalog:
                case (int)SPListTemplateType.MasterPageCatalog:
                case (int)SPListTemplateType.WebPageLibrary:
                case (int)SPListTemplateType.DataConnectionLibrary:
                case (int)SPListTemplateType.Meetings:
                case (int)SPListTemplateType.HomePageLibrary:
                case (int)SPListTemplateType.PersonalDocumentLibrary:
                case (int)SPListTemplateType.PrivateDocumentLibrary:

                    // These document-library-like templates get a property set from
                    // ListPropertySet before CreateDoclib is called, so CreateDoclib's own
                    // meeting-site or document library default does not apply on this path.
                    if (paramsStruct.propertySet == null)
                        paramsStruct.propertySet = infoStore.ListPropertySet((SPBaseType)paramsStruct.baseType, (SPListTemplateType)paramsStruct.serverTemplate, paramsStruct.parent.IsMeetingSite);
                    return CreateDoclib(paramsStruct);

                case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary:
                    return CreatePiclib(paramsStruct);

                case (int)BuiltInListTemplates.SharePointAreaListing:
                    if (paramsStruct.propertySet == null)
                        paramsStruct.propertySet = infoStore.AreaListingCompositePropertySet;

                    return new SPS2003AreaListing(paramsStruct);

                default:

                    // A Base template yields a list template object; any other unlisted template
                    // is routed by base type below.
                    if ((int)serverTemplate == (int)BuiltInListTemplates.Base)
                    {

                        if (paramsStruct.propertySet == null)
                            paramsStruct.propertySet = infoStore.ListPropertySet((SPBaseType)paramsStruct.baseType, (SPListTemplateType)paramsStruct.serverTemplate, paramsStruct.parent.IsMeetingSite);

                        return new SPS2003ListTemplate(paramsStruct);
                    }
                    else
                    {

                        switch ((SPBaseType)baseType)
	                    {
						
		                    // Document libraries reach CreateDoclib with no property set
		                    // preselected, so it picks the meeting-site or regular document
		                    // library set itself. Every other base type, listed or not, becomes a
		                    // plain SPS2003List.
		                    case SPBaseType.DocumentLibrary:
                                return CreateDoclib(paramsStruct);
                            case SPBaseType.GenericList:
                            case SPBaseType.DiscussionBoard:
                            case SPBaseType.Issue:
                            case SPBaseType.Survey:
                                return CreateList(paramsStruct);
			
                            default:
				                return CreateList(paramsStruct); 
	                    }
                    }
            }
        }

        private static SPS2003DocumentLibrary CreateDoclib(ListCreationParamsStruct paramsStruct)
        {
            SPS2003InfoStore infoStore = paramsStruct.infoStore;

            if (paramsStruct.propertySet == null)
            {
                // We need to check if this a regular doclib or a meeting site doclib
                if (paramsStruct.parent.IsMeetingSite)
                    paramsStruct.propertySet = infoStore.MeetingSiteDocumentLibraryPropertySet;
                else
                    paramsStruct.propertySet = infoStore.DocumentLibraryPropertySet;
            }

            return new SPS2003DocumentLibrary(paramsStruct);
        }


        private static SPS2003ImageLibrary CreatePiclib(ListCreationParamsStruct paramsStruct)
        {
            SPS2003InfoStore infoStore = paramsStruct.infoStore;

            if (paramsStruct.propertySet == null)
            {
                // We need to check if this a regular doclib or a meeting site doclib
                if (paramsStruct.parent.IsMeetingSite)
                    paramsStruct.propertySet = infoStore.MeetingSiteImageLibraryPropertySet;
                else
                    paramsStruct.propertySet = infoStore.ImageLibraryPropertySet;

            }

            return new SPS2003ImageLibrary(paramsStruct);
        }

        /// <summary>
        /// Same pattern for plain lists: the default set comes from ListPropertySet, using the
        /// template, the base type and whether the parent is a meeting site.
        /// </summary>
        private static SPS2003List CreateList(ListCreationParamsStruct paramsStruct)
        {
            SPS2003InfoStore infoStore = paramsStruct.infoStore;

            // If the propertySet wasn't sent, we need to choose a predefined property set to it
            if (paramsStruct.propertySet == null)
            {
                // assigning the property set
                paramsStruct.propertySet = infoStore.ListPropertySet((SPBaseType)paramsStruct.baseType, (SPListTemplateType)paramsStruct.serverTemplate, paramsStruct.parent.IsMeetingSite);
            }
            return new SPS2003List(paramsStruct);
        }
        #endregion Static helper functions

        #region Discussions Handling

        private void HandleChildModified(InfoItemModifiedEventArgs e)
        {
            // Only files count, and only when the first modified property name is DeployTargets. A
            // non-null DeploySource marks the file as a deployed copy, and a null one as
            // undeployed.
            if (!(e.Item is SPS2003File)) return;

            if (e.ModifiedProperties != null &&
                e.ModifiedProperties.Count > 0 &&
                e.ModifiedProperties[0] == "DeployTargets")
            {
                if (e.Item.DeploySource != null)
                {
                    UpdateDiscussionsItemsHierarchyOnChildDeployed((SPS2003File)e.Item);
                }
                else
                {
                    UpdateDiscussionsItemsHierarchyOnChildUnDeployed(e.Item);
                }
            }
        }

        private void HandleChildRemoved(InfoItemModifiedEventArgs e)
        {
            // Removing a file drops it from the discussion map the same way an undeploy does.
            if (!(e.Item is SPS2003File)) return;

            UpdateDiscussionsItemsHierarchyOnChildUnDeployed(e.Item);
        }

        private void UpdateDiscussionsItemsHierarchyOnChildDeployed(SPS2003File newFile)
        {
            // Example: source reply R has parent post P. When copy R2 deploys, R2 is filed under
            // P, and if P already has a deployed copy P2, R2's parent becomes P2. When P later
            // deploys as P2, the lookup keyed by P finds R2 and sets its parent to P2.
            if (newFile.DeploySource == null) return;

            InfoItem parentItem;
            InfoItem fileSource = newFile.DeploySource;

            if (fileSource is IHierarchalItem)
            {
                parentItem = ((IHierarchalItem)fileSource).ParentItem;
            }
            else
            {
                // A source that is not hierarchical ends the method here, so the child rewiring
                // below is skipped as well.
                return;
            }

            if (parentItem != null)
            {
                InfoItemCollection children;
                // If the parent is a source discussion item add this item to it's children 
                if (!_sourceDiscussionItemToChildrenItems.TryGetValue(parentItem, out children))
                {
                    children = new InfoItemCollection();
                    _sourceDiscussionItemToChildrenItems[parentItem] = children;
                }
                // The copy is recorded even when the parent has no deploy target yet, so the
                // second half of this method can link it once the parent arrives.
                children.Add(newFile);

                // Update the parent target item
                if (parentItem.DeployTargets != null && parentItem.DeployTargets.Count > 0)
                {
                    // When there are several deploy targets, only the first is used as the parent.
                    newFile.ParentItem = parentItem.DeployTargets[0];
                }
            }

            //If the new file we are dealing with acts as a parent for another item that was deployed before it, we need to update those children
            InfoItemCollection childrenItems;
            // Keys are source items, so the lookup uses the new file's source rather than the file
            // itself.
            if (_sourceDiscussionItemToChildrenItems.TryGetValue(fileSource, out childrenItems))
            {
                foreach (SPS2003File childrenItem in childrenItems.OfType<SPS2003File>())
                {
                    childrenItem.ParentItem = newFile;
                }
            }
        }

        private void UpdateDiscussionsItemsHierarchyOnChildUnDeployed(InfoItem file)
        {
            // FirstOrDefault on the dictionary yields a default pair with a null Key when no
            // collection contains the file, and the null check below handles that. Only the first
            // containing entry is updated.
            InfoItem discussionItem = _sourceDiscussionItemToChildrenItems.FirstOrDefault(x => x.Value.Contains(file)).Key;

            InfoItemCollection children;
            if (discussionItem != null && _sourceDiscussionItemToChildrenItems.TryGetValue(discussionItem, out children))
            {
                children.Remove(file);

                // Empty entries are removed, so the map keeps only parents that still have tracked
                // copies.
                if (children.Count == 0)
                {
                    _sourceDiscussionItemToChildrenItems.Remove(discussionItem);
                }
            }
        }
        #endregion
    }
}
