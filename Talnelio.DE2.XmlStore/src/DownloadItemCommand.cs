/*
 * Downloads an info item from its source system into an "Exporter Temp" folder under the project
 * folder, covering every version and its attachments. It records the local files in a
 * LiteExportItemInfo. ConcreteExecute creates an exporter from the item's XmlInfoStore when none
 * was passed in, checks lite-export support, loads the root folder's custom options when needed,
 * then runs Connect and Download in that order. Expected failures return false with ErrorMessage
 * set, while exceptions in ConcreteExecute are logged and rethrown. FilesManager is created when
 * Download starts and may be only partly filled if a later version fails.
 */
using System.IO;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
    public class DownloadItemCommand : Command
    {
        private readonly InfoItem _item;
        private readonly InfoStore _infoStore;
        private LiteExportItemInfo _filesManager;
        private IEcmXmlStoreExporter _exporter;
        private string _error;
        /// <summary>
        /// True when this command owns the exporter and closes it after downloading; an exporter
        /// passed to the constructor is left open.
        /// </summary>
        private bool _closeExporter = true;

        public DownloadItemCommand(IEcmXmlStoreExporter exporter, InfoItem infoItem)
        {
            _exporter = exporter;
            if (_exporter != null) _closeExporter = false;
            _item = infoItem;
            _infoStore = _item.InfoStore;
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        protected override bool ConcreteExecute()
        {
            try
            {
                if (_item == null)
                    throw new System.NullReferenceException("Item");
                if (_item.InfoStore == null)
                    throw new System.NullReferenceException("Item.InfoStore");

                if (_exporter == null)
                {
                    // The item's store must be an XmlInfoStore; any other type makes this cast
                    // throw, and the catch below logs and rethrows the exception.
                    _exporter = ((XmlInfoStore)_item.InfoStore).GetExporter();
                    _closeExporter = true;
                }

                if (_exporter == null)
                {
                    _error = string.Format("Failed creating {0} exporter: {1}", _item.InfoStore.InfoStoreType, ((XmlInfoStore)_item.InfoStore).GetExporterError);
                    return false;
                }

                if (!_exporter.SupportLiteExport)
                {
                    _error = string.Format("{0} exporter does not support light export", _item.InfoStore.InfoStoreType);
                    return false;
                }

                var rootFolder = _item.RootItem as XmlRootFolder;
                // Options are copied from the root folder only when the exporter has none yet, so
                // an exporter the caller has already configured keeps its options.
                if (_exporter.CustomOptions == null)
                    _exporter.CustomOptionsData = rootFolder.CustomOptionsData;

                return ConnectAndDownload();
            }
            catch (System.Exception ex)
            {
                Log.WriteLine(this, "Error in Download Item.", ex);
                throw;
            }
        }

        private bool ConnectAndDownload()
        {
            if (!Connect()) return false;
            return Download();
        }

        private bool Connect()
        {
            // Documentum exporters skip the connect step and are treated as connected.
            if (_exporter.IsConnected || _exporter.Name.Equals("Documentum")) return true;

            var rootFolder = _item.RootItem as XmlRootFolder;
            try
            {
                // Errors from Connect are swallowed; TestConnection below decides the result and
                // writes its error text into _error.
                _exporter.Connect(rootFolder.ConnectionString, rootFolder.Username, rootFolder.Password, false);
            }
            catch
            {
                //ignored
            }

            if (!_exporter.TestConnection(out _error))
                return false;
            return true;
        }

        private bool Download()
        {

            // Walks the version chain from OldestVersion through NextVersion, so versions reach
            // the files manager oldest first.
            var itemToDownload = _item.OldestVersion;
            _filesManager = new LiteExportItemInfo();

            var tempFolder = Path.Combine(_item.InfoStore.InfoProject.ProjectFolder, "Exporter Temp");
            try
            {
                // A failure to create the folder is ignored here.
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }
            }
            catch
            {
                // ignored
            }

            while (itemToDownload != null)
            {
                string itemToDownloadId = null;
                // The id stays null when the version lacks the store's id property, and it is
                // passed to the exporter as null.
                if (itemToDownload.Properties[_infoStore.ItemIdPropertyName] != null)
                {
                    itemToDownloadId = itemToDownload.Properties[_infoStore.ItemIdPropertyName].ToString();
                }
                FileDetails itemFileDetails = null;
                // Only files get a content download; other items add a null itemFileDetails but
                // still have their attachments downloaded.
                if (_item is XmlFile)
                {
                    // A GUID file name keeps the downloads of several versions and attachments
                    // from colliding in the shared temp folder, while FileDetails carries the real
                    // name.
                    var itemFileName = System.Guid.NewGuid().ToString();

                    // For Documentum the weburl property replaces the id, both for this download
                    // and for the attachment calls below.
                    if (_exporter.Name.Equals("Documentum") && itemToDownload.Properties["weburl"] != null)
                    {
                        itemToDownloadId = itemToDownload.Properties["weburl"].ToString();
                    }

                    // Success needs both a true result and the file existing at the expected temp
                    // path.
                    if (!_exporter.DownloadItem(itemToDownloadId, tempFolder, itemFileName) || !File.Exists(Path.Combine(tempFolder, itemFileName)))
                    {
                        Log.WriteLine(this, "Failed downloading item {0} (Id: {1})", itemToDownload.DisplayName, itemToDownloadId);
                        _error = string.Format("Download failed for {0} item (UniqueId = {1})", _exporter.Name, itemToDownloadId);
                        return false;
                    }
                    itemFileDetails = new FileDetails(itemToDownload.Name, Path.Combine(tempFolder, itemFileName), itemToDownloadId);
                }

                var attachedFilesDetails = new System.Collections.Generic.List<FileDetails>();
                try
                {
                    if (itemToDownload.Attachments != null && itemToDownload.Attachments.Length > 0)
                    {
                        string attachmentTemp = tempFolder;
                        foreach (FileDetails attachmentFileDetails in itemToDownload.Attachments)
                        {
                            var attachmentId = System.Guid.NewGuid().ToString();
                            // An exception or a false result from DownloadAttachment fails an
                            // attachment.
                            if (!_exporter.DownloadAttachment(itemToDownloadId, attachmentFileDetails.Id, attachmentTemp,
                                                         attachmentId))
                                throw new System.Exception(string.Format("Attachment {0} was not downloaded", attachmentFileDetails.Id));
                            var newFileDetails = new FileDetails(attachmentFileDetails.Title,
                                                                 Path.Combine(attachmentTemp, attachmentId),
                                                                 attachmentFileDetails.Id);
                            attachedFilesDetails.Add(newFileDetails);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any attachment failure ends the whole download with false, not just the
                    // current version.
                    Log.WriteLine(this, "Failed downloading attachments of {0} item {1} (Id: {2})", _exporter.Name, itemToDownload.DisplayName, itemToDownloadId, ex);
                    _error = string.Format("Failed downloading attachments of {0} item {1} (Id: {2})", _exporter.Name, itemToDownload.DisplayName, itemToDownloadId);
                    return false;
                }

                _filesManager.AddItem(itemToDownload, itemFileDetails, attachedFilesDetails.ToArray());

                itemToDownload = itemToDownload.NextVersion;
            }

            // Only an exporter this command created is closed; one passed in by the caller is left
            // for the caller.
            if (_closeExporter)
                _exporter.Close();
            return true;
        }

        public LiteExportItemInfo FilesManager
        {
            get { return _filesManager; }
        }

        public InfoStore InfoStore
        {
            get { return _infoStore; }
        }

        /// <summary>
        /// Holds the reason for the last false result; TestConnection also writes to it through its
        /// out parameter.
        /// </summary>
        public string ErrorMessage
        {
            get { return _error; }
        }



        private delegate bool BoolMethod();
    }
}
