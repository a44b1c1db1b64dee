using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// A source handler that can download the content of an item (each version's file and
	/// attachments) to the local disk.
	/// </summary>
	public interface IInfoStoreSourceHandlerDownloader
	{
		LiteExportItemInfo DownloadItem(InfoItem item);
	}

	/// <summary>
	/// The files downloaded for items: for each item (version), its main file and its attachments.
	/// </summary>
	public class LiteExportItemInfo
	{
		private readonly Dictionary<InfoItem, FileDetails> _mainFiles = new Dictionary<InfoItem, FileDetails>();
		private readonly Dictionary<InfoItem, FileDetailsCollection> _attachments = new Dictionary<InfoItem, FileDetailsCollection>();

		public void AddItem(InfoItem item, FileDetails mainFile, IEnumerable<FileDetails> attachments)
		{
			_mainFiles[item] = mainFile;
			_attachments[item] = new FileDetailsCollection(attachments ?? Enumerable.Empty<FileDetails>());
		}

		/// <summary>
		/// The main file of an item, or null when none was downloaded for it.
		/// </summary>
		public FileDetails GetMainFile(InfoItem item)
		{
			FileDetails file;
			return item != null && _mainFiles.TryGetValue(item, out file) ? file : null;
		}

		/// <summary>
		/// The attachments of an item (empty when none were downloaded for it).
		/// </summary>
		public FileDetailsCollection GetAttachments(InfoItem item)
		{
			FileDetailsCollection files;
			return item != null && _attachments.TryGetValue(item, out files) ? files : new FileDetailsCollection();
		}

		/// <summary>
		/// Every file downloaded: main files and attachments.
		/// </summary>
		public FileDetails[] GetAllFiles()
		{
			return _mainFiles.Values.Where(f => f != null).Concat(_attachments.Values.SelectMany(a => a)).ToArray();
		}
	}
}
