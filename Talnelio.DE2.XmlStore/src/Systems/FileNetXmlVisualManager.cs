/*
 * Gives items of a FileNet XML info store the icons provided by its exporter, in addition to the
 * base visual manager's icons. InitializeImageList appends the exporter's bitmaps once to the
 * shared image list, and it must have run for the stored offset to be valid. GetImageListIcon
 * turns the item's icon-selecting property into an integer, asks the exporter for its image index
 * and shifts that index by the offset. It falls back to the base icon when the exporter, the
 * property or a parsable value is missing, and on any exception.
 */
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;


namespace Talnelio.DE2.XmlStore.Systems
{
    public class FileNetXmlVisualManager : XmlInfoStoreVisualManager
    {
        Talnelio.Common.EcmExporter.IEcmXmlStoreExporter _fileNetExporter;
        int _fileNetimageIndexOffset;

        public FileNetXmlVisualManager(FileNetXmlInfoStore infoStore)
            : base(infoStore)
        {
        }

        protected override void InitializeImageList()
        {
            base.InitializeImageList();
            if (_fileNetExporter == null)
                _fileNetExporter = ((XmlInfoStore)_infoStore).GetExporter();
            if (_fileNetExporter == null)
                return;
            ImageList fileNetImageList = _fileNetExporter.IconsImageList;
            // The offset is the base image count. For example, 8 base images and exporter index 2
            // give list index 10.
            _fileNetimageIndexOffset = _imageList.Images.Count;
            foreach (Bitmap icon in fileNetImageList.Images)
                _imageList.Images.Add(icon, Color.Fuchsia);
            _fileNetExporter.Close();
        }


        public override int GetImageListIcon(InfoItem item)
        {
            int icon;
            try
            {
                if(_fileNetExporter==null)
                {
                    icon = base.GetImageListIcon(item);
                    return icon;
                }
                if(item is CompositeInfoItem)
                {
                    object propIcon = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
                    if(propIcon==null)
                    {
                        icon = base.GetImageListIcon(item);
                        return icon;
                    }
                    // int.Parse throws on a non-numeric value, which the catch below turns into
                    // the base icon.
                    int index = int.Parse(propIcon.ToString());
                    icon = _fileNetExporter.GetImageListIconIndex(index) + _fileNetimageIndexOffset;
                    return icon;
                }
                else
                {
                    object propIcon = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
                    if(propIcon==null)
                    {
                        icon = base.GetImageListIcon(item);
                        return icon;
                    }
                    int index=int.Parse(propIcon.ToString());
                    int index2 = _fileNetExporter.GetImageListIconIndex(index) + _fileNetimageIndexOffset;
                    // For non-composite items, a sum not above the offset, such as an exporter
                    // index of 0 or less, falls back to the base icon. Composite items skip this
                    // check.
                    if (index2 <= _fileNetimageIndexOffset)
                    {
                        icon = base.GetImageListIcon(item);
                        return icon;
                    }
                    icon = index2;
                }
            }
            catch
            {
                icon = base.GetImageListIcon(item);
            }
            return icon;
        }


        /// <summary>
        /// The selected state reuses the normal icon.
        /// </summary>
        public override int GetSelectedImageListIcon(InfoItem item)
        {
            return GetImageListIcon(item);
        }
    }
}
