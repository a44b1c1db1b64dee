using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;
using CalneNia;

namespace Talnelio.DE2.XmlStore
{
    public class DocuShareXmlVisualManager : XmlInfoStoreVisualManager
    {
        public DocuShareXmlVisualManager(DocuShareXmlInfoStore infoStore) : base(infoStore) { }

        /// <summary>
        /// Internal field to store reference to the exporter to get images from and shut it down.
        /// </summary>
        private IEcmXmlStoreExporter _dsExporter;
        
        /// <summary>
        /// Offset of the EcmExporter icon index to the current visual manager image list.
        /// </summary>		
        private int _dsimageIndexOffset = 0;

        /// <summary>
        /// Appends the exporter's icons after the base icons. If no exporter can be obtained, only
        /// the base icons are kept.
        /// </summary>
        protected override void InitializeImageList()
        {
            base.InitializeImageList();

            if (_dsExporter == null)
                _dsExporter = ((XmlInfoStore)_infoStore).GetExporter();

            if (_dsExporter == null)
                return;
            
            // Load Ecm default icons

            ImageList dsIcons = _dsExporter.IconsImageList;
           

            // Record the offset before appending, so exporter icon index 0 maps to the first
            // appended image. With 5 base images, exporter index 2 becomes list index 7.
            _dsimageIndexOffset = _imageList.Images.Count;

            foreach (Bitmap Bi in dsIcons.Images)
            {
                // Fuchsia pixels are treated as transparent when each exporter bitmap is added.
                _imageList.Images.Add(Bi, Color.Fuchsia);
            }

            // Only the image list is still needed after this point. The exporter reference stays
            // non-null, and GetImageListIcon uses that as the signal that exporter icons were
            // loaded.
            _dsExporter.Close();
            // release the exporter dll to allow file deletion afterwards
        }

        /// <summary>
        /// Maps an item's icon-selecting property to an exporter icon. A missing exporter, a
        /// missing property, a value that does not parse, or any other exception falls back to the
        /// base icon.
        /// </summary>
        public override int GetImageListIcon(InfoItem item)
        {
			try
			{
				if (_dsExporter==null)
					return base.GetImageListIcon(item);

				if (item is CompositeInfoItem)
				{
					// get the docuShareId
					object docuShareId = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
					if (docuShareId== null)
						return base.GetImageListIcon(item);

					// The property value must be an integer in text form. A FormatException or
					// OverflowException here lands in the catch and gives the base icon.
					int typeNum = int.Parse(docuShareId.ToString());
					return _dsExporter.GetImageListIconIndex(typeNum) + _dsimageIndexOffset;
				}
				else
				{
					// folder
					// get the docuShareId
					object docuShareId = item.Properties[((XmlInfoStore)item.InfoStore).IconSelectingPropertyName];
					if (docuShareId== null)
						return base.GetImageListIcon(item);

					int typeNum = int.Parse(docuShareId.ToString());
					int index = _dsExporter.GetImageListIconIndex(typeNum) + _dsimageIndexOffset;

					// If the exporter returns zero or a negative index, the result is at or below
					// the offset. Folders then fall back to the base icon. Composite items above
					// get no such check.
					if (index <= _dsimageIndexOffset)
						return base.GetImageListIcon(item);

					return index;
				}
			}
			catch
			{
				return base.GetImageListIcon(item);
			}
        }

        /// <summary>
        /// The selected state shows the same icon as the unselected state.
        /// </summary>
        public override int GetSelectedImageListIcon(InfoItem item)
        {
            return GetImageListIcon(item);
        }
    }

    /// <summary>
    /// Arbitrary user data to save in the XML.
    /// PLEASE DO NOT DELETE THE PUBLIC FIELDS!!!
    /// </summary>
    [Serializable]
    public class XmlFolderExtraData
    {
        /// <summary>
        /// Every public field is serialized into the XML, so renaming or removing one breaks
        /// reading snapshots that were already saved.
        /// </summary>
        public string SourceUniqueId = null;
        public TimeSpan? UtfOffset = null;

        public string Href = null;
        public object IconSelectingValue = null;  // DocuShare typeNum
        public int PropertySetId = -1;

        /// <summary>
        /// Folder views.
        /// </summary>
        public System.Collections.Generic.List<XmlView> Views= new System.Collections.Generic.List<XmlView>();

        /// <summary>
        /// Folder templates.
        /// </summary>
        public System.Collections.Generic.List<XmlTemplate> Templates = new System.Collections.Generic.List<XmlTemplate>();
        
        /// <summary>
        /// The new constructor.
        /// </summary>
        public XmlFolderExtraData()
        {
        }

