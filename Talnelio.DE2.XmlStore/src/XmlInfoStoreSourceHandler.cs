using System;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// Handles an info store's source operations
	/// </summary>
	public class XmlInfoStoreSourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
	{
		private IEcmXmlStoreExporter _exporter = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlInfoStoreSourceHandler"/> class.
		/// </summary>
		/// <param name="infoStore">The info store.</param>
		public XmlInfoStoreSourceHandler(InfoStore infoStore)
			: base(infoStore)
		{
		}
	
		/// <summary>
		/// If the exporter has been created, it really needs to be closed at the end of the batch.
		/// This is performed when calling AfterCommitCleanUp.
		/// </summary>
		public override void AfterCommitCleanUp()
		{
			// The exporter is created lazily per batch and released here so the next batch starts
			// with a fresh one.
			if (_exporter != null)
			{
				_exporter.Close();
				_exporter = null;
			}
		}

		#region IInfoStoreSourceHandlerDownloader Members

		public LiteExportItemInfo DownloadItem(InfoItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			// The first download in a batch creates the exporter; later downloads reuse it until
			// AfterCommitCleanUp.
			if (_exporter == null)
			{
				// GetExporter may return null when the component is missing; the store's
				// GetExporterError then holds the reason.
				_exporter = ((XmlInfoStore)InfoStore).GetExporter();
			}

			DownloadItemCommand command = new DownloadItemCommand(_exporter, item);

			try
			{
				command.Execute();
			}
			catch (Exception ex)
			{
				// The exception is only logged here; the failure is reported by the check below so
				// callers get the command's own error message.
				Log.WriteLine(typeof(XmlInfoStoreSourceHandler).FullName, "Failed downloading item: Error: {0}", command.ErrorMessage, ex);
			}

			// A command that reports success but still has an error message is treated as failed.
			if (!command.Succeeded || !string.IsNullOrEmpty(command.ErrorMessage))
			{
				throw new Exception(command.ErrorMessage);
			}

			return command.FilesManager;
		}

		#endregion
	}
}
