/*
 * Adds icons from an external exporter to the XML store visual manager. InitializeImageList gets
 * the exporter once, appends its icons after the standard ones, records where they begin and then
 * closes it. GetImageListIcon maps the item's icon-selecting property through the exporter and
 * shifts the result by that offset. It falls back to the base icon when there is no exporter or no
 * property, or when anything throws.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;

namespace Talnelio.DE2.XmlStore.Systems
{
	public class ConfluenceXmlVisualManager : XmlInfoStoreVisualManager
	{
		private IEcmXmlStoreExporter _confluenceExporter = null;
        private int _confluenceimageIndexOffset = 0;

		public ConfluenceXmlVisualManager(ConfluenceXmlInfoStore infoStore) : base(infoStore) {}

		protected override void InitializeImageList()
		{
			base.InitializeImageList();
		
			
			if (_confluenceExporter == null)
			{
				_confluenceExporter = ((XmlInfoStore)this._infoStore).GetExporter();
			}

			if (_confluenceExporter == null)
			{
				return;
			}

			System.Windows.Forms.ImageList exporterImageList = _confluenceExporter.IconsImageList;

			// Set the offset for the confluence icons
			_confluenceimageIndexOffset = _imageList.Images.Count;

			foreach (System.Drawing.Bitmap bmp in exporterImageList.Images)
			{
				_imageList.Images.Add(bmp, System.Drawing.Color.Fuchsia);
			}

            // The field keeps its reference after Close, and GetImageListIcon uses the fact that
            // it is non-null to switch to exporter icons.
            _confluenceExporter.Close();
		}

		public override int GetImageListIcon(InfoItem item)
		{
 
			int index;

			try
			{
				if (_confluenceExporter == null)
				{
					index = base.GetImageListIcon(item);
				}
				else
				{
					if (item is CompositeInfoItem)
					{
						object contentType = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
						if (contentType == null)
						{
							index = base.GetImageListIcon(item);
						}
						else
						{
							int contentTypeId = int.Parse(contentType.ToString());
							int iconIndex = _confluenceExporter.GetImageListIconIndex(contentTypeId) + _confluenceimageIndexOffset;
							index = iconIndex;
						}
					}
					else
					{
						object itemType = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
						if (itemType == null)
						{
							index = base.GetImageListIcon(item);
						}
						else
						{
							int itemTypeId = int.Parse(itemType.ToString());
							int iconIndex = _confluenceExporter.GetImageListIconIndex(itemTypeId) + _confluenceimageIndexOffset;
							// For non-folders, an exporter index of zero or less lands at or below
							// the offset and gives the default icon; folders use the shifted index
							// without this check.
							if (iconIndex <= _confluenceimageIndexOffset)
							{
								index = base.GetImageListIcon(item);
							}
							else
							{
								index = iconIndex;
							}
						}
					}
				}
			}
			catch
			{
				// This also covers int.Parse failing on a non-numeric property value.
				index = base.GetImageListIcon(item);
			}

			return index;

		}

		public override int GetSelectedImageListIcon(InfoItem item)
		{

			return this.GetImageListIcon(item);
		}
	}
}
