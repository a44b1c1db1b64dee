using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using com.opentext.api;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.EcmLiveLinkExporter;
using Talnelio.DE2.XmlStore;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The exporter program (TalnelioExporter.exe in bin/Exporters/&lt;System&gt;/), started as WaitForExporter starts it:
    /// it runs the exporter of its own folder with the specification's filters, and refuses an automatic run whose
    /// specification file is missing, empty or no XML, with its own message and no results file. The runs of each
    /// system's export are in that exporter's tests.
    /// </summary>
    public class ExporterProgramTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "exporter-" + Guid.NewGuid().ToString("N"));

        public ExporterProgramTests() { Directory.CreateDirectory(_dir); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(LLSession.ContentFolderVariable, null);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The LiveLink folder Reports (its rights: Readers may see its content) with budget.txt (2026; Readers may see it), memo.txt and
        /// old.txt (2024), exported by the exporter program started by the store's path, with the filters, and loaded.
        /// </summary>
        private static XmlInfoStore ExportReports(XmlStoreProject project, string dir, string filters, bool oring = false)
        {
            string reports = Path.Combine(dir, "Reports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, "budget.txt"), "budget 2026");
            File.WriteAllText(Path.Combine(reports, "budget.txt.meta"), "Rights=Readers:2");
            File.WriteAllText(Path.Combine(reports, "memo.txt"), "memo 2024");
            File.WriteAllText(Path.Combine(reports, "memo.txt.meta"), "Modified=2024-05-10");
            File.WriteAllText(Path.Combine(reports, "old.txt"), "old 2024");
            File.WriteAllText(Path.Combine(reports, "old.txt.meta"), "Modified=2024-03-01");
            File.WriteAllText(Path.Combine(dir, "Reports.meta"), "Rights=Owner:16777215;Readers:36865");
            File.WriteAllText(Path.Combine(dir, "Users.txt"), "1002;admin;;;\n");
            File.WriteAllText(Path.Combine(dir, "Groups.txt"), "2001;Readers;admin\n");
            Environment.SetEnvironmentVariable(LLSession.ContentFolderVariable, dir);
            var options = new XmlDocument();
            options.LoadXml("<CustomOptions WebServer='localhost' WebUsername='admin' WebPassword='secret' WebFullCGIUrl='http://localhost/livelink/llisapi.dll' UseHTTPTunneling='false' UseProxy='false' ExportPersonalWorkspaces='false' ExportCategories='false' />");
            string specification = project.Specification(new CustomOptionsParser().GetCustomOptions(options.DocumentElement), "Enterprise/Reports", "localhost", "admin", "secret", filters);
            var file = new XmlDocument();
            file.Load(specification);
            file.DocumentElement.AppendChild(file.CreateElement("OringFilter")).InnerText = oring.ToString();
            file.Save(specification);
            return project.ExportAndLoad<LiveLinkXmlInfoStore>("LiveLink", specification);
        }

        // The filter "Modified > 2025-01-01" as the destination step writes it.
        private const string ModifiedFilter = "<Filter PropertyID='modified' PropertyName='Modified' PropertyType='DateTime' ConditionOperator='&gt;'>"
            + "<Values><Value>2025-01-01 00:00:00</Value></Values></Filter>";

        [Fact]
        public void TheLiveLinkExporterStartedByTheStoresPathLeavesOutTheDocumentTheFilterRefusesAndLoadsTheFoldersRights()
        {
            using (var project = new XmlStoreProject())
            {
                var store = ExportReports(project, _dir, ModifiedFilter);
                var read = Assert.Single(store.Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Reports", "budget.txt" }, read.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
                var readers = store.InfoStoreSecurity[read.Single(i => i.Name == "Reports")].Single(e => e.Entity.Name == "Readers");
                Assert.Equal(36865UL, readers.AllowMask[0]);
                Assert.Contains((Talnelio.Common.Security.Group)readers.Entity, member => member.Name == "admin");
                Assert.Equal(2UL, store.InfoStoreSecurity[read.Single(i => i.Name == "budget.txt")].Single().AllowMask[0]);
            }
        }

        [Fact]
        public void TheLiveLinkExportersOringFilterExportsWhatEitherFilterAccepts()
        {
            // Modified > 2025-01-01 (budget.txt) or the id of memo.txt.
            const string filters = ModifiedFilter + "<Filter PropertyID='liveLinkId' PropertyName='LiveLink Id' PropertyType='Integer' ConditionOperator='CSVInclusion'>"
                + "<Values><Value>2003</Value></Values></Filter>";
            using (var project = new XmlStoreProject())
            {
                var read = Assert.Single(ExportReports(project, _dir, filters, true).Roots).AllDescendants;
                Assert.Equal(new[] { "Reports", "budget.txt", "memo.txt" }, read.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void TheLiveLinkExportKeepsTwoRightsWhoseMaskAndIdRunTogetherAlike()
        {
            // ann (12001) may do 3 and Readers (2001) 31 on Team: each mask followed by its id reads "312001".
            Directory.CreateDirectory(Path.Combine(_dir, "Team"));
            File.WriteAllText(Path.Combine(_dir, "Team", "plan.txt"), "plan");
            File.WriteAllText(Path.Combine(_dir, "Team.meta"), "Rights=ann:3;Readers:31");
            File.WriteAllText(Path.Combine(_dir, "Users.txt"), "1002;admin;;;\n12001;ann;;;\n");
            File.WriteAllText(Path.Combine(_dir, "Groups.txt"), "2001;Readers;admin\n");
            Environment.SetEnvironmentVariable(LLSession.ContentFolderVariable, _dir);
            var options = new XmlDocument();
            options.LoadXml("<CustomOptions WebServer='localhost' WebUsername='admin' WebPassword='secret' WebFullCGIUrl='http://localhost/livelink/llisapi.dll' UseHTTPTunneling='false' UseProxy='false' ExportPersonalWorkspaces='false' ExportCategories='false' />");
            using (var project = new XmlStoreProject())
            {
                var store = project.ExportAndLoad<LiveLinkXmlInfoStore>("LiveLink",
                    project.Specification(new CustomOptionsParser().GetCustomOptions(options.DocumentElement), "Enterprise/Team", "localhost", "admin", "secret"));
                var team = store.InfoStoreSecurity[Assert.Single(store.Roots).AllDescendants.Single(i => i.Name == "Team")];
                Assert.Equal(3UL, team.Single(e => e.Entity.Name == "ann").AllowMask[0]);
                Assert.Equal(31UL, team.Single(e => e.Entity.Name == "Readers").AllowMask[0]);
            }
        }

        [Fact]
        public void TheWizardsLiveLinkOptionsPageGoesOnWithoutOptions()
        {
            // The program's wizard (no -s) starts with an exporter that has no options yet.
            var exporter = new LiveLinkAPIExporter();
            var wizard = new ExporterWizard(exporter, false, false);
            var step = wizard.Steps.OfType<WizardStepCustomOptions>().Single();
            step.Start();
            Assert.True(step.AllowMovingNext());
            Assert.Equal(2099, Assert.IsType<CustomOptions>(exporter.CustomOptions).WebPort);
        }

        [Fact]
        public void TheWizardsValueMappingStepGoesBackToTheEarlierPairThenLeavesAtTheFirst()
        {
            // The configuration wizard's other mapping panels need images the build leaves out; the step is made as that wizard makes it.
            var wizard = new ExporterWizard(new LiveLinkAPIExporter(), false, false);
            var step = new WizardStepValueMap(wizard);
            var list = new SpItem { GUID = Guid.NewGuid(), Name = "Docs" };
            Func<string, PropertyPair> pair = name => new PropertyPair(new Property(name, name, PropertyType.Choice, "Open"),
                new SpProperty { Name = name, PropertyType = SpPropertyType.Choice, Choices = new List<string> { "Open" } }, list);
            wizard.PropertyMapping = new Dictionary<SpItem, List<PropertyPair>> { { list, new List<PropertyPair> { pair("Status"), pair("Phase") } } };
            // The panel loads each pair's values on its own thread, through the panel's window.
            int loaded = 0;
            ((WizardPanelValueMap)step.Panel).PropertiesLoaded += _ => loaded++;
            Assert.NotEqual(IntPtr.Zero, step.Panel.Handle);
            Action<int> waitFor = count => { for (var end = DateTime.Now.AddSeconds(20); loaded < count && DateTime.Now < end; ) System.Windows.Forms.Application.DoEvents(); };

            step.Start();
            waitFor(1);
            Assert.False(step.AllowMovingNext());
            waitFor(2);
            Assert.False(step.AllowMovingBack());
            waitFor(3);
            Assert.Contains("Status", step.Description);
            Assert.True(step.AllowMovingBack());
        }

        [Fact]
        public void AMissingEmptyOrNonXmlSpecificationFileIsRefused()
        {
            string tool = Path.Combine(Path.GetDirectoryName(typeof(XmlInfoStore).Assembly.Location), "Exporters", "LiveLink", "TalnelioExporter.exe");
            string results = Path.Combine(_dir, "results.xml");
            string empty = Path.Combine(_dir, "empty.xml");
            File.WriteAllText(empty, " \n");
            string text = Path.Combine(_dir, "text.xml");
            File.WriteAllText(text, "Enterprise/Reports");
            foreach (string specification in new[] { Path.Combine(_dir, "missing.xml"), empty })
            {
                Assert.Equal(1, XmlStoreProject.RunExporter(tool, results, specification, out string errors));
                Assert.Equal("The specification file \"" + specification + "\" is missing or empty.", errors.Trim());
                Assert.False(File.Exists(results));
            }
            Assert.Equal(1, XmlStoreProject.RunExporter(tool, results, text, out string error));
            Assert.Contains("The specification file \"" + text + "\" is no XML: ", error);
            Assert.False(File.Exists(results));
        }

        [Fact]
        public void TheWizardsProgressPanelShowsANewStatusWithAnUnchangedProgress()
        {
            var wizard = new ExporterWizard(new LiveLinkAPIExporter(), false, false);
            var panel = (WizardPanelProgress)wizard.Steps.OfType<WizardStepProgress>().Single().Panel;
            panel.UpdateStatus("Exporting folder Reports", 0.5);
            panel.UpdateStatus("Export failed: the server went away", 0.5);
            Assert.Equal("Export failed: the server went away", panel.Controls["lblStatus"].Text);
        }
    }
}
