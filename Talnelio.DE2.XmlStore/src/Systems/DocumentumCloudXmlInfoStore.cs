/*
 * Defines the Documentum Cloud XML store and the visual manager it creates. The store supplies a
 * fixed title, an export command, exporter paths and property names. While building the image
 * list, the visual manager loads the exporter once, appends its icons after the standard ones and
 * then closes it. It then maps each item's icon-selecting property to one of those appended icons.
 * Any missing exporter, missing property or failure falls back to the base icons.
 */
using System;
using System.IO;

using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;


namespace Talnelio.DE2.XmlStore.Systems
{
	public class DocumentumCloudXmlVisualManager : XmlInfoStoreVisualManager
	{
		private IEcmXmlStoreExporter _llExporter = null;
		private int _llimageIndexOffset = 0;

		public DocumentumCloudXmlVisualManager(DocumentumCloudXmlInfoStore infoStore) : base(infoStore) {}

		protected override void InitializeImageList()
		{
			base.InitializeImageList();

			// The exporter is requested only while the field is null; a null result leaves all
			// icon lookups on the base icons.
			if (_llExporter == null)
				_llExporter = ((XmlInfoStore)this._infoStore).GetExporter();

			if (_llExporter == null)
				return;

			// Only the offset and the field are kept; icon lookups later call the exporter's index
			// mapping.
			System.Windows.Forms.ImageList exporterIcons = _llExporter.IconsImageList;

			// Exporter icons are appended after the standard ones
			_llimageIndexOffset = _imageList.Images.Count;

			foreach (System.Drawing.Bitmap icon in exporterIcons.Images)
				_imageList.Images.Add(icon, System.Drawing.Color.Fuchsia);

			_llExporter.Close();
		}

		public override int GetImageListIcon(InfoItem item)
		{
			try
			{
				if (_llExporter == null)
					return base.GetImageListIcon(item);

				object typeValue = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
				if (typeValue == null)
					return base.GetImageListIcon(item);

				// Example: offset 12 and exporter index 5 give 17; exporter index 0 gives 12,
				// which for a file counts as unknown.
				int iconIndex = _llExporter.GetImageListIconIndex(int.Parse(typeValue.ToString())) + _llimageIndexOffset;

				// Files without a known exporter icon fall back to the default one
				if (!(item is CompositeInfoItem) && iconIndex <= _llimageIndexOffset)
					return base.GetImageListIcon(item);

				return iconIndex;
			}
			catch
			{
				// Covers int.Parse failing on a non-numeric value and any exception from the
				// exporter.
				return base.GetImageListIcon(item);
			}
		}

		/// <summary>
		/// Selected and unselected icons are the same, so folders here don't switch to the
		/// open-folder icon.
		/// </summary>
		public override int GetSelectedImageListIcon(InfoItem item)
		{
			return this.GetImageListIcon(item);
		}
	}

    /// <summary>
    /// Defines an InfoStore for Documentum Cloud based application
    /// </summary>
	public class DocumentumCloudXmlInfoStore : XmlInfoStore
	{
		/// <summary>
		/// Passes the Documentum Cloud store type to the base XML store.
		/// </summary>
		public DocumentumCloudXmlInfoStore() : base(InfoStoreType.DocumentumCloud) { }

		public override string Title
		{
			get { return "Documentum Cloud"; }
		}
		public override Type ExportStartCommand
		{
			get { return typeof(DocumentumCloudStartExportWizardCommand); }
		}

		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\DocumentumCloud\TalnelioExporter.exe");
		}
        public override IEcmXmlStoreExporter GetExporter()
        {
            // The base loads the named exporter class from the library beside the executable.
            return base.GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\DocumentumCloud\Talnelio.Common.EcmDocumentumCloudExporter.dll"), "Talnelio.Common.EcmDocumentumCloudExporter.DocumentumCloudExporter");
        }

		public override string ItemIdPropertyName
		{
			get { return "downloadUrl"; }
		}

		public override string UrlForOpenPropertyName
		{
			get { return "href"; }
		}

		/// <summary>
		/// The value of this property is parsed as an integer and mapped to an exporter icon.
		/// </summary>
		public override string IconSelectingPropertyName
		{
			get { return "itemType"; }
		}

		public override bool DuplicateFileCheckIsCaseSensitive
		{
			get { return true; }
		}

		/// <summary>
		/// Ties this store to the visual manager above, which adds the exporter's icons.
		/// </summary>
		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new DocumentumCloudXmlVisualManager(this);
		}

        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }

		public override bool SupportsAssignFolderMetadata
		{
			get { return true; }
		}
	}
}
