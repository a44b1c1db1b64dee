/*
 * Extends the SharePoint 2010 visual manager with SharePoint 2013 icons and labels.
 * InitializeImageList first lets the base class fill the shared _imageList, then appends one
 * bitmap per site, list or folder kind and records each one's position in a field.
 * GetImageListIcon maps a tree item, or a type, to one of those positions. Non-composite items
 * fall back to a file icon chosen from the item Url, or from an empty string. MenuItemText and
 * GetTabImage supply the menu caption and tab picture, with OneDrive and Microsoft Teams stores
 * getting their own tab images. The index fields stay 0 until InitializeImageList has run, so icon
 * lookups only make sense after it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Image = System.Drawing.Image;
using Talnelio.Common.Interop.WinApi;
using Talnelio.DE2.FileSystem;
namespace Talnelio.DE2.SPS2003
{
	public class SPS2013InfoStoreVisualManager : SPS2010InfoStoreVisualManager
	{
		/// <summary>
		/// Each field is a position in _imageList. It is read as Images.Count - 1 right after its
		/// own bitmap is added, so it stays correct however many images the base class added
		/// before.
		/// </summary>
		int _announcementsListIconIndex,
		_calendarListIconIndex,
		_contactsListIconIndex,
		_customListIconIndex,
		_discussionListIconIndex,
		_documentLibraryIconIndex,
		_issuesListIconIndex,
		_linksListIconIndex,
		_pagesLibraryIconIndex,
		_pictureLibraryIconIndex,
		_projectTasksListIconIndex,
		_surveyIconIndex,
		_tasksListIconIndex,
		_siteIconIndex,
		_siteIconOnedrive,
		_siteIconMicrosoftTeams,
		_documentWorkspaceSiteIconIndex,
		_meetingWorkspaceSiteIconIndex,
		_webApplicationIconIndex,
		_folderIconIndex,
		_thingsToBringListIconIndex,
		_circulationsListIconIndex,
		_phoneCallMemoListIconIndex,
		_resourcesListIconIndex,
		_whereaboutsListIconIndex,
		_categoriesListIconIndex,
		_commentsListIconIndex,
		_postsListIconIndex,
		_objectivesListIconIndex,
		_agendaListIconIndex,
		_decisionsListIconIndex;

		public SPS2013InfoStoreVisualManager(SPS2013InfoStore infoStore) : base(infoStore)
		{ }

		/// <summary>
		/// The base call must come first so these icons are appended after the base images. For
		/// example, if the base leaves 20 images, the web application icon gets index 20 and the
		/// folder icon 21. Fuchsia is passed as the transparent mask color for every bitmap.
		/// </summary>
		protected override void InitializeImageList()
		{
			base.InitializeImageList();

			Bitmap bmp;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Web Application");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_webApplicationIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Folder");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_folderIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Announcements List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_announcementsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Calendar List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_calendarListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Contacts List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_contactsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Custom List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_customListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Discussion List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_discussionListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Document Library");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_documentLibraryIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Issues List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_issuesListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Links List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_linksListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Pages Library");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_pagesLibraryIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Picture Library");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_pictureLibraryIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Survey");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_surveyIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Tasks List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_tasksListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Things To Bring List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_thingsToBringListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Decisions List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_decisionsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Agenda List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_agendaListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Objectives List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_objectivesListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Posts List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_postsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Comments List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_commentsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Categories List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_categoriesListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Whereabouts List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_whereaboutsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Resources List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_resourcesListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Phone Call Memo List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_phoneCallMemoListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Circulations List");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_circulationsListIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Blank Site");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_siteIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.onedrive");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_siteIconOnedrive = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.MicrosoftTeams");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_siteIconMicrosoftTeams = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Document Workspace Site");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_documentWorkspaceSiteIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "_2013.Meeting Workspace Site");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_meetingWorkspaceSiteIconIndex = _imageList.Images.Count - 1;

            // The "filtered" bitmap gets no index field here. It is handed to
            // SetImageListOverlayImage with overlay index 4.
            bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "filtered");
            SetImageListOverlayImage(bmp, Color.Fuchsia, 4);

        }


        /// <summary>
        /// Only the SPS2013 store type is handled, and any other type throws. A store whose
        /// location is anything but Source is labelled as the target. The ampersand marks the menu
        /// access key.
        /// </summary>
        public override string MenuItemText
		{
			get
			{
				// ReSharper disable once SwitchStatementMissingSomeCases
				switch (_infoStore.InfoStoreType)
				{
					case InfoStoreType.SPS2013:
						if (InfoStore.Location != InfoStoreLocation.Source)
							return "&Target SharePoint 2013";
						return "&Source SharePoint 2013";
					default:
						throw new System.InvalidOperationException("Unknown SharePoint type");
				}
			}
		}

		/// <summary>
		/// OneDrive is tested before Microsoft Teams, so a store that reports both gets the
		/// OneDrive image. Otherwise the resource name is built from the enum name, giving
		/// "tabImageSPS2013". Each call returns a newly constructed Bitmap.
		/// </summary>
		public override Image GetTabImage()
		{
			if(_infoStore.IsOneDrive())
			{
				return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), "tabImageOneDrive"));
			}
			if (_infoStore.IsMicrosoftTeams())
			{
				return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), "microsoftteams"));
			}
			return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), "tabImage" + InfoStoreType.SPS2013));
		}

		/// <summary>
		/// Composite items are matched by runtime type: virtual server, site, list, then folder.
		/// Any composite that matches none of these goes to the type-based overload. Leaf items get
		/// a file icon instead.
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
					// A meeting workspace wins over a document workspace, and both win over the
					// store-title checks for "OneDrive" and "Microsoft Teams". A site that matches
					// none of these gets the plain site icon.
					SPS2003Site spsSite = item as SPS2003Site;
					if ((bool)spsSite.IsMeetingSite)
					{
						return _meetingWorkspaceSiteIconIndex;
					}
					if ((bool)spsSite.IsDocumentSite)
					{
						return _documentWorkspaceSiteIconIndex;
					}
					if (spsSite.InfoStore.Title == "OneDrive")
					{
						return _siteIconOnedrive;
					}
					if (spsSite.InfoStore.Title == "Microsoft Teams")
					{
						return _siteIconMicrosoftTeams;
					}
					return _siteIconIndex;
				}
				if (item is SPS2003BaseList)
				{
					SPS2003BaseList spsList = item as SPS2003BaseList;
					// The checks run top to bottom and the first match wins. A list whose
					// ServerTemplate is Events therefore shows the calendar icon whatever its
					// BaseType.
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Announcements) return _announcementsListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Events ||
					spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Meetings) return _calendarListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Contacts ||
					spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingUser) return _contactsListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DiscussionBoard ||
					spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard) return _discussionListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.IssueTracking) return _issuesListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Links) return _linksListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary) return _pictureLibraryIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.GanttTasks) return _projectTasksListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Survey ||
					spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey) return _surveyIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Tasks ||
					spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HierarchyTasks) return _tasksListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPageLibrary || spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HomePageLibrary) return _pagesLibraryIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ThingsToBring) return _thingsToBringListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Circulation) return _circulationsListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.CallTrack) return _phoneCallMemoListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Facility) return _resourcesListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Whereabouts) return _whereaboutsListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Categories) return _categoriesListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Comments) return _commentsListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Posts) return _postsListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingObjective || spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MeetingObjective) return _objectivesListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Agenda || spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Agenda) return _agendaListIconIndex;
					if (spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Decision || spsList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.Decision) return _decisionsListIconIndex;



					// These BaseType checks run only when no ServerTemplate above matched. Generic
					// lists, and the raw BaseType values -1 and 2, get the custom list icon. A
					// list matching nothing here continues to the folder check and then to the
					// type-based overload.
					if (spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary) return _documentLibraryIconIndex;
					if (spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard) return _discussionListIconIndex;
					if (spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Issue) return _issuesListIconIndex;
					if (spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey) return _surveyIconIndex;
					if (spsList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList ||
					spsList.BaseType == -1 ||
					spsList.BaseType == 2) return _customListIconIndex;
				}
				if (item is SPS2003Folder)
				{
					return _folderIconIndex;
				}
				// May return -1 when the type overload has no icon for this type.
				return GetImageListIcon(item.GetType());
			}
			else if (item is SPS2003File && ((SPS2003File)item).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
			{
				// Only files whose parent list is a document library get an icon derived from
				// their Url.
				return GetFileImageIndex(item.Url);
			}
			else
			{
				// Every other leaf item gets the file icon for an empty name.
				return GetFileImageIndex(string.Empty);
			}
		}

		/// <summary>
		/// Resolves an icon from a type alone, mostly by exact equality, so a subclass of a listed
		/// type does not match. The exception is the list check, which also accepts subclasses of
		/// SPS2003BaseList. Returns -1 when nothing matches.
		/// </summary>
		public override int GetImageListIcon(System.Type compositeType)
		{

			if (compositeType == typeof(SPS2003VirtualServer))
			{
				return _webApplicationIconIndex;
			}
			if (compositeType == typeof(SPSOneDriveInfoStore))
			{
				return _siteIconOnedrive;
			}
			if (compositeType == typeof(SPSMicrosoftTeamsInfoStore))
			{
				return _siteIconMicrosoftTeams;
			}
			if (compositeType == typeof(SPS2003Wss) || compositeType == typeof(SPS2003RootWss))
			{
				return _siteIconIndex;
			}
			// These compare only the simple type name, so any type named "OneDrive" or
			// "MicrosoftTeams" matches, whatever its namespace.
			if (compositeType.Name == "OneDrive")
			{
				return _siteIconOnedrive;
			}
			if (compositeType.Name == "MicrosoftTeams")
			{
				return _siteIconMicrosoftTeams;
			}

			// Document and picture libraries are checked before the generic list test, so they
			// keep their own icons even if they derive from SPS2003BaseList.
			if (compositeType == typeof(SPS2003DocumentLibrary))
			{
				return _documentLibraryIconIndex;
			}
			if (compositeType == typeof(SPS2003ImageLibrary))
			{
				return _pictureLibraryIconIndex;
			}
			if (compositeType == typeof(SPS2003BaseList) || compositeType.IsSubclassOf(typeof(SPS2003BaseList)))
			{
				return _customListIconIndex;
			}
			if (compositeType == typeof(SPS2003Folder))
			{
				return _folderIconIndex;
			}
			if (compositeType == typeof(SPS2003File))
			{
				// _itemsImageIndex and _doNotDeployImageIndex come from the base class's image
				// list.
				return _itemsImageIndex;
			}
			// Matches only when the interface type itself is passed, not a class that implements
			// it.
			if (compositeType == typeof(IDoNotDeployOption))
			{
				return _doNotDeployImageIndex;
			}
			return -1;
		}

		
	}
}
