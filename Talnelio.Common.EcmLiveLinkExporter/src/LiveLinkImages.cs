/*
 * Builds one shared Windows Forms image list from bitmaps embedded as resources and maps an item's
 * numeric subtype to a position in that list. InitializeImageList fills the list, and the order of
 * its Add calls fixes each icon's index. GetImageListIconIndex(int) hard-codes the same indices,
 * so the two methods must change together. Callers read IconsImageList and use the returned index
 * to pick an icon, so initialization must run first or the property returns null. Resource loading
 * failures are logged, not thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    internal static class LiveLinkImages
    {
        /// <summary>
        /// The only instance shared by every caller. It stays null until InitializeImageList runs,
        /// and each call replaces it with a new list.
        /// </summary>
        private static ImageList _foldersIconsImageList;

        /// <summary>
        /// Icon indices come from insertion order: Folder is added first and gets index 0,
        /// Discussion second gets 1, and so on up to RelatedBusinessWorkspace at 28. Inserting,
        /// removing or reordering an Add call shifts every later index, and the switch in
        /// GetImageListIconIndex(int) must then be renumbered to match.
        /// </summary>
        internal static void InitializeImageList()
        {
            try
            {
                // All bitmaps are stored at 16-bit colour depth.
                _foldersIconsImageList = new ImageList() { ColorDepth = ColorDepth.Depth16Bit };

                Bitmap bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Folder");
                // The Images.Add(Image, Color) overload treats Fuchsia pixels as transparent.
                // Folder must stay first because index 0 is the fallback the switch below returns
                // for unknown subtypes.
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Discussion");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Project");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Channel");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Tasklist");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Taskgroup");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "EnterpriseWorkspace");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "PersonalWorkspace");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Link");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Milestone");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Reply");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Topic");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Task");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "News");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Blog");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "BlogComment");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "BlogEntry");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Community");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "EmailFolder");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "FAQ");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "FAQEntry");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Forum");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "ForumTopic");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "Library");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "MailArchive");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "MeetingRoom");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "EmailVolume");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "BusinessWorkspace");
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);

                bmp = EmbeddedResourcesManager.GetBitmap(typeof(LiveLinkImages), "RelatedBusinessWorkspace");
                // This is the last entry, at index 28, the highest value the switch returns.
                _foldersIconsImageList.Images.Add(bmp, Color.Fuchsia);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so startup continues. The list keeps only
                // the images added before the failing call, and any index at or past that point
                // has no image behind it.
                Log.WriteLine(LogLevel.Error, typeof(LiveLinkImages).FullName, "Failed to load icon image list", e);
            }
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, or null if InitializeImageList has
        /// not run.
        /// </summary>
        public static ImageList IconsImageList
        {
            get { return _foldersIconsImageList; }
        }

        /// <summary>
        /// Reads the item's type property and unboxes it to int. The stored value must be a boxed
        /// int, because a null value or any other type throws here before the lookup runs.
        /// </summary>
        public static int GetImageListIconIndex(Item item)
        {
            return GetImageListIconIndex((int)item.GetPropertyValue(LiveLinkProperties.ItemTypeProperty));
        }

        /// <summary>
        /// Each case returns the position of the matching bitmap in InitializeImageList. For
        /// example, TaskMilestone returns 9, the tenth bitmap added, which is "Milestone", and
        /// TaskList returns 4, the fifth bitmap, "Tasklist".
        /// </summary>
        public static int GetImageListIconIndex(int itemSubtype)
        {
            switch (itemSubtype)
            {
                case (int)LiveLinkType.Discussion:
                    return 1;
                case (int)LiveLinkType.Project:
                    return 2;
                case (int)LiveLinkType.Channel:
                    return 3;
                case (int)LiveLinkType.TaskList:
                    return 4;
                case (int)LiveLinkType.TaskGroup:
                    return 5;
                case (int)LiveLinkType.EnterpriseWorkspace:
                    return 6;
                case (int)LiveLinkType.PersonalWorkspace:
                    return 7;
                case (int)LiveLinkType.Link:
                    return 8;
                case (int)LiveLinkType.TaskMilestone:
                    return 9;
                case (int)LiveLinkType.Reply:
                    return 10;
                case (int)LiveLinkType.Topic:
                    return 11;
                case (int)LiveLinkType.Task:
                    return 12;
                case (int)LiveLinkType.News:
                    return 13;
                case (int)LiveLinkType.Blog:
                    return 14;
                case (int)LiveLinkType.BlogComment:
                    return 15;
                case (int)LiveLinkType.BlogEntry:
                    return 16;
                case (int)LiveLinkType.Community:
                    return 17;
                case (int)LiveLinkType.EmailFolder:
                    return 18;
                case (int)LiveLinkType.FAQ:
                    return 19;
                case (int)LiveLinkType.FAQEntry:
                    return 20;
                case (int)LiveLinkType.Forum:
                    return 21;
                case (int)LiveLinkType.ForumTopic:
                    return 22;
                case (int)LiveLinkType.Library:
                    return 23;
                case (int)LiveLinkType.MailArchive:
                    return 24;
                case (int)LiveLinkType.MeetingRoom:
                    return 25;
                case (int)LiveLinkType.EmailVolume:
                    return 26;
                case (int)LiveLinkType.BusinessWorkspace:
                    return 27;
                case (int)LiveLinkType.RelatedBusinessWorkspace:
                    return 28;
                // Covers plain folders and every subtype not listed above, so any unmatched value
                // gets the Folder icon at index 0 rather than an error.
                default:
                    return 0; //Folder
            }
        }
    }
}
