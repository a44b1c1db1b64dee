/*
 * Gives HPEContent tree items icons supplied by the exporter. The exporter's icons are appended
 * after the base image list. Each lookup reads the item's numeric icon property, maps it through
 * the exporter and shifts it past the base icons. Composite and plain items follow separate rules,
 * and a missing or unparsable value or any lookup error falls back to the base icon.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;
using System.Drawing;

namespace Talnelio.DE2.XmlStore
{
	public class HPEContentVisualManager : XmlInfoStoreVisualManager
	{
		private IEcmXmlStoreExporter _googleExporter;
		/// <summary>
		/// Number of base images counted before the exporter icons; it is added to each exporter
		/// index.
		/// </summary>
		private int _llimageIndexOffset = 0;

		public HPEContentVisualManager(GoogleXmlInfoStore infoStore)
			: base(infoStore)
		{
		}

		#region image list handling

		protected override void InitializeImageList()
		{
			base.InitializeImageList();
			if (_googleExporter == null)
			{
				_googleExporter = ((XmlInfoStore)_infoStore).GetExporter();
			}
			if (_googleExporter == null)
			{
				return;
			}

			ImageList exchangeImageList = _googleExporter.IconsImageList;

			_llimageIndexOffset = _imageList.Images.Count;
			foreach (Bitmap bitmap in exchangeImageList.Images)
			{
				_imageList.Images.Add(bitmap, Color.Fuchsia);
			}
			_googleExporter.Close();
		}

		// Icon index for an item in image list
		public override int GetImageListIcon(Talnelio.DE2.BusinessLogic.InfoItem item)
		{
			try
			{
				if (_googleExporter == null)
				{
					return base.GetImageListIcon(item);
				}

				if (item is CompositeInfoItem)
				{
					object iconTypeObject = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
					if (iconTypeObject == null)
					{
						return base.GetImageListIcon(item);
					}

					int val = int.Parse(iconTypeObject.ToString());
					// A composite item with icon value 2 keeps the base icon; any other value is
					// mapped through the exporter with no further check.
					if (val == 2)
					{
						return base.GetImageListIcon(item);
					}

					return _googleExporter.GetImageListIconIndex(val) + _llimageIndexOffset;
				}

				object itemTypeObject = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
				if (itemTypeObject == null)
				{
					return base.GetImageListIcon(item);
				}
				int iconType = int.Parse(itemTypeObject.ToString());
				int index = _googleExporter.GetImageListIconIndex(iconType) + _llimageIndexOffset;
				// A plain item falls back when its exporter index is 0 or below, or when its value
				// is 3 or 15; for example, an offset of 10 and an exporter index of 4 give 14.
				if (index <= _llimageIndexOffset || iconType == 3 || iconType == 15)
				{
					return base.GetImageListIcon(item);
				}
				return index;
			}
			catch
			{
				return base.GetImageListIcon(item);
			}
		}


		// Icon index for an item selected in image list
		public override int GetSelectedImageListIcon(Talnelio.DE2.BusinessLogic.InfoItem item)
		{
			return GetImageListIcon(item);
		}

		#endregion

	}

}
