using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// The exporter wizard's engine: walks the chosen exporter's folders and items from the folders to export,
    /// downloads the documents into the export's FileStore folder, and writes the export file (exportData.tdx) in
    /// the sections the Deployer's XML store reads, through the item model's own WriteXml.
    /// </summary>
    public class GenericExporter
    {
        public const string ExportFileName = "exportData.tdx";
        private const string FileStore = "FileStore";

        private readonly IEcmXmlStoreExporter _exporter;
        private readonly ManualResetEvent _running = new ManualResetEvent(true);
        private readonly ManualResetEvent _completed = new ManualResetEvent(true);
        private readonly List<Folder> _folders = new List<Folder>();
        private readonly List<Item> _items = new List<Item>();
        private ExportParams _params;
        private bool _stopped;
        private int _fileCount;

        public List<Item> _downloadfailedListItem = new List<Item>();
        public List<Item> _permissionfailedListItem = new List<Item>();

        public event EventHandler ExporterFinished;
        public event EventHandler ExporterFailed;
        public event EventHandler StatusUpdated;

        public GenericExporter(IEcmXmlStoreExporter exporter)
        {
            _exporter = exporter;
            ExecutionReport = exporter.ExecutionReport ?? new EcmExecutionReport();
            exporter.SetMRE(_running);
        }

        public IExecutionReport ExecutionReport { get; }
        public string Status { get; private set; } = string.Empty;
        /// <summary>The part of the folders to export done so far, 0 to 1.</summary>
        public double Progress { get; private set; }
        public bool AutoDownloadItems { get; set; }
        public bool ExporterSucceeded { get; private set; }
        public string ExportFolder { get; private set; }
        public string ReportFileName { get; private set; }
        public int NumWarnings { get { return ExecutionReport.Entries.Count(e => e.EntryType == ExecutionReportEntryType.WARNING); } }
        public int NumErrors { get { return ExecutionReport.ErrorEntries.Count; } }
        public bool SupportsPauseResume { get { return _exporter.SupportsPauseResume; } }
        public bool SupportsPartialMigration { get { return _exporter.SuportsPartialMigration; } }

        /// <summary>
        /// Exports the folders of the parameters (with their sub folders where a folder is recursive) into
        /// DestinationFolder\&lt;exporter name&gt;; raises ExporterFinished, or ExporterFailed when the export broke off.
        /// </summary>
        public void Export(ExportParams parameters)
        {
            _params = parameters;
            _completed.Reset();
            try
            {
                ExportFolder = Path.Combine(parameters.DestinationFolder, _exporter.Name);
                Directory.CreateDirectory(Path.Combine(ExportFolder, FileStore));
                var selected = parameters.FoldersToExport ?? new Folder[0];
                for (int i = 0; i < selected.Length && !_stopped; i++)
                {
                    Progress = (double)i / selected.Length;
                    if (!selected[i].Exported)
                        ExportFolderAndItems(selected[i], selected[i].Recursive || parameters.IsRecursive, true);
                }
                WriteDownloadSucceedItem();
                ExporterSucceeded = !_stopped;
                Progress = 1;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Export failed", ex);
                ExporterSucceeded = false;
                Status = "Export failed: " + ex.Message;
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, Status);
            }
            if (ExporterSucceeded)
                UpdateStatus(ExecutionReportEntryType.Success, "Export completed");
            else if (_stopped)
                UpdateStatus(ExecutionReportEntryType.Warning, "Export stopped");
            WriteReport();
            _completed.Set();
            (ExporterSucceeded ? ExporterFinished : ExporterFailed)?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A folder's items, then its sub folders (read from the system when fetch is set), then the folders
        /// that reading the items made in it (attachment or comment folders).
        /// </summary>
        private void ExportFolderAndItems(Folder folder, bool recursive, bool fetch)
        {
            _running.WaitOne();
            if (_stopped)
                return;
            folder.Exported = true;
            _folders.Add(folder);
            GetSecurityInformationAndWriteItem(folder, _permissionfailedListItem);
            var before = folder.ChildFolders.ToList();
            UpdateStatus(ExecutionReportEntryType.Info, "Exporting folder " + folder.Path);
            foreach (var item in _exporter.GetFolderItems(folder, _params.Filters, _params.OringFilter, -1) ?? new Item[0])
            {
                _items.Add(item);
                if (AutoDownloadItems)
                    DownloadItem(item, _downloadfailedListItem);
                GetSecurityInformationAndWriteItem(item, _permissionfailedListItem);
            }
            if (recursive && fetch)
                foreach (var sub in _exporter.GetSubFolders(folder) ?? new Folder[0])
                    if (!sub.Exported)
                        ExportFolderAndItems(sub, true, true);
            foreach (var child in folder.ChildFolders.ToList())
                if (!child.Exported && (recursive || !before.Contains(child)))
                    ExportFolderAndItems(child, recursive, false);
        }

        /// <summary>Downloads a document into the FileStore folder; a failed one is added to failedItems.</summary>
        public void DownloadItem(Item item, List<Item> failedItems)
        {
            var document = item as Document;
            if (document == null)
                return;
            string fileName = Interlocked.Increment(ref _fileCount) + Path.GetExtension(item.Name);
            string error;
            bool downloaded;
            try
            {
                downloaded = _exporter.DownloadItem(item.Parent, item, Path.Combine(ExportFolder, FileStore), fileName, out error);
            }
            catch (Exception ex)
            {
                downloaded = false;
                error = ex.Message;
            }
            if (downloaded)
            {
                document.PhysicalPath = FileStore + "\\" + fileName;
            }
            else
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed downloading {0}: {1}", item.Path, error);
                failedItems.Add(item);
            }
        }

        /// <summary>
        /// Reads the item's access control list (a folder's through GetFolderACL) when the item has none; a system that
        /// keeps no security answers NotImplemented or NotSupported and the item goes without one. A failed read adds the
        /// item to failedItems.
        /// </summary>
        public void GetSecurityInformationAndWriteItem(Item item, List<Item> failedItems)
        {
            if (item.ACL != null)
                return;
            try
            {
                item.ACL = item is Folder folder ? _exporter.GetFolderACL(folder) : _exporter.GetItemACL(item);
            }
            catch (Exception ex) when (!(ex is NotImplementedException || ex is NotSupportedException))
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading the security of {0}: {1}", item.Path, ex.Message);
                failedItems.Add(item);
            }
        }

        /// <summary>
        /// Writes the export file from the folders and items exported so far, with the exporter's permissions and roles
        /// and the users and groups their ACLs name.
        /// </summary>
        public void WriteDownloadSucceedItem()
        {
            if (ExportFolder == null)
                return;
            var roots = _folders.Where(f => f.Parent == null || !f.Parent.Exported).ToList();
            var sets = _folders.Select(f => f.PropertySet).Concat(_items.Select(i => i.PropertySet))
                .Where(s => s != null).GroupBy(s => s.Id).Select(g => g.First()).ToList();
            using (var writer = new XmlTextWriter(Path.Combine(ExportFolder, ExportFileName), Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("exportData");
                writer.WriteAttributeString("connection", _params.Connection ?? string.Empty);
                writer.WriteAttributeString("username", _params.UserName ?? string.Empty);
                writer.WriteAttributeString("fullDownload", AutoDownloadItems.ToString());
                if (!string.IsNullOrEmpty(_exporter.CustomOptionsData))
                    writer.WriteAttributeString("customOptions", _exporter.CustomOptionsData);
                if (!string.IsNullOrEmpty(_exporter.ExportSpecData))
                    writer.WriteAttributeString("exportSpec", _exporter.ExportSpecData);
                writer.WriteStartElement("ecm");
                writer.WriteAttributeString("type", _exporter.Name);
                writer.WriteAttributeString("version", _exporter.Version);
                writer.WriteEndElement();
                writer.WriteStartElement("properties");
                foreach (var property in sets.SelectMany(s => s.Properties).GroupBy(p => p.Id).Select(g => g.First()))
                    property.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("propertySets");
                foreach (var set in sets)
                    set.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteStartElement(Res.Strings.Permissions);
                foreach (var permission in _exporter.GetPermissions() ?? new Permission[0])
                    permission.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("roles");
                foreach (var role in _exporter.GetRoles() ?? new Role[0])
                    role.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("entities");
                foreach (var entity in GetSecurityEntities())
                    entity.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("folders");
                foreach (var folder in roots)
                    folder.WriteXml(writer, ExecutionReport);
                writer.WriteEndElement();
                writer.WriteStartElement("documents");
                foreach (var item in _items.OfType<Document>())
                    item.WriteXml(writer, ExecutionReport);
                writer.WriteEndElement();
                writer.WriteStartElement("dataItems");
                foreach (var item in _items.OfType<DataItem>())
                    item.WriteXml(writer, ExecutionReport);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>The users and groups the exported folders' and items' ACLs name, with their groups' members, each once.</summary>
        private IEnumerable<SecurityEntity> GetSecurityEntities()
        {
            var entities = new Dictionary<string, SecurityEntity>();
            var ids = new Queue<string>(_folders.Concat(_items).Where(i => i.ACL != null).SelectMany(i => i.ACL.Entries).Select(e => e.EntityId));
            while (ids.Count > 0)
            {
                string id = ids.Dequeue();
                if (entities.ContainsKey(id))
                    continue;
                var entity = entities[id] = _exporter.GetEntityDetails(id);
                if (entity is Group group)
                    foreach (var member in group.Users.Concat(group.Groups))
                        ids.Enqueue(member);
            }
            return entities.Values.Where(e => e != null);
        }

        private void WriteReport()
        {
            if (ExportFolder == null || !Directory.Exists(ExportFolder))
                return;
            ReportFileName = Path.Combine(ExportFolder, "ExportReport.txt");
            File.WriteAllLines(ReportFileName, ExecutionReport.Entries.Select(e => e.EntryType + ": " + e.Description));
        }

        public void UpdateStatus(ExecutionReportEntryType type, string status)
        {
            Status = status;
            if (!string.IsNullOrEmpty(status))
                ExecutionReport.AddEntry(type, status);
            StatusUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void PerformRaiseExporterFinished()
        {
            ExporterFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            _running.Reset();
            _exporter.Pause();
        }

        public void Resume()
        {
            _running.Set();
            _exporter.Resume();
        }

        public void Stop()
        {
            _stopped = true;
            _running.Set();
            _exporter.Stop();
        }

        /// <summary>True once the export has ended; waits a moment for it.</summary>
        public bool WaitForCompletion()
        {
            return _completed.WaitOne(100);
        }

        public void Terminate()
        {
            _running.Set();
        }

        public void Close()
        {
            _exporter.Close();
        }
    }
}
