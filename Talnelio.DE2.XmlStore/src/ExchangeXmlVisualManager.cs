/*
 * Adds the exporter's own icons to the XML store tree. When the image list is built, the
 * exporter's icons are appended after the base icons and their start position is saved. Each icon
 * lookup then maps the item's numeric icon property through the exporter into that shifted range.
 * Any item the exporter cannot place keeps the base icon.
 */
using System.Windows.Forms;
using System.Xml.XPath;

namespace Talnelio.DE2.XmlStore
{
	class ExchangeXmlVisualManager : XmlInfoStoreVisualManager
	{
		private Talnelio.Common.EcmExporter.IEcmXmlStoreExporter	_exchangeExporter;
		/// <summary>
		/// Number of base images counted before the exporter icons are appended; it is added to
		/// every exporter index.
		/// </summary>
		private int												_exchangeImageIndexOffset	 = 0;

		public ExchangeXmlVisualManager(ExchangeXmlInfoStore infoStore) : base(infoStore)
		{
		}
		#region image list handling

		protected override void InitializeImageList()
		{
			base.InitializeImageList();
			if (_exchangeExporter == null)
			{
				_exchangeExporter = ((XmlInfoStore)_infoStore).GetExporter();
			}
			if (_exchangeExporter == null)
			{
				return;
			}

			ImageList exchangeImageList = _exchangeExporter.IconsImageList;

			// Example: with 10 base icons, exporter icon 4 lands at index 14.
			_exchangeImageIndexOffset = _imageList.Images.Count;
			foreach (System.Drawing.Bitmap bitmap in exchangeImageList.Images)
			{
				// Pixels of this color are treated as transparent.
				_imageList.Images.Add(bitmap, System.Drawing.Color.Fuchsia);
			}
			_exchangeExporter.Close();
		}

		// Icon index for an item in image list
		public override int GetImageListIcon(Talnelio.DE2.BusinessLogic.InfoItem item)
		{
			try
			{
				if (_exchangeExporter == null)
				{
					return base.GetImageListIcon(item);
				}

				object iconTypeObject = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
				if (iconTypeObject == null)
				{
					return base.GetImageListIcon(item);
				}

				int iconType = int.Parse(iconTypeObject.ToString());
				int index = _exchangeExporter.GetImageListIconIndex(iconType) + _exchangeImageIndexOffset;
				if (item is Talnelio.DE2.BusinessLogic.CompositeInfoItem)
				{
					return index;
				}
				// Plain items whose exporter index is 0 or below fall back to the base icon, while
				// composite items accept any index; a non-numeric property makes int.Parse throw,
				// and the catch below falls back too.
				if (index > _exchangeImageIndexOffset)
				{
					return index;
				}
				return base.GetImageListIcon(item);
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
