using System;
using System.Collections.Generic;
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
        /// The export file of a folder (with its sub folders) and of items, in the sections the store's reader reads: the exporter
        /// wizard's writer (023's GenericExporter) is missing, so the sections' content is written by the item
        /// model's own WriteXml, as that writer calls it.
        /// </summary>
        public static string ExportData(string ecm, Folder folder, IEnumerable<Item> items)
        {
            var text = new StringWriter();
            var writer = new XmlTextWriter(text);
            writer.WriteStartElement("exportData");
            writer.WriteStartElement("ecm");
            writer.WriteAttributeString("type", ecm);
            writer.WriteEndElement();
            var sets = new[] { folder.PropertySet }.Concat(items.Select(i => i.PropertySet)).GroupBy(p => p.Id).Select(g => g.First()).ToList();
            writer.WriteStartElement("properties");
            foreach (var property in sets.SelectMany(p => p.Properties).GroupBy(p => p.Id).Select(g => g.First()))
                property.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("propertySets");
            foreach (var set in sets)
                set.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("folders");
            MarkExported(folder);
            folder.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("documents");
            foreach (var item in items.OfType<Document>())
                item.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("dataItems");
            foreach (var item in items.OfType<DataItem>())
                item.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            return text.ToString();
        }

        private static void MarkExported(Folder folder)
        {
            folder.Exported = true;
            foreach (var child in folder.ChildFolders)
                MarkExported(child);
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
