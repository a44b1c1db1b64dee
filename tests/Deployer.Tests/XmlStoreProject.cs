using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// A project database holding 063's XML store tables (Db/XmlStore.sql) in a temporary folder, to which
    /// the tests add an XML store and read an export into it; shared by the tests that read an export back.
    /// </summary>
    internal sealed class XmlStoreProject : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "tdx-" + Guid.NewGuid().ToString("N"));

        private static readonly string Bin = Path.GetDirectoryName(typeof(XmlInfoStore).Assembly.Location);
        private readonly string _schemas = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "XML Schema");
        private readonly bool _copiedSchemas;

        public XmlStoreProject()
        {
            Directory.CreateDirectory(Dir);
            // The reader validates an export against the schemas beside the program's exe; under
            // the test runner that exe is the runner, so they are put beside it for the test.
            if (!Directory.Exists(_schemas))
            {
                Directory.CreateDirectory(_schemas);
                foreach (var xsd in Directory.GetFiles(Path.Combine(Bin, "XML Schema")))
                    File.Copy(xsd, Path.Combine(_schemas, Path.GetFileName(xsd)));
                _copiedSchemas = true;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
            if (_copiedSchemas)
                Directory.Delete(_schemas, true);
        }

        // The project class itself (061's DEProject) is not in the build yet, so its base stands for it.
        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        // The licence gate stands before this point: a licensed project adds the store by its type.
        public XmlInfoStore NewStore<T>(InfoStoreLocation location = InfoStoreLocation.Source) where T : XmlInfoStore
        {
            var file = Path.Combine(Dir, "project.tde");
            System.Data.SQLite.SQLiteConnection.CreateFile(file);
            var db = DbBoundaryUtils.GetDbBoundary(file, null, DbBoundaryUtils.BackEndDbType.SqLite);
            db.ExecuteNonQuery(db.CreateDataCommand(File.ReadAllText(Path.Combine(Bin, "Db", "XmlStore.sql"))));
            return (XmlInfoStore)new Project(file, db).AddStore(typeof(T), location);
        }

        /// <summary>
        /// A specification file as the exporter wizard's destination step saves it (SpecificationFolderFormat2): the
        /// exporter's options with their passwords encrypted, one folder path with its sub folders, the filters
        /// (Filter elements), the destination.
        /// </summary>
        public string Specification(object options, string folderPath, string connection = "", string userName = "", string password = "", string filters = "")
        {
            var serialized = new XmlDocument();
            serialized.LoadXml(Talnelio.Common.Utils.SerializeToXml(((ICustomOptions)options).GetPasswordEncryptedCustomOptions()));
            var specification = new XmlDocument();
            var root = (XmlElement)specification.AppendChild(specification.CreateElement("SpecificationFolderFormat2"));
            root.SetAttribute("UserName", userName);
            root.SetAttribute("Password", password);
            root.SetAttribute("Connection", connection);
            root.SetAttribute("ExporterType", "StartPointAnalysisAutomation");
            var path = (XmlElement)root.AppendChild(specification.CreateElement("ExtractItems")).AppendChild(specification.CreateElement("Path"));
            path.InnerText = folderPath;
            path.SetAttribute("IncludeSubfolders", bool.TrueString);
            root.AppendChild(specification.CreateElement("Filters")).InnerXml = filters;
            root.AppendChild(specification.CreateElement("CustomOption")).InnerXml = serialized.LastChild.InnerXml;
            root.AppendChild(specification.CreateElement("Destination")).InnerText = Path.Combine(Dir, "export") + "\\";
            string file = Path.Combine(Dir, "ExportSpecFile.xml");
            specification.Save(file);
            return file;
        }

        /// <summary>
        /// Starts the store's exporter program by the path its GetExporterTool gives (Exporters\&lt;System&gt;\…, with
        /// backslashes, under bin/) with -r and -s as WaitForExporter does,
        /// and loads the export the results file names into the store, as 063's load command does.
        /// </summary>
        public XmlInfoStore ExportAndLoad<T>(string rootName, string specification) where T : XmlInfoStore
        {
            var store = NewStore<T>();
            string tool = Path.Combine(Bin, store.GetExporterTool().Substring(Talnelio.Common.Utils.GetExeFilePath().Length + 1));
            string results = Path.Combine(Dir, "results.xml");
            Assert.True(RunExporter(tool, results, specification, out string errors) == 0, errors);
            var resultsFile = new XmlDocument();
            resultsFile.Load(results);
            var command = new LoadXmlFileCommand(store, rootName, resultsFile.SelectSingleNode("//TDX/ResultsFile").InnerText, false);
            Assert.True(command.Execute(), command.Exception?.ToString());
            return store;
        }

        /// <summary>Starts an exporter program with -r and -s as WaitForExporter does; gives its exit code and what it wrote to stderr.</summary>
        public static int RunExporter(string tool, string results, string specification, out string errors)
        {
            var info = new ProcessStartInfo(tool, string.Format("-r \"{0}\" -s \"{1}\"", results, specification))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(tool),
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Writes the export to a file and loads it into a new store of type T, as 063's load command does.</summary>
        public XmlInfoStore Load<T>(string rootName, string export) where T : XmlInfoStore
        {
            var tdx = Path.Combine(Dir, "exportData.tdx");
            File.WriteAllText(tdx, export);
            var store = NewStore<T>();
            var command = new LoadXmlFileCommand(store, rootName, tdx, false);
            Assert.True(command.Execute(), command.Exception?.ToString());
            return store;
        }
    }
}
