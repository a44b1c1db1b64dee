using System;
using System.IO;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The exporter program (TalnelioExporter.exe in bin/Exporters/&lt;System&gt;/) refuses an automatic run whose
    /// specification file is missing or empty, with its own message and no results file. The runs of each system's
    /// export are in that exporter's tests.
    /// </summary>
    public class ExporterProgramTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "exporter-" + Guid.NewGuid().ToString("N"));

        public ExporterProgramTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void AMissingOrEmptySpecificationFileIsRefused()
        {
            string tool = Path.Combine(Path.GetDirectoryName(typeof(Talnelio.DE2.XmlStore.XmlInfoStore).Assembly.Location), "Exporters", "LiveLink", "TalnelioExporter.exe");
            string results = Path.Combine(_dir, "results.xml");
            string empty = Path.Combine(_dir, "empty.xml");
            File.WriteAllText(empty, " \n");
            foreach (string specification in new[] { Path.Combine(_dir, "missing.xml"), empty })
            {
                Assert.Equal(1, XmlStoreProject.RunExporter(tool, results, specification, out string errors));
                Assert.Equal("The specification file \"" + specification + "\" is missing or empty.", errors.Trim());
                Assert.False(File.Exists(results));
            }
        }
    }
}
