/*
 * Defines the Google XML info store and a visual manager that adds the Google exporter's icons to
 * the tree's image list. InitializeImageList loads the exporter, appends its icons after the base
 * icons and records where they start. GetImageListIcon then maps an item's itemTypeId property to
 * the exporter's icon index shifted by that start offset. It falls back to the base icon when
 * there is no exporter, no property, a rejected type or any exception. The store itself sets the
 * title, exporter paths under Exporters\Google and property names, and returns this visual
 * manager.
 */
using System;
using System.IO;
using System.Drawing;
using Talnelio.Common.EcmExporter;
using Talnelio.Common;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Summary description for GoogleXmlVisualManager.
    /// </summary>
    public class GoogleXmlVisualManager : XmlInfoStoreVisualManager
    {
        /// <summary>
        /// Kept after InitializeImageList closes it; a non-null value is what turns on Google icons
        /// in GetImageListIcon.
        /// </summary>
        private IEcmXmlStoreExporter _googleExporter = null;
        /// <summary>
        /// Index of the first Google icon in _imageList, equal to the base icon count at load time;
        /// with 12 base icons, Google icon 0 sits at index 12.
        /// </summary>
        private int _llimageIndexOffset = 0;

        public GoogleXmlVisualManager(GoogleXmlInfoStore infoStore)
            : base(infoStore)
        {
        }

        protected override void InitializeImageList()
        {
            base.InitializeImageList();

            // Load the google exporter
            if (_googleExporter == null)
            {
                _googleExporter = ((XmlInfoStore)_infoStore).GetExporter();
            }

            // Something Wrong in loading the exporter: Exit
            if (_googleExporter == null)
            {
                return;
            }

            // Get the images
            System.Windows.Forms.ImageList llImageList = _googleExporter.IconsImageList;

            // insert into image list
            _llimageIndexOffset = _imageList.Images.Count;
            // Each image is added with Fuchsia as its transparent colour, so that colour does not
            // show in the tree.
            foreach (Bitmap llImage in llImageList.Images)
            {
                _imageList.Images.Add(llImage, Color.Fuchsia);
            }

            // Only the icon list is needed here, so the exporter is closed once the icons are
            // copied.
            _googleExporter.Close();
        }

        public override int GetImageListIcon(Talnelio.DE2.BusinessLogic.InfoItem item)
        {
            int imageIndex = 0;
            try
            {
                // No exporter: use the default icons
                if (_googleExporter == null)
                {
                    imageIndex = base.GetImageListIcon(item);
                    return imageIndex;
                }

                object valueObj;

                // Folders
                if (item is BusinessLogic.CompositeInfoItem)
                {
                    // Folders read the same property; a value that does not parse as an integer
                    // throws, and the catch falls back to the base icon.
                    valueObj = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];

                    if (valueObj == null)
                    {
                        imageIndex = base.GetImageListIcon(item);
                        return imageIndex;
                    }

                    //convert to int
                    int itemType = int.Parse(valueObj.ToString());

                    // libraries don't suit google
                    if (itemType == 2)
                    {
                        imageIndex = base.GetImageListIcon(item);
                        return imageIndex;
                    }

                    // Folder icons have no lower-bound check: exporter index 4 with an offset of
                    // 12 gives 16.
                    imageIndex = _googleExporter.GetImageListIconIndex(itemType) + _llimageIndexOffset;
                    return imageIndex;
                }

                // for other files
                valueObj = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
                if (valueObj == null)
                {
                    imageIndex = base.GetImageListIcon(item);
                    return imageIndex;
                }

                // convert to int
                // for other files
                int iIndex = int.Parse(valueObj.ToString());
                int tempIndex = _googleExporter.GetImageListIconIndex(iIndex) + _llimageIndexOffset;
                // Non-folder icons fall back when the shifted index is not past the offset, or
                // when the type is 3 or 15; exporter index 0 with offset 12 gives 12, which is not
                // above 12, so the base icon is used.
                if (tempIndex <= _llimageIndexOffset || iIndex == 3 || iIndex == 15)
                {
                    imageIndex = base.GetImageListIcon(item);
                    return imageIndex;
                }

                imageIndex = tempIndex;
            }
            // Unhappy-path (bad xml path)
            catch
            {
                //Quiet'n'Safe mode...........
                imageIndex = base.GetImageListIcon(item);
            }

            // return decided image index
            return imageIndex;
        }

        /// <summary>
        /// Selected and unselected items share the same icon.
        /// </summary>
        public override int GetSelectedImageListIcon(Talnelio.DE2.BusinessLogic.InfoItem item)
        {
            return GetImageListIcon(item);
        }
    }

    /// <summary>
    /// Summary description for GoogleXmlInfoStore.
    /// </summary>
    public class GoogleXmlInfoStore : XmlInfoStore
    {
        public GoogleXmlInfoStore()
            : base(Talnelio.DE2.BusinessLogic.InfoStoreType.Google)
        {
        }

        /// <summary>
        /// Infostore's title.
        /// </summary>
        public override string Title
        {
            get { return "Google"; }
        }

        public override Type ExportStartCommand
        {
            get { return typeof(GoogleStartExportWizardCommand); }
        }

        public override string GetExporterTool()
        {
            return Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\Google\TalnelioExporter.exe");
        }

        public override IEcmXmlStoreExporter GetExporter()
        {
            return GetExporter(Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\Google\Talnelio.Common.EcmGoogleExporter.dll"),
                                          "Talnelio.Common.EcmGoogleExporter.EcmGoogleExporter");
        }

        public override string ItemIdPropertyName
        {
            get
            {
                return "href";
            }
        }

        public override string UrlForOpenPropertyName
        {
            get
            {
                return "itemUrl";
            }
        }

        /// <summary>
        /// Read by GoogleXmlVisualManager.GetImageListIcon; its value must be an integer string,
        /// otherwise the base icon is used.
        /// </summary>
        public override string IconSelectingPropertyName
        {
            get
            {
                return "itemTypeId";
            }
        }

        public override bool DuplicateFileCheckIsCaseSensitive
        {
            get
            {
                return true;
            }
        }

        public override Talnelio.DE2.BusinessLogic.InfoStoreVisualManager CreateVisualManager()
        {
            // Hands this store to the Google visual manager so icons are chosen by itemTypeId.
            return new GoogleXmlVisualManager(this);
        }

        public override bool ExporterSupportsUniqueVersionComments
        {
            get
            {
                return true;
            }
        }
    }

    public class GoogleStartExportWizardCommand : StartGenericExportWizardCommand
    {
        public GoogleStartExportWizardCommand(Talnelio.DE2.BusinessLogic.InfoStoreVisualManager manager,
                          BusinessLogic.InfoItem infoItems)
            : base(manager, infoItems, "Google")
        {
        }
    }
}
