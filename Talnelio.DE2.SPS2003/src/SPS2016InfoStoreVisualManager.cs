/*
 * Chooses tree icons for SharePoint 2016 items. InitializeImageList lets the base class fill the
 * shared image list first, then appends one 2013-style bitmap per site or list kind, with fuchsia
 * as the transparent colour, and records each image's position. The InfoItem overload of
 * GetImageListIcon maps an item to one of those positions by its class, its site flags or its list
 * template and base type. When none of these match, it falls back to the Type overload, which
 * looks at the class alone. MenuItemText and GetTabImage supply the menu caption and the tab
 * picture.
 */
using System;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using System.Drawing;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2016InfoStoreVisualManager : SPS2013InfoStoreVisualManager
    {

        // new image indexes in 2016
        private int _announcementsListIconIndex;
        /// <summary>
        /// Each position is read from the image count right after its own bitmap is added, so these
        /// fields mean something only after InitializeImageList has run; before that they hold 0.
        /// </summary>
        private int _calendarListIconIndex;
        private int _contactsListIconIndex;
        private int _customListIconIndex;
        private int _discussionListIconIndex;
        private int _documentLibraryIconIndex;
        private int _issuesListIconIndex;
        private int _linksListIconIndex;
        private int _pagesLibraryIconIndex;
        private int _pictureLibraryIconIndex;
        private int _projectTasksListIconIndex;
        private int _surveyIconIndex;
        private int _tasksListIconIndex;
        private int _siteIconIndex;
        private int _documentWorkspaceSiteIconIndex;
        private int _meetingWorkspaceSiteIconIndex;
        private int _webApplicationIconIndex;
        private int _folderIconIndex;
        private int _thingsToBringListIconIndex;
        private int _circulationsListIconIndex;
        private int _phoneCallMemoListIconIndex;
        private int _resourcesListIconIndex;
        private int _whereaboutsListIconIndex;
        private int _categoriesListIconIndex;
        private int _commentsListIconIndex;
        private int _postsListIconIndex;
        private int _objectivesListIconIndex;
        private int _agendaListIconIndex;
        private int _decisionsListIconIndex;
        private int _oneDriveListIconIndex; 
        private int _microsoftTeamsListIconIndex;
     
        

        public SPS2016InfoStoreVisualManager(SPS2016InfoStore infoStore) : base(infoStore) { }

        /// <summary>
        /// The base call must come first because it fills _imageList, and each index below is Count
        /// - 1 taken after its own Add, so the order of additions decides every number. Example: if
        /// the base leaves 20 images, the web application icon lands at 20, the folder at 21 and
        /// the announcements icon at 22.
        /// </summary>
        protected override void InitializeImageList()
        {
            base.InitializeImageList();

            // Server Icon
            Bitmap bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Web Application");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            // Count - 1 has to be read before the next Add; read later, it would record a
            // different bitmap's position.
            _webApplicationIconIndex = _imageList.Images.Count - 1;

            // Folder
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Folder");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _folderIconIndex = _imageList.Images.Count - 1;

            // AnNOUNCEMENT LIST ICON
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Announcements List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _announcementsListIconIndex = _imageList.Images.Count - 1;

            // Calendar list Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Calendar List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _calendarListIconIndex = _imageList.Images.Count - 1;

            // Contacts List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Contacts List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _contactsListIconIndex = _imageList.Images.Count - 1;

            // Custom list Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Custom List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _customListIconIndex = _imageList.Images.Count - 1;

            // Discussion List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Discussion List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _discussionListIconIndex = _imageList.Images.Count - 1;

            // Document Library Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Document Library");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _documentLibraryIconIndex = _imageList.Images.Count - 1;

            // Issues List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Issues List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _issuesListIconIndex = _imageList.Images.Count - 1;

            // Links List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Links List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _linksListIconIndex = _imageList.Images.Count - 1;

            // Pages Library Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Pages Library");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _pagesLibraryIconIndex = _imageList.Images.Count - 1;

            // Picture Library Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Picture Library");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _pictureLibraryIconIndex = _imageList.Images.Count - 1;

            // Survey Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Survey");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _surveyIconIndex = _imageList.Images.Count - 1;

            // Tasks List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Tasks List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _tasksListIconIndex = _imageList.Images.Count - 1;

            // Things To Bring List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Things To Bring List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _thingsToBringListIconIndex = _imageList.Images.Count - 1;

            // Decisions List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Decisions List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _decisionsListIconIndex = _imageList.Images.Count - 1;

            // Agenda List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Agenda List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _agendaListIconIndex = _imageList.Images.Count - 1;

            // Objectives List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Objectives List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _objectivesListIconIndex = _imageList.Images.Count - 1;

            // Posts List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Posts List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _postsListIconIndex = _imageList.Images.Count - 1;

            // Comments List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Comments List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _commentsListIconIndex = _imageList.Images.Count - 1;

            // Categories Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Categories List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _categoriesListIconIndex = _imageList.Images.Count - 1;

            // Whereabouts List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Whereabouts List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _whereaboutsListIconIndex = _imageList.Images.Count - 1;

            // Resources List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Resources List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _resourcesListIconIndex = _imageList.Images.Count - 1;

            // Phone Call Memo List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Phone Call Memo List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _phoneCallMemoListIconIndex = _imageList.Images.Count - 1;

            // Circulations List Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Circulations List");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _circulationsListIconIndex = _imageList.Images.Count - 1;

            // Site Icon (Blank Site)
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Blank Site");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            // Ordinary sites use the blank-site bitmap; meeting and document workspace sites get
            // their own images added below.
            _siteIconIndex = _imageList.Images.Count - 1;

            // onedrive  Icon (oneDrive Site)
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.onedrive");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _oneDriveListIconIndex = _imageList.Images.Count - 1;
            
            // MicrosoftTeams  Icon (MicrosoftTeams Site)
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.MicrosoftTeams");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _microsoftTeamsListIconIndex = _imageList.Images.Count - 1;

           // Document Workspace Site Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Document Workspace Site");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _documentWorkspaceSiteIconIndex = _imageList.Images.Count - 1;

            // Meeting Workspace Site Icon
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Meeting Workspace Site");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _meetingWorkspaceSiteIconIndex = _imageList.Images.Count - 1;

            // Replace default overlay
            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "filtered");
            // Overlay slot 4 gets the "filtered" bitmap, using the same fuchsia transparency as
            // the icons.
            SetImageListOverlayImage(bitmap, Color.Fuchsia, 4);
        }

        /// <summary>
        /// The caption depends on the store's side. A store whose type is not SPS2016 throws, so a
        /// subclass with another type has to override this property, as the 2019 manager does.
        /// </summary>
        public override string MenuItemText
        {
            get
            {
                if (_infoStore.InfoStoreType == InfoStoreType.SPS2016)
                {
                    if (InfoStore.Location != InfoStoreLocation.Source)
                    {
                        return "&Target SharePoint 2016";
                    }

                    return "&Source SharePoint 2016";
                }

                throw new InvalidOperationException("Unknown SharePoint type");

            }
        }

        public override System.Drawing.Image GetTabImage()
        {
            // The picture comes from the resource named after the SPS2013 enum value. A new Bitmap
            // copy is created on every call.
            return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), $"tabImage{InfoStoreType.SPS2013.ToString()}"));
        }

        /// <summary>
        /// Order decides ties. Composite items go through class checks for virtual server, site,
        /// list and folder. Within lists, template tests come before base-type tests, so a matching
        /// template wins. A list that matches nothing falls through to the folder check and then to
        /// the Type overload. Non-composite items get a file icon: files in a document library by
        /// their Url, and everything else by an empty string.
        /// </summary>
        public override int GetImageListIcon(InfoItem item)
        {
            if (item is CompositeInfoItem)
            {
                if (item is SPS2003VirtualServer)
                {
                    return _webApplicationIconIndex;
                }

                if (item is SPS2003Site)
                {
                    SPS2003Site webObject = item as SPS2003Site;

                    // The meeting flag is tested first, so a site flagged both ways shows the
                    // meeting workspace icon.
                    if (webObject.IsMeetingSite)
                    {
                        return _meetingWorkspaceSiteIconIndex;
                    }

                    if (webObject.IsDocumentSite)
                    {
                        return _documentWorkspaceSiteIconIndex;
                    }
             
                    return _siteIconIndex;
                }
                if (item is SPS2003BaseList)
                {
                    SPS2003BaseList list = item as SPS2003BaseList;

                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Announcements)
                    {
                        return _announcementsListIconIndex;
                    }

                    // Events and Meetings templates share the calendar icon.
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Events || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Meetings)
                    {
                        return _calendarListIconIndex;
                    }

                    // Contacts and MeetingUser templates share the contacts icon.
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Contacts || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingUser)
                    {
                        return _contactsListIconIndex;
                    }

                    // The discussion base type is also accepted here, ahead of the later template
                    // tests, so such a list gets this icon even if its template would match one of
                    // them; surveys are handled the same way below.
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DiscussionBoard || list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                    {
                        return _discussionListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.IssueTracking)
                    {
                        return _issuesListIconIndex;
                    }

                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Links)
                    {
                        return _linksListIconIndex;
                    }

                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary)
                    {
                        return _pictureLibraryIconIndex;
                    }

                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.GanttTasks)
                    {
                        return _projectTasksListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Survey || list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey)
                    {
                        return _surveyIconIndex;
                    }

                    // Tasks and HierarchyTasks templates share the tasks icon.
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Tasks || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HierarchyTasks)
                    {
                        return _tasksListIconIndex;
                    }
                    // WebPageLibrary and HomePageLibrary templates share the pages library icon.
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPageLibrary || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HomePageLibrary)
                    {
                        return _pagesLibraryIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ThingsToBring)
                    {
                        return _thingsToBringListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Circulation)
                    {
                        return _circulationsListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.CallTrack)
                    {
                        return _phoneCallMemoListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Facility)
                    {
                        return _resourcesListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Whereabouts)
                    {
                        return _whereaboutsListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Categories)
                    {
                        return _categoriesListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Comments)
                    {
                        return _commentsListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Posts)
                    {
                        return _postsListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingObjective || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingObjective)
                    {
                        return _objectivesListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Agenda || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Agenda)
                    {
                        return _agendaListIconIndex;
                    }
                    if (list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Decision || list.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Decision)
                    {
                        return _decisionsListIconIndex;
                    }

                    // These base-type fallbacks are reached only when no template matched.
                    // Example: a document library with an unlisted template still gets the
                    // document library icon.
                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    {
                        return _documentLibraryIconIndex;
                    }

                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                    {
                        return _discussionListIconIndex;
                    }

                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Issue)
                    {
                        return _issuesListIconIndex;
                    }

                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey)
                    {
                        return _surveyIconIndex;
                    }
                    // Generic lists and the two numeric base types noted inline share the custom
                    // list icon. Any other base type leaves the list block and is handled by the
                    // checks after it.
                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList ||
                        list.BaseType == -1 || // BaseType.Task
                        list.BaseType == 2 // BaseType.UsertInformation
                    )
                    {
                        return _customListIconIndex;
                    }
                }

                if (item is SPS2003Folder)
                {
                    return _folderIconIndex;
                }

                // Composite items not matched above, including lists with unmatched base types,
                // are resolved by type alone, and that overload returns -1 for types it does not
                // know.
                return GetImageListIcon(item.GetType());

            }
            else
            {
                // GetParentList() is called on every SPS2003File that reaches this test, so such a
                // file needs a parent list here. Files in other lists, and all other non-composite
                // items, use the empty-string lookup.
                if (item is SPS2003File &&
                    ((SPS2003File)item).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                {
                    return GetFileImageIndex(item.Url);
                }

                return GetFileImageIndex(string.Empty);
            }
        }

        /// <summary>
        /// Compares exact types in order, except for lists, where any subclass of SPS2003BaseList
        /// matches. Document and image libraries are tested before that, so they keep their own
        /// icons, while other list subclasses get the custom list icon. Files and the do-not-deploy
        /// option use image indexes not declared in this class, and unknown types return -1.
        /// </summary>
        public override int GetImageListIcon(Type compositeType)
        {
            if (compositeType == typeof(SPS2003VirtualServer))
            {
                return _webApplicationIconIndex;
            }
            else if (compositeType == typeof(SPS2003Wss) || compositeType == typeof(SPS2003RootWss))
            {
                return _siteIconIndex;
            }
            else if (compositeType == typeof(SPS2003DocumentLibrary))
            {
                return _documentLibraryIconIndex;
            }
            else if (compositeType == typeof(SPS2003ImageLibrary))
            {
                return _pictureLibraryIconIndex;
            }

            else if (compositeType == typeof(SPS2003BaseList) || compositeType.IsSubclassOf(typeof(SPS2003BaseList)))
            {
                return _customListIconIndex;
            }
            else if (compositeType == typeof(SPS2003Folder))
            {
                return _folderIconIndex;
            }
            else if (compositeType == typeof(SPS2003File))
            {
                return _itemsImageIndex;
            }
            else if (compositeType == typeof(IDoNotDeployOption))
            {
                return _doNotDeployImageIndex;
            }

            return -1;
        }
    }
}