        public XmlFolderExtraData(XmlFolder folder)
        {
            // The "href" property may be missing from this folder's property set. In that case
            // Href stays null.
            var p = folder.PropertySet["href"];
            if (p != null)
                Href = folder.Properties[p] as string;

            if (folder.Properties[folder.InfoStore.IconSelectingPropertyName] != null)
                IconSelectingValue = folder.Properties[folder.InfoStore.IconSelectingPropertyName];

            UtfOffset = folder.UtcOffset;
            PropertySetId = folder.PropertySet.Id;

            // Empty view and template lists are not copied, so the fresh empty lists created by
            // the field initializers are kept.
            if (folder.Views != null && folder.Views.Count > 0)
                Views = folder.Views;

            if (folder.Templates != null && folder.Templates.Count > 0)
                Templates = folder.Templates;

            // Only the folder generator type has a source UID. For any other generator, or for
            // none, SourceUniqueId stays null.
            if (folder.SourceXml != null && folder.SourceXml is XmlFolderSourceXmlGenerator)
                SourceUniqueId = ((XmlFolderSourceXmlGenerator)folder.SourceXml).SourceUid;
        }
    }

    /// <summary>
    /// Arbitrary user data to save in the XML.
    /// PLEASE DO NOT DELETE THE PUBLIC FIELDS!!!
    /// </summary>
    [Serializable]
    public class XmlItemExtraData
    {
        public string ParentItemUrl = null;

        public string UniqueId = null;
        public string SourceUniqueId = null;

        public bool RecurringItem = false;
        public bool IsRecurring = false;
        public string RecurrenceData = null;

        public Talnelio.Common.FileDetails[] Attachments = null;

        /// <summary>
        /// Store multi-version comments in the INIFO
        /// </summary>
        public string VersionComments = null;

        /// <summary>
        /// The new public constructor.
        /// </summary>
        public XmlItemExtraData()
        {
        }

        /// <summary>
        /// User data constructor.
        /// </summary>		
        public XmlItemExtraData(XmlItem item)
        {
            // Null is rejected up front because every later step reads members of item.
            if (item == null)
                throw new ArgumentNullException("item");

            if (item.ParentItem != null)
                ParentItemUrl = item.ParentItem.Url;

            var recurItem = item as XmlRecurrenceItem;
            if (recurItem != null)
            {
                // RecurringItem records that the item is of the recurrence type. IsRecurring
                // carries that item's own flag.
                RecurringItem = true;
                IsRecurring = recurItem.IsRecurring;
                RecurrenceData = recurItem.RecurrenceData;
            }

            if (item.SourceXml != null)
            {
                if (item.SourceXml is XmlItemSourceXmlGenerator)
                {
                    UniqueId = ((XmlItemSourceXmlGenerator)item.SourceXml).Uid;
                    SourceUniqueId = ((XmlItemSourceXmlGenerator)item.SourceXml).SourceUid;
                }
                else if (item.SourceXml is XmlFileSourceXmlGenerator)
                {
                    UniqueId = ((XmlFileSourceXmlGenerator)item.SourceXml).Uid;
                    SourceUniqueId = ((XmlFileSourceXmlGenerator)item.SourceXml).SourceUid;
                }
            }

            // This assumes Attachments is never null. An empty array is stored as null.
            if (item.Attachments.Length > 0)
                Attachments = item.Attachments;

            VersionComments = item.VersionComments;
        }
    }

    /// <summary>
    /// Arbitrary user data to save in the XML.
    /// PLEASE DO NOT DELETE THE PUBLIC FIELDS!!!
    /// </summary>
    [Serializable]
    public class XmlRootFolderExtraData
    {
        /// <summary>
        /// Connection, Username and Password are copied as is from the folder into the serialized
        /// data.
        /// </summary>
        public string Connection;
        public string Username;
        public string Password;
        public bool FullDownload = true;

        /// <summary>
        /// The new constructor.
        /// </summary>
        public XmlRootFolderExtraData()
        {
        }

        /// <summary>
        /// User data constructor.
        /// </summary>
        public XmlRootFolderExtraData(XmlRootFolder folder)
        {
            Connection = folder.ConnectionString;
            Username = folder.Username;
            Password = folder.Password;
            FullDownload = folder.FullDownload;
        }
    }

    /// <summary>
    /// Arbitrary user data to save in the XML.
    /// PLEASE DO NOT DELETE THE PUBLIC FIELDS!!!
    /// </summary>
    [Serializable]
    public class XmlRootFolderExtraDataNew
    {
        /// <summary>
        /// This has the same fields as XmlRootFolderExtraData plus the custom-option and
        /// export-spec strings. It is kept as a separate type so XML already saved with the older
        /// shape still reads.
        /// </summary>
        public string Connection;
        public string Username;
        public string Password;
        public string CustomOptionsData = null;
        public string ExportSpecData = null;
        public bool FullDownload = true;
        
        /// <summary>
        /// The new constructor.
        /// </summary>
        public XmlRootFolderExtraDataNew()
        {
        }

        /// <summary>
        /// User data constructor.
        /// </summary>
        public XmlRootFolderExtraDataNew(XmlRootFolder folder)
        {
            Connection = folder.ConnectionString;
            Username = folder.Username;
            Password = folder.Password;
            FullDownload = folder.FullDownload;
            CustomOptionsData = folder.CustomOptionsData;
            ExportSpecData = folder.ExportSpecData;
        }

    }
}
