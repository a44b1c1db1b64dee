/*
 * Gives a SharePoint info store its look in the UI: image-list icons and overlays, tooltips, tree
 * and grid text, toolbars, context menus, shortcuts and property editors, each picked by item type
 * and by whether the store is a source or a target. InitializeImageList appends fixed bitmaps to
 * the inherited image list and stores each position in a field, which GetImageListIcon later
 * returns. Until that has run, those fields hold 0. File icons are added lazily, one per
 * extension, and cached so that repeated extensions reuse one slot. Menu and toolbar builders
 * return command types keyed by display text, and the caller turns these into UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Collections.Specialized;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.BusinessLogic.Security.Commands;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.DE2.SPS2003.MetadataEditor;
using Talnelio.DE2.SPS2003.Security;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Extends the base visual manager with SharePoint item types. Most decisions are type checks
    /// against the item, made in a fixed order where the first match wins.
    /// </summary>
    public class SPS2003InfoStoreVisualManager : InfoStoreVisualManager, IPropertiesInfoStoreVisualSupport
    {
        /// <summary>
        /// Image-list positions recorded by InitializeImageList, each read as Count - 1 right after
        /// its bitmap is appended.
        /// </summary>
        protected int _itemsImageIndex;
        protected int _doNotDeployImageIndex;
        private int _virtualServerIconIndex;
        private int _homeAreaClusterIconIndex;
        private int _areaClusterIconIndex;
        private int _wssClusterIconIndex;
        private int _listIconIndex;
        private int _docLibIconIndex;
        private int _imgLibIconIndex;
        private int _folderIconIndex;
        /// <summary>
        /// Cache from file extension (with dot, or empty) to image-list index, filled by
        /// GetFileImageIndex. Entries are never removed, so each extension costs one icon load per
        /// manager.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int> _fileExtToImageIndex = new System.Collections.Generic.Dictionary<string, int>();

        /// <summary>
        /// Overlay slot that InitializeImageList registers the "filtered" bitmap into, and that
        /// GetImageListOverlay returns for filtered composites.
        /// </summary>
        public const int SPSFilterOverlayIndex = 4;

        /// <summary>
        /// Base type that marks a document library in this code. GetImageListIcon, GetItemToolTip
        /// and GetEditPropertyPanel use it to single out library contents.
        /// </summary>
        private const int DocumentLibraryBaseType = 1;
        /// <summary>
        /// Server templates paired with the library base type to build the two property-set
        /// composite types offered in GetMetaDataCommands.
        /// </summary>
        private const int DocumentLibraryTemplate = 101;
        private const int PictureLibraryTemplate = 109;

        #region InfoStoreVisualManager Members

        public SPS2003InfoStoreVisualManager(InfoStore infoStore)
            : base(infoStore)
        {
        }

        /// <summary>
        /// For properties panels, adds three list view groups keyed "Sites", "Lists" and "Other".
        /// CreateListViewItem looks them up by these keys, so the keys must stay in step.
        /// </summary>
        public override InfoStorePanel CreatePanel(InfoStorePanelType panelType, bool hasContextMenu)
        {
            // The base panel is created first. Groups are added only to its grid, which is cast to
            // ListView, so that grid must be a ListView for properties panels.
            InfoStorePanel infoStorePanel = base.CreatePanel(panelType, hasContextMenu);
            if (panelType == InfoStorePanelType.Properties)
            {
                ((ListView)infoStorePanel.Grid).Groups.Add(new ListViewGroup("Sites", "Sites"));
                ((ListView)infoStorePanel.Grid).Groups.Add(new ListViewGroup("Lists", "Lists"));
                ((ListView)infoStorePanel.Grid).Groups.Add(new ListViewGroup("Other", "Files and Folders"));
            }

            return infoStorePanel;
        }

        /// <summary>
        /// Returns an empty item with only its group set. The caller fills in columns.
        /// </summary>
        public override ListViewItem CreateListViewItem(ListView listView, InfoItem item)
        {
            ListViewItem itemGrid = new ListViewItem();

            // SPS2003Site is tested before SPS2003BaseList, and anything else falls to "Other". If
            // the list view lacks these groups, as on non-properties panels, the key lookup finds
            // nothing and the item stays ungrouped.
            if (item is SPS2003Site)
            {
                itemGrid.Group = listView.Groups["Sites"];
            }
            else if (item is SPS2003BaseList)
            {
                itemGrid.Group = listView.Groups["Lists"];
            }
            else
            {
                itemGrid.Group = listView.Groups["Other"];
            }
            return itemGrid;
        }

        /// <summary>
        /// The base list is filled first, so every index recorded here comes after the base images.
        /// For example, if the base left 10 images, "Files" lands at 10 and "WSSSite" at 19.
        /// </summary>
        protected override void InitializeImageList()
        {
            base.InitializeImageList();
            Bitmap bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "Files");
            // Fuchsia is the transparency key, so those pixels of the bitmap are drawn
            // transparent.
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _itemsImageIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "DoNotDeploy");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _doNotDeployImageIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "VirtualServer");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _virtualServerIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "HomeArea");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _homeAreaClusterIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "Area");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _areaClusterIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "Folder");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _folderIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "sps2003list");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _listIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "DocLib");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _docLibIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "imglib");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _imgLibIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "WSSSite");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            _wssClusterIconIndex = _imageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(GetType(), "filtered");
            // The filter mark goes into an overlay slot rather than the normal icon list, so it
            // can be drawn over any item's own icon.
            SetImageListOverlayImage(bitmap, Color.Fuchsia, SPSFilterOverlayIndex);
        }

        /// <summary>
        /// Picks one overlay per item. The first matching rule wins: deploy mark (1), filter
        /// (SPSFilterOverlayIndex), not in the SharePoint store (2), pending commands (3), else 0.
        /// A deployed file therefore never shows the pending-commands overlay.
        /// </summary>
        public override int GetImageListOverlay(InfoItem item)
        {
            // Deploy source overlay icon
            if (item is SPS2003File)
            {
                // if deploy source or comptible targets, return icon index.
                if ((item.DeploySource != null) || (item.DeployTargets != null && item.DeployTargets.Count > 0))
                    return 1;
            }

            // Deploy targets overlay icon.
            if ((item is SPS2003Folder) || (item is SPS2003Site))
            {
                // if deploy source or comptible targets, return icon index.
                if (item.DeployTargets != null && item.DeployTargets.Count > 0)
                    return 1;
            }

            // Reached only when no deploy overlay applied. A composite with a non-empty filter
            // shows the filter mark even if it has pending commands.
            if (item is CompositeInfoItem)
            {
                // The filter is looked up per composite on the store, so filtering one folder does
                // not mark its parent.
                InfoStoreFilter filter = base._infoStore.GetFilter((CompositeInfoItem)item);
                if (filter != null && !filter.IsEmpty)
                    return SPSFilterOverlayIndex;
            }

            // Check if source item is deployed to this app
            if (!((SPS2003InfoStore)InfoStore).ExistsInSPS2003(item))
            {
                // The store is cast to SPS2003InfoStore here, so this manager expects that store
                // type whenever an item gets this far.
                return 2;
            }

            // Check if there is any pending commands.
            ICollection<Command> commands = base._infoStore.GetItemCommands(item);
            // A null command collection is treated the same as an empty one.
            if (commands != null && commands.Count > 0)
            {
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// Maps toolbar entry types to embedded bitmaps by exact type equality; subclasses do not
        /// match. The Teams and OneDrive store types are included because GetToolBarTypes can
        /// return them as toolbar entries.
        /// </summary>
        protected override Image GetCommandToolBarImage(Type cmdType)
        {
            if (cmdType == typeof(StartConnectToSPSWizardCommand))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "connection");
            else if (cmdType == typeof(SPSOneDriveInfoStore))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "OneDrive");
            else if (cmdType == typeof(SPSMicrosoftTeamsInfoStore))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "microsoftteams");
            else if (cmdType == typeof(StartCommitToSPS2003Command))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "microsoft-sharepoint");
            else if (cmdType == typeof(StartShowPendingCommitCommandsFormCommand))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "assignment-turned-in");
            else if (cmdType == typeof(StartScheduleCommitToSPS2003Command))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "pending");
            else if (cmdType == typeof(GlobalMapping))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "Files");
            else if (cmdType == typeof(StartFilterCommand))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "filter");
            else if (cmdType == typeof(StartAutoMigrationCommand))
                return EmbeddedResourcesManager.GetBitmap(GetType(), "auto-migration");
            // Types with no bitmap here get null.
            return null;
        }

        public override Image GetTabImage()
        {
            // Resource name is built from the store type, for example "tabImage" followed by the
            // enum name. Wrapping it in a new Bitmap hands the caller its own copy.
            return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), "tabImage" + _infoStore.InfoStoreType));
        }

        /// <summary>
        /// Gives short captions for toolbar buttons. Types not listed, such as the filter command,
        /// get an empty caption and show only their image.
        /// </summary>
        protected override string GetCommandToolBarText(Type cmdType)
        {
            if (cmdType == typeof(StartConnectToSPSWizardCommand))
                return "Connect";
            else if (cmdType == typeof(StartShowPendingCommitCommandsFormCommand))
                return "Pending";
            else if (cmdType == typeof(StartCommitToSPS2003Command))
                return "Migrate";
            else if (cmdType == typeof(StartScheduleCommitToSPS2003Command))
                return "Schedule Migrate";
            else if (cmdType == typeof(GlobalMapping))
                return "Mapping Editor";
            else if (cmdType == typeof(StartOverwriteMappedEntityCommand))
                return "OverWrite Mapped";
            else if (cmdType == typeof(StartOverWriteAllEntryCommand))
                return "OverWrite All";
            return String.Empty;
        }

        /// <summary>
        /// Chooses the main toolbar entry from the store title by case-sensitive substring match.
        /// "Teams" is checked before "OneDrive", so a title containing both gets the Teams entry.
        /// Any other title gets the migrate command.
        /// </summary>
        protected override Type[] GetToolBarTypes()
        {
            if(_infoStore.Title.Contains("Teams"))
                return new Type[] { typeof(SPSMicrosoftTeamsInfoStore) };
            
            if(_infoStore.Title.Contains("OneDrive"))
                return new Type[] { typeof(SPSOneDriveInfoStore) };

            return new Type[] { typeof(StartCommitToSPS2003Command) };
        }

        /// <summary>
        /// Targets get the connect, pending, schedule, migrate, mapping and overwrite commands in
        /// this display order. Any other location gets only connect and filter.
        /// </summary>
        protected override Type[] GetToolBarCommandTypes()
        {
            if (_infoStore.Location == InfoStoreLocation.Target)
                return new Type[]
                { 
                    typeof(StartConnectToSPSWizardCommand),
                typeof(StartShowPendingCommitCommandsFormCommand),                
                typeof(StartScheduleCommitToSPS2003Command),
                    typeof(StartCommitToSPS2003Command),
                typeof(GlobalMapping),
                typeof(StartOverWriteAllEntryCommand),
                typeof(StartOverwriteMappedEntityCommand)
                };

            return new Type[] 
            { 
                typeof(StartConnectToSPSWizardCommand), 
                typeof(StartFilterCommand)
            };
        }
        #region Image List

        /// <summary>
        /// Composites map to a type-based icon. SharePoint portal areas are split into home area,
        /// which must also be a root site, and ordinary area. Files in a document library get a
        /// per-extension system icon. Every other leaf gets the icon cached under the empty
        /// extension.
        /// </summary>
        public override int GetImageListIcon(InfoItem item)
        {
            if (item is CompositeInfoItem)
            {
                // The home-area test must come first, because any home area also meets the plain
                // portal-area test below.
                if (item is SPS2003Site && item is ISPS2003RootSite && ((SPS2003Site)item).IsSPS2003PortalArea)//Home Site
                    return GetImageListIcon(typeof(SPS2003HomeArea));
                else if (item is SPS2003Site && ((SPS2003Site)item).IsSPS2003PortalArea)//Site Collection
                    return GetImageListIcon(typeof(SPS2003Area));
                else
                    return GetImageListIcon(item.GetType());
            }
            //document library offers type based selection
            if (item is SPS2003File && ((SPS2003File)item).GetParentList().BaseType == DocumentLibraryBaseType)
            {
                // Only document library files are keyed by their URL's extension. For example,
                // ".../report.pdf" uses the ".pdf" icon, while list items fall through to the
                // shared empty-extension icon.
                return GetFileImageIndex(item.Url);
            }
            return GetFileImageIndex(string.Empty);
        }

        /// <summary>
        /// Exact type match only, so a subclass of a listed type gets -1 unless it is listed
        /// itself. IDoNotDeployOption matches only when that interface type itself is passed.
        /// </summary>
        public virtual int GetImageListIcon(Type compositeType)
        {
            if (compositeType == typeof(SPS2003VirtualServer))
                return _virtualServerIconIndex;
            else if (compositeType == typeof(SPS2003HomeArea))
                return this._homeAreaClusterIconIndex;
            else if (compositeType == typeof(SPS2003Area))
                return this._areaClusterIconIndex;
            else if (compositeType == typeof(SPS2003Wss) || compositeType == typeof(SPS2003RootWss))
                return this._wssClusterIconIndex;
            else if (compositeType == typeof(SPS2003DocumentLibrary))
                return this._docLibIconIndex;
            else if (compositeType == typeof(SPS2003ImageLibrary))
                return this._imgLibIconIndex;
            else if (compositeType == typeof(SPS2003List) || compositeType == typeof(SPS2003AreaListing))
                return this._listIconIndex;
            else if (compositeType == typeof(SPS2003Folder))
                return this._folderIconIndex;
            else if (compositeType == typeof(SPS2003File))
                return this._itemsImageIndex;
            else if (compositeType == typeof(IDoNotDeployOption))
                return _doNotDeployImageIndex;

            // -1 means no icon for this type.
            return -1;
        }

        /// <summary>
        /// Returns a cached index or loads a system icon on first use. For example, the first
        /// ".docx" URL appends an icon at Count - 1, such as 20, and stores ".docx" -&gt; 20; later
        /// ".docx" URLs return 20 without touching the image list.
        /// </summary>
        protected int GetFileImageIndex(string url)
        {
            string extension = Path.GetExtension(url);
            // Path.GetExtension returns null only for a null path. Mapping it to empty lets null
            // URLs share the empty-extension entry.
            if (extension == null)
                extension = string.Empty;
            int imageIndex;
            if (!_fileExtToImageIndex.TryGetValue(extension, out imageIndex))
            {
                Icon ico;
                // With no extension, the whole URL is handed to GetSysIcon. The result is cached
                // under the empty key, so every later extensionless URL reuses the first one's
                // icon. The icon is disposed once it has been added to the list.
                using (ico = GetSysIcon((extension.Length > 0) ? extension : url, false))
                    _imageList.Images.Add(ico);
                imageIndex = _imageList.Images.Count - 1;
                _fileExtToImageIndex.Add(extension, imageIndex);
            }
            return imageIndex;
        }

        #endregion
        #region ToolTip
        /// <summary>
        /// Builds a newline-separated tooltip. Title and short URL come first, then lines for the
        /// item type, then lines for the store location, and finally the composite's filter. Lines
        /// appear only when their value is present.
        /// </summary>
        public override string GetItemToolTip(InfoItem item)
        {
            int numDescendants = 0;
            int numDeployedDescendants = 0;
            // The "Title" property wins over DisplayName when present.
            string title = item.Properties["Title"] != null ? item.Properties["Title"].ToString() : item.DisplayName;
            string modified = "";

            StringBuilder toolTipName = new StringBuilder("Title: " + title);
            // The URL is shortened to 50 characters by TextUtils so long paths do not widen the
            // tooltip.
            toolTipName.Append("\nURL: " + TextUtils.GetShortUrl(item.Url, 50));

            if (item.Properties["Modified"] != null)
                modified = item.Properties["Modified"].ToString();

            // Descendant counts are read only for composites. Leaves keep 0, so the source-side
            // count lines are skipped for them.
            if (item is CompositeInfoItem)
            {
                numDescendants = ((CompositeInfoItem)item).NumDescendants;
                numDeployedDescendants = ((CompositeInfoItem)item).NumDeployedDescendants;
            }
            if (item is SPS2003BaseList)
            {
                // The numeric base type is cast to SPBaseType so the enum name is shown instead of
                // a number.
                toolTipName.Append("\nBaseType: " + ((SPBaseType)((SPS2003BaseList)item).BaseType).ToString());
                // Descriptions longer than 100 characters are cut to their first 100 plus "...". A
                // 250-character description shows 103 characters.
                if (!string.IsNullOrEmpty(item.Description))
                    toolTipName.Append("\nDescription: " + (item.Description.Length > 100 ? item.Description.Substring(0, 100) + "..." : item.Description));
            }
            else if (item is SPS2003Folder)
            {
                if (!string.IsNullOrEmpty(modified))
                    toolTipName.Append("\nModified: " + modified);
            }
            else if (item is SPS2003Site)
            {
                if (!string.IsNullOrEmpty(item.Description))
                    toolTipName.Append("\nDescription: " + (item.Description.Length > 100 ? item.Description.Substring(0, 100) + "..." : item.Description));
            }
            else if (item is SPS2003File)
            {
                // Size and modified date are shown only for document library files. Description is
                // shown for every file. Size is shown only when it is above zero.
                if (((SPS2003File)item).GetParentList().BaseType == DocumentLibraryBaseType)
                {
                    if (item.Size > 0)
                    {
                        toolTipName.Append("\nSize: " + Utils.GetFileSizeString((long)item.Size));
                    }
                    if (!string.IsNullOrEmpty(modified))
                        toolTipName.Append("\nModified: " + modified);
                }
                if (!string.IsNullOrEmpty(item.Description))
                    toolTipName.Append("\nDescription: " + (item.Description.Length > 100 ? item.Description.Substring(0, 100) + "..." : item.Description));
            }

            // Target stores report where an item came from and URL-length problems. Source stores
            // report deploy progress instead.
            if (base.InfoStore.Location == InfoStoreLocation.Target)
            {
                if (item.DeploySource != null)
                    toolTipName.Append("\nDeployed from: " + item.DeploySource.Url);
                // For a problematic item, the full URL length is shown as a number so the user can
                // see how far over it is.
                if (TargetValidator.IsProblematic(item))
                    toolTipName.Append("\nURL Length: " + item.Url.Length.ToString());
                if (item is CompositeInfoItem)
                {
                    // Walks every descendant of the composite and counts only SPS2003File entries,
                    // so problematic folders and lists are not counted. This walk runs each time
                    // the tooltip is built.
                    int count = ((CompositeInfoItem)item).AllDescendants.OfType<SPS2003File>().Count(x => TargetValidator.IsProblematic(x));
                    if (count > 0)
                        toolTipName.Append("\nTotal number of problematic item count: " + count.ToString());
                }

            }

            else if (base.InfoStore.Location == InfoStoreLocation.Source)
            {
                // With 3 of 10 descendants deployed this reads "3 of 10 items deployed". With none
                // deployed it reads "This item contains 10 items".
                if (numDescendants > 0)
                {
                    if (numDeployedDescendants > 0)
                        toolTipName.Append("\n" + numDeployedDescendants.ToString() + " of " + numDescendants.ToString() + " items deployed");
                    else
                        toolTipName.Append("\nThis item contains " + numDescendants.ToString() + " items");
                }
                // Only the first deploy target is named, even if there are several.
                if (item.DeployTargets != null && item.DeployTargets.Count > 0)
                    toolTipName.Append("\nDeployed to: " + item.DeployTargets[0].Url);
            }
            if (item is CompositeInfoItem)
            {
                InfoStoreFilter filter = _infoStore.GetFilter((CompositeInfoItem)item);
                if (filter != null && !filter.IsEmpty)
                {
                    string filterString = filter.ToString();
                    // Filter text over 70 characters is cut to 70 plus "...".
                    if (filterString.Length > 70)
                        filterString = filterString.Substring(0, 70) + "...";
                    toolTipName.Append("\nFilter: " + filterString);
                }
            }


            return toolTipName.ToString();
        }
        /// <summary>
        /// Tree and grid share one tooltip builder.
        /// </summary>
        public override string GetItemTreeToolTip(InfoItem item)
        {
            return GetItemToolTip(item);
        }

        public override string GetItemGridToolTip(InfoItem item)
        {
            return GetItemToolTip(item);
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// Keys are menu captions and values are commands. A backslash in a key places it under the
        /// named parent entry, "&amp;" marks the access key, and "&amp;&amp;" shows a literal
        /// ampersand. Entries with a null value serve as separators. ListDictionary.Add throws on a
        /// duplicate key, so every separator key must differ within one call; the two branches
        /// below reuse names only because they never both run.
        /// </summary>
        public override ListDictionary GetCommands()
        {
            ListDictionary commands = new ListDictionary();

            // Captions include the store title, such as "Connect to " plus that title, so each
            // store's menu names itself.
            commands.Add("Co&nnect to " + base.InfoStore.Title, new CommandInstance(typeof(StartConnectToSPSWizardCommand)));
            commands.Add("Sto&p Loading " + base.InfoStore.Title, new CommandInstance(typeof(StopConnectToSPS2003Command)));
            commands.Add("Remov&e " + base.InfoStore.Title + " from Project", new CommandInstance(typeof(StartDisconnectFromSharePointCommand)));

            commands.Add("Reload Item", new CommandInstance(typeof(StartRefreshSPS2003ItemCommand)));
            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                commands.Add("Clear Migration DB", new CommandInstance(typeof(StartClearItemMigrationDBRecordCommand)));
            }
            commands.Add("Find && Replace", new CommandInstance(typeof(StartFindReplaceCommand)));

            // The SharePoint Browser entry appears only if SPBrowser.exe sits beside the
            // executable. The file is checked each time the menu is built.
            if (File.Exists(Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "SPBrowser.exe")))
                commands.Add("Open with SharePoint Browser", new CommandInstance(typeof(StartSPBrowserCommand)));

            // No filter option for target sites.
            if (_infoStore.Location != InfoStoreLocation.Target)
            {
                commands.Add("separator015", null);
                commands.Add("&Filter", new CommandInstance(typeof(StartFilterCommand)));
            }

            // Target stores get creation, migration and edit entries. Source stores get read-only
            // viewing and optional folder-metadata assignment.
            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                commands.Add("separator1", null);

                commands.Add("&View Pending Commands", new CommandInstance(typeof(StartShowPendingCommitCommandsFormCommand)));

                commands.Add("Schedule Migration to &" + base.InfoStore.Title, new CommandInstance(typeof(StartScheduleCommitToSPS2003Command)));
                commands.Add("Migrate to &" + base.InfoStore.Title, new CommandInstance(typeof(StartCommitToSPS2003Command)));
                commands.Add("separator2", null);

                // The "New" parent carries a placeholder command type, so its sub-entries added
                // below have a parent.
                commands.Add("Ne&w", new CommandInstance(typeof(StartAlwaysAvailableIfOneItemSelectedDummyCommand)));

                // The Area entry is offered only for SPS2003 stores. Sites, lists and folders are
                // offered for every store type.
                if (_infoStore.InfoStoreType == InfoStoreType.SPS2003)
                    commands.Add("Ne&w\\Area", new CommandInstance(typeof(StartCreateAreaCommand)));

                commands.Add("Ne&w\\Site", new CommandInstance(typeof(StartCreateWssCommand)));
                commands.Add("Ne&w\\&List", new CommandInstance(typeof(StartCreateListCommand)));
                commands.Add("Ne&w\\&Folder", new CommandInstance(typeof(StartCreateFolderCommand)));

                commands.Add("seperator3", null);
                commands.Add("Edit S&ite", new CommandInstance(typeof(StartEditNewWssCommand)));
                commands.Add("Edit Property Se&t", new CommandInstance(typeof(StartNavigateToPropertySetCommand)));
                commands.Add("separator3", null);
            }
            else
            {
                commands.Add("separator1", null);
               
                commands.Add("View Property Se&t", new CommandInstance(typeof(StartNavigateToPropertySetCommand)));
                commands.Add("separator3", null);
                if (base.InfoStore.SupportsAssignFolderMetadata)
                {
                    commands.Add("Assign Folders &Metadata", new CommandInstance(typeof(AssignFolderMetadataCommand)));
                    commands.Add("separator4", null);
                }
            }

            if (_infoStore is SPSMicrosoftTeamsInfoStore)
            {
                commands.Add("Refresh Users && Groups", new CommandInstance(typeof(StartRefreshADUsers)));
            }

            // "Security" likewise uses a placeholder parent for its sub-entries.
            commands.Add("Security", new CommandInstance(typeof(StartAlwaysAvailableIfOneItemSelectedDummyCommand)));

            // The same permissions entry is captioned "Edit" on targets and "View" on sources. The
            // command type depends on the store type, not on the location.
            string typeString = "Security\\Edit Permissions";

            if (base.InfoStore.Location == InfoStoreLocation.Source)
            {
                typeString = "Security\\View Permissions";
            }

            if (_infoStore.InfoStoreType == InfoStoreType.SPS2003)
                commands.Add(typeString, new CommandInstance(typeof(StartManageSecurityCommand)));
            else
                commands.Add(typeString, new CommandInstance(typeof(StartManageSPS2007SecurityCommand)));


            if (base.InfoStore.Location == InfoStoreLocation.Source)
            {
                commands.Add("Security\\Edit Roles", new CommandInstance(typeof(StartEditRolesCommand)));
            }

            commands.Add("Security\\Edit Users && Groups", new CommandInstance(typeof(StartManageSecurityEntitiesCommand)));

            if (base.InfoStore.Location == InfoStoreLocation.Source)
            {
                commands.Add("Security\\&View Users roles", new CommandInstance(typeof(StartUsersRolesReportCommand)));
            }
            commands.Add("Security\\&View Users Permissions", new CommandInstance(typeof(StartItemPermissionReportCommand)));

            // Permission levels are offered for every store type except SPS2003, again captioned
            // by location.
            if (_infoStore.InfoStoreType != InfoStoreType.SPS2003)
            {
                string permissionLebel = "Security\\Edit Permission Levels";

                if (base.InfoStore.Location == InfoStoreLocation.Source)
                {
                    permissionLebel = "Security\\View Permission Levels";
                }

                commands.Add(permissionLebel, new CommandInstance(typeof(StartViewPermissionsLevelsCommand)));
            }

            commands.Add("Security\\Import/Export Users && Groups", new CommandInstance(typeof(StartImportExportADUsers)));
            return commands;
        }

        /// <summary>
        /// Source stores keep the base metadata menu. Target stores get their own entries for
        /// editing properties, creating properties and property sets, copying and assigning. Any
        /// other location adds nothing.
        /// </summary>
        public override void GetMetaDataCommands(ListDictionary commands)
        {
            if (_infoStore.Location == InfoStoreLocation.Source)
            {
                base.GetMetaDataCommands(commands);
            }
            else if (_infoStore.Location == InfoStoreLocation.Target)
            {
                commands.Add("separator1", null);
                commands.Add("&Edit Property", new CommandInstance(typeof(StartModifyPropertyCommand)));

                commands.Add("separator2", null);
                commands.Add("&New", new CommandInstance(typeof(StartAlwaysAvailableIfOneItemSelectedDummyCommand)));

                commands.Add("&New\\&Property", new CommandInstance(typeof(StartCreateNewPropertyCommand)));
                // Each property-set entry carries its composite type as an argument, built from
                // the library base type with template 101 for documents or 109 for pictures.
                commands.Add("&New\\&Document Library Property Set", new CommandInstance(typeof(StartAddPropertySetCommand), SPS2003InfoStore.CreatePropertySetCompositeType(DocumentLibraryBaseType, DocumentLibraryTemplate)));
                commands.Add("&New\\&Picture Library Property Set", new CommandInstance(typeof(StartAddPropertySetCommand), SPS2003InfoStore.CreatePropertySetCompositeType(DocumentLibraryBaseType, PictureLibraryTemplate)));

                commands.Add("separator3", null);
                commands.Add("&Copy To", new CommandInstance(typeof(StartSelectCopyTargetCommand)));
                commands.Add("separator4", null);
                commands.Add("&Assign To...", new CommandInstance(typeof(StartAssignPropertySetToComposite)));
            }
        }

        /// <summary>
        /// Function-key shortcuts for migrate, pending, schedule and find/replace. Any other
        /// command gets Keys.None.
        /// </summary>
        public override Keys GetCommandShortcut(CommandInstance commandInstance)
        {
            if (commandInstance.CommandType == typeof(StartCommitToSPS2003Command))
                return Keys.F6; // Migrate
            if (commandInstance.CommandType == typeof(StartShowPendingCommitCommandsFormCommand))
                return Keys.F7; // Pending
            if (commandInstance.CommandType == typeof(StartScheduleCommitToSPS2003Command))
                return Keys.F10; // Schedule Migration
            if (commandInstance.CommandType == typeof(StartFindReplaceCommand))
                return Keys.Control | Keys.H; // Find And Replace
            return Keys.None;
        }
        #endregion
        #region Delete
        /// <summary>
        /// Deleting requires the store to be saved to the database first. Only the first item's
        /// store is checked, and the user is shown the "MustSaveBeforeAction" message box.
        /// </summary>
        protected override bool ConfirmDeleteItem(InfoItemCollection items)
        {
            if (!items[0].InfoStore.IsSavedToDb)
            {
                MessageBoxManager.Instance.Show(VisualContainer.CurrentForm, "MustSaveBeforeAction");
                return false;
            }
            return base.ConfirmDeleteItem(items);
        }

        /// <summary>
        /// Renaming to the current name succeeds at once with a null reason and does not reach the
        /// base rename. Sites are compared by Title and every other item by Name.
        /// </summary>
        public override bool RenameItem(InfoItem item, string newName, out string reason)
        {
            if ((item is DE2.SPS2003.SPS2003Site && ((DE2.SPS2003.SPS2003Site)item).Title.CompareTo(newName) == 0) ||
                (!(item is SPS2003Site) && item.Name.CompareTo(newName) == 0))
            {
                reason = null;
                return true;
            }

            return base.RenameItem(item, newName, out reason);
        }
        #endregion

        /// <summary>
        /// Adds two rules to the base visibility: deleted items and list templates are always
        /// hidden.
        /// </summary>
        public override bool IsVisible(InfoItem item)
        {
            return base.IsVisible(item) && !item.IsDeleted && !(item is SPS2003ListTemplate);
        }
        #endregion

        #region Menu

        /// <summary>
        /// The menu caption depends on the store type and on the location; any location other than
        /// Source is captioned as a target. Store types not matched by a branch throw
        /// InvalidOperationException.
        /// </summary>
        public override string MenuItemText
        {
            get
            {
                if (_infoStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    return (InfoStore.Location != InfoStoreLocation.Source) ? "&Target SharePoint 2003" : "&Source SharePoint 2003";
                }
                else if (_infoStore.InfoStoreType == InfoStoreType.SPS2007)
                {
                    return (InfoStore.Location != InfoStoreLocation.Source) ? "&Target SharePoint 2007" : "&Source SharePoint 2007";
                }
                else if (_infoStore.InfoStoreType == InfoStoreType.SPS2010)
                {
                    return (InfoStore.Location != InfoStoreLocation.Source) ? "&Target SharePoint 2010" : "&Source SharePoint 2010";
                }
                else if (_infoStore.InfoStoreType == InfoStoreType.SPS2007)
                {
                    return (InfoStore.Location != InfoStoreLocation.Source) ? "&Target SharePoint Remote" : "&Source SharePoint Remote";
                }
                else if (_infoStore.InfoStoreType == InfoStoreType.SPS2013)
                {
                    return (InfoStore.Location != InfoStoreLocation.Source) ? "&Target SharePoint 2013" : "&Source SharePoint 2013";
                }


                throw new InvalidOperationException("Unknown SharePoint type");
            }
        }

        /// <summary>
        /// Home areas show their URL next to the name, sites show only the display name, and other
        /// items use the base text. Composites that are not broken then get count suffixes.
        /// </summary>
        public override string GetItemTreeText(InfoItem item)
        {
            string text;
            if (item is SPS2003HomeArea)
                text = item.DisplayName + " (" + item.Url + ")";
            else if (item is SPS2003Site)
                text = item.DisplayName;
            else
                text = base.GetItemTreeText(item);

            if (item is CompositeInfoItem)
            {
                CompositeInfoItem compositeItem = (item as CompositeInfoItem);
                if (!item.IsBroken)
                {
                    text += " (";
                    // Targets show new/total descendants and sources show deployed/total. A folder
                    // with 3 of 10 descendants deployed reads "Docs (3/10)".
                    if (_infoStore.Location == InfoStoreLocation.Target)
                        text += compositeItem.NumNewDescendants + "/" + compositeItem.NumDescendants + ")";
                    else
                        text += compositeItem.NumDeployedDescendants + "/" + compositeItem.NumDescendants + ")";

                    InfoStoreFilter filter = base.InfoStore.GetFilter(compositeItem);
                    // A non-empty filter appends the filtered count in brackets, for example "Docs
                    // (3/10) [4]".
                    if (filter != null && !filter.IsEmpty)
                        text += " [" + compositeItem.NumFilteredDescendants + "]";

                    // When folders are not read and lists are read either not at all or as folders
                    // only, a document library may show an extra bracketed count.
                    if (Options.OptionReadNoFolders && item != null)
                    {
                        if (Options.OptionReadLists == ReadLists.None || Options.OptionReadLists == ReadLists.Folders)
                        {
                            if (item is SPS2003DocumentLibrary)
                            {
                                Type itemType = item.GetType();
                                // The "ItemsInTarget" property is found by reflection on the
                                // runtime type. If it is missing or its value is null, nothing is
                                // appended.
                                PropertyInfo documentLibraryPropertyInfo = itemType.GetProperty("ItemsInTarget");
                                if (documentLibraryPropertyInfo != null)
                                {
                                    object itemsInTargetFromDocumentLibrary = documentLibraryPropertyInfo.GetValue(item, null);
                                    if (itemsInTargetFromDocumentLibrary != null)
                                        text += " [" + itemsInTargetFromDocumentLibrary + "]";
                                }
                            }
                        }
                    }
                }
            }
            return text;
        }
        #endregion

        #region IPropertiesInfoStoreVisualSupport Members
        /// <summary>
        /// Form type that the caller creates to connect the store.
        /// </summary>
        public override Type GetTypeConnectToForm
        {
            get { return typeof(ChangeCredentialsForm); }
        }

        /// <summary>
        /// Picks an editor panel by property type. Any type not handled here falls back to the base
        /// panel.
        /// </summary>
        public override EditPropertyPanel GetEditPropertyPanel(InfoStore infoStore, Talnelio.DE2.BusinessLogic.PropertyType propertyType, InfoItemProperty property, InfoItemPropertySet infoItemPropertySet)
        {
            if (propertyType == PropertyType.DateTime || propertyType == PropertyType.DateOnly)
                return new EditPropertyPanelDateTime(infoStore, propertyType, property);
            if (propertyType == PropertyType.Currency)
                return new EditPropertyPanelCurrency(infoStore, propertyType, property);
            if (propertyType == PropertyType.User || propertyType == PropertyType.User)
                return new EditPropertyPanelUsers(infoStore, propertyType, property);
            if (propertyType == PropertyType.Lookup || propertyType == PropertyType.MultipleChoice)
                return new EditPropertyPanelLookUp(infoStore, propertyType, property, infoItemPropertySet);
            // The note panel is hidden for property sets whose composite type has the document
            // library base type. It is shown again for a property named "RelatedItems", matched by
            // exact ordinal comparison. That check runs after the hide, so it wins.
            if (propertyType == PropertyType.Note)
            {
                int baseType;
                int serverTemplate;
                EditPropertyPanelNote editPropertyPanelNote = new EditPropertyPanelNote(infoStore, propertyType, property);
                // The property set's composite type is split back into base type and server
                // template; only the base type is used here.
                SPS2003InfoStore.GetPropertySetBaseTypeAndServerTemplate(infoItemPropertySet.CompositeType, out baseType, out serverTemplate);
                if (baseType == DocumentLibraryBaseType)
                    editPropertyPanelNote.SetEditPropertyPanelNoteVisible(false);
                if (property != null && (string.CompareOrdinal(property.Name, "RelatedItems") == 0))
                {
                    editPropertyPanelNote.SetEditPropertyPanelNoteVisible(true);
                    editPropertyPanelNote.HandleRelatedItemProperty();
                }
                return editPropertyPanelNote;
            }
            return base.GetEditPropertyPanel(infoStore, propertyType, property, infoItemPropertySet);
        }

        /// <summary>
        /// A new sorter instance is returned on each call.
        /// </summary>
        public override IComparer GetTreeNodeSorter()
        {
            return new SPS2003TreeNodeSorter();
        }

        #endregion

        #region IXmlPropertiesForm Members

        /// <summary>
        /// Both icons are loaded from embedded resources on every get rather than cached.
        /// </summary>
        public System.Drawing.Image PropertySetIcon
        {
            get { return EmbeddedResourcesManager.GetBitmap(GetType(), "spspropertyset"); }
        }

        public System.Drawing.Image PropertyItemIcon
        {
            get { return EmbeddedResourcesManager.GetBitmap(GetType(), "spspropertytype"); }
        }


        #endregion
    }

}
