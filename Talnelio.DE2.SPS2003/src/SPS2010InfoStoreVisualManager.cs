/*
 * Supplies the SharePoint 2010 look of an info store in the user interface. It extends the 2003
 * visual manager by appending 2010 icons to the inherited image list, recording where each icon
 * landed, and mapping items and composite types to those positions. InitializeImageList must run
 * before any GetImageListIcon call, because every index field stays 0 until then. The item
 * overload picks an icon from the item's runtime type, its site flags and its list template or
 * base type. Anything it cannot place goes to the Type overload or to the base class's file index
 * lookup. MenuItemText and GetTabImage supply the menu caption and tab picture for SPS2010 stores.
 */
using System;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2010InfoStoreVisualManager
        : SPS2003InfoStoreVisualManager
    {
        #region Fields
        /// <summary>
        /// Each index field is a position in the shared _imageList, not an icon id. All start at 0
        /// and hold real positions only after InitializeImageList has run, so an earlier lookup
        /// would point at the first image in the list.
        /// </summary>
        private int _announcementsListIconIndex = 0;
        private int _calendarListIconIndex = 0;
        private int _contactsListIconIndex = 0;
        private int _customListIconIndex = 0;
        private int _discussionListIconIndex = 0;
        private int _documentLibraryIconIndex = 0;
        private int _issuesListIconIndex = 0;
        private int _linksListIconIndex = 0;
        private int _pagesLibraryIconIndex = 0;
        private int _pictureLibraryIconIndex = 0;
        private int _projectTasksListIconIndex = 0;
        private int _surveyIconIndex = 0;
        private int _tasksListIconIndex = 0;
        private int _siteIconIndex = 0;
        private int _documentWorkspaceSiteIconIndex = 0;
        private int _meetingWorkspaceSiteIconIndex = 0;
        /// <summary>
        /// _webApplicationIconIndex serves both SPS2003VirtualServer items and the
        /// SPS2003VirtualServer type in the two GetImageListIcon overloads.
        /// </summary>
        private int _webApplicationIconIndex = 0;
        private int _folderIconIndex = 0;
        private int _thingsToBringListIconIndex = 0;
        private int _circulationsListIconIndex = 0;
        private int _phoneCallMemoListIconIndex = 0;
        private int _resourcesListIconIndex = 0;
        private int _whereaboutsListIconIndex = 0;
        private int _categoriesListIconIndex = 0;
        private int _commentsListIconIndex = 0;
        private int _postsListIconIndex = 0;
        private int _objectivesListIconIndex = 0;
        private int _agendaListIconIndex = 0;
        private int _decisionsListIconIndex = 0;
        private int _onedriveListIconIndex = 0;
        private int _microsoftTeamsListIconIndex = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Passes the store straight to the base constructor; the 2010 icons are loaded only in
        /// InitializeImageList, not here.
        /// </summary>
        public SPS2010InfoStoreVisualManager(SPS2010InfoStore infoStore)
            : base(infoStore)
        {
        }
        #endregion

        #region overrides
        /// <summary>
        /// Initialize image list, (example: Icons)
        /// </summary>
        protected override void InitializeImageList()
        {
            // The inherited icons go in first, so every 2010 icon is appended after them; if the
            // base adds N images, the web application icon lands at index N and the folder icon at
            // N+1.
            base.InitializeImageList();

            // Each block loads an embedded bitmap, adds it with Fuchsia as the transparent mask
            // color, and stores Count - 1, the position of the image just added; the mapping stays
            // right only while each index line directly follows its own Add.
            Bitmap icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Web Application");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _webApplicationIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Folder");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _folderIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Announcements List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _announcementsListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Calendar List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _calendarListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Contacts List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _contactsListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Custom List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _customListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Discussion List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _discussionListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Document Library");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _documentLibraryIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Issues List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _issuesListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Links List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _linksListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Pages Library");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _pagesLibraryIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Picture Library");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _pictureLibraryIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Project Tasks List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _projectTasksListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Survey");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _surveyIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Tasks List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _tasksListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Things To Bring List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _thingsToBringListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Decisions List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _decisionsListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Agenda List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _agendaListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Objectives List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _objectivesListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Posts List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _postsListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Comments List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _commentsListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Categories List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _categoriesListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Whereabouts List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _whereaboutsListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Resources List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _resourcesListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Phone Call Memo List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _phoneCallMemoListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Circulations List");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _circulationsListIconIndex = _imageList.Images.Count - 1;

            // The Blank Site bitmap becomes the icon for ordinary sites, stored in _siteIconIndex
            // and also returned for SPS2003Wss and SPS2003RootWss types.
            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Blank Site");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _siteIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.onedrive");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _onedriveListIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.MicrosoftTeams");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _microsoftTeamsListIconIndex = _imageList.Images.Count - 1;

            // The two workspace icons are added last, so their positions are Count - 1 after every
            // earlier block, and adding a block above shifts them.
            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Document Workspace Site");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _documentWorkspaceSiteIconIndex = _imageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "_2010.Meeting Workspace Site");
            _imageList.Images.Add(icon, Color.Fuchsia);
            _meetingWorkspaceSiteIconIndex = _imageList.Images.Count - 1;

            // The filtered bitmap gets no index field; it is handed to the base class's
            // SetImageListOverlayImage with the same transparent color.
            icon = EmbeddedResourcesManager.GetBitmap(GetType(), "filtered");
            SetImageListOverlayImage(icon, Color.Fuchsia, 4);


        }
        /// <summary>
        /// Get MenuText for InfoStore association
        /// </summary>
        public override string MenuItemText
        {
            // Only SPS2010 stores get a caption; the ampersand marks the following letter as the
            // menu access key, so the items read Source SharePoint 2010 and Target SharePoint 2010
            // with S and T as keys.
            get
            {
                if (this._infoStore.InfoStoreType == InfoStoreType.SPS2010)
                {
                    // Any location other than Source, not only Target, yields the Target caption.
                    if (InfoStore.Location == InfoStoreLocation.Source)
                    {
                        return "&Source SharePoint 2010";
                    }
                    else
                        return "&Target SharePoint 2010";
                }
                // Any other store type reaching this manager throws instead of returning a
                // caption.
                throw new InvalidOperationException("Unknown SharePoint type");
            }
        }

        /// <summary>
        /// Serve Infostore tab image
        /// </summary>
        /// <returns></returns>
        public override Image GetTabImage()
        {
            // Enum ToString gives the member name, so the resource looked up is tabImageSPS2010;
            // wrapping it in new Bitmap hands the caller its own Bitmap object built from the
            // embedded one.
            return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), "tabImage" + InfoStoreType.SPS2010.ToString()));
        }

        /// <summary>
        /// Get ImageListIcon for InfoItem
        /// </summary>
        /// <param name="item"></param>
        public override int GetImageListIcon(InfoItem item)
        {
            // Composite items are resolved by kind in a fixed order: virtual server, site, list,
            // folder, then the Type overload; non-composite items drop to the file branch below.
            if (item is CompositeInfoItem)
            {
                if (item is SPS2003VirtualServer)
                {
                    return _webApplicationIconIndex;
                }
                if (item is SPS2003Site)
                {
                    SPS2003Site site = item as SPS2003Site;

                    // IsMeetingSite is tested before IsDocumentSite, so a site flagged as both
                    // shows the meeting workspace icon.
                    if (site.IsMeetingSite)
                    {
                        return _meetingWorkspaceSiteIconIndex;
                    }
                    else if (site.IsDocumentSite)
                    {
                        return _documentWorkspaceSiteIconIndex;
                    }
                    else
                    {
                        return _siteIconIndex;
                    }
                }

                // Lists are matched on ServerTemplate first and on BaseType only afterwards, so a
                // specific template wins over its base type; a picture library whose base type is
                // a document library still gets the picture icon because its template check comes
                // earlier.
                if (item is SPS2003BaseList)
                {
                    SPS2003BaseList list = item as SPS2003BaseList;

                    if (list.ServerTemplate == (int)SPListTemplateType.Announcements)
                    {
                        return _announcementsListIconIndex;

                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Events ||
                       list.ServerTemplate == (int)SPListTemplateType.Meetings)
                    {
                        // Events and Meetings templates share the calendar icon.
                        return _calendarListIconIndex;

                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Contacts ||
                        list.ServerTemplate == (int)SPListTemplateType.MeetingUser)
                    {
                        // Contacts and MeetingUser templates share the contacts icon.
                        return _contactsListIconIndex;
                    }
                    else if ((list.ServerTemplate == (int)SPListTemplateType.DiscussionBoard ||
                        list.BaseType == (int)SPBaseType.DiscussionBoard
                        ))
                    {
                        // Discussion boards match on either the template or the base type here,
                        // ahead of the remaining template checks.
                        return _discussionListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.IssueTracking)
                    {
                        return _issuesListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Links)
                    {
                        return _linksListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.PictureLibrary)
                    {
                        return _pictureLibraryIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.GanttTasks)
                    {
                        return _projectTasksListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Survey ||
                        list.BaseType == (int)SPBaseType.Survey)
                    {
                        return _surveyIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Tasks)
                    {
                        return _tasksListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.WebPageLibrary ||
                        list.ServerTemplate == (int)SPListTemplateType.HomePageLibrary)
                    {
                        // Web page and home page libraries share the pages library icon.
                        return _pagesLibraryIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.ThingsToBring)
                    {
                        return _thingsToBringListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Circulation)
                    {
                        return _circulationsListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.CallTrack)
                    {
                        return _phoneCallMemoListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Facility)
                    {
                        return _resourcesListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Whereabouts)
                    {
                        return _whereaboutsListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Categories)
                    {
                        return _categoriesListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Comments)
                    {
                        return _commentsListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Posts)
                    {
                        return _postsListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.MeetingObjective || list.ServerTemplate == (int)SPListTemplateType.MeetingObjective)
                    {
                        return _objectivesListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Agenda || list.ServerTemplate == (int)SPListTemplateType.Agenda)
                    {
                        return _agendaListIconIndex;
                    }
                    else if (list.ServerTemplate == (int)SPListTemplateType.Decision || list.ServerTemplate == (int)SPListTemplateType.Decision)
                    {
                        return _decisionsListIconIndex;
                    }
                    else if (list.BaseType == (int)SPBaseType.DocumentLibrary)
                    {
                        // From here on only BaseType is consulted, as a fallback for lists whose
                        // template matched none of the cases above, such as document libraries
                        // built on other templates.
                        return _documentLibraryIconIndex;
                    }
                    else if (list.BaseType == (int)SPBaseType.DiscussionBoard)
                    {
                        return _discussionListIconIndex;
                    }
                    else if (list.BaseType == (int)SPBaseType.Issue)
                    {
                        return _issuesListIconIndex;
                    }
                    else if (list.BaseType == (int)SPBaseType.Survey)
                    {
                        return _surveyIconIndex;
                    }
                    else if (list.BaseType == (int)SPBaseType.GenericList ||
                        list.BaseType == -1 ||
                        list.BaseType == 2)
                    {
                        // Generic lists and the raw base type values -1 and 2 get the custom list
                        // icon; a list matching nothing at all leaves this block and continues to
                        // the folder test and then the Type overload.
                        return _customListIconIndex;
                    }
                }
                // Folder is tested after the list block, so an item reaching it is either a folder
                // or a composite that no earlier branch returned for.
                if (item is SPS2003Folder)
                {

                    return _folderIconIndex;
                }
                else
                {
                    // Any other composite, including an unmatched list, is looked up by its
                    // runtime type; that overload returns -1 when the type is not one it knows.
                    return GetImageListIcon(item.GetType());
                }
            }
            else if (item is SPS2003File)
            {
                // Only files whose parent list is a document library get an icon from their URL;
                // other files, and every non-composite item that is not a file, get the base
                // class's file index for an empty name.
                if (((SPS2003File)item).GetParentList().BaseType == (int)SPBaseType.DocumentLibrary)
                    return GetFileImageIndex(item.Url);
            }

            return GetFileImageIndex(string.Empty);
        }

        /// <summary>
        /// return ImageListIcon for CompositeInfoItem type
        /// </summary>
        /// <param name="compositeType"></param>
        /// <returns></returns>
        public override int GetImageListIcon(Type compositeType)
        {
            // These comparisons test exact types, so a subclass of SPS2003VirtualServer,
            // SPS2003Wss or SPS2003Folder does not match its branch here.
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
            else if (compositeType == typeof(SPS2003BaseList) ||
                compositeType.IsSubclassOf(typeof(SPS2003BaseList)))
            {
                // Reached for SPS2003BaseList and any subclass not caught by the two library
                // checks above, which run first so those library types keep their own icons.
                return _customListIconIndex;
            }
            else if (compositeType == typeof(SPS2003Folder))
            {
                return _folderIconIndex;
            }
            else if (compositeType == typeof(SPS2003File))
            {
                // Files map to the inherited _itemsImageIndex, since a type alone carries no URL
                // to derive a file icon from.
                return _itemsImageIndex;
            }
            else if (compositeType == typeof(IDoNotDeployOption))
            {
                // Matches only when the type passed is exactly IDoNotDeployOption, not a class
                // implementing it.
                return _doNotDeployImageIndex;
            }

            // -1 is returned for any type not listed above, and the item overload passes it back
            // unchanged.
            return -1;
        }
        #endregion
    }
}
