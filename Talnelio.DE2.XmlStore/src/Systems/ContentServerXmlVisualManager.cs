/*
 * Extends the XML info-store visual manager so that items can show icons supplied by the store's
 * exporter. InitializeImageList appends the exporter's images after the base images and records
 * where they start. GetImageListIcon then reads a numeric property from the item, maps it through
 * the exporter and adds that offset. When there is no exporter, no icon property or a value that
 * is not an integer, or when any exception occurs, the base icon is used.
 */
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;


namespace Talnelio.DE2.XmlStore.Systems
{
    public class ContentServerXmlVisualManager : XmlInfoStoreVisualManager
    {
        Talnelio.Common.EcmExporter.IEcmXmlStoreExporter _llExporter;
        int _llimageIndexOffset;

        public ContentServerXmlVisualManager(ContentServerXmlInfoStore infoStore)
            : base(infoStore)
        {
        }

        protected override void InitializeImageList()
        {
            base.InitializeImageList();
            if (_llExporter == null)
                _llExporter = ((XmlInfoStore)_infoStore).GetExporter();
            if (_llExporter == null)
                return;
            ImageList llImageList = _llExporter.IconsImageList;
            // Exporter image 0 lands at this offset. With 12 base images, exporter index 3 maps to
            // list index 15.
            _llimageIndexOffset = _imageList.Images.Count;
            foreach (Bitmap icon in llImageList.Images)
                _imageList.Images.Add(icon, Color.Fuchsia);
            // The exporter is closed after its images are copied, but the field keeps the
            // reference, and later lookups still call it.
            _llExporter.Close();
        }

        
        public override int GetImageListIcon(InfoItem item)
        {
            int icon;
            try
            {
                if (_llExporter == null)
                {
                    icon = base.GetImageListIcon(item);
                    return icon;
                }
                if (item is CompositeInfoItem)
                {
                    object propIcon = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
                    if (propIcon == null)
                    {
                        icon = base.GetImageListIcon(item);
                        return icon;
                    }
                    int index = int.Parse(propIcon.ToString());
                    icon = _llExporter.GetImageListIconIndex(index) + _llimageIndexOffset;
                    return icon;
                }
                else
                {
                    object propIcon = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
                    if (propIcon == null)
                    {
                        icon = base.GetImageListIcon(item);
                        return icon;
                    }
                    int index = int.Parse(propIcon.ToString());
                    int index2 = _llExporter.GetImageListIconIndex(index) + _llimageIndexOffset;
                    // Non-composite items fall back when the mapped index is not past the offset.
                    // With an offset of 12, a mapped index of 0 gives 12 and the base icon.
                    // Composite items above take the sum without this check.
                    if (index2 <= _llimageIndexOffset)
                        icon = base.GetImageListIcon(item);
                    else
                        icon = index2;
                    return icon;
                }
            }
            catch
            {
                icon = base.GetImageListIcon(item);
            }
            return icon;
        }


        /// <summary>
        /// Selected items show the same icon as unselected ones.
        /// </summary>
        public override int GetSelectedImageListIcon(InfoItem item)
        {
            return GetImageListIcon(item);
        }
    }
}
