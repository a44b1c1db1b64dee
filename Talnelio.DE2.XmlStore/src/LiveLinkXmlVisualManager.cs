/*
 * Extends the base icon list with the exporter's icons and maps each item's icon-selecting
 * property onto them. InitializeImageList fills _llExporter and _llimageIndexOffset, which
 * GetImageListIcon reads; until an exporter is found, icons come from the base class.
 */
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
	public class LiveLinkXmlVisualManager : XmlInfoStoreVisualManager
	{
		#region Fields (2) 

		private IEcmXmlStoreExporter _llExporter = null;
		private int _llimageIndexOffset;

		#endregion Fields 

        #region Constructors (1) 

		public LiveLinkXmlVisualManager(LiveLinkXmlInfoStore infoStore) : base(infoStore)
		{
		}

        #endregion Constructors 

        #region Methods (3) 

		// Protected Methods (1) 

		protected override void InitializeImageList()
		{
			base.InitializeImageList();

			// Add the ImageList from the exporter to the one in the parent
			// class, then close the exporter.

			if (_llExporter == null)
			{
				// Fetched once; later calls reuse the cached exporter.
				_llExporter = ((XmlInfoStore) _infoStore).GetExporter();
			}

			if (_llExporter == null)
				return;

			ImageList llImageList = _llExporter.IconsImageList;

			// Base images come first, so exporter index i lands at i + offset; with 5 base images,
			// exporter index 2 becomes 7.
			_llimageIndexOffset = _imageList.Images.Count;

			foreach (Bitmap bmp in llImageList.Images)
			{
				// Fuchsia pixels are treated as transparent when the mask is built.
				_imageList.Images.Add(bmp, Color.Fuchsia);
			}

			_llExporter.Close();
		}

		// Public Methods (2) 

		public override int GetImageListIcon(InfoItem item)
		{
			try
			{
				if (_llExporter == null)
					return base.GetImageListIcon(item);

				// See if we have anything in the property that holds the image index
				if (item is CompositeInfoItem)
				{
					object iconIndexVal = item.Properties[((XmlInfoStore) item.InfoStore).IconSelectingPropertyName];
					if (iconIndexVal == null)
						return base.GetImageListIcon(item);

					int iconIndex = int.Parse(iconIndexVal.ToString());

					// Get the image index from the exporter
					return _llExporter.GetImageListIconIndex(iconIndex) + _llimageIndexOffset;
				}
				else
				{
					object iconIndexVal = item.Properties[((XmlInfoStore) item.InfoStore).IconSelectingPropertyName];
					if (iconIndexVal == null)
						return base.GetImageListIcon(item);

					int iconIndex = int.Parse(iconIndexVal.ToString());
					
					int imageIndex = _llExporter.GetImageListIconIndex(iconIndex) + _llimageIndexOffset;
					// Unlike the composite branch, an exporter index of 0 or less is rejected
					// here: with offset 5, index 0 gives 5 and falls back to the base icon.
					if (imageIndex <= _llimageIndexOffset)
						return base.GetImageListIcon(item);

					return imageIndex;
				}
			}
			catch
			{
				// Any failure, such as a non-numeric property value in int.Parse, yields the base
				// icon.
				return base.GetImageListIcon(item);
			}
		}

		public override int GetSelectedImageListIcon(InfoItem item)
		{
			return GetImageListIcon(item);
		}

        #endregion Methods 
	}
}
