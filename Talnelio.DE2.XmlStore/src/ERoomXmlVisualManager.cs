using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;

namespace Talnelio.DE2.XmlStore
{
	public class ERoomXmlVisualManager : XmlInfoStoreVisualManager
	{
		/// <summary>
		/// Internal field to store reference to the exporter to get images from and shut it down.
		/// </summary>
		private IEcmXmlStoreExporter _erExporter;		

		/// <summary>
		/// Offset of the EcmExporter icon index to the current visual manager image list.
		/// </summary>
		private int _erImageIndexOffset = 0;

        public ERoomXmlVisualManager(ERoomXmlInfoStore infoStore)
            : base(infoStore)
        { }

		/// <summary>
		/// Same scheme as the DocuShare manager: the exporter icons are appended after the base
		/// icons, starting at the recorded offset.
		/// </summary>
		protected override void InitializeImageList()
        {
            base.InitializeImageList();

			if (_erExporter== null)
				_erExporter = ((XmlInfoStore)_infoStore).GetExporter();

            if (_erExporter == null)
                return;

            // Load Ecm default icons
			ImageList erIcons = _erExporter.IconsImageList;

			_erImageIndexOffset = _imageList.Images.Count;

			foreach (Bitmap Bi in erIcons.Images)
			{
				_imageList.Images.Add(Bi, Color.Fuchsia);
			}

			try
			{
				// A failure on close is ignored, so the icons that were already copied stay
				// usable.
				_erExporter.Close(); // release the exporter dll to allow file deletion afterwards
			}
			catch {}
		}

        public override int GetImageListIcon(InfoItem item)
        {
			try
			{
			
                // Only composite items get exporter icons. Folders always use the base icon.
                if (_erExporter != null && item is CompositeInfoItem)
                {
                    // get the typeNum
                    object erId = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
                    if (erId == null)
                        return base.GetImageListIcon(item);

                    // A value that does not parse throws, and the catch below then returns the
                    // base icon.
                    int typeNum = int.Parse(erId.ToString());
                    // Unlike the folder path in the DocuShare manager, a negative exporter index
                    // is not checked here.
                    return _erExporter.GetImageListIconIndex(typeNum) + _erImageIndexOffset;
                }
                else
                {
                    return base.GetImageListIcon(item); // folder
                }
            }
			catch
			{
				return base.GetImageListIcon(item);
			}
        }
        
        public override int GetSelectedImageListIcon(InfoItem item)
        {
            return GetImageListIcon(item);
        }
	}

}
