using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using ItemType = Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType;

namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Folder helpers of the page items (WikiPage, BlogPage) and their handlers.
    /// </summary>
    public static class PageExtension
    {
        private const string LogName = "Confluence Exporter";

        /// <summary>
        /// A folder of the given type under parent (a root folder when parent is null).
        /// </summary>
        public static Folder CreateFolder(this Folder parent, string folderName, ItemType itemType)
        {
            folderName = folderName.Replace(":", "_");
            var href = parent != null ? parent.Href + "/" + folderName : folderName + "(" + Guid.NewGuid() + ")";
            var folder = itemType == ItemType.MacroItemFolder
                ? new DelayedFolder(parent, folderName, href, ConfluencePropertySets.FolderPropertySet)
                : new Folder(parent, folderName, href, ConfluencePropertySets.FolderPropertySet);
            folder.AddPropertyValue(ConfluenceProperties.TitleProperty, folderName);
            folder.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, itemType);
            if (parent != null)
            {
                folder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue("spaceKey"));
                folder.AddPropertyValue(ConfluenceProperties.FolderPathProperty, "/" + parent.Path);
            }

            return folder;
        }

        /// <summary>
        /// Finds or makes the container folder beside parent that pages keep their attachments
        /// (or comments, or macro images) in: folderName, or "parent Attachments" when no name is
        /// given, of the given type; folder holds it afterwards. With a page name, the page gets
        /// its own attachment folder in the container (as EcmConfluenceExporter's
        /// GetOrCreateGetAttachmentFolder: Home Attachments/Specs), which carries the page id.
        /// </summary>
        public static void GetOrCreateAttachmentFolder(this Folder parent, string folderName, string pageName, long pageId, ItemType itemType, bool isAttachment, ref Folder folder)
        {
            if (folder == null)
            {
                var containerName = folderName ?? parent.Name + " Attachments";
                if (parent.Parent != null)
                {
                    folder = parent.Parent.GetSubfolderByName(containerName);
                }

                if (folder == null)
                {
                    folder = CreateFolder(parent.Parent, containerName, itemType);
                    if (isAttachment)
                    {
                        // The container folder is not exported as an item itself.
                        folder.ExportItems = false;
                    }

                    if (parent.Parent == null)
                    {
                        folder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
                    }
                }
            }

            if (pageName == null)
            {
                return;
            }

            var name = SharepointOnlineNameValidator.GetValidTargetName(pageName);
            if (folder.GetSubfolderByName(name) != null)
            {
                return;
            }

            var pageFolder = CreateFolder(folder, name, ItemType.AttachmentFolder);
            pageFolder.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, pageId);
        }

        /// <summary>
        /// The library part of an attachment link ("... Attachments") for an item type: blog items
        /// live under Blog Pages, all else under Wiki Pages.
        /// </summary>
        public static string GetItemTypeForPath(this string itemType)
        {
            return itemType != null && itemType.StartsWith("Blog", StringComparison.OrdinalIgnoreCase) ? "Blog Pages" : "Wiki Pages";
        }

        public static void LogSkippedCrossSpaceItems(string pageTitle, IEnumerable<CrossSpaceItem> items)
        {
            foreach (var item in items)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Page '{0}': attachment '{1}' of another space skipped (cross-space attachments are not exported)", pageTitle, item);
            }
        }
    }
}
